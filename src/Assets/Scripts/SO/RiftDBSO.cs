/*
 * Inspector-built asset listing rift environments. Each entry ties a stage type, and for variable
 * stages an environment type, to a prefab name under Resources and a name shown in game. The array
 * and each entry's fields are exposed only through read-only properties, so code can read the list
 * but not edit it.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "RiftEnvironmentsDB", menuName = "ScriptableObjects/RiftEnvironmentsDB", order = 2)]
public class RiftEnvironmentsDB : ScriptableObject
{
    [SerializeField]
    private RiftEnvironment[] riftEnvironments;
    public RiftEnvironment[] RiftEnvironments
    {
        get { return riftEnvironments; }
    }

	/// <summary>
	/// Serializable so Unity stores the entries inside the asset and edits them in the Inspector.
	/// </summary>
	[Serializable]
	public struct RiftEnvironment
    {
        [Header("Type of the stage")]
        [SerializeField]
        private RiftConfig.STAGE stageType;
        [Header("Used only if Stage type set to variable, Unknown = Generic (Dominion...)")]
        [SerializeField]
        private RiftConfig.ENVIRONMENT environmentType;
        [Header("Prefab file name in Resources folder")]
        [SerializeField]
        private string environmentPrefabName;
        [Header("Environment Name displayed in game")]
        [SerializeField]
        private string environmentDisplayName;

        public RiftConfig.STAGE StageType { get { return stageType; } }
        public RiftConfig.ENVIRONMENT EnvironmentType { get { return environmentType; } }
        public string EnvironmentPrefabName { get { return environmentPrefabName; } }
        public string EnvironmentDisplayName { get { return environmentDisplayName; } }
    }
}

/*
 * Picks the environment record for a rift stage from the inspector-assigned database and loads its
 * prefab from Resources. VARIABLE stages are matched by their environment element, and all other
 * stages by stage type. In both cases the stage number modulo the match count picks the entry, so
 * successive stages cycle through their variations.
 */
using UnityEngine;
using System.Collections.Generic;

public class RiftEnvironmentsMng : MonoBehaviour
{
	[SerializeField] private RiftEnvironmentsDB riftEnvironmentsDB = null;

	public static RiftEnvironmentsMng Instance;

    public RiftEnvironmentsMng()
    {
		Instance = this;
	}

	public RiftEnvironmentsDB.RiftEnvironment GetEnvironment(RiftStage stage)
	{
		if (stage.GetStageType() == RiftConfig.STAGE.VARIABLE) return GetEnvironmentVariation(stage);
		return GetStageVariation(stage);
	}

	public GameObject GetEnvironmentPrefab(RiftEnvironmentsDB.RiftEnvironment env)
	{
		string path = "";
		// Variable environments sit in an extra folder named from the enum's integer value and
		// name joined by an underscore. Resources.Load returns null when no asset exists at the
		// path.
		if (env.StageType == RiftConfig.STAGE.VARIABLE) path = "Rift/Environments/"+env.StageType.ToString()+"/"+((int)env.EnvironmentType).ToString()+"_"+env.EnvironmentType.ToString()+"/"+env.EnvironmentPrefabName;
		else path = "Rift/Environments/"+env.StageType.ToString()+"/"+env.EnvironmentPrefabName;
		return Resources.Load<GameObject>(path);
	}

	RiftEnvironmentsDB.RiftEnvironment GetStageVariation(RiftStage stage)
	{
		List<RiftEnvironmentsDB.RiftEnvironment> stageVariations = new List<RiftEnvironmentsDB.RiftEnvironment>();
		foreach(RiftEnvironmentsDB.RiftEnvironment env in riftEnvironmentsDB.RiftEnvironments)
		{
			if (env.StageType.Equals(stage.GetStageType())) stageVariations.Add(env);
		}
		// With three matching entries, stage number 7 gives index 1. At least one match must
		// exist, because the modulo divides by the count.
		return stageVariations[stage.StageNumber % stageVariations.Count];
	}

	RiftEnvironmentsDB.RiftEnvironment GetEnvironmentVariation(RiftStage stage)
	{
		List<RiftEnvironmentsDB.RiftEnvironment> stageVariations = new List<RiftEnvironmentsDB.RiftEnvironment>();
		foreach(RiftEnvironmentsDB.RiftEnvironment env in riftEnvironmentsDB.RiftEnvironments)
		{
			if (env.StageType == RiftConfig.STAGE.VARIABLE)
			{
				//filter by element
				if (env.EnvironmentType.Equals(stage.GetEnvironment())) stageVariations.Add(env);
			}
		}
		return stageVariations[stage.StageNumber % stageVariations.Count];
	}
}

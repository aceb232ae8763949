using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows the player's missions: the current objectives, and the missions that progressed,
/// shown one after the other in the ProgressedMissionsView.
/// </summary>
public class MissionsProgressMng : MonoBehaviour
{
    public static MissionsProgressMng Instance;

    private List<PlayerMission> objectives = new List<PlayerMission>();
    private Queue<PlayerMission> progressedMissions = new Queue<PlayerMission>();
    // Mission ID -> update date of the progress already queued, so that a progress is shown once
    private Dictionary<int, int> queuedUpdates = new Dictionary<int, int>();
    private bool isBMRunning;

    public List<PlayerMission> Objectives
    {
        get { return objectives; }
    }

    public bool IsBMRunning
    {
        get { return isBMRunning; }
    }

    public MissionsProgressMng()
    {
        Instance = this;
    }

    /// <summary>
    /// Loads the objectives still to do (missions.playerMissions, group "objectives").
    /// </summary>
    public void LoadObjectives(GameObject caller, Action cb)
    {
        var kwargs = new Dictionary<string, object>() { { "group", "objectives" } };
        API.DoSingleApiCall(new APICall("missions.playerMissions", kwargs, (data, errors) =>
        {
            if (errors == null || !errors.HasErrors())
            {
                objectives = new List<PlayerMission>();
                foreach (PlayerMission mission in ReadMissions(data))
                {
                    if (!mission.IsDone)
                    {
                        objectives.Add(mission);
                    }
                }
            }

            if (caller != null && cb != null)
            {
                cb();
            }
        }));
    }

    /// <summary>
    /// Loads the player's missions and shows those that progressed since they were last shown; Home's objective follows.
    /// </summary>
    public void LoadMissionsProgress()
    {
        var kwargs = new Dictionary<string, object>() { { "group", "all" } };
        API.DoSingleApiCall(new APICall("missions.playerMissions", kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                return;
            }

            if (data.Exist("isBMRunning"))
            {
                isBMRunning = data.Get<bool>("isBMRunning");
            }

            foreach (PlayerMission mission in ReadMissions(data))
            {
                int lastUpdate;
                if (mission.ProgressSinceLastUpdate > 0 && (!queuedUpdates.TryGetValue(mission.Mission.ID, out lastUpdate) || lastUpdate != mission.DateUpdate))
                {
                    queuedUpdates[mission.Mission.ID] = mission.DateUpdate;
                    progressedMissions.Enqueue(mission);
                }
            }

            ShowNextProgressedMission();
            if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
            {
                LoadObjectives(gameObject, HomeScene.Instance.HomeView.RefreshObjective);
            }
        }));
    }

    /// <summary>
    /// Shows the next progressed mission, unless one is being shown (its hiding calls this again).
    /// </summary>
    public void ShowNextProgressedMission()
    {
        if (progressedMissions.Count == 0 || ProgressedMissionsView.Instance == null || ProgressedMissionsView.Instance.IsShowingMission)
        {
            return;
        }
        ProgressedMissionsView.Instance.ShowProgressedMission(progressedMissions.Dequeue());
    }

    private List<PlayerMission> ReadMissions(Data data)
    {
        List<PlayerMission> missions = new List<PlayerMission>();
        if (data != null && data.Exist("Missions"))
        {
            foreach (object map in data.Get("Missions") as List<object>)
            {
                missions.Add(new PlayerMission(new Data(map)));
            }
        }
        return missions;
    }
}

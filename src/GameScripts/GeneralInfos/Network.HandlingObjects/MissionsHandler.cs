/*
 * Wraps the mission and season endpoints of the game API. Each method builds its arguments, issues
 * one API call, turns the returned raw entries into model objects through Data wrappers and passes
 * them to a callback. Missions come back either grouped by category or as a flat list. Season
 * information, levels and level rewards are loaded separately, and claiming a level reward returns
 * the granted rewards. When a response has errors, the level and reward methods show a generic
 * error popup and skip the callback. The mission and season loaders do not check for errors; they
 * build their result from whatever data is present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionsHandler : MonoBehaviour
{
    /// <summary>
    /// Groups every returned mission by its mission's CategoryID and keeps server order within each
    /// group. For example, missions with categories 3, 5 and 3 give {3: [first, third], 5:
    /// [second]}.
    /// </summary>
    public static void LoadMissions(Action<Dictionary<int, List<PlayerMission>>> onMissionsLoaded)
    {
        // The dictionary is created before the request and filled inside the callback, so it is
        // only complete by the time onMissionsLoaded runs.
        Dictionary<int, List<PlayerMission>> missions = new Dictionary<int, List<PlayerMission>>();
        var endpoint = "missions.playerMissions";
        var kwargs = new Dictionary<string, object>() {
            { "group", "all"},
        };

        API.DoSingleApiCall(new APICall(endpoint, kwargs, (data, errors) =>
        {
            if (data.Exist("Missions"))
            {
                foreach (object map in data.Get("Missions") as List<object>)
                {
                    PlayerMission mission = new PlayerMission(new Data(map));
                    // The first mission of a category creates that category's list, and later
                    // missions of the same category are appended to it.
                    if (missions.ContainsKey(mission.Mission.CategoryID))
                    {
                        missions[mission.Mission.CategoryID].Add(mission);
                    }
                    else
                    {
                        List<PlayerMission> objList = new List<PlayerMission>();
                        objList.Add(mission);
                        missions.Add(mission.Mission.CategoryID, objList);
                    }
                }
            }

            if (onMissionsLoaded != null)
            {
                onMissionsLoaded(missions);
            }
        }));
    }
    
    /// <summary>
    /// Sends the same group argument as LoadMissions, but to the reach-level endpoint. The missions
    /// stay in one flat list in response order.
    /// </summary>
    public static void LoadLevelsMissions(Action<List<PlayerMission>> onMissionsLoaded)
    {
        List<PlayerMission> missions = new List<PlayerMission>();
        var endpoint = "missions.reachLevel";
        var kwargs = new Dictionary<string, object>() {
            { "group", "all"},
        };

        API.DoSingleApiCall(new APICall(endpoint, kwargs, (data, errors) =>
        {
            if (data.Exist("Missions"))
            {
                foreach (object map in data.Get("Missions") as List<object>)
                {
                    PlayerMission mission = new PlayerMission(new Data(map));
                    missions.Add(mission);
                }
            }

            if (onMissionsLoaded != null)
            {
                onMissionsLoaded(missions);
            }
        }));
    }

    /// <summary>
    /// Sends no arguments. Either value passed to the callback can be null when its key is absent,
    /// so callers must handle a missing season and a missing player record independently.
    /// </summary>
    public static void LoadSeasonInfos(Action<MissionSeason, SeasonPlayer> onSeasonInfosLoaded)
    {
        var endpoint = "missions.seasonData";
        
        API.DoSingleApiCall(new APICall(endpoint, null, (data, errors) =>
        {
            MissionSeason season = null;
            SeasonPlayer seasonPlayer = null;
            
            if (data.Exist("MissionSeason"))
            {
                season = new MissionSeason(new Data(data.Get("MissionSeason")));
            }
            
            if (data.Exist("SeasonPlayer"))
            {
                seasonPlayer = new SeasonPlayer(new Data(data.Get("SeasonPlayer")));
            }

            if (onSeasonInfosLoaded != null)
            {
                onSeasonInfosLoaded(season, seasonPlayer);
            }
        }));
    }
    
    /// <summary>
    /// Builds one SeasonLevel per entry of Levels, in response order. On errors, the first error
    /// message is shown in a popup and onLoaded never runs.
    /// </summary>
    public static void GetLevels(Action<List<SeasonLevel>> onLoaded)
    {
        const string EndPoint = "missions.levels";

        API.DoSingleApiCall(new APICall(EndPoint, null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }

            List<SeasonLevel> result = new List<SeasonLevel>();
            foreach (var v in data.Get("Levels") as List<object>)
            {
                result.Add(new SeasonLevel(new Data(v)));
            }

            if (onLoaded != null)
            {
                onLoaded(result);
            }
        }));
    }

    /// <summary>
    /// Claims the reward for one season level by that level's ID. The Reward objects built from the
    /// Rewards list are passed to onClaimed.
    /// </summary>
    public static void ClaimSeasonLevelReward(SeasonLevel level, Action<List<Reward>> onClaimed)
    {
        const string EndPoint = "missions.claim";

        var kwargs = new Dictionary<string, object>
        {
            { "id", level.ID }
        };
        
        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }

            List<Reward> result = new List<Reward>();
            foreach (var v in data.Get("Rewards") as List<object>)
            {
                result.Add(new Reward(new Data(v)));
            }

            if (onClaimed != null)
            {
                onClaimed(result);
            }
        }));
    }

    /// <summary>
    /// Reads one level's rewards and their text descriptions from the level rewards endpoint. When
    /// the keys are missing, both lists reach the callback empty rather than null.
    /// </summary>
    public static void GetSeasonLevelReward(SeasonLevel level, Action<List<Reward>, List<string>> onClaimed)
    {
        const string EndPoint = "missions.levelRewards";

        var kwargs = new Dictionary<string, object>
        {
            { "id", level.ID }
        };
        
        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }

            List<Reward> result = new List<Reward>();

            if (data.Exist("Rewards"))
            {
                foreach (var v in data.Get("Rewards") as List<object>)
                {
                    result.Add(new Reward(new Data(v)));
                }
            }
            
            List<string> purchaseDescription = new List<string>();

            // rewardsDescription can arrive as a plain string; in that case it is skipped and the
            // description list stays empty. Otherwise each entry is converted to text and passed
            // through TextUtils.GenerateLinksWithTag.
            if (data.Exist("rewardsDescription") && !(data.Get("rewardsDescription") is string))
            {
                purchaseDescription = new List<string>();
                foreach (var v in data.Get("rewardsDescription") as List<object>)
                {
                    purchaseDescription.Add(TextUtils.GenerateLinksWithTag(v.ToString()));
                }
            }

            if (onClaimed != null)
            {
                onClaimed(result, purchaseDescription);
            }
        }));
    }
}

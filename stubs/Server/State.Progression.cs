// Stand-in for the game's server: the state of progression (area 10) — missions and their progress, the
// mission season and its levels, player-level rewards, the rewards calendar, the slot machine and the
// workshop — seeded lazily from seed/progression.json, changed by the calls in Calls.Progression.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    /// <summary>One player's progression: mission counters, season points and claims, calendar days, slot bonus, craft.</summary>
    public class PlayerProgression
    {
        public Dictionary<int, int> MissionQuantity = new Dictionary<int, int>();
        public Dictionary<int, int> MissionLastProgress = new Dictionary<int, int>(); // progress of the last update
        public Dictionary<int, long> MissionUpdated = new Dictionary<int, long>();
        public int SeasonPoints;
        public HashSet<int> SeasonLevelsClaimed = new HashSet<int>();
        public HashSet<int> LevelPrizesGiven = new HashSet<int>();   // player levels whose prizes were given
        public HashSet<string> AdventClaimed = new HashSet<string>();
        public int SlotBonusAccumulated;
        public long SeasonSeenAt = ServerState.Now;                 // the mission season start this player was told of
        public JsonObject Craft;                                       // current craft (CauldronCraft keys) + "duration"
        public Dictionary<long, List<int>> BattleMissions = new Dictionary<long, List<int>>(); // per battle: the missions its end progressed
    }

    public partial class ServerPlayer
    {
        public PlayerProgression Progression = new PlayerProgression();
    }

    public partial class ServerState
    {
        JsonObject progressionSeed;
        public JsonObject ProgressionSeed => progressionSeed ??= AreaSeed("progression");

        public long MissionSeasonStart = Now;
        long missionSeasonEnd;
        public long MissionSeasonEnd
        {
            get { if (missionSeasonEnd == 0) missionSeasonEnd = MissionSeasonStart + (int)ProgressionSeed["season"]["days"] * 86400L; return missionSeasonEnd; }
            set { missionSeasonEnd = value; }
        }

        /// <summary>A new mission season starts: points, claims and seasonal missions start again.</summary>
        public void NewMissionSeason()
        {
            MissionSeasonStart = Now;
            missionSeasonEnd = 0;
            foreach (var p in Players.Values)
            {
                var pr = p.Progression;
                pr.SeasonPoints = 0;
                pr.SeasonLevelsClaimed.Clear();
                foreach (var m in Missions.Where(IsSeasonal)) { pr.MissionQuantity.Remove((int)m["id"]); pr.MissionLastProgress.Remove((int)m["id"]); }
            }
        }

        /// <summary>Tells once that a mission season started since the player was last told (general.initPlayer);
        /// a season past its end gives way to a new one.</summary>
        public bool TellNewMissionSeason(ServerPlayer p)
        {
            if (Now >= MissionSeasonEnd) NewMissionSeason();
            if (p.Progression.SeasonSeenAt >= MissionSeasonStart) return false;
            p.Progression.SeasonSeenAt = MissionSeasonStart;
            return true;
        }

        public IEnumerable<JsonObject> Missions => ProgressionSeed["missions"].AsArray().Select(m => m.AsObject());
        static readonly int[] SeasonalCategories = { 67, 68, 69 };
        public static bool IsSeasonal(JsonObject m) => SeasonalCategories.Contains((int)m["categoryID"]);

        public int SeasonPointsPerLevel => (int)ProgressionSeed["season"]["pointsPerLevel"];
        public int SeasonLevelCount => ProgressionSeed["seasonLevels"].AsArray().Count;
        public int SeasonLevel(ServerPlayer p) => Math.Min(SeasonLevelCount, p.Progression.SeasonPoints / SeasonPointsPerLevel);

        /// <summary>The calendar's days: from a few days before the server's start day, one per reward.</summary>
        public DateTime AdventFirstDay => DateTimeOffset.FromUnixTimeSeconds(StartTime).UtcDateTime.Date.AddDays(-(int)ProgressionSeed["advent"]["daysBeforeToday"]);

        /// <summary>A calendar day available today or before and not claimed yet (general.initPlayer).</summary>
        public bool HasAdventUnclaimed(ServerPlayer p) => Enumerable.Range(0, ProgressionSeed["advent"]["rewards"].AsArray().Count)
            .Select(i => AdventFirstDay.AddDays(i)).Any(d => d <= DateTime.UtcNow.Date && !p.Progression.AdventClaimed.Contains(d.ToString("yyyy-MM-dd")));

        Random slotRandom;
        public Random SlotRandom => slotRandom ??= new Random((int)ProgressionSeed["slotMachine"]["seed"]);
        public bool SlotUniqueRewardWon;

        /// <summary>Gives rewards (valleno, credits, a card...) to the player; answers them as the client's Reward reads them.</summary>
        public JsonArray GiveRewards(ServerPlayer p, JsonArray rewards)
        {
            var given = new JsonArray();
            foreach (var r in rewards)
            {
                string type = (string)r["type"];
                if (type == "card")
                {
                    int cid = (int)r["character"], level = (int)r["level"];
                    string state = (string)r["state"] ?? "";
                    p.Collection.Add(new OwnedCard { Id = NextId++, CharacterId = cid, Level = level, State = state });
                    given.Add(RewardCard(cid, level, state));
                    continue;
                }
                long v = (long)r["value"];
                if (type == "valleno") p.Valleno += v;
                else if (type == "credits") p.Credits += v;
                else if (type == "missionpoints") p.Progression.SeasonPoints += (int)v;
                given.Add(new JsonObject { ["type"] = type, ["value"] = v });
            }
            return given;
        }

        /// <summary>A reward as the client reads it (a card: the character with its level and state).</summary>
        public JsonObject RewardJson(JsonNode r) => (string)r["type"] == "card"
            ? RewardCard((int)r["character"], (int)r["level"], (string)r["state"] ?? "")
            : new JsonObject { ["type"] = (string)r["type"], ["value"] = (long)r["value"] };

        JsonObject RewardCard(int characterId, int level, string state)
        {
            var ch = (JsonObject)Character(characterId).DeepClone();
            ch["level"] = level; ch["state"] = state;
            return new JsonObject { ["type"] = "card", ["character"] = ch };
        }

        /// <summary>"100 Valleno", "5 Credits", "Wisp (level 1)".</summary>
        public string RewardText(JsonNode r) => (string)r["type"] switch
        {
            "card" => (string)Character((int)r["character"])["name"] + " (level " + (int)r["level"] + ")",
            "valleno" => (long)r["value"] + " Valleno",
            "credits" => (long)r["value"] + " Credits",
            var t => (long)r["value"] + " " + t,
        };
    }
}

// Stand-in for the game's server: the Rift's state (area 7). Each player's skill tree progress, objectives
// and current run; the run's rules and pools come from seed/rift.json, the Rift's public data (skills,
// leaders, factions, objectives) from seed.json's "rift" (therift.data).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class ServerPlayer
    {
        public bool RiftStarted;          // skill points and XP set from the seed on first use
        public int RiftXp, RiftXpFloor, RiftSkillPoints, RiftBest;
        public List<int> RiftSkills = new List<int>(), RiftAchievements = new List<int>();
        public JsonObject Rift;            // the current run (TheRift), null when none
        public int RiftShares;             // runs shared to the spot (spot.shareExternal)
    }

    public partial class ServerState
    {
        JsonObject riftSeed;
        public JsonObject RiftSeed => riftSeed ??= AreaSeed("rift");
        public HashSet<int> RiftDiscoveredAchievements = new HashSet<int>(); // paths already finished by someone this season
        public int NextRiftId = 1;

        public ServerPlayer RiftPlayer(ServerPlayer p)
        {
            if (!p.RiftStarted)
            {
                var n = RiftSeed["newPlayer"];
                p.RiftStarted = true;
                p.RiftSkillPoints = (int)n["skillPoints"]; p.RiftXp = (int)n["xp"]; p.RiftXpFloor = (int)n["xpFloor"];
            }
            return p;
        }

        /// <summary>Skill id -> parent skill id (0 for the root), from therift.data's tree.</summary>
        public Dictionary<int, int> RiftSkillParents()
        {
            var d = new Dictionary<int, int>();
            void Walk(JsonNode n, int parent)
            {
                int id = (int)n["Skill"]["id"];
                d[id] = parent;
                foreach (var c in n["next"].AsArray()) Walk(c, id);
            }
            foreach (var s in Rift["Skills"]?.AsArray() ?? new JsonArray()) Walk(s, 0);
            return d;
        }
    }
}

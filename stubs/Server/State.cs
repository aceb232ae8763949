// Stand-in for the game's server: its in-memory state (players, tokens, clans, characters, status page),
// loaded from seed.json and changed by the calls in Calls.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public class OwnedCard
    {
        public int Id, CharacterId, Level;
        public string State = ""; // "" normal, "p" prismatic...
    }

    public partial class ServerPlayer
    {
        public int Id;
        public string Name, Password = "", Email = "", Grade = "novice";
        public int Level = 1, Xp, XpMax = 100;
        public long Valleno, Credits;
        public JsonObject Onboarding = new JsonObject { ["isFightDone"] = true, ["areObjectivesDone"] = true };
        public List<OwnedCard> Collection = new List<OwnedCard>();
        public JsonObject Extra = new JsonObject(); // further fields of the client's Player, sent as they are
        public string MatchmakingState, TeamMatchmakingState; // "mode_startTimestamp_estimate" while in a queue

        public JsonObject ToClient()
        {
            var o = new JsonObject
            {
                ["id"] = Id, ["aao"] = Id, // Player.ID reads the field "aao"
                ["name"] = Name, ["grade"] = Grade, ["level"] = Level, ["valleno"] = Valleno, ["credits"] = Credits,
                ["currentLevelPoints"] = Xp, ["nextLevelPoints"] = XpMax, ["email"] = Email,
                ["isPasswordSet"] = Password != "", ["isConfirmed"] = Email != "", ["number"] = "", ["bio"] = "",
                ["pictureURL"] = "", ["avatarFrame"] = "none", ["availableAvatarFrames"] = new JsonArray("none"),
                ["battlePoints"] = 0, ["maxDecks"] = 10, ["country"] = "", ["available"] = true, ["status"] = "",
                ["XPReserve"] = new JsonObject { ["currentXP"] = 0, ["maxXP"] = 1000 },
                ["rankings"] = new JsonObject { ["efc"] = new JsonObject { ["league"] = 1 } },
            };
            foreach (var kv in Extra) o[kv.Key] = kv.Value?.DeepClone();
            return o;
        }
    }

    public partial class ServerState
    {
        public readonly long StartTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public int NextId = 5000;

        // status page (api/clientdata/)
        public bool Maintenance;
        public long MaintenanceEnd;
        public string RequiredVersion = "1.0.0";

        public Dictionary<int, ServerPlayer> Players = new Dictionary<int, ServerPlayer>();
        public Dictionary<string, string> TokenSecrets = new Dictionary<string, string>();
        public Dictionary<string, int> RequestTokens = new Dictionary<string, int>(); // request token -> player id (0 until register / web login)
        public Dictionary<string, int> AccessTokens = new Dictionary<string, int>();  // access token -> player id
        public List<JsonObject> Clans = new List<JsonObject>();
        public List<JsonObject> Characters = new List<JsonObject>();
        public JsonObject Config, Rift, NewPlayer;
        public JsonArray News;
        partial void SeedAreas(); // each area's state, in State.<Area>.cs, seeded from seed/<area>.json
        public static JsonObject AreaSeed(string area) => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed", area + ".json"))).AsObject();

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public readonly string BaseUrl; // http://127.0.0.1:PORT/

        public ServerState(string seedPath, string baseUrl)
        {
            BaseUrl = baseUrl;
            var seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            var st = seed["status"];
            Maintenance = (bool)st["maintenance"];
            MaintenanceEnd = (long)st["endTimestamp"];
            RequiredVersion = (string)st["version"];
            Config = seed["config"].AsObject();
            Rift = seed["rift"].AsObject();
            NewPlayer = seed["newPlayer"].AsObject();
            News = seed["news"].AsArray();
            foreach (var c in seed["clans"].AsArray()) Clans.Add(NormalizeClan(c.AsObject()));
            foreach (var c in seed["characters"].AsArray()) Characters.Add(NormalizeCharacter(c.AsObject()));
            foreach (var p in seed["players"].AsArray()) AddPlayer(p.AsObject());
            SeedAreas();
        }

        public ServerPlayer FindPlayer(string nameOrEmail) =>
            Players.Values.FirstOrDefault(p => string.Equals(p.Name, nameOrEmail, StringComparison.OrdinalIgnoreCase)
                || (p.Email != "" && string.Equals(p.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase)));

        public JsonObject Character(int id) => Characters.FirstOrDefault(c => (int)c["id"] == id);

        /// <summary>Creates a player from a seed-like description (name, password, email, level, valleno, credits, collection [[characterID, level(, state)]...]).</summary>
        public ServerPlayer AddPlayer(JsonObject d)
        {
            var p = new ServerPlayer
            {
                Id = d["id"] != null ? (int)d["id"] : NextId++, Name = (string)d["name"], Password = (string)d["password"] ?? "",
                Email = (string)d["email"] ?? "", Level = (int?)d["level"] ?? 1, Xp = (int?)d["xp"] ?? 0, XpMax = (int?)d["xpMax"] ?? 100,
                Valleno = (long?)d["valleno"] ?? 0, Credits = (long?)d["credits"] ?? 0,
            };
            if (d["lastLoginDaysAgo"] != null) p.LastLogin = Now - (int)d["lastLoginDaysAgo"] * 86400L;
            p.EfcSeasonSeen = (int?)d["efcSeasonSeen"] ?? 0;
            if (d["onboarding"] is JsonObject ob) p.Onboarding = (JsonObject)ob.DeepClone();
            foreach (var e in d["collection"]?.AsArray() ?? new JsonArray())
                p.Collection.Add(new OwnedCard { Id = NextId++, CharacterId = (int)e[0], Level = (int)e[1], State = e.AsArray().Count > 2 ? (string)e[2] : "" });
            Players[p.Id] = p;
            return p;
        }

        public string NewToken(string prefix)
        {
            string t = prefix + Guid.NewGuid().ToString("N");
            TokenSecrets[t] = Guid.NewGuid().ToString("N");
            return t;
        }

        static JsonObject Ability(JsonNode n, int id, int unlockLevel)
        {
            if (n is JsonObject o) return o;
            string text = (string)n ?? "";
            return new JsonObject
            {
                ["id"] = id, ["unlockLevel"] = unlockLevel, ["description"] = new JsonObject { ["en"] = text },
                ["longDescription"] = new JsonObject { ["en"] = text }, ["abilityData"] = new JsonObject(),
            };
        }

        static void Default(JsonObject o, string key, JsonNode value) { if (!o.ContainsKey(key)) o[key] = value; }

        // Fills what the client's Clan / Ability read: text bonuses become ability objects, descriptions per locale.
        JsonObject NormalizeClan(JsonObject c)
        {
            int id = (int)c["id"];
            c["bonus"] = Ability(c["bonus"]?.DeepClone(), 1000 + id, 0);
            c["nightBonus"] = c["nightBonus"] != null ? Ability(c["nightBonus"].DeepClone(), 2000 + id, 0) : new JsonObject();
            if (c["description"] is JsonValue v) c["description"] = new JsonObject { ["en"] = (string)v };
            Default(c, "timestampLastUpdate", StartTime);
            return c;
        }

        // Fills the keys CardData's constructor indexes directly, and the picture URLs / ability of each evo.
        JsonObject NormalizeCharacter(JsonObject c)
        {
            int id = (int)c["id"];
            if (c["description"] is JsonValue v) c["description"] = new JsonObject { ["en"] = (string)v };
            Default(c, "description", new JsonObject { ["en"] = (string)c["name"] });
            Default(c, "isMeteora", false); Default(c, "isNoel", false); Default(c, "isMiss", false);
            Default(c, "factionID", 1); Default(c, "EFC", "free"); Default(c, "tourney", "free");
            Default(c, "artist", new JsonObject { ["id"] = 0, ["name"] = "Artist" });
            Default(c, "timestampAvailable", 0); Default(c, "timestampLastUpdate", StartTime); Default(c, "next_evo_release_time", 0);
            foreach (var kv in c["evos"].AsObject())
            {
                var e = kv.Value.AsObject();
                string pic = BaseUrl + "img/characters/" + id + "_" + kv.Key + ".png";
                foreach (var k in new[] { "HDURL", "normalURL", "ILEHDURL", "ILENormalURL", "REHDURL", "RENormalURL" }) Default(e, k, pic);
                Default(e, "riftPower", (int)e["power"]);
                if (!e.ContainsKey("ability") && c["ability"] != null) e["ability"] = Ability(c["ability"].DeepClone(), id, (int)c["levelMin"]);
            }
            c.Remove("ability");
            return c;
        }
    }
}

// Stand-in for the game's server: the API calls, one plain handler per call name, working on ServerState.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        static JsonObject Page(IEnumerable<JsonNode> items, int page, int perPage, string key)
        {
            var l = items.ToList();
            return new JsonObject
            {
                [key] = new JsonArray(l.Skip(page * perPage).Take(perPage).Select(i => i.DeepClone()).ToArray()),
                ["hasNextPage"] = (page + 1) * perPage < l.Count,
            };
        }

        static int RequestTokenOwner(CallContext c)
        {
            if (!c.State.RequestTokens.TryGetValue(c.Token, out int id)) throw new ServerError(2, "Invalid request token");
            if (id == 0) throw new ServerError(4, "You are not logged in");
            return id;
        }

        // Every character with the player's owned counts: "lvl_<level>" (normal) and "lvl_<level>_<state>".
        static JsonObject CollectionEntry(ServerPlayer p, JsonObject ch)
        {
            int id = (int)ch["id"];
            var e = new JsonObject { ["id"] = id, ["clanID"] = (int)ch["clanID"] };
            foreach (var st in p.Collection.Where(o => o.CharacterId == id).Select(o => o.State).Append("").Distinct())
                for (int l = 1; l <= 5; l++) e["lvl_" + l + (st == "" ? "" : "_" + st)] = 0; // the client reads lvl_1..lvl_5 of each state
            foreach (var g in p.Collection.Where(o => o.CharacterId == id).GroupBy(o => "lvl_" + o.Level + (o.State == "" ? "" : "_" + o.State)))
                e[g.Key] = g.Count();
            return e;
        }

        // Each area's calls, in Calls.<Area>.cs.
        partial void RegisterHomeCalls();
        partial void RegisterCollectionCalls();
        partial void RegisterRoomsCalls();
        partial void RegisterBattleCalls();
        partial void RegisterTeamBattleCalls();
        partial void RegisterRiftCalls();
        partial void RegisterMarketCalls();
        partial void RegisterShopCalls();
        partial void RegisterProgressionCalls();
        partial void RegisterSettingsCalls();

        void RegisterCalls()
        {
            RegisterHomeCalls(); RegisterCollectionCalls(); RegisterRoomsCalls(); RegisterBattleCalls(); RegisterTeamBattleCalls();
            RegisterRiftCalls(); RegisterMarketCalls(); RegisterShopCalls(); RegisterProgressionCalls(); RegisterSettingsCalls();
            // --- authentication: request token -> register or web login -> access token ---
            Calls["auth.getRequestToken"] = c =>
            {
                string t = c.State.NewToken("rt");
                c.State.RequestTokens[t] = 0;
                return new JsonObject { ["oauth_token"] = t, ["oauth_token_secret"] = c.State.TokenSecrets[t] };
            };
            Calls["auth.register"] = c =>
            {
                if (!c.State.RequestTokens.ContainsKey(c.Token)) throw new ServerError(2, "Invalid request token");
                string name = c.Str("nicknameOrEmail").Trim(), password = c.Str("password"), email = c.Str("email").Trim();
                if (c.Bool("encoded")) password = Encoding.UTF8.GetString(Convert.FromBase64String(password));
                if (name == "") name = "Guest" + c.State.NextId; // guest account
                if (c.State.FindPlayer(name) != null) throw new ServerError(3, "This nickname is already taken");
                if (email != "" && c.State.FindPlayer(email) != null) throw new ServerError(3, "This e-mail is already used");
                var d = (JsonObject)c.State.NewPlayer.DeepClone();
                d["name"] = name; d["password"] = password; d["email"] = email;
                var p = c.State.AddPlayer(d);
                c.State.RequestTokens[c.Token] = p.Id;
                return new JsonObject { ["id"] = p.Id };
            };
            Calls["auth.authorizeToken"] = c => { RequestTokenOwner(c); return new JsonObject(); };
            Calls["auth.getAccessToken"] = c =>
            {
                int id = RequestTokenOwner(c);
                c.State.RequestTokens.Remove(c.Token);
                string t = c.State.NewToken("at");
                c.State.AccessTokens[t] = id;
                return new JsonObject { ["oauth_token"] = t, ["oauth_token_secret"] = c.State.TokenSecrets[t] };
            };
            Calls["auth.forgottenPassword"] = c =>
            {
                if (c.State.FindPlayer(c.Str("nicknameOrEmail").Trim()) == null) throw new ServerError(5, "No account matches this nickname or e-mail");
                return new JsonObject();
            };

            // --- session start ---
            Calls["general.config"] = c =>
            {
                var o = (JsonObject)c.State.Config.DeepClone();
                long now = ServerState.Now;
                o["timestampNextMissionReset"] = now + 86400 - now % 86400;
                o["missionSeasonEndTime"] = c.State.MissionSeasonEnd;
                o["EFCSeasonEndTime"] = now + 30 * 86400;
                o["timestampNextDailyRefresh"] = now + 300 - now % 300;
                o["Tourney"] = c.State.TourneyPlanning(); // tourney periods (rooms area)
                o["isYearlyRecapTime"] = c.State.IsYearlyRecapTime;
                return o;
            };
            Func<CallContext, JsonObject> player = c =>
            {
                bool newSeason = c.State.TellNewMissionSeason(c.Player);
                var o = c.State.LoginNews(c.Player, newSeason); // welcome back, login rewards, EFC season and votes
                o["Player"] = c.Player.ToClient(); o["Onboarding"] = c.Player.Onboarding.DeepClone();
                o["showNewMissionSeasonPopup"] = newSeason; o["hasAdventUnclaimedRewards"] = c.State.HasAdventUnclaimed(c.Player);
                return o;
            };
            Calls["general.doneOnboardingStep"] = c =>
            {
                if (c.Int("step") != 1) throw new ServerError(8, "Unknown onboarding step"); // 1: the missions opened
                c.Player.Onboarding["isFirstStepDone"] = true;
                return new JsonObject();
            };
            Calls["general.initPlayer"] = player;
            Calls["general.refreshPlayer"] = player;
            Calls["general.externalAccountTypes"] = c => new JsonObject { ["externalAccountTypeIDs"] = new JsonArray() };
            Calls["general.loginToSocketServer"] = c =>
            {
                List<SocketSession> l, older;
                lock (Sockets) l = Sockets.Where(s => s.PlayerId == c.Player.Id && !s.Valid).ToList();
                if (l.Count == 0) throw new ServerError(6, "No socket connection to validate");
                lock (Sockets) { older = Sockets.Where(s => s.PlayerId == c.Player.Id && s.Valid).ToList(); Sockets.RemoveAll(older.Contains); }
                foreach (var s in older) s.SendText("12:"); // the session logged in before: connected on another device
                foreach (var s in l) { s.Valid = true; s.SendText("20:"); s.SendText(ClubChatState(c)); }
                return new JsonObject();
            };
            Calls["clans.get"] = c => Page(c.State.Clans.Where(k => (long)k["timestampLastUpdate"] > c.Long("timestampLastUpdate")), c.Int("page"), 50, "Clans");
            Calls["characters.get"] = c => Page(c.State.Characters.Where(k => (long)k["timestampLastUpdate"] > c.Long("timestampLastUpdate")), c.Int("page"), 100, "Characters");
            Calls["characters.getOne"] = c => new JsonObject { ["Character"] = (c.State.Character(c.Int("id")) ?? throw new ServerError(7, "Unknown character")).DeepClone() };
            Calls["characters.getBoosters"] = c => new JsonObject { ["boostersData"] = new JsonArray() };
            Calls["collections.get"] = c => Page(c.State.Characters.Select(ch => MarketPrices(CollectionEntry(c.Player, ch), c.State)), c.Int("page"), c.Int("nbPerPage", 1000), "Collection");
            Calls["collections.certificates"] = c => new JsonObject { ["ILECertificates"] = new JsonArray(), ["RECertificates"] = new JsonArray() };
            Calls["therift.data"] = c => (JsonObject)c.State.Rift.DeepClone();

            // --- what Home asks on entering, answered with "nothing going on" ---
            Calls["news.get"] = c => new JsonObject { ["News"] = c.State.News.DeepClone() };
            Calls["news.live"] = c => new JsonObject { ["LiveNews"] = ServerState.AreaSeed("home")["liveNews"].DeepClone() };
        }
    }
}

// Stand-in for the game's server: classic battles (battles.*, the live ranking, fight dialogues, missions progressed
// in a battle). A plain rule: attack = power x (pillz played + 1), as the pillz box shows it; the higher attack wins the round (tie: the lower level,
// then the side that played first) and the loser loses the winner's damage (+2 with fury, which costs 3 pillz) in
// life. Abilities and clan bonuses (2 of a clan) of the plain "Attack/Power/Damage/Pillz +N" form apply ("Opp."
// for the other card). The server plays NPC sides: a card in order with its pillz spread over the cards left.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        public const int FuryCost = 3, FuryDamage = 2;

        /// <summary>Starts a battle of the player against an NPC of seed/battle.json or another player (default: the
        /// training NPC) and tells the players over the socket (17:battleID), as the server does when a match is made.</summary>
        public ServerBattle StartBattle(int playerId, int battleRuleId = 2, int opponentId = 900001)
        {
            ServerBattle b;
            lock (State) b = NewBattle(State, State.Players[playerId], opponentId, battleRuleId);
            foreach (var s in b.Sides) if (s.Npc == null) PushToPlayer(s.PlayerId, "17:" + b.Id);
            return b;
        }

        static ServerBattle NewBattle(ServerState st, ServerPlayer p, int opponentId, int ruleId)
        {
            if (st.OngoingBattle(p.Id) != null) throw new ServerError(3, "You are already in a battle");
            var seed = st.BattleSeed;
            var npc = st.Npc(opponentId);
            if (npc == null && !st.Players.ContainsKey(opponentId)) throw new ServerError(7, "Unknown opponent");
            var b = new ServerBattle { Id = st.NextId++, RuleId = ruleId, CreationTime = ServerState.Now, RoundStart = ServerState.Now, TurnPlayerId = p.Id };
            bool firstTutorial = npc != null && ruleId == 6 && npc["tutorial"] == null; // the onboarding's first fight: no pillz
            foreach (var m in npc?["tutorial"]?.AsArray() ?? new JsonArray()) b.Tutorial.Add((string)m);
            if (npc?["weather"] is JsonObject weather) b.Weather = (JsonObject)weather.DeepClone();
            for (int i = 0; i < 2; i++)
            {
                int life = (int)seed["life"], pillz = firstTutorial ? 0 : (int)seed["pillz"];
                var side = new BattleSide { PlayerId = i == 0 ? p.Id : opponentId, Npc = i == 0 ? null : npc, Life = life, BaseLife = life, Pillz = pillz, BasePillz = pillz };
                var cards = i == 1 && npc != null
                    ? npc["cards"].AsArray().Select(e => (ch: (int)e[0], lvl: (int)e[1], state: ""))
                    : st.Players[side.PlayerId].Collection.GroupBy(o => o.CharacterId).Select(g => g.First()).Select(o => (ch: o.CharacterId, lvl: o.Level, state: o.State));
                foreach (var c in cards.Take(4)) side.Cards.Add(new BattleCard { InBattleId = st.NextId++, CharacterId = c.ch, Level = c.lvl, State = c.state });
                if (side.Cards.Count < 4) throw new ServerError(8, "Not enough characters to fight");
                b.Sides[i] = side;
            }
            st.Battles[b.Id] = b;
            return b;
        }

        static JsonObject Evo(ServerState st, BattleCard k) => st.Character(k.CharacterId)["evos"][k.Level.ToString()].AsObject();

        static JsonObject PlayerJson(ServerState st, BattleSide s) => s.Npc == null ? st.Players[s.PlayerId].ToClient() : new JsonObject
        {
            ["id"] = s.PlayerId, ["aao"] = s.PlayerId, ["name"] = (string)s.Npc["name"], ["npcName"] = (string)s.Npc["name"], ["isNPC"] = true,
            ["level"] = (int)s.Npc["level"], ["grade"] = "NPC", ["pictureURL"] = "", ["avatarFrame"] = "none", ["country"] = "",
        };

        // A card as CardInBattle reads it; the viewer does not see the pillz/fury of an opponent's card not revealed yet.
        static JsonObject CardJson(ServerState st, ServerBattle b, BattleSide s, BattleCard k, int viewerId)
        {
            var ch = st.Character(k.CharacterId);
            var o = (JsonObject)ch.DeepClone();
            bool hidden = s.PlayerId != viewerId && k.RoundPlayed == b.Round;
            o["inBattleID"] = k.InBattleId; o["level"] = k.Level; o["state"] = k.State; o["serial"] = 0;
            o["isPlayerCard"] = s.PlayerId == viewerId; o["roundPlayed"] = k.RoundPlayed; o["roundWon"] = k.RoundWon;
            o["pillzUsed"] = hidden ? -1 : k.PillzUsed; o["isFury"] = !hidden && k.Fury;
            o["roundAttack"] = hidden ? -1 : k.Attack; o["roundPower"] = k.Power; o["roundDamage"] = k.Damage;
            o["extraRound"] = false; o["mockCharacterID"] = -1; o["infiltratedClanID"] = -1;
            if (Evo(st, k)["ability"] is JsonObject ability) o["Ability"] = AbilityJson(ability);
            o["Bonus"] = AbilityJson(Clan(st, k)["bonus"].AsObject());
            return o;
        }

        static JsonObject Clan(ServerState st, BattleCard k) => st.Clans.First(c => (int)c["id"] == (int)st.Character(k.CharacterId)["clanID"]);

        // What an ability's text does, in the form AbilityData reads: "Attack +6", "Power +1", "Damage +2", "Pillz +1",
        // "Opp. Power -1"...; other texts (protection, copy) do nothing here.
        static JsonObject Effect(JsonObject ability)
        {
            var m = System.Text.RegularExpressions.Regex.Match((string)ability["description"]?["en"] ?? "", @"^(Opp\. )?(Attack|Power|Damage|Pillz) ([+-])(\d+)$");
            if (!m.Success) return new JsonObject();
            return new JsonObject
            {
                ["sideAffected"] = m.Groups[1].Success ? "opponent" : "player",
                ["attributeAffected"] = new Dictionary<string, string> { ["Attack"] = "atk", ["Power"] = "pwr", ["Damage"] = "dmg", ["Pillz"] = "pillz" }[m.Groups[2].Value],
                ["attributeAction"] = m.Groups[3].Value == "+" ? "increase" : "decrease", ["value"] = int.Parse(m.Groups[4].Value),
            };
        }

        static JsonObject AbilityJson(JsonObject ability)
        {
            var o = (JsonObject)ability.DeepClone();
            o["descriptionInBattle"] = (string)ability["description"]?["en"];
            o["longDescriptionInBattle"] = (string)ability["longDescription"]?["en"] ?? (string)ability["description"]?["en"];
            o["abilityData"] = Effect(ability);
            return o;
        }

        // The effects that apply to a card this round: its ability, and its clan bonus when 2 of its side are of that clan.
        static IEnumerable<JsonObject> Effects(ServerState st, BattleSide s, BattleCard k)
        {
            if (Evo(st, k)["ability"] is JsonObject ability) yield return Effect(ability);
            if (s.Cards.Where(o => (int)Clan(st, o)["id"] == (int)Clan(st, k)["id"]).Select(o => o.CharacterId).Distinct().Count() >= 2) yield return Effect(Clan(st, k)["bonus"].AsObject());
        }

        static JsonObject SideJson(ServerState st, ServerBattle b, BattleSide s, int viewerId) => new JsonObject
        {
            ["Player"] = PlayerJson(st, s), ["life"] = s.Life, ["baseLife"] = s.BaseLife, ["pillz"] = s.Pillz, ["basePillz"] = s.BasePillz,
            ["Characters"] = new JsonArray(s.Cards.Select(k => (JsonNode)CardJson(st, b, s, k, viewerId)).ToArray()),
            ["postRoundAbilities"] = new JsonArray(), ["teamBattleEffects"] = new JsonArray(),
        };

        static JsonObject BattleJson(ServerState st, ServerBattle b, int viewerId)
        {
            var o = new JsonObject
            {
                ["id"] = b.Id, ["round"] = b.Round, ["turnPlayerID"] = b.Sides.FirstOrDefault(s => s.Played(b.Round) == null && b.Other(s.PlayerId).Played(b.Round) != null)?.PlayerId ?? b.TurnPlayerId, // whose turn it is now
                ["battleRuleID"] = b.RuleId, ["creationTime"] = b.CreationTime,
                ["roundTotalTime"] = (int)st.BattleSeed["roundTime"], ["roundElapsedTime"] = (int)Math.Min(ServerState.Now - b.RoundStart, (int)st.BattleSeed["roundTime"]),
                ["status"] = b.Status, ["Player0"] = SideJson(st, b, b.Sides[0], viewerId), ["Player1"] = SideJson(st, b, b.Sides[1], viewerId),
            };
            if (b.Weather != null) o["BattleWeather"] = b.Weather.DeepClone();
            if (b.TeamBattleId != 0) o["id_team_battle_manager"] = b.TeamBattleId;
            return o;
        }

        static ServerBattle PlayersBattle(CallContext c, string key, bool watch = false) // watch: a team battle's fight may be watched by its teams
        {
            if (!c.State.Battles.TryGetValue(c.Long(key), out var b) || b.Side(c.Player.Id) == null && !(watch && c.State.TeamBattleOf(b)?.Teams.Any(t => t.Members.Any(m => m.PlayerId == c.Player.Id)) == true)) throw new ServerError(1, "Invalid battle");
            return b;
        }

        // The NPC side plays when it is its turn: its next card, the pillz it has spread over the cards it has left.
        static void NpcPlays(ServerBattle b)
        {
            var npc = b.Sides.FirstOrDefault(s => s.Npc != null);
            if (npc == null || b.Status != "playing" || npc.Played(b.Round) != null) return;
            if (b.TurnPlayerId != npc.PlayerId && b.Other(npc.PlayerId).Played(b.Round) == null) return;
            var left = npc.Cards.Where(k => k.RoundPlayed < 0).ToList();
            Play(b, npc, left[0], npc.Pillz / left.Count, false);
        }

        static void Play(ServerBattle b, BattleSide s, BattleCard k, int pillz, bool fury)
        {
            k.RoundPlayed = b.Round; k.PillzUsed = pillz; k.Fury = fury;
            s.Pillz -= pillz + (fury ? FuryCost : 0);
        }

        // Both have played: the round's result, then the next round (the other side plays first) or the end.
        void ResolveRound(ServerState st, ServerBattle b)
        {
            var first = b.Side(b.TurnPlayerId);
            var second = b.Other(b.TurnPlayerId);
            var k1 = first.Played(b.Round); var k2 = second.Played(b.Round);
            var mods = new Dictionary<BattleCard, Dictionary<string, int>> { [k1] = new Dictionary<string, int>(), [k2] = new Dictionary<string, int>() };
            foreach (var (s, k, o) in new[] { (first, k1, k2), (second, k2, k1) })
                foreach (var e in Effects(st, s, k).Where(e => e.ContainsKey("value")))
                {
                    var target = (string)e["sideAffected"] == "player" ? k : o;
                    string attr = (string)e["attributeAffected"];
                    mods[target][attr] = mods[target].GetValueOrDefault(attr) + ((string)e["attributeAction"] == "increase" ? 1 : -1) * (int)e["value"];
                }
            foreach (var k in new[] { k1, k2 })
            {
                var evo = Evo(st, k);
                k.Power = Math.Max(0, (int)evo["power"] + mods[k].GetValueOrDefault("pwr"));
                k.Attack = Math.Max(0, k.Power * (k.PillzUsed + 1) + mods[k].GetValueOrDefault("atk"));
                k.Damage = Math.Max(0, (int)evo["damage"] + mods[k].GetValueOrDefault("dmg") + (k.Fury ? FuryDamage : 0));
            }
            first.Pillz = Math.Max(0, first.Pillz + mods[k1].GetValueOrDefault("pillz"));
            second.Pillz = Math.Max(0, second.Pillz + mods[k2].GetValueOrDefault("pillz"));
            bool firstWins = k1.Attack != k2.Attack ? k1.Attack > k2.Attack : k1.Level != k2.Level ? k1.Level < k2.Level : true;
            var (winner, loser, wk) = firstWins ? (first, second, k1) : (second, first, k2);
            wk.RoundWon = true;
            loser.Life = Math.Max(0, loser.Life - wk.Damage);
            b.Round++;
            b.RoundStart = ServerState.Now;
            b.TurnPlayerId = second.PlayerId;
            if (b.Round >= 4 || loser.Life == 0) EndBattle(st, b, "done", loser.Life == 0 ? winner.PlayerId : 0);
            else { NpcPlays(b); TeamFightMoved(b); }
        }

        // The end: winner (by life unless given), XP / valleno / tourney points for the real players, their results.
        void EndBattle(ServerState st, ServerBattle b, string status, int winnerId)
        {
            b.Status = status;
            var (s0, s1) = (b.Sides[0], b.Sides[1]);
            b.Ko = status == "done" && (s0.Life == 0 || s1.Life == 0);
            b.WinnerId = winnerId != 0 ? winnerId : s0.Life > s1.Life ? s0.PlayerId : s1.Life > s0.Life ? s1.PlayerId : 0;
            var seed = st.BattleSeed;
            foreach (var s in b.Sides.Where(s => s.Npc == null))
            {
                var p = st.Players[s.PlayerId];
                var other = b.Other(s.PlayerId);
                string result = b.WinnerId == 0 ? "draw" : b.WinnerId == p.Id ? "win" : "lose";
                int xp = result == "win" ? (int)seed["xpWin"] : (int)seed["xpLose"];
                long valleno = result == "win" ? (long)seed["vallenoWin"] : 0;
                p.Xp += xp;
                while (p.Xp >= p.XpMax) { p.Xp -= p.XpMax; p.Level++; p.XpMax += 50; }
                p.Valleno += valleno;
                string score = "", diff = "0";
                if (b.RuleId == 10) // tourney: 10 points a win, 2 a draw, 1 a fight
                {
                    int points = result == "win" ? 10 : result == "draw" ? 2 : 1;
                    p.TourneyScore += points; p.NbTourneyFights++;
                    score = p.TourneyScore.ToString(); diff = points.ToString();
                }
                if (other.Npc != null && b.RuleId == 6) p.Onboarding["isFightDone"] = true;
                ProgressBattleMissions(p, b, result == "win");
                var rewards = new JsonArray(new JsonObject { ["type"] = "xp", ["value"] = xp });
                if (valleno > 0) rewards.Add(new JsonObject { ["type"] = "valleno", ["value"] = valleno });
                var mine = SideJson(st, b, s, p.Id); var theirs = SideJson(st, b, other, p.Id);
                foreach (var j in new[] { mine, theirs }) { var pl = j["Player"].AsObject(); j.Remove("Player"); foreach (var kv in pl.ToList()) { pl.Remove(kv.Key); j[kv.Key] = kv.Value; } }
                b.Results[p.Id] = new JsonObject
                {
                    ["id"] = b.Id, ["result"] = result, ["score"] = score, ["scoreDiff"] = diff, ["Rewards"] = rewards, ["Player"] = mine, ["Opponent"] = theirs,
                    ["nextTutorialNPCID"] = other.Npc?["nextTutorialNPCID"] != null ? (int)other.Npc["nextTutorialNPCID"] : -1,
                };
            }
            if (b.RuleId == 10) foreach (var s in st.Battles.Values.Where(x => x.RuleId == 10 && (x == b || x.Status == "playing")).SelectMany(x => x.Sides).Where(s => s.Npc == null))
                PushToPlayer(s.PlayerId, b.Side(s.PlayerId) != null ? "57:" : "56:"); // the live ranking: its players' own, the other tourney fights'
            TeamFightMoved(b);
        }

        // A round past its time: whoever has not played loses by timeout.
        void CheckTimeout(ServerState st, ServerBattle b)
        {
            if (b.Status != "playing" || ServerState.Now - b.RoundStart <= (int)st.BattleSeed["roundTime"]) return;
            var late = b.Sides.FirstOrDefault(s => s.Played(b.Round) == null);
            if (late != null) EndBattle(st, b, "timeout", b.Other(late.PlayerId).PlayerId);
        }

        JsonArray ShortRanking(ServerState st, ServerPlayer me)
        {
            var ranked = st.Players.Values.Where(p => p.NbTourneyFights > 0 || p == me).OrderByDescending(p => p.TourneyScore).ThenBy(p => p.Id).ToList();
            return new JsonArray(ranked.Select((p, i) => (JsonNode)new JsonObject
            {
                ["rank"] = i + 1, ["score"] = p.TourneyScore, ["league"] = 1, ["nb_matches"] = p.NbTourneyFights, ["Player"] = p.ToClient(),
            }).ToArray());
        }

        partial void RegisterBattleCalls()
        {
            Calls["battles.ongoingBattleID"] = c =>
            {
                var b = c.State.OngoingBattle(c.Player.Id);
                return b == null ? new JsonObject() : new JsonObject { ["Battle"] = new JsonObject { ["id"] = b.Id } };
            };
            Calls["battles.status"] = c =>
            {
                if (c.Long("id") == 0) return new JsonObject(); // no battle
                var b = PlayersBattle(c, "id", true);
                CheckTimeout(c.State, b);
                NpcPlays(b);
                var o = new JsonObject { ["Battle"] = BattleJson(c.State, b, WatchedSide(c, b)?.PlayerId ?? c.Player.Id) }; // a team battle's fight: as the teammate sees it
                if (b.Tutorial.Count > 0) o["Tutorial"] = new JsonObject { ["messages"] = new JsonArray(b.Tutorial.Select(m => (JsonNode)m).ToArray()) };
                return o;
            };
            Calls["battles.challengeNpc"] = c =>
            {
                var npc = c.State.Npc(c.Int("playerID")) ?? throw new ServerError(7, "Unknown opponent");
                if (c.State.RoomsSeed["npcs"].AsArray().Any(n => (int)n["id"] == c.Int("playerID")) && !c.State.Npcs(c.Player.RoomID).Any(n => (int)n["id"] == c.Int("playerID")))
                    throw new ServerError(53, "This opponent is not in your room"); // a room's NPC is fought in its room
                var b = NewBattle(c.State, c.Player, (int)npc["id"], (int)npc["ruleID"]);
                return new JsonObject { ["Battle"] = new JsonObject { ["id"] = b.Id } };
            };
            Calls["battles.play"] = c =>
            {
                var b = PlayersBattle(c, "id");
                CheckTimeout(c.State, b);
                if (b.Status != "playing") throw new ServerError(4, "This battle is over");
                var me = b.Side(c.Player.Id);
                var card = me.Cards.FirstOrDefault(k => k.InBattleId == c.Long("characterInBattleID")) ?? throw new ServerError(5, "This character is not in your team");
                if (card.RoundPlayed >= 0) throw new ServerError(5, "This character has already fought");
                if (me.Played(b.Round) != null) throw new ServerError(5, "You have already played this round");
                if (b.TurnPlayerId != me.PlayerId && b.Other(me.PlayerId).Played(b.Round) == null) throw new ServerError(5, "It is not your turn");
                int pillz = c.Int("pillz"); bool fury = c.Bool("fury");
                if (pillz < 0 || pillz + (fury ? FuryCost : 0) > me.Pillz) throw new ServerError(6, "You don't have enough pillz");
                Play(b, me, card, pillz, fury);
                NpcPlays(b);
                if (b.Sides.All(s => s.Played(b.Round) != null)) ResolveRound(c.State, b);
                else PushToPlayer(b.Other(me.PlayerId).PlayerId, "1:"); // the other player: go and get the status
                return new JsonObject();
            };
            Calls["battles.quit"] = c =>
            {
                var b = PlayersBattle(c, "id");
                if (b.Status != "playing") throw new ServerError(4, "This battle is over");
                EndBattle(c.State, b, "left", b.Other(c.Player.Id).PlayerId);
                if (b.Other(c.Player.Id).Npc == null) PushToPlayer(b.Other(c.Player.Id).PlayerId, "1:");
                return new JsonObject();
            };
            Calls["battles.result"] = c =>
            {
                var b = PlayersBattle(c, "id", true);
                if (!b.Results.TryGetValue(c.Player.Id, out var r) && (r = WatcherResult(c, b)) == null) throw new ServerError(10, "The battle is not over");
                var o = new JsonObject { ["Battle"] = r.DeepClone() };
                if (b.RuleId == 10) o["Ranking"] = ShortRanking(c.State, c.Player);
                return o;
            };
            Calls["missions.progressedInBattle"] = c => new JsonObject
            {
                ["Missions"] = new JsonArray(c.Player.Progression.BattleMissions.GetValueOrDefault(PlayersBattle(c, "battleID", true).Id, new List<int>()).Distinct()
                    .Select(id => (JsonNode)PlayerMissionJson(c.Player, c.State.Missions.First(m => (int)m["id"] == id))).ToArray()),
            };
            Calls["rankings.getShort"] = c => new JsonObject { ["Ranking"] = ShortRanking(c.State, c.Player) };
            Calls["characterdialogues.getForBattle"] = c =>
            {
                var b = PlayersBattle(c, "id", true);
                var cards = b.Sides.SelectMany(s => s.Cards).ToList();
                return new JsonObject
                {
                    ["CharacterDialogues"] = new JsonArray(c.State.BattleSeed["dialogues"].AsArray()
                        .Where(d => cards.Any(k => k.CharacterId == (int)d["characterID"]))
                        .Select(d => (JsonNode)new JsonObject
                        {
                            ["id"] = (int)d["id"],
                            ["Lines"] = new JsonArray(d["lines"].AsArray().Select(l => (JsonNode)new JsonObject
                            {
                                ["characterInBattleID"] = cards.First(k => k.CharacterId == (int)d["characterID"]).InBattleId, ["text"] = (string)l,
                            }).ToArray()),
                        }).ToArray()),
                };
            };
        }
    }
}

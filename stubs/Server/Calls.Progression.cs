// Stand-in for the game's server: the calls of progression (area 10) — missions, mission season and levels,
// player-level rewards, the rewards calendar (advent), the slot machine and the workshop (craft) — on the
// state of State.Progression.cs. Missions progress through ProgressMissions (pushed as socket "11:").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace ServerStub
{
    public partial class GameServer
    {
        /// <summary>Progresses the player's missions counting this action ("slotmachine.spin", "battles.win"...);
        /// a mission done gives its prizes and season points; the player's client is told (socket 11). Answers the missions progressed.</summary>
        public List<int> ProgressMissions(ServerPlayer p, string action, int n = 1)
        {
            var pr = p.Progression;
            var progressed = new List<int>();
            int done = 0;
            foreach (var m in State.Missions.Where(m => (string)m["counts"] == action))
            {
                int id = (int)m["id"], qty = (int)m["quantity"];
                int before = pr.MissionQuantity.GetValueOrDefault(id);
                if (before >= qty) continue;
                int beforeId = m["missionBeforeID"] is JsonNode b ? (int)b : 0;
                if (beforeId != 0 && !MissionDone(p, State.Missions.First(x => (int)x["id"] == beforeId))) continue; // locked until the mission before is done
                int now = Math.Min(qty, before + n);
                pr.MissionQuantity[id] = now;
                progressed.Add(id);
                pr.MissionLastProgress[id] = now - before;
                pr.MissionUpdated[id] = pr.MissionUpdated.GetValueOrDefault(id) >= ServerState.Now ? pr.MissionUpdated[id] + 1 : ServerState.Now;
                if (now >= qty)
                {
                    State.GiveRewards(p, m["prizes"].AsArray());
                    if (ServerState.IsSeasonal(m)) pr.SeasonPoints += (int)m["points"];
                    if (action != "missions.done") done++;
                }
            }
            if (done > 0) progressed.AddRange(ProgressMissions(p, "missions.done", done));
            PushToPlayer(p.Id, "11:");
            return progressed;
        }

        /// <summary>A fight's end: the missions counting fights, and wins for its winner; kept for missions.progressedInBattle.</summary>
        public void ProgressBattleMissions(ServerPlayer p, ServerBattle b, bool won)
        {
            var progressed = ProgressMissions(p, "battles.fight");
            if (won) progressed.AddRange(ProgressMissions(p, "battles.win"));
            p.Progression.BattleMissions[b.Id] = progressed;
        }

        bool MissionDone(ServerPlayer p, JsonObject m) => p.Progression.MissionQuantity.GetValueOrDefault((int)m["id"]) >= (int)m["quantity"];

        JsonObject PlayerMissionJson(ServerPlayer p, JsonObject m)
        {
            var pr = p.Progression;
            int id = (int)m["id"], cat = (int)m["categoryID"];
            long now = ServerState.Now;
            long end = ServerState.IsSeasonal(m) ? State.MissionSeasonEnd
                : cat == 64 ? now + 86400 - now % 86400 : cat == 65 ? now + 7 * 86400 - now % (7 * 86400) : 0;
            var mission = new JsonObject
            {
                ["id"] = id, ["name"] = (string)m["name"], ["description"] = (string)m["description"], ["iconName"] = (string)m["iconName"],
                ["points"] = (int)m["points"], ["quantity"] = (int)m["quantity"], ["categoryID"] = cat, ["dateEnd"] = end,
                ["missionBeforeID"] = m["missionBeforeID"] is JsonNode b ? (int)b : 0, ["guidanceActionID"] = m["guidanceActionID"] is JsonNode g ? (int)g : 0,
            };
            return PlayerMissionJson(mission, pr.MissionQuantity.GetValueOrDefault(id), pr.MissionLastProgress.GetValueOrDefault(id),
                pr.MissionUpdated.GetValueOrDefault(id), MissionDone(p, m), m["prizes"].AsArray());
        }

        JsonObject PlayerMissionJson(JsonObject mission, int quantity, int progress, long updated, bool done, JsonArray prizes) => new JsonObject
        {
            ["quantity"] = quantity, ["dateUpdate"] = updated, ["progressSinceLastUpdate"] = progress, ["isNew"] = quantity == 0,
            ["isDone"] = done, ["mission"] = mission,
            ["missionPrize"] = new JsonArray(prizes.Select(r => (JsonNode)State.RewardJson(r)).ToArray()),
            ["prizesDescription"] = new JsonArray(prizes.Select(r => (JsonNode)State.RewardText(r)).ToArray()),
        };

        JsonArray SeasonLevelRewards(int id)
        {
            var levels = State.ProgressionSeed["seasonLevels"].AsArray();
            if (id < 1 || id > levels.Count) throw new ServerError(30, "Unknown season level");
            return levels[id - 1].AsArray();
        }

        JsonObject AdventDay(ServerPlayer p, int index, out string id)
        {
            var day = State.AdventFirstDay.AddDays(index);
            id = day.ToString("yyyy-MM-dd");
            var rewards = State.ProgressionSeed["advent"]["rewards"][index].AsArray();
            return new JsonObject
            {
                ["id"] = id, ["claimed"] = p.Progression.AdventClaimed.Contains(id), ["available"] = day <= DateTime.UtcNow.Date,
                ["Rewards"] = new JsonArray(rewards.Select(r => (JsonNode)State.RewardJson(r)).ToArray()),
            };
        }

        // One spin: reels 1 and 5 show 3 slots (stars possible), reels 2 to 4 show 4 (wilds and scatters possible).
        JsonObject Spin(int bet, bool bonus, out long won, out bool scatters)
        {
            var rnd = State.SlotRandom;
            var reels = new JsonObject();
            var ids = new List<int>[6];
            for (int r = 1; r <= 5; r++)
            {
                bool side = r == 1 || r == 5;
                var slots = new JsonArray();
                ids[r] = new List<int>();
                for (int i = 0; i < (side ? 3 : 4); i++)
                {
                    int roll = rnd.Next(side ? 11 : 13); // 0..9 symbols 1..10; side: 10 = star; middle: 10 = wild, 11-12 = scatter
                    int id; string type;
                    if (roll < 10) { id = roll + 1; type = "classic"; }
                    else if (side) { id = 11; type = "star"; }
                    else if (roll == 10) { id = rnd.Next(1, 11); type = "wild"; }
                    else { id = 12; type = bonus ? "classic" : "scatter"; }
                    ids[r].Add(type == "wild" ? 0 : id);
                    slots.Add(new JsonObject { ["id"] = id, ["type"] = type, ["multiplier"] = 1 });
                }
                reels[r.ToString()] = slots;
            }
            won = 0;
            foreach (int symbol in ids[1].Where(i => i <= 10).Distinct())
            {
                int length = 1;
                while (length < 5 && ids[length + 1].Any(i => i == symbol || i == 0)) length++;
                if (length >= 3) won += bet * (length == 3 ? 1 : length == 4 ? 5 : 20) / (bonus ? 1 : 2);
            }
            scatters = !bonus && new[] { 2, 3, 4 }.All(r => ids[r].Contains(12));
            return new JsonObject { ["slotsByReel"] = reels, ["valleno"] = won };
        }

        readonly List<Timer> craftTimers = new List<Timer>(); // kept alive until they fire

        void CraftDone(int playerId)
        {
            lock (State)
            {
                if (!State.Players.TryGetValue(playerId, out var p) || p.Progression.Craft == null) return;
            }
            PushToPlayer(playerId, "52:");
        }

        partial void RegisterProgressionCalls()
        {
            // --- missions and the mission season ---
            Calls["missions.playerMissions"] = c =>
            {
                string group = c.Str("group", "all");
                var list = c.State.Missions.Where(m => group != "objectives" || m["objective"] != null);
                return new JsonObject { ["Missions"] = new JsonArray(list.Select(m => (JsonNode)PlayerMissionJson(c.Player, m)).ToArray()), ["isBMRunning"] = false };
            };
            Calls["missions.seasonData"] = c =>
            {
                var s = c.State.ProgressionSeed["season"];
                var pr = c.Player.Progression;
                int level = c.State.SeasonLevel(c.Player);
                return new JsonObject
                {
                    ["MissionSeason"] = new JsonObject { ["title"] = (string)s["title"], ["description"] = (string)s["description"], ["banner"] = (string)s["banner"], ["endTimestamp"] = c.State.MissionSeasonEnd },
                    ["SeasonPlayer"] = new JsonObject
                    {
                        ["id"] = c.Player.Id, ["nbPoints"] = pr.SeasonPoints, ["level"] = level,
                        ["hasUnclaimedRewards"] = Enumerable.Range(1, level).Any(l => !pr.SeasonLevelsClaimed.Contains(l)),
                    },
                };
            };
            Calls["missions.levels"] = c =>
            {
                int level = c.State.SeasonLevel(c.Player);
                return new JsonObject
                {
                    ["Levels"] = new JsonArray(Enumerable.Range(1, c.State.SeasonLevelCount).Select(l => (JsonNode)new JsonObject
                    {
                        ["id"] = l, ["available"] = l <= level, ["claimed"] = c.Player.Progression.SeasonLevelsClaimed.Contains(l),
                    }).ToArray()),
                };
            };
            Calls["missions.claim"] = c =>
            {
                int id = c.Int("id");
                var rewards = SeasonLevelRewards(id);
                if (id > c.State.SeasonLevel(c.Player)) throw new ServerError(31, "Reach season level " + id + " to claim its rewards");
                if (!c.Player.Progression.SeasonLevelsClaimed.Add(id)) throw new ServerError(32, "These rewards are already claimed");
                var given = WithCollection(c.State, c.Player, c.State.GiveRewards(c.Player, rewards));
                ProgressMissions(c.Player, "missions.claim");
                return new JsonObject { ["Rewards"] = given };
            };
            Calls["missions.levelRewards"] = c =>
            {
                var rewards = SeasonLevelRewards(c.Int("id"));
                return new JsonObject
                {
                    ["Rewards"] = new JsonArray(rewards.Select(r => (JsonNode)c.State.RewardJson(r)).ToArray()),
                    ["rewardsDescription"] = new JsonArray(rewards.Select(r => (JsonNode)c.State.RewardText(r)).ToArray()),
                };
            };
            // Player levels: the reach-level missions around the player's level (the one before, the one reached, the next);
            // the prizes of each level reached are given once.
            Calls["missions.reachLevel"] = c =>
            {
                var all = c.State.ProgressionSeed["levelMissions"].AsArray().Select(m => m.AsObject()).OrderBy(m => (int)m["level"]).ToList();
                foreach (var m in all.Where(m => (int)m["level"] <= c.Player.Level))
                    if (c.Player.Progression.LevelPrizesGiven.Add((int)m["level"])) c.State.GiveRewards(c.Player, m["prizes"].AsArray());
                int reached = all.FindLastIndex(m => (int)m["level"] <= c.Player.Level);
                var window = all.Skip(Math.Max(0, reached - 1)).Take(3);
                return new JsonObject
                {
                    ["Missions"] = new JsonArray(window.Select(m =>
                    {
                        int level = (int)m["level"];
                        var mission = new JsonObject
                        {
                            ["id"] = 1000 + level, ["name"] = "Level " + level, ["description"] = "Reach level " + level, ["iconName"] = "level",
                            ["points"] = 0, ["quantity"] = level, ["categoryID"] = 0, ["dateEnd"] = 0, ["missionBeforeID"] = 0, ["guidanceActionID"] = 0,
                        };
                        return (JsonNode)PlayerMissionJson(mission, Math.Min(level, c.Player.Level), 0, 0, c.Player.Level >= level, m["prizes"].AsArray());
                    }).ToArray()),
                };
            };

            // --- rewards calendar ---
            Calls["advent.get"] = c => new JsonObject
            {
                ["Days"] = new JsonArray(Enumerable.Range(0, c.State.ProgressionSeed["advent"]["rewards"].AsArray().Count).Select(i => (JsonNode)AdventDay(c.Player, i, out _)).ToArray()),
            };
            Calls["advent.claim"] = c =>
            {
                string id = c.Str("id");
                int count = c.State.ProgressionSeed["advent"]["rewards"].AsArray().Count;
                int index = Enumerable.Range(0, count).FirstOrDefault(i => c.State.AdventFirstDay.AddDays(i).ToString("yyyy-MM-dd") == id, -1);
                if (index < 0) throw new ServerError(40, "Unknown calendar day");
                var day = AdventDay(c.Player, index, out _);
                if (!(bool)day["available"]) throw new ServerError(41, "Not available yet");
                if (!c.Player.Progression.AdventClaimed.Add(id)) throw new ServerError(42, "This day is already claimed");
                var given = WithCollection(c.State, c.Player, c.State.GiveRewards(c.Player, c.State.ProgressionSeed["advent"]["rewards"][index].AsArray()));
                ProgressMissions(c.Player, "advent.claim");
                return new JsonObject { ["Rewards"] = given };
            };

            // --- slot machine ---
            Calls["slotmachine.get"] = c => new JsonObject { ["bets"] = c.State.ProgressionSeed["slotMachine"]["bets"].DeepClone() };
            Calls["slotmachine.spin"] = c =>
            {
                var sm = c.State.ProgressionSeed["slotMachine"];
                int bet = c.Int("bet");
                if (!sm["bets"].AsArray().Any(b => (int)b == bet)) throw new ServerError(50, "Invalid bet");
                if (c.Player.Valleno < bet) throw new ServerError(51, "Not enough Valleno");
                c.Player.Valleno -= bet;
                var spins = new JsonArray();
                long total = 0;
                spins.Add(Spin(bet, false, out long won, out bool bonus));
                total += won;
                JsonArray rewards = null;
                if (bonus)
                {
                    for (int i = 0; i < (int)sm["bonusSpins"]; i++) { spins.Add(Spin(bet, true, out won, out _)); total += won; }
                    var ur = sm["uniqueReward"];
                    if (!c.State.SlotUniqueRewardWon && ++c.Player.Progression.SlotBonusAccumulated >= (int)ur["nbBonusToWin"])
                    {
                        c.State.SlotUniqueRewardWon = true;
                        foreach (int id in c.State.Players.Keys) PushToPlayer(id, "37:7:" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes((string)ur["description"][0]))); // a toast to all online: the immortal has been won
                        rewards = WithCollection(c.State, c.Player, c.State.GiveRewards(c.Player, new JsonArray(ur["reward"].DeepClone())));
                    }
                }
                c.Player.Valleno += total;
                ProgressMissions(c.Player, "slotmachine.spin");
                var o = new JsonObject { ["spins"] = spins, ["totalValleno"] = total, ["Player"] = c.Player.ToClient() };
                if (rewards != null) o["Rewards"] = rewards;
                return o;
            };
            Calls["slotmachine.uniqueReward"] = c =>
            {
                var ur = c.State.ProgressionSeed["slotMachine"]["uniqueReward"];
                if (c.State.SlotUniqueRewardWon) return new JsonObject { ["nbBonusToWin"] = 0, ["nbBonusAccumulated"] = 0, ["descriptionData"] = new JsonArray() };
                return new JsonObject
                {
                    ["nbBonusToWin"] = (int)ur["nbBonusToWin"], ["nbBonusAccumulated"] = c.Player.Progression.SlotBonusAccumulated,
                    ["descriptionData"] = ur["description"].DeepClone(),
                };
            };

            // --- workshop ---
            Func<CallContext, int, JsonObject> recipe = (c, id) =>
                c.State.ProgressionSeed["workshop"]["recipes"].AsArray().FirstOrDefault(r => (int)r["id"] == id)?.AsObject() ?? throw new ServerError(60, "Unknown recipe");
            Func<JsonObject, JsonObject> recipeJson = r => new JsonObject
            {
                ["id"] = (int)r["id"], ["name"] = (string)r["name"], ["costInKraftz"] = (long)r["costInKraftz"], ["rarity"] = (string)r["rarity"],
                ["slotsStates"] = r["slotsStates"].DeepClone(),
            };
            Func<CallContext, JsonObject, JsonObject> craftJson = (c, k) => new JsonObject
            {
                ["id_recipe"] = (int)k["id_recipe"], ["time_start"] = (long)k["time_start"] + (long)k["duration"], ["id_crafted_character"] = (int)k["id_crafted_character"], // when the crafted card is ready: the view counts down to it
                ["is_complete"] = ServerState.Now >= (long)k["time_start"] + (long)k["duration"],
            };
            Calls["craft.recipes"] = c => new JsonObject
            {
                ["Recipes"] = new JsonArray(c.State.ProgressionSeed["workshop"]["recipes"].AsArray().Select(r => (JsonNode)recipeJson(r.AsObject())).ToArray()),
            };
            // The recipe's pool: the characters of its rarity, with the player's copies per level and state.
            Calls["craft.pool"] = c =>
            {
                var r = recipe(c, c.Int("recipeID"));
                var states = r["slotsStates"].AsArray().SelectMany(s => s.AsArray().Select(x => (string)x)).Append("").Append((string)r["craftedState"]).Distinct().ToList();
                var pool = c.State.Characters.Where(ch => (string)ch["rarity"] == (string)r["rarity"]).Select(ch =>
                {
                    int id = (int)ch["id"];
                    var e = new JsonObject { ["id"] = id };
                    foreach (var st in states)
                        for (int l = 1; l <= 5; l++)
                            e["lvl_" + l + (st == "" ? "" : "_" + st)] = c.Player.Collection.Count(o => o.CharacterId == id && o.Level == l && o.State == st);
                    return (JsonNode)e;
                });
                return new JsonObject { ["Collection"] = new JsonArray(pool.ToArray()), ["slotsStates"] = r["slotsStates"].DeepClone() };
            };
            Calls["craft.start"] = c =>
            {
                var r = recipe(c, c.Int("recipeID"));
                var pr = c.Player.Progression;
                if (pr.Craft != null) throw new ServerError(61, "A craft is already brewing");
                var slots = r["slotsStates"].AsArray();
                var given = c.Params["charactersData"] as JsonArray ?? (c.Params["charactersData"] is JsonValue v ? JsonNode.Parse((string)v) as JsonArray : null);
                if (given == null || given.Count != slots.Count) throw new ServerError(62, "Not enough copies selected");
                int characterId = (int)given[0]["id"];
                var used = new List<OwnedCard>();
                for (int i = 0; i < slots.Count; i++)
                {
                    int id = (int)given[i]["id"], level = (int)given[i]["level"];
                    string state = (string)given[i]["state"] ?? "";
                    if (id != characterId || !slots[i].AsArray().Any(s => (string)s == state)) throw new ServerError(63, "These cards don't fit the recipe");
                    var card = c.Player.Collection.FirstOrDefault(o => o.CharacterId == id && o.Level == level && o.State == state && !used.Contains(o))
                        ?? throw new ServerError(64, "You don't own these cards");
                    used.Add(card);
                }
                if ((string)c.State.Character(characterId)["rarity"] != (string)r["rarity"]) throw new ServerError(63, "These cards don't fit the recipe");
                long cost = (long)r["costInKraftz"], duration = (long)c.State.ProgressionSeed["workshop"]["craftSeconds"];
                if (c.Player.Valleno < cost) throw new ServerError(65, "Not enough Valleno");
                c.Player.Valleno -= cost;
                foreach (var card in used) c.Player.Collection.Remove(card);
                pr.Craft = new JsonObject
                {
                    ["id_recipe"] = (int)r["id"], ["time_start"] = ServerState.Now, ["id_crafted_character"] = characterId,
                    ["duration"] = duration, ["state"] = (string)r["craftedState"],
                };
                int playerId = c.Player.Id;
                lock (craftTimers) craftTimers.Add(new Timer(_ => CraftDone(playerId), null, TimeSpan.FromSeconds(duration + 0.5), Timeout.InfiniteTimeSpan));
                ProgressMissions(c.Player, "craft.start");
                return new JsonObject { ["Craft"] = craftJson(c, pr.Craft) };
            };
            Calls["craft.get"] = c => c.Player.Progression.Craft == null ? new JsonObject() : new JsonObject { ["Craft"] = craftJson(c, c.Player.Progression.Craft) };
            Calls["craft.claim"] = c =>
            {
                var k = c.Player.Progression.Craft ?? throw new ServerError(66, "Nothing is brewing");
                if (!(bool)craftJson(c, k)["is_complete"]) throw new ServerError(67, "The craft is not finished yet");
                c.Player.Progression.Craft = null;
                int id = (int)k["id_crafted_character"];
                var rewards = c.State.GiveRewards(c.Player, new JsonArray(new JsonObject
                {
                    ["type"] = "card", ["character"] = id, ["level"] = (int)c.State.Character(id)["levelMin"], ["state"] = (string)k["state"],
                }));
                return new JsonObject { ["Rewards"] = WithCollection(c.State, c.Player, rewards), ["CollectionCharacter"] = CollectionEntry(c.Player, c.State.Character(id)) };
            };
        }
    }
}

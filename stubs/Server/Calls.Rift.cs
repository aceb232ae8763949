// Stand-in for the game's server: the Rift's calls (area 7): the Rift player and skill tree, ranking, and the run
// (TheRift) going through its steps: pick leader / pick / pick oculus / perks / play / map / rest / shield / training /
// game over. Plain rules: a duel is won when its winrate is above 50 (or exactly 50 at an even position).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        const int NO_RUN = 0, PICK_LEADER = 1, PICK = 2, PERKS = 3, PLAY = 4, MAP = 5, GAMEOVER = 6, REST = 7, SHIELD = 8, PICK_OCULUS = 9, TRAINING = 10;
        const int ST_FIRECAMP = 4, ST_LEADER = 5, ST_SHIELD_FACTORY = 6, ST_OCULUS = 7, ST_TRAINING = 12;

        partial void RegisterRiftCalls()
        {
            Calls["therift.get"] = c => c.Player.Rift == null ? new JsonObject() : Run(c.Player);
            Calls["therift.player"] = c => new JsonObject { ["Player"] = RiftPlayerJson(c.State, c.Player) };
            Calls["therift.ranking"] = c =>
            {
                var lines = c.State.RiftSeed["ranking"].AsArray().Select(l => (JsonObject)l.DeepClone())
                    .Concat(c.State.Players.Values.Where(p => p.RiftBest > 0).Select(p => new JsonObject
                    { ["name"] = p.Name, ["score"] = p.RiftBest, ["level"] = p.Level, ["grade"] = p.Grade, ["guild"] = "", ["pictureURL"] = "", ["flagURL"] = "" }))
                    .OrderByDescending(l => (int)l["score"]).ToList();
                var o = new JsonObject { ["Ranking"] = new JsonArray(lines.ToArray<JsonNode>()) };
                int rank = lines.FindIndex(l => (string)l["name"] == c.Player.Name);
                if (rank >= 0) o["playerRankingData"] = new JsonObject { ["rank"] = rank + 1, ["score"] = c.Player.RiftBest };
                return o;
            };
            Calls["therift.unlockSkill"] = c =>
            {
                var p = c.State.RiftPlayer(c.Player);
                int id = c.Int("id");
                var parents = c.State.RiftSkillParents();
                if (!parents.TryGetValue(id, out int parent)) throw new ServerError(70, "Unknown skill");
                if (p.RiftSkills.Contains(id)) throw new ServerError(71, "This skill is already unlocked");
                if (parent != 0 && !p.RiftSkills.Contains(parent)) throw new ServerError(72, "Unlock the previous skill first");
                if (p.RiftSkillPoints <= 0) throw new ServerError(73, "You don't have enough skill points to unlock this skill");
                p.RiftSkills.Add(id);
                p.RiftSkillPoints--;
                return new JsonObject();
            };
            Calls["therift.resetSkills"] = c =>
            {
                var p = c.State.RiftPlayer(c.Player);
                if (p.Rift != null) throw new ServerError(74, "You can't reset your skills while you have an ongoing rift run");
                if (p.RiftSkills.Count == 0) throw new ServerError(75, "You have no skill to reset");
                long cost = (int)c.State.Rift["resetVallenoPerSkill"] * (p.RiftSkills.Count + 1); // as the client counts: the tree's base (0) and each skill
                if (p.Valleno < cost) throw new ServerError(76, "You don't have enough valleno");
                p.Valleno -= cost;
                p.RiftSkillPoints += p.RiftSkills.Count;
                p.RiftSkills.Clear();
                return new JsonObject();
            };
            Calls["spot.shareExternal"] = c =>
            {
                if (c.Int("refTypeID") != 10 || c.Int("id") != c.Player.Id) throw new ServerError(77, "Nothing to share");
                c.Player.RiftShares++;
                return new JsonObject();
            };

            // --- the run ---
            Calls["therift.start"] = c =>
            {
                var p = c.State.RiftPlayer(c.Player);
                if (p.Rift != null && (int)p.Rift["step"] != NO_RUN) return Run(p); // resume
                StartRun(c.State, p);
                return Run(p);
            };
            Calls["therift.quit"] = c =>
            {
                var r = RunAt(c, -1);
                if ((int)r["step"] == GAMEOVER) throw new ServerError(78, "This run is already over");
                r["step"] = GAMEOVER;
                return Run(c.Player);
            };
            Calls["therift.pause"] = c => { var r = RunAt(c, REST); EnterMap(c, r, new JsonArray()); return Run(c.Player); };
            Calls["therift.shield"] = c => { var r = RunAt(c, SHIELD); EnterMap(c, r, new JsonArray()); return Run(c.Player); };
            Calls["therift.train"] = c => { var r = RunAt(c, TRAINING); EnterMap(c, r, new JsonArray()); return Run(c.Player); };
            Calls["therift.switch"] = c =>
            {
                var r = RunAt(c, -1);
                int step = (int)r["step"];
                if (step == MAP || step == GAMEOVER) throw new ServerError(79, "You can't switch cards now");
                var hand = r["player_hand"].AsArray();
                int a = Position(c.Int("switchPosition", -1), hand.Count), b = Position(c.Int("withPosition", -1), hand.Count);
                var ca = hand[a]; var cb = hand[b];
                hand[a] = null; hand[b] = null;
                hand[a] = cb; hand[b] = ca;
                Refresh(c.State, r);
                return Run(c.Player);
            };
            Calls["therift.pickLeader"] = c => PickCard(c, PICK_LEADER);
            Calls["therift.pickOculus"] = c => PickCard(c, PICK_OCULUS);
            Calls["therift.pick"] = c => PickCard(c, PICK);
            Calls["therift.perk"] = c =>
            {
                var r = RunAt(c, PERKS);
                var perks = r["perks"].AsArray();
                var perk = perks[Position(c.Int("perkPosition", -1), perks.Count)].AsObject();
                int id = (int)perk["id"], value = (int)perk["value"], hp = c.Int("handPosition", -1);
                var hand = r["player_hand"].AsArray();
                if ((id == 2 || id == 4) && (hp < 0 || hp >= hand.Count)) throw new ServerError(80, "Choose a card for this perk");
                switch (id)
                {
                    case 2:
                        var card = hand[hp];
                        if ((int)card["level"] >= (int)card["max_level"]) throw new ServerError(81, "This card can't evolve anymore");
                        card["level"] = (int)card["level"] + value;
                        card["power"] = (int)card["power"] + 10 * value;
                        break;
                    case 4: hand[hp]["power"] = (int)hand[hp]["power"] + value; break;
                    case 6: r["player_lives"] = Math.Min((int)r["player_max_lives"], (int)r["player_lives"] + value); break;
                    case 7: r["ai_lives"] = Math.Max(1, (int)r["ai_lives"] - value); break;
                    case 9: r["player_shield"] = (int)r["player_shield"] + value; break;
                }
                // the opponent takes its perk too
                var ai = (JsonObject)c.State.RiftSeed["aiPerk"].DeepClone();
                var aiHand = r["ai_hand"].AsArray();
                int at = (int)r["fights"] % aiHand.Count;
                aiHand[at]["power"] = (int)aiHand[at]["power"] + (int)ai["value"];
                ai["positions_applied"] = new JsonArray(at);
                r["last_ai_perk"] = ai;
                r["perks"] = new JsonArray();
                r["step"] = PLAY;
                Refresh(c.State, r);
                return Run(c.Player);
            };
            Calls["therift.play"] = c =>
            {
                var r = RunAt(c, PLAY);
                var rates = r["win_rates"].AsArray().Select(n => (int)n).ToList();
                var results = rates.Select((w, i) => w > 50 || (w == 50 && i % 2 == 0)).ToList();
                int wins = results.Count(x => x), damages = 2 * Math.Abs(2 * wins - results.Count);
                bool won = wins * 2 > results.Count;
                string who = won ? "ai" : "player";
                int shield = (int)r[who + "_shield"], absorbed = Math.Min(shield, damages);
                r[who + "_shield"] = shield - absorbed;
                r[who + "_lives"] = Math.Max(0, (int)r[who + "_lives"] - (damages - absorbed));
                r["fights"] = (int)r["fights"] + 1;
                if (won) r["victories"] = (int)r["victories"] + 1; else r["defeats"] = (int)r["defeats"] + 1;
                r["last_ai_perk"] = new JsonObject();
                if ((int)r["ai_lives"] <= 0 && (bool)r["is_tutorial"]) r["step"] = GAMEOVER; // the tutorial's run ends at its first KO (RiftTutorialUI's WIN line is at GAMEOVER)
                else if ((int)r["ai_lives"] <= 0)
                {
                    var seed = c.State.RiftSeed["run"];
                    var rewards = new JsonArray(new JsonObject { ["type"] = "theriftxp", ["value"] = (int)seed["stationXp"] });
                    AddRiftXp(c.Player, (int)seed["stationXp"]);
                    r["nb_rewards"] = (int)r["nb_rewards"] + rewards.Count;
                    EnterMap(c, r, rewards);
                }
                else if ((int)r["player_lives"] <= 0) r["step"] = GAMEOVER;
                else if ((int)r["nb_picks_left"] > 0) { r["step"] = PICK; r["picks"] = Picks(c.State, r); }
                else { r["step"] = PERKS; r["perks"] = Perks(c.State, r); }
                var o = Run(c.Player);
                o["results"] = new JsonArray(results.Select(x => (JsonNode)x).ToArray());
                o["damages"] = damages;
                return o;
            };
            Calls["therift.pickStage"] = c =>
            {
                var r = RunAt(c, MAP);
                var paths = r["map"]["paths"].AsArray();
                var path = paths[Position(c.Int("pickPosition", -1), paths.Count)].AsObject();
                var stage = (JsonObject)path["stage"].DeepClone();
                r["stage"] = stage;
                r["_achievement"] = (int?)path["_achievement"] ?? 0;
                r["healed_lives"] = 0; r["generated_shield"] = 0; r["added_power"] = 0;
                var run = c.State.RiftSeed["run"];
                var hand = r["player_hand"].AsArray();
                switch ((int)stage["id"])
                {
                    case ST_FIRECAMP:
                        int heal = Math.Min((int)run["heal"], (int)r["player_max_lives"] - (int)r["player_lives"]);
                        r["player_lives"] = (int)r["player_lives"] + heal; r["healed_lives"] = heal; r["step"] = REST; break;
                    case ST_SHIELD_FACTORY:
                        r["player_shield"] = (int)r["player_shield"] + (int)run["shield"]; r["generated_shield"] = (int)run["shield"]; r["step"] = SHIELD; break;
                    case ST_TRAINING:
                        foreach (var card in hand) card["power"] = (int)card["power"] + (int)run["training"];
                        r["added_power"] = (int)run["training"]; r["step"] = TRAINING; break;
                    case ST_LEADER: r["picks"] = Leaders(c.State, c.Player); r["step"] = PICK_LEADER; break;
                    case ST_OCULUS: r["picks"] = Specials(c.State, "oculus"); r["step"] = PICK_OCULUS; break;
                    default: NewOpponent(c.State, r); r["step"] = PLAY; break;
                }
                Refresh(c.State, r);
                return Run(c.Player);
            };
            Calls["therift.end"] = c =>
            {
                var r = RunAt(c, GAMEOVER);
                var p = c.Player;
                int stage = (int)r["stage"]["nb"], valleno = 10 * (int)r["victories"] + 10, xp = 20 * (int)r["fights"];
                p.Valleno += valleno;
                AddRiftXp(p, xp);
                p.RiftBest = Math.Max(p.RiftBest, stage);
                p.Rift = null;
                return new JsonObject { ["Rewards"] = new JsonArray(
                    new JsonObject { ["type"] = "valleno", ["value"] = valleno },
                    new JsonObject { ["type"] = "theriftxp", ["value"] = xp }) };
            };
        }

        JsonObject Run(ServerPlayer p)
        {
            if (p.Rift["map"] is JsonObject map) map["player"] = RiftPlayerJson(State, p); // the map's Rift player as it is now
            return new JsonObject { ["TheRift"] = p.Rift.DeepClone() };
        }

        static JsonObject RunAt(CallContext c, int step)
        {
            var r = c.Player.Rift;
            if (r == null) throw new ServerError(82, "You have no run in The Rift");
            if (step >= 0 && (int)r["step"] != step) throw new ServerError(83, "Your run is not at this step");
            return r;
        }

        static int Position(int pos, int count)
        {
            if (pos < 0 || pos >= count) throw new ServerError(84, "Invalid position");
            return pos;
        }

        static JsonObject RiftPlayerJson(ServerState s, ServerPlayer p)
        {
            s.RiftPlayer(p);
            return new JsonObject
            {
                ["id"] = p.Id, ["currentLevelXP"] = p.RiftXp, ["nextLevelXPFloor"] = p.RiftXpFloor, ["availableSkillPoints"] = p.RiftSkillPoints,
                ["skillsIDs"] = new JsonArray(p.RiftSkills.Select(i => (JsonNode)i).ToArray()),
                ["achievementsIDs"] = new JsonArray(p.RiftAchievements.Select(i => (JsonNode)i).ToArray()),
            };
        }

        static void AddRiftXp(ServerPlayer p, int xp)
        {
            p.RiftXp += xp;
            while (p.RiftXp >= p.RiftXpFloor) { p.RiftXp -= p.RiftXpFloor; p.RiftSkillPoints++; }
        }

        static JsonObject Stage(int id, int nb, JsonArray sets) => new JsonObject
        {
            ["id"] = id, ["nb"] = nb, ["nb_fights"] = 1, ["percentage_damage_increase"] = 0,
            ["stage_variables_sets"] = new JsonArray(sets.Select(s => (JsonNode)new JsonObject
            {
                ["id"] = (int)s[0],
                ["stage_variables"] = new JsonArray(new JsonObject { ["id"] = (int)s[0], ["id_affects"] = 0, ["id_affects_position"] = -1, ["affects_player"] = true, ["value"] = (int)s[1] }),
            }).ToArray()),
        };

        static JsonObject RiftCardOf(ServerState s, JsonObject ch, int level, int power) => new JsonObject
        {
            ["id"] = s.NextRiftId++, ["id_character"] = (int)ch["id"], ["id_faction"] = (int)ch["factionID"], ["name"] = (string)ch["name"],
            ["id_clan"] = (int)ch["clanID"], ["min_level"] = (int)ch["levelMin"], ["level"] = level, ["max_level"] = (int)ch["levelMax"],
            ["power"] = power, ["rarity"] = (string)ch["rarity"], ["state"] = "",
        };

        static int CardPower(JsonObject ch, int level) => 10 * (int)(ch["evos"]?[level.ToString()]?["power"] ?? 3);

        static void StartRun(ServerState s, ServerPlayer p)
        {
            var seed = s.RiftSeed["run"];
            var owned = p.Collection.OrderBy(o => o.Id).Take(7).ToList();
            if (owned.Count < 7) throw new ServerError(85, "You need at least 7 cards in your collection to enter The Rift");
            long now = ServerState.Now;
            var r = new JsonObject
            {
                ["id"] = s.NextRiftId++, ["date_creation"] = now, ["time_expiration"] = now + 86400 * (int)seed["days"],
                ["stage"] = Stage(1, 1, new JsonArray()), ["step"] = PLAY,
                ["player_lives"] = (int)seed["lives"], ["player_max_lives"] = (int)seed["lives"],
                ["player_shield"] = p.RiftSkills.Contains(3) ? 5 : 0, ["continues"] = 0,
                ["player_hand"] = new JsonArray(owned.Select(o => { var ch = s.Character(o.CharacterId); return (JsonNode)RiftCardOf(s, ch, o.Level, CardPower(ch, o.Level)); }).ToArray()),
                ["picks"] = new JsonArray(), ["perks"] = new JsonArray(), ["nb_rewards"] = 0,
                ["nb_picks_left"] = (int)seed["picks"] + (p.RiftSkills.Contains(2) ? 2 : 0) + (p.RiftSkills.Contains(10) ? 2 : 0),
                ["fights"] = 0, ["victories"] = 0, ["defeats"] = 0, ["last_ai_perk"] = new JsonObject(),
                ["player_global_leader_ability"] = new JsonObject(), ["ai_global_leader_ability"] = new JsonObject(),
                ["healed_lives"] = 0, ["generated_shield"] = 0, ["added_power"] = 0,
                ["is_tutorial"] = p.RiftSkills.Count == 0, ["prismatic_mode"] = false,
            };
            NewOpponent(s, r);
            if (p.RiftSkills.Contains(4)) { r["step"] = PICK_LEADER; r["picks"] = Leaders(s, p); }
            p.Rift = r;
            Refresh(s, r);
        }

        static void NewOpponent(ServerState s, JsonObject r)
        {
            var seed = s.RiftSeed["run"];
            int nb = (int)r["stage"]["nb"], power = (int)seed["aiPower"] + (int)seed["aiPowerPerStage"] * (nb - 1);
            int lives = (int)seed["aiLives"] + (int)seed["aiLivesPerStage"] * (nb - 1);
            r["ai_hand"] = new JsonArray(Enumerable.Range(0, 7).Select(i =>
            {
                var ch = s.Characters[(nb + i) % s.Characters.Count];
                return (JsonNode)RiftCardOf(s, ch, (int)ch["levelMin"], power);
            }).ToArray());
            r["ai_lives"] = lives; r["ai_max_lives"] = lives; r["ai_shield"] = 0;
        }

        // Win rates from the power of the cards face to face, the leader in hand and the player's leader bonus.
        static void Refresh(ServerState s, JsonObject r)
        {
            var hand = r["player_hand"].AsArray();
            var ai = r["ai_hand"]?.AsArray();
            var leader = hand.FirstOrDefault(h => (int)h["id_clan"] == 36);
            var bonus = leader == null ? null : s.Rift["Leaders"].AsArray().FirstOrDefault(l => (int)l["id"] == (int)leader["id_character"]);
            r["player_global_leader_ability"] = bonus?.DeepClone() ?? new JsonObject();
            r["win_rates"] = new JsonArray(Enumerable.Range(0, hand.Count).Select(i =>
                (JsonNode)Math.Clamp(50 + (int)hand[i]["power"] - (ai != null && i < ai.Count ? (int)ai[i]["power"] : 0), 5, 95)).ToArray());
        }

        static JsonArray Picks(ServerState s, JsonObject r)
        {
            int f = (int)r["fights"];
            return new JsonArray(Enumerable.Range(0, 3).Select(k =>
            {
                var ch = s.Characters[(3 * f + k) % s.Characters.Count];
                return (JsonNode)RiftCardOf(s, ch, (int)ch["levelMin"], CardPower(ch, (int)ch["levelMin"]));
            }).ToArray());
        }

        static JsonArray Perks(ServerState s, JsonObject r)
        {
            var pool = s.RiftSeed["perks"].AsArray();
            int f = (int)r["fights"];
            return new JsonArray(Enumerable.Range(0, 3).Select(k => pool[(f + k) % pool.Count].DeepClone()).ToArray());
        }

        static JsonArray Leaders(ServerState s, ServerPlayer p) => new JsonArray(s.RiftSeed["leaders"].AsArray()
            .Where(l => (int)l["skill"] == 0 || p.RiftSkills.Contains((int)l["skill"]))
            .Select(l => { var o = (JsonObject)l.DeepClone(); o.Remove("skill"); o["id"] = s.NextRiftId++; o["min_level"] = 1; o["state"] = ""; return (JsonNode)o; }).ToArray());

        static JsonArray Specials(ServerState s, string key) => new JsonArray(s.RiftSeed[key].AsArray()
            .Select(l => { var o = (JsonObject)l.DeepClone(); o["id"] = s.NextRiftId++; o["min_level"] = 1; o["state"] = ""; return (JsonNode)o; }).ToArray());

        // A pick replaces the hand card at handPosition; (-1, -1) skips.
        JsonObject PickCard(CallContext c, int step)
        {
            var r = RunAt(c, step);
            int pick = c.Int("pickPosition", -1), at = c.Int("handPosition", -1);
            if (pick != -1 || at != -1)
            {
                var picks = r["picks"].AsArray();
                var hand = r["player_hand"].AsArray();
                var card = picks[Position(pick, picks.Count)];
                Position(at, hand.Count);
                if (step == PICK)
                {
                    if ((int)r["nb_picks_left"] <= 0) throw new ServerError(86, "You have no draw left");
                    r["nb_picks_left"] = (int)r["nb_picks_left"] - 1;
                }
                picks.Remove(card);
                hand[at] = card;
            }
            r["picks"] = new JsonArray();
            if (step == PICK) { r["step"] = PERKS; r["perks"] = Perks(c.State, r); }
            else if (step == PICK_LEADER && (int)r["stage"]["id"] != ST_LEADER) r["step"] = PLAY; // the run's start
            else EnterMap(c, r, new JsonArray());
            Refresh(c.State, r);
            return Run(c.Player);
        }

        // The station is cleared: its rewards, the objective of its path, and the next stations to choose from.
        void EnterMap(CallContext c, JsonObject r, JsonArray rewards)
        {
            var p = c.Player;
            var stage = r["stage"].AsObject();
            int nb = (int)stage["nb"], done = 0;
            bool discovered = false;
            int achievement = (int?)r["_achievement"] ?? 0;
            r.Remove("_achievement");
            if (achievement != 0 && !p.RiftAchievements.Contains(achievement))
            {
                p.RiftAchievements.Add(achievement);
                done = achievement;
                discovered = c.State.RiftDiscoveredAchievements.Add(achievement);
                int rarity = (int?)c.State.Rift["Achievements"].AsArray().FirstOrDefault(a => (int)a["id"] == achievement)?["rarity"] ?? 0;
                if (discovered) // the other players hear of the path found
                    foreach (var other in c.State.Players.Keys.Where(id => id != p.Id).ToList())
                        PushToPlayer(other, "34:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Name)) + ":" + rarity);
            }
            var stations = c.State.RiftSeed["stations"].AsArray();
            var choices = stations[(nb - 1) % stations.Count].AsArray().Select(st =>
            {
                int ach = (int?)st["achievement"] ?? 0;
                bool known = ach != 0 && c.State.RiftDiscoveredAchievements.Contains(ach);
                return (JsonNode)new JsonObject
                {
                    ["stage"] = Stage((int)st["id"], nb + 1, st["sets"].AsArray()),
                    ["rarity"] = ach != 0 && p.RiftSkills.Contains(30) ? 1 : 0, ["title"] = (string)st["title"] ?? "",
                    ["discoveredBy"] = known ? "someone" : "", ["paths"] = new JsonArray(), ["rewards"] = new JsonArray(),
                    ["doneAchievementID"] = 0, ["discoveredByPlayer"] = false, ["isPrismatic"] = false,
                    ["isReward"] = (int)st["id"] <= 3, ["_achievement"] = ach,
                };
            }).ToArray();
            r["map"] = new JsonObject
            {
                ["stage"] = stage.DeepClone(), ["rarity"] = 0, ["title"] = "", ["discoveredBy"] = "", ["paths"] = new JsonArray(choices),
                ["rewards"] = rewards, ["doneAchievementID"] = done, ["discoveredByPlayer"] = discovered,
                ["player"] = RiftPlayerJson(c.State, p), ["isPrismatic"] = false, ["isReward"] = rewards.Count > 0,
            };
            r["picks"] = new JsonArray(); r["perks"] = new JsonArray();
            r["step"] = MAP;
        }
    }
}

// Stand-in for the game's server: the calls of rooms-matchmaking (area 4): modes and rooms, players in a room, daily boxes,
// the matchmaking queue (socket 15 / 16 / ack / 17), challenges of players (socket 29 / 30) and NPCs, the deck of a quick battle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        const int ClosedGraceMs = 10000;
        static long NextMidnight => ServerState.Now + 86400 - ServerState.Now % 86400;

        static JsonObject RoomToClient(ServerState s, JsonObject room)
        {
            var o = (JsonObject)room.DeepClone();
            var format = s.DeckFormat((long)room["id_deck_format"]);
            o["deckFormat"] = new JsonObject
            {
                ["id"] = (int)format["id"], ["name"] = (string)format["name"],
                ["criteria"] = new JsonArray(format["criteria"].AsArray().Select(t => (JsonNode)new JsonObject { ["name"] = (string)t, ["description"] = (string)t }).ToArray()),
            };
            return o;
        }

        static JsonObject DailyBoxToClient(RoomsDailyBox b) => new JsonObject
        {
            ["id_box"] = b.Id, ["nb_fights"] = b.NbFights, ["total_fights"] = b.TotalFights,
            ["next_in"] = b.OpenedUntil > ServerState.Now ? b.OpenedUntil - ServerState.Now : -1,
        };

        static JsonObject NpcToClient(ServerState s, JsonObject n, bool tutorialDone) => new JsonObject // its name and level: the battle's NPC
        {
            ["id"] = (int)n["id"], ["name"] = (string)s.Npc((int)n["id"])["name"], ["level"] = (int)s.Npc((int)n["id"])["level"], ["grade"] = "npc", ["available"] = true,
            ["Tutorial"] = new JsonObject { ["name"] = (string)n["tutorial"], ["isTutorialDone"] = tutorialDone },
            ["rankings"] = new JsonObject { ["efc"] = new JsonObject { ["league"] = 0 } },
        };

        static ServerPlayer Other(CallContext c, string key = "playerID") =>
            c.State.Players.GetValueOrDefault(c.Int(key)) ?? throw new ServerError(40, "Unknown player");

        long NewBattle(ServerPlayer player, ServerPlayer opponent) // the battle area's battle, by the rule of the player's room
        {
            var room = State.Room(player.RoomID);
            long id = NewBattle(State, player, opponent.Id, room != null ? (int)room["id_battle_rule"] : 1).Id;
            var players = new[] { player, opponent };
            foreach (var p in players) { p.BattleID = id; p.MatchmakingState = null; p.MatchOpponentId = 0; p.MatchAcked = false; }
            return id;
        }

        /// <summary>A player's game closed: unless their socket is back within a moment, they leave their room and the queues.</summary>
        public void SocketClosed(int playerId) => System.Threading.Tasks.Task.Delay(ClosedGraceMs).ContinueWith(_ =>
        {
            lock (Sockets) if (Sockets.Any(s => s.PlayerId == playerId)) return;
            lock (State)
            {
                if (!State.Players.TryGetValue(playerId, out var p)) return;
                p.RoomID = 0; p.MatchmakingState = null; p.TeamMatchmakingState = null;
                if (State.TeamOf(playerId) is ServerTeam t) t.Queued = false;
            }
        });

        partial void RegisterRoomsCalls()
        {
            // --- modes and rooms ---
            Calls["rooms.list"] = c => new JsonObject
            {
                ["rooms"] = new JsonArray(c.State.Rooms.Where(r => c.Str("group") != "events_only" || (int)r["id_battle_rule"] == 5)
                    .Select(r => (JsonNode)RoomToClient(c.State, r)).ToArray()),
            };
            Calls["rooms.content"] = c => new JsonObject { ["Room"] = RoomToClient(c.State, c.State.Room(c.Long("roomID")) ?? throw new ServerError(41, "Unknown room")) };
            Calls["rooms.playerData"] = c => new JsonObject
            {
                ["PlayerData"] = new JsonArray(c.State.Rooms.Select(r => (int)r["id_battle_rule"]).Distinct().Select(rule => (JsonNode)new JsonObject
                {
                    ["id_battle_rule"] = rule, ["rank"] = 0, ["league"] = 1, ["score"] = 0, ["nbFights"] = 0,
                    ["nbEvents"] = c.State.Rooms.Count(r => (int)r["id_battle_rule"] == rule && rule == 5),
                    ["nbTutorialsDone"] = c.State.TutorialsDone(c.Player), ["totalTutorials"] = (int)c.State.RoomsSeed["totalTutorials"],
                }).ToArray()),
                ["DailyBoxes"] = new JsonArray(c.State.DailyBoxes(c.Player).Select(b => (JsonNode)DailyBoxToClient(b)).ToArray()),
            };
            Calls["rooms.join"] = c =>
            {
                var room = c.State.Room(c.Long("id")) ?? throw new ServerError(41, "Unknown room");
                if (c.Player.Level < (int)room["min_level"]) throw new ServerError(42, "This room is locked until level " + room["min_level"]);
                c.Player.RoomID = (long)room["id"];
                return new JsonObject();
            };
            Calls["rooms.leave"] = c => { c.Player.RoomID = 0; return new JsonObject(); };
            Calls["rooms.onlinePlayers"] = c =>
            {
                if (c.Player.RoomID == 0) throw new ServerError(43, "You are not in a room");
                var players = c.State.Players.Values.Where(p => p.RoomID == c.Player.RoomID).Select(p => (JsonNode)p.ToClient());
                var npcs = c.State.Npcs(c.Player.RoomID).Select((n, i) => (JsonNode)NpcToClient(c.State, n, i < c.State.TutorialsDone(c.Player)));
                return new JsonObject { ["PlayersList"] = new JsonArray(npcs.Concat(players).ToArray()) };
            };

            // --- daily boxes: full after enough fights, opened once a day ---
            Calls["dailyboxes.open"] = c =>
            {
                var box = c.State.DailyBoxes(c.Player).FirstOrDefault(b => b.Id == c.Int("id")) ?? throw new ServerError(44, "Unknown daily box");
                if (box.OpenedUntil > ServerState.Now) throw new ServerError(45, "You already opened this Daily Box today");
                if (box.NbFights < box.TotalFights) throw new ServerError(46, "Play more fights to unlock this Daily Box");
                box.OpenedUntil = NextMidnight;
                box.NbFights = 0;
                c.Player.Valleno += box.Reward;
                return new JsonObject
                {
                    ["DailyBox"] = DailyBoxToClient(box),
                    ["Rewards"] = new JsonArray(new JsonObject { ["type"] = "valleno", ["value"] = box.Reward }),
                };
            };

            // --- matchmaking: 15 state while queued; two players of one mode are paired (16), each acks, then the battle (17) ---
            Calls["battles.quickBattle"] = c =>
            {
                long rule = c.Long("battleRuleID");
                if (!c.State.Rooms.Any(r => (long)r["id_battle_rule"] == rule)) throw new ServerError(47, "Unknown game mode");
                if (c.Player.MatchmakingState != null || c.Player.MatchOpponentId != 0) throw new ServerError(48, "You are already in matchmaking");
                c.Player.MatchmakingState = rule + "_" + ServerState.Now + "_" + (int)c.State.RoomsSeed["matchmakingEstimate"];
                PushToPlayer(c.Player.Id, "15:" + c.Player.MatchmakingState);
                var opponent = c.State.Players.Values.FirstOrDefault(p => p != c.Player && p.MatchOpponentId == 0 && p.MatchmakingState != null && p.MatchmakingState.StartsWith(rule + "_"));
                if (opponent != null && rule.ToString() == ModeTeamDraft) // a random team: both form it (41 with the mate's id), then team matchmaking
                {
                    c.Player.MatchmakingState = opponent.MatchmakingState = null;
                    PushToPlayer(c.Player.Id, "41:" + opponent.Id);
                    PushToPlayer(opponent.Id, "41:" + c.Player.Id);
                }
                else if (opponent != null)
                {
                    c.Player.MatchOpponentId = opponent.Id;
                    opponent.MatchOpponentId = c.Player.Id;
                    PushToPlayer(c.Player.Id, "16:" + opponent.Id);
                    PushToPlayer(opponent.Id, "16:" + c.Player.Id);
                }
                return new JsonObject();
            };
            Calls["battles.stopQuickBattle"] = c =>
            {
                if (c.Player.MatchOpponentId != 0) throw new ServerError(49, "An opponent has already been found");
                c.Player.MatchmakingState = null;
                return new JsonObject();
            };
            SocketCommands.Add((session, p, msg) =>
            {
                if (msg != "ack" || p == null) return;
                lock (State)
                {
                    if (p.MatchOpponentId == 0 || !State.Players.TryGetValue(p.MatchOpponentId, out var opponent)) return;
                    p.MatchAcked = true;
                    if (!opponent.MatchAcked && IsSocketValid(opponent.Id)) return; // waits for the other ack
                    long id = NewBattle(p, opponent);
                    PushToPlayer(p.Id, "17:" + id);
                    PushToPlayer(opponent.Id, "17:" + id);
                }
            });
            Calls["battles.quickBattleDeck"] = c =>
            {
                var decks = Calls["collections.decks"](new CallContext { Server = this, State = c.State, Name = "collections.decks", Token = c.Token, Player = c.Player, Params = new JsonObject() });
                var current = decks["Decks"].AsArray().FirstOrDefault(d => (bool?)d["isCurrent"] == true) ?? throw new ServerError(50, "Select a deck first");
                var characters = current["Characters"] ?? Calls["collections.deck"](new CallContext { Server = this, State = c.State, Name = "collections.deck", Token = c.Token, Player = c.Player, Params = new JsonObject { ["id"] = current["id"].DeepClone() } })["Deck"]["Characters"];
                return new JsonObject { ["CharactersList"] = characters.DeepClone() };
            };

            // --- challenges: a player of the same room gets 29 and answers (accept: battle 17, refuse: 30); NPCs of the room fight at once ---
            Calls["battles.challenge"] = c =>
            {
                var target = Other(c);
                if (target == c.Player || target.RoomID == 0 || target.RoomID != c.Player.RoomID) throw new ServerError(51, "This player is not in your room");
                target.ChallengedBy = c.Player.Id;
                PushToPlayer(target.Id, "29:" + c.Player.Id + ":" + c.Player.Name + ":" + Convert.ToBase64String(Encoding.UTF8.GetBytes(c.Str("message"))));
                return new JsonObject();
            };
            Calls["battles.acceptChallenge"] = c =>
            {
                var challenger = Other(c);
                if (c.Player.ChallengedBy != challenger.Id) throw new ServerError(52, "This challenge is no longer valid");
                c.Player.ChallengedBy = 0;
                long id = NewBattle(c.Player, challenger);
                PushToPlayer(challenger.Id, "17:" + id);
                return new JsonObject { ["Battle"] = new JsonObject { ["id"] = id } };
            };
            Calls["battles.refuseChallenge"] = c =>
            {
                var challenger = Other(c);
                if (c.Player.ChallengedBy == challenger.Id)
                {
                    c.Player.ChallengedBy = 0;
                    PushToPlayer(challenger.Id, "30:");
                }
                return new JsonObject();
            };
        }
    }
}

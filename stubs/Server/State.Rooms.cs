// Stand-in for the game's server: the state of rooms-matchmaking (area 4): the rooms of each mode, their deck formats and
// NPCs, each player's room, daily boxes, matchmaking queue and challenges; loaded on first use from seed/rooms.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public class RoomsDailyBox
    {
        public int Id, NbFights, TotalFights, Reward;
        public long OpenedUntil; // 0 while not opened today; else when it can be opened again
    }

    public partial class ServerPlayer
    {
        public long RoomID; // the room the player is in (0: none)
        public int TutorialsDone = -1; // -1: the seed's number for a new player
        public List<RoomsDailyBox> DailyBoxes; // filled on first use from the seed
        public int MatchOpponentId; // opponent found (socket 16 sent), waiting for the acks
        public bool MatchAcked;
        public int ChallengedBy; // player whose challenge (socket 29) waits for an answer
        public long BattleID; // last battle created by matchmaking or a challenge
    }

    public partial class ServerState
    {
        JsonObject roomsSeed;
        public JsonObject RoomsSeed => roomsSeed ??= AreaSeed("rooms");
        public IEnumerable<JsonObject> Rooms => RoomsSeed["rooms"].AsArray().Select(r => r.AsObject());
        public JsonObject Room(long id) => Rooms.FirstOrDefault(r => (long)r["id"] == id);
        public JsonObject DeckFormat(long id) => RoomsSeed["deckFormats"].AsArray().Select(f => f.AsObject()).FirstOrDefault(f => (long)f["id"] == id);
        public IEnumerable<JsonObject> Npcs(long roomId) => RoomsSeed["npcs"].AsArray().Select(n => n.AsObject()).Where(n => (long)n["room"] == roomId);

        public int TutorialsDone(ServerPlayer p) => p.TutorialsDone >= 0 ? p.TutorialsDone : (int)RoomsSeed["newPlayerTutorialsDone"];

        public List<RoomsDailyBox> DailyBoxes(ServerPlayer p) => p.DailyBoxes ??= RoomsSeed["dailyBoxes"].AsArray().Select(b => new RoomsDailyBox
        {
            Id = (int)b["id_box"], NbFights = (int)b["nb_fights"], TotalFights = (int)b["total_fights"], Reward = (int)b["reward"],
        }).ToList();

        /// <summary>Tourney periods around now: one every "every" seconds lasting "length" (client parameter "Tourney").</summary>
        public JsonObject TourneyPlanning()
        {
            long every = (long)RoomsSeed["tourney"]["every"], length = (long)RoomsSeed["tourney"]["length"], start = Now - Now % every;
            return new JsonObject
            {
                ["planning"] = new JsonArray(Enumerable.Range(0, 3).Select(k => (JsonNode)new JsonObject
                {
                    ["startUnixtime"] = start + k * every, ["endUnixtime"] = start + k * every + length,
                }).ToArray()),
            };
        }
    }
}

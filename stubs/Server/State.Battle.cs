// Stand-in for the game's server: battle state (classic battles against an NPC played by the server, or between
// two players), loaded lazily from seed/battle.json (NPCs, fight dialogues, life/pillz/round time, XP and rewards).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public class BattleCard
    {
        public long InBattleId;
        public int CharacterId, Level;
        public string State = "";
        public int RoundPlayed = -1, PillzUsed = -1, Attack = -1, Power = -1, Damage = -1;
        public bool RoundWon, Fury;
    }

    public class BattleSide
    {
        public int PlayerId;
        public JsonObject Npc; // the seed's NPC when the server plays this side
        public int Life, BaseLife, Pillz, BasePillz;
        public List<BattleCard> Cards = new List<BattleCard>();
        public BattleCard Played(int round) => Cards.FirstOrDefault(k => k.RoundPlayed == round);
    }

    public class ServerBattle
    {
        public long Id;
        public int RuleId;
        public long CreationTime, RoundStart;
        public int Round;                  // index of the round being played (0..3), 4 once the four are played
        public string Status = "playing"; // "playing", "done", "left" (someone forfeited), "timeout"
        public int TurnPlayerId;           // who plays first this round
        public int WinnerId;               // 0: draw
        public bool Ko;
        public BattleSide[] Sides = new BattleSide[2];
        public List<string> Tutorial = new List<string>();
        public JsonObject Weather;         // {"id", "value"} or null
        public int TeamBattleId;           // a fight of a team battle (0: none)
        public Dictionary<int, JsonObject> Results = new Dictionary<int, JsonObject>(); // per player: what battles.result answers, set when the battle ends
        public BattleSide Side(int playerId) => Sides.FirstOrDefault(s => s.PlayerId == playerId);
        public BattleSide Other(int playerId) => Sides.First(s => s.PlayerId != playerId);
    }

    public partial class ServerPlayer
    {
        public int TourneyScore, NbTourneyFights; // live ranking (rankings.getShort)
    }

    public partial class ServerState
    {
        JsonObject battleSeed;
        public JsonObject BattleSeed => battleSeed ??= AreaSeed("battle");
        public Dictionary<long, ServerBattle> Battles = new Dictionary<long, ServerBattle>();
        public JsonObject Npc(int id) => BattleSeed["npcs"].AsArray().Select(n => n.AsObject()).FirstOrDefault(n => (int)n["id"] == id);

        /// <summary>The battle the player is in and that is still going on, if any.</summary>
        public ServerBattle OngoingBattle(int playerId) => Battles.Values.LastOrDefault(b => b.Status == "playing" && b.Side(playerId) != null);
    }
}

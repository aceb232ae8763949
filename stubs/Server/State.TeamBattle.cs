// Stand-in for the game's server: the state of 2v2 team battles (teams, their members, the team battle's steps).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public class TeamMember
    {
        public int PlayerId;
        public string Name;
        public bool Ai, Ready, Forfeit;
        public List<int> Bans = new List<int>(), Picks = new List<int>(); // a pick 0: done picking
        public JsonArray Deck = new JsonArray();
    }

    public class ServerTeam
    {
        public int Id;
        public bool Manual, Queued;
        public List<TeamMember> Members = new List<TeamMember>(); // the first is the leader
        public ServerTeamBattle Battle;
    }

    public class ServerTeamBattle
    {
        public int Id, Step = 1, Turn; // Turn: index in TurnOrder during bans (2) and picks (3)
        public long Created, StepStart, LastForfeit;
        public List<ServerTeam> Teams = new List<ServerTeam>();
        public int WinningTeamId = -1;
        public List<ServerBattle> Fights = new List<ServerBattle>(); // step 5: member i of each team against each other; FightTurn: the fight being played
        public int FightTurn;
        public Dictionary<int, int> Life = new Dictionary<int, int>(); // step 6: per team, the life its members had left
        public Dictionary<int, (int Score, int Xp)> Scores = new Dictionary<int, (int, int)>(); // step 6: per member, their new team score and xp
        public List<TeamMember> TurnOrder => new[] { Teams[0].Members[0], Teams[1].Members[0], Teams[0].Members[1], Teams[1].Members[1] }.ToList();
    }

    public partial class ServerPlayer
    {
        public int TeamScore = GameServer.TeamBaseScore; // the team battles' score
    }

    public partial class ServerState
    {
        public readonly Dictionary<int, ServerTeam> Teams = new Dictionary<int, ServerTeam>();
        public ServerTeamBattle TeamBattleOf(ServerBattle fight) => Teams.Values.Select(t => t.Battle).FirstOrDefault(b => b != null && b.Fights.Contains(fight));
        public ServerTeam TeamOf(int playerId) => Teams.Values.FirstOrDefault(t => t.Members.Any(m => !m.Ai && m.PlayerId == playerId));
    }
}

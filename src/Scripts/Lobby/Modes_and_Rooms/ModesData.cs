using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Battle rules
/// </summary>
public class BattleRule : ServerObject
{
    /// <summary>Battle rule ID</summary>
    private int id;
    /// <summary>Rooms of this battle rule</summary>
    private List<Room> rooms = new List<Room>();
    /// <summary>Player data of the ongoing season in this mode</summary>
    private BattleRulePlayerData playerData;

    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accesses attribute rooms</summary>
    public List<Room> Rooms { get { return rooms; } }
    /// <summary>Accesses attribute playerData</summary>
    public BattleRulePlayerData PlayerData { get { return playerData; } set { playerData = value; } }

    /// <summary>
    /// Gets the minimum level required to have access to a room of this battle rule
    /// </summary>
    public int MinLevel
    {
        get
        {
            // Starts at 0 when there are no rooms, so the clamp below returns 1. Rooms at levels 5
            // and 3 give 3. A room at level 0 still gives 1.
            int result = rooms.Count > 0 ? int.MaxValue : 0;
            foreach (Room room in rooms)
            {
                result = Math.Min(result, room.MinLevel);
            }
            if (result < 1)
            {
                result = 1;
            }
            return result;
        }
    }

    /// <summary>Constructor with modeID</summary>
    /// <param name="modeID">Mode ID</param>
    public BattleRule(int modeID)
    {
        id = modeID;
    }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data to initialize battle rule</param>
    public BattleRule(Data data)
    {
        // The Room constructor calls this with data holding only an "id" entry when the room has
        // no embedded battle rule.
        base.SetData(data);
    }

    /// <summary>Gets the display name of this battle rule</summary>
    /// <returns>Display name</returns>
    public string GetDisplayName()
    {
        return ModesConfig.GetModeName(id);
    }

    /// <summary>Gets room by id in this battle rule</summary>
    /// <param name="id">Room id to retrieve</param>
    /// <returns>null if id not found, room found otherwise</returns>
    public Room GetRoom(long id)
    {
        foreach (Room r in rooms)
        {
            if (r.ID == id)
            {
                return r;
            }
        }
        return null;
    }

    /// <summary>Adds room to battle rule list of rooms</summary>
    /// <param name="r">Room to add</param>
    public void AddRoom(Room r)
    {
        // Rooms are unique by ID. The first one added is kept, and a later one with the same ID is
        // not merged in.
        if (GetRoom(r.ID) != null)
            return;
        rooms.Add(r);
    }
}
/// <summary>
/// BattleRulePlayerData
/// </summary>
public class BattleRulePlayerData : ServerObject
{
    /// <summary>Rank of the player</summary>
    protected int rank;
    /// <summary>League the player is in</summary>
    protected int league;
    /// <summary>Score of the player</summary>
    protected int score;
    /// <summary>Number of finished events / Max events possible if one missing, we don't know exactly which one, but can calculate the maximum we could have</summary>
    protected int nbEvents;
    /// <summary>Number of tutorials done</summary>
    protected int nbTutorialsDone;
    /// <summary>Total tutorials required to be done</summary>
    protected int totalTutorials;
    /// <summary>Number of fights the player has played</summary>
    protected int nbFights;

    /// <summary>Accesses attribute rank</summary>
    public int Rank { get { return rank; } }
    /// <summary>Accesses attribute league</summary>
    public int League { get { return league; } }
    /// <summary>Accesses attribute score</summary>
    public int Score { get { return score; } }
    /// <summary>Accesses attribute nbEvents</summary>
    public int NbEvents { get { return nbEvents; } }
    /// <summary>Accesses attribute nbTutorialsDone</summary>
    public int NbTutorialsDone { get { return nbTutorialsDone; } }
    /// <summary>Accesses attribute totalTutorials</summary>
    public int TotalTutorials { get { return totalTutorials; } }
    /// <summary>Accesses attribute nbFights</summary>
    public int NbFights { get { return nbFights; } }

    public BattleRulePlayerData(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// Daily Box
/// </summary>
public class DailyBox : ServerObject
{
    /// <summary>ID of the daily box</summary>
    private int id_box;
    /// <summary>Number of fights done by the player</summary>
    private int nb_fights;
    /// <summary>Total number of fights possible to open the box</summary>
    private int total_fights;
    /// <summary>Next box in seconds</summary>
    private int next_in = -1;

    /// <summary>Accesses attribute id_box</summary>
    public int ID { get { return id_box; } }
    /// <summary>Accesses attribute nb_fights</summary>
    public int NbFights { get { return nb_fights; } }
    /// <summary>Accesses attribute total_fights</summary>
    public int TotalFights { get { return total_fights; } }
    /// <summary>Accesses attribute next_in</summary>
    public int NextIn { get { return next_in; } set { next_in = value; } }
    /// <summary>Gets whether this box is open</summary>
    public bool IsOpen { get { return next_in > -1; } }

    /// <summary>
    /// next_in starts at -1, so a box is closed unless its data gives it a countdown. A value of 0
    /// counts as open.
    /// </summary>
    public DailyBox(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// PlayerRankingLine
/// </summary>
public class PlayerRankingLine : ServerObject
{
    /// <summary>Rank</summary>
    protected int rank;
    /// <summary>Score</summary>
    protected int score;

    /// <summary>Accesses attribute rank</summary>
    public int Rank { get { return rank; } }
    /// <summary>Accesses attribute score</summary>
    public int Score { get { return score; } }
    
    public PlayerRankingLine(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// Ranking
/// </summary>
public class Ranking : ServerObject
{
    /// <summary>List of Ranking lines</summary>
    protected List<RankingLine> rankingLines = new List<RankingLine>();
    /// <summary>PlayerRankingLine</summary>
    protected PlayerRankingLine playerRankingLine;

    /// <summary>Accesses attribute rankingLines</summary>
    public List<RankingLine> RankingLines { get { return rankingLines; } }
    /// <summary>Accesses attribute playerRankingLine</summary>
    public PlayerRankingLine PlayerRankingLine { get { return playerRankingLine; } }

    public Ranking(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Setter for specific data in subclasses to override
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("Ranking"))
        {
            int rank = 0;
            // Each "Ranking" entry replaces the whole list rather than appending.
            rankingLines = new List<RankingLine>();
            // The value must be a List<object>. Anything else makes the loop throw.
            foreach (object o in value as List<object>)
            {
                // Ranks follow list order starting at 1. The third entry gets rank 3, whatever the
                // entry holds.
                ++rank;
                Data data = new Data(o);
                data.AddSingleData("rank", rank);
                rankingLines.Add(new RankingLine(data));
            }
        }
        else if (key.Equals("playerRankingData"))
        {
            playerRankingLine = new PlayerRankingLine(new Data(value));
        }
        // The base method still receives these keys after they are handled here.
        base.SetSpecificData(key, value);
    }
}
/// <summary>
/// Ranking line
/// </summary>
public class RankingLine : ServerObject
{
    /// <summary>Rank</summary>
    protected int rank;
    /// <summary>League</summary>
    protected int league;
    /// <summary>URL of flag</summary>
    protected string flagURL;
    /// <summary>URL of picture</summary>
    protected string pictureURL;
    /// <summary>Name</summary>
    protected string name;
    /// <summary>Score</summary>
    protected int score;
    /// <summary>Level</summary>
    protected int level;
    /// <summary>Grade</summary>
    protected string grade;
    /// <summary>Guild</summary>
    protected string guild;

    /// <summary>Accesses attribute rank</summary>
    public int Rank { get { return rank; } }
    /// <summary>Accesses attribute league</summary>
    public int League { get { return league; } }
    /// <summary>Accesses attribute flagURL</summary>
    public string FlagURL { get { return flagURL; } }
    /// <summary>Accesses attribute pictureURL</summary>
    public string PictureURL { get { return pictureURL; } }
    /// <summary>Accesses attribute name</summary>
    public string Name { get { return name; } }
    /// <summary>Accesses attribute score</summary>
    public int Score { get { return score; } }
    /// <summary>Accesses attribute level</summary>
    public int Level { get { return level; } }
    /// <summary>Accesses attribute grade</summary>
    public string Grade { get { return grade; } }
    /// <summary>Accesses attribute guild</summary>
    public string Club { get { return guild; } }

    public RankingLine(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// RankingLine
/// </summary>
public class ResultRankingLine : ServerObject
{
    /// <summary>Player name / picture</summary>
    private Player player;
    /// <summary>Rank</summary>
    private int rank;
    /// <summary>Score</summary>
    private int score;
    /// <summary>League</summary>
    private int league;
    /// <summary>Number of matches in the ranking</summary>
    private int nb_matches;

    /// <summary>Accesses attribute player</summary>
    public Player Player { get { return player; } }
    /// <summary>Accesses attribute rank</summary>
    public int Rank { get { return rank; } }
    /// <summary>Accesses attribute score</summary>
    public int Score { get { return score; } }
    /// <summary>Accesses attribute league</summary>
    public int League { get { return league; } }
    /// <summary>Accesses attribute nb_matches</summary>
    public int NbMatches { get { return nb_matches; } }

    public ResultRankingLine(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("Player") || key.Equals("player"))
            player = new Player(new Data(value));
    }
}
/// <summary>
/// Defines rooms
/// </summary>
public class Room : ServerObject
{
    /// <summary>ID of the room</summary>
    private long id;
    /// <summary>Room name for display</summary>
    private string name;
    /// <summary>Picture URL</summary>
    private string pictureURL;
    /// <summary>Room description</summary>
    private string description;
    /// <summary>ID battle rule</summary>
    private long id_battle_rule;
    /// <summary>ID Deck format</summary>
    private long id_deck_format;
    /// <summary>Minimum level required to access this room</summary>
    private int min_level;
    /// <summary>Available field</summary>
    private bool available;
    /// <summary>Deck Format data</summary>
    private DeckFormat deckFormat;
    /// <summary>Ranking</summary>
    private Ranking ranking;
    /// <summary>PlayerRankingLine</summary>
    protected PlayerRankingLine playerRankingLine;

    /// <summary>Accesses attribute id</summary>
    public long ID { get { return id; } }
    /// <summary>Accesses attribute name</summary>
    public string Name { get { return name; } }
    /// <summary>Accesses attribute pictureURL</summary>
    public string PictureURL { get { return pictureURL; } }
    /// <summary>Accesses attribute description</summary>
    public string Description { get { return description; } }
    /// <summary>Accesses attribute id_battle_rule</summary>
    public long IDBattleRule { get { return id_battle_rule; } }
    /// <summary>Accesses attribute id_deck_format</summary>
    public long IDDeckFormat { get { return id_deck_format; } }
    /// <summary>Accesses attribute min_level</summary>
    public int MinLevel { get { return min_level; } }
    /// <summary>Accesses attribute available</summary>
    public bool Available { get { return available; } }
    /// <summary>Accesses attribute deckFormat</summary>
    public DeckFormat DeckFormat { get { return deckFormat; } }
    /// <summary>Accesses attribute ranking</summary>
    public Ranking Ranking { get { return ranking; } }
    /// <summary>Accesses attribute playerRankingLine</summary>
    public PlayerRankingLine PlayerRankingLine { get { return playerRankingLine; } }

    /// <summary>Constructor with room data</summary>
    /// <param name="data">Data to fill room attributes</param>
    public Room(Data data)
    {
        // SetData runs first because id_battle_rule is read right after.
        SetData(data);
        // BattleRulesMng.Instance must be set before any Room is built.
        BattleRule battleRule = BattleRulesMng.Instance.GetBattleRule(id_battle_rule);
        if (battleRule != null)
        {
            // The room is not added if its rule already has a room with this ID. The new object is
            // then not registered anywhere.
            battleRule.AddRoom(this);
        }
        else
        {
            // An unknown battle rule is created from the embedded "battleRule" data when present.
            // Otherwise it is created from data holding only the id.
            if (data.Exist("battleRule"))
            {
                battleRule = new BattleRule(data.GetData("battleRule"));
            }
            else
            {
                Dictionary<string, object> temp = new Dictionary<string, object>();
                temp.Add("id", id_battle_rule);
                battleRule = new BattleRule(new Data(temp));
            }
            battleRule.AddRoom(this);
            // The room is added to the rule before the rule is registered, so the manager never
            // holds the new rule with no rooms.
            BattleRulesMng.Instance.AddBattleRule(battleRule);
        }
    }

    /// <summary>Sets the data from the initial loading text file</summary>
    /// <param name="data">Data to fill room attributes</param>
    public override void SetData(Data data)
    {
        base.SetData(data);
        // Without "Ranking" the previous ranking object is kept.
        if (data.Exist("Ranking"))
        {
            // The Ranking only sees these two keys, not the rest of the room data.
            Data temp = new Data(null);
            temp.AddSingleData("Ranking", data.Get("Ranking"));
            // playerRankingData is used only alongside Ranking. On its own it never reaches a
            // Ranking.
            if (data.Exist("playerRankingData"))
            {
                temp.AddSingleData("playerRankingData", data.Get("playerRankingData"));
            }
            ranking = new Ranking(temp);
        }

    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("deckFormat"))
        {
            Data temp = new Data(value);
            // A deckFormat entry with no data leaves the previous deckFormat unchanged.
            if (temp.GetData() != null)
            {
                deckFormat = new DeckFormat(temp);
            }
        }
        base.SetSpecificData(key, value);
    }
}
/// <summary>
/// Tournament Period
/// </summary>
public class TournamentPeriod : ServerObject
{
    /// <summary>StartUnixTime date</summary>
    private int startUnixtime;
    /// <summary>EndUnixTime date</summary>
    private int endUnixtime;

    /// <summary>Accesses StartUnixTime</summary>
    public int StartUnixTime { get { return startUnixtime; } }
    /// <summary>Accesses EndUnixTime</summary>
    public int EndUnixTime { get { return endUnixtime; } }
    /// <summary>Accesses the start timer in second</summary>
    public int TournamentStartTimeFromNowInSec { get { return startUnixtime - (int)AcuteUtils.Timestamp; } }
    /// <summary>Accesses the end timer in second</summary>
    public int TournamentEndTimeFromNowInSec { get { return endUnixtime - (int)AcuteUtils.Timestamp; } }

    /// <summary>
    /// Constructor with data
    /// </summary>
    /// <param name="data">Data</param>
    public TournamentPeriod(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Checks if the current period from now is the StartUnixTime and end EndUnixTime
    /// </summary>
    /// <returns>True if is current period, false otherwise</returns>
    public bool IsCurrent()
    {
        // The start is inclusive and the end exclusive. With start 100 and end 200, time 100 is
        // current and time 200 is not.
        return TournamentStartTimeFromNowInSec <= 0 && TournamentEndTimeFromNowInSec > 0;
    }
}

/*
 * Holds the outcome of a finished battle as built by Battle.LoadResult. It keeps the result and
 * score strings, the two Player objects passed in, both sides' PlayerInBattle data, rewards,
 * ranking lines and the missions the battle advanced. The constructor stores the players before
 * applying the server data. SetSpecificData turns the Rewards, Player, Opponent and Ranking
 * entries into typed objects.
 */
using System.Collections.Generic;

public class Result : ServerObject
{
    //GENERATED DATA
    protected string result;
    protected string score;
    protected string scoreDiff;
    protected Player player;
    protected Player opponent;
    protected PlayerInBattle playerInBattle;
    protected PlayerInBattle opponentInBattle;
    protected List<Reward> rewards;
    /// <summary>
    /// Starts empty so LoadResult can append missions once its second request returns.
    /// </summary>
    protected List<PlayerMission> missionsProgressed = new List<PlayerMission>();
    protected List<ResultRankingLine> resultRanking;
    /// <summary>
    /// Defaults to -1 and has no property setter.
    /// </summary>
    protected int nextTutorialNPCID = -1;

    #region Properties
    public string GameResult
    {
        get { return result; }
    }
    public string Score
    {
        get { return score; }
    }
    public string ScoreDiff
    {
        get { return scoreDiff; }
    }
    public Player Player
    {
        get { return player; }
    }
    public Player Opponent
    {
        get { return opponent; }
    }
    public PlayerInBattle PlayerInBattle
    {
        get { return playerInBattle; }
    }
    public PlayerInBattle OpponentInBattle
    {
        get { return opponentInBattle; }
    }
    public List<Reward> Rewards
    {
        get { return rewards; }
    }
    public List<PlayerMission> MissionsProgressed
    {
        get { return missionsProgressed; }
        set { missionsProgressed = value; }
    }

    public List<ResultRankingLine> ResultRanking
    {
        get { return resultRanking; }
    }
    public int NextTutorialNPCID
    {
        get { return nextTutorialNPCID; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public Result(Data data, Player p, Player o)
    {
        player = p;
        opponent = o;
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("Rewards"))
        {
            rewards = new List<Reward>();
            List<object> listRewardDatas = value as List<object>;
            foreach (object data in listRewardDatas)
            {
                rewards.Add(new Reward(new Data(data)));
            }
        }
        if (key.Equals("Player"))
        {
            playerInBattle = new PlayerInBattle(new Data(value));
        }
        if (key.Equals("Opponent"))
        {
            opponentInBattle = new PlayerInBattle(new Data(value));
        }
        // Ranking may be present with a null value, in which case resultRanking stays null rather
        // than empty.
        if (key.Equals("Ranking") && value != null)
        {
            resultRanking = new List<ResultRankingLine>();
            List<object> listRRLDatas = value as List<object>;
            foreach (object data in listRRLDatas)
            {
                resultRanking.Add(new ResultRankingLine(new Data(data)));
            }
        }
        
        base.SetSpecificData(key, value);
    }
}

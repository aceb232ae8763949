/*
 * Holds one team member's outcome: ID, new score and rewards, with the rewards built from the
 * server's list in SetSpecificData.
 */
using System.Collections.Generic;
using System;

public class PlayerInTeamResult : ServerObject
{
    //GENERATED DATA
    private int id;
    private int newScore;
    private List<Reward> rewards;

    #region Properties
    public int ID
    {
        get { return id; }
    }
    public int NewScore
    {
        get { return newScore; }
    }

    public List<Reward> Rewards
    {
        get {
            // With no rewards received, a fresh empty list is returned on each read, so items
            // added to it are not kept.
            if(rewards == null)
            {
                return new List<Reward>();
            }
            return rewards;
        }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public PlayerInTeamResult(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("rewards"))
        {
            rewards = new List<Reward>();
            List<object> listRewardDatas = value as List<object>;
            foreach (object data in listRewardDatas)
            {
                rewards.Add(new Reward(new Data(data)));
            }
        }
        base.SetSpecificData(key, value);
    }
}

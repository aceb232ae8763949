/*
 * Holds one team's result: its ID, its remaining life, and the per-player results built from its
 * players list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamResult : ServerObject
{
    private int id;
    private int life;
    private List<PlayerInTeamResult> players;

    public int ID
    {
        get
        {
            return id;
        }
    }

    public int Life
    {
        get
        {
            return life;
        }
    }

    public List<PlayerInTeamResult> Players
    {
        get
        {
            return players;
        }
    }

    public TeamResult(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("players"))
        {
            // A players key replaces the list with one PlayerInTeamResult per element. Every key,
            // handled or not, then goes to the base hook.
            players = new List<PlayerInTeamResult>();
            List<object> l = value as List<object>;

            foreach (object obj in l)
            {
                players.Add(new PlayerInTeamResult(new Data(obj)));
            }
        }

        base.SetSpecificData(key, value);
    }
}

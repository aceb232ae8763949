/*
 * Holds the outcome of a team battle: the winning team ID and each team's result. SetSpecificData
 * rebuilds the team list from the data. HasWon and GetPlayerInResult find the local player by
 * PlayerMng's player ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamBattleResult : ServerObject
{
    private int winningTeamID;
    private List<TeamResult> teams;

    public int WinningTeamID
    {
        get
        {
            return winningTeamID;
        }
    }

    public List<TeamResult> Teams
    {
        get
        {
            return teams;
        }
    }

    public TeamBattleResult(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("teams"))
        {
            teams = new List<TeamResult>();
            List<object> l = value as List<object>;

            foreach (object obj in l)
            {
                teams.Add(new TeamResult(new Data(obj)));
            }
        }

        base.SetSpecificData(key, value);
    }

    public bool HasWon()
    {
        // The answer depends on the team holding the local player. With winningTeamID 2, a player
        // in team 2 gets true and one in team 1 gets false; a player in no team gets false.
        foreach (TeamResult team in teams)
        {
            foreach (PlayerInTeamResult player in team.Players)
            {
                if (player.ID == PlayerMng.Instance.Player.ID)
                {
                    return winningTeamID == team.ID;
                }
            }
        }

        return false;
    }

    public PlayerInTeamResult GetPlayerInResult()
    {
        foreach (TeamResult team in teams)
        {
            foreach (PlayerInTeamResult player in team.Players)
            {
                if (player.ID == PlayerMng.Instance.Player.ID)
                {
                    return player;
                }
            }
        }

        // Returns null when the local player is in no team.
        return null;
    }
}

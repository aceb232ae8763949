/*
 * Represents one team: its players, average score, manual-team flag and the TeamBattle it belongs
 * to. The constructor clears teamBattle when the data has no TeamBattle entry. SetSpecificData
 * keeps the current TeamBattle object when the incoming one has the same id. IsPlayerLeader and
 * IsEveryoneReady check the players list, the first against the local player.
 */
using System.Collections.Generic;
using System;

public class Team : ServerObject
{
    //GENERATED DATA
    private int id;
    private int average_score;
    private List<PlayerInTeamBattle> players;
    private int manual_team;

    private TeamBattle teamBattle;
    #region Properties
    public int ID
    {
        get { return id; }
    }
    public int AverageScore
    {
        get { return average_score; }
    }
    public List<PlayerInTeamBattle> Players
    {
        get { return players; }
    }

    public bool IsManualTeam
    {
        get { return (manual_team > 0); }
    }

    public TeamBattle TeamBattle
    {
        get { return teamBattle; }
        set { teamBattle = value; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public Team(Data data)
    {
        if(!data.Exist("TeamBattle"))
        {
            //On supprimer la team battle
            teamBattle = null;
        }
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("players"))
        {
            players = new List<PlayerInTeamBattle>();
            List<object> pitbL = value as List<object>;
            foreach (object pitb in pitbL)
            {
                players.Add(new PlayerInTeamBattle(new Data(pitb)));
            }
        }
        if (key.Equals("TeamBattle"))
        {
            Data dataTB = new Data(value);

            // Keeping the same object when the id matches lets holders of TeamBattle see the
            // update; a different id replaces it with a new object.
            if (teamBattle != null && teamBattle.ID == dataTB.Get<int>("id"))
            {
                teamBattle.SetData(dataTB);
            }
            else
            {
                teamBattle = new TeamBattle(dataTB);
            }
        }
        base.SetSpecificData(key, value);
    }

    public bool IsPlayerLeader()
    {
        if (players == null)
        {
            return false;
        }
        foreach (PlayerInTeamBattle pitb in players)
        {
            // pitb.ID here is PlayerInTeamBattle.ID, which reads the id field, not the inherited
            // aan.
            if (pitb.IsLeader && pitb.ID == PlayerMng.Instance.Player.ID)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsEveryoneReady()
    {
        // A missing player list counts as not ready, but an empty list counts as everyone ready.
        if (players == null)
        {
            return false;
        }
        foreach (PlayerInTeamBattle pitb in players)
        {
            if (!pitb.IsReady)
            {
                return false;
            }
        }
        return true;
    }
}

/*
 * Holds the state of a team battle: room, step and turn, timers, teams of players, battle IDs, the
 * result and the tip lists. SetSpecificData rebuilds the team, battle-ID and result objects from
 * the data and forwards every key to the base hook. Most query methods find the local player by
 * comparing player IDs with PlayerMng.Instance.Player.ID, so they need teams to be loaded.
 * GetTeamMateInTeamBattle, IsTeamMate, ShouldShowForfeitPopup and CanForfeit also need the local
 * player to be in one of the teams.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TeamBattle : ServerObject 
{

    private int id;
    private int date_creation;
    private int id_room;
    private int step;
    private int id_player_step_turn;
    private List<Team> teams;
    private List<int> ids_battles;
    private int id_battle_turn;
    /// <summary>
    /// -1 means no turn has been chosen yet; WatchingBattleTurnID then falls back to the current
    /// battle turn.
    /// </summary>
    private int watchingIDBattleTurn = -1;
    private int time_last_update;
    private int time_running;
    private int time_step_max;
    private TeamBattleResult result;
    private List<string> sentTips;
    private List<string> receivedTips;
    private long timestamp_last_forfeit;

    public int ID
    {
        get
        {
            return id;
        }
    }

    public int DateCreation
    {
        get
        {
            return date_creation;
        }
    }

    public int RoomID
    {
        get
        {
            return id_room;
        }
    }

    public int Step
    {
        get
        {
            return step;
        }
    }

    public int PlayerIDStepTurn
    {
        get
        {
            return id_player_step_turn;
        }
    }

    public List<Team> Teams
    {
        get
        {
            return teams;
        }
    }

    public List<int> BattlesIDs
    {
        get
        {
            return ids_battles;
        }
    }

    public int BattleTurnID
    {
        get
        {
            return id_battle_turn;
        }
    }

    public int WatchingBattleTurnID
    {
        get
        {
            // The fallback is fixed on the first read. If id_battle_turn is 4 at that point, later
            // reads keep returning 4 after the turn changes, until the setter assigns another
            // value.
            if (watchingIDBattleTurn == -1)
            {
                watchingIDBattleTurn = id_battle_turn;
            }
            return watchingIDBattleTurn;
        }
        set{
            watchingIDBattleTurn = value;
        }
    }

    public int LastUpdateTime
    {
        get
        {
            return time_last_update;
        }
    }

    public int CurrentTimeStep
    {
        get
        {
            return time_running;
        }
        set{
            time_running = value;
        }
    }

    public int MaxTimeStep
    {
        get
        {
            return time_step_max;
        }
    }

    public TeamBattleResult Result
    {
        get
        {
            return result;
        }
    }

    public List<string> SentTips
    {
        get
        {
            return sentTips;
        }
    }

    public List<string> ReceivedTips
    {
        get
        {
            return receivedTips;
        }
    }

    public long TimestampLastForfeit
    {
        get
        {
            return timestamp_last_forfeit;
        }
    }

    public TeamBattle(Data data)
    {
        // Created before SetData, so both tip lists exist before any data is loaded.
        sentTips = new List<string>();
        receivedTips = new List<string>();

        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("teams"))
        {
            // Each teams or ids_battles key replaces the whole list rather than adding to it.
            teams = new List<Team>();
            List<object> l = value as List<object>;

            foreach (object obj in l)
            {
                teams.Add(new Team(new Data(obj)));
            }
        }
        else if (key.Equals("ids_battles"))
        {
            ids_battles = new List<int>();
            List<object> l = value as List<object>;

            foreach (object obj in l)
            {
                // Converting with Convert.ToInt32 accepts any numeric type from the parsed data.
                ids_battles.Add(Convert.ToInt32(obj));
            }
        }
        else if (key.Equals("result"))
        {
            result = new TeamBattleResult(new Data(value));
        }

        base.SetSpecificData(key, value);
    }
    
    public List<int> GetBannedClans(){
        List<int> clanIDs = new List<int>();

        foreach(Team team in teams){
            foreach(PlayerInTeamBattle player in team.Players){
                // Collects each clan ID once across every player of every team, in first-seen
                // order.
                foreach(int clanID in player.Bans){
                    if(!clanIDs.Contains(clanID))
                        clanIDs.Add(clanID);
                }
            }
        }

        return clanIDs;
    }

    public PlayerInTeamBattle GetPlayerInTeamBattle()
    {
        foreach (Team team in teams)
        {
            foreach (PlayerInTeamBattle player in team.Players)
            {
                // Returns null when the local player is in no team.
                if (player.ID == PlayerMng.Instance.Player.ID)
                {
                    return player;
                }
            }
        }

        return null;
    }

    public PlayerInTeamBattle GetTeamMateInTeamBattle()
    {
        // Returns the first player of the local team whose ID differs from the local player's, or
        // null when the local player is alone.
        List<PlayerInTeamBattle> playersInTeam = GetPlayerTeam().Players;

        foreach (PlayerInTeamBattle player in playersInTeam)
        {
            if (player.ID != PlayerMng.Instance.Player.ID)
            {
                return player;
            }
        }

        return null;
    }

    public PlayerInTeamBattle GetPlayerInTeamBattleWithID(int id)
    {
        foreach (Team team in teams)
        {
            foreach (PlayerInTeamBattle player in team.Players)
            {
                if (player.ID == id)
                {
                    return player;
                }
            }
        }

        return null;
    }


    public Team GetPlayerTeam()
    {
        foreach (Team team in teams)
        {
            foreach (PlayerInTeamBattle player in team.Players)
            {
                if (player.ID == PlayerMng.Instance.Player.ID)
                {
                    return team;
                }
            }
        }

        return null;
    }

    public Team GetOpponentTeam()
    {
        foreach (Team team in teams)
        {
            // A team counts as the opponent when none of its players is the local player; the
            // first such team is returned.
            bool isOpponentTeam = true;
            foreach (PlayerInTeamBattle player in team.Players)
            {
                if (player.ID == PlayerMng.Instance.Player.ID)
                {
                    isOpponentTeam = false;
                }
            }

            if (isOpponentTeam)
                return team;
        }

        return null;
    }

    public PlayerInTeamBattle GetOpponentTeamSpectator(int opponentPlayingID)
    {
        foreach(Team team in teams){
            // Returns the first opposing player whose ID is not opponentPlayingID: with opponents
            // 5 and 9 and 5 playing, it returns 9.
            foreach (PlayerInTeamBattle player in GetOpponentTeam().Players)
            {
                if (player.ID != opponentPlayingID)
                {
                    return player;
                }
            }
        }

        return null;
    }

    public int GetStepTimeLeft()
    {
        // Goes negative once CurrentTimeStep passes the maximum. A maximum of 60 with 45 elapsed
        // leaves 15.
        return time_step_max - time_running;
    }

    public int PlayersCount(){
        int total = 0;

        foreach(Team team in teams){
            foreach(PlayerInTeamBattle playerTeamBattle in team.Players){
                total ++;
            }
        }

        return total;
    }

    public int ReadyPlayersCount(){
        int total = 0;

        foreach(Team team in teams){
            foreach(PlayerInTeamBattle playerTeamBattle in team.Players){
                if(playerTeamBattle.IsReady)
                    total ++;
            }
        }

        return total;
    }

    public int HasDeckPlayerCount(){
        int total = 0;

        foreach(Team team in teams){
            foreach(PlayerInTeamBattle playerTeamBattle in team.Players){
                // Counts players whose Deck is set, across every team.
                if(playerTeamBattle.Deck != null)
                    total ++;
            }
        }

        return total;
    }

    public bool IsTeamMate(int id){
        foreach(PlayerInTeamBattle p in GetPlayerTeam().Players){
            if(p.ID == id)
                return true;
        }

        return false;
    }

    public bool ShouldShowForfeitPopup(){
        List<PlayerInTeamBattle> playersInTeam = GetPlayerTeam().Players;

        int nbPlayersForfeiting = 0;
        foreach(PlayerInTeamBattle p in playersInTeam){
            if(p.Forfeit)
                nbPlayersForfeiting ++;
        }

        // True only when some, but not all, of the local team have forfeited. 1 of 2 gives true,
        // while 2 of 2 or 0 of 2 gives false.
        if(nbPlayersForfeiting > 0 && nbPlayersForfeiting < playersInTeam.Count)
            return true;

        return false;
    }

    public bool CanForfeit(){
        foreach(PlayerInTeamBattle p in GetPlayerTeam().Players){
            // False only when the local player is marked as having forfeited; a teammate's flag
            // does not matter.
            if(p.Forfeit && p.ID == PlayerMng.Instance.Player.ID){
                return false;
            }
        }

        return true;
    }
}

/*
 * Holds the client-side state of one battle as received from the server and answers turn, round
 * and card questions about it from the local user's side. SetSpecificData reshapes the Player0 and
 * Player1 entries, flags which side belongs to the local player or their team, and updates
 * existing PlayerInBattle objects in place. Player and Opponent resolve the two sides against
 * PlayerMng and TeamBattleMng, and most queries go through them. Round checks run on localRound,
 * which is seeded from the server round when LocalRound is first read. The played-this-round
 * checks read card state from BattleScene, and LoadResult chains two API calls to build Result.
 */
using System.Collections.Generic;
using System;

public class Battle : ServerObject
{
    //GENERATED DATA
    protected long id;
    protected long teamBattleManagerID;
    protected long id_team_battle_manager;
    protected PlayerInBattle player0;
    protected PlayerInBattle player1;
    protected int round;
    protected long turnPlayerID;
    protected int roundElapsedTime;
    protected int roundTotalTime;
    protected long battleRuleID;
    protected long creationTime;
    protected string status;
    protected Result result;
    private List<TutorialLine> tutorialDialogs;
    private bool isPlayerCourageThisRound;
    protected BattleWeather battleWeather;

    #region Properties
    public long ID
    {
        get { return id; }
    }

    public bool IsTeamBattle
    {
        // A battle counts as a team battle when either of the two manager ID fields is positive;
        // zero or less in both means a plain battle.
        get { return id_team_battle_manager > 0 || teamBattleManagerID > 0; }
    }

    public PlayerInBattle Player
    {
        get {
            // When neither side's ID is the local player's, the local user is not one of the two
            // fighters. In a team battle the side holding a team mate is returned; otherwise
            // player0 is used by default.
            if (player0.ID != PlayerMng.Instance.Player.ID && player1.ID != PlayerMng.Instance.Player.ID)
            {
                if (TeamBattleMng.Instance.IsInTeamBattle())
                {
                    if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.IsTeamMate(player0.ID))
                    {
                        return player0;
                    }
                    else
                    {
                        return player1;
                    }
                }
                else
                {
                    return player0;
                }
            }
            if (player0.ID == PlayerMng.Instance.Player.ID)
            {
                return player0;
            }
            else
            {
                return player1;
            }
        }
    }
    public PlayerInBattle Opponent
    {
        get {
            // Mirror of Player: each branch returns the side that Player returns in the same
            // branch's opposite, so for the same manager state the two never give the same object.
            if (player0.ID != PlayerMng.Instance.Player.ID && player1.ID != PlayerMng.Instance.Player.ID)
            {
                if (TeamBattleMng.Instance.IsInTeamBattle())
                {
                    if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.IsTeamMate(player0.ID))
                    {
                        return player1;
                    }
                    else
                    {
                        return player0;
                    }
                }
                else
                {
                    return player1;
                }
            }
            if (player0.ID == PlayerMng.Instance.Player.ID)
            {
                return player1;
            }
            else
            {
                return player0;
            }
        }
    }
    public int Round
    {
        get { return round; }
        set { round = value; }
    }
    /// <summary>
    /// -1 means not yet set, and the LocalRound getter then copies the server round in. The methods
    /// below read this field directly, so until LocalRound is first read or set they see -1.
    /// </summary>
    protected int localRound = -1;
    public int LocalRound
    {
        get {
            if (localRound < 0)
            {
                localRound = round;
            }
            return localRound;
        }
        // Setting LocalRound lets the client move its own round count apart from the server value
        // held in round.
        set { localRound = value; }
    }
    public long TurnPlayerID
    {
        get { return turnPlayerID; }
    }
    public int RoundElapsedTime
    {
        get { return roundElapsedTime; }
    }
    public int RoundTotalTime
    {
        get { return roundTotalTime; }
    }
    public long BattleRuleID
    {
        get { return battleRuleID; }
    }
    public long CreationTime
    {
        get { return creationTime; }
    }
    public int ClanBgID
    {
        get {
            // Chooses a character from the battle ID: odd IDs use player1 and even ones player0,
            // and the card index is the ID modulo 4. For example, ID 7 gives player1's card 3 and
            // ID 10 gives player0's card 2, so the chosen side needs at least index + 1
            // characters.
            if((id % 2) == 1)
            {
                return player1.CharacterList[(int)id % 4].ClanID;
            }
            else
            {
                return player0.CharacterList[(int)id % 4].ClanID;
            }
        }
    }
    public BattleConfig.GAMESTATUS GameStatus
    {
        // The status is kept as the server string and converted through BattleConfig on every read
        // and write.
        get { return BattleConfig.GetGameStatusFromString(status); }
        set { status = BattleConfig.GetStringFromGameStatus(value); }
    }
    public Result Result
    {
        get { return result; }
    }
    public List<TutorialLine> TutorialDialogs
    {
        get { return tutorialDialogs; }
    }
    public bool IsPlayerCourageThisRound
    {
        get { return isPlayerCourageThisRound; }
    }
    public BattleWeather BattleWeather
    {
        get { return battleWeather; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public Battle(Data data)
    {
        SetData(data);
    }

    public void CheckCurrentCourage()
    {
        // If the opponent has already played a card this round, the flag is set when the turn
        // belongs to someone other than the local side; otherwise it is set when the turn is the
        // local side's. Without a BattleScene, HasOpponentPlayedThisRound is false, so only the
        // second rule applies.
        if(HasOpponentPlayedThisRound())
        {
            isPlayerCourageThisRound = (turnPlayerID != Player.ID);
            return;
        }
        isPlayerCourageThisRound = (turnPlayerID == Player.ID);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("Player0"))
        {
            Data tmpData = new Data(value);
            // The incoming entry nests the player fields under a Player key; they are merged into
            // the top level and the nested entry removed, so PlayerInBattle receives one flat set
            // of fields.
            tmpData.AddData(tmpData.Get<Dictionary<string, object>>("Player"));
            tmpData.RemoveData("Player");
            // isPlayer marks the local user's side. In a team battle any team mate counts;
            // otherwise only an ID equal to the local player's does.
            tmpData.AddSingleData("isPlayer", TeamBattleMng.Instance.IsInTeamBattle() ? TeamBattleMng.Instance.CurrentTeam.TeamBattle.IsTeamMate(tmpData.Get<int>("id")) : tmpData.Get<int>("id") == PlayerMng.Instance.Player.ID);
            // An existing PlayerInBattle is updated in place rather than replaced, so references
            // to it held elsewhere see the new data.
            if (player0 == null)
            {
                player0 = new PlayerInBattle(tmpData);
            }
            else
            {
                player0.SetData(tmpData);
            }
        }
        else if (key.Equals("Player1"))
        {
            // Same reshaping and isPlayer rule as Player0, applied to the second side.
            Data tmpData = new Data(value);
            tmpData.AddData(tmpData.Get<Dictionary<string, object>>("Player"));
            tmpData.RemoveData("Player");
            tmpData.AddSingleData("isPlayer", TeamBattleMng.Instance.IsInTeamBattle() ? TeamBattleMng.Instance.CurrentTeam.TeamBattle.IsTeamMate(tmpData.Get<int>("id")) : tmpData.Get<int>("id") == PlayerMng.Instance.Player.ID);
            if (player1 == null)
            {
                player1 = new PlayerInBattle(tmpData);
            }
            else
            {
                player1.SetData(tmpData);
            }
        }
        else if (key.Equals("Tutorial"))
        {
            // The list is rebuilt on every Tutorial update. Each message string becomes a
            // TutorialLine numbered from 0 in arrival order, all with the same fixed NPC and
            // position and no action, cursor, wait or highlight.
            tutorialDialogs = new List<TutorialLine>();
            int i = 0;
            foreach (object msg in (value as Dictionary<string, object>)["messages"] as List<object>)
            {
                tutorialDialogs.Add(new TutorialLine(i, msg as string, TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));
                i++;
            }
        }
        else if (key.Equals("BattleWeather"))
        {
            battleWeather = new BattleWeather(new Data(value));
        }
        
        
        // Every key, including the ones handled above, is also passed on to the base handler.
        base.SetSpecificData(key, value);
    }

    public bool HasExtraRound()
    {
        // True as soon as any card on either side has ExtraRound set; the player's cards are
        // scanned first.
        foreach(CardInBattle cIB in Player.CharacterList)
        {
            if (cIB.ExtraRound)
            {
                return true;
            }
        }
        foreach (CardInBattle cIB in Opponent.CharacterList)
        {
            if (cIB.ExtraRound)
            {
                return true;
            }
        }
        return false;
    }

    public bool GoToExtraRound()
    {
        // GoToExtraRound is true at localRound 4 and IsExtraRound at 5, each only when some card
        // has ExtraRound. Both read the raw field, so they stay false while it is still -1.
        return (HasExtraRound() && localRound == 4);
    }

    public bool IsExtraRound()
    {
        return (HasExtraRound() && localRound == 5);
    }

    public bool HasPlayerPlayedThisRound()
    {
        // Without a battle scene there are no card prefabs to ask, so nothing counts as played.
        if(BattleScene.Instance == null)
        {
            return false;
        }
        foreach (CardPrefab card in BattleScene.Instance.PlayerCards)
        {
            if(card.HasBeenPlayedThisRound())
            {
                return true;
            }
        }
        return false;
    }

    public bool HasOpponentPlayedThisRound()
    {
        if (BattleScene.Instance == null)
        {
            return false;
        }
        foreach (CardPrefab card in BattleScene.Instance.OpponentCards)
        {
            if (card.HasBeenPlayedThisRound())
            {
                return true;
            }
        }
        return false;
    }

    public CardInBattle GetCurrentPlayerCardInBattle()
    {
        // The card played in the current round has RoundPlayed one below localRound; for example,
        // localRound 3 matches RoundPlayed 2. The first match is returned, and null comes back
        // when none matches or localRound is 0 or below.
        if (localRound > 0)
        {
            foreach (CardInBattle card in Player.CharacterList)
            {
                if (card.RoundPlayed == localRound - 1)
                {
                    return card;
                }
            }
        }
        return null;
    }

    public CardInBattle GetCurrentOpponentCardInBattle()
    {
        if (localRound > 0)
        {
            foreach (CardInBattle card in Opponent.CharacterList)
            {
                if (card.RoundPlayed == localRound - 1)
                {
                    return card;
                }
            }
        }
        return null;
    }

    public CardInBattle GetPreviousPlayerCardInBattle()
    {
        // The previous round is two below localRound, so localRound must exceed 1; localRound 3
        // looks for RoundPlayed 1.
        if (localRound > 1)
        {
            foreach (CardInBattle card in Player.CharacterList)
            {
                if (card.RoundPlayed == localRound - 2)
                {
                    return card;
                }
            }
        }
        return null;
    }

    public CardInBattle GetPreviousOpponentCardInBattle()
    {
        if (localRound > 1)
        {
            foreach (CardInBattle card in Opponent.CharacterList)
            {
                if (card.RoundPlayed == localRound - 2)
                {
                    return card;
                }
            }
        }
        return null;
    }

    public bool IsPlayerTurn()
    {
        // Compares against whichever side Player resolves to, so for an onlooker in a plain battle
        // this asks about player0.
        return turnPlayerID == Player.ID;
    }

    public bool IsBattleDay()
    {
        // Day or night is decided by DaytimeMng from the battle's creation time.
        return DaytimeMng.Instance.IsDay(creationTime);
    }

    /// <summary>
    /// Fetches the battle result and then the missions it advanced, calling cb only after both
    /// calls succeed. An error in either returns silently and cb never runs. Both requests send
    /// BattleMng's current battle ID, not this instance's id.
    /// </summary>
    public void LoadResult(Player player, Player opponent, Action cb = null)
    {
        string uri = "battles.result";
        Dictionary<string, object> postParameters = new Dictionary<string, object>();
        postParameters.Add("id", BattleMng.Instance.CurrentBattle.ID);
        APICall request = new APICall(uri, postParameters, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                return;
            }
            Data resultData = data.GetData("Battle");
            // Ranking arrives beside Battle in the response and is copied into the battle data, so
            // Result builds its ranking from the same Data object.
            if (data.Exist("Ranking"))
            {
                resultData.AddSingleData("Ranking", data.Get("Ranking"));
            }
            result = new Result(resultData, player.Clone() as Player, opponent.Clone() as Player);

            string url = "missions.progressedInBattle";
            Dictionary<string, object> postParms = new Dictionary<string, object>();
            postParms.Add("battleID", BattleMng.Instance.CurrentBattle.ID);
            // The mission request is sent only after result is set, because its callback appends
            // to result.MissionsProgressed.
            APICall requete = new APICall(url, postParms, (Data d, ErrorsData e) =>
            {
                if (e != null && e.HasErrors())
                {
                    return;
                }
                foreach (object m in d.Get<List<object>>("Missions"))
                {
                    result.MissionsProgressed.Add(new PlayerMission(new Data(m)));
                }

                if (cb != null)
                {
                    cb();
                }
                return;
            }, null, false);
            API.DoSingleApiCall(requete);
            return;
        }, null, false);
        API.DoSingleApiCall(request);
    }
}

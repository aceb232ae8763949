/*
 * Adds a team member's battle record to PlayerInTeam: its own id, the battle ID, a score and a
 * deck of CardInDeck built from the server's deck list.
 */
using System.Collections.Generic;
using System;

public class PlayerInTeamBattle : PlayerInTeam
{
    //GENERATED DATA
    protected int id;
    protected long id_battle;
    protected int score;
    protected List<CardInDeck> deck;

    #region Properties
    /// <summary>
    /// This ID hides the inherited one and reads id, not aan.
    /// </summary>
    public int ID
    {
        get { return id; }
    }
    public long BattleID
    {
        get { return id_battle; }
    }
    public int Score
    {
        get { return score; }
    }
    public List<CardInDeck> Deck
    {
        get {

            // An empty deck is reported as null, so callers need only a null check to know that no
            // deck is set.
            if(deck != null && deck.Count <= 0)
            {
                return null;
            }

            return deck;
        }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public PlayerInTeamBattle(Data data) : base(data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("deck"))
        {
            deck = new List<CardInDeck>();
            List<object> cIdL = value as List<object>;
            foreach (object cId in cIdL)
            {
                deck.Add(new CardInDeck(new Data(cId)));
            }
        }
        base.SetSpecificData(key, value);
    }
}

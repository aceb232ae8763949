/*
 * Pairs a card with one owned copy's level, state and serial. Copies compare equal by card, level
 * and state, ignoring serial, and GetStateData packs the id, level and state into a dictionary.
 */
using System;
using System.Collections.Generic;

public class CardInCollection {    
    
    protected Card card;
    protected int level;
    protected string state;
    protected int serial;
    public Card Card => card;
    public int Level => level;
    public string State => state;
    public int Serial => serial;

    public CardInCollection(Card c, int l, string s, int se = 0) {
        this.card = c;
        this.level = l;
        this.state = s;
        this.serial = se;
    }

    public CardEvo GetEvo() {
        return card.GetEvo(level);
    }

    /// <summary>
    /// Serial is not compared, so copies that differ only by serial are equal. A null State on the
    /// other object throws NullReferenceException.
    /// </summary>
    public override bool Equals(Object obj) {
        if (obj == null)
            return false;
        if (!(obj is CardInCollection))
            return false;
        return card.Equals(((CardInCollection)obj).Card)
            && level == ((CardInCollection)obj).Level
            && ((CardInCollection)obj).State.Equals(state);
    }

    public Dictionary<string, object> GetStateData() {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", card.ID);
        dict.Add("level", level);
        dict.Add("state", state);
        return dict;
    }
}

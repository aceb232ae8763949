/*
 * A card placed in a deck, with a settable level and state; identity means the same card ID, level
 * and state. Equals, IsSameCardAs and the CardInCollection overload all apply that rule, and
 * GetHashCode combines the same three values.
 */
using System;
using UnityEngine;
using static RestClient;

public class CardInDeck: Card {

    protected int level;
    protected String state = "";

    public int Level { get => level; set => level = value; }
    public string State { get => state; set => state = value; }

    public CardInDeck(Data data) : base(data) {
        SetData(data);
    }

    public CardEvo GetEvo() {
        return GetEvo(level);
    }

    public bool IsSameCardAs(CardInDeck card) {
        return card.ID == this.id && card.Level == this.level && card.State.Equals(this.state);
    }

    /// <summary>
    /// This overload is chosen only when the argument's static type is CardInCollection;
    /// Equals(object) returns false for a CardInCollection.
    /// </summary>
    public bool Equals(CardInCollection cardInCollection) {
        return this.ID == cardInCollection.Card.ID && this.level == cardInCollection.Level && cardInCollection.State.Equals(this.state);
    }

    public override bool Equals(object obj) {
        if (obj == this) { return true; }
        if ((obj == null) || (!(obj is CardInDeck))) { return false; }
        CardInDeck y = (CardInDeck)obj;
        return this.ID == y.ID && this.level == y.level && y.State.Equals(this.state);
    }

    public override int GetHashCode() {
        return HashCode.Combine(id, level, state);
    }

}

/*
 * One card offered for credits at a given level and state, filled by SetData and linked to the
 * matching card from CardsDB.
 */
using System;
using UnityEngine;
using static RestClient;

public class LegendaryOfferCard : ServerObject {
    protected int id;
    protected int level;
    protected String state;
    protected int costInCredits;
    protected Card card;

    public int ID => id;
    public int Level => level;
    public string State => state;
    public int CostInCredits => costInCredits;
    public Card Card => card;

    public LegendaryOfferCard(Data data) {
        SetData(data);
        // The lookup uses this.id, so it has to come after SetData.
        this.card = CardsDB.Instance.CollectionCards[this.id];
    }
}

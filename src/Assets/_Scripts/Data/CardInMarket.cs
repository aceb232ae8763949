/*
 * A card listed for sale, with its listing id, price, seller, level and state. SetSpecificData
 * turns the player key into a Player for the seller, then passes every key to the base class.
 * GetEvo returns the evo for the listed level.
 */
using System;
using UnityEngine;
using static RestClient;

public class CardInMarket : Card {
    
    protected long id_character_market;
    protected long price;
    protected Player seller;
    protected int level;
    protected string state = "";

    public long InMarketID => id_character_market;
    public long Price => price;
    public Player Seller => seller;
    public int Level { get => level; set => level = value; }
    public string State { get => state; set => state = value; }

    public CardInMarket(int i) : base(i) {
        this.id = i;
    }

    public CardInMarket(Data data) : base(data) {
        SetData(data);
    }

    protected override void SetSpecificData(String key, object value) {
        if (key.Equals("player")) {
            seller = new Player(new Data(value));
        }
        base.SetSpecificData(key, value);
    }

    public CardEvo GetEvo() {
        return GetEvo(level);
    }
}

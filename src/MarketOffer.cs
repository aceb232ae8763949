/*
 * Represents one market listing for a card: its price, sale time, privacy flag, the listed
 * character's level, state and serial, and the seller. The constructor loads the data and then
 * attaches the Card passed in. GetEvo combines that Card with the level read from the character
 * entry to pick the card's evolution.
 */
using UnityEngine;

public class MarketOffer : ServerObject
{
    private int id;
    private long price;
    private long saleTime;
    private bool isPrivate;
    private int level;
    private string state;
    private Card card;
    private Player seller;
    private int serial;

    public int OfferID
    {
        get
        {
            return id;
        }
    }
    public long Price
    {
        get
        {
            return price;
        }
    }
    public long SaleTime
    {
        get
        {
            return saleTime;
        }
    }
    public bool IsPrivate
    {
        get
        {
            return isPrivate;
        }
    }
    public int Level
    {
        get
        {
            return level;
        }
    }
    public string State
    {
        get
        {
            return state;
        }
    }
    public Card Card
    {
        get
        {
            return card;
        }
    }
    public Player Seller
    {
        get
        {
            return seller;
        }
    }
    public int Serial
    {
        get
        {
            return serial;
        }
    }

    public MarketOffer(Data data, Card c)
    {
        SetData(data);
        // Set after SetData, so the caller's Card is the one that Card and GetEvo use. GetEvo
        // needs it to be non-null.
        card = c;
    }

    protected override void SetSpecificData(string key, object value)
    {
        // Both capitalisations of the character key are accepted. Level, state and serial are each
        // read only when present; otherwise the field keeps its previous value.
        if (key.Equals("character") || key.Equals("Character"))
        {
            Data charData = new Data(value);
            if (charData.Exist("level"))
                level = charData.Get<int>("level");

            if (charData.Exist("state"))
                state = charData.Get<string>("state");

            if (charData.Exist("serial"))
                serial = charData.Get<int>("serial");
        }
        else if (key.Equals("player"))
        {
            seller = new Player(new Data(value));
        }

        // Every key, including the two handled above, is passed on to the base hook afterwards.
        base.SetSpecificData(key, value);
    }

    public CardEvo GetEvo(){
        return card.GetEvo(level);
    }
}

/*
 * Represents one card and its server attributes. It is filled either from server Data, with the
 * SetSpecificData override parsing nested objects, or by copying a CardData through SetCardData.
 * LoadCardData fetches the full CardData from CardsDB once and flags the card as loaded, so later
 * calls run the callback at once. The clan object is looked up lazily from clanID and cached; that
 * cache is cleared when the clan ID may have changed. GetEvo returns the evolution for a level, or
 * a placeholder with empty images and stats of 1 when none matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Card : ServerObject
{
    #region PARAMTERS

    #region REFERENCED_PARAMETERS
    protected int id;
    public int ID { get { return id; } }

    protected int timestamp;
    public int Timestamp { get { return timestamp; } }

    protected string name = null;
    public string Name { get { return name; } }

    protected int clanID;
    public int ClanID { get { return clanID; } }

    protected int factionID;
    public int FactionID { get { return factionID; } }

    /// <summary>
    /// Direct access to the clan object
    /// </summary>
    protected Clan clan = null;
    /// <summary>
    /// Looked up in ClansMng on first read and cached. The setter lets callers supply a Clan, which
    /// is returned until SetCardData clears it or a clan_id update finds a mismatch.
    /// </summary>
    public Clan Clan
    {
        get
        {
            if(clan == null)
            {
                clan = ClansMng.Instance.GetClan(clanID);
            }
            return clan;
        }
        set
        {
            clan = value;
        }
    }

    protected int levelMin;
    public int LevelMin
    {
        get
        {
            return levelMin;
        }
    }

    protected int levelMax;
    public int LevelMax
    {
        get
        {
            return levelMax;
        }
    }

    /// <summary>
    /// Collection, market, craft and bank data start as default-constructed objects rather than
    /// null, and are replaced whole when their key is parsed.
    /// </summary>
    protected CollectionData collectionData = new CollectionData();
    public CollectionData CollectionData { get { return collectionData; } set { collectionData = value; } }

    protected List<CardEvo> evos = null;
    public List<CardEvo> Evos { get { return evos; } }

    protected string rarity = null;
    /// <summary>
    /// Converted from the raw string through RarityConfig.ToRarity on every read.
    /// </summary>
    public RarityConfig.RARITIES Rarity { get { return RarityConfig.ToRarity(rarity); } }

    protected Dictionary<string, object> description = null;
    /// <summary>
    /// Tries the current locale, then "en", and ends with an empty string when neither entry exists
    /// or no table was set.
    /// </summary>
    public string Biography {
        get {

            if (description != null && description.ContainsKey(TranslationMng.Instance.GetCurrentLocale()))
            {
                return description[TranslationMng.Instance.GetCurrentLocale()].ToString();
            }
            else if(description != null && description.ContainsKey("en"))
            {
                return description["en"].ToString();
            }
            else
            {
                return "";
            }
        }
    }

    protected bool isLeader;
    public bool IsLeader { get { return (!ServerConfig.IsDevBuild() ? clanID == 36 : clanID == 36); } }

    protected bool isOculus;
    /// <summary>
    /// Compares clanID with a clan ID that differs between dev builds and other builds.
    /// </summary>
    public bool IsOculus { get { return (!ServerConfig.IsDevBuild() ? clanID == 56 : clanID == 69); } }

    protected bool isMeteora;
    public bool IsMeteora { get { return isMeteora; } }

    protected bool isNoel;
    public bool IsNoel { get { return isNoel; } }

    protected bool isMiss;
    public bool IsMiss { get { return isMiss; } }

    /// <summary>
    /// EFC and tourney hold one status keyword each. The default "free" makes every related flag
    /// false, and at most one EFC flag is true, because each compares against a different word.
    /// </summary>
    protected string EFC = "free";
    public bool EFCBanned { get { return EFC.Equals("ban"); } }
    public bool EFCMaxEvoBanned { get { return EFC.Equals("maxEvoBan"); } }
    public bool EFCTempBanned { get { return EFC.Equals("tempBan"); } }
    public bool EFCBonusLow { get { return EFC.Equals("lowBonus"); } }
    public bool EFCBonusHigh { get { return EFC.Equals("highBonus"); } }

    protected string tourney = "free";
    public bool TourneyBanned { get { return tourney.Equals("ban"); } }
    public bool TourneyMaxEvoBanned { get { return tourney.Equals("maxEvoBan"); } }

    protected Player artist;
    public Player Artist { get { return artist; } }

    protected MarketData marketData = new MarketData();
    public MarketData MarketData { get { return marketData; } set { marketData = value; } }

    protected CraftData craftData = new CraftData();
    public CraftData CraftData { get { return craftData; } set { craftData = value; } }

    protected BankData bankData = new BankData();
    public BankData BankData { get { return bankData; } set { bankData = value; } }

    protected long timestampAvailable = 0;
    public long TimestampAvailable { get { return timestampAvailable; } }

    protected long timestampLastUpdate = 0;
    public long TimestampLastUpdate { get { return timestampLastUpdate; } }

    protected long next_evo_release_time = 0;
    public long NextEvoReleaseTime { get { return next_evo_release_time; } }

    /// <summary>
    /// Set by LoadCardData after a full load; resetting it to false makes the next LoadCardData
    /// call fetch again.
    /// </summary>
    private bool isCardDataLoaded = false;
    public bool IsCardDataLoaded { get { return isCardDataLoaded; } set { isCardDataLoaded = value; } }

    private List<CardRelation> relations = null;
    public List<CardRelation> Relations { get { return relations; } }

    private bool hasChangedID = false;
    public bool HasChangedID { get { return hasChangedID; } set { hasChangedID = value; } }

    #endregion REFERENCED_PARAMETERS

    #endregion PARAMETERS

    #region CONSTRUCTORS
    /// <summary>
    /// Create a new specific card using the ID provided
    /// </summary>
    /// <param name="i"></param>
    public Card(int i)
    {
        id = i;
    }

    /// <summary>
    /// Create a new card using data
    /// </summary>
    /// <param name="data"></param>
    public Card(Data data)
    {
        SetData(data);
    }

    public Card(CardData cardData)
    {
        SetCardData(cardData);
    }
    #endregion CONSTRUCTORS

    /// <summary>
    /// Overwrites the card's fields from the CardData, including the evos and relations lists it
    /// returns. It also drops the cached Clan, so the next Clan read looks up the new clanID.
    /// </summary>
    public void SetCardData(CardData cardData)
    {
        id = cardData.ID;
        name = cardData.Name;
        clanID = cardData.ClanID;
        clan = null;
        levelMin = cardData.LevelMin;
        levelMax = cardData.LevelMax;
        rarity = cardData.Rarity;

        description = cardData.Description;

        isMeteora = cardData.IsMeteora;
        isNoel = cardData.IsNoel;
        isMiss = cardData.IsMiss;
        factionID = cardData.FactionID;
        EFC = cardData.Efc;
        tourney = cardData.Tourney;

        artist = cardData.Artist;
        evos = cardData.Evos;

        timestampAvailable = cardData.TimestampAvailable;
        timestampLastUpdate = cardData.TimestampLastUpdate;

        next_evo_release_time = cardData.NextEvoReleaseTime;

        relations = cardData.Relations;
    }

    /// <summary>
    /// Load the full card data once, then call back
    /// </summary>
    /// <param name="cb"></param>
    public void LoadCardData(Action cb)
    {
        // Already loaded: the callback runs synchronously and no request is made.
        if (isCardDataLoaded)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }

        // Otherwise the callback runs only after CardsDB delivers the data, and the loaded flag is
        // set only at that point.
        CardsDB.Instance.GetCardData(id, (CardData data) =>
        {
            SetCardData(data);
            isCardDataLoaded = true;
            if (cb != null)
            {
                cb();
            }
        });
    }

    /// <summary>
    /// Specific card data parsing
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    protected override void SetSpecificData(string key, object value)
    {
        // Drops the cached clan when its ID no longer matches clanID, so the lazy Clan getter
        // looks it up again.
        if(key.Equals("clan_id"))
        {
            if(clan != null && clanID != clan.ID)
            {
                clan = null;
            }
        }
        else if (key.Equals("artist"))
        {
            artist = new Player(new Data(value));
        }
        else if (key.Equals("evos"))
        {
            evos = new List<CardEvo>();
            // Evo keys are level numbers in string form: key "3" becomes a CardEvo for level 3,
            // built from its nested data.
            foreach (KeyValuePair<string, object> kpv in value as Dictionary<string, object>)
            {
                evos.Add(new CardEvo(Convert.ToInt32(kpv.Key), new Data(kpv.Value)));
            }
        }
        else if(key.Equals("collectionData"))
        {
            collectionData = new CollectionData(new Data(value));
        }
        else if(key.Equals("description"))
        {
            // Only a dictionary value replaces the description table; any other value is ignored
            // here and reaches only the base handler.
            if(value is Dictionary<string, object>)
            {
                description = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kpv in value as Dictionary<string, object>)
                {
                    description.Add(kpv.Key, kpv.Value);
                }
            }
        }
        else if (key.Equals("marketData"))
        {
            marketData = new MarketData(new Data(value));
        }
        else if (key.Equals("bankData"))
        {
            bankData = new BankData(new Data(value));
        }
        else if (key.Equals("craftData"))
        {
            craftData = new CraftData(new Data(value));
        }

        // Generic ServerObject data parsing
        base.SetSpecificData(key, value);
    }

    /// <summary>
    /// Check for existing specific evo
    /// </summary>
    /// <param name="l"></param>
    /// <returns></returns>
    public CardEvo GetEvo(int l)
    {
        // Returns the first evo whose Level matches; when levels are duplicated, the earlier entry
        // wins.
        foreach(CardEvo evo in evos)
        {
            if (evo.Level == l)
            {
                return evo;
            }
        }

        // No specific evolution. Return a dummy one
        int level = l;
        // Placeholder evolution with empty image URLs, power, rift power and damage of 1, and no
        // ability or nightAbility, built through the same Data path as real evos.
        Dictionary<string, object> images = new Dictionary<string, object>()
        {
            { "HDURL", "" },
            { "nightHDURL", "" },
            { "normalURL", "" },
            { "nightNormalURL", "" },
            { "ILEHDURL", "" },
            { "nightILEHDURL", "" },
            { "ILENormalURL", "" },
            { "nightILENormalURL", "" },
            { "ILEMaskURL", "" },

            { "riftPower", 1 },
            { "power", 1 },
            { "damage", 1 },
            { "ability", null },
            { "nightAbility", null }
        };

        return new CardEvo(level, new Data(images));
    }
}

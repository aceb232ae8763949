using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AcuteProduct: A product that can be bought in the Shop
/// </summary>
public class AcuteProduct : ServerObject
{
    public AcuteProduct() { }
}
/// <summary>
/// CardsPack
/// </summary>
public class CardsPack : ServerObject
{
    /// <summary>Pack ID</summary>
    protected int id;
    /// <summary>Pack type</summary>
    protected string type;
    /// <summary>Pack type name</summary>
    protected string packType;
    /// <summary>Description</summary>
    protected string description;
    /// <summary>Name</summary>
    protected string name;
    /// <summary>CodeName</summary>
    protected string code_name;
    /// <summary>Cost in credits</summary>
    protected int cost_in_credits;
    /// <summary>Picture URL</summary>
    protected string pictureURL;
    /// <summary>Nb cards in pack</summary>
    protected int nb_cards;
    /// <summary>Nb rares guaranteed</summary>
    protected int min_rares;
    /// <summary>Nb clans guaranteed</summary>
    protected int nb_clans;
    /// <summary>Potential characters available in this pack</summary>
    protected List<Card> potentialsCharacters;
    /// <summary>Excluded characters in this pack</summary>
    protected List<Card> excludedCharacters;
    /// <summary>Potential clans available in this pack</summary>
    protected List<Clan> potentialsClans;
    /// <summary>Drop rates of this pack</summary>
    protected DropRates dropRates;
    /// <summary>Nb last years</summary>
    protected int nb_last_years;
    /// <summary>Immortal rules for this pack</summary>
    protected string immortalContent;
    /// <summary>Rampage rules for this pack</summary>
    protected string rampageContent;
    /// <summary>Exclusive rules for this pack</summary>
    protected string exclusiveContent;
    /// <summary>Pack disabling rule</summary>
    protected bool disableWhenEmptyILEPool;

    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accessor to type</summary>
    public string Type { get { return type; } }
    /// <summary>Accessor to packType</summary>
    public string PackType { get { return packType; } }
    /// <summary>Accesses attribute description</summary>
    public string Description { get { return description; } }
    /// <summary>Accesses attribute name</summary>
    public string Name { get { return name; } }
    /// <summary>Accesses attribute code_name</summary>
    public string CodeName { get { return code_name; } }
    /// <summary>Accesses attribute cost_in_credits</summary>
    public int Cost { get { return cost_in_credits; } }
    /// <summary>Accesses attribute pictureURL</summary>
    public string PictureURL { get { return pictureURL; } }
    /// <summary>Accesses attribute nb_cards</summary>
    public int NbCards { get { return nb_cards; } }
    /// <summary>Accesses attribute min_rares</summary>
    public int MinRares { get { return min_rares; } }
    /// <summary>Accesses attribute nb_clans</summary>
    public int NbClans { get { return nb_clans; } }
    /// <summary>Accesses attribute potentialsCharacters</summary>
    public List<Card> PotentialsCharacters { get { return potentialsCharacters; } }
    /// <summary>Accesses attribute excludedCharacters</summary>
    public List<Card> ExcludedCharacters { get { return excludedCharacters; } }
    /// <summary>Accesses attribute potentialsClans</summary>
    public List<Clan> PotentialsClans { get { return potentialsClans; } }
    /// <summary>Accesses attribute dropRates</summary>
    public DropRates DropRates { get { return dropRates; } }

    /// <summary>Accesses attribute endDate</summary>
    public int EndDate { get { return endDate; } }
    /// <summary>Accesses attribute availableTime</summary>
    public int AvailableTime { get { return availableTime; } }
    /// <summary>Accesses whether is is time limited</summary>
    public bool IsTimeLimited { get { return endDate != -1; } }
    /// <summary>Accesses whether this pack is locked by timer</summary>
    public bool IsLockedByTimer { get { return availableTime != -1; } }
    /// <summary>Accesses whether the pack is starter</summary>
    public bool IsStarter { get { return code_name.ToLower().Equals("starter"); } }
    /// <summary>Accesses attribute nb_last_years</summary>
    public int NbLastYears { get { return nb_last_years; } }
    /// <summary>Accesses attribute immortalContent</summary>
    public string ImmortalContent { get { return TextUtils.GenerateLinksWithTag(immortalContent); } }
    /// <summary>Accesses attribute rampageContent</summary>
    public string RampageContent { get { return TextUtils.GenerateLinksWithTag(rampageContent); } }
    /// <summary>Accesses attribute exclusiveContent</summary>
    public string ExclusiveContent { get { return TextUtils.GenerateLinksWithTag(exclusiveContent); } }
    /// <summary>Accesses attribute disableWhenEmptyILEPool</summary>
    public bool DisableWhenEmptyILEPool { get { return disableWhenEmptyILEPool; } }

    /// <summary>End date from expiration timer</summary>
    protected int endDate = -1;
    /// <summary>Available timer</summary>
    protected int availableTime = -1;

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this pack</param>
    public CardsPack(Data data)
    {
        // endDate and availableTime are initialised to -1 before this body runs and keep it unless
        // the data supplies them. -1 makes IsTimeLimited and IsLockedByTimer false.
        SetData(data);
        // Must run after SetData, because it reads type as received. A null type would throw on
        // Equals.
        AdjustType();
    }

    /// <summary>
    /// Sets the class specific data from a Data object
    /// </summary>
    /// <param name="key">Key of the data</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("potentialsCharacters"))
        {
            potentialsCharacters = new List<Card>();
            List<object> temp = value as List<object>;
            int i = 0;
            // The list format is decided from the first element alone. Plain ids such as [12, 40]
            // take the first branch, and objects carrying an "id" field take the second. A mixed
            // list follows whatever its first element is. An empty list ends up as an empty,
            // non-null list.
            if (temp.Count > 0 && int.TryParse(temp[0].ToString(), out i))
            {
                foreach (object o in value as List<object>)
                {
                    // Each id is looked up in the CardsDB collection; the list keeps server order,
                    // duplicates included.
                    potentialsCharacters.Add(CardsDB.Instance.CollectionCards[Convert.ToInt32(o)]);
                }
            }
            else
            {
                foreach (object o in value as List<object>)
                {
                    potentialsCharacters.Add(CardsDB.Instance.CollectionCards[new Data(o).Get<int>("id")]);
                }
            }
        }
        else if (key.Equals("excludedCharacters"))
        {
            excludedCharacters = new List<Card>();
            List<object> temp = value as List<object>;
            int i = 0;
            if (temp.Count > 0 && int.TryParse(temp[0].ToString(), out i))
            {
                foreach (object o in value as List<object>)
                {
                    excludedCharacters.Add(CardsDB.Instance.CollectionCards[Convert.ToInt32(o)]);
                }
            }
            else
            {
                foreach (object o in value as List<object>)
                {
                    excludedCharacters.Add(CardsDB.Instance.CollectionCards[new Data(o).Get<int>("id")]);
                }
            }
        }
        else if (key.Equals("potentialsClans"))
        {
            potentialsClans = new List<Clan>();
            List<object> temp = value as List<object>;
            int i = 0;
            if (temp.Count > 0 && int.TryParse(temp[0].ToString(), out i))
            {
                foreach (object o in value as List<object>)
                {
                    // Clans are resolved through ClansMng by id, one entry per element, in server
                    // order.
                    potentialsClans.Add(ClansMng.Instance.GetClan(Convert.ToInt32(o)));
                }
            }
            else
            {
                foreach (object o in value as List<object>)
                {
                    potentialsClans.Add(ClansMng.Instance.GetClan(new Data(o).Get<int>("id")));
                }
            }
        }
        else if (key.Equals("dropRatesForOneCharacter"))
        {
            // The drop rates come from a nested object, parsed by DropRates through its own
            // SetData.
            dropRates = new DropRates(new Data(value));
        }
        // Every key, including the three list keys handled above, is also handed to the base, so
        // generic fields still get set.
        base.SetSpecificData(key, value);
    }

    /// <summary>
    /// Adjusts pack type to the available accepted type
    /// </summary>
    private void AdjustType()
    {
        // The comparison is case-sensitive. Any value other than these three, e.g. "Event" or
        // "bundle", is folded into "characters".
        if (!type.Equals("fulldeck") && !type.Equals("event") && !type.Equals("cr"))
        {
            type = "characters";
        }
    }
}
/// <summary>
/// Drop rates
/// </summary>
public class DropRates : ServerObject
{
    /// <summary>C</summary>
    protected float c;
    /// <summary>U</summary>
    protected float u;
    /// <summary>R</summary>
    protected float r;
    /// <summary>P</summary>
    protected float p;
    /// <summary>S</summary>
    protected float s;
    /// <summary>GS</summary>
    protected float gs;
    /// <summary>Oculus</summary>
    protected float oculus;
    /// <summary>Leader</summary>
    protected float leader;
    /// <summary>L</summary>
    protected float l;
    /// <summary>CR</summary>
    protected float cr;
    /// <summary>A1</summary>
    protected float a1;
    /// <summary>C1</summary>
    protected float c1;
    /// <summary>Glam1</summary>
    protected float g1;
    /// <summary>KB1</summary>
    protected float k1;
    /// <summary>Void1</summary>
    protected float v1;
    
    /// <summary>Accesses attribute cDropRate</summary>
    public float CommonDropRate { get { return c; } }
    /// <summary>Accesses attribute u DropRate</summary>
    public float UncommonDropRate { get { return u; } }
    /// <summary>Accesses attribute RareDropRate</summary>
    public float RareDropRate { get { return r; } }
    /// <summary>Accesses attribute PrismaticDropRate</summary>
    public float PrismaticDropRate { get { return p; } }
    /// <summary>Accesses attribute SavageDropRate</summary>
    public float SavageDropRate { get { return s; } }
    /// <summary>Accesses attribute GoldenSavageDropRate</summary>
    public float GoldenSavageDropRate { get { return gs; } }
    /// <summary>Accesses attribute OculusDropRate</summary>
    public float OculusDropRate { get { return oculus; } }
    /// <summary>Accesses attribute LeaderDropRate</summary>
    public float LeaderDropRate { get { return leader; } }
    /// <summary>Accesses attribute LDDropRate</summary>
    public float LDDropRate { get { return l; } }
    /// <summary>Accesses attribute CollectorDropRate</summary>
    public float CollectorDropRate { get { return cr; } }
    /// <summary>Accesses attribute AndromedaDropRate</summary>
    public float AndromedaDropRate { get { return a1; } }
    /// <summary>Accesses attribute ColdDropRate</summary>
    public float ColdDropRate { get { return c1; } }
    /// <summary>Accesses attribute GlamDropRate</summary>
    public float GlamDropRate { get { return g1; } }
    /// <summary>Accesses attribute KnightBlazeDropRate</summary>
    public float KnightBlazeDropRate { get { return k1; } }
    /// <summary>Accesses attribute VoidDropRate</summary>
    public float VoidDropRate { get { return v1; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this drop rates</param>
    public DropRates(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Checks if drop rate is displayable
    /// </summary>
    /// <returns>Whether or not drop rate is displayable</returns>
    public bool HasDropRates()
    {
        // Every instance counts as displayable; no rate field is inspected.
        return true;
    }
}
/// <summary>
/// ImmortalCardData
/// </summary>
public class ImmortalCardData : ServerObject
{
    /// <summary>Card ID</summary>
    private int id;
    /// <summary>Card serial</summary>
    private int serial;
    /// <summary>Total available</summary>
    private int totalAvailable;
    
    /// <summary>Accessor to attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accessor to attribute serial</summary>
    public int Serial { get { return serial; } }
    /// <summary>Accessor to attribute total available</summary>
    public int TotalAvailable { get { return totalAvailable; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data to initiaize this class</param>
    public ImmortalCardData(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// ImmortalLottery
/// </summary>
public class ImmortalLottery : ServerObject
{
    /// <summary>ID</summary>
    private int id;
    /// <summary>End timestamp</summary>
    private int endTimestamp;
    /// <summary>Banner URL</summary>
    private string banner;
    /// <summary>Pool of cards (character ID -> immortal cards)</summary>
    private Dictionary<int, List<ImmortalCardData>> pool;
    /// <summary>Credits spent</summary>
    private int nbSpentCredits;
    
    /// <summary>Accessor to attribute end timestamp</summary>
    public int EndTimestamp { get { return endTimestamp; } }
    /// <summary>Accessor to banner URL</summary>
    public string Banner { get { return banner; } }
    /// <summary>Accessor to the pool</summary>
    public Dictionary<int, List<ImmortalCardData>> Pool { get { return pool; } }
    /// <summary>Accessor to nb spent credits</summary>
    public int NBSpentCredits { get { return nbSpentCredits; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data to initiaize this class</param>
    public ImmortalLottery(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Sets the class specific data from a Data object
    /// </summary>
    /// <param name="key">Key of the data</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("pool"))
        {
            // A fresh dictionary is built each time the key arrives, so a repeated "pool" key
            // replaces rather than merges.
            pool = new Dictionary<int, List<ImmortalCardData>>();
            foreach (object o in value as List<object>)
            {
                ImmortalCardData immortalCardData = new ImmortalCardData(new Data(o));
                // Entries are grouped by card ID and duplicates are kept. Three entries with ID 7
                // give pool[7] a list of three, in the order received.
                if (!pool.ContainsKey(immortalCardData.ID))
                {
                    pool.Add(immortalCardData.ID, new List<ImmortalCardData>());
                }
                pool[immortalCardData.ID].Add(immortalCardData);
            }
        }
    }
}
/// <summary>
/// PromoGauge
/// </summary>
public class PromoGauge : ServerObject
{
    /// <summary>Title of the gauge</summary>
    protected string title;
    /// <summary>Current value</summary>
    protected int currentValue;
    /// <summary>Max value</summary>
    protected int maxValue;
    /// <summary>URL of gauge image</summary>
    protected string pictureURL;
    /// <summary>End timestamp</summary>
    protected long endTimestamp;
    /// <summary>Content of each chests</summary>
    protected List<string> chestContent;
    /// <summary>Immortal rule of the gauge</summary>
    protected string immortalContent;
    /// <summary>Exclusive rule of the gauge</summary>
    protected string exclusiveContent;
    /// <summary>Potential characters</summary>
    protected List<Card> potentialsCharacters;
    /// <summary>Drop rates</summary>
    protected DropRates dropRates;

    /// <summary>Accesses attribute title</summary>
    public string Title { get { return title; } }
    /// <summary>Accesses attribute currentValue</summary>
    public int CurrentValue { get { return currentValue; } }
    /// <summary>Accesses attribute maxValue</summary>
    public int MaxValue { get { return maxValue; } }
    /// <summary>Accesses attribute pictureURL</summary>
    public string PictureURL { get { return pictureURL; } }
    /// <summary>Accesses attribute endTimestamp</summary>
    public long EndTimestamp { get { return endTimestamp; } }
    /// <summary>Accesses attribute chestContent</summary>
    public List<string> ChestContent { get { return chestContent; } }
    /// <summary>Accesses attribute immortalContent</summary>
    public string ImmortalContent { get { return TextUtils.GenerateLinksWithTag(immortalContent); } }
    /// <summary>Accesses attribute exclusiveContent</summary>
    public string ExclusiveContent { get { return TextUtils.GenerateLinksWithTag(exclusiveContent); } }
    /// <summary>Accesses attribute potentialsCharacters</summary>
    public List<Card> PotentialsCharacters { get { return potentialsCharacters; } }
    /// <summary>Accesses attribute dropRates</summary>
    public DropRates DropRates { get { return dropRates; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this promo gauge</param>
    public PromoGauge(Data data)
    {
        SetData(data);
    }

    /// <summary>Sets the class specific data from a Data object</summary>
    /// <param name="key">Key of the data</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("descriptionData"))
        {
            List<object> temp = value as List<object>;
            int i = 0;
            if (temp.Count > 0)
            {
                // The same "descriptionData" key fills either potentialsCharacters (when the first
                // element parses as an int, e.g. ["12","40"]) or chestContent (text lines), never
                // both. The one not filled stays null. With an empty list both stay null.
                if (int.TryParse(temp[0].ToString(), out i))
                {
                    potentialsCharacters = new List<Card>();
                    foreach (object o in value as List<object>)
                    {
                        potentialsCharacters.Add(CardsDB.Instance.CollectionCards[Convert.ToInt32(o)]);
                    }
                }
                else
                {
                    chestContent = new List<string>();
                    foreach (object o in value as List<object>)
                    {
                        // Non-numeric entries are stored already link-formatted; ChestContent
                        // returns them without reformatting.
                        chestContent.Add(TextUtils.GenerateLinksWithTag(o.ToString()));
                    }
                }
            }
        }
        else if (key.Equals("dropRatesForOneCharacter"))
        {
            dropRates = new DropRates(new Data(value));
        }
    }
}
/// <summary>
/// Promotion
/// </summary>
public class Promotion : ServerObject
{
    /// <summary>Offer type</summary>
    protected string offer;
    /// <summary>Promo</summary>
    protected int promo;
    /// <summary>Date start</summary>
    protected long dateStart;
    /// <summary>Date end</summary>
    protected long dateEnd;

    /// <summary>Accesses attribute offer</summary>
    public string Offer { get { return offer; } }
    /// <summary>Accesses attribute promo</summary>
    public int Promo { get { return promo; } }
    /// <summary>Accesses attribute dateStart</summary>
    public long DateStart { get { return dateStart; } }
    /// <summary>Accesses attribute dateEnd</summary>
    public long DateEnd { get { return dateEnd; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this promotion</param>
    public Promotion(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// Reward of a daily box
/// </summary>
public class Reward : ServerObject
{
    /// <summary>Type of reward</summary>
    protected string type;
    /// <summary>Value of the reward</summary>
    protected long value;
    /// <summary>Card of the reward</summary>
    protected CardInReward card;

    /// <summary>Accesses attribute type</summary>
    public string Type { get { return type; } }
    /// <summary>Accesses attribute value</summary>
    public long Value { get { return value; } }
    /// <summary>Accesses attribute card</summary>
    public CardInReward Card { get { return card; } }

    /// <summary>
    /// This constructor reads fields directly instead of going through SetData. Only "type" plus
    /// either "character" or "value" are read.
    /// </summary>
    public Reward(Data data)
    {
        type = data.Get<string>("type");
        // With no type, card stays null and value stays 0.
        if (type == null)
            return;
        // Only the exact lowercase "card" builds a card. Every other type reads a numeric "value".
        if (type == "card")
        {
            card = new CardInReward(new Data(data.Get("character")));
        }
        else
        {
            value = data.Get<long>("value");
        }
    }
}
/// <summary>
/// ShopBundle
/// </summary>
public class ShopBundle : ServerObject
{
    /// <summary>ID</summary>
    private int id;
    /// <summary>End timestamp</summary>
    private int endTimestamp;
    /// <summary>Picture URL</summary>
    private string pictureURL;
    /// <summary>Description</summary>
    private string description;
    /// <summary>Description data</summary>
    private List<string> descriptionData;
    /// <summary>Price</summary>
    private string price;
    /// <summary>Playstore ID</summary>
    private string playstoreID;
    /// <summary>Appstore ID</summary>
    private string appstoreID;
    /// <summary>Whether this bundle is purchased</summary>
    private bool isPurchased;

    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accesses attribute endTimestamp</summary>
    public int EndTimestamp { get { return endTimestamp; } }
    /// <summary>Accesses attribute pictureURL</summary>
    public string PictureURL { get { return pictureURL; } }
    /// <summary>Accesses attribute description</summary>
    public string Description { get { return description; } }
    /// <summary>Accesses attribute descriptionData</summary>
    public List<string> DescriptionData { get { return descriptionData; } }
    /// <summary>Accesses attribute price</summary>
    public string Price { get { return price; } }
    /// <summary>Accesses attribute playstoreID</summary>
    public string PlaystoreID { get { return playstoreID; } }
    /// <summary>Accesses attribute appstoreID</summary>
    public string AppstoreID { get { return appstoreID; } }
    /// <summary>Accesses attribute isPurchased</summary>
    public bool IsPurchased { get { return isPurchased; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data to initialize this bundle</param>
    public ShopBundle(Data data)
    {
        SetData(data);
    }

    /// <summary>Sets the class specific data from a Data object</summary>
    /// <param name="key">Key of the data</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("descriptionData"))
        {
            // Each entry is converted to text and passed through GenerateLinksWithTag before
            // storage, so consumers get link-formatted lines.
            descriptionData = new List<string>();
            foreach (object o in value as List<object>)
            {
                descriptionData.Add(TextUtils.GenerateLinksWithTag(o.ToString()));
            }
        }
    }
}
/// <summary>
/// SkinGauge
/// </summary>
public class SkinGauge : ServerObject
{
    /// <summary>ID</summary>
    private int id;
    /// <summary>Nb of credits</summary>
    private int nbCredits;
    /// <summary>Maximum amount of credits</summary>
    private int maxCredits;
    /// <summary>Content of chests</summary>
    private List<string> chestContent;
    /// <summary>Potential characters</summary>
    protected List<Card> potentialsCharacters;

    /// <summary>Accesses attribute nbCredits</summary>
    public int NBCredits { get { return nbCredits; } }
    /// <summary>Accesses attribute maxCredits</summary>
    public int MaxCredits { get { return maxCredits; } }
    /// <summary>Accesses attribute nb rewards</summary>
    public int NBRewards { get { return Mathf.FloorToInt((float)nbCredits / (float)maxCredits); } }
    /// <summary>Accesses attribute chestContent</summary>
    public List<string> ChestContent { get { return chestContent; } }
    /// <summary>Accesses attribute potentialsCharacters</summary>
    public List<Card> PotentialsCharacters { get { return potentialsCharacters; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this skin gauge</param>
    public SkinGauge(Data data)
    {
        SetData(data);
    }

    /// <summary>Sets the class specific data from a Data object</summary>
    /// <param name="key">Key of the data</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("descriptionData"))
        {
            List<object> temp = value as List<object>;
            int i = 0;
            if (temp.Count > 0)
            {
                // As in PromoGauge, the first element decides the meaning. Numeric entries become
                // character cards and anything else becomes link-formatted chest lines. An empty
                // list leaves both fields null.
                if (int.TryParse(temp[0].ToString(), out i))
                {
                    potentialsCharacters = new List<Card>();
                    foreach (object o in value as List<object>)
                    {
                        potentialsCharacters.Add(CardsDB.Instance.CollectionCards[Convert.ToInt32(o)]);
                    }
                }
                else
                {
                    chestContent = new List<string>();
                    foreach (object o in value as List<object>)
                    {
                        chestContent.Add(TextUtils.GenerateLinksWithTag(o.ToString()));
                    }
                }
            }
        }
    }
}
/// <summary>
/// SlotInMachine
/// </summary>
public class SlotInMachine : ServerObject
{
    /// <summary>ID of the card</summary>
    private int id;
    /// <summary>Type of reward</summary>
    private string type;
    /// <summary>Multiplier</summary>
    private int multiplier;
    
    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accesses attribute type</summary>
    public string Type { get { return type; } }
    /// <summary>Accesses attribute multiplier</summary>
    public int Multiplier { get { return multiplier; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this slot in machine</param>
    public SlotInMachine(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Builds a slot without server data: only id is set, type is "fake" and multiplier is 0.
    /// </summary>
    public SlotInMachine(int i)
    {
        id = i;
        type = "fake";
        multiplier = 0;
    }
}

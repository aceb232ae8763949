using System;
using System.Collections.Generic;

/// <summary>
/// Character stands in one clan or more.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class Clan : ServerObject
{
    protected int id;

    /// <summary>
    /// Gets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public int ID
    {
        get { return id; }
    }

    protected string name;

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
        get
        {
            // ID 0 is the "All clans" entry, so its name is always the translated label, never the
            // stored one.
            if (id == 0)
            {
                return T._("All clans"); //0 is the clan 'All'
            }
            return name;
        }
    }

    /// <summary>
    /// Gets the total number of characters in the clan.
    /// </summary>
    /// <value>
    /// The total characters.
    /// </value>
    public int TotalCharacters
    {
        get
        {
            // Returns 0 until the card collection is loaded, rather than failing.
            if (CardsDB.Instance == null || CardsDB.Instance.CollectionCards == null)
            {
                return 0;
            }
            return CardsDB.Instance.GetTotalCardsOfClan(id);
        }
    }

    /// <summary>
    /// Gets the total number of owned charcaters in the clan.
    /// </summary>
    /// <value>
    /// The total number owned distinct.
    /// </value>
    public int NbOwnedDistinct
    {
        get
        {
            if (CardsDB.Instance == null || CardsDB.Instance.CollectionCards == null)
            {
                return 0;
            }
            return CardsDB.Instance.GetTotalOwnedDistinctOfClan(id);
        }
    }

    protected Ability bonus;

    /// <summary>
    /// Gets the clan's bonus.
    /// </summary>
    /// <value>The bonus.</value>
    public Ability Bonus
    {
        get { return bonus; }
    }

    protected Ability nightBonus;

    public Ability NightBonus
    {
        get
        {
            return nightBonus;
        }
    }

    protected Dictionary<string, string> description;

    /// <summary>
    /// Gets the biography.
    /// </summary>
    /// <value>The biography.</value>
    public string Biography
    {
        get
        {
            if (description == null)
            {
                return "";
            }

            // Falls back to the "en" entry when the current locale is missing; the description
            // must then contain "en" or the lookup throws.
            if (description.ContainsKey(TranslationMng.Instance.GetCurrentLocale()))
            {
                return description[TranslationMng.Instance.GetCurrentLocale()];
            }
            else
            {
                return description["en"];
            }
        }
    }

    protected ClanStrategy strategy;

    /// <summary>
    /// Gets the strategy.
    /// </summary>
    /// <value>The strategy.</value>
    public ClanStrategy Strategy
    {
        get { return strategy; }
    }

    /// <summary>
    /// Set only after a server fetch in LoadClanData; the (i, n) constructor leaves it false.
    /// </summary>
    private bool isClanDataLoaded;

    /// <summary>
    /// Initializes a new instance of the <see cref="Clan"/> class from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public Clan(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Clan"/> class.
    /// </summary>
    /// <param name="i">The i.</param>
    /// <param name="n">The n.</param>
    public Clan(int i, string n)
    {
        id = i;
        name = n;
    }

    /// <summary>
    /// Load clan data.
    /// </summary>
    /// <param name="cb">The cb.</param>
    public void LoadClanData(Action cb)
    {
        // Once loaded, the callback runs at once without another request. Calls made before the
        // first response each send their own request.
        if (isClanDataLoaded)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }
        ClansDB.Instance.GetClanData(id, delegate (Data data) 
        {
            // The fetched data is merged into this instance, so fields absent from it keep their
            // earlier values.
            SetData(data);
            isClanDataLoaded = true;
            if (cb != null)
            {
                cb();
            }
        });
    }

    protected override void SetSpecificData(string key, object value)
    {
        // The reflection step cannot convert a dictionary into these field types, so such fields
        // are built here.
        if (key.Equals("bonus"))
        {
            bonus = new Ability(new Data(value), true);
        }
        else if (key.Equals("nightBonus"))
        {
            Data d = new Data(value);
            // An empty nightBonus object means there is none; GetCurrentBonus then always returns
            // the day bonus.
            if (d.GetData().Count > 0)
            {
                nightBonus = new Ability(new Data(value), true);
            }
            else
            {
                nightBonus = null;
            }
            
        }
        else if (key.Equals("description"))
        {
            // A description that is not a dictionary leaves the previous one in place.
            if (value is Dictionary<string, object>)
            {
                description = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> entry in value as Dictionary<string, object>)
                {
                    description.Add(entry.Key, entry.Value.ToString());
                }
            }
        }
        else if (key.Equals("strategy"))
        {
            strategy = new ClanStrategy(new Data(value));
        }

        base.SetSpecificData(key, value);
    }

    /// <summary>
    /// Gets the codename.
    /// </summary>
    /// <returns>Returns the name at lowercase format and without spaces.</returns>
    public string GetCodename()
    {
        // -999 and 0 are reserved IDs with fixed codenames; otherwise "Blue Moon" gives
        // "bluemoon".
        if (id == -999)
        {
            return "unknown";
        }
        else if (id == 0)
        {
            return "all";
        }
		return name.ToLower().Replace(" ", string.Empty);
	}

    /// <summary>
    /// Gets the current bonus between the day or night one.
    /// </summary>
    /// <returns>The current Ability bonus.</returns>
    public Ability GetCurrentBonus()
    {
        
        if (nightBonus == null)
        {
            return bonus;
        }
        else
        {
            bool isDay;
            // During a battle, day or night is judged at the battle's creation time rather than
            // now.
            if (BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null)
            {
                isDay = DaytimeMng.Instance.IsDay(BattleMng.Instance.CurrentBattle.CreationTime);
            }
            else
            {
                isDay = DaytimeMng.Instance.IsDay();
            }
            
            if (!isDay)
            {
                return nightBonus;
            }
            else
            {
                return bonus;
            }
        }
    }

}

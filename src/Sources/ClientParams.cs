using System.Collections.Generic;
using System;

/// <summary>
/// Params received by the server when you click on an EF reward.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class ClientParams : ServerObject
{
    protected bool EFCCashPrize;

    /// <summary>
    /// Gets a value indicating whether this <see cref="ClientParams"/> has EFC has prize of cash.
    /// </summary>
    /// <value>
    ///   <c>true</c> if has EFC cash prize; otherwise, <c>false</c>.
    /// </value>
    public bool HasEFCCashPrize
    {
        get { return EFCCashPrize; }
    }

    protected long maxSalePrice;

    /// <summary>
    /// Gets the maximum sale price of a character on the market in credits.
    /// </summary>
    /// <value>The maximum sale price.</value>
    public long MaxSalePrice
    {
        get { return maxSalePrice; }
    }

    protected bool communityEvent;

    /// <summary>
    /// Gets a value indicating whether this <see cref="ClientParams"/> has a community event.
    /// </summary>
    /// <value>
    ///   <c>true</c> if has community event; otherwise, <c>false</c>.
    /// </value>
    public bool HasCommunityEvent
    {
        get { return communityEvent; }
    }

    protected bool collectorEvent;

    /// <summary>
    /// Gets a value indicating whether this <see cref="ClientParams"/> has the Collector event.
    /// </summary>
    /// <value>
    ///   <c>true</c> if has collector event; otherwise, <c>false</c>.
    /// </value>
    public bool HasCollectorEvent
    {
        get { return collectorEvent; }
    }

    protected bool VSEvent;

    /// <summary>
    /// Gets a value indicating whether this <see cref="ClientParams"/> has VS event.
    /// </summary>
    /// <value>
    ///   <c>true</c> if has VS event; otherwise, <c>false</c>.
    /// </value>
    public bool HasVSEvent
    {
        get { return VSEvent; }
    }

    protected bool adventCalendar;

    /// <summary>
    /// Gets a value indicating whether this instance has advent calendar.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has advent calendar; otherwise, <c>false</c>.
    /// </value>
    public bool AdventCalendar
    {
        get { return adventCalendar; }
    }

    protected string adventCalendarIconURL;

    /// <summary>
    /// Gets the advent calendar icon URL.
    /// </summary>
    /// <value>
    /// The advent calendar icon URL.
    /// </value>
    public string AdventCalendarIconURL
    {
        get { return adventCalendarIconURL; }
    }

    protected string adventCalendarBackgroundURL;

    /// <summary>
    /// Gets the advent calendar background URL.
    /// </summary>
    /// <value>
    /// The advent calendar background URL.
    /// </value>
    public string AdventCalendarBackgroundURL
    {
        get { return adventCalendarBackgroundURL; }
    }

    protected int minLevelMarketPublicSell;

    /// <summary>
    /// Gets the Baratz unlock player level to be able to sell publicly on the market.
    /// </summary>
    /// <value>The market unlock level public sell.</value>
    public int MarketUnlockLevelPublicSell
    {
        get { return minLevelMarketPublicSell; }
    }

    protected int minLevelMarketPrivateSell;

    /// <summary>
    /// Gets the market unlock level private sell.
    /// </summary>
    /// <value>The market unlock level private sell.</value>
    public int MarketUnlockLevelPrivateSell
    {
        get { return minLevelMarketPrivateSell; }
    }

    protected int timestampNextMissionReset;

    /// <summary>
    /// Gets the next Mission reset timestamp.
    /// </summary>
    /// <value>The next timestamp for mission reset.</value>
    public int TimestampNextMissionReset
    {
        get { return timestampNextMissionReset; }
    }

	protected long missionSeasonEndTime;
	
	/// <summary>
	/// Gets the mission season end timestamp.
	/// </summary>
	/// <value>The mission season end timestamp.</value>
	public long MissionSeasonEndTime
	{
		get { return missionSeasonEndTime; }
	}

	protected long EFCSeasonEndTime;
	
	/// <summary>
	/// Gets the EFC season end timestamp.
	/// </summary>
	/// <value>The EFC season end timestamp.</value>
	public long EfcSeasonEndTime
	{
		get { return EFCSeasonEndTime; }
	}

    protected Dictionary<int, int> evoCostTable;

    /// <summary>
    /// Gets the evo cost table in the format evoCostTable[new character starting level] = xp cost to evolve.
    /// </summary>
    /// <value>The evo cost table.</value>
    public Dictionary<int, int> EvoCostTable
    {
        get { return evoCostTable; }
    }

    protected int vallenoFor100CharacterXP;

    /// <summary>
    /// Gets the amount of valleno required for 100 character XP.
    /// </summary>
    /// <value>The cost in valleno to buy character XP.</value>
    public int VallenoFor100CharacterXP
    {
        get { return vallenoFor100CharacterXP; }
    }

    protected bool showNewBloods;

    /// <summary>
    /// Gets or sets a value indicating whether player is on the new bloods list.
    /// </summary>
    /// <value><c>true</c> if [show new bloods]; otherwise, <c>false</c>.</value>
    public bool ShowNewBloods
    {
        get { return showNewBloods; }
        // ShowNewBloods and HasDonePoll are the only writable properties here.
        set { showNewBloods = value; }
    }

    protected bool showIOSShop;

    /// <summary>
    /// Gets a value indicating whether [show IOS shop].
    /// </summary>
    /// <value><c>true</c> if [show IOS shop]; otherwise, <c>false</c>.</value>
    public bool ShowIOSShop
    {
        get { return showIOSShop; }
    }

    protected bool showAndroidShop;

    /// <summary>
    /// Gets a value indicating whether [show android shop].
    /// </summary>
    /// <value><c>true</c> if [show android shop]; otherwise, <c>false</c>.</value>
    public bool ShowAndroidShop
    {
        get { return showAndroidShop; }
    }


    protected bool showSteamShop;

    /// <summary>
    /// Gets a value indicating whether [show steam shop].
    /// </summary>
    /// <value><c>true</c> if [show steam shop]; otherwise, <c>false</c>.</value>
    public bool ShowSteamShop
    {
        get { return showSteamShop; }
    }

    protected bool slotMachine;

    /// <summary>
    /// Gets a value indicating whether this instance can not/does not have slot machine.
    /// </summary>
    /// <value><c>true</c> if this instance has slot machine; otherwise, <c>false</c>.</value>
    public bool SlotMachine
    {
        get { return slotMachine; }
    }

    protected bool canReportBugs;

    /// <summary>
    /// Gets a value indicating whether this instance will allow manual bug reports.
    /// </summary>
    /// <value><c>true</c> if this instance can report bugs; otherwise, <c>false</c>.</value>
    public bool CanReportBugs
    {
        get { return canReportBugs; }
    }

    protected long timestampNextDailyRefresh;

    /// <summary>
    /// Gets when will the admin refresh the "daily" stuff (market) in the next 5 minutes interval.
    /// </summary>
    /// <value>The timestamp when the server will refresh the market.</value>
    public long TimestampNextDailyRefresh
    {
        get { return timestampNextDailyRefresh; }
    }

    protected List<string> unlockedSkins;

    /// <summary>
    /// Gets the skins unlocked by the player.
    /// </summary>
    /// <value>The skins.</value>
    public List<string> UnlockedSkins
    {
        get
        {
            // Created empty on first read, so callers never get null.
            if (unlockedSkins == null)
            {
                unlockedSkins = new List<string>();
            }
            return unlockedSkins;
        }
    }

    private bool hasPoll;

    /// <summary>
    /// Gets a value indicating whether lobby poll shoul appear for player.
    /// </summary>
    /// <value><c>true</c> if has poll; otherwise, <c>false</c>.</value>
    public bool HasPoll
    {
		get { return hasPoll; }
	}

	private bool poll;

	/// <summary>
	/// Gets or sets a value indicating whether player has done lobby poll event.
	/// </summary>
	/// <value><c>true</c> if has done poll; otherwise, <c>false</c>.</value>
	public bool HasDonePoll
	{
		get { return poll; }
		set { poll = value; }
	}

    /// <summary>
    /// 0 means not yet computed; IsNowTimeToRefreshBankValues fills it on its first call.
    /// </summary>
    private long nextBankRefreshTimestamp;

    private long workshopEndTime;

    /// <summary>
    /// Gets the workshop end time.
    /// </summary>
    /// <value>The workshop end time.</value>
    public long WorkshopEndTime
    {
        get { return workshopEndTime; }
    }

    private bool isYearlyRecapTime;

	public bool IsYearlyRecapTime
	{
		get
		{
			return isYearlyRecapTime;
		}
	}

	private List<int> seasonNewCharactersIDs;

	/// <summary>
	/// Null until the seasonNewCharactersIDs key is handled; unlike UnlockedSkins, there is no
	/// empty fallback.
	/// </summary>
	public List<int> SeasonNewCharactersIDs
	{
		get { return seasonNewCharactersIDs; }
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientParams"/> class from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public ClientParams(Data data)
    {
        SetData(data);
        // Depends only on whether the "poll" key exists, not on its value, and is set after
        // SetData.
        hasPoll = data.Exist("poll");
    }

    /// <summary>
    /// Called when [set data] specific to <see cref="ClientParams"/>.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("Tourney"))
        {
            // Tourney and dayTimeRange are handed to their managers instead of being stored here.
            TourneyMng.Instance.LoadTourneyPlanning(new Data(value));
        }
        else if (key.Equals("dayTimeRange"))
        {
            DaytimeMng.Instance.DaytimeRange = value.ToString();
        }
        else if (key.Equals("evoCostTable"))
        {
            // Rebuilt from scratch each time the key arrives. Keys come as strings and are
            // converted to int, so "5": 1200 becomes evoCostTable[5] = 1200. Convert.ToInt32
            // throws on a non-numeric key or value.
            evoCostTable = new Dictionary<int, int>();
            Data evoCostTableData = new Data(value);
            foreach (KeyValuePair<string, object> entry in evoCostTableData.GetData())
            {
                evoCostTable.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
            }
        }
        else if (key.Equals("unlockedSkins"))
        {
            unlockedSkins = new List<string>();
            // value must be a List<object>; each item is stored through ToString.
            foreach(object o in value as List<object>)
            {
                unlockedSkins.Add(o.ToString());
            }
        }
        else if (key.Equals("seasonNewCharactersIDs"))
        {
            seasonNewCharactersIDs = new List<int>();
            // Each item goes through Convert.ToInt32, so a non-numeric item throws.
            foreach (object o in value as List<object>)
            {
                seasonNewCharactersIDs.Add(Convert.ToInt32(o));
            }
        }

        // Every key, whether handled above or not, is also passed to the base class.
        base.SetSpecificData(key, value);
    }

    /// <summary>
    /// Gets the set character URL, which is a URL to a competitive character standing.
    /// </summary>
    /// <param name="c">The Card.</param>
    /// <param name="level">The desired level.</param>
    /// <param name="immortal">If set to <c>true</c>, character is in ILE.</param>
    /// <param name="rampage">If set to <c>true</c>, character is in rampage.</param>
    /// <returns>
    /// A URL to a competitive character standing.
    /// </returns>
    public string GetSetCharacterURL(Card c, int level, bool immortal, bool rampage)
    {
        // Both level overloads resolve the evo for that level and defer to the CardEvo overload.
        return GetSetCharacterURL(c.GetEvo(level), immortal, rampage);
    }

    /// <summary>
    /// Gets the set character URL, which is a URL to a competitive character standing.
    /// </summary>
    /// <param name="c">The CardData.</param>
    /// <param name="level">The desired level.</param>
    /// <param name="immortal">If set to <c>true</c>, character is in ILE.</param>
    /// <param name="rampage">If set to <c>true</c>, character is in rampage.</param>
    /// <returns>
    /// A URL to a competitive character standing.
    /// </returns>
    public string GetSetCharacterURL(CardData c, int level, bool immortal, bool rampage)
    {
        return GetSetCharacterURL(c.GetEvo(level), immortal, rampage);
    }

    /// <summary>
    /// Gets the set character URL, which is a URL to a competitive character standing.
    /// </summary>
    /// <param name="c">The CardEvo.</param>
    /// <param name="immortal">If set to <c>true</c>, character is in ILE.</param>
    /// <param name="rampage">If set to <c>true</c>, character is in rampage.</param>
    /// <returns>
    /// A URL to a competitive character standing.
    /// </returns>
    public string GetSetCharacterURL(CardEvo c, bool immortal, bool rampage)
    {
        // Immortal takes priority over rampage, and HD is used when CurrentHDCharactersIndex > 0.
        // At night the night URL is returned unless it is empty, in which case the day URL is
        // used. Night URLs are compared with Equals, so they must not be null.
        if (immortal)
        {
            if (SettingsMng.Instance.CurrentHDCharactersIndex > 0)
            {
                     if (!DaytimeMng.Instance.IsDay())
                     {
                        if (!c.ILEHDPictureURLNight.Equals(""))
                        {
                            return c.ILEHDPictureURLNight;
                        }
                        else return c.ILEHDPictureURL;
                     }
                     else
                     {
                         return c.ILEHDPictureURL;
                     }
            }
            else
            {
                     if (!DaytimeMng.Instance.IsDay())
                     {
                        if (!c.ILENormalPictureURLNight.Equals(""))
                        {
                            return c.ILENormalPictureURLNight;
                        }
                        else return c.ILENormalPictureURL;
                     }
                     else
                     {
                          return c.ILENormalPictureURL;
                     }
            }

        }
        else if (rampage)
        {
            if (SettingsMng.Instance.CurrentHDCharactersIndex > 0)
            {
                 if (!DaytimeMng.Instance.IsDay())
                 {
                    if (!c.REHDPictureURLNight.Equals(""))
                    {
                        return c.REHDPictureURLNight;
                    }
                    else return c.REHDPictureURL;
                 }
                 else
                 {
                      return c.REHDPictureURL;
                 }
            }
            else
            {
                     if (!DaytimeMng.Instance.IsDay())
                     {
                        if (!c.RENormalPictureURLNight.Equals(""))
                        {
                            return c.RENormalPictureURLNight;
                        }
                        else return c.RENormalPictureURL;
                     }
                     else
                     {
                         return c.RENormalPictureURL;
                     }
            }
        }
        else
        {
            if (SettingsMng.Instance.CurrentHDCharactersIndex > 0)
            {
             if (!DaytimeMng.Instance.IsDay())
             {
                if (!c.HDPictureURLNight.Equals(""))
                {
                    return c.HDPictureURLNight;
                }
                else return c.HDPictureURL;
             }
             else
             {
                  return c.HDPictureURL;
             }
            }
            else
            {
                 if (!DaytimeMng.Instance.IsDay())
                 {
                    if (!c.NormalPictureURLNight.Equals(""))
                    {
                        return c.NormalPictureURLNight;
                    }
                    else return c.NormalPictureURL;
                 }
                 else
                 {
                     return c.NormalPictureURL;
                 }
            }
        }
    }

    /// <summary>
    /// Determines whether it is time to refresh the bank values.
    /// </summary>
    /// <returns><c>true</c> if it is time to refresh the bank values; otherwise, <c>false</c>.</returns>
    public bool IsNowTimeToRefreshBankValues()
    {
        // The first call only schedules and returns false. Afterwards it returns true once the
        // scheduled time is at least 3 seconds past, then schedules the next one.
        if (nextBankRefreshTimestamp == 0)
        {
            CalculateNextBankValueRefresh();
        }
        else if (nextBankRefreshTimestamp <= AcuteUtils.Timestamp - 3) // to be sure NOW === nextBankRefreshTimestamp we substract 3 seconds
        {
            CalculateNextBankValueRefresh();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Calculates the time of the next bank value refresh in timestamp.
    /// </summary>
    public void CalculateNextBankValueRefresh()
    {
        // Snaps to the 300-second grid that passes through timestampNextDailyRefresh. C# % keeps
        // the dividend's sign, so here the remainder is zero or negative. With now at 1000, a
        // refresh at 1700 gives 1100 and a refresh at 1250 gives 1250. If now equals the refresh,
        // the result is now.
        if (timestampNextDailyRefresh >= AcuteUtils.Timestamp)
        {
            nextBankRefreshTimestamp = AcuteUtils.Timestamp - ((AcuteUtils.Timestamp - (long)timestampNextDailyRefresh) % 300);
        }
        else
        {
            // Here the refresh is in the past. With now at 1000 and a refresh at 900, the result
            // is 1200. A now exactly on the grid, such as 1200, moves to 1500 instead of staying
            // at now.
            nextBankRefreshTimestamp = AcuteUtils.Timestamp + 300 - ((AcuteUtils.Timestamp - (long)timestampNextDailyRefresh) % 300);
        }
    }
}

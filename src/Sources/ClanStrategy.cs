using System;
using System.Collections.Generic;

/// <summary>
/// Clan strategy data.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class ClanStrategy : ServerObject
{
    /// <summary>
    /// Set by reflection only when the server key is exactly "difficulty".
    /// </summary>
    protected string difficulty;

    /// <summary>
    /// Gets the difficulty of the clan.
    /// </summary>
    /// <value>The difficulty.</value>
    public string Difficulty
    {
        get { return difficulty; }
    }

    protected List<int> goodAgainst;

    /// <summary>
    /// Gets the good against.
    /// </summary>
    /// <value>The good against.</value>
    public List<int> GoodAgainst
    {
        get { return goodAgainst; }
    }

    protected List<int> badAgainst;

    /// <summary>
    /// Gets the bad against.
    /// </summary>
    /// <value>The bad against.</value>
    public List<int> BadAgainst
    {
        get { return badAgainst; }
    }

    protected List<int> bestPlayedWith;

    /// <summary>
    /// Gets the best played with.
    /// </summary>
    /// <value>The best played with.</value>
    public List<int> BestPlayedWith
    {
        get { return bestPlayedWith; }
    }

    protected Dictionary<string, string> strategyDescription;

    /// <summary>
    /// Gets the strategy description.
    /// </summary>
    /// <value>The strategy description.</value>
    public string StrategyDescription
    {
        get
        {
            if (strategyDescription == null)
            {
                return "";
            }

            // Falls back to "en" when the current locale has no entry, so "en" must be present in
            // that case.
            if (strategyDescription.ContainsKey(TranslationMng.Instance.GetCurrentLocale()))
            {
                return strategyDescription[TranslationMng.Instance.GetCurrentLocale()];
            }
            else
            {
                return strategyDescription["en"];
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClanStrategy"/> class from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public ClanStrategy(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Called when [set data].
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    protected override void SetSpecificData(string key, object value)
    {
        // The server keys goodVS, badVS and bestWith differ from the field names, so only this
        // method fills these lists. Each call replaces the list, and the value must be a list.
        if (key.Equals("goodVS"))
        {
            goodAgainst = new List<int>();
            foreach (object o in value as List<object>)
            {
                // Convert.ToInt32 accepts whatever numeric type the parser produced; a fractional
                // value is rounded, with halves going to the even integer.
                goodAgainst.Add(Convert.ToInt32(o));
            }
        }
        else if (key.Equals("badVS"))
        {
            badAgainst = new List<int>();
            foreach (object o in value as List<object>)
            {
                badAgainst.Add(Convert.ToInt32(o));
            }
        }
        else if (key.Equals("bestWith"))
        {
            bestPlayedWith = new List<int>();
            foreach (object o in value as List<object>)
            {
                bestPlayedWith.Add(Convert.ToInt32(o));
            }
        }
        else if (key.Equals("text") && value is Dictionary<string, object>)
        {
            // Only a dictionary is taken; any other "text" value leaves the previous description.
            strategyDescription = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> entry in value as Dictionary<string, object>)
            {
                strategyDescription.Add(entry.Key, entry.Value.ToString());
            }
        }

        base.SetSpecificData(key, value);
    }
}

/*
 * Maps card state names to prices, built from a flat Data dictionary with every value converted to
 * long; GetPriceForState returns 0 for a state with no entry.
 */
using System;
using System.Collections.Generic;

public class BankData
{
    #region PARAMETERS
    #region RAW_DATA
    private Dictionary<string, long> prices = null;
    public Dictionary<string, long> Prices { get { return prices; } }

    #endregion RAW_DATA
    #endregion PARMETERS

    #region CONSTRUCTORS
    public BankData()
    {
        prices = new Dictionary<string, long>();
    }

    public BankData(Data data)
    {
        prices = new Dictionary<string, long>();
        foreach (KeyValuePair<string, object> kvp in data.DataDict)
        {
            // A value that cannot be converted to long throws and stops the build.
            prices.Add(kvp.Key, Convert.ToInt64(kvp.Value));
        }
    }
    #endregion CONSTRUCTORS

    public long GetPriceForState(string state)
    {
        if (prices.ContainsKey(state))
        {
            return prices[state];
        }
        else
        {
            return 0;
        }
    }
}

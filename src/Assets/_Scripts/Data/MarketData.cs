/*
 * Market statistics for one card: sales counts and minimum prices per state, from server keys
 * containing sales or min_price. The bare key is used for the empty state, and the key plus an
 * underscore and the state name otherwise, e.g. min_price. Getters return 0 for a state with no
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static RestClient;

public class MarketData {

    protected int id;
    protected Dictionary<String, int> salesData;
    protected Dictionary<String, long> priceData;

    public int ID => id;
    public Dictionary<string, int> SalesData => salesData;
    public Dictionary<string, long> PriceData => priceData;

    /// <summary>
    /// Keys are picked with Contains, so any key with sales or min_price anywhere in it is
    /// collected. A missing id gives 0.
    /// </summary>
    public MarketData(Data data) {
        if (data.DataDict.ContainsKey("id"))
            this.id = data.Get<int>("id");
        else
            this.id = 0;
        salesData = new Dictionary<string, int>();
        foreach (KeyValuePair<string, object> pair in data.DataDict.Where(kVP => kVP.Key.Contains("sales"))) {
            salesData.Add(pair.Key, System.Convert.ToInt32(pair.Value));
        }
        priceData = new Dictionary<string, long>();
        foreach (KeyValuePair<string, object> pair in data.DataDict.Where(kVP => kVP.Key.Contains("min_price"))) {
            priceData.Add(pair.Key, System.Convert.ToInt64(pair.Value));
        }
    }

    public MarketData() {
        salesData = new Dictionary<string, int>();
        priceData = new Dictionary<string, long>();
    }

    public long GetPriceForState(string state) {
        if (state.Equals("")) {
            if (!priceData.ContainsKey("min_price"))
                return 0;
            return priceData["min_price"];
        }
        else {
            if (!priceData.ContainsKey("min_price_" + state))
                return 0;
            return priceData["min_price_" + state];
        }
    }

    /// <summary>
    /// Returns the smallest positive price across all states, skipping zero and negative prices;
    /// e.g. 0, 150 and 90 give 90. With no positive price the result is long.MaxValue.
    /// </summary>
    public long GetMinPrice() {
        long toReturn = long.MaxValue;
        foreach (KeyValuePair<string, long> pair in priceData) {
            if (pair.Value < toReturn && pair.Value > 0)
                toReturn = pair.Value;
        }
        return toReturn;
    }

    /// <summary>
    /// Total sales across every state.
    /// </summary>
    public int GetSales() {
        int toReturn = 0;
        foreach (KeyValuePair<string, int> pair in salesData) {
            toReturn += pair.Value;
        }
        return toReturn;
    }

    public long GetSalesForState(string state) {
        if (state.Equals("")) {
            if (!salesData.ContainsKey("sales"))
                return 0;
            return salesData["sales"];
        }
        else {
            if (!salesData.ContainsKey("sales_" + state))
                return 0;
            return salesData["sales_" + state];
        }
    }
}

/*
 * Maps each state name to a craft value taken from every key of the server data, and returns 0 for
 * a state with no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static RestClient;

public class CraftData {
    protected Dictionary<String, long> craftValues;

    public CraftData() {
        craftValues = new Dictionary<string, long>();
    }

    /// <summary>
    /// Every value goes through Convert.ToInt64, so a non-numeric value throws instead of being
    /// skipped.
    /// </summary>
    public CraftData(Data data) {
        this.craftValues = new Dictionary<string, long>();
        foreach (KeyValuePair<string, object> pair in data.DataDict) {
            craftValues.Add(pair.Key, System.Convert.ToInt64(pair.Value));
        }
    }

    public long GetValueForState(string state) {
        if (craftValues.ContainsKey(state))
        {
            return craftValues[state];
        }
        return 0;
    }
}

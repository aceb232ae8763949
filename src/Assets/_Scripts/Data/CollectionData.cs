/*
 * Counts owned copies of a card per level and state. Keys are lvl_N for the empty state, or lvl_N_
 * followed by the state name, e.g. lvl_3. Counts come from server keys containing lvl_; SetData
 * merges them, AddOwned and RemoveFromOwned change them, and Reset sets them to zero. The queries
 * cover levels 1 to 5, and a missing key counts as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static RestClient;

public class CollectionData {
    protected Dictionary<String, int> ownedData;

    /// <summary>
    /// Sums the counts of every level and state key.
    /// </summary>
    public int TotalOwned {
        get {
            int toReturn = 0;
            foreach (KeyValuePair<string, int> pair in ownedData) {
                toReturn += pair.Value;
            }
            return toReturn;
        }
    }

    public Dictionary<string, int> OwnedData => ownedData;

    public CollectionData(Data data) {
        this.ownedData = new Dictionary<string, int>();
        // A key is kept if it contains lvl_ anywhere in it, and its value goes through Convert.
        foreach (KeyValuePair<string, object> pair in data.DataDict.Where(kVP => kVP.Key.Contains("lvl_"))) {
            ownedData.Add(pair.Key, System.Convert.ToInt32(pair.Value));
        }
    }

    public CollectionData() {
        ownedData = new Dictionary<string, int>();
    }

    /// <summary>
    /// Merges rather than replaces: keys in data overwrite or add counts, and keys absent from data
    /// keep their old counts.
    /// </summary>
    public void SetData(Data data) {
        if(ownedData == null) {
            ownedData = new Dictionary<string, int>();
        }
        foreach (KeyValuePair<string, object> pair in data.DataDict.Where(kVP => kVP.Key.Contains("lvl_"))) {
            if (ownedData.ContainsKey(pair.Key)) {
                ownedData[pair.Key] = System.Convert.ToInt32(pair.Value);
            }
            else {
                ownedData.Add(pair.Key, System.Convert.ToInt32(pair.Value));
            }
        }
    }

    /// <summary>
    /// Only increments a key that already exists, so a level or state never received from the
    /// server is skipped and no new entry is created. toAdd can be negative, and unlike
    /// RemoveFromOwned there is no clamp at 0.
    /// </summary>
    public void AddOwned(int lvl, string state, int toAdd = 1) {
        if (state.Equals("")) {
            if (ownedData.ContainsKey("lvl_" + lvl.ToString()))
                ownedData["lvl_" + lvl.ToString()] += toAdd;
        }
        else {
            if (ownedData.ContainsKey("lvl_" + lvl.ToString() + "_" + state))
                ownedData["lvl_" + lvl.ToString() + "_" + state] += toAdd;
        }
    }

    public int GetOwnedForLevel(int lvl, string state) {
        if (state.Equals("")) {
            if (ownedData.ContainsKey("lvl_" + lvl.ToString()))
                return System.Convert.ToInt32(ownedData["lvl_" + lvl.ToString()]);
            return 0;
        }
        else {
            if (ownedData.ContainsKey("lvl_" + lvl.ToString() + "_" + state))
                return System.Convert.ToInt32(ownedData["lvl_" + lvl.ToString() + "_" + state]);
            return 0;
        }
    }

    /// <summary>
    /// If the level 1 key exists, keys for levels 2 to 5 must exist too, or the indexer throws
    /// KeyNotFoundException. Without the level 1 key the result is 0.
    /// </summary>
    public int GetOwnedForState(string state) {
        int toReturn = 0;
        if (state.Equals("")) {
            if (ownedData.ContainsKey("lvl_" + 1.ToString())) {
                for (int i = 1; i <= 5; i++) {
                    toReturn += ownedData["lvl_" + i.ToString()];
                }
            }
        }
        else {
            if (ownedData.ContainsKey("lvl_" + 1.ToString() + "_" + state)) {
                for (int i = 1; i <= 5; i++) {
                    toReturn += ownedData["lvl_" + i.ToString() + "_" + state];
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Expands the counts into one entry per copy in ascending level order; e.g. lvl_1 = 2 and
    /// lvl_3 = 1, with the others at 0, give [1, 1, 3]. The level 1 key rule is the same as in
    /// GetOwnedForState.
    /// </summary>
    public List<int> GetLevelsOwnedForState(string state) {
        List<int> toReturn = new List<int>();
        if (state.Equals("")) {
            if (ownedData.ContainsKey("lvl_" + 1.ToString())) {
                for (int i = 1; i <= 5; i++) {
                    for (int j = 0; j < ownedData["lvl_" + i.ToString()]; j++) {
                        toReturn.Add(i);
                    }
                }
            }
        }
        else {
            if (ownedData.ContainsKey("lvl_" + 1.ToString() + "_" + state)) {
                for (int i = 1; i <= 5; i++) {
                    for (int j = 0; j < ownedData["lvl_" + i.ToString() + "_" + state]; j++) {
                        toReturn.Add(i);
                    }
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Scans from level 5 down and returns the first level with a positive count, or 0 if there is
    /// none. GetLowestOwnedForState scans upward in the same way.
    /// </summary>
    public int GetHighestOwnedForState(string state) {
        for (int i = 5; i >= 1; i--) {
            if (state.Equals("")) {
                if (ownedData.ContainsKey("lvl_" + i.ToString()) && ownedData["lvl_" + i.ToString()] > 0)
                    return i;
            }
            else {
                if (ownedData.ContainsKey("lvl_" + i.ToString() + "_" + state) && ownedData["lvl_" + i.ToString() + "_" + state] > 0)
                    return i;
            }
        }
        return 0;
    }

    public int GetLowestOwnedForState(string state) {
        int toReturn = 0;
        for (int i = 1; i <= 5; i++) {
            if (state.Equals("")) {
                if (ownedData.ContainsKey("lvl_" + i.ToString()) && ownedData["lvl_" + i.ToString()] > 0)
                    return i;
            }
            else {
                if (ownedData.ContainsKey("lvl_" + i.ToString() + "_" + state) && ownedData["lvl_" + i.ToString() + "_" + state] > 0)
                    return i;
            }
        }
        return toReturn;
    }

    /// <summary>
    /// For each level from 5 down, this tries the states in RarityConfig.STATES order, and the
    /// first positive count wins, so level ranks above state. GetHighestStateOwned runs the same
    /// scan but returns the state. An empty string from it can mean either the empty state or that
    /// nothing is owned.
    /// </summary>
    public int GetHighestLevelOwned() {
        for (int i = 5; i >= 1; i--) {
            foreach (string state in RarityConfig.STATES) {
                if (ownedData.ContainsKey(state.Equals("") ? ("lvl_" + i.ToString()) : ("lvl_" + i.ToString() + "_" + state))) {
                    if (ownedData[state.Equals("") ? ("lvl_" + i.ToString()) : ("lvl_" + i.ToString() + "_" + state)] > 0)
                        return i;
                }
            }
        }
        return 0;
    }

    public string GetHighestStateOwned() {
        for (int i = 5; i >= 1; i--) {
            foreach (string state in RarityConfig.STATES) {
                if (ownedData.ContainsKey(state.Equals("") ? ("lvl_" + i.ToString()) : ("lvl_" + i.ToString() + "_" + state))) {
                    if (ownedData[state.Equals("") ? ("lvl_" + i.ToString()) : ("lvl_" + i.ToString() + "_" + state)] > 0)
                        return state;
                }
            }
        }
        return "";
    }

    /// <summary>
    /// Subtracts quantity and clamps at 0, e.g. 2 owned minus 5 leaves 0. A missing key stays
    /// absent.
    /// </summary>
    public void RemoveFromOwned(int level, string state, int quantity) {
        if (ownedData == null)
            return;
        if (state.Equals("")) {
            if (ownedData != null && ownedData.ContainsKey("lvl_" + level.ToString())) {
                ownedData["lvl_" + level.ToString()] -= quantity;
                if (ownedData["lvl_" + level.ToString()] < 0) {
                    ownedData["lvl_" + level.ToString()] = 0;
                }
            }
        }
        else {
            if (ownedData != null && ownedData.ContainsKey("lvl_" + level.ToString() + "_" + state)) {
                ownedData["lvl_" + level.ToString() + "_" + state] -= quantity;
                if (ownedData["lvl_" + level.ToString() + "_" + state] < 0) {
                    ownedData["lvl_" + level.ToString() + "_" + state] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Keys are copied with ToList first, because assigning through the indexer while enumerating
    /// Keys would invalidate the enumerator. Every key stays present at 0, so AddOwned can still
    /// increment it afterwards.
    /// </summary>
    public void Reset() {
        if (ownedData == null) {
            ownedData = new Dictionary<string, int>();
        }
        foreach (string key in ownedData.Keys.ToList()) {
            ownedData[key] = 0;
        }
    }
}

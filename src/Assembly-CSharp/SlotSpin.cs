/*
 * Holds the result of a slot spin built from server data. Its slotsByReel entry is turned into a
 * map from each reel number to the slots on that reel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WebSocketSharp;
using DG.Tweening;

public class SlotSpin : ServerObject
{
    #region Variables
    Dictionary<int, List<SlotInMachine>> slotsByReel;
    long valleno;
    #endregion

    #region Accessor
    public Dictionary<int, List<SlotInMachine>> SlotsByReel { get { return slotsByReel; } }
    public long Valleno { get { return valleno; } }
    #endregion

    public SlotSpin(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("slotsByReel"))
        {
            slotsByReel = new Dictionary<int, List<SlotInMachine>>();
            foreach (KeyValuePair<string, object> pair in value as Dictionary<string, object>)
            {
                List<SlotInMachine> slots = new List<SlotInMachine>();
                foreach (object slot in pair.Value as List<object>)
                {
                    slots.Add(new SlotInMachine(new Data(slot)));
                }
                // Reel keys arrive as strings and are converted to int. A non-numeric key throws,
                // and two keys that convert to the same number make Add throw.
                slotsByReel.Add(Convert.ToInt32(pair.Key), slots);
            }
        }
        base.SetSpecificData(key, value);
    }
}

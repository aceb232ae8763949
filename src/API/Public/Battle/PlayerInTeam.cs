/*
 * Extends Player with a member's team state: leader, ready and forfeit flags and lists of banned
 * and picked IDs. The integer flags read as true only when positive. SetSpecificData rebuilds the
 * bans and picks lists from the server's object lists before passing every key to the base
 * handler.
 */
using System.Collections.Generic;
using System;

public class PlayerInTeam : Player
{
    //GENERATED DATA
    protected int aan;
    protected int leader;
    protected int ready;
    protected int forfeit;
    protected List<int> bans = new List<int>();
    protected List<int> picks = new List<int>();
    #region Properties
    public int ID
    {
        // ID reads the aan field.
        get { return aan; }
    }
    public List<int> Bans
    {
        get { return bans; }
    }
    public List<int> Picks
    {
        get { return picks; }
    }
    public bool IsLeader
    {
        get { return (leader > 0); }
    }
    public bool IsReady
    {
        get { return (ready > 0); }
    }
    public bool Forfeit
    {
        get { return (forfeit > 0); }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public PlayerInTeam(Data data) : base(data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("bans"))
        {
            // Each update replaces the list, and entries go through Convert.ToInt32, so any
            // numeric type from the parser becomes int.
            bans = new List<int>();
            foreach (object pre in (value as List<object>))
            {
                bans.Add(Convert.ToInt32(pre));
            }
        }
        if (key.Equals("picks"))
        {
            picks = new List<int>();
            foreach (object pre in (value as List<object>))
            {
                picks.Add(Convert.ToInt32(pre));
            }
        }
        base.SetSpecificData(key, value);
    }
}

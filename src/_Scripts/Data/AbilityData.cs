/*
 * Defines the effect of an ability as parsed from server data, plus a small record of a change an
 * ability applied. Raw values are kept as the strings and flags the server sends and are mapped to
 * AbilitiesConfig enums only when a property is read, so each read runs the switch again. Missing,
 * empty or unknown strings fall back to a neutral member such as ANY or NONE, or to PLAYER for the
 * side. Only the three clan requirement lists get custom parsing in SetSpecificData; the other
 * fields are not assigned in this file's code outside SetData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Stores modifications made by an ability
/// </summary>
public class AbilityAppliedData : ServerObject
{

    /// <summary>
    /// Exposed publicly under the name TargetPlayerID.
    /// </summary>
    protected int playerID;

    /// <summary>
    /// Kept as the raw server strings; unlike AbilityData, no mapping to AbilitiesConfig enums is
    /// done here.
    /// </summary>
    protected string attributeAffected;
    protected string attributeAction;

    protected bool isPermanent;

    protected int quantity;

    public int TargetPlayerID {
        get {
            return playerID;
        }
    }

    public string AttributeAffected { 
        get {
            return attributeAffected;
        }
    }

    public string AttributeAction { 
        get {
            return attributeAction;
        }
    }

    public bool IsPermanent {
        get {
            return isPermanent;
        }
    }

    public int Quantity {
        get {
            return quantity;
        }
    }

    /// <summary>
    /// The constructor's SetData call is the only place in this class that can fill the fields; no
    /// other code here writes them.
    /// </summary>
    public AbilityAppliedData(Data data)
    {
        SetData(data);
    }
}

/// <summary>
/// Describes one ability effect: the conditions under which it triggers, the side and attribute it
/// touches, the action it takes, and flags that alter how its value is computed.
/// </summary>
public class AbilityData : ServerObject
{
    #region PARAMETERS

    #region RAW DATA
    private string betPillzLink;

    /// <summary>
    /// Requirement strings hold the server's lowercase keywords; the matching properties below turn
    /// them into enums.
    /// </summary>
    private string positionRequirement;
    private string previousRoundRequirement;
    private string currentRoundRequirement;
    private string indexRequirement;
    /// <summary>
    /// Each clan ID list stays null until its key is parsed; an empty string from the server yields
    /// an empty list instead.
    /// </summary>
    private List<int> clanRequirement;
    private List<int> previousClanRequirement;
    private List<int> opponentClanRequirement;

    private string sideAffected;
    private string attributeAffected;
    private string attributeAction;
    private string specialAction;

    /// <summary>
    /// Flags start false, so a key missing from the data leaves that modifier off.
    /// </summary>
    private bool isInverted = false;
    private bool isSupport = false;
    private bool isAntiSupport = false;
    private bool isOverdrive = false;
    private bool isDivide = false;

    private bool isLifeLinked = false;
    private bool isPillzLinked = false;
    private bool isLostLifeLinked = false;
    private bool isLostPillzLinked = false;
    private bool isOppStarsLinked = false;
    private bool isClanmatesCountLinked = false;

    private bool isPermanent = false;
    private bool isImmediatePermanent = false;
    #endregion RAW DATA

    #region EVALUATED DATA

    /// <summary>
    /// Value reports only the magnitude. A stored -20 and a stored 20 both read as 20, and the -1
    /// starting value reads as 1, so the direction has to come from elsewhere, such as
    /// AttributeAction. ValueMin, ValueMax and ValueCondition return the raw stored value, sign
    /// included.
    /// </summary>
    private int value = -1;
    public int Value { get { return Math.Abs(value); } }

    private int valueMin = -1;
    public int ValueMin { get { return valueMin; } }

    private int valueMax = -1;
    public int ValueMax { get { return valueMax; } }

    private int valueCondition = -1;
    public int ValueCondition { get { return valueCondition; } }
    #endregion EVALUATED DATA

    public string BetPillzLink { get { return betPillzLink; } }

    /// <summary>
    /// An empty or unrecognized keyword means no position restriction: both null and "middle" give
    /// ANY.
    /// </summary>
    public AbilitiesConfig.POSITION_REQUIREMENT PositionRequirement
    {
        get
        {
            if (string.IsNullOrEmpty(positionRequirement))
            {
                return AbilitiesConfig.POSITION_REQUIREMENT.ANY;
            }

            switch (positionRequirement)
            {
                case "attacker":
                    return AbilitiesConfig.POSITION_REQUIREMENT.ATTACKER;
                case "defender":
                    return AbilitiesConfig.POSITION_REQUIREMENT.DEFENDER;
                default:
                    return AbilitiesConfig.POSITION_REQUIREMENT.ANY;
            }
        }
    }

    /// <summary>
    /// Only the exact strings "win" and "lose" restrict. The switch is case sensitive, so "Win"
    /// falls through to ANY.
    /// </summary>
    public AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT PreviousRoundRequirement
    {
        get
        {
            if (string.IsNullOrEmpty(previousRoundRequirement))
            {
                return AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.ANY;
            }

            switch (previousRoundRequirement)
            {
                case "win":
                    return AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.WIN;
                case "lose":
                    return AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.LOSE;
                default:
                    return AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.ANY;
            }
        }
    }

    /// <summary>
    /// Unlike the previous-round check, the current round also accepts "sureshot" and "perfect";
    /// anything else means ANY.
    /// </summary>
    public AbilitiesConfig.CURRENT_ROUND_REQUIREMENT CurrentRoundRequirement
    {
        get
        {
            if (string.IsNullOrEmpty(currentRoundRequirement))
            {
                return AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.ANY;
            }

            switch (currentRoundRequirement)
            {
                case "sureshot":
                    return AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.SURESHOT;
                case "perfect":
                    return AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.PERFECT;
                case "win":
                    return AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.WIN;
                case "lose":
                    return AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.LOSE;
                default:
                    return AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.ANY;
            }
        }
    }

    /// <summary>
    /// "symmetry" and "asymmetry" are the only restricting values.
    /// </summary>
    public AbilitiesConfig.INDEX_REQUIREMENT IndexRequirement
    {
        get
        {
            if (string.IsNullOrEmpty(indexRequirement))
            {
                return AbilitiesConfig.INDEX_REQUIREMENT.ANY;
            }

            switch (indexRequirement)
            {
                case "symmetry":
                    return AbilitiesConfig.INDEX_REQUIREMENT.SYMMETRY;
                case "asymmetry":
                    return AbilitiesConfig.INDEX_REQUIREMENT.ASYMMETRY;
                default:
                    return AbilitiesConfig.INDEX_REQUIREMENT.ANY;
            }
        }
    }

    /// <summary>
    /// A list may be null when its key never arrived, or empty when it arrived as an empty string.
    /// Callers receive the field's own list instance, so changing it changes this object.
    /// </summary>
    public List<int> ClanRequirement { get { return clanRequirement; } }
    public List<int> PreviousClanRequirement { get { return previousClanRequirement; } }
    public List<int> OpponentClanRequirement { get { return opponentClanRequirement; } }

    /// <summary>
    /// An empty or unknown side resolves to PLAYER, the same result as "player", instead of a
    /// neutral member.
    /// </summary>
    public AbilitiesConfig.SITE_AFFECTED SideAffected
    {
        get
        {
            if (string.IsNullOrEmpty(sideAffected))
            {
                return AbilitiesConfig.SITE_AFFECTED.PLAYER;
            }

            switch (sideAffected)
            {
                case "both":
                    return AbilitiesConfig.SITE_AFFECTED.BOTH;
                case "player":
                    return AbilitiesConfig.SITE_AFFECTED.PLAYER;
                case "opponent":
                    return AbilitiesConfig.SITE_AFFECTED.OPPONENT;
                default:
                    return AbilitiesConfig.SITE_AFFECTED.PLAYER;
            }
        }
    }

    /// <summary>
    /// Combined keywords such as "pwr&amp;dmg" and "life&amp;pillz" are exact matches that map to
    /// their own members, not a union of two separately parsed attributes.
    /// </summary>
    public AbilitiesConfig.ATTRIBUTE_AFFECTED AttributeAffected
    {
        get
        {
            if (string.IsNullOrEmpty(attributeAffected))
            {
                return AbilitiesConfig.ATTRIBUTE_AFFECTED.NONE;
            }

            switch (attributeAffected)
            {
                case "xp":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.XP;
                case "pwr&dmg":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES;
                case "pwr":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER;
                case "dmg":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.DAMAGES;
                case "atk":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.ATTACK;
                case "life&pillz":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ;
                case "life":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE;
                case "pillz":
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ;
                default:
                    return AbilitiesConfig.ATTRIBUTE_AFFECTED.NONE;
            }
        }
    }

    /// <summary>
    /// "stop_modif" is the server keyword for STOP_MODIFICATION; unknown actions become NONE.
    /// </summary>
    public AbilitiesConfig.ATTRIBUTE_ACTION AttributeAction
    {
        get
        {
            if (string.IsNullOrEmpty(attributeAction))
            {
                return AbilitiesConfig.ATTRIBUTE_ACTION.NONE;
            }

            switch (attributeAction)
            {
                case "copy":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.COPY;
                case "protect":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT;
                case "limit":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.LIMIT;
                case "stop_modif":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION;
                case "increase":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.INCREASE;
                case "decrease":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.DECREASE;
                case "simplify":
                    return AbilitiesConfig.ATTRIBUTE_ACTION.SIMPLIFY;
                default:
                    return AbilitiesConfig.ATTRIBUTE_ACTION.NONE;
            }
        }
    }

    /// <summary>
    /// The abbreviated server forms expand into the longer enum names. For example,
    /// "convert_opp_dmg_to_life" gives CONVERT_OPPONENT_DAMAGES_TO_LIFE and "convert_pwr_to_atk"
    /// gives CONVERT_POWER_TO_ATTACK.
    /// </summary>
    public AbilitiesConfig.SPECIAL_ACTION SpecialAction
    {
        get
        {
            if (string.IsNullOrEmpty(specialAction))
            {
                return AbilitiesConfig.SPECIAL_ACTION.NONE;
            }

            switch (specialAction)
            {
                case "increase_xp":
                    return AbilitiesConfig.SPECIAL_ACTION.INCREASE_XP;
                case "strike_back":
                    return AbilitiesConfig.SPECIAL_ACTION.STRIKE_BACK;
                case "remove_conditions":
                    return AbilitiesConfig.SPECIAL_ACTION.REMOVE_CONDITIONS;
                case "extra_round":
                    return AbilitiesConfig.SPECIAL_ACTION.EXTRA_ROUND;

                case "stop_ability":
                    return AbilitiesConfig.SPECIAL_ACTION.STOP_ABILITY;
                case "stop_bonus":
                    return AbilitiesConfig.SPECIAL_ACTION.STOP_BONUS;
                case "protect_ability":
                    return AbilitiesConfig.SPECIAL_ACTION.PROTECT_ABILITY;
                case "protect_bonus":
                    return AbilitiesConfig.SPECIAL_ACTION.PROTECT_BONUS;

                case "convert_dmg_to_life":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_DAMAGES_TO_LIFE;
                case "convert_opp_dmg_to_life":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_OPPONENT_DAMAGES_TO_LIFE;

                case "recover_pillz":
                    return AbilitiesConfig.SPECIAL_ACTION.RECOVER_PILLZ;
                case "convert_dmg_to_pillz":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_DAMAGES_TO_PILLZ;
                case "convert_opp_dmg_to_pillz":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_OPPONENT_DAMAGES_TO_PILLZ;

                case "copy_bonus":
                    return AbilitiesConfig.SPECIAL_ACTION.COPY_BONUS;
                case "copy_ability":
                    return AbilitiesConfig.SPECIAL_ACTION.COPY_ABILITY;

                case "tie_break":
                    return AbilitiesConfig.SPECIAL_ACTION.TIE_BREAK;
                case "activate_all_bonuses":
                    return AbilitiesConfig.SPECIAL_ACTION.ACTIVATE_ALL_BONUSES;

                // Attacks
                case "convert_pwr_to_atk":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_POWER_TO_ATTACK;
                case "convert_dmg_to_atk":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_DAMAGES_TO_ATTACK;
                case "convert_opp_pwr_to_atk":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_OPPONENT_POWER_TO_ATTACK;
                case "convert_opp_dmg_to_atk":
                    return AbilitiesConfig.SPECIAL_ACTION.CONVERT_OPPONENT_DAMAGES_TO_ATTACK;

                case "mock":
                    return AbilitiesConfig.SPECIAL_ACTION.MOCK;
                case "random_abilities":
                    return AbilitiesConfig.SPECIAL_ACTION.RANDOM_ABILITIES;
                case "cancel_min_max":
                    return AbilitiesConfig.SPECIAL_ACTION.CANCEL_MIN_MAX;
                case "ko":
                    return AbilitiesConfig.SPECIAL_ACTION.KO;
                case "overdose":
                    return AbilitiesConfig.SPECIAL_ACTION.OVERDOSE;
                default:
                    return AbilitiesConfig.SPECIAL_ACTION.NONE;
            }
        }
    }

    public bool IsInverted { get { return isInverted; } }
    public bool IsSupport { get { return isSupport; } }
    public bool IsAntiSupport { get { return isAntiSupport; } }
    public bool IsOverdrive { get { return isOverdrive; } }
    public bool IsDivide { get { return isDivide; } }

    public bool IsLifeLinked { get { return isLifeLinked; } }
    public bool IsPillzLinked { get { return isPillzLinked; } }
    public bool IsLostLifeLinked { get { return isLostLifeLinked; } }
    public bool IsLostPillzLinked { get { return isLostPillzLinked; } }
    public bool IsOpponentStarsLinked { get { return isOppStarsLinked; } }
    public bool IsClanmatesCountLinked { get { return isClanmatesCountLinked; } }

    public bool IsPermanent { get { return isPermanent; } }
    public bool IsImmediatePermanent { get { return isImmediatePermanent; } }
    #endregion PARAMETERS

    /// <summary>
    /// Ability's text-only constructor calls this with null Data.
    /// </summary>
    public AbilityData(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Only the three clan requirement keys get custom parsing here; each value is a
    /// comma-separated string of IDs, so "4,12" becomes [4, 12].
    /// </summary>
    protected override void SetSpecificData(string key, object value)
    {
        if(key.Equals("clanRequirement"))
        {
            // ToString lets a bare number parse too: a value of 5 becomes "5" and then [5]. A
            // fresh list replaces any earlier one, so a repeated key keeps only its last set.
            string v = value.ToString();
            clanRequirement = new List<int>();

            // An empty string yields an empty list rather than null. An empty or non-numeric
            // piece, such as the middle of "4,,12", makes Convert.ToInt32 throw a FormatException.
            if (!string.IsNullOrEmpty(v))
            {
                string[] clanIDs = v.Split(',');
                foreach (string cid in clanIDs)
                {
                    clanRequirement.Add(Convert.ToInt32(cid));
                }
            }
        }
        else if (key.Equals("previousClanRequirement"))
        {
            string v = value.ToString();
            previousClanRequirement = new List<int>();

            if (!string.IsNullOrEmpty(v))
            {
                string[] clanIDs = v.Split(',');
                foreach (string cid in clanIDs)
                {
                    previousClanRequirement.Add(Convert.ToInt32(cid));
                }
            }
        }
        else if (key.Equals("oppClanRequirement"))
        {
            // The server key is "oppClanRequirement" while the field is opponentClanRequirement;
            // parsing matches the two lists above.
            string v = value.ToString();
            opponentClanRequirement = new List<int>();

            if (!string.IsNullOrEmpty(v))
            {
                string[] clanIDs = v.Split(',');
                foreach (string cid in clanIDs)
                {
                    opponentClanRequirement.Add(Convert.ToInt32(cid));
                }
            }
        }
    }
}

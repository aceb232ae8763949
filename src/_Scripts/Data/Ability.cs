/*
 * Wraps one ability or bonus of a card: its ID, unlock level, localized descriptions and the
 * AbilityData that defines its effect. It can be built three ways: from server Data passed to
 * SetData, with description keys handled by the SetSpecificData override; from a raw dictionary;
 * or from a single English text. Descriptions come in two shapes: a per-locale table shown outside
 * battle and a plain string used in battle. Every description getter rewrites the bracket markers
 * in the stored text into sprite tags before returning it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Ability : ServerObject
{
    #region PARAMETERS
    /// <summary>
    /// ID
    /// </summary>
    private int id;
    public int ID { get { return id; } }

    /// <summary>
    /// Level needed to unlock
    /// </summary>
    private int unlockLevel;
    public int UnlockLevel { get { return unlockLevel; } }

    /// <summary>
    /// Description
    /// </summary>
    protected Dictionary<string, string> description = null;
    /// <summary>
    /// Picks the current locale's text, falling back to the "en" entry, then rewrites markers.
    /// "[clan:7]" becomes &lt;sprite name="7"&gt; because "[clan:" is replaced before "]".
    /// "[star2]" first becomes "[star2"&gt;" when "]" is replaced, then ends as &lt;sprite
    /// name="star2"&gt;. Every "]" in the text turns into the tag close.
    /// </summary>
    public string Description {
        get {
            if(description == null) {
                return "";
            }

            // Return description
            if (description.ContainsKey(TranslationMng.Instance.GetCurrentLocale()))
            {
                return description[TranslationMng.Instance.GetCurrentLocale()].Replace("[clan:", "<sprite name=\"").Replace("]", "\">").Replace("[star", "<sprite name=\"star");
            }
            else
            {
                return description["en"].Replace("[clan:", "<sprite name=\"").Replace("]", "\">").Replace("[star", "<sprite name=\"star");
            }
        }
    }

    /// <summary>
    /// Description
    /// </summary>
    protected Dictionary<string, string> longDescription = null;
    /// <summary>
    /// Same locale lookup, English fallback and marker rewriting as Description, applied to the
    /// long text.
    /// </summary>
    public string LongDescription
    {
        get
        {
            if(longDescription == null) {
                return "";
            }

            // Return long description
            if (longDescription.ContainsKey(TranslationMng.Instance.GetCurrentLocale()))
            {
                return longDescription[TranslationMng.Instance.GetCurrentLocale()].Replace("[clan:", "<sprite name=\"").Replace("]", "\">").Replace("[star", "<sprite name=\"star");
            }
            else
            {
                return longDescription["en"].Replace("[clan:", "<sprite name=\"").Replace("]", "\">").Replace("[star", "<sprite name=\"star");
            }
        }
    }

    /// <summary>
    /// Description
    /// </summary>
    protected string descriptionInBattle = null;
    /// <summary>
    /// Battle text is one string with no locale table; it is filled only when SetSpecificData
    /// receives a non-dictionary description value.
    /// </summary>
    public string DescriptionInBattle
    {
        get
        {
            if(descriptionInBattle == null)
            {
                // With no battle text, the translated placeholder depends on whether the object
                // was constructed as a bonus or as an ability.
                if(isBonus)
                {
                    return T._("No bonus");
                }
                else
                {
                    return T._("No ability");
                }
            }

            return descriptionInBattle.Replace("[clan:", "<sprite name=\"").Replace("]", "\">").Replace("[star", "<sprite name=\"star");
        }
    }

    /// <summary>
    /// Description
    /// </summary>
    protected string longDescriptionInBattle = null;
    public string LongDescriptionInBattle
    {
        get
        {
            if (longDescriptionInBattle == null)
            {
                if (isBonus)
                {
                    return T._("No bonus");
                }
                else
                {
                    return T._("No ability");
                }
            }

            return longDescriptionInBattle.Replace("[clan:", "<sprite name=\"").Replace("]", "\">").Replace("[star", "<sprite name=\"star");
        }
    }

    /// <summary>
    /// Data and behavior of the bonus
    /// </summary>
    private AbilityData abilityData;
    public AbilityData AbilityData { get { return abilityData; } }

    /// <summary>
    /// The ability is actually a bonus
    /// </summary>
    private bool isBonus = false;


    #endregion PARAMETERS

    #region CONSTRUCTORS

    /// <summary>
    /// Fills fields from Data first, then records the bonus flag, which only changes the battle
    /// placeholder text.
    /// </summary>
    public Ability(Data data, bool bonus)
    {
        SetData(data);
        isBonus = bonus;
    }

    /// <summary>
    /// Reads the four keys directly, turning each localized value into a string with ToString.
    /// AbilityData and the battle texts are not set on this path, so the battle getters return the
    /// placeholder.
    /// </summary>
    public Ability(Dictionary<string, object> data, bool bonus)
    {
        id = Convert.ToInt32(data["id"]);
        unlockLevel = Convert.ToInt32(data["unlockLevel"]);
        description = (data["description"] as Dictionary<string, object>).ToDictionary(k => k.Key, v => v.Value.ToString());
        longDescription = (data["longDescription"] as Dictionary<string, object>).ToDictionary(k => k.Key, v => v.Value.ToString());

        isBonus = bonus;
    }

    /// <summary>
    /// Builds an entry whose only locale is English, so both description getters fall back to this
    /// text in every locale; its AbilityData is created from null Data.
    /// </summary>
    public Ability(string desc, bool bonus)
    {
        id = 0;
        unlockLevel = 0;
        description = new Dictionary<string, string>() { { "en", desc } };
        longDescription = new Dictionary<string, string>() { { "en", desc } };

        abilityData = new AbilityData(null);

        isBonus = bonus;
    }

    #endregion CONSTRUCTOR


    /// <summary>
    /// Specific data setting
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("abilityData"))
        {
            abilityData = new AbilityData(new Data(value));
        }
        else if (key.Equals("description"))
        {
            // A dictionary value is the per-locale table; any other value becomes the battle text,
            // so one key can feed two different properties.
            if (value is Dictionary<string, object>)
            {
                description = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> kpv in value as Dictionary<string, object>)
                {
                    description.Add(kpv.Key, kpv.Value.ToString());
                }
            }
            else
            {
                descriptionInBattle = value.ToString();
            }
        }
        else if (key.Equals("longDescription"))
        {
            if (value is Dictionary<string, object>)
            {
                longDescription = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> kpv in value as Dictionary<string, object>)
                {
                    longDescription.Add(kpv.Key, kpv.Value.ToString());
                }
            }
            else
            {
                longDescriptionInBattle = value.ToString();
            }
        }

        // Every key, including the ones handled above, is still forwarded to the base handler.
        base.SetSpecificData(key, value);
    }
}

/*
 * Describes one team-battle ability passed from one player to another: which ability it is, which
 * attribute it affects, what it does to that attribute, whether it is permanent, and a quantity.
 * The raw integer and string codes stay private, and the public properties translate them into
 * AbilitiesConfig enums on every read. The class has no per-key handling, so the fields hold
 * whatever ServerObject's SetData leaves in them.
 */
using System;
using UnityEngine;

public class TeamBattleAbilityData : ServerObject
{
    private int id;
    private int fromPlayerID;
    private int toPlayerID;
    private string attributeAffected;
    private string attributeAction;
    private bool isPermanent;
    private int quantity;

    public AbilitiesConfig.ID_TEAMBATTLE_ABILITY ID
    {
        get 
        {
            // Codes 1, 2 and 3 map to KO, SURESHOT and PERFECT. Any other code, including an unset
            // 0, also reads as KO.
            switch (id)
            {
                case 1:
                    return AbilitiesConfig.ID_TEAMBATTLE_ABILITY.KO;
                case 2:
                    return AbilitiesConfig.ID_TEAMBATTLE_ABILITY.SURESHOT;
                case 3:
                    return AbilitiesConfig.ID_TEAMBATTLE_ABILITY.PERFECT;
                default:
                    return AbilitiesConfig.ID_TEAMBATTLE_ABILITY.KO;
            }
        }
    }

    public int FromPlayerID
    {
        get 
        {
            return fromPlayerID;
        }
    }

    public int ToPlayerID
    {
        get 
        {
            return toPlayerID;
        }
    }

    public AbilitiesConfig.ATTRIBUTE_AFFECTED AttributeAffected
    {
        get
        {
            // Null, empty and unrecognised codes all give NONE. Matching is exact, so "PWR" or
            // "pwr & dmg" also give NONE, while combined codes such as "pwr&dmg" map to their own
            // members.
            if (String.IsNullOrEmpty(attributeAffected))
            {
                return AbilitiesConfig.ATTRIBUTE_AFFECTED.NONE;
            }
            else
            {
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
    }

    public AbilitiesConfig.ATTRIBUTE_ACTION AttributeAction
    {
        get
        {
            // Follows the same scheme as AttributeAffected: an empty, null or unknown action code
            // gives NONE, and "stop_modif" maps to STOP_MODIFICATION.
            if (String.IsNullOrEmpty(attributeAction))
            {
                return AbilitiesConfig.ATTRIBUTE_ACTION.NONE;
            }
            else
            {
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
    }

    public bool IsPermanent
    {
        get 
        {
            return isPermanent;
        }
    }

    public int Quantity
    {
        get
        {
            return quantity;
        }
    }

    public TeamBattleAbilityData(Data data)
    {
        SetData(data);
    }
}

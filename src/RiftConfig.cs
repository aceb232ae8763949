/*
 * Holds the rift mode's enumerations and a set of static lookups that turn their values, skill IDs
 * and leader bonuses into display text, colors and sprites. Nearly every method is a standalone
 * switch with a default branch for values that match no case. Leader-bonus text is built by
 * GetLeaderSkillDescription and its Translatable variant. They join, in order, the outputs of
 * GetLeaderAbilityPercentage, GetBonusSeparator, GetBonusAffectDescription and
 * GetBonusAffectsPositionsDescription. Skill IDs are plain integers shared by GetSkillTitle,
 * GetSkillDescription and GetSkillIcon, and the two skill-ID getters return IDs that appear as
 * cases in those switches. The class has no fields; every method is static.
 */
using UnityEngine;

public class RiftConfig
{
    /// <summary>
    /// Names what a rift bonus changes. Every member has a case in GetBonusAffectDescription and
    /// GetBonusSeparator, and a new member without cases there would get the default "unknown" text
    /// from both. Members are numbered implicitly from UNKNOWN = 0, so inserting or reordering
    /// members shifts the numbers of all later ones.
    /// </summary>
    public enum BONUS_AFFECTS
    {
        UNKNOWN,
        REWARDS,
        EVO,
        POWER,
        PLAYER_LIVES,
        OPPONENT_LIVES,
        WINRATES,
        CARD_PICKS,
        PERK_PICKS,
        PERKS_RARITY,
        PLAYER_MAX_LIVES,
        OPPONENT_MAX_LIVES,
        PICKS_POWER,
        LIVES_PERKS,
        SHIELD_PERKS,
        SHIELDS,
        PATHS_RARITY,
        EXPERIENCE
    }

    /// <summary>
    /// Selects which cards a bonus applies to. UNKNOWN produces no text in
    /// GetBonusAffectsPositionsDescription.
    /// </summary>
    public enum BONUS_AFFECTS_POSITIONS
    {
        UNKNOWN,
        ALL,
        AURA,
        FACTION,
        EVEN,
        ODD
    }

    /// <summary>
    /// Values are explicit and not in declaration order: HIDDEN is 15 though listed last.
    /// DIFFICULTY, ENVIRONMENT and WEATHER share one number range with no overlap apart from
    /// UNKNOWN = 0. Because the numbers are explicit, reordering members doesn't change them.
    /// </summary>
    public enum DIFFICULTY
    {
        UNKNOWN = 0,
        OPPONENT_LIVES_BOOSTED = 10,
        OPPONENT_CARDS_BOOSTED = 11,
        OPPONENT_LIVES_REDUCED = 12,
        OPPONENT_MORE_SHIELD_LESS_LIVES = 23,
        HIDDEN = 15
    }

    /// <summary>
    /// Explicit, non-contiguous values. No method in this class turns an environment into text.
    /// </summary>
    public enum ENVIRONMENT
    {
        UNKNOWN = 0,
        GHEIST = 1,
        RAPTORS = 2,
        PIRANAS = 3,
        VORTEX = 4,
        FROZN = 5,
        ALL_STARS = 17,
        FREAKS = 18,
        LAJUNTA = 19,
        GHOSTOWN = 20,
        MONTANA = 21,
        HIDDEN = 13
    }

    /// <summary>
    /// Implicitly numbered from NONE = 0, so reordering shifts the values. GetFactionName has a
    /// case for every member, but GetFactionColor has none for OCULUS.
    /// </summary>
    public enum FACTION
    {
        NONE,
        GUARDIAN,
        URBAN,
        ACTIVIST,
        PSYCHO,
        SUPERNATURAL,
        TECHNOPHILE,
        LEADER,
        OCULUS
    }

    /// <summary>
    /// Same member order and numbering as PERK_RARITY, but a separate type, so moving a value
    /// between the two needs an explicit cast.
    /// </summary>
    public enum PATH_RARITIES
    {
        UNKNOWN,
        COMMON,
        UNCOMMON,
        RARE,
        LEGENDARY,
        COLLECTOR
    }

    public enum PERK_RARITY
    {
        UNKNOWN,
        COMMON,
        UNCOMMON,
        RARE,
        LEGENDARY,
        COLLECTOR
    }

    public enum PERK_TYPE
    {
        UNKNOWN,
        REWARD,
        EVO,
        EVO_RANDOM,
        POWER_UP,
        POWER_UP_RANDOM,
        LIVES_UP,
        LIVES_DOWN,
        MAX_LIVES_UP,
        SHIELD_UP,
        LD_PATH,
        OCULUS_PATH
    }

    /// <summary>
    /// Has no UNKNOWN member, so a default-initialized SKILL_TYPE is MAIN.
    /// </summary>
    public enum SKILL_TYPE
    {
        MAIN,
        PICKS,
        PERKS,
        LEADERS,
        REWARDS,
        EXPLORATION
    }

    public enum STAGE
    {
        UNKNOWN,
        NORMAL,
        VARIABLE,
        MIRROR,
        FIRECAMP,
        LEADER,
        SHIELD_FACTORY,
        OCULUS,
        ARCADE_ROOM,
        ARCADE_INSIDE,
        ARCADE_WHITEROOM,
        FANTASY,
        TRAINING
    }

    /// <summary>
    /// DAMAGES and VARIABLE_WINRATE have no case in GetStageVariableDescription and get its
    /// "Unknown modifier" default.
    /// </summary>
    public enum STAGE_VARIABLE
    {
        UNKNOWN,
        POWER_UP,
        POWER_DOWN,
        WINRATE,
        NO_BONUS,
        LIVES_UP_PER_ROUND,
        LIVES_DOWN_PER_ROUND,
        LIVES_UP,
        LIVES_DOWN,
        SWITCH,
        BASE_POWER_UP,
        PICKS_DOWN,
        DAMAGES,
        VARIABLE_WINRATE,
        EVO_DOWN,
        HIDDEN_WINRATE,
        POWER_DISABLED
    }

    /// <summary>
    /// NO_RUN is 0, so a default-initialized STEP reads as NO_RUN.
    /// </summary>
    public enum STEP
    {
        NO_RUN,
        PICK_LEADER,
        PICK,
        PERKS,
        PLAY,
        MAP,
        GAMEOVER,
        REST,
        SHIELD,
        PICK_OCULUS,
        TRAINING
    }

    public enum TUTORIAL_ACTION
    {
        TALK,
        SWITCH,
        DRAW,
        PERK,
        FIGHT,
        STATION,
        WIN,
        LEADER
    }

    public enum TUTORIAL_NPC
    {
        KATE,
        QUBIK,
        MORPHUN
    }

    /// <summary>
    /// GetWeatherBonusDescription covers only UNKNOWN, WIND, FOG, BLIZZARD, RAIN and HIDDEN. STORM
    /// and the members after it get its unknown-weather default.
    /// </summary>
    public enum WEATHER
    {
        UNKNOWN = 0,
        WIND = 6,
        FOG = 7,
        BLIZZARD = 8,
        RAIN = 9,
        HIDDEN = 14,
        STORM = 16,
        SANDSTORM = 22,
        MAGNETIC_STORM = 24,
        ASH_CLOUDS = 25,
        AURORA_BOREALIS = 26,
        RADIOACTIVITY = 27
    }

    /// <summary>
    /// Returns a fixed plural display name. NONE and any integer cast to FACTION that matches no
    /// member both return "Unknown". These strings are returned directly, not passed through T like
    /// the stage and bonus texts.
    /// </summary>
    public static string GetFactionName(FACTION factionID)
    {
        switch (factionID)
        {
            default:
                return "Unknown";
            case FACTION.NONE:
                return "Unknown";
            case FACTION.GUARDIAN:
                return "Guardians";
            case FACTION.URBAN:
                return "Urbans";
            case FACTION.ACTIVIST:
                return "Activists";
            case FACTION.PSYCHO:
                return "Psychos";
            case FACTION.SUPERNATURAL:
                return "Supernaturals";
            case FACTION.TECHNOPHILE:
                return "Technophiles";
            case FACTION.LEADER:
                return "Leaders";
            case FACTION.OCULUS:
                return "Oculus";
        }
    }

    /// <summary>
    /// Components are 0–1 floats, as Unity's Color(r, g, b) expects, and alpha is 1. NONE, OCULUS
    /// (which has no case) and out-of-range values all return white.
    /// </summary>
    public static Color GetFactionColor(FACTION factionID)
    {
        switch (factionID)
        {
            default:
                return new Color(1f, 1f, 1f);
            case FACTION.NONE:
                return new Color(1f, 1f, 1f);
            case FACTION.GUARDIAN:
                return new Color(0.2784314f, 0.5960785f, 1f);
            case FACTION.URBAN:
                return new Color(0.9450981f, 0.6196079f, 0f);
            case FACTION.ACTIVIST:
                return new Color(0.4588236f, 1f, 0.482353f);
            case FACTION.PSYCHO:
                return new Color(0.882353f, 0.882353f, 0.882353f);
            case FACTION.SUPERNATURAL:
                return new Color(0.854902f, 1f, 0f);
            case FACTION.TECHNOPHILE:
                return new Color(0.8235295f, 0f, 1f);
            case FACTION.LEADER:
                return new Color(0.5019608f, 0.05098039f, 0.1607843f);
        }
    }

    /// <summary>
    /// Maps a stage to a fixed sentence passed through T._TAG. Cases stop at OCULUS, so ARCADE_ROOM
    /// through TRAINING fall to the default "Unknown stage" text.
    /// </summary>
    public static string GetStageDescription(STAGE stage, int intensity = 0)
    {
        switch (stage)
        {
            default:
                return T._TAG("Unknown stage");
            case STAGE.UNKNOWN:
                return T._TAG("Unknown stage");
            case STAGE.NORMAL:
                return T._TAG("Stage in Clint City without modifiers");
            case STAGE.VARIABLE:
                return T._TAG("Stage in various places, with random modifiers");
            case STAGE.MIRROR:
                return T._TAG("Mirror stage. The opponent has a copy of your cards in hand");
            case STAGE.FIRECAMP:
                return T._TAG("Rest and recover your wounds here");
            case STAGE.LEADER:
                return T._TAG("Get a new leader here");
            case STAGE.SHIELD_FACTORY:
                return T._TAG("Get free shield here");
            case STAGE.OCULUS:
                return T._TAG("NOT AVAILABLE YET");
        }
    }

    /// <summary>
    /// Builds a short modifier label. In the up/down cases the sign is written by the case itself
    /// and intensity is printed as the magnitude. For example, LIVES_DOWN with 2 gives "-2 "
    /// followed by T._TAG's result for "lives". NO_BONUS, SWITCH, HIDDEN_WINRATE and POWER_DISABLED
    /// return fixed text and ignore intensity.
    /// </summary>
    public static string GetStageVariableDescription(STAGE_VARIABLE variable, int intensity = 0)
    {
        switch (variable)
        {
            default:
                return T._TAG("Unknown modifier");
            case STAGE_VARIABLE.UNKNOWN:
                return T._TAG("Unknown modifier");
            case STAGE_VARIABLE.POWER_UP:
                // The pillz icon goes in as a rich-text sprite tag rather than a word, so the
                // result only shows the icon in a text component that parses such tags.
                return "+" + intensity + " <sprite name=\"pillz\">";
            case STAGE_VARIABLE.POWER_DOWN:
                return "-" + intensity + " <sprite name=\"pillz\">";
            case STAGE_VARIABLE.WINRATE:
                return (intensity >= 0 ? "+" : "-") + intensity + " " + T._TAG("winrate");
            case STAGE_VARIABLE.NO_BONUS:
                return T._TAG("No faction");
            case STAGE_VARIABLE.LIVES_UP_PER_ROUND:
                return "+" + intensity + " " + T._TAG("lives per round");
            case STAGE_VARIABLE.LIVES_DOWN_PER_ROUND:
                return "-" + intensity + " " + T._TAG("lives per round");
            case STAGE_VARIABLE.LIVES_UP:
                return "+" + intensity + " " + T._TAG("lives");
            case STAGE_VARIABLE.LIVES_DOWN:
                return "-" + intensity + " " + T._TAG("lives");
            case STAGE_VARIABLE.SWITCH:
                return T._TAG("No switch");
            case STAGE_VARIABLE.BASE_POWER_UP:
                return "+" + intensity + " " + T._TAG("IA difficulty");
            case STAGE_VARIABLE.PICKS_DOWN:
                return "-" + intensity + " " + T._TAG("cards pick power");
            case STAGE_VARIABLE.EVO_DOWN:
                // Singular for 1 or less, plural above 1. Intensity 1 gives "-1 " plus the "evo"
                // text; 3 gives "-3 " plus the "evos" text.
                return "-" + intensity + " " + ((intensity > 1) ? T._TAG("evos") : T._TAG("evo"));
            case STAGE_VARIABLE.HIDDEN_WINRATE:
                return T._TAG("Hidden winrate");
            case STAGE_VARIABLE.POWER_DISABLED:
                return T._TAG("Fixed winrate");
        }
    }

    /// <summary>
    /// FOG and BLIZZARD prefix "-" and the intensity; FOG with 1 gives "-1 " plus the draw-choices
    /// text. WIND and HIDDEN return fixed text whatever the intensity.
    /// </summary>
    public static string GetWeatherBonusDescription(WEATHER weather, int intensity = 0)
    {
        switch (weather)
        {
            default:
                return T._TAG("Unknown weather bonus");
            case WEATHER.UNKNOWN:
                return T._TAG("Unknown weather bonus");
            case WEATHER.WIND:
                return T._TAG("Winrates varying every round");
            case WEATHER.FOG:
                return "-" + intensity + " " + T._TAG("Draw choices");
            case WEATHER.BLIZZARD:
                return "-" + intensity + " " + T._TAG("Lives per round");
            case WEATHER.RAIN:
                return "[TO DO RAIN BONUS]";
            case WEATHER.HIDDEN:
                return T._TAG("Weather is hidden");
        }
    }

    /// <summary>
    /// Has a case for every DIFFICULTY member, so the default only catches integers cast to the
    /// enum that match no member.
    /// </summary>
    public static string GetDifficultyDescription(DIFFICULTY difficulty)
    {
        switch (difficulty)
        {
            default:
                return T._TAG("Unknown difficulty");
            case DIFFICULTY.UNKNOWN:
                return T._TAG("Unknown difficulty");
            case DIFFICULTY.OPPONENT_LIVES_BOOSTED:
                return T._TAG("Opponent has more lives");
            case DIFFICULTY.OPPONENT_CARDS_BOOSTED:
                return T._TAG("Opponent cards are boosted");
            case DIFFICULTY.OPPONENT_LIVES_REDUCED:
                return T._TAG("Opponent has less lives");
            case DIFFICULTY.OPPONENT_MORE_SHIELD_LESS_LIVES:
                return T._TAG("Opponent has more shield but less lives");
            case DIFFICULTY.HIDDEN:
                return T._TAG("Difficulty is hidden");
        }
    }

    /// <summary>
    /// Returns the phrase placed after the amount and separator in a leader-bonus line. POWER
    /// returns only the pillz sprite tag, so that line shows the icon instead of a word.
    /// </summary>
    public static string GetBonusAffectDescription(BONUS_AFFECTS affects)
    {
        switch (affects)
        {
            default:
                return T._TAG("unknown");
            case BONUS_AFFECTS.UNKNOWN:
                return T._TAG("unknown");
            case BONUS_AFFECTS.REWARDS:
                return T._TAG("dimensional shards perks rarity");
            case BONUS_AFFECTS.EVO:
                return T._TAG("stars");
            case BONUS_AFFECTS.POWER:
                return "<sprite name=\"pillz\">";
            case BONUS_AFFECTS.PLAYER_LIVES:
                return T._TAG("lives when losing a round");
            case BONUS_AFFECTS.OPPONENT_LIVES:
                return T._TAG("opponent lives when winning a round");
            case BONUS_AFFECTS.WINRATES:
                return T._TAG("winrate");
            case BONUS_AFFECTS.CARD_PICKS:
                return T._TAG("card picks");
            case BONUS_AFFECTS.PERK_PICKS:
                return T._TAG("perk picks");
            case BONUS_AFFECTS.PERKS_RARITY:
                return T._TAG("perks rarity chances");
            case BONUS_AFFECTS.PLAYER_MAX_LIVES:
                return T._TAG("lives and max. lives when losing a round");
            case BONUS_AFFECTS.OPPONENT_MAX_LIVES:
                return T._TAG("opponent lives and max. lives when winning a round");
            case BONUS_AFFECTS.PICKS_POWER:
                return T._TAG("card picks power");
            case BONUS_AFFECTS.LIVES_PERKS:
                return T._TAG("lives perks");
            case BONUS_AFFECTS.SHIELD_PERKS:
                return T._TAG("shield perks rarity");
            case BONUS_AFFECTS.SHIELDS:
                return T._TAG("shields when losing a round");
            case BONUS_AFFECTS.PATHS_RARITY:
                return T._TAG("paths rarity chances");
            case BONUS_AFFECTS.EXPERIENCE:
                return T._TAG("rift experience points");
        }
    }

    /// <summary>
    /// Returns the text placed between the amount and the affect phrase. Only WINRATES differs: it
    /// returns "% ", so an amount of 5 reads "5% " before the winrate text. Every other member
    /// returns a single space. The default, reached only by out-of-range values, returns T._TAG's
    /// "unknown" text instead of a space.
    /// </summary>
    public static string GetBonusSeparator(BONUS_AFFECTS affects)
    {
        switch (affects)
        {
            default:
                return T._TAG("unknown");
            case BONUS_AFFECTS.UNKNOWN:
                return " ";
            case BONUS_AFFECTS.REWARDS:
                return " ";
            case BONUS_AFFECTS.EVO:
                return " ";
            case BONUS_AFFECTS.POWER:
                return " ";
            case BONUS_AFFECTS.PLAYER_LIVES:
                return " ";
            case BONUS_AFFECTS.OPPONENT_LIVES:
                return " ";
            case BONUS_AFFECTS.WINRATES:
                return "% ";
            case BONUS_AFFECTS.CARD_PICKS:
                return " ";
            case BONUS_AFFECTS.PERK_PICKS:
                return " ";
            case BONUS_AFFECTS.PERKS_RARITY:
                return " ";
            case BONUS_AFFECTS.PLAYER_MAX_LIVES:
                return " ";
            case BONUS_AFFECTS.OPPONENT_MAX_LIVES:
                return " ";
            case BONUS_AFFECTS.PICKS_POWER:
                return " ";
            case BONUS_AFFECTS.LIVES_PERKS:
                return " ";
            case BONUS_AFFECTS.SHIELD_PERKS:
                return " ";
            case BONUS_AFFECTS.SHIELDS:
                return " ";
            case BONUS_AFFECTS.PATHS_RARITY:
                return " ";
            case BONUS_AFFECTS.EXPERIENCE:
                return " ";
        }
    }

    /// <summary>
    /// Returns "-" only for OPPONENT_LIVES and OPPONENT_MAX_LIVES and "+" for every other affect,
    /// UNKNOWN included. The leader-bonus builders below don't call it; they pick their sign from
    /// the intensity instead.
    /// </summary>
    public static string GetBonusPlusMinusSymbol(BONUS_AFFECTS affects)
    {
        if (affects == BONUS_AFFECTS.OPPONENT_LIVES || affects == BONUS_AFFECTS.OPPONENT_MAX_LIVES)
        {
            return "-";
        }
        return "+";
    }

    /// <summary>
    /// For the five listed affects the intensity is an absolute amount and is printed as is, so 5
    /// gives "5". Every other affect treats intensity as a multiplier and prints the percentage
    /// change. For example, 1.25 gives (1.25 − 1) × 100 = "25%", and 2 gives "100%".
    /// </summary>
    public static string GetLeaderAbilityPercentage(BONUS_AFFECTS affects, float intensity)
    {
        if (affects == BONUS_AFFECTS.PICKS_POWER || affects == BONUS_AFFECTS.REWARDS || affects == BONUS_AFFECTS.SHIELD_PERKS || affects == BONUS_AFFECTS.EVO || affects == BONUS_AFFECTS.WINRATES)
        {
            return intensity.ToString();
        }
        return ((intensity - 1f) * 100f).ToString() + "%";
    }

    /// <summary>
    /// UNKNOWN and out-of-range values return an empty string, so the leader-bonus line ends right
    /// after the affect phrase with no position text.
    /// </summary>
    public static string GetBonusAffectsPositionsDescription(BONUS_AFFECTS_POSITIONS affectsPositions)
    {
        switch (affectsPositions)
        {
            default:
                return "";
            case BONUS_AFFECTS_POSITIONS.UNKNOWN:
                return "";
            case BONUS_AFFECTS_POSITIONS.ALL:
                return T._TAG("to all cards");
            case BONUS_AFFECTS_POSITIONS.AURA:
                return T._TAG("to cards around");
            case BONUS_AFFECTS_POSITIONS.FACTION:
                return T._TAG("to cards of this faction");
            case BONUS_AFFECTS_POSITIONS.EVEN:
                return T._TAG("to cards at even positions");
            case BONUS_AFFECTS_POSITIONS.ODD:
                return T._TAG("to cards at odd positions");
        }
    }

    public static string GetBonusDescription(BONUS_AFFECTS affects, BONUS_AFFECTS_POSITIONS affectsPositions, int intensity)
    {
        return "TODO";
    }

    /// <summary>
    /// With isPrismatic set, each tier from COMMON up returns its alternate prismatic-mode name
    /// instead of the plain rarity word. UNKNOWN and out-of-range values return "Unknown"
    /// regardless of the flag. These names go through T._, not T._TAG.
    /// </summary>
    public static string GetPathRarityName(PATH_RARITIES r, bool isPrismatic)
    {
        switch (r)
        {
            default:
                return T._("Unknown");
            case PATH_RARITIES.UNKNOWN:
                return T._("Unknown");
            case PATH_RARITIES.COMMON:
                if (!isPrismatic)
                {
                    return T._("Common");
                }
                return T._("Prismatic");
            case PATH_RARITIES.UNCOMMON:
                if (!isPrismatic)
                {
                    return T._("Uncommon");
                }
                return T._("Golden");
            case PATH_RARITIES.RARE:
                if (!isPrismatic)
                {
                    return T._("Rare");
                }
                return T._("Sapphire");
            case PATH_RARITIES.LEGENDARY:
                if (!isPrismatic)
                {
                    return T._("Legendary");
                }
                return T._("Frost");
            case PATH_RARITIES.COLLECTOR:
                if (!isPrismatic)
                {
                    return T._("Collector");
                }
                return T._("Wonder");
        }
    }

    /// <summary>
    /// Colors use Unity's 0–1 float components. UNKNOWN and any value without a case get
    /// Color.white.
    /// </summary>
    public static Color GetPathColor(PATH_RARITIES rarity, PATH_RARITIES otherRarity)
    {
        switch (rarity)
        {
            default:
                return Color.white;
            case PATH_RARITIES.COMMON:
                return new Color(0.72f, 0.46f, 0.1f);
            case PATH_RARITIES.UNCOMMON:
                return new Color(0.58f, 0.55f, 0.52f);
            case PATH_RARITIES.RARE:
                return new Color(1f, 1f, 0f);
            case PATH_RARITIES.LEGENDARY:
                return new Color(0.91f, 0f, 1f);
            case PATH_RARITIES.COLLECTOR:
                return new Color(0.89f, 0.73f, 0.09f);
        }
    }

    /// <summary>
    /// Returns the ID that the skill switches handle as "Explorers league", whose description
    /// unlocks exploration objectives. Case 5 in GetSkillTitle, GetSkillDescription and
    /// GetSkillIcon is the same skill, so renumbering it means changing both places.
    /// </summary>
    public static int GetExplorationTabUnlockSkillID()
    {
        return 5;
    }

    /// <summary>
    /// Returns the ID that the skill switches handle as "Improvise, adapt, overcome", whose
    /// description unlocks a leader passive ability. It stays in step with case 25 in those
    /// switches.
    /// </summary>
    public static int GetLeaderPowerSkillID()
    {
        return 25;
    }

    /// <summary>
    /// Delegates on the skill's ID, so callers holding a RiftSkill and callers holding only an ID
    /// share one table. A null rS throws when ID is read.
    /// </summary>
    public static string GetSkillTitle(RiftSkill rS)
    {
        return GetSkillTitle(rS.ID);
    }

    public static string GetSkillTitle(int id)
    {
        switch (id)
        {
            case 1:
                return T._("Rift Map");
            case 2:
            case 8:
                return T._("Reinforcements {0}", "I");
            case 10:
                return T._("Reinforcements {0}", "II");
            case 12:
                return T._("Reinforcements {0}", "III");
            case 14:
                return T._("Reinforcements {0}", "IV");
            case 3:
                return T._("Cover up");
            case 4:
                return T._("Lead the gang");
            case 5:
                return T._("Explorers league");
            case 6:
                return T._("Fortuna {0}", "I");
            case 38:
                return T._("Fortuna {0}", "II");
            case 39:
                return T._("Fortuna {0}", "III");
            case 41:
                return T._("Fortuna {0}", "IV");
            case 42:
                return T._("Fortuna {0}", "V");
            case 11:
                return T._("Legendary gang");
            case 13:
                return T._("Collector gang");
            case 15:
                return T._("Rise of the prism");
            case 16:
                return T._("Biggest gang in town");
            case 17:
                return T._("Legendary powers");
            case 18:
                return T._("Backstab");
            case 19:
                return T._("Collector powers");
            case 20:
                return T._("Healthy meals");
            case 21:
                return T._("Intensive training");
            case 23:
                return T._("Bodybuilding");
            case 24:
                return T._("A spark of hope");
            case 25:
                return T._("Improvise, adapt, overcome");
            case 26:
                return T._("A great deal");
            case 27:
                return T._("Master of the metaverse");
            case 28:
                return T._("Toxic environment");
            case 29:
                return T._("You reap what you sow");
            case 30:
                return T._("Common journey");
            case 31:
                return T._("uncommon journey");
            case 32:
                return T._("Leader's Headquarters");
            case 33:
                return T._("Rare journey");
            case 34:
                return T._("Roasting marshmallows");
            case 35:
                return T._("Collector journey");
            case 36:
                return T._("Industrial era");
            case 37:
                return T._("Colorful journey");
            case 40:
                return T._("Collector rewards");
            case 43:
                return T._("Prismatic rewards");
            case 44:
                return T._("Into the shadows");
        }
        return "???";
    }

    /// <summary>
    /// One case serves every tier of a tiered skill because the number comes from rS.Value. There
    /// is no int overload here, unlike GetSkillTitle, and IDs without a case return "???".
    /// </summary>
    public static string GetSkillDescription(RiftSkill rS)
    {
        switch (rS.ID)
        {
            case 1:
                return T._("Unlocks rift map");
            case 2:
            case 8:
            case 10:
            case 12:
            case 14:
                // Value is the draw limit inserted into {0}.
                return T._("Allows you to draw up to {0} cards from your collection", rS.Value);
            case 3:
                return T._("Unlocks shield perk");
            case 4:
                return T._("Unlocks the ability to draw a Leader when starting a new run");
            case 5:
                return T._("Unlocks exploration objectives and legendary paths");
            case 6:
            case 38:
            case 39:
            case 41:
            case 42:
                // Value is scaled by 100 and truncated to an int, so 1.5 shows as 150.
                return T._("Increase rewarded valleno at the end of a run to {0}%", (int)(rS.Value * 100f));
            case 11:
                return T._("Unlocks the possibility to draw Legendary cards from your collection");
            case 13:
                return T._("Unlocks the possibility to draw Collector cards from your collection");
            case 15:
                return T._("Unlocks the Prismatic mode");
            case 16:
                return T._("Allows you to draw all cards from your collection");
            case 17:
                return T._("Unlocks the possibility to draw Legendary perks");
            case 18:
                return T._("Unlocks the perk : decrease opponent health");
            case 19:
                return T._("Unlocks the possibility to draw Collector perks");
            case 20:
                return T._("Unlocks the perk : increase maximum health");
            case 21:
                return T._("Unlocks the perk : increase stars to random cards");
            case 23:
                return T._("Unlocks the perk : increase power to random cards");
            case 24:
                // Leader-unlock skills append a blank line, a "Bonus : " label and that leader's
                // bonus text from GetLeaderSkillDescription. The bonus comes from
                // RiftMng.Instance.GetLeaderBonus, called with one ID when
                // ServerConfig.IsDevBuild() is true and another otherwise. If the lookup yields
                // null, only the label is shown. Cases 26 to 29 follow the same pattern.
                return T._("Unlocks the ability to draw the Leader : Vholt") + "\n\n" + T._("Bonus") + " : " + GetLeaderSkillDescription(RiftMng.Instance.GetLeaderBonus(ServerConfig.IsDevBuild() ? 329 : 490));
            case 25:
                return T._("Unlocks a new Leader passive ability in the rift : increase power each fight");
            case 26:
                // Both branches pass the same ID here, so the build check doesn't change the
                // result.
                return T._("Unlocks the ability to draw the Leader : Morphun (if it is in your collection)") + "\n\n" + T._("Bonus") + " : " + GetLeaderSkillDescription(RiftMng.Instance.GetLeaderBonus(ServerConfig.IsDevBuild() ? 274 : 274));
            case 27:
                return T._("Unlocks the ability to draw the Leader : Cobb (if it is in your collection)") + "\n\n" + T._("Bonus") + " : " + GetLeaderSkillDescription(RiftMng.Instance.GetLeaderBonus(ServerConfig.IsDevBuild() ? 1421 : 1715));
            case 28:
                return T._("Unlocks the ability to draw the Leader : Eklore (if it is in your collection)") + "\n\n" + T._("Bonus") + " : " + GetLeaderSkillDescription(RiftMng.Instance.GetLeaderBonus(ServerConfig.IsDevBuild() ? 327 : 492));
            case 29:
                return T._("Unlocks the ability to draw the Leader : Kate (if it is in your collection)") + "\n\n" + T._("Bonus") + " : " + GetLeaderSkillDescription(RiftMng.Instance.GetLeaderBonus(ServerConfig.IsDevBuild() ? 1930 : 1966));
            case 30:
                return T._("Unlocks the ability to discover Common paths");
            case 31:
                return T._("Unlocks the ability to discover Uncommon paths");
            case 32:
                return T._("Unlocks the ability to discover the Leaders special path");
            case 33:
                return T._("Unlocks the ability to discover Rare paths");
            case 34:
                return T._("Unlocks the ability to discover the Campfire path");
            case 35:
                return T._("Unlocks the ability to discover Collector paths");
            case 36:
                return T._("Unlocks the ability to discover the Shield factory path");
            case 37:
                return T._("Unlocks the ability to discover Prismatic paths in Prismatic mode");
            case 40:
                return T._("Unlocks a chance to loot Collector cards in the end of run rewards");
            case 43:
                return T._("Unlocks a chance to loot Prismatic cards in the end of run rewards");
            case 44:
                return T._("Unlocks the ability to discover the Oculus special paths");
        }
        return "???";
    }

    /// <summary>
    /// Concatenates, in order: a sign, the amount from GetLeaderAbilityPercentage, the separator,
    /// then the affect and position phrases, each passed through T._. The sign is "+" when the
    /// chosen intensity is above zero and empty otherwise. prismaticMode picks PrismaticIntensity
    /// for both the sign and the amount. For example, WINRATES with Intensity 5 gives "+", "5", "%
    /// ", then the winrate and position texts. A null bonus returns an empty string.
    /// </summary>
    public static string GetLeaderSkillDescription(RiftBonus bonus, bool prismaticMode = false)
    {
        if (bonus == null)
        {
            return "";
        }
        return (prismaticMode ? ((bonus.PrismaticIntensity > 0f) ? "+" : "") : ((bonus.Intensity > 0f) ? "+" : "")) + GetLeaderAbilityPercentage(bonus.Affects, prismaticMode ? bonus.PrismaticIntensity : bonus.Intensity) + GetBonusSeparator(bonus.Affects) + T._(GetBonusAffectDescription(bonus.Affects)) + T._(GetBonusAffectsPositionsDescription(bonus.AffectsPositions));
    }

    /// <summary>
    /// Builds the same pieces as GetLeaderSkillDescription into the given Translatable, through
    /// X_Start and a chain of X_Add calls followed by Translate, instead of returning a string.
    /// This version adds a space before the position phrase. A null bonus leaves translatable
    /// untouched.
    /// </summary>
    public static void GetLeaderSkillDescriptionInTranslatable(RiftBonus bonus, Translatable translatable, bool prismaticMode = false)
    {
        if (bonus != null)
        {
            translatable.X_Start(prismaticMode ? ((bonus.PrismaticIntensity > 0f) ? "+" : "") : ((bonus.Intensity > 0f) ? "+" : "")).X_Add(GetLeaderAbilityPercentage(bonus.Affects, prismaticMode ? bonus.PrismaticIntensity : bonus.Intensity)).X_Add(GetBonusSeparator(bonus.Affects)).X_Add(GetBonusAffectDescription(bonus.Affects)).X_Add(" ").X_Add(GetBonusAffectsPositionsDescription(bonus.AffectsPositions))
                .Translate();
        }
    }

    /// <summary>
    /// Picks a sprite name by skill ID and loads it from Rift/Skills/ under a Resources folder. The
    /// default gives unlisted IDs the common-path icon, so every ID gets a name. Tiered skills
    /// share one icon per group, and leader-unlock skills share one icon. Resources.Load returns
    /// null when no Sprite exists at the resulting path.
    /// </summary>
    public static Sprite GetSkillIcon(RiftSkill rS)
    {
        string text = "";
        switch (rS.ID)
        {
            case 1:
                text = "map";
                break;
            case 2:
            case 8:
            case 10:
            case 12:
            case 14:
                text = "draw-plus";
                break;
            case 3:
                text = "shield";
                break;
            case 4:
                text = "stage-leaderstart";
                break;
            case 5:
                text = "exploration";
                break;
            case 6:
            case 38:
            case 39:
            case 41:
            case 42:
                text = "valleno-reward";
                break;
            case 7:
                text = "draw-uncommon";
                break;
            case 9:
                text = "draw-rare";
                break;
            case 11:
                text = "draw-ld";
                break;
            case 13:
                text = "draw-cr";
                break;
            case 15:
                text = "prismatic-mode";
                break;
            case 16:
                text = "draw-infinite";
                break;
            case 17:
                text = "perk-ld";
                break;
            case 18:
                text = "perk-minushealth";
                break;
            case 19:
                text = "perk-cr";
                break;
            case 20:
                text = "perk-bonushealth";
                break;
            case 21:
                text = "perk-randomlevel";
                break;
            case 22:
                text = "perk-ws";
                break;
            case 23:
                text = "perk-randompower";
                break;
            case 24:
            case 26:
            case 27:
            case 28:
            case 29:
                text = "leader-unlock";
                break;
            case 25:
                text = "leader-ability";
                break;
            case 30:
                text = "path-common";
                break;
            case 31:
                text = "path-uncommon";
                break;
            case 32:
                text = "stage-leader";
                break;
            case 33:
                text = "path-rare";
                break;
            case 34:
                text = "stage-bivouac";
                break;
            case 35:
                text = "path-cr";
                break;
            case 36:
                text = "stage-shield";
                break;
            case 37:
                text = "path-prismatic";
                break;
            case 40:
                text = "cr-reward";
                break;
            case 43:
                text = "prismatic-reward";
                break;
            case 44:
                text = "stage-oculus";
                break;
            default:
                text = "path-common";
                break;
        }
        // The path is relative to a Resources folder and has no file extension, as Resources.Load
        // expects.
        return Resources.Load<Sprite>("Rift/Skills/" + text);
    }
}

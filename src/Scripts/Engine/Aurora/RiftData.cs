using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rift Stage
/// </summary>
public class RiftStage : ServerObject
{
    /// <summary>Id of the stage</summary>
    protected int id;
    /// <summary>Number of the stage</summary>
    protected int nb;
    /// <summary>Number of fights in this stage</summary>
    protected int nb_fights;
    /// <summary>Percentage increase in damage for this stage</summary>
    protected int percentage_damage_increase;
    /// <summary>List of variable sets for this stage</summary>
    protected List<RiftStageVariableSet> stage_variables_sets;

    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accesses attribute nb</summary>
    public int StageNumber { get { return nb; } }
    /// <summary>Accesses attribute nb_fights</summary>
    public int nbFights { get { return nb_fights; } }
    /// <summary>Accesses attribute percentage_damage_increase</summary>
    public int InstabilityPercentage { get { return percentage_damage_increase; } }
    /// <summary>Accesses attribute stage_variables_sets</summary>
    public List<RiftStageVariableSet> StageVariablesSets { get { return stage_variables_sets; } }

    /// <summary>
    /// Reading is left to SetData, so a key missing from the data leaves its field at its default,
    /// such as 0 for id.
    /// </summary>
    public RiftStage(Data data)
    {
        SetData(data);
    }

    /// <summary>Sets the stage specific data</summary>
    /// <param name="key">Key of the attribute</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        // The nested list needs its own handling: each entry is wrapped in Data and parsed as a
        // RiftStageVariableSet, in order. The value must be a List<object>; any other type makes
        // the cast null and the foreach throws.
        if (key.Equals("stage_variables_sets"))
        {
            // The list is replaced rather than appended to, so a repeated key keeps only the
            // latest sets.
            stage_variables_sets = new List<RiftStageVariableSet>();
            foreach (object o in value as List<object>)
            {
                stage_variables_sets.Add(new RiftStageVariableSet(new Data(o)));
            }
        }
        base.SetSpecificData(key, value);
    }

    /// <summary>
    /// Ids that are not defined in STAGE map to UNKNOWN instead of being cast to an unnamed enum
    /// value.
    /// </summary>
    public RiftConfig.STAGE GetStageType()
    {
        if (System.Enum.IsDefined(typeof(RiftConfig.STAGE), id))
            return (RiftConfig.STAGE)id;
        else
            return RiftConfig.STAGE.UNKNOWN;
    }

    /// <summary>
    /// All sets share one id space, which GetEnvironment and GetDifficulty also read. The first set
    /// whose id is a defined WEATHER wins and later ones are ignored. A null list or no match gives
    /// UNKNOWN.
    /// </summary>
    public RiftConfig.WEATHER GetWeather()
    {
        if (stage_variables_sets == null)
            return RiftConfig.WEATHER.UNKNOWN;

        foreach (RiftStageVariableSet riftStageVariableSet in stage_variables_sets)
        {
            if (System.Enum.IsDefined(typeof(RiftConfig.WEATHER), riftStageVariableSet.ID))
            {
                return (RiftConfig.WEATHER)riftStageVariableSet.ID;
            }
        }
        return RiftConfig.WEATHER.UNKNOWN;
    }

    public int GetWeatherIntensity()
    {
        RiftConfig.WEATHER weatherType = GetWeather();
        if (weatherType == RiftConfig.WEATHER.UNKNOWN)
        {
            return 0;
        }
        // stage_variables_sets is not null here, because GetWeather only returns a known value
        // when the list exists.
        foreach (RiftStageVariableSet riftStageVariableSet in stage_variables_sets)
        {
            if (riftStageVariableSet.ID == (int)weatherType)
            {
                // A variable that affects the player takes priority. If there is none, 0 is
                // returned unless a variable that affects the opponent exists.
                foreach (RiftStageVariable riftStageVariable in riftStageVariableSet.StageVariables)
                {
                    if (riftStageVariable.AffectsPlayer)
                    {
                        return riftStageVariable.Intensity;
                    }
                }
                // When this loop is reached, no variable affects the player, so it returns the
                // first variable of the set. An empty set falls through to the next set with the
                // same id.
                foreach (RiftStageVariable riftStageVariable in riftStageVariableSet.StageVariables)
                {
                    if (!riftStageVariable.AffectsPlayer)
                    {
                        return riftStageVariable.Intensity;
                    }
                }
            }
        }
        return 0;
    }

    public RiftConfig.ENVIRONMENT GetEnvironment()
    {
        if (stage_variables_sets == null)
            return RiftConfig.ENVIRONMENT.UNKNOWN;

        foreach (RiftStageVariableSet riftStageVariableSet in stage_variables_sets)
        {
            if (System.Enum.IsDefined(typeof(RiftConfig.ENVIRONMENT), riftStageVariableSet.ID))
            {
                return (RiftConfig.ENVIRONMENT)riftStageVariableSet.ID;
            }
        }

        return RiftConfig.ENVIRONMENT.UNKNOWN;
    }

    /// <summary>
    /// The result keeps list order and duplicates, and is never empty: with no match it holds only
    /// UNKNOWN.
    /// </summary>
    public List<RiftConfig.DIFFICULTY> GetDifficulty()
    {
        List<RiftConfig.DIFFICULTY> result = new List<RiftConfig.DIFFICULTY>();
        if (stage_variables_sets != null)
        {
            foreach (RiftStageVariableSet riftStageVariableSet in stage_variables_sets)
            {
                if (!System.Enum.IsDefined(typeof(RiftConfig.DIFFICULTY), riftStageVariableSet.ID))
                    continue;
                result.Add((RiftConfig.DIFFICULTY)riftStageVariableSet.ID);
            }
        }
        if (result.Count <= 0)
        {
            result.Add(RiftConfig.DIFFICULTY.UNKNOWN);
        }
        return result;
    }

    /// <summary>
    /// MIRROR stages are fixed at 4. Otherwise the value starts at 2, each boost adds 1 and
    /// LIVES_REDUCED subtracts 1; for example, cards and lives both boosted gives 4. HIDDEN resets
    /// to -1, but later entries still adjust it, so [HIDDEN, CARDS_BOOSTED] gives 0 while
    /// [CARDS_BOOSTED, HIDDEN] gives -1. UNKNOWN leaves 2.
    /// </summary>
    public int GetDifficultyIntensity()
    {
        if (GetStageType() == RiftConfig.STAGE.MIRROR)
            return 4;
        int result = 2;
        foreach (RiftConfig.DIFFICULTY difficulty in GetDifficulty())
        {
            switch (difficulty)
            {
                case RiftConfig.DIFFICULTY.HIDDEN:
                    result = -1;
                    break;
                case RiftConfig.DIFFICULTY.OPPONENT_CARDS_BOOSTED:
                    result++;
                    break;
                case RiftConfig.DIFFICULTY.OPPONENT_LIVES_BOOSTED:
                    result++;
                    break;
                case RiftConfig.DIFFICULTY.OPPONENT_LIVES_REDUCED:
                    result--;
                    break;
            }
        }
        return result;
    }
}
/// <summary>
/// Rift Stage Variable
/// Wrapper class of RiftStageContent
/// </summary>
public class RiftStageVariable : ServerObject
{
    /// <summary>Content ID</summary>
    protected int id;
    /// <summary>ID of the affected card, player or opponent</summary>
    protected int id_affects;
    /// <summary>Defines what the id_affects is</summary>
    protected int id_affects_position;
    /// <summary>Set to 1 if the content affects player, 0 if opponent</summary>
    protected bool affects_player;
    /// <summary>Value of the affect</summary>
    protected int value;

    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>Accesses attribute id_affects</summary>
    public int RawAffects { get { return id_affects; } }
    /// <summary>
    /// The cast is unchecked: a raw value not defined in BONUS_AFFECTS comes through as an unnamed
    /// enum value.
    /// </summary>
    public RiftConfig.BONUS_AFFECTS Affects { get { return (RiftConfig.BONUS_AFFECTS)id_affects; } }
    /// <summary>Accesses attribute id_affects_position</summary>
    public int Position { get { return id_affects_position; } }
    /// <summary>Accesses attribute affects_player</summary>
    public bool AffectsPlayer { get { return affects_player; } }
    /// <summary>Accesses attribute value</summary>
    public int Intensity { get { return value; } }

    public RiftStageVariable(Data data)
    {
        SetData(data);
    }
}
/// <summary>
/// Rift Stage Variable Set
/// Wrapper class of RiftStageVariable
/// </summary>
public class RiftStageVariableSet : ServerObject
{
    /// <summary>Content ID</summary>
    private int id;
    /// <summary>Accesses attribute id</summary>
    public int ID { get { return id; } }
    /// <summary>List of RiftStageVariables</summary>
    private List<RiftStageVariable> stage_variables = new List<RiftStageVariable>();
    /// <summary>Accesses attribute stage_variables</summary>
    public List<RiftStageVariable> StageVariables { get { return stage_variables; } }

    public RiftStageVariableSet(Data data)
    {
        // With null data, id stays 0 and StageVariables stays the empty list from its initializer,
        // so callers can still iterate it.
        if (!data.IsNull())
        {
            SetData(data);
        }
    }

    /// <summary>Sets the rarity specific data</summary>
    /// <param name="key">Key of the attribute</param>
    /// <param name="value">Value of the data</param>
    override protected void SetSpecificData(string key, object value)
    {
        if (key.Equals("stage_variables"))
        {
            // Replaced, not appended, so only the latest list for this key is kept.
            stage_variables = new List<RiftStageVariable>();
            foreach (object o in value as List<object>)
            {
                stage_variables.Add(new RiftStageVariable(new Data(o)));
            }
        }
        base.SetSpecificData(key, value);
    }
}

/*
 * A deck format from the server: its name, validity, the names of failed rules and the list of
 * Criteria that define it. IsCriteriaError tells whether a given Criteria failed by matching its
 * Name against the error keys.
 */
using System.Collections.Generic;

public class DeckFormat : ServerObject
{
    //GENERATED DATA
    private int id;
    private string name;
    private bool valid;
    private List<string> errors = new List<string>();
    private List<Criteria> criterias = new List<Criteria>();
    #region Properties
    public int ID
    {
        get { return id; }
    }
    public string Name
    {
        get { return name; }
    }
    public bool Valid
    {
        get { return valid; }
    }
    public List<string> Errors
    {
        get { return errors; }
    }
    public List<Criteria> Criterias
    {
        get { return criterias; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public DeckFormat(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Builds a format from a name and validity alone, with no criteria or errors.
    /// </summary>
    public DeckFormat(string n, bool v)
    {
        name = n;
        valid = v;
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("errors"))
        {
            // Only the keys of an errors dictionary are kept, as rule names, and any other shape
            // is ignored. Both lists are appended to, never cleared, on each update.
            if (value is Dictionary<string, object>)
            {
                foreach (KeyValuePair<string, object> e in value as Dictionary<string, object>)
                {
                    errors.Add(e.Key);
                }
            }
        }
        if (key.Equals("criteria"))
        {
            foreach (object critData in value as List<object>)
            {
                criterias.Add(new Criteria(new Data(critData)));
            }
        }
        base.SetSpecificData(key, value);
    }

    public bool IsCriteriaError(Criteria c)
    {
        foreach (string e in errors)
        {
            if (c.Name.Equals(e))
            {
                return true;
            }
        }
        return false;
    }
}

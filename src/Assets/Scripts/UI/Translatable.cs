/*
 * Builds the text of a TextMeshPro component from one or more base strings, each passed through
 * T._ with a shared list of values. Callers chain one Start call, which begins a new pending list
 * and replaces values, with Add calls that append a string and optionally more values. They then
 * call Translate, which commits the pending strings over baseStrings and writes the result.
 * OnEnable calls Translate again, so the last committed strings and values are reapplied every
 * time the object is enabled. The T_ and X_ variants behave the same way here.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;

public class Translatable : MonoBehaviour
{
    #region Serialized vars
    [SerializeField]
    private string[] baseStrings;
    #endregion
    #region Private vars
    /// <summary>
    /// A single list shared by all base strings: every string receives the whole list as its
    /// arguments, not a per-string slice.
    /// </summary>
    List<object> values;
    /// <summary>
    /// Strings waiting to be committed; null means nothing is pending, and Translate then reuses
    /// the serialized baseStrings.
    /// </summary>
    private List<string> baseStringsTemp;
    #endregion
    #region Getters Setters
    public string[] BaseStrings { get => baseStrings; set => baseStrings = value; }
    public List<object> Values { get => values; set => values = value; }
    #endregion
    #region Monobehavior Functions
    protected void OnEnable()
    {
        Translate();
    }
    #endregion
    #region Public Functions
    public Translatable T_Start(string b)
    {
        // An empty list rather than null, so the values from any earlier call are dropped.
        return T_Start(b, new List<object>());
    }
    public Translatable T_Start(string b, object v)
    {
        List<object> list = new List<object>(); list.Add(v);
        return T_Start(b, list);
    }
    public Translatable T_Start(string b, List<object> v)
    {
        baseStringsTemp = new List<string>();
        baseStringsTemp.Add(b);
        values = v;
        return this;
    }
    public Translatable X_Start(string b)
    {
        return X_Start(b, new List<object>());
    }
    public Translatable X_Start(string b, object v)
    {
        List<object> list = new List<object>(); list.Add(v);
        return X_Start(b, list);
    }
    public Translatable X_Start(string b, List<object> v)
    {
        baseStringsTemp = new List<string>();
        baseStringsTemp.Add(b);
        values = v;
        return this;
    }

    public Translatable T_Add(string b)
    {
        if (baseStringsTemp == null)
        {
            baseStringsTemp = new List<string>();
        }
        // Without a preceding Start, a new pending list is begun but the existing values are kept
        // and extended.
        baseStringsTemp.Add(b);
        return this;
    }
    public Translatable T_Add(string b, object v)
    {
        if (baseStringsTemp == null)
        {
            baseStringsTemp = new List<string>();
        }
        baseStringsTemp.Add(b);
        if (values == null)
        {
            values = new List<object>();
        }
        values.Add(v);
        return this;
    }
    public Translatable T_Add(string b, List<object> v)
    {
        if (baseStringsTemp == null)
        {
            baseStringsTemp = new List<string>();
        }
        baseStringsTemp.Add(b);
        if (values == null)
        {
            values = new List<object>();
        }
        values.AddRange(v);
        return this;
    }
    public Translatable X_Add(string b)
    {
        if (baseStringsTemp == null)
        {
            baseStringsTemp = new List<string>();
        }
        baseStringsTemp.Add(b);
        return this;
    }
    public Translatable X_Add(string b, object v)
    {
        if (baseStringsTemp == null)
        {
            baseStringsTemp = new List<string>();
        }
        baseStringsTemp.Add(b);
        if (values == null)
        {
            values = new List<object>();
        }
        values.Add(v);
        return this;
    }
    public Translatable X_Add(string b, List<object> v)
    {
        if (baseStringsTemp == null)
        {
            baseStringsTemp = new List<string>();
        }
        baseStringsTemp.Add(b);
        if (values == null)
        {
            values = new List<object>();
        }
        values.AddRange(v);
        return this;
    }

    public void Translate()
    {
        if (baseStringsTemp != null)
        {
            baseStrings = baseStringsTemp.ToArray();
        }
        // Once committed, pending strings are cleared, so later Translate calls, such as from
        // OnEnable, reuse baseStrings.
        baseStringsTemp = null;
        if (baseStrings == null || baseStrings.Length < 1)
        {
            return;
        }
        string toTranslate = "";
        foreach (string baseS in baseStrings)
        {
            // The two-character sequences backslash-n and backslash-quote, as typed in the
            // inspector, become a real newline and a quote before lookup.
            string baseTemp = baseS.Replace("\\n", "\n").Replace("\\\"", "\"");
            // Two base strings with values [5, 6] make two calls to T._, each receiving the full
            // array [5, 6]; the results are concatenated.
            toTranslate += T._(baseTemp, values == null ? new object[] { } : values.ToArray());
        }
        // A UI text is tried first and a 3D TextMeshPro second; with neither present, the built
        // string is discarded.
        TextMeshProUGUI tmp_text = GetComponent<TextMeshProUGUI>();
        if (tmp_text == null)
        {
            TextMeshPro tmp_text2 = GetComponent<TextMeshPro>();
            if (tmp_text2 != null)
            {
                // Any backslash-n sequences still present in the translated result become <br>
                // tags.
                tmp_text2.text = toTranslate.Replace("\\n", "<br>");
            }
        }
        else
        {
            tmp_text.text = toTranslate.Replace("\\n", "<br>");
        }
    }
    #endregion
}

// The game's JSON helper for the plain values it exchanges with the server and keeps on disk:
// objects are Dictionary<string, object>, arrays List<object>, integers long, other numbers double,
// then string, bool and null. Deserialize gives null for text that is not JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static class Json
{
    /// <summary>
    /// Only the first value is read; text after it is not checked, unlike IsJson. Only
    /// FormatException is turned into null.
    /// </summary>
    public static object Deserialize(string json)
    {
        if (json == null)
        {
            return null;
        }
        try
        {
            int index = 0;
            return ParseValue(json, ref index);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    // True when the text is one whole JSON object or array.
    public static bool IsJson(string text)
    {
        if (text == null)
        {
            return false;
        }
        string trimmed = text.Trim();
        // A quick shape check before the full parse, so bare strings, numbers and literals give
        // false.
        if (!(trimmed.StartsWith("{") && trimmed.EndsWith("}")) && !(trimmed.StartsWith("[") && trimmed.EndsWith("]")))
        {
            return false;
        }
        try
        {
            int index = 0;
            ParseValue(trimmed, ref index);
            // Both ends are already braces, so this rejects texts like "{} {}" that hold more than
            // one value.
            SkipSpaces(trimmed, ref index);
            return index == trimmed.Length;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    public static string Serialize(object obj)
    {
        StringBuilder builder = new StringBuilder();
        WriteValue(builder, obj);
        return builder.ToString();
    }

    #region Reading

    static void SkipSpaces(string s, ref int i)
    {
        while (i < s.Length && char.IsWhiteSpace(s[i]))
        {
            i++;
        }
    }

    /// <summary>
    /// Skips whitespace and returns the next character without consuming it. Running out of text is
    /// an error.
    /// </summary>
    static char Next(string s, ref int i)
    {
        SkipSpaces(s, ref i);
        if (i >= s.Length)
        {
            throw new FormatException("Unexpected end of JSON");
        }
        return s[i];
    }

    static void Expect(string s, ref int i, string word)
    {
        // An ordinal comparison at the current position, so the literal must match exactly
        // whatever the culture.
        if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0)
        {
            throw new FormatException("Unexpected JSON at " + i);
        }
        i += word.Length;
    }

    static object ParseValue(string s, ref int i)
    {
        char c = Next(s, ref i);
        switch (c)
        {
            case '{': return ParseObject(s, ref i);
            case '[': return ParseArray(s, ref i);
            case '"': return ParseString(s, ref i);
            case 't': Expect(s, ref i, "true"); return true;
            case 'f': Expect(s, ref i, "false"); return false;
            case 'n': Expect(s, ref i, "null"); return null;
        }
        if (c == '-' || char.IsDigit(c))
        {
            return ParseNumber(s, ref i);
        }
        throw new FormatException("Unexpected JSON character '" + c + "' at " + i);
    }

    static Dictionary<string, object> ParseObject(string s, ref int i)
    {
        Dictionary<string, object> table = new Dictionary<string, object>();
        // Steps past the opening brace.
        i++;
        if (Next(s, ref i) == '}')
        {
            i++;
            return table;
        }
        while (true)
        {
            if (Next(s, ref i) != '"')
            {
                throw new FormatException("Expected a key at " + i);
            }
            string key = ParseString(s, ref i);
            if (Next(s, ref i) != ':')
            {
                throw new FormatException("Expected ':' at " + i);
            }
            i++;
            // A repeated key overwrites the earlier value.
            table[key] = ParseValue(s, ref i);
            char c = Next(s, ref i);
            // Consumes the ',' or '}' that was just peeked.
            i++;
            if (c == '}')
            {
                return table;
            }
            if (c != ',')
            {
                throw new FormatException("Expected ',' or '}' at " + (i - 1));
            }
        }
    }

    static List<object> ParseArray(string s, ref int i)
    {
        List<object> array = new List<object>();
        i++;
        if (Next(s, ref i) == ']')
        {
            i++;
            return array;
        }
        while (true)
        {
            array.Add(ParseValue(s, ref i));
            char c = Next(s, ref i);
            i++;
            if (c == ']')
            {
                return array;
            }
            if (c != ',')
            {
                throw new FormatException("Expected ',' or ']' at " + (i - 1));
            }
        }
    }

    static string ParseString(string s, ref int i)
    {
        StringBuilder builder = new StringBuilder();
        // Skips the opening quote. On return, i is just past the closing quote.
        i++;
        while (true)
        {
            if (i >= s.Length)
            {
                throw new FormatException("Unterminated JSON string");
            }
            char c = s[i++];
            if (c == '"')
            {
                return builder.ToString();
            }
            if (c != '\\')
            {
                builder.Append(c);
                continue;
            }
            if (i >= s.Length)
            {
                throw new FormatException("Unterminated JSON string");
            }
            c = s[i++];
            switch (c)
            {
                case 'b': builder.Append('\b'); break;
                case 'f': builder.Append('\f'); break;
                case 'n': builder.Append('\n'); break;
                case 'r': builder.Append('\r'); break;
                case 't': builder.Append('\t'); break;
                case 'u':
                    // Needs exactly four hex digits. A surrogate pair arrives as two escapes and
                    // is appended as two chars.
                    if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
                    {
                        throw new FormatException("Bad \\u escape at " + i);
                    }
                    builder.Append((char)code);
                    i += 4;
                    break;
                // Any other escaped character is kept as it is.
                default: builder.Append(c); break; // \" \\ \/
            }
        }
    }

    static object ParseNumber(string s, ref int i)
    {
        int start = i;
        // Collects every number-like character and leaves validation to TryParse. "12" gives long
        // 12, while "1.5", "1e3" or a value too large for long gives a double.
        while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0)
        {
            i++;
        }
        string number = s.Substring(start, i - start);
        if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long integer))
        {
            return integer;
        }
        if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
        {
            return real;
        }
        throw new FormatException("Bad JSON number '" + number + "'");
    }

    #endregion

    #region Writing

    /// <summary>
    /// IDictionary is tested before IList. Types not listed here are written as the string from
    /// their ToString.
    /// </summary>
    static void WriteValue(StringBuilder builder, object value)
    {
        if (value == null)
        {
            builder.Append("null");
        }
        else if (value is string text)
        {
            WriteString(builder, text);
        }
        else if (value is bool flag)
        {
            builder.Append(flag ? "true" : "false");
        }
        else if (value is IDictionary dictionary)
        {
            builder.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                WriteString(builder, entry.Key.ToString());
                builder.Append(':');
                WriteValue(builder, entry.Value);
            }
            builder.Append('}');
        }
        else if (value is IList list)
        {
            builder.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                WriteValue(builder, list[i]);
            }
            builder.Append(']');
        }
        else if (value is float single)
        {
            // A float is formatted on its own so it is not widened. Through double, 0.1f would
            // print as 0.100000001490116.
            builder.Append(single.ToString("R", CultureInfo.InvariantCulture));
        }
        else if (value is double || value is decimal)
        {
            // A decimal goes through double, so digits beyond double precision are lost.
            builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
        }
        else if (value is int || value is long || value is short || value is byte || value is sbyte || value is uint || value is ulong || value is ushort)
        {
            builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        else
        {
            WriteString(builder, value.ToString());
        }
    }

    static void WriteString(StringBuilder builder, string text)
    {
        builder.Append('"');
        foreach (char c in text)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\b': builder.Append("\\b"); break;
                case '\f': builder.Append("\\f"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        builder.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                    break;
            }
        }
        builder.Append('"');
    }

    #endregion
}

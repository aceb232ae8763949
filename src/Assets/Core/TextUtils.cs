/*
 * Turns numbers, durations, ranks and server-sent text into strings for TextMeshPro rich text.
 * GenerateLinksWithTag is the main pipeline: it rewrites "kind:id:base64" tokens through
 * Base64Decode into names or link tags, resolves tagging markers and swaps icon keywords for
 * sprite tags. It then passes the result through HTMLToStringWithLinks and ParseHTMLLinks and
 * decodes HTML entities last. GetMoneyNumber builds on GetCleanNumber, and
 * GetTimerTextFromTimestamp feeds GetTimerTextFromSecondsLeft. The class holds no fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class TextUtils
{
	/// <summary>
	/// Picks the largest suffix whose threshold the value reaches and divides in float, so
	/// GetCleanNumber shows at most one decimal: 2,500,000 becomes 2.5, printed as "2,5" followed
	/// by an M wrapped in a size tag of the given size. Values below 10,000 get no K suffix and are
	/// printed whole, so 9,999 stays in full with grouping.
	/// </summary>
	public static string GetMoneyNumber(long number, float size = 24f)
	{
		if (number >= 1000000000000000L)
		{
			return TextUtils.GetCleanNumber((float)number / 1E+15f) + "<size=" + size + ">Q</size>";
		}
		if (number >= 1000000000000L)
		{
			return TextUtils.GetCleanNumber((float)number / 1E+12f) + "<size=" + size + ">T</size>";
		}
		if (number >= 1000000000L)
		{
			return TextUtils.GetCleanNumber((float)number / 1E+09f) + "<size=" + size + ">B</size>";
		}
		if (number >= 1000000L)
		{
			return TextUtils.GetCleanNumber((float)number / 1E+06f) + "<size=" + size + ">M</size>";
		}
		if (number >= 10000L)
		{
			return TextUtils.GetCleanNumber((float)number / 1000f) + "<size=" + size + ">K</size>";
		}
		return TextUtils.GetCleanNumber(number);
	}

	/// <summary>
	/// Widens to long so ints share the long formatting.
	/// </summary>
	public static string GetCleanNumber(this int number)
	{
		return TextUtils.GetCleanNumber((long)number);
	}

	/// <summary>
	/// Formats with one decimal in the French culture, with its thousands grouping and comma
	/// decimal, then deletes ",0", so 1500 gives a grouped 1500 with no decimal and 2.5 gives
	/// "2,5". The value is not rounded to an integer; only a zero decimal is hidden.
	/// </summary>
	public static string GetCleanNumber(float number)
	{
		return number.ToString("n1", new CultureInfo("fr-FR")).Replace(new CultureInfo("fr-FR").NumberFormat.NumberDecimalSeparator + "0", "");
	}

	/// <summary>
	/// For integers "n1" always appends ",0", so the replacement leaves only the grouped integer.
	/// </summary>
	public static string GetCleanNumber(this long number)
	{
		return number.ToString("n1", new CultureInfo("fr-FR")).Replace(new CultureInfo("fr-FR").NumberFormat.NumberDecimalSeparator + "0", "");
	}

	/// <summary>
	/// Converts the two br forms to newlines, drops bare p and div tags, and replaces each anchor
	/// element with its inner text; tags that carry attributes, such as a p with a class, are left
	/// in place.
	/// </summary>
	public static string HTMLToString(string html)
	{
		return Regex.Replace(html.Replace("<br>", "\n").Replace("<br />", "\n").Replace("<p>", "").Replace("</p>", "").Replace("<div>", "").Replace("</div>", ""), "<a\\b[^>]+>([^<]*(?:(?!</a)<[^<]*)*)</a>", "$1");
	}

	/// <summary>
	/// Treats the argument as a moment on the same scale as AcuteUtils.Timestamp and formats the
	/// difference as seconds remaining.
	/// </summary>
	public static string GetTimerTextFromTimestamp(this long timestamp, bool fullText = false, int customSize = -1, bool includeDays = false)
	{
		return TextUtils.GetTimerTextFromSecondsLeft(timestamp - AcuteUtils.Timestamp, fullText, customSize, includeDays);
	}

    /// <summary>
    /// Shows only the two largest units: hours and minutes once an hour remains, otherwise minutes
    /// and seconds. For 3725 seconds: hours 1, minutes 62 - 60 = 2, seconds 3725 - 120 - 3600 = 5,
    /// giving "01h 02m". Numbers below 10 get a leading zero unless fullText asks for word labels.
    /// A non-negative customSize wraps each unit label in a size tag.
    /// </summary>
    public static string GetTimerTextFromSecondsLeft(long seconds, bool fullText = false, int customSize = -1, bool includeDays = false)
    {
        int hours = (int)Mathf.Floor(seconds / 3600L);
        int minutes = (int)Mathf.Floor(seconds / 60L) - hours * 60;
        int remainingSeconds = (int)(seconds - minutes * 60L - hours * 3600L);
        if (includeDays && hours >= 24)
        {
            // Example: 90000 seconds is 25 hours, so 1 day and 1 hour, shown as "1d 01h". An exact
            // multiple of 24 hours shows days alone.
            int days = Mathf.FloorToInt(hours / 24);
            hours -= days * 24;
            if (hours > 0)
            {
                if (customSize >= 0)
                {
                    return days.ToString() + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("days")) : "d") + "</size> " + ((hours > 9 || fullText) ? (object)hours : ("0" + hours)) + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("hours")) : "h") + "</size>";
                }
                return days.ToString() + (fullText ? (" " + T._("days") + " ") : "d ") + ((hours > 9 || fullText) ? (object)hours : ("0" + hours)) + (fullText ? (" " + T._("hours")) : "h");
            }
            else
            {
                if (customSize >= 0)
                {
                    return days.ToString() + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("days")) : "d") + "</size>";
                }
                return days.ToString() + (fullText ? (" " + T._("days")) : "d");
            }
        }
        else
        {
            if (hours > 0)
            {
                if (customSize >= 0)
                {
                    return ((hours > 9 || fullText) ? (object)hours : ("0" + hours)) + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("hours")) : "h") + "</size> " + ((minutes > 9 || fullText) ? (object)minutes : ("0" + minutes)) + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("minutes")) : "m") + "</size>";
                }
                return ((hours > 9 || fullText) ? (object)hours : ("0" + hours)) + (fullText ? (" " + T._("hours") + " ") : "h ") + ((minutes > 9 || fullText) ? (object)minutes : ("0" + minutes)) + (fullText ? (" " + T._("minutes")) : "m");
            }
            else
            {
                if (customSize >= 0)
                {
                    return ((minutes > 9 || fullText) ? (object)minutes : ("0" + minutes)) + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("minutes")) : "m") + "</size> " + ((remainingSeconds > 9 || fullText) ? (object)remainingSeconds : ("0" + remainingSeconds)) + "<size=" + customSize.ToString() + ">" + (fullText ? (" " + T._("seconds")) : "s") + "</size>";
                }
                return ((minutes > 9 || fullText) ? (object)minutes : ("0" + minutes)) + (fullText ? (" " + T._("minutes") + " ") : "m ") + ((remainingSeconds > 9 || fullText) ? (object)remainingSeconds : ("0" + remainingSeconds)) + (fullText ? (" " + T._("seconds")) : "s");
            }
        }
    }

    /// <summary>
    /// Reduces the position to the digits that decide an English ordinal suffix. Values 11 to 20
    /// are kept, so they take "th". Above 20 the last two digits are taken, then the last digit if
    /// those are still above 20. So 112 becomes 12 and gives "th", 123 becomes 23 then 3 and gives
    /// "rd", and 21 gives "st".
    /// </summary>
    public static string GetRankText(long pos)
	{
		if (pos > 20L)
		{
			pos %= 100L;
			if (pos > 20L)
			{
				pos %= 10L;
			}
		}
		long rank = pos;
		if (rank != 1L)
		{
			if (rank != 2L)
			{
				if (rank == 3L)
				{
					return "rd";
				}
			}
			else
			{
				return "nd";
			}
		}
		else
		{
			return "st";
		}
		// Reached for every other value, including 0 and 4 to 20.
		return "th";
	}

	/// <summary>
	/// Encodes the UTF-8 bytes of the text; Base64Decode reverses it.
	/// </summary>
	public static string Base64Encode(string plainText)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
	}

	/// <summary>
	/// Accepts the URL-safe alphabet and spaces in place of '+', and drops punctuation that can
	/// cling to a token in free text. It then pads with '=' to a multiple of four characters, so a
	/// 6-character input becomes 8.
	/// </summary>
	public static string Base64Decode(string base64Text)
	{
		string text = base64Text.Replace(' ', '+').Replace('-', '+').Replace('_', '/').Replace(".", string.Empty).Replace("!", string.Empty).Replace("?", string.Empty).Replace(",", string.Empty);
		text = text.PadRight(4 * ((text.Length + 3) / 4), '=');
		try
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(text));
		}
        catch
        {
			// On malformed input the cleaned and padded text is returned instead of throwing, so
			// callers always get a string.
			return text;
        }
	}

    public static string GenerateLinksWithTag(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }
        // Matches are collected before any replacement. Each replacement rebuilds the literal
        // token and swaps every occurrence, so the trailing whitespace the pattern consumes is
        // kept. Group 1 is greedy, so for a token with three fields, such as
        // "forummessage:5:12:xyz", it takes "forummessage:5", which is why that kind lands in the
        // default branch. Unlisted prefixes stay as they were.
        foreach (Match match in (from Match m in Regex.Matches(s, "([^\\s]*)(?::)(\\d*)(?::)([^\\s]*)(?:\\s)?")
                                 select m).ToList<Match>())
        {
            switch (match.Groups[1].Value)
            {
                // Player links carry both the id and the decoded name in the target; the
                // character, spotpost and forumsubject links below carry only the id.
                case "player":
                {
                    string playerId = match.Groups[2].Value;
                    string playerName = TextUtils.Base64Decode(match.Groups[3].Value);
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), "<link=\"player:" + playerId + ":" + playerName + "\"><color=#FEAD01>" + playerName + "</color></link>");
                    break;
                }
                case "guild":
                    // Guild, mission, tutorial, public preset and event tokens become the decoded
                    // name alone, with no link.
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), TextUtils.Base64Decode(match.Groups[3].Value));
                    break;
                case "mission":
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), TextUtils.Base64Decode(match.Groups[3].Value));
                    break;
                case "tutorial":
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), TextUtils.Base64Decode(match.Groups[3].Value));
                    break;
                case "character":
                {
                    string cardId = match.Groups[2].Value;
                    string cardName = TextUtils.Base64Decode(match.Groups[3].Value);
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), "<link=\"card:" + cardId + "\"><color=#FEAD01>" + cardName + "</color></link>");
                    break;
                }
                case "clan":
                {
                    new Data(null);
                    // The clan name comes from ClansMng by the numeric id; the third field is not
                    // used here.
                    Clan clan = ClansMng.Instance.GetClan(Convert.ToInt32(match.Groups[2].Value));
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), clan.Name);
                    break;
                }
                case "publicpreset":
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), TextUtils.Base64Decode(match.Groups[3].Value));
                    break;
                case "event":
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), TextUtils.Base64Decode(match.Groups[3].Value));
                    break;
                case "spotpost":
                {
                    string postId = match.Groups[2].Value;
                    string postTitle = TextUtils.Base64Decode(match.Groups[3].Value);
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), "<link=\"spotpost:" + postId + "\"><color=#FEAD01>" + postTitle + "</color></link>");
                    break;
                }
                case "forumsubject":
                {
                    string subjectId = match.Groups[2].Value;
                    string subjectTitle = TextUtils.Base64Decode(match.Groups[3].Value);
                    s = s.Replace(string.Concat(new string[]
                    {
                        match.Groups[1].Value,
                        ":",
                        match.Groups[2].Value,
                        ":",
                        match.Groups[3].Value
                    }), "<link=\"forumsubject:" + subjectId + "\"><color=#FEAD01>" + subjectTitle + "</color></link>");
                    break;
                }
                default:
                    // Handles the greedy split described above: Split(':')[1] yields the first id,
                    // which goes into the link ahead of the second id.
                    if (match.Groups[1].Value.Contains("forummessage:"))
                    {
                        string[] array = match.Groups[1].Value.Split(':');
                        string messageId = match.Groups[2].Value;
                        string messageTitle = TextUtils.Base64Decode(match.Groups[3].Value);
                        s = s.Replace(string.Concat(new string[]
                        {
                            match.Groups[1].Value,
                            ":",
                            match.Groups[2].Value,
                            ":",
                            match.Groups[3].Value
                        }), "<link=\"forummessage:" + array[1] + ":" + messageId + "\"><color=#FEAD01>" + messageTitle + "</color></link>");
                    }
                    break;
            }
        }
        // Replaces each numeric tagging marker with the current player's name when the id is
        // theirs, and with the bare id otherwise. Markers whose content does not parse as a long
        // stay untouched.
        using (List<Match>.Enumerator enumerator = (from Match m in Regex.Matches(s, "(?=\\[tagging])\\[tagging](.*?)\\[/tagging]")
                                                    select m).ToList<Match>().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Match match2 = enumerator.Current;
                long taggedId;
                if (long.TryParse(match2.Groups[1].Value, out taggedId))
                {
                    if (taggedId == PlayerMng.Instance.Player.ID)
                    {
                        s = s.Replace(match2.Value, PlayerMng.Instance.Player.Name);
                    }
                    else
                    {
                        s = s.Replace(match2.Value, match2.Groups[1].Value);
                    }
                }
            }
        }
        // Longer keywords come before their prefixes, so "icon:goldensavage" is converted before
        // "icon:golden" could match it; reordering would leave "savage" as stray text after a
        // golden sprite tag.
        s = s.Replace("icon:valleno", "<sprite name=valleno>").Replace("icon:credits", "<sprite name=credits>").Replace("icon:xp", "<sprite name=xp>")
            .Replace("icon:prismatic", "<sprite name=prismatic>").Replace("icon:common", "<sprite name=common>")
            .Replace("icon:uncommon", "<sprite name=uncommon>")
            .Replace("icon:rare", "<sprite name=rare>")
            .Replace("icon:legendary", "<sprite name=legendary>")
            .Replace("icon:leader", "<sprite name=leader>")
            .Replace("icon:oculus", "<sprite name=oculus>")
            .Replace("icon:collector", "<sprite name=collector>")
            .Replace("icon:mythic", "<sprite name=mythic>")
            .Replace("icon:andromeda", "<sprite name=andromeda>")
            .Replace("icon:arcade", "<sprite name=arcade>")
            .Replace("icon:frost", "<sprite name=frost>")
            .Replace("icon:glam", "<sprite name=glam>")
            .Replace("icon:goldensavage", "<sprite name=goldensavage>")
            .Replace("icon:golden", "<sprite name=golden>")
            .Replace("icon:immortal", "<sprite name=immortal>")
            .Replace("icon:knightblaze", "<sprite name=knight>")
            .Replace("icon:sapphire", "<sprite name=sapphire>")
            .Replace("icon:snowy", "<sprite name=snowy>")
            .Replace("icon:void", "<sprite name=void>")
            .Replace("icon:wonder", "<sprite name=wonder>")
            .Replace("icon:cold", "<sprite name=cold>")
            .Replace("icon:glam", "<sprite name=glam>")
            .Replace("icon:arcade", "<sprite name=arcade>")
            .Replace("icon:savage", "<sprite name=savage>")
            .Replace("icon:goldensavage", "<sprite name=goldensavage>")
            .Replace("icon:rampage", "<sprite name=rampage>");
        // Non-breaking space entities become plain spaces before the HTML passes, and other
        // entities are decoded only at the end, so escaped angle brackets are not mistaken for
        // anchor tags.
        return WebUtility.HtmlDecode(TextUtils.ParseHTMLLinks(TextUtils.HTMLToStringWithLinks(s.Replace("&nbsp;", " "))));
    }

    /// <summary>
    /// Besides the tag stripping of HTMLToString, turns each anchor into a TextMeshPro link whose
    /// target starts with "URL:". An href without an http or https scheme is prefixed with
    /// ServerConfig.WEBSITE_URL.
    /// </summary>
    public static string HTMLToStringWithLinks(string html)
	{
		string text = html;
		text = text.Replace("<br>", "\n").Replace("<br />", "\n");
		text = text.Replace("<p>", "").Replace("</p>", "");
		text = text.Replace("<div>", "").Replace("</div>", "");
		if (text.Contains("<a href"))
		{
			using (List<Match>.Enumerator enumerator = (from Match m in Regex.Matches(text, "<a [^>]*href=(?:'(?<href>.*?)'|\"(?<href>.*?)\")")
					 select m).ToList<Match>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Match match = enumerator.Current;
					string text2 = match.Groups["href"].Value;
					if (!text2.Contains("http://") && !text2.Contains("https://"))
					{
						text2 = ServerConfig.WEBSITE_URL + text2;
					}
					// Replaces only the first remaining anchor each pass; earlier anchors are
					// already gone, so the n-th href collected above pairs with the n-th anchor in
					// the text.
					text = new Regex("<a\\b[^>]+>([^<]*(?:(?!</a)<[^<]*)*)</a>").Replace(text, "<link=\"URL:" + text2 + "\"><color=#FBC300>$1</color></link>", 1);
				}
			}
		}
		return text;
	}

    public static string ParseHTMLLinks(string html)
    {
        string result = "";
        foreach (string word in Regex.Split(html, "(\\ )"))
        {
            foreach (string part in Regex.Split(word, "(\\r\\n)"))
            {
                if (part.Length >= 7 && (part.Substring(0, 7).Equals("https:/") || part.Substring(0, 7).Equals("http://")))
                    result = result + "<link=\"URL:" + part + "\"><color=#FBC300>" + part + "</color></link>";
                else
                    result += part;
            }
        }
        return result;
    }

    /// <summary>
    /// The hauser flag is ignored; the level is printed as a plain integer.
    /// </summary>
    public static string ToDisplayedLevel(int level, bool hauser = true)
	{
		return level.ToString();
	}

	/// <summary>
	/// Wraps the text in a font tag that selects the "Hauser" font asset with its "Hauser-Glow"
	/// material.
	/// </summary>
	public static string ApplyHauserGlow(string s)
	{
		return "<font=\"Hauser\" material=\"Hauser-Glow\">" + s + "</font>";
	}
}

/*
 * Static helpers for Unix time, URL-escaping long strings, converting timestamps and snapping
 * scroll content to a target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AcuteUtils : MonoBehaviour
{
    public static long Timestamp { get { return new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds(); } }

    public static string EscapeDataLongString(string str)
    {
        // The string is escaped in 1000-character chunks whose results are joined in order.
        List<string> words = SplitString(str, 1000);

        string escapedStr = "";

        foreach(string word in words)
        {
            escapedStr += Uri.EscapeDataString(word);
        }

        return escapedStr;
    }

    public static List<string> SplitString(string str, int chunkSize)
    {
        List<string> arr = new List<string>();

        int n = str.Length;

        for (int i = 0; i < n; i += chunkSize)
        {
            // Only the last chunk is shortened: "abcdefg" with chunkSize 3 gives "abc", "def",
            // "g", and an empty string gives an empty list.
            if (i + chunkSize > n)
            {
                chunkSize = n - i;
            }

            arr.Add( str.Substring(i, chunkSize) );
        }

        return arr;
    }

    public static DateTime GetDateTimeFromTimestamp(int stamp)
    {
        DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // The stamp is seconds since the Unix epoch in UTC, converted to the machine's local time.
        result = result.AddSeconds(stamp).ToLocalTime();

        if (TimeZoneInfo.Local.IsDaylightSavingTime(result)) result.AddHours(1);

        return result;
    }

    public static Vector2 GetContentSnapPosTo(ScrollRect scroll, RectTransform target)
    {
        Canvas.ForceUpdateCanvases();

        Vector2 scrollPos = scroll.transform.InverseTransformPoint(scroll.content.position);
        Vector2 targetPos = scroll.transform.InverseTransformPoint(target.position);
        Vector2 diff = scrollPos - targetPos;
        // Both positions are in the scroll's local space, so placing the content at the difference
        // would put the target at that origin; the offset then shifts it by half the viewport
        // width and height.
        diff += new Vector2(scroll.viewport.rect.width / 2.0f, -scroll.viewport.rect.height / 2.0f);

        if (!scroll.horizontal)
        {
            // Axes that cannot scroll keep the content's current coordinate.
            diff.x = scrollPos.x;
        }
        if (!scroll.vertical)
        {
            diff.y = scrollPos.y;
        }

        return diff;
    }
}

// Day and night of Clint City: they alternate every DayInterval hours (UTC), the length set by the server ("dayTimeRange").
using System;
using UnityEngine;

public class DaytimeMng : MonoBehaviour
{
    public static DaytimeMng Instance;

    private string daytimeRange = "1";
    private int dayInterval = 1;

    public DaytimeMng()
    {
        Instance = this;
    }

    public string DaytimeRange
    {
        get { return daytimeRange; }
        set
        {
            daytimeRange = value;
            int hours;
            // A value that is not a whole number above zero still replaces the DaytimeRange text
            // but keeps the previous DayInterval. For example, "0" or "abc" after "3" leaves the
            // interval at 3 hours.
            if (int.TryParse(value, out hours) && hours > 0)
                dayInterval = hours;
        }
    }

    public int DayInterval
    {
        get { return dayInterval; }
    }

    public bool IsDay()
    {
        return IsDay(AcuteUtils.Timestamp);
    }

    public bool IsDay(long timestamp)
    {
        // The timestamp is taken in seconds and cut into blocks of DayInterval hours, counted from
        // each UTC midnight; even blocks are day. For example, with interval 1, 12600 s (03:30)
        // gives 12600 / 3600 = 3, which is odd, so it is night. With interval 5 the last block of
        // the day is block 4, which is day, and midnight starts again at block 0, also day.
        return (timestamp % 86400) / (dayInterval * 3600) % 2 == 0;
    }

    public bool IsHalloween()
    {
        return DateTime.UtcNow.Month == 10;
    }

    public bool IsChristmas()
    {
        return DateTime.UtcNow.Month == 12;
    }
}

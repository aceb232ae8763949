/*
 * Shows an in-game clock and switches day or night visuals, driven by real UTC time and by
 * DaytimeMng. On enable it forces the backgrounds to the current phase. A coroutine then refreshes
 * the clock text and rechecks the phase once per real second while the object is active. The clock
 * maps each DayInterval-hour slice of the UTC day onto twelve displayed hours, starting at 06:00
 * by day and 18:00 by night. Every visual reference except gameTimeText is optional.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameTimeDisplay : MonoBehaviour
{
    #region Variables
    [Header("Elements")]
    [SerializeField] private TextMeshProUGUI gameTimeText;
    [SerializeField] private Image daytimeImgBg;

    [Header("Home Background")]
    [SerializeField] private Image homeBgImg;
    [SerializeField] private GameObject metroBgGroup;

    [Header("Play Background")]
    [SerializeField] private GameObject playDaySky;
    [SerializeField] private GameObject playNightSky;
    [SerializeField] private Image playFarBgImg;

    [Header("Sprites")]
    [SerializeField] private Sprite dayBgSprite;
    [SerializeField] private Sprite nightBgSprite;
    [SerializeField] private Sprite metroDaySprite;
    [SerializeField] private Sprite metroNightSprite;

    [Header("Colors")]
    [SerializeField] private Color bgNightColor;
    [SerializeField] private Color playFarBgNightColor;

    /// <summary>
    /// The phase seen at the last background update; SetBg redraws only when IsDay differs from it.
    /// </summary>
    private bool previousCheckIsDay = false;
    private Coroutine setTimeCr = null;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        SetBg(true);

        Coroutines.SecureStart(SetTime(), ref setTimeCr);
    }

    protected void OnDisable()
    {
        Coroutines.SecureStop(ref setTimeCr);
    }
    #endregion
    
    #region Private
    private IEnumerator SetTime()
    {
        while (gameObject.activeSelf)
        {
            int h = System.DateTime.UtcNow.Hour;
            int m = System.DateTime.UtcNow.Minute;
            int s = System.DateTime.UtcNow.Second;

            int seconds = h * 3600 + m * 60 + s;
            // Example with DayInterval 2: UTC 13:30:00 is 48600 s, and 48600 mod 7200 = 5400.
            // Multiplying by 12 / 2 = 6 gives 32400 s, i.e. 9:00 into the twelve-hour span.
            // DayInterval must be non-zero, since the integer modulo would throw.
            int localSeconds = seconds % (DaytimeMng.Instance.DayInterval * 3600);
            float timeFactor = ((float)12) / DaytimeMng.Instance.DayInterval;
            int displayedSeconds = (int)(localSeconds * timeFactor);

            // The scaled value stays under 43200 seconds, so h is 0 to 11 here.
            h = displayedSeconds / 3600;
            m = (displayedSeconds % 3600) / 60;
            s = displayedSeconds % 60;

            if (DaytimeMng.Instance.IsDay())
            {
                // Day hours therefore run 6 to 17, so the 9:00 above shows as 15:00.
                h += 6;
            }
            else
            {
                h += 18;
                // Night hours 18 to 29 wrap to 18 to 23, then 0 to 5.
                if (h >= 24)
                    h -= 24;
            }

            SetFormattedTime(h, m, s);

            SetBg();

            // The realtime wait keeps the clock ticking when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(1);
        }
    }

    private void SetBg(bool force = false)
    {
        // force skips the change check, so the first call after enable paints the right phase even
        // when previousCheckIsDay already matches.
        if (force || previousCheckIsDay != DaytimeMng.Instance.IsDay())
        {
            if (DaytimeMng.Instance.IsDay())
            {
                if (null != playDaySky)
                    playDaySky.SetActive(true);

                if (null != playNightSky)
                    playNightSky.SetActive(false);

                if (null != playFarBgImg)
                    playFarBgImg.color = Color.white;

                if (null != daytimeImgBg)
                    daytimeImgBg.sprite = dayBgSprite;

                if (null != homeBgImg)
                    homeBgImg.color = Color.white;

                if (null != metroBgGroup)
                {
                    // Every Image under metroBgGroup, including one on the group object itself,
                    // gets the day sprite.
                    foreach (Image img in metroBgGroup.GetComponentsInChildren<Image>())
                    {
                        img.sprite = metroDaySprite;
                    }
                }
            }
            else
            {
                if (null != playDaySky)
                    playDaySky.SetActive(false);

                if (null != playNightSky)
                    playNightSky.SetActive(true);

                if (null != playFarBgImg)
                    playFarBgImg.color = playFarBgNightColor;

                if (null != daytimeImgBg)
                    daytimeImgBg.sprite = nightBgSprite;

                if (null != homeBgImg)
                    homeBgImg.color = bgNightColor;

                if (null != metroBgGroup)
                {
                    foreach (Image img in metroBgGroup.GetComponentsInChildren<Image>())
                    {
                        img.sprite = metroNightSprite;
                    }
                }
            }

            previousCheckIsDay = DaytimeMng.Instance.IsDay();
        }
    }

    /// <summary>
    /// Seconds are passed in, but only hours and minutes are shown, each padded to two digits: 9
    /// and 5 become "09:05".
    /// </summary>
    private void SetFormattedTime(int h, int m, int s)
    {
        string formattedTimeString = "";
        if (h >= 10)
        {
            formattedTimeString += h.ToString();
        }
        else
        {
            formattedTimeString += "0" + h.ToString();
        }
        formattedTimeString += ":";
        if (m >= 10)
        {
            formattedTimeString += m.ToString();
        }
        else
        {
            formattedTimeString += "0" + m.ToString();
        }
        gameTimeText.text = formattedTimeString;
    }
    #endregion
}

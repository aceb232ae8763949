/*
 * Shows the rewards calendar. Refresh rebuilds the day list, loads the background image and
 * recomputes the player's unclaimed-reward flag from the days returned by RewardsCalendarHandler.
 * When a day is still unavailable, a coroutine updates a countdown to the next daily refresh once
 * per real-time second. Otherwise the countdown is stopped and the text says all rewards are
 * available. The home and play views' notification markers are refreshed from the recomputed flag
 * whenever the home view is active.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewardsCalendarView : MonoBehaviour
{
    public static RewardsCalendarView Instance = default;
    public RewardsCalendarView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private Image bgImg = default;
    [SerializeField]
    private TextMeshProUGUI nextRewardTimerText = default;
    [SerializeField]
    private Transform daysLayout = default;
    [SerializeField]
    private GameObject dayPrefab = default;

    /// <summary>
    /// Set by Refresh's callback and read by NextRewardTimer on every tick.
    /// </summary>
    private bool hasNextReward;
    /// <summary>
    /// Taken from the client parameters' next daily refresh time, the same value for every
    /// unavailable day.
    /// </summary>
    private long nextRewardTimestamp;

    /// <summary>
    /// Handle passed by reference to Coroutines.SecureStart and SecureStop, so the timer can be
    /// started or stopped from later refreshes.
    /// </summary>
    private Coroutine nextRewardTimerCr;

    public void Show()
    {
        motionPopup.Show();
        Refresh();
    }

    public void Refresh()
    {
        ClearDays();
        // Background image URL comes from the client parameters each time the calendar refreshes.
        ImageAPI.LoadImage(gameObject, GameMng.Instance.ClientParameters.AdventCalendarBackgroundURL, bgImg, null, true);
        // Cleared before the request and set back to true in the callback if any day is available
        // but unclaimed.
        PlayerMng.Instance.HasAdventUnclaimedRewards = false;

        RewardsCalendarHandler.GetCalendar(days =>
        {
            // Reset per response so a calendar with every day available ends with no countdown.
            hasNextReward = false;
            foreach (var day in days)
            {
                Instantiate(dayPrefab, daysLayout, false).GetComponent<RewardsCalendarDayPrefab>().SetDay(day);

                if(day.Available && !day.Claimed)
                {
                    PlayerMng.Instance.HasAdventUnclaimedRewards = true;
                }

                // Any unavailable day means a reward is still to come, which switches the
                // countdown on.
                if(!day.Available)
                {
                    hasNextReward = true;
                    nextRewardTimestamp = GameMng.Instance.ClientParameters.TimestampNextDailyRefresh;
                }
            }

            // Both notification markers are refreshed only while the home view is active and
            // enabled.
            if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
            {
                HomeScene.Instance.HomeView.RefreshAdventCalendarNotification();
                HomeScene.Instance.PlayView.RefreshAdventCalendarNotification();
            }

            if (hasNextReward)
            {
                Coroutines.SecureStart(NextRewardTimer(), ref nextRewardTimerCr);
            }
            else
            {
                Coroutines.SecureStop(ref nextRewardTimerCr);
                nextRewardTimerText.text = T._($"All rewards are available");
            }
        });
    }

    private void ClearDays()
    {
        foreach (Transform child in daysLayout)
        {
            Destroy(child.gameObject);
        }
    }

    public void Hide()
    {
        // ClearDays is handed to the popup's Hide instead of being called immediately.
        motionPopup.Hide(ClearDays);
    }

    private IEnumerator NextRewardTimer()
    {
        // Ends once the component is destroyed or its object is deactivated; Unity's null check
        // covers destroyed objects.
        while (this != null && gameObject != null && gameObject.activeSelf)
        {
            if(hasNextReward)
            {
                // Once the refresh time has passed, "-" is shown in place of a timer until the
                // next Refresh.
                if(nextRewardTimestamp > AcuteUtils.Timestamp )
                {
                    nextRewardTimerText.text = T._("Next reward available in {0}", new object[] { nextRewardTimestamp.GetTimerTextFromTimestamp(true, -1, true) });
                }
                else
                {
                    nextRewardTimerText.text = T._("Next reward available in {0}", new object[] { "-" });
                }
            }
            else
            {
                nextRewardTimerText.text = T._($"All rewards are available");
            }

            // Real-time wait, so the countdown keeps ticking when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(1f);
        }
    }
}

/*
 * Shows the matchmaking queue banner. SetMatchmaking parses queue info from an
 * underscore-separated string and starts a once-per-second elapsed-time coroutine that runs while
 * the matchmaking manager reports the player in queue. Show and Hide slide the banner in and out
 * through a single tracked tween, and the cancel paths stop the timer and display a stopping
 * state.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MatchmakingView : MonoBehaviour
{
    public static MatchmakingView Instance;

    [Header("Deck button")]
    [SerializeField]
    private Button deckBtn;

    [Header("Timer")]
    [SerializeField]
    private RectTransform matchmakingGroup;
    [SerializeField]
    private TextMeshProUGUI gamemodeTxt;
    [SerializeField]
    private TextMeshProUGUI timerTxt;

    private int gamemodeID;
    private int startingTimestamp;
    private int estimatedTimeRemaining;
    private Coroutine refreshTimerCr;

    /// <summary>
    /// Id of the running slide tween, or -1 when none; each tween's completion callback clears it.
    /// </summary>
    private int tweenID = -1;

    public MatchmakingView()
    {
        Instance = this;
    }

    public void SetMatchmaking(string rawInfos)
    {
        if (MatchmakingMng.Instance.InQueue == false)
        {
            MatchmakingMng.Instance.SetInQueue(true);
        }

        // Expects three underscore-separated integers: mode id, queue start in Unix seconds and
        // estimated seconds remaining; "2_1000_90" gives mode 2, start 998 and estimate 90.
        string[] infos = rawInfos.Split('_');

        gamemodeID = int.Parse(infos[0]);
        startingTimestamp = int.Parse(infos[1]) - 2;
        estimatedTimeRemaining = int.Parse(infos[2]);

        gamemodeTxt.text = ModesConfig.GetModeName(gamemodeID);

        // Deck changes are blocked in team draft mode.
        deckBtn.interactable = gamemodeID != ModesConfig.TEAM_DRAFT;

        Coroutines.SecureStart(RefreshTimer(), ref refreshTimerCr);
    }

    public void ShowMatchmakingView()
    {
        gameObject.SetActive(true);

        matchmakingGroup.anchoredPosition = new Vector2(-1500.0f, 50.0f);

        // Cancelling first keeps an in-flight hide from completing and deactivating the object
        // after this show.
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }

        tweenID = TweenUtils.MoveAnchoredX(matchmakingGroup, 50.0f, .25f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => { tweenID = -1;}).id;
    }

    public void HideMatchmakingView()
    {
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }

        tweenID = TweenUtils.MoveAnchoredX(matchmakingGroup, -1500.0f, .25f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => { tweenID = -1; gameObject.SetActive(false); }).id;
    }

    private IEnumerator RefreshTimer()
    {
        TimeSpan estT = TimeSpan.FromSeconds(estimatedTimeRemaining);
        string estimatedFormatted = " <size=24>(--:-- " + T._("estimated") + ")</size>";
        // A positive estimate is formatted as mm:ss, so 75 seconds becomes 01:15; otherwise the
        // placeholder text stays.
        if (estimatedTimeRemaining > 0)
        {
            estimatedFormatted = " <size=24>(" + (estT.Minutes < 10 ? "0" + estT.Minutes.ToString() : estT.Minutes.ToString()) + ":" + (estT.Seconds < 10 ? "0" + estT.Seconds.ToString() : estT.Seconds.ToString()) + " " + T._("estimated") + ")</size>"; 
        }

        estT = TimeSpan.FromSeconds((new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds() - startingTimestamp));

        // A start time in the future is clamped to zero elapsed by adding back its absolute value.
        if (estT.TotalSeconds < 0)
        {
            estT = estT.Add(TimeSpan.FromSeconds(estT.TotalSeconds * -1));
        }

        while (MatchmakingMng.Instance.InQueue)
        {
            // Once more than 600 seconds (10 minutes) have elapsed in queue, the search is
            // abandoned and the player is told to retry.
            if (estT.TotalSeconds > 10 * 60)
            {
                GenericPopupView.Instance.Show(T._("Oh no!"), T._("No challenger has been found, please try again!"));
                MatchmakingMng.Instance.StopMatchmaking();
                yield break;
            }
            timerTxt.text = (estT.Minutes < 10 ? "0" + estT.Minutes.ToString() : estT.Minutes.ToString()) + ":" + (estT.Seconds < 10 ? "0" + estT.Seconds.ToString() : estT.Seconds.ToString()) + estimatedFormatted;

            // The realtime wait keeps counting while time scale is paused; elapsed time then
            // advances locally by one second per loop rather than rereading the clock.
            yield return new WaitForSecondsRealtime(1.0f);
            estT = estT.Add(TimeSpan.FromSeconds(1.0f));
        }
    }

    public void OnCancelMatchmaking()
    {
        Coroutines.SecureStop(ref refreshTimerCr);
        gamemodeTxt.SetText(T._("Stopping..."));
        timerTxt.SetText("--:--");
        MatchmakingMng.Instance.StopMatchmaking();
    }

    /// <summary>
    /// Shows the banner already in the stopping state without asking the manager to stop again.
    /// </summary>
    public void ShowAsCancelingMM()
    {
        ShowMatchmakingView();
        Coroutines.SecureStop(ref refreshTimerCr);
        gamemodeTxt.SetText(T._("Stopping..."));
        timerTxt.SetText("--:--");
    }

    public void OnDeckMatchmaking()
    {
        DeckInMatchmakingView.Instance.Show();
    }
}

/*
 * Drives the battle's top bar. SetRound slides the bar in and plays the round-number intro, and
 * LaunchTimer runs a countdown that redraws the clock through ShowTime once per real second.
 * ShowRoundOnly shows the bar with a blank clock, and HideTimer stops the countdown and slides the
 * bar away. LaunchTimer and HideTimer share the countdown coroutine through timeClockCr. When the
 * countdown runs out, it asks StatusHandler for a status update.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TimerUI : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField]
    GameObject timerSubGroup;
    [SerializeField]
    TextMeshProUGUI roundText;
    public TextMeshProUGUI RoundText { get { return roundText; } }
    [SerializeField]
    TextMeshProUGUI timerText;
    [SerializeField]
    GameObject roundGroup;
    [Header("Colors")]
    [SerializeField]
    Color yellowColor;
    [SerializeField]
    Color redColor;
    Coroutine timeClockCr = null;

    public void SetRound(int round)
    {
        Vector3 roundBasePos = roundGroup.transform.localPosition;
        Vector3 roundBaseScale = roundGroup.transform.localScale;
        timerSubGroup.SetActive(true);
        timerSubGroup.transform.localPosition = new Vector3(-2000, 0, 0);
        LeanTween.moveLocalX(timerSubGroup, 0, 0.33f).setEase(LeanTweenType.easeOutQuint);
        roundText.text = round.ToString();
        FightFXsUI.Instance.ArenaLightsOff(false);
        roundGroup.SetActive(false);

        // Timeline from the call, in seconds: the bar finishes sliding in at 0.33. At 0.25 the
        // round group appears at the world origin and grows from zero to 5x its base scale by
        // 0.75. A sound plays, then from 1.25 the group grows to 20x while its texts fade out by
        // 1.55. At 1.75 it returns to the base position and scale captured above, with its texts
        // faded back in.
        LeanTween.delayedCall(0.25f, () =>
        {
            roundGroup.SetActive(true);
            roundGroup.transform.position = Vector3.zero;
            roundGroup.transform.localScale = Vector3.zero;
            LeanTween.scale(roundGroup, roundBaseScale * 5, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
            {
                SoundMng.Instance.PlaySFX("new_round_*");
                LeanTween.delayedCall(0.5f, () =>
                   {
                       LeanTween.scale(roundGroup, roundBaseScale * 20, 0.3f).setEase(LeanTweenType.easeInOutSine);
                       foreach (var text in roundGroup.GetComponentsInChildren<TextMeshProUGUI>())
                       {
                           TweenUtils.AlphaText(text, 0, 0.3f);
                       }
                   });
            });

            LeanTween.delayedCall(1.5f, () =>
            {
                roundGroup.transform.localPosition = roundBasePos;
                roundGroup.transform.localScale = Vector3.zero;
                LeanTween.scale(roundGroup, roundBaseScale, 0.3f).setEase(LeanTweenType.easeOutBack);
                foreach (var text in roundGroup.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    TweenUtils.AlphaText(text, 1, 0.15f);
                }
            });
        });

        LeanTween.delayedCall(1.5f, () => { FightFXsUI.Instance.ArenaLightsOn(); });
    }

    public void HideTimer()
    {
        Coroutines.SecureStop(ref timeClockCr);
        LeanTween.moveLocalX(timerSubGroup, -2000, 0.33f).setEase(LeanTweenType.easeInQuint).setOnComplete(() =>
        {
            timerSubGroup.SetActive(false);
        });
    }

    public void ShowRoundOnly()
    {
        timerSubGroup.SetActive(true);
        timerSubGroup.transform.localPosition = new Vector3(-2000, 0, 0);
        LeanTween.moveLocalX(timerSubGroup, 0, 0.33f).setEase(LeanTweenType.easeOutQuint);
        timerText.text = "--:--";
    }

    public void LaunchTimer(int seconds)
    {
        Coroutines.SecureStart(TimeClock(seconds), ref timeClockCr);
    }

    IEnumerator TimeClock(int seconds)
    {
        // When time is counted on every tick, the loop runs seconds+1 ticks: for 3 it shows 3, 2,
        // 1 and 0, then exits at -1. It also exits early if the component is destroyed or its
        // object leaves the active hierarchy. WaitForSecondsRealtime ignores Time.timeScale.
        while (this != null && gameObject != null && gameObject.activeInHierarchy && seconds >= 0)
        {
            ShowTime(seconds);
            yield return new WaitForSecondsRealtime(1);
            // Time is only taken off outside team battles, or when the team battle's turn ID
            // matches the current battle's ID. Otherwise the same value is drawn again next
            // second, so the clock holds still.
            if (BattleMng.Instance.CurrentBattle == null || !BattleMng.Instance.CurrentBattle.IsTeamBattle
            || TeamBattleMng.Instance.CurrentTeam == null || TeamBattleMng.Instance.CurrentTeam.TeamBattle == null
            || TeamBattleMng.Instance.CurrentTeam.TeamBattle.BattleTurnID == BattleMng.Instance.CurrentBattle.ID)
                seconds--;
        }
        // This is true after a normal run-out, where seconds is -1, but not when the loop stopped
        // early with time left. Only an expired clock triggers the status request.
        if (seconds <= 0 && seconds > -100000)
        {
            seconds -= 20000;
            StatusHandler.GetStatusNow();
        }
    }

    void ShowTime(int s)
    {
        string txt = "";
        // Example: s = 95 gives minutes 1 and seconds 35, drawn as 01:35. Leading zeros are added
        // by hand for values under 10.
        int minutes = s / 60;
        int seconds = s - minutes * 60;

        if (minutes < 10)
            txt += "0";
        txt += minutes + ":";
        if (seconds < 10)
            txt += "0";
        txt += seconds;

        timerText.text = txt;
        timerText.color = (s <= 30 ? redColor : yellowColor);
        // At 30 seconds or less the text grows by 2% for each second below 30: 1.0 at 30, 1.4 at
        // 10, 1.6 at 0. Above 30 the scale is written back to one only when it differs.
        if (s <= 30)
            timerText.transform.localScale = Vector3.one * (1 + 0.02f * (30 - s));
        else if (timerText.transform.localScale != Vector3.one)
            timerText.transform.localScale = Vector3.one;

        // Warning sounds play only on the player's turn during the play_card step: once each at
        // 30, 20 and 10, and on every tick from 5 down.
        if (BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.IsPlayerTurn()
        && BattleScene.Instance != null && BattleScene.Instance.CurrentStep.Equals("play_card"))
        {
            if (s == 30 || s == 20 || s == 10)
                SoundMng.Instance.PlaySFX("timer_low");
            else if (s <= 5)
                SoundMng.Instance.PlaySFX("timer_5seconds");
        }
    }
}

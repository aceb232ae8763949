/*
 * Drives the team battle lobby popup. Refresh reads the current team from TeamBattleMng and the
 * local player from PlayerMng, then decides which player slots, ready controls, matchmaking
 * buttons and status line are visible. Button handlers play a click sound and forward to
 * TeamBattleHandler, with callbacks that update the team or hide a button. SetMatchmaking parses a
 * server string and starts RefreshTimer, which rewrites statusText once per real-time second.
 * refreshTimerCr is the shared handle: StopMatchmaking, ShowAsCancelingMM and OnDisable stop it
 * before status text is set another way, and Refresh leaves the text alone while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamBattleMatchmakingView : MonoBehaviour
{
    [Header("Emotes")]
    [SerializeField] TeamEmotesUI teamEmotesUI = default;
    public TeamEmotesUI TeamEmotesUI => teamEmotesUI;

    [Header("Players")]
    [SerializeField] PlayerInRoomPrefab firstPlayer = default;
    [SerializeField] GameObject firstPlayerReadyButton = default, firstPlayerReadyIcon = default, firstPlayerNotReadyIcon = default;
    [SerializeField] PlayerInRoomPrefab secondPlayer = default;
    [SerializeField] GameObject secondPlayerReadyButton = default, secondPlayerReadyIcon = default, secondPlayerNotReadyIcon = default;
    [SerializeField] GameObject firstAnonymousPlayer = default, secondAnonymousPlayer = default;

    [Header("Team Battle Matchmaking")]
    [SerializeField] GameObject inviteSlot = default;
    [SerializeField] GameObject matchmakingButton = default;
    [SerializeField] GameObject stopMatchmakingButton = default;

    [SerializeField] TextMeshProUGUI statusText = default;
    /// <summary>
    /// Expected wait in seconds, read by RefreshTimer; zero or less shows "--:--" instead of a
    /// time.
    /// </summary>
    long estimatedTimeRemaining = default;
    /// <summary>
    /// Unix seconds used as the start of the elapsed count, already reduced by 2 in SetMatchmaking.
    /// </summary>
    long startingTimestamp = default;

    public static TeamBattleMatchmakingView Instance = default;

    [SerializeField] MotionPopup motionPopup = default;

    /// <summary>
    /// Handle of the running RefreshTimer; Refresh treats null as "no live timer".
    /// </summary>
    Coroutine refreshTimerCr = default;

    /// <summary>
    /// Assigns the static Instance so callers reach the view through
    /// TeamBattleMatchmakingView.Instance; the last constructed instance replaces any earlier one.
    /// </summary>
    public TeamBattleMatchmakingView()
    {
        Instance = this;
    }

    protected void OnDisable()
    {
        Coroutines.SecureStop(ref refreshTimerCr);
    }

    public void Show()
    {
        motionPopup.Show();

        Refresh();
    }

    /// <summary>
    /// Safe to call whenever team state changes. Player slots, ready controls and matchmaking
    /// controls are decided in three separate passes over TeamBattleMng.Instance.CurrentTeam.
    /// </summary>
    public void Refresh()
    {
        // With no team, the first slot shows the local player.
        if (TeamBattleMng.Instance.CurrentTeam == null)
        {
            firstPlayer.SetPlayer(PlayerMng.Instance.Player, 0, ModesConfig.TEAM_DRAFT, true);
            firstAnonymousPlayer.SetActive(false);
        }
        else if (TeamBattleMng.Instance.CurrentTeam.IsManualTeam || TeamBattleMng.Instance.CurrentTeam.Players[0].ID == PlayerMng.Instance.Player.ID)
        {
            // A player's identity is shown only when the team was formed manually or the local
            // player owns this slot; otherwise an anonymous placeholder hides the matched partner.
            firstPlayer.gameObject.SetActive(true);
            firstPlayer.SetPlayer(TeamBattleMng.Instance.CurrentTeam.Players[0], 0, ModesConfig.TEAM_DRAFT, true);
            firstAnonymousPlayer.SetActive(false);
        }
        else
        {
            firstPlayer.gameObject.SetActive(false);
            firstAnonymousPlayer.SetActive(true);
        }

        // No team or a single member: the invite slot appears, and both slots show not-ready icons
        // without a ready button.
        if (TeamBattleMng.Instance.CurrentTeam == null || TeamBattleMng.Instance.CurrentTeam.Players.Count <= 1)
        {
            secondPlayer.gameObject.SetActive(false);
            secondAnonymousPlayer.SetActive(false);
            inviteSlot.SetActive(true);

            firstPlayerReadyButton.SetActive(false);
            firstPlayerReadyIcon.SetActive(false);
            firstPlayerNotReadyIcon.SetActive(true);

            secondPlayerReadyButton.SetActive(false);
            secondPlayerReadyIcon.SetActive(false);
            secondPlayerNotReadyIcon.SetActive(true);
        }
        else
        {
            inviteSlot.SetActive(false);

            // Same visibility rule as the first slot, applied to Players[1].
            if (TeamBattleMng.Instance.CurrentTeam.IsManualTeam || TeamBattleMng.Instance.CurrentTeam.Players[1].ID == PlayerMng.Instance.Player.ID)
            {
                secondPlayer.gameObject.SetActive(true);
                secondPlayer.SetPlayer(TeamBattleMng.Instance.CurrentTeam.Players[1], 0, ModesConfig.TEAM_DRAFT, true);
                secondAnonymousPlayer.SetActive(false);
            }
            else
            {
                secondPlayer.gameObject.SetActive(false);
                secondAnonymousPlayer.SetActive(true);
            }

            if (TeamBattleMng.Instance.CurrentTeam.Players[0].IsReady)
            {
                firstPlayerReadyIcon.SetActive(true);
                firstPlayerNotReadyIcon.SetActive(false);
                firstPlayerReadyButton.SetActive(false);
            }
            else
            {
                firstPlayerReadyIcon.SetActive(false);
                // Only the local player gets a ready button, on their own slot. The other slot
                // shows the not-ready icon instead, which relies on reading activeSelf right after
                // it was set.
                firstPlayerReadyButton.SetActive(TeamBattleMng.Instance.CurrentTeam.Players[0].ID == PlayerMng.Instance.Player.ID);
                firstPlayerNotReadyIcon.SetActive(!firstPlayerReadyButton.activeSelf);
            }

            if (TeamBattleMng.Instance.CurrentTeam.Players[1].IsReady)
            {
                secondPlayerReadyIcon.SetActive(true);
                secondPlayerNotReadyIcon.SetActive(false);
                secondPlayerReadyButton.SetActive(false);
            }
            else
            {
                secondPlayerReadyIcon.SetActive(false);
                secondPlayerReadyButton.SetActive(TeamBattleMng.Instance.CurrentTeam.Players[1].ID == PlayerMng.Instance.Player.ID);
                secondPlayerNotReadyIcon.SetActive(!secondPlayerReadyButton.activeSelf);
            }
        }

        // Matchmaking controls only appear once a team exists and every member is ready.
        if (TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.IsEveryoneReady())
        {
            if (TeamBattleMng.Instance.IsInMatchmaking)
            {
                // While the timer coroutine runs it owns statusText, so the static text is written
                // only when no timer is active.
                if(refreshTimerCr == null)
                    statusText.text = T._("Searching opponents");

                matchmakingButton.SetActive(false);
                // Only the leader of a manual team may cancel the search.
                stopMatchmakingButton.SetActive(TeamBattleMng.Instance.CurrentTeam.IsManualTeam && TeamBattleMng.Instance.CurrentTeam.IsPlayerLeader());
            }
            else
            {
                if (TeamBattleMng.Instance.CurrentTeam.IsManualTeam)
                {
                    // The leader sees an empty status because the start button is offered to them
                    // instead.
                    statusText.text = TeamBattleMng.Instance.CurrentTeam.IsPlayerLeader() ? "" : T._("Waiting for the Team Leader to start matchmaking");

                    matchmakingButton.SetActive(TeamBattleMng.Instance.CurrentTeam != null &&
                        TeamBattleMng.Instance.CurrentTeam.Players.Count > 1 &&
                        TeamBattleMng.Instance.CurrentTeam.IsPlayerLeader());
                    stopMatchmakingButton.SetActive(false);
                }
                else
                {
                    // A non-manual ready team is offered no start button; the status reads as
                    // connecting.
                    statusText.text = T._("Connecting to matchmaking servers...");
                    matchmakingButton.SetActive(false);
                    stopMatchmakingButton.SetActive(false);
                }
            }
        }
        else
        {
            statusText.text = T._("Waiting until everyone is ready...");
            matchmakingButton.SetActive(false);
            stopMatchmakingButton.SetActive(false);
        }
    }

    public void OnInviteFriend()
    {
        TeamBattleInviteView.Instance.Show();
    }

    public void OnReady()
    {
        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        // The server reply is passed to UpdateTeam so the local team state carries the new ready
        // flag.
        TeamBattleHandler.SetReady(data =>
        {
            TeamBattleMng.Instance.UpdateTeam(data);
        });
    }

    public void OnStartMatchmaking()
    {
        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        // The start button is hidden in the callback, once the handler reports back.
        TeamBattleHandler.StartFindingOpponents(() => { matchmakingButton.SetActive(false); });
    }

    public void OnStopMatchmaking()
    {
        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        TeamBattleHandler.StopFindingOpponents(null);
    }

    public void LeaveTeam()
    {
        // Without a team there is nothing to leave, so the popup just closes.
        if(TeamBattleMng.Instance.CurrentTeam == null)
        {
            Hide();
            return;
        }

        // A manual team cannot be left during matchmaking; otherwise a confirmation runs
        // DeleteOrLeaveTeam. For a non-manual team, confirming calls StopFindingOpponents instead.
        if (TeamBattleMng.Instance.CurrentTeam.IsManualTeam)
        {
            if (TeamBattleMng.Instance.IsInMatchmaking)
                GenericPopupView.Instance.Show(T._("Wait!"), T._("Can't leave a team while in matchmaking"));
            else
                GenericPopupView.Instance.Show(T._("Wait!"), T._("Do you really want to leave your team?"), () => TeamBattleHandler.DeleteOrLeaveTeam(null), null);
        }
        else
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Do you really want to leave your team?"), () => TeamBattleHandler.StopFindingOpponents(null), null);
    }

    public void Hide()
    {
        motionPopup.Hide(null);
    }

    public void SetMatchmaking(string rawInfos)
    {
        // rawInfos is '_'-separated: index 1 is the start in Unix seconds and index 2 the estimate
        // in seconds. Fewer than three parts, or non-numeric values, throw here. For example,
        // "x_1000_90" gives startingTimestamp 998 and an estimate of 90.
        string[] infos = rawInfos.Split('_');

        startingTimestamp = System.Int32.Parse(infos[1]) - 2;
        estimatedTimeRemaining = System.Int32.Parse(infos[2]);

        Coroutines.SecureStart(RefreshTimer(), ref refreshTimerCr);
    }

    /// <summary>
    /// Stops the timer and restores the status text Refresh would choose, without touching any
    /// buttons.
    /// </summary>
    public void StopMatchmaking()
    {
        Coroutines.SecureStop(ref refreshTimerCr);

        if (TeamBattleMng.Instance.CurrentTeam == null)
            return;

        if (TeamBattleMng.Instance.CurrentTeam.IsEveryoneReady())
        {
            if (TeamBattleMng.Instance.IsInMatchmaking)
            {
                statusText.text = T._("Searching opponents");
            }
            else
            {
                if (TeamBattleMng.Instance.CurrentTeam.IsManualTeam)
                {
                    statusText.text = TeamBattleMng.Instance.CurrentTeam.IsPlayerLeader() ? "" : T._("Waiting for the Team Leader to start matchmaking");
                }
                else
                {
                    statusText.text = T._("Connecting to matchmaking servers...");
                }
            }
        }
        else
        {
            statusText.text = T._("Waiting until everyone is ready...");
        }
    }

    /// <summary>
    /// The timer is stopped first so its next tick does not overwrite "Stopping..." while the
    /// cancel is pending.
    /// </summary>
    public void ShowAsCancelingMM()
    {
        Coroutines.SecureStop(ref refreshTimerCr);

        if (TeamBattleMng.Instance.CurrentTeam == null)
        {
            return;
        }

        statusText.text = T._("Stopping...");
    }

    IEnumerator RefreshTimer()
    {
        System.TimeSpan estT = System.TimeSpan.FromSeconds(estimatedTimeRemaining);
        // The estimate suffix is built once per timer run and uses a TextMeshPro size tag.
        string estimatedFormatted = " <size=24>(--:-- " + T._("estimated") + ")</size>";

        if (estimatedTimeRemaining > 0)
        {
            // An estimate of 90 gives "01:30". Only the Minutes and Seconds components are used,
            // so 3700 seconds shows "01:40".
            estimatedFormatted = " <size=24>(" + (estT.Minutes < 10 ? "0" + estT.Minutes.ToString() : estT.Minutes.ToString()) + ":" + (estT.Seconds < 10 ? "0" + estT.Seconds.ToString() : estT.Seconds.ToString()) + " " + T._("estimated") + ")</size>";
        }

        // Elapsed time is now minus startingTimestamp; with a start of 998 and a current time of
        // 1010, the display begins at 00:12.
        estT = System.TimeSpan.FromSeconds(System.DateTimeOffset.UtcNow.ToUniversalTime().ToUnixTimeSeconds() - startingTimestamp);

        // If the local clock is behind the start, adding the negated total seconds brings the
        // elapsed time back to zero.
        if(estT.TotalSeconds < 0)
            estT = estT.Add(System.TimeSpan.FromSeconds(estT.TotalSeconds * -1));

        // Runs until stopped through refreshTimerCr. After the first read, it adds one second per
        // tick rather than re-reading the clock.
        while (true)
        {
            statusText.text = T._("Searching opponents") + " : " + (estT.Minutes < 10 ? "0" + estT.Minutes.ToString() : estT.Minutes.ToString()) + ":" + (estT.Seconds < 10 ? "0" + estT.Seconds.ToString() : estT.Seconds.ToString()) + estimatedFormatted;

            // Real-time waiting keeps the count ticking even if Time.timeScale changes.
            yield return new WaitForSecondsRealtime(1f);

            estT = estT.Add(System.TimeSpan.FromSeconds(1));
        }
    }
}

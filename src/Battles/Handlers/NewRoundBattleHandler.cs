/*
 * Advances the local battle by one round and rebuilds the battle scene for it. Process increments
 * LocalRound, shows the ash-cloud countdown, plays at most one pending ability dialog and forces a
 * status refresh. If no battle is loaded, Process instead re-requests status and calls itself
 * again, up to five times. OnBattleRefresh sets the arena or music, resumes the round timer and
 * starts tutorial steps. It also schedules team-battle ability popups two seconds apart and swaps
 * cards whose ID changed. After the popups it refreshes both player panels and moves the scene to
 * card play.
 */
using System;
using System.Linq;
using UnityEngine;

public class NewRoundBattleHandler
{
    /// <summary>
    /// Counts consecutive status retries made while CurrentBattle is null. It is static, so it
    /// persists across calls until it is reset after the fifth failure or by OnBattleRefresh.
    /// </summary>
    private static int initNullBattleTries;

    public static void Process()
    {
        if (BattleMng.Instance.CurrentBattle == null)
        {
            // Each retry requests status and re-enters Process from the callback. Counter values 0
            // to 4 retry; at 5 the error popup is shown instead.
            if (initNullBattleTries < 5)
            {
                initNullBattleTries++;
                StatusHandler.SendGetStatus(() => { Process(); });
                return;
            }

            // Reset here so a later battle gets its own five retries.
            initNullBattleTries = 0;
            GenericPopupView.Instance.Show(T._("Error"),
                T._("An error occured while initiliazing the fight, please restart your application"));
            ScenesMng.Instance.ShowHome();
            return;
        }

        // Incremented before the ash-cloud check, so the countdown below uses the new round
        // number.
        BattleMng.Instance.CurrentBattle.LocalRound++;

        if (BattleMng.Instance.MaxRound() < 4)
        {
            // Rounds left including the current one. With MaxRound 3 and LocalRound just raised to
            // 2: 3 - (2 - 1) = 2, which shows "+2 rounds left". At LocalRound 3 the value is 1 and
            // the last-round message is shown.
            int lastRoundCount = BattleMng.Instance.MaxRound() - (BattleMng.Instance.CurrentBattle.LocalRound - 1);

            if (lastRoundCount <= 1)
            {
                BattleScene.Instance.ShowWeatherFeedback(T._("THE ASH CLOUDS ARE HERE, LAST ROUND",
                    BattleMng.Instance.CurrentBattle.BattleWeather.Value));
            }
            else
            {
                BattleScene.Instance.ShowWeatherFeedback(T._("THE ASH CLOUDS ARE COMING, +{0} ROUNDS LEFT",
                    lastRoundCount));
            }
        }

        //Show progressed missions
        MissionsProgressMng.Instance.ShowNextProgressedMission();

        //Ability dialogs
        while (BattleScene.Instance.Dialogs.Count > 0)
        {
            // Dialogs are consumed from the front. Already-played ones are dropped silently, and
            // the loop stops after the first unplayed one, so each call plays at most one dialog
            // and leaves the rest queued.
            if (BattleMng.Instance.AlreadyPlayedDialogs.Contains(BattleScene.Instance.Dialogs[0].ID))
            {
                BattleScene.Instance.Dialogs.RemoveAt(0);
            }
            else
            {
                FightFXsUI.Instance.PlayDialog(BattleScene.Instance.Dialogs[0]);
                BattleScene.Instance.Dialogs.RemoveAt(0);
                break;
            }
        }

        if (BattleMng.Instance.CurrentBattle.IsExtraRound())
        {
            StatusHandler.ForceStatusInBattle();
            return;
        }

        StatusHandler.ForceStatusInBattle();
    }

    public static void OnBattleRefresh()
    {
        initNullBattleTries = 0;

        if (BattleMng.Instance.CurrentBattle != null)
        {
            BattleMng.Instance.CurrentBattle.CheckCurrentCourage();
        }

        // For an extra round the arena shrinks over 0.5 s. After the same 0.5 s its first child is
        // destroyed, the Genesis_Round prefab is instantiated in its place, and the arena scales
        // back up.
        if (BattleMng.Instance.CurrentBattle.IsExtraRound())
        {
            SoundMng.Instance.PlaySFX("genesis_round");
            LeanTween.scale(BattleScene.Instance.ArenaLayout.gameObject, Vector3.zero, 0.5f);

            // Loaded before the delayed call, so the callback only has to instantiate it.
            var genesisArena = Resources.Load<GameObject>("PVP/Environments/Genesis_Round");
            LeanTween.delayedCall(0.5f, () =>
            {
                UnityEngine.Object.Destroy(BattleScene.Instance.ArenaLayout.GetChild(0).gameObject);
                UnityEngine.Object.Instantiate(genesisArena, BattleScene.Instance.ArenaLayout);
                LeanTween.scale(BattleScene.Instance.ArenaLayout.gameObject, Vector3.one, 0.5f);
            });
        }
        else if (BattleMng.Instance.CurrentBattle.IsTeamBattle)
        {
            // Team battles switch to the ending crowd track on round 4.
            if (BattleMng.Instance.CurrentBattle.LocalRound == 4)
                SoundMng.Instance.PlayMusic("teambattles_crowdend", true);
            else
                SoundMng.Instance.PlayMusic("teambattles_crowd", true);
        }
        else
        {
            // The track name is built from the battle ID modulo 8 and the round. For example, ID
            // 21 in round 2 gives "round_Type5_Round2".
            SoundMng.Instance.PlayMusic("round_Type" + (BattleMng.Instance.CurrentBattle.ID % 8) + "_Round" +
                                        BattleMng.Instance.CurrentBattle.LocalRound, false, true, true);
        }

        BattleScene.Instance.TimerUI.SetRound(BattleMng.Instance.CurrentBattle.LocalRound);
        // The timer starts from the remaining time, so a refresh in the middle of a round resumes
        // it rather than restarting it.
        BattleScene.Instance.TimerUI.LaunchTimer(BattleMng.Instance.CurrentBattle.RoundTotalTime -
                                                 BattleMng.Instance.CurrentBattle.RoundElapsedTime);
                                                 
        // Battle tutorial dialogs take precedence over the first-tutorial flow, and they only
        // start on round 1.
        if (BattleMng.Instance.CurrentBattle.TutorialDialogs != null && BattleMng.Instance.CurrentBattle.TutorialDialogs.Count > 0 
            && BattleMng.Instance.CurrentBattle.LocalRound == 1)
        {
            BattleScene.Instance.TutorialBtn.SetActive(true);
            BattleScene.Instance.OnTutorial();
        }
        else if (BattleMng.Instance.IsFirstTutorial())
        {
            if (BattleMng.Instance.CurrentBattle.LocalRound == 1)
            {
                BattleScene.Instance.ForfeitBtn.SetActive(false);
                BattleScene.Instance.OnFirstTutorial();
            }
            else if (BattleMng.Instance.CurrentBattle.LocalRound == 4)
            {
                BattleScene.Instance.OnFirstTutorialRound4();
            }
        }

        // Counts the player-side team ability popups scheduled. Each one starts 2 s after the
        // previous, so three effects appear at 0, 2 and 4 s.
        int delay = 0;

        if (BattleMng.Instance.CurrentBattle.Player.TeamBattleEffects != null)
        {
            foreach (var tBAD in BattleMng.Instance.CurrentBattle.Player.TeamBattleEffects)
            {
                // Only effects addressed to this player's own ID are shown.
                if (tBAD.ToPlayerID == BattleMng.Instance.CurrentBattle.Player.ID)
                {
                    LeanTween.delayedCall(2 * delay,
                        () => { BattleScene.Instance.TeamMateInBattleUI.ShowTeamBattleAbility(tBAD); });
                    delay += 1;
                }
            }
        }

        int delayOpponent = 0;
        if (BattleMng.Instance.CurrentBattle.Opponent.TeamBattleEffects != null)
        {
            foreach (var tBAD in BattleMng.Instance.CurrentBattle.Opponent.TeamBattleEffects)
            {
                if (tBAD.ToPlayerID == BattleMng.Instance.CurrentBattle.Opponent.ID)
                {
                    LeanTween.delayedCall(2 * delayOpponent,
                        () => { BattleScene.Instance.TeamMateInBattleUI.ShowOpponentTeamBattleAbility(tBAD); });
                    delayOpponent += 1;
                }
            }
        }

        // If any card on either side was swapped, the init abilities are checked again afterwards.
        bool hasSwapped = false;
        foreach (var cP in BattleScene.Instance.PlayerCards)
        {
            if (cP.CardInBattle.HasChangedID)
            {
                SwapCard(cP, true);
                hasSwapped = true;
            }
        }

        foreach (var cP in BattleScene.Instance.OpponentCards)
        {
            if (cP.CardInBattle.HasChangedID)
            {
                SwapCard(cP, false);
                hasSwapped = true;
            }
        }

        if (hasSwapped)
        {
            InitBattleHandler.CheckOnInitAbilities();
        }

        // Waits for the longer of the two popup series. With 3 player and 1 opponent popups the
        // wait is 3 * 2 + 0.1 = 6.1 s, which is after the last popup at 4 s. OnPlayCard runs only
        // after both panels have been refreshed.
        LeanTween.delayedCall((delay > delayOpponent ? delay : delayOpponent) * 2 + 0.1f, () =>
        {
            BattleScene.Instance.PlayerInBattleUI.Refresh();
            BattleScene.Instance.OpponentInBattleUI.Refresh();

            if (TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.TeamBattle != null)
            {
                BattleScene.Instance.CardInBattleZoomedUI.TeamBattleTipUI.ShowPreviousTips();
            }

            BattleScene.Instance.OnPlayCard();
        });
    }

    /// <summary>
    /// Moves the card toward the camera and then down for the player or up for the opponent. It
    /// then loads the character now at the same battle position into it and animates it back. The
    /// duration is random between 0.25 and 0.35 s, and each Y move starts 0.05 s before the Z move
    /// ends.
    /// </summary>
    private static void SwapCard(CardPrefab cP, bool player)
    {
        float moveSpeed = UnityEngine.Random.Range(0.25f, 0.35f);
        LeanTween.moveLocalZ(cP.gameObject, -5, moveSpeed).setEase(LeanTweenType.easeInOutQuad);
        LeanTween.moveLocalY(cP.gameObject, player ? -25 : 25, moveSpeed).setEase(LeanTweenType.easeInQuad)
            .setDelay(moveSpeed - 0.05f);

        SoundMng.Instance.PlaySFX("card_appear_vs_*");

        // Waits for both outgoing moves to finish before changing the card's contents.
        LeanTween.delayedCall(moveSpeed * 2, () =>
        {
            // The card object may have been destroyed during the delay, so it is checked before
            // use.
            if (cP != null)
            {
                if (player)
                    cP.SetCard(BattleMng.Instance.CurrentBattle.Player.GetCharacterByPos(cP.CardInBattle.PosInBattle));
                else
                    cP.SetCard(BattleMng.Instance.CurrentBattle.Opponent.GetCharacterByPos(cP.CardInBattle.PosInBattle));

                cP.transform.localRotation = Quaternion.identity;

                LeanTween.moveLocalZ(cP.gameObject, 0, moveSpeed).setEase(LeanTweenType.easeInOutQuad);
                LeanTween.moveLocalY(cP.gameObject, 0, moveSpeed).setEase(LeanTweenType.easeOutQuad)
                    .setDelay(moveSpeed - 0.05f);
            }
        });

        // Cleared right away rather than in the callback, so a second refresh during the animation
        // does not swap the card again.
        cP.CardInBattle.HasChangedID = false;
    }
}

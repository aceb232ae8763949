/*
 * Plays the versus part of a battle round as a chain of timed steps. The two current cards fly to
 * their VS spots, the pillz and attack values count up, and pre-reveal, post-reveal and post-fight
 * ability and bonus feedback plays. The winning card then strikes the loser, damage comes off
 * life, and the round ends with a log entry and BattleScene.OnPostRound. Each step schedules the
 * next with LeanTween.delayedCall and stores the pending call's id in versusTweenID so StopProcess
 * can cancel it. The stop flags taken in ShowVSCards are kept in stoppedAbilities and read by
 * every later ability, bonus and tune-out check, so that step must run before them.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Has no instance members; it is driven only through the static Process and StopProcess, with each
/// private step starting the next one from a delayed callback.
/// </summary>
public class VersusBattleHandler
{
    /// <summary>
    /// Four stop flags filled in ShowVSCards by AbilityFeedbackHandler.GetStoppedAbilities: index 0
    /// is read as the player's ability, 1 as the player's bonus, 2 as the opponent's ability and 3
    /// as the opponent's bonus, as ShowBlockedAbilities passes them in those pairs. It stays null
    /// until the first ShowVSCards, so no step that indexes it may run earlier.
    /// </summary>
    private static List<bool> stoppedAbilities = null;

    /// <summary>
    /// Unique id of the pending chained delayed call, or -1 when none is recorded. Delayed calls
    /// that are never stored here, such as the opponent card move, pill spawns, hit effects and
    /// shakes, are beyond StopProcess and still run after it.
    /// </summary>
    private static int versusTweenID = -1;

    /// <summary>
    /// Entry point for a versus round, run inside StatusHandler.ForceStatusInBattle's callback.
    /// When the battle is no longer playing but has no result yet, it waits for LoadResult before
    /// starting, so later steps that read CurrentBattle.Result find it filled; otherwise it starts
    /// at once.
    /// </summary>
    public static void Process()
    {
        StatusHandler.ForceStatusInBattle(() =>
        {
            // Refreshes the battle result in case the player reached 0 by taking fury damages in story mode
            if (BattleMng.Instance.CurrentBattle.GameStatus != BattleConfig.GAMESTATUS.PLAYING && BattleMng.Instance.CurrentBattle.Result == null)
            {
                // StartVS is passed as LoadResult's completion callback rather than called after
                // it, so the animation begins only once the result is loaded.
                BattleMng.Instance.CurrentBattle.LoadResult(BattleMng.Instance.CurrentBattle.Player, BattleMng.Instance.CurrentBattle.Opponent, () =>
                {
                    StartVS();
                });
            }
            else
            {
                StartVS();
            }
        });
    }

    /// <summary>
    /// Cancels the pending chained step and clears the id. Each step is started only from the
    /// previous step's callback, so cancelling the pending one stops the rest of the chain. With -1
    /// stored no cancel is issued.
    /// </summary>
    public static void StopProcess()
    {
        if (versusTweenID != -1)
        {
            LeanTween.cancel(versusTweenID);
            versusTweenID = -1;
        }
    }

    /// <summary>
    /// Waits half a second before hiding the tip cards, so the first visible change comes 0.5 s
    /// after Process.
    /// </summary>
    private static void StartVS()
    {
        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            // The id is cleared as the step starts, and HideAllCards then stores the id of the
            // call it schedules.
            versusTweenID = -1;
            HideAllCards();
        }).uniqueId;
    }

    /// <summary>
    /// Hides every card in BattleTips, then waits another 0.5 s, so ShowVSCards begins about 1 s
    /// after StartVS.
    /// </summary>
    private static void HideAllCards()
    {
        foreach (var card in BattleScene.Instance.BattleTips)
            card.Hide();

        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            versusTweenID = -1;
            ShowVSCards();
        }).uniqueId;
    }

    /// <summary>
    /// Prepares both current cards and flies them to their VS positions. The player's card moves
    /// and spins for 0.75 s; the opponent's starts 0.375 s later. The reveal callback runs at 0.75
    /// s, when the player's card has arrived and the opponent's is halfway, and ends by calling
    /// ShowPillzAndAttackTexts directly.
    /// </summary>
    private static void ShowVSCards()
    {
        // In an extra round the current cards are rebound to the extra-round cards before anything
        // below reads CurrentPlayerCard or CurrentOpponentCard, and their fight effects are
        // refreshed for the new binding.
        if (BattleMng.Instance.CurrentBattle.IsExtraRound())
        {
            BattleScene.Instance.BindExtraPlayerCard();
            BattleScene.Instance.BindExtraOpponentCard();

            BattleScene.Instance.CurrentPlayerCard().RefreshFightEffects();
            BattleScene.Instance.CurrentOpponentCard().RefreshFightEffects();
        }

        // Hands both battle players and both current card views to FightFXsUI before any ability
        // or bonus feedback in the sequence is shown.
        FightFXsUI.Instance.LoadPlayersValues(BattleMng.Instance.CurrentBattle.Player, BattleMng.Instance.CurrentBattle.Opponent, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard());
        FightFXsUI.Instance.ArenaLightsOff(false);

        // Every card on both sides has its previously played effect forced, and the two current
        // cards then have their played effect disabled below, so only the cards not fighting keep
        // it.
        foreach (var card in BattleScene.Instance.PlayerCards)
            card.ForcePreviouslyPlayedEffect();
        foreach (var card in BattleScene.Instance.OpponentCards)
            card.ForcePreviouslyPlayedEffect();

        // The stop flags are taken here, before the fight ability and bonus are forced onto the
        // two cards, and every later check reads this same list rather than asking again.
        stoppedAbilities = AbilityFeedbackHandler.GetStoppedAbilities(BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle);

        BattleScene.Instance.CurrentPlayerCard().ForceFightAbility();
        BattleScene.Instance.CurrentPlayerCard().ForceFightBonus();

        BattleScene.Instance.CurrentOpponentCard().ForceFightAbility();
        BattleScene.Instance.CurrentOpponentCard().ForceFightBonus();

        BattleScene.Instance.CurrentPlayerCard().DisablePlayedEffect();
        // Only the player's pillz played condition is refreshed now; the opponent's waits until
        // ApplyPostRevealAbilities, after the opponent's pillz count has been shown.
        BattleScene.Instance.CurrentPlayerCard().RefreshPillzPlayedConditionInVersus();

        BattleScene.Instance.CurrentOpponentCard().DisablePlayedEffect();

        // Both cards use the same 0.75 s duration and Slowmo curve; the player's card turns by
        // -350 degrees and the opponent's by +350, so they spin in opposite directions.
        BattleScene.Instance.CurrentPlayerCard().MoveTo(BattleScene.Instance.PlayerVSCardPos.position, 0.75f, CustomCurvesMng.Instance.Slowmo);
        LeanTween.rotateAroundLocal(BattleScene.Instance.CurrentPlayerCard().gameObject, Vector3.up, -350f, 0.75f).setEase(CustomCurvesMng.Instance.Slowmo);

        // This delayed call is not stored in versusTweenID, so StopProcess does not stop the
        // opponent card's move once it is scheduled.
        LeanTween.delayedCall(0.375f, () =>
        {
            BattleScene.Instance.CurrentOpponentCard().MoveTo(BattleScene.Instance.OpponentVSCardPos.position, 0.75f, CustomCurvesMng.Instance.Slowmo);
            LeanTween.rotateAroundLocal(BattleScene.Instance.CurrentOpponentCard().gameObject, Vector3.up, 350f, 0.75f).setEase(CustomCurvesMng.Instance.Slowmo);
        });
        
        // Hover movement and rotation are switched off on both current cards for the whole versus;
        // HitLoserCard restores them on the winner and HideLoserCard on the loser.
        BattleScene.Instance.CurrentPlayerCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, false);
        BattleScene.Instance.CurrentPlayerCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, false);
        BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, false);
        BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, false);

        // Runs when the player's card has finished its 0.75 s move.
        versusTweenID = LeanTween.delayedCall(0.75f, () =>
        {
            versusTweenID = -1;
            BattleScene.Instance.VSAnim.SetActive(true);

            // Check for Kate switch if player has one
            if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.MockCharacterID >= 0)
            {
                SoundMng.Instance.PlaySFX("kate_reveal", 1f);
                BattleScene.Instance.CurrentPlayerCard().PlayKateRevealEffect();
            }

            // Check for Kate switch if opponent has one
            if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.MockCharacterID >= 0 || BattleScene.Instance.CurrentOpponentCard().Card.HasChangedID)
            {
                // The rebinding below runs when the opponent card has a mock character or a
                // changed id. With a mock character it waits 1.5 s so the reveal effect plays
                // first; otherwise it is scheduled with no delay.
                var kateDelay = 0f;
                if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.MockCharacterID >= 0)
                {
                    SoundMng.Instance.PlaySFX("kate_reveal", 1f);
                    BattleScene.Instance.CurrentOpponentCard().PlayKateRevealEffect();
                    kateDelay = 1.5f;
                }

                // The opponent card's world position and rotation are captured now, while its move
                // is still in progress, and are written back after the cards are rebound.
                var posTemp = BattleScene.Instance.CurrentOpponentCard().transform.position;
                var rotTemp = BattleScene.Instance.CurrentOpponentCard().transform.rotation.eulerAngles;

                LeanTween.delayedCall(kateDelay, () =>
                {
                    var i = 0;
                    // Each opponent card view is rebound, in order, to the character at the same
                    // index of the opponent's CharacterList, with its Clan cleared first and the
                    // click callback set again. The loop needs CharacterList to hold an entry for
                    // every card in OpponentCards.
                    foreach (var c in BattleScene.Instance.OpponentCards)
                    {
                        BattleMng.Instance.CurrentBattle.Opponent.CharacterList[i].Clan = null;
                        c.SetCard(BattleMng.Instance.CurrentBattle.Opponent.CharacterList[i]);
                        c.OnClickCb = BattleScene.Instance.OnCardClicked;
                        i++;
                    }

                    // After the rebind, hover is set again with movement and rotation false, this
                    // time with true as the second argument.
                    BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, true);
                    BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, true);

                    BattleScene.Instance.CurrentOpponentCard().transform.position = posTemp;
                    BattleScene.Instance.CurrentOpponentCard().transform.rotation = Quaternion.Euler(rotTemp);

                    // HasChangedID is cleared so a later versus does not repeat this rebind for
                    // the same change.
                    if (BattleScene.Instance.CurrentOpponentCard().Card.HasChangedID)
                        BattleScene.Instance.CurrentOpponentCard().Card.HasChangedID = false;
                });
            }

            // An opponent card whose Card.ID is 0 gets the same rebinding of all opponent cards,
            // 0.2 s after the reveal and without the position and rotation restore used above.
            if (BattleScene.Instance.CurrentOpponentCard().Card.ID == 0)
            {
                LeanTween.delayedCall(0.2f, () =>
                {
                    var i = 0;
                    foreach (var c in BattleScene.Instance.OpponentCards)
                    {
                        BattleMng.Instance.CurrentBattle.Opponent.CharacterList[i].Clan = null;
                        c.SetCard(BattleMng.Instance.CurrentBattle.Opponent.CharacterList[i]);
                        c.OnClickCb = BattleScene.Instance.OnCardClicked;
                        i++;
                    }
                });
            }

            // A card whose CardInBattle.State is "i" shows its immortal VS effect and plays the
            // immortal jingle; with both cards in that state the jingle plays twice.
            BattleScene.Instance.PlayerImmortalVSEffect.SetActive(BattleScene.Instance.CurrentPlayerCard().CardInBattle.State.Equals("i"));
            if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.State.Equals("i"))
                SoundMng.Instance.PlaySFX("jingle_vs_immortal", 1f);

            BattleScene.Instance.OpponentImmortalVSEffect.SetActive(BattleScene.Instance.CurrentOpponentCard().CardInBattle.State.Equals("i"));
            if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.State.Equals("i"))
                SoundMng.Instance.PlaySFX("jingle_vs_immortal", 1f);

            // Emission follows the same "i" test. The emission module is a struct that forwards to
            // its particle system, so setting enabled on the local copy takes effect.
            // ShowSmallDialogs turns both emissions off and ShowAllCards deactivates both effects.
            var losingPlayerEmission = BattleScene.Instance.PlayerImmortalVSEffect.GetComponent<ParticleSystem>().emission;
            losingPlayerEmission.enabled = BattleScene.Instance.CurrentPlayerCard().CardInBattle.State.Equals("i");

            var winningOpponentEmission = BattleScene.Instance.OpponentImmortalVSEffect.GetComponent<ParticleSystem>().emission;
            winningOpponentEmission.enabled = BattleScene.Instance.CurrentOpponentCard().CardInBattle.State.Equals("i");

            ShowPillzAndAttackTexts();
        }).uniqueId;
    }

    /// <summary>
    /// Shows the pillz and attack labels for both sides with their starting values and fades the
    /// four texts in over 0.2 s; the pre-reveal abilities start 0.25 s later.
    /// </summary>
    private static void ShowPillzAndAttackTexts()
    {
        // One tune-out result drives both sides: each side shows either its normal attack label or
        // its tune-out label and slash sprite, and player and opponent get the same choice.
        bool isTuneOut = FightFXsUI.Instance.IsTuneOutVS(stoppedAbilities, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard());

        BattleScene.Instance.PlayerPillzGroup.SetActive(true);
        BattleScene.Instance.OpponentPillzGroup.SetActive(true);
        BattleScene.Instance.PlayerAttackGroup.SetActive(true);
        BattleScene.Instance.OpponentAttackGroup.SetActive(true);

        BattleScene.Instance.PlayerAttackLabel.gameObject.SetActive(!isTuneOut);
        BattleScene.Instance.PlayerAttackTuneOutLabel.gameObject.SetActive(isTuneOut);
        BattleScene.Instance.PlayerAttackTuneOutSlashSprite.gameObject.SetActive(isTuneOut);

        BattleScene.Instance.OpponentAttackLabel.gameObject.SetActive(!isTuneOut);
        BattleScene.Instance.OpponentAttackTuneOutLabel.gameObject.SetActive(isTuneOut);
        BattleScene.Instance.OpponentAttackTuneOutSlashSprite.gameObject.SetActive(isTuneOut);

        // Alpha is set to 0 first so each fade starts from invisible even if the text was left
        // visible by an earlier round.
        BattleScene.Instance.PlayerPillzText.alpha = 0f;
        TweenUtils.AlphaText(BattleScene.Instance.PlayerPillzText, 1f, 0.2f);

        BattleScene.Instance.OpponentPillzText.alpha = 0f;
        TweenUtils.AlphaText(BattleScene.Instance.OpponentPillzText, 1f, 0.2f);

        BattleScene.Instance.PlayerAttackText.alpha = 0f;
        TweenUtils.AlphaText(BattleScene.Instance.PlayerAttackText, 1f, 0.2f);

        BattleScene.Instance.OpponentAttackText.alpha = 0f;
        TweenUtils.AlphaText(BattleScene.Instance.OpponentAttackText, 1f, 0.2f);

        // Starting values stand for one pill. With no free pillz (CurrentFreePillzIndex 0), a card
        // of RoundPower 5 shows "(5" as power, "1)" as pillz and 5 as attack; with free pillz on,
        // pillz and attack both start at 0.
        BattleScene.Instance.PlayerPillzText.text = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? "0)" : "1)";
        BattleScene.Instance.PlayerPowerText.text = "(" + BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundPower.ToString();

        BattleScene.Instance.OpponentPillzText.text = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? "0)" : "1)";
        BattleScene.Instance.OpponentPowerText.text = "(" + BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundPower.ToString();

        if (isTuneOut)
        {
            // Under tune out the attack label shows the pill count, starting at "1" or "0",
            // instead of a power value.
            BattleScene.Instance.PlayerAttackText.text = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? "0" : "1";
            BattleScene.Instance.OpponentAttackText.text = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? "0" : "1";
        }
        else
        {
            BattleScene.Instance.PlayerAttackText.text = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? "0" : BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundPower.ToString();
            BattleScene.Instance.OpponentAttackText.text = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? "0" : BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundPower.ToString();
        }

        versusTweenID = LeanTween.delayedCall(0.25f, () =>
        {
            versusTweenID = -1;
            ApplyPreRevealAbilities();
        }).uniqueId;
    }

    /// <summary>
    /// Plays pre-reveal ability feedback for each side whose ability has data and meets its
    /// requirements for the card's infiltrated clan and pillz used. The side's stop flag (index 0
    /// for the player, 2 for the opponent) must also equal the card's IsAbilityStopAdvantage
    /// result: both false or both true pass, a mismatch skips the effect. The bonuses follow 0.1 s
    /// later.
    /// </summary>
    private static void ApplyPreRevealAbilities()
    {
        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.InfiltratedClanID, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability.AbilityData, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed)
            && stoppedAbilities[0] == BattleScene.Instance.CurrentPlayerCard().IsAbilityStopAdvantage())
        {
            // The whole stop list is passed with the own card, the other card, the own ability,
            // then the other side's ability and bonus.
            FightFXsUI.Instance.ShowPreRevealAbility(stoppedAbilities, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus);
        }
        if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.InfiltratedClanID, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability.AbilityData, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed)
            && stoppedAbilities[2] == BattleScene.Instance.CurrentOpponentCard().IsAbilityStopAdvantage())
        {
            // Mirrors the player's call with the cards swapped and false as the side flag.
            FightFXsUI.Instance.ShowPreRevealAbility(stoppedAbilities, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus);
        }

        versusTweenID = LeanTween.delayedCall(0.1f, () =>
        {
            versusTweenID = -1;
            ApplyPreRevealBonuses();
        }).uniqueId;
    }

    /// <summary>
    /// Applies the same test as ApplyPreRevealAbilities to the bonuses, comparing stop flags 1 and
    /// 3 with IsBonusStopAdvantage, then moves to the blocked-ability display after 0.15 s.
    /// </summary>
    private static void ApplyPreRevealBonuses()
    {
        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.InfiltratedClanID, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus.AbilityData, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed)
            && stoppedAbilities[1] == BattleScene.Instance.CurrentPlayerCard().IsBonusStopAdvantage())
        {
            FightFXsUI.Instance.ShowPreRevealBonus(true, BattleMng.Instance.CurrentBattle.Player, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard());
        }
        if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.InfiltratedClanID, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus.AbilityData, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed)
            && stoppedAbilities[3] == BattleScene.Instance.CurrentOpponentCard().IsBonusStopAdvantage())
        {
            FightFXsUI.Instance.ShowPreRevealBonus(false, BattleMng.Instance.CurrentBattle.Opponent, BattleScene.Instance.CurrentOpponentCard(), BattleScene.Instance.CurrentPlayerCard());
        }

        versusTweenID = LeanTween.delayedCall(0.15f, () =>
        {
            versusTweenID = -1;
            ShowBlockedAbilities();
        }).uniqueId;
    }

    /// <summary>
    /// Gives each card its own ability and bonus stop flags to mark them as blocked, then waits
    /// 0.25 s before counting the pillz.
    /// </summary>
    private static void ShowBlockedAbilities()
    {
        BattleScene.Instance.CurrentPlayerCard().CheckIfAbilityAndBonusBlocked(stoppedAbilities[0], stoppedAbilities[1]);
        BattleScene.Instance.CurrentOpponentCard().CheckIfAbilityAndBonusBlocked(stoppedAbilities[2], stoppedAbilities[3]);

        versusTweenID = LeanTween.delayedCall(0.25f, () =>
        {
            versusTweenID = -1;
            ShowPillz();
        }).uniqueId;
    }

    /// <summary>
    /// Counts up both sides' pillz. First the power and damage displays get their starting values,
    /// then one player pill every 0.15 s, then the opponent's pills after the player's count, and
    /// finally the post-reveal abilities. isTuneOut is read once here and captured by every count
    /// callback.
    /// </summary>
    private static void ShowPillz()
    {
        bool isTuneOut = FightFXsUI.Instance.IsTuneOutVS(stoppedAbilities, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard());

        // RaiseRoundPower receives the card's own RoundPower, so the power display shows that
        // value before the pill count multiplies the attack text.
        var playerPower = BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundPower;
        BattleScene.Instance.CurrentPlayerCard().RaiseRoundPower(playerPower);

        var opponentPower = BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundPower;
        BattleScene.Instance.CurrentOpponentCard().RaiseRoundPower(opponentPower);

        // Overdose is checked before fury. Overdose shows RoundDamage + 2, except when the evo's
        // Damages is at most 1 and RoundDamage is 0 or less, where the evo's Damages is added
        // instead: RoundDamage 0 with evo Damages 1 shows 1, RoundDamage 3 shows 5. Fury shows
        // RoundDamage - 2, so 3 shows 1. ShowOverdoseFX later sets both displays to plain
        // RoundDamage.
        if (BattleScene.Instance.CurrentPlayerCard().IsOverdose())
        {
            var overdoseValue = 2;
            if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.GetEvo().Damages <= 1 && BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage <= 0)
                overdoseValue = BattleScene.Instance.CurrentPlayerCard().CardInBattle.GetEvo().Damages;

            BattleScene.Instance.CurrentPlayerCard().RaiseRoundDamages(BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage + overdoseValue);
        }
        else if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.IsFury)
        {
            BattleScene.Instance.CurrentPlayerCard().RaiseRoundDamages(BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage - 2);
        }
        else
        {
            BattleScene.Instance.CurrentPlayerCard().RaiseRoundDamages(BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage);
        }

        // The opponent's damage display follows the same overdose, fury, plain order as the
        // player's.
        if (BattleScene.Instance.CurrentOpponentCard().IsOverdose())
        {
            var overdoseValue = 2;
            if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.GetEvo().Damages <= 1 && BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage <= 0)
                overdoseValue = BattleScene.Instance.CurrentOpponentCard().CardInBattle.GetEvo().Damages;

            BattleScene.Instance.CurrentOpponentCard().RaiseRoundDamages(BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage + overdoseValue);
        }
        else if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.IsFury)
        {
            BattleScene.Instance.CurrentOpponentCard().RaiseRoundDamages(BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage - 2);
        }
        else
        {
            BattleScene.Instance.CurrentOpponentCard().RaiseRoundDamages(BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage);
        }

        var playerPillz = BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed;
        int opponentPillz = BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed;

        // pillzIndex is one counter shared by every player pill callback and advanced only inside
        // them, so it changes in the order their timers fire. With no free pillz, 3 pillz and
        // power 4: at 0 s the counter goes from 1 to 2 with no spawn, and pills spawn at 0.15 s
        // and 0.30 s. At 0.60 s the attack shows 8 and pillz "2)", and at 0.75 s 12 and "3)".
        var pillzIndex = 1;
        for (int i = 0; i < playerPillz; i++)
        {
            LeanTween.delayedCall(0.15f * i, () =>
            {
                GameObject pP = null;

                // While the counter is still 1, a step either spawns the free pill prefab or, with
                // free pillz off, only moves the counter past 1 and returns, as the "1)" already
                // on screen stands for that pill.
                if (pillzIndex == 1)
                {
                    if (SettingsMng.Instance.CurrentFreePillzIndex > 0)
                        pP = Object.Instantiate(BattleScene.Instance.FreePillzPrefab, BattleScene.Instance.PlayerVSCardPos, false);
                    else
                    {
                        pillzIndex++;
                        return;
                    }
                }
                else
                {
                    pP = Object.Instantiate(BattleScene.Instance.PillzPrefab, BattleScene.Instance.PlayerVSCardPos, false);
                }

                // The pill is spawned under the player's VS card anchor, scaled to 0.63, offset
                // and turned to 155 degrees on Y.
                pP.transform.localScale = new Vector3(0.63f, 0.63f, 0.63f);
                pP.transform.position = pP.transform.position + new Vector3(-0.5f, 1f, 1.5f);
                pP.transform.rotation = Quaternion.Euler(0f, 155f, 0f);

                // 0.45 s after spawning, each pill updates the attack text and bounces it. The
                // attack becomes power times the counter, or the counter alone under tune out; the
                // pillz text shows the count, note N plays, and every count above 12 uses note 13.
                LeanTween.delayedCall(0.45f, () =>
                {
                    if (isTuneOut)
                        BattleScene.Instance.PlayerAttackText.text = pillzIndex.ToString();
                    else
                        BattleScene.Instance.PlayerAttackText.text = (playerPower * pillzIndex).ToString();

                    BattleScene.Instance.PlayerAttackText.GetComponent<BounceEffect>().Bounce(false, 0.1f);

                    BattleScene.Instance.PlayerPillzText.text = pillzIndex.ToString() + ")";

                    if (pillzIndex <= 12)
                        SoundMng.Instance.PlaySFX("pillz_note_" + pillzIndex, 1f);
                    else
                        SoundMng.Instance.PlaySFX("pillz_note_13", 1f);

                    pillzIndex++;
                });

                // Each spawned pill is destroyed 1 s after it appears, and StopProcess does not
                // affect this call.
                LeanTween.delayedCall(1f, () =>
                {
                    Object.Destroy(pP);
                });
            });
        }

        // pillzCount is the opponent's own shared counter, starting at 1 and advanced the same way
        // as pillzIndex.
        var pillzCount = 1;

        // The opponent count starts 0.5 s plus 0.15 s per player pill from now, e.g. 0.95 s for 3
        // player pills. The last player update lands at 0.15 s per pill plus 0.30 s, so it always
        // finishes before the opponent count begins.
        versusTweenID = LeanTween.delayedCall(0.5f + playerPillz * 0.15f, () =>
        {
            versusTweenID = -1;
            for (int i = 0; i < opponentPillz; i++)
            {
                LeanTween.delayedCall(0.15f * i, () =>
                {
                    GameObject pP = null;

                    if (pillzCount == 1)
                    {
                        if (SettingsMng.Instance.CurrentFreePillzIndex > 0)
                            pP = Object.Instantiate(BattleScene.Instance.FreePillzPrefab, BattleScene.Instance.OpponentVSCardPos, false);
                        else
                        {
                            pillzCount++;
                            return;
                        }
                    }
                    else
                        pP = Object.Instantiate(BattleScene.Instance.PillzPrefab, BattleScene.Instance.OpponentVSCardPos, false);

                    // Opponent pills are scaled to 0.6, offset to the other side and turned to 345
                    // degrees on Y.
                    pP.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                    pP.transform.position = pP.transform.position + new Vector3(0.5f, 1f, 1f);
                    pP.transform.rotation = Quaternion.Euler(0f, 345f, 0f);

                    LeanTween.delayedCall(0.45f, () =>
                    {
                        if (isTuneOut)
                            BattleScene.Instance.OpponentAttackText.text = pillzCount.ToString();
                        else
                            BattleScene.Instance.OpponentAttackText.text = (opponentPower * pillzCount).ToString();

                        BattleScene.Instance.OpponentAttackText.GetComponent<BounceEffect>().Bounce(false, 0.1f);

                        BattleScene.Instance.OpponentPillzText.text = pillzCount.ToString() + ")";

                        if (pillzCount <= 12)
                            SoundMng.Instance.PlaySFX("pillz_note_" + pillzCount, 1f);
                        else
                            SoundMng.Instance.PlaySFX("pillz_note_13", 1f);

                        // Each counted opponent pill also takes one pill from the opponent's
                        // in-battle UI; the player's count has no such step.
                        BattleScene.Instance.OpponentInBattleUI.RemovePillz(1);

                        pillzCount++;
                    });

                    LeanTween.delayedCall(1f, () =>
                    {
                        Object.Destroy(pP);
                    });
                });
            }

            // The post-reveal abilities wait 0.5 s plus 0.15 s per opponent pill, which again
            // lands after the last opponent pill update.
            versusTweenID = LeanTween.delayedCall(0.5f + opponentPillz * 0.15f, () =>
            {
                versusTweenID = -1;
                ApplyPostRevealAbilities();
            }).uniqueId;
        }).uniqueId;
    }

    /// <summary>
    /// Refreshes the opponent's pillz played condition now that its count has been shown, hands
    /// both attack texts to FightFXsUI, then plays post-reveal ability feedback under the same
    /// data, requirement and stop-flag test as the pre-reveal step.
    /// </summary>
    private static void ApplyPostRevealAbilities()
    {
        BattleScene.Instance.CurrentOpponentCard().RefreshPillzPlayedConditionInVersus();

        FightFXsUI.Instance.LoadPlayersAttacks(BattleScene.Instance.PlayerAttackText, BattleScene.Instance.OpponentAttackText);

        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.InfiltratedClanID, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability.AbilityData, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed)
            && stoppedAbilities[0] == BattleScene.Instance.CurrentPlayerCard().IsAbilityStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostRevealAbility(stoppedAbilities, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus);
        }
        if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.InfiltratedClanID, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability.AbilityData, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed)
            && stoppedAbilities[2] == BattleScene.Instance.CurrentOpponentCard().IsAbilityStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostRevealAbility(stoppedAbilities, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus);
        }

        versusTweenID = LeanTween.delayedCall(0.1f, () =>
        {
            versusTweenID = -1;
            ApplyPostRevealBonuses();
        }).uniqueId;
    }

    /// <summary>
    /// Uses the same bonus test as ApplyPreRevealBonuses, now passing each side's in-battle UI and
    /// both attack texts, the owner's first, so the bonus feedback can act on them.
    /// </summary>
    private static void ApplyPostRevealBonuses()
    {
        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.InfiltratedClanID, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus.AbilityData, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed)
            && stoppedAbilities[1] == BattleScene.Instance.CurrentPlayerCard().IsBonusStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostRevealBonus(true, BattleScene.Instance.PlayerInBattleUI, BattleMng.Instance.CurrentBattle.Player, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard(), BattleScene.Instance.PlayerAttackText, BattleScene.Instance.OpponentAttackText);
        }
        if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.InfiltratedClanID, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus.AbilityData, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed)
            && stoppedAbilities[3] == BattleScene.Instance.CurrentOpponentCard().IsBonusStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostRevealBonus(false, BattleScene.Instance.OpponentInBattleUI, BattleMng.Instance.CurrentBattle.Opponent, BattleScene.Instance.CurrentOpponentCard(), BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.OpponentAttackText, BattleScene.Instance.PlayerAttackText);
        }

        // After 0.5 s the counted values are replaced: pillz used under tune out, otherwise the
        // card's RoundAttack, so the battle's own figure stays on screen rather than the count's
        // power-times-pills product.
        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            if (FightFXsUI.Instance.IsTuneOutVS(stoppedAbilities, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard()))
            {
                BattleScene.Instance.PlayerAttackText.text = BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed.ToString();
                BattleScene.Instance.OpponentAttackText.text = BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed.ToString();
            }
            else
            {
                BattleScene.Instance.PlayerAttackText.text = BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundAttack.ToString();
                BattleScene.Instance.OpponentAttackText.text = BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundAttack.ToString();
            }

            versusTweenID = -1;
            ShowPerfect();
        }).uniqueId;
    }

    /// <summary>
    /// Shows PERFECT when IsPerfectPillz holds for the winning side, passing true when the player's
    /// card won. The next check waits 1 s after a shown text and 0.1 s otherwise; ShowTieBreak and
    /// ShowKillshot chain the same way.
    /// </summary>
    private static void ShowPerfect()
    {
        var shown = false;

        if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
        {
            if (AbilityFeedbackHandler.IsPerfectPillz(BattleMng.Instance.CurrentBattle, true))
            {
                FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("PERFECT", true, FightFXsUI.TEXT_COLOR.PERFECT, Vector3.zero, 1f, 4f, true);
                shown = true;
            }
        }
        else
        {
            if (AbilityFeedbackHandler.IsPerfectPillz(BattleMng.Instance.CurrentBattle, false))
            {
                FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("PERFECT", true, FightFXsUI.TEXT_COLOR.PERFECT, Vector3.zero, 1f, 4f, true);
                shown = true;
            }
        }

        versusTweenID = LeanTween.delayedCall(shown ? 1f : 0.1f, () =>
        {
            ShowTieBreak();
        }).uniqueId;
    }

    /// <summary>
    /// Shows TIE BREAK when IsTieBreak holds. It takes only the battle, so the result is the same
    /// whichever card won.
    /// </summary>
    private static void ShowTieBreak()
    {
        var shown = false;

        if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
        {
            if (AbilityFeedbackHandler.IsTieBreak(BattleMng.Instance.CurrentBattle))
            {
                FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("TIE BREAK", true, FightFXsUI.TEXT_COLOR.PERFECT, Vector3.zero, 1f, 4f, true);
                shown = true;
            }
        }
        else
        {
            if (AbilityFeedbackHandler.IsTieBreak(BattleMng.Instance.CurrentBattle))
            {
                FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("TIE BREAK", true, FightFXsUI.TEXT_COLOR.PERFECT, Vector3.zero, 1f, 4f, true);
                shown = true;
            }
        }

        versusTweenID = LeanTween.delayedCall(shown ? 1f : 0.1f, () =>
        {
            ShowKillshot();
        }).uniqueId;
    }

    /// <summary>
    /// Shows KILLSHOT when IsKillshot holds for the winning side, passing true for the player,
    /// before moving on to the fury and overdose effects.
    /// </summary>
    private static void ShowKillshot()
    {
        var shown = false;

        if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
        {
            if (AbilityFeedbackHandler.IsKillshot(BattleMng.Instance.CurrentBattle, true))
            {
                FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("KILLSHOT", true, FightFXsUI.TEXT_COLOR.PERFECT, Vector3.zero, 1f, 4f, true);
                shown = true;
            }
        }
        else
        {
            if (AbilityFeedbackHandler.IsKillshot(BattleMng.Instance.CurrentBattle, false))
            {
                FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("KILLSHOT", true, FightFXsUI.TEXT_COLOR.PERFECT, Vector3.zero, 1f, 4f, true);
                shown = true;
            }
        }

        versusTweenID = LeanTween.delayedCall(shown ? 1f : 0.1f, () =>
        {
            ShowFuryFX();
        }).uniqueId;
    }

    /// <summary>
    /// Each card for which CheckIfShowFury reports true has its damage display set to its
    /// RoundDamage, and an opponent in fury also loses 3 pillz from its in-battle UI. The sequence
    /// runs on to ShowOverdoseFX with no delay.
    /// </summary>
    private static void ShowFuryFX()
    {
        if (BattleScene.Instance.CurrentPlayerCard().CheckIfShowFury())
            BattleScene.Instance.CurrentPlayerCard().RaiseRoundDamages(BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage);
        if (BattleScene.Instance.CurrentOpponentCard().CheckIfShowFury())
        {
            BattleScene.Instance.OpponentInBattleUI.RemovePillz(3);
            BattleScene.Instance.CurrentOpponentCard().RaiseRoundDamages(BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage);
        }

        ShowOverdoseFX();
    }

    /// <summary>
    /// Lets each card show its overdose effect, then sets both damage displays to plain
    /// RoundDamage, whatever adjustment ShowPillz made earlier.
    /// </summary>
    private static void ShowOverdoseFX()
    {
        BattleScene.Instance.CurrentPlayerCard().CheckIfShowOverdose();
        BattleScene.Instance.CurrentOpponentCard().CheckIfShowOverdose();

        BattleScene.Instance.CurrentPlayerCard().RaiseRoundDamages(BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage);
        BattleScene.Instance.CurrentOpponentCard().RaiseRoundDamages(BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage);

        ShowSmallDialogs();
    }

    private static void ShowSmallDialogs()
    {
        // The attack text of the side with the higher RoundAttack bounces once more; with equal
        // values neither bounces.
        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundAttack > BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundAttack)
            BattleScene.Instance.PlayerAttackText.GetComponent<BounceEffect>().Bounce(false, 0.1f);
        else if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundAttack < BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundAttack)
            BattleScene.Instance.OpponentAttackText.GetComponent<BounceEffect>().Bounce(false, 0.1f);

        // The pillz groups and slash sprites are hidden here; the attack groups and dialog texts
        // stay until HideAttack fades them.
        BattleScene.Instance.PlayerPillzGroup.SetActive(false);
        BattleScene.Instance.PlayerAttackTuneOutSlashSprite.gameObject.SetActive(false);

        BattleScene.Instance.OpponentPillzGroup.SetActive(false);
        BattleScene.Instance.OpponentAttackTuneOutSlashSprite.gameObject.SetActive(false);

        BattleScene.Instance.PlayerSmallDialogText.alpha = 1f;
        BattleScene.Instance.OpponentSmallDialogText.alpha = 1f;

        BattleScene.Instance.PlayerSmallDialogText.gameObject.SetActive(true);
        BattleScene.Instance.OpponentSmallDialogText.gameObject.SetActive(true);

        // Every winner test in this file asks only whether the player's card won, so any other
        // outcome gets the opponent's "Let's go!" and the player's "Damn...".
        BattleScene.Instance.PlayerSmallDialogText.text = BattleScene.Instance.CurrentPlayerCard().HasWonRound() ? T._("Let's go!") : T._("Damn...");
        BattleScene.Instance.OpponentSmallDialogText.text = BattleScene.Instance.CurrentPlayerCard().HasWonRound() ? T._("Damn...") : T._("Let's go!");

        // Both immortal emissions stop now; the effect objects stay active until ShowAllCards.
        var losingPlayerEmission = BattleScene.Instance.PlayerImmortalVSEffect.GetComponent<ParticleSystem>().emission;
        losingPlayerEmission.enabled = false;

        var winningOpponentEmission = BattleScene.Instance.OpponentImmortalVSEffect.GetComponent<ParticleSystem>().emission;
        winningOpponentEmission.enabled = false;

        // The lost sound plays when the loaded result leaves the player with less life than the
        // opponent.
        if (BattleMng.Instance.CurrentBattle.Result != null && BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life < BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life)
            SoundMng.Instance.PlaySFX("teambattles_matelost", 1f);

        // After 0.5 s either a KO animation or the normal hit sequence follows. A KO is tried only
        // with KO animations enabled, a loaded result and no extra round to come, and only when
        // exactly one side is at 0 life or less. Opponent at 0 and player at 3 gives a KO won by
        // the player's card; both at 0 gives none.
        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            versusTweenID = -1;

            var koDelay = 0f;
            if (SettingsMng.Instance.CurrentEnableKOAnimations && BattleMng.Instance.CurrentBattle.Result != null && !BattleMng.Instance.CurrentBattle.GoToExtraRound())
            {
                var opponentDefeated = BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life <= 0;
                var playerDefeated = BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life <= 0;

                if (!(opponentDefeated && playerDefeated) && (playerDefeated || opponentDefeated))
                {
                    // ShowKO takes whether the opponent fell, the winning card view and the losing
                    // card view, and returns how long its animation needs.
                    koDelay = FightFXsUI.Instance.ShowKO(opponentDefeated, opponentDefeated ? BattleScene.Instance.CurrentPlayerCard() : BattleScene.Instance.CurrentOpponentCard(), opponentDefeated ? BattleScene.Instance.CurrentOpponentCard() : BattleScene.Instance.CurrentPlayerCard());
                }
            }

            // With a KO, HitLoserCard, HitHealth, HideLoserCard, the post-fight abilities and
            // bonuses and ShowAllCards are all skipped; only the texts fade before the round ends
            // after koDelay.
            if (koDelay > 0)
            {
                HideAttack();

                versusTweenID = LeanTween.delayedCall(koDelay, () =>
                {
                    versusTweenID = -1;
                    EndVersus();
                }).uniqueId;
            }
            else
            {
                HitLoserCard();
            }
        }).uniqueId;
    }

    /// <summary>
    /// Fades both dialog texts and both attack texts out over 0.2 s, deactivating each text, or its
    /// attack group, only when its own fade completes.
    /// </summary>
    private static void HideAttack()
    {
        TweenUtils.AlphaText(BattleScene.Instance.PlayerSmallDialogText, 0f, 0.2f).setOnComplete(() =>
        {
            BattleScene.Instance.PlayerSmallDialogText.gameObject.SetActive(false);
        });

        TweenUtils.AlphaText(BattleScene.Instance.OpponentSmallDialogText, 0f, 0.2f).setOnComplete(() =>
        {
            BattleScene.Instance.OpponentSmallDialogText.gameObject.SetActive(false);
        });

        TweenUtils.AlphaText(BattleScene.Instance.PlayerAttackText, 0f, 0.2f).setOnComplete(() =>
        {
            BattleScene.Instance.PlayerAttackGroup.SetActive(false);
        });

        TweenUtils.AlphaText(BattleScene.Instance.OpponentAttackText, 0f, 0.2f).setOnComplete(() =>
        {
            BattleScene.Instance.OpponentAttackGroup.SetActive(false);
        });
    }

    /// <summary>
    /// Fades any active protected or blocked attack sprite, hides the VS animation and flies the
    /// winning card onto the loser's VS spot in moves of 0.3, 0.2 and 0.1 s. At 0.5 s the hit
    /// reaches the life bar and the other cards bump, and HideLoserCard is scheduled 0.5 s after
    /// this call.
    /// </summary>
    private static void HitLoserCard()
    {
        HideAttack();

        if (BattleScene.Instance.ProtectedPlayerAttackSprite.gameObject.activeSelf)
        {
            TweenUtils.AlphaSpriteRenderer(BattleScene.Instance.ProtectedPlayerAttackSprite, 0f, 0.2f).setOnComplete(() =>
            {
                BattleScene.Instance.ProtectedPlayerAttackSprite.gameObject.SetActive(false);
            });
        }
        if (BattleScene.Instance.BlockedPlayerAttackSprite.gameObject.activeSelf)
        {
            TweenUtils.AlphaSpriteRenderer(BattleScene.Instance.BlockedPlayerAttackSprite, 0f, 0.2f).setOnComplete(() =>
            {
                BattleScene.Instance.BlockedPlayerAttackSprite.gameObject.SetActive(false);
            });
        }
        if (BattleScene.Instance.ProtectedOpponentAttackSprite.gameObject.activeSelf)
        {
            TweenUtils.AlphaSpriteRenderer(BattleScene.Instance.ProtectedOpponentAttackSprite, 0f, 0.2f).setOnComplete(() =>
            {
                BattleScene.Instance.ProtectedOpponentAttackSprite.gameObject.SetActive(false);
            });
        }
        if (BattleScene.Instance.BlockedOpponentAttackSprite.gameObject.activeSelf)
        {
            TweenUtils.AlphaSpriteRenderer(BattleScene.Instance.BlockedOpponentAttackSprite, 0f, 0.2f).setOnComplete(() =>
            {
                BattleScene.Instance.BlockedOpponentAttackSprite.gameObject.SetActive(false);
            });
        }

        BattleScene.Instance.VSAnim.SetActive(false);

        if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
        {
            // The winner first rises 7 units above the midpoint between itself and the loser's VS
            // spot, then 15 above the midpoint taken from its new position, then drops onto the
            // spot. With the card at (0,0,0) and the spot at (0,0,10), the targets are (0,7,5),
            // then (0,18.5,7.5), then (0,0,10).
            var middle = BattleScene.Instance.CurrentPlayerCard().transform.position + (BattleScene.Instance.OpponentVSCardPos.position - BattleScene.Instance.CurrentPlayerCard().transform.position) / 2;
            LeanTween.move(BattleScene.Instance.CurrentPlayerCard().gameObject, middle + new Vector3(0, 7, 0), 0.3f).setEase(LeanTweenType.easeOutCirc).setOnComplete(() =>
            {
                // middle is recomputed from where the first move ended, which is what gives the
                // second target its higher, nearer point.
                middle = BattleScene.Instance.CurrentPlayerCard().transform.position + (BattleScene.Instance.OpponentVSCardPos.position - BattleScene.Instance.CurrentPlayerCard().transform.position) / 2;
                LeanTween.move(BattleScene.Instance.CurrentPlayerCard().gameObject, middle + new Vector3(0, 15, 0), 0.2f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() =>
                {
                    LeanTween.move(BattleScene.Instance.CurrentPlayerCard().gameObject, BattleScene.Instance.OpponentVSCardPos.position, 0.1f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() =>
                    {
                        // On the spot, the winner drops its fury display, has its position and
                        // rotation reset over 0.5 s, clears its power and damage displays and gets
                        // hover back.
                        BattleScene.Instance.CurrentPlayerCard().HideFury();
                        BattleScene.Instance.CurrentPlayerCard().ResetPosAndRot(0.5f, LeanTweenType.easeOutQuart);
                        BattleScene.Instance.CurrentPlayerCard().ResetPowerAndDamages();

                        BattleScene.Instance.CurrentPlayerCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, false);
                        BattleScene.Instance.CurrentPlayerCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, false);
                    });
                });
            });

            // The card tips to 90 degrees on X in 0.1 s as it starts to rise.
            BattleScene.Instance.CurrentPlayerCard().RotateTo(new Vector3(90f, 0f, 0f), 0.1f, 0f, LeanTweenType.linear);

            // The hit effect and sound come at 0.4 s, and the arena shake and the loser's position
            // reset at 0.5 s; none of these calls is stored in versusTweenID.
            LeanTween.delayedCall(0.4f, () =>
            {
                BattleScene.Instance.CurrentPlayerCard().ShowPlayerHitCardEffect();
                SoundMng.Instance.PlaySFX("card_hit_*", 1f);
            });

            LeanTween.delayedCall(0.5f, () =>
            {
                BattleScene.Instance.ArenaLayout.GetComponentInParent<ShakeThis>().Shake(0.1f, 0.2f);
                BattleScene.Instance.CurrentOpponentCard().ResetPosAndRot(0.2f, LeanTweenType.easeInQuad);
            });
        }
        else
        {
            // Mirrors the branch above, with the opponent's card striking the player's VS spot.
            var middle = BattleScene.Instance.CurrentOpponentCard().transform.position + (BattleScene.Instance.PlayerVSCardPos.position - BattleScene.Instance.CurrentOpponentCard().transform.position) / 2;
            LeanTween.move(BattleScene.Instance.CurrentOpponentCard().gameObject, middle + new Vector3(0, 7, 0), 0.3f).setEase(LeanTweenType.easeOutCirc).setOnComplete(() =>
            {
                middle = BattleScene.Instance.CurrentOpponentCard().transform.position + (BattleScene.Instance.PlayerVSCardPos.position - BattleScene.Instance.CurrentOpponentCard().transform.position) / 2;
                LeanTween.move(BattleScene.Instance.CurrentOpponentCard().gameObject, middle + new Vector3(0, 15, 0), 0.2f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() =>
                {
                    LeanTween.move(BattleScene.Instance.CurrentOpponentCard().gameObject, BattleScene.Instance.PlayerVSCardPos.position, 0.1f).setEase(LeanTweenType.easeInOutCirc).setOnComplete(() =>
                    {
                        BattleScene.Instance.CurrentOpponentCard().HideFury();
                        BattleScene.Instance.CurrentOpponentCard().ResetPosAndRot(0.5f, LeanTweenType.easeOutQuart);
                        BattleScene.Instance.CurrentOpponentCard().ResetPowerAndDamages();

                        BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, false);
                        BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, false);
                    });
                });
            });

            BattleScene.Instance.CurrentOpponentCard().RotateTo(new Vector3(90f, 0f, 0f), 0.1f, 0f, LeanTweenType.linear);

            LeanTween.delayedCall(0.4f, () =>
            {
                BattleScene.Instance.CurrentOpponentCard().ShowOpponentHitCardEffect();
                SoundMng.Instance.PlaySFX("card_hit_*", 1f);
            });

            LeanTween.delayedCall(0.5f, () =>
            {
                BattleScene.Instance.ArenaLayout.GetComponentInParent<ShakeThis>().Shake(0.1f, 0.2f);
                BattleScene.Instance.CurrentPlayerCard().ResetPosAndRot(0.2f, LeanTweenType.easeInQuad);
            });
        }

        // At 0.5 s the damage is taken from life and every card other than the two fighting ones,
        // matched by PosInBattle, bumps.
        LeanTween.delayedCall(0.5f, () =>
        {
            HitHealth();
            SoundMng.Instance.PlaySFX("card_hit_*", 1f);
            BattleScene.Instance.ArenaLayout.GetComponentInParent<ShakeThis>().Shake(0.2f, 0.3f);
            foreach(var card in BattleScene.Instance.PlayerCards)
            {
                if (card.CardInBattle.PosInBattle != BattleScene.Instance.CurrentPlayerCard().CardInBattle.PosInBattle)
                    card.Bump();
            }

            foreach (var card in BattleScene.Instance.OpponentCards)
            {
                if (card.CardInBattle.PosInBattle != BattleScene.Instance.CurrentOpponentCard().CardInBattle.PosInBattle)
                    card.Bump();
            }
        });

        // Scheduled at the same 0.5 s as the hit; HideLoserCard does not wait for the 0.25 s delay
        // inside HitHealth.
        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            versusTweenID = -1;
            HideLoserCard();
        }).uniqueId;
    }

    /// <summary>
    /// Sets the loser's local position to y 25 for the opponent or y -25 for the player, clears its
    /// fury, power and damage displays and restores hover, then waits 0.5 s for the post-fight
    /// abilities.
    /// </summary>
    private static void HideLoserCard()
    {
        if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
        {
            BattleScene.Instance.CurrentOpponentCard().HideFury();
            BattleScene.Instance.CurrentOpponentCard().transform.localPosition = new Vector3(0, 25, 0);
            BattleScene.Instance.CurrentOpponentCard().ResetPowerAndDamages();

            BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, false);
            BattleScene.Instance.CurrentOpponentCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, false);
        }
        else
        {
            BattleScene.Instance.CurrentPlayerCard().HideFury();
            BattleScene.Instance.CurrentPlayerCard().transform.localPosition = new Vector3(0, -25, 0);
            BattleScene.Instance.CurrentPlayerCard().ResetPowerAndDamages();

            BattleScene.Instance.CurrentPlayerCard().GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, false);
            BattleScene.Instance.CurrentPlayerCard().GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, false);
        }

        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            versusTweenID = -1;
            ApplyPostFightAbilities();
        }).uniqueId;
    }

    /// <summary>
    /// The damage is read from the winner's RoundDamage when HitHealth is called, before its 0.25 s
    /// delay, and that same number is used for both the life removal and the floating text.
    /// </summary>
    private static void HitHealth()
    {
        var roundDamages = BattleScene.Instance.CurrentPlayerCard().HasWonRound() ? BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundDamage : BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundDamage;

        LeanTween.delayedCall(0.25f, () =>
        {
            // Post-hit bonus feedback gets the loser's in-battle UI together with the winner's
            // battle player and card view.
            if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
            {
                FightFXsUI.Instance.ShowPostHitBonus(stoppedAbilities, BattleScene.Instance.OpponentInBattleUI, BattleMng.Instance.CurrentBattle.Player, BattleScene.Instance.CurrentPlayerCard());
            }
            else
            {
                FightFXsUI.Instance.ShowPostHitBonus(stoppedAbilities, BattleScene.Instance.PlayerInBattleUI, BattleMng.Instance.CurrentBattle.Opponent, BattleScene.Instance.CurrentOpponentCard());
            }

            SoundMng.Instance.PlaySFX("rift_hit_lifeonly", 1f);

            BattleScene.Instance.ArenaLayout.GetComponentInParent<ShakeThis>().Shake(0.5f, 0.33f);

            // Life is removed from the loser's UI and its avatar shows the hit, so a round the
            // player lost takes damage from the player's side.
            if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
            {
                BattleScene.Instance.OpponentInBattleUI.RemoveLife(roundDamages);
                BattleScene.Instance.OpponentInBattleUI.HitAvatar();
            }
            else
            {
                BattleScene.Instance.PlayerInBattleUI.RemoveLife(roundDamages);
                BattleScene.Instance.PlayerInBattleUI.HitAvatar();
            }

            // The "-N" text, e.g. "-4" for 4 damage, is placed beside the loser's life text: 1.5
            // to the right for the player, 1.5 to the left and 0.5 down for the opponent.
            FightFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + roundDamages.ToString(), !BattleScene.Instance.CurrentPlayerCard().HasWonRound(), FightFXsUI.TEXT_COLOR.HIT_LIFE, !BattleScene.Instance.CurrentPlayerCard().HasWonRound() ? BattleScene.Instance.PlayerInBattleUI.LifeText.transform.position + new Vector3(1.5f, 0f, 0f) : BattleScene.Instance.OpponentInBattleUI.LifeText.transform.position + new Vector3(-1.5f, -0.5f, 0f), 1f, 3f, false);
        });
    }

    /// <summary>
    /// Plays post-fight ability feedback under the same data, requirement and stop-flag test as the
    /// earlier phases, then moves to the bonuses after 0.1 s.
    /// </summary>
    private static void ApplyPostFightAbilities()
    {
        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.InfiltratedClanID, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability.AbilityData, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed)
            && stoppedAbilities[0] == BattleScene.Instance.CurrentPlayerCard().IsAbilityStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostFightAbility(stoppedAbilities, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus);
        }
        if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.InfiltratedClanID, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability.AbilityData, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed)
            && stoppedAbilities[2] == BattleScene.Instance.CurrentOpponentCard().IsAbilityStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostFightAbility(stoppedAbilities, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Ability, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Ability, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus);
        }

        versusTweenID = LeanTween.delayedCall(0.1f, () =>
        {
            versusTweenID = -1;
            ApplyPostFightBonuses();
        }).uniqueId;
    }

    /// <summary>
    /// Plays post-fight bonus feedback, passing the owner's in-battle UI before the other side's.
    /// After 0.5 s both attack texts are set to RoundAttack, here with no tune-out check, and
    /// ShowAllCards follows.
    /// </summary>
    private static void ApplyPostFightBonuses()
    {
        if (BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentPlayerCard().CardInBattle.InfiltratedClanID, true, BattleScene.Instance.CurrentPlayerCard().CardInBattle.Bonus.AbilityData, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed)
            && stoppedAbilities[1] == BattleScene.Instance.CurrentPlayerCard().IsBonusStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostFightBonus(true, BattleScene.Instance.PlayerInBattleUI, BattleScene.Instance.OpponentInBattleUI, BattleMng.Instance.CurrentBattle.Player, BattleScene.Instance.CurrentPlayerCard(), BattleScene.Instance.CurrentOpponentCard());
        }
        if (BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, BattleScene.Instance.CurrentOpponentCard().CardInBattle.InfiltratedClanID, false, BattleScene.Instance.CurrentOpponentCard().CardInBattle.Bonus.AbilityData, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed)
            && stoppedAbilities[3] == BattleScene.Instance.CurrentOpponentCard().IsBonusStopAdvantage())
        {
            FightFXsUI.Instance.ShowPostFightBonus(false, BattleScene.Instance.OpponentInBattleUI, BattleScene.Instance.PlayerInBattleUI, BattleMng.Instance.CurrentBattle.Opponent, BattleScene.Instance.CurrentOpponentCard(), BattleScene.Instance.CurrentPlayerCard());
        }

        versusTweenID = LeanTween.delayedCall(0.5f, () =>
        {
            BattleScene.Instance.PlayerAttackText.text = BattleScene.Instance.CurrentPlayerCard().CardInBattle.RoundAttack.ToString();
            BattleScene.Instance.OpponentAttackText.text = BattleScene.Instance.CurrentOpponentCard().CardInBattle.RoundAttack.ToString();

            versusTweenID = -1;
            ShowAllCards();
        }).uniqueId;
    }

    /// <summary>
    /// Deactivates both immortal VS effects and ends the versus 0.25 s later.
    /// </summary>
    private static void ShowAllCards()
    {
        BattleScene.Instance.PlayerImmortalVSEffect.SetActive(false);
        BattleScene.Instance.OpponentImmortalVSEffect.SetActive(false);

        versusTweenID = LeanTween.delayedCall(0.25f, () =>
        {
            versusTweenID = -1;
            EndVersus();
        }).uniqueId;
    }

    /// <summary>
    /// Writes the round to the battle log, winner first, with both card names, the pillz each used
    /// and both players' life and name, then hands control to BattleScene.OnPostRound. This is the
    /// last step on both the KO and the normal path.
    /// </summary>
    private static void EndVersus()
    {
        if (BattleScene.Instance.CurrentPlayerCard().HasWonRound())
        {
            BattleLogUI.Instance.AddToLog(T._("Player's {0} ({1} pillz) won the round against opponent's {2} ({3} pillz) ({4} {5} - {6} {7})", BattleScene.Instance.CurrentPlayerCard().Card.Name, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed, BattleScene.Instance.CurrentOpponentCard().Card.Name, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed, BattleMng.Instance.CurrentBattle.Player.Life, BattleMng.Instance.CurrentBattle.Player.Name, BattleMng.Instance.CurrentBattle.Opponent.Life, BattleMng.Instance.CurrentBattle.Opponent.Name));
        }
        else
        {
            BattleLogUI.Instance.AddToLog(T._("Opponent's {0} ({1} pillz) won the round against player's {2} ({3} pillz) ({4} {5} - {6} {7})", BattleScene.Instance.CurrentOpponentCard().Card.Name, BattleScene.Instance.CurrentOpponentCard().CardInBattle.PillzUsed, BattleScene.Instance.CurrentPlayerCard().Card.Name, BattleScene.Instance.CurrentPlayerCard().CardInBattle.PillzUsed, BattleMng.Instance.CurrentBattle.Player.Life, BattleMng.Instance.CurrentBattle.Player.Name, BattleMng.Instance.CurrentBattle.Opponent.Life, BattleMng.Instance.CurrentBattle.Opponent.Name));
        }

        BattleScene.Instance.OnPostRound();
    }
}

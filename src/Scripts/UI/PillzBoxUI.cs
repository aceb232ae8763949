/*
 * Runs the pillz-betting panel for one of the player's cards. Show spawns one slot per pillz the
 * player holds, and the plus, minus, slot and fury handlers change how many pillz are bet. After
 * each change, RefreshPillz recomputes the slot visuals, the predicted attack, the player's
 * remaining pillz display and the card's ability and bonus condition marks. When
 * CurrentFreePillzIndex is above zero, pillzPlayed includes one free pillz, which is subtracted
 * before the bet is reported to BattleMng or priced into the attack. Opening and closing the panel
 * are announced to the opponent over SocketMng.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using TMPro;

public class PillzBoxUI : MonoBehaviour
{
    [Header("Pillz")]
    public Transform pillzLayout;
    public GameObject pillzInBoxPrefab;

    [Header("Fury")]
    public Button furyBtn;
    public PillzInBoxPrefab furyPillz1;
    public PillzInBoxPrefab furyPillz2;
    public PillzInBoxPrefab furyPillz3;
    public Sprite furyNormalSprite;
    public Sprite furyGraySprite;
    public Image furyDisabledWeatherIcon;

    [Header("Overdose")]
    public Button overdoseBtn;
    public GameObject overdoseChecked;

    [Header("Attack")]
    public TextMeshProUGUI attackText;

    [Header("Fight button")]
    public GameObject fightBtn;

    [Header("Fury Particles")]
    [SerializeField] private ParticleSystem furyLoopParticles;
    [SerializeField] private GameObject furyFlamesBurstVFX;
    [SerializeField] private GameObject furyBurstVFX;
    [SerializeField] private GameObject furySmallBurstVFX;
    [SerializeField] private ParticleSystem furyButtonLoopParticles;
    [SerializeField] private GameObject furyButtonFlamesBurstVFX;

    [Header("Overdose Particles")]
    [SerializeField] private ParticleSystem overdoseLoopParticles;
    [SerializeField] private GameObject overdoseFlamesBurstVFX;
    [SerializeField] private GameObject overdoseBurstVFX;
    [SerializeField] private GameObject overdoseSmallBurstVFX;
    [SerializeField] private ParticleSystem overdoseButtonLoopParticles;
    [SerializeField] private GameObject overdoseButtonFlamesBurstVFX;
    
    [Header("Gray material")]
    [SerializeField] private Material grayMat;

    private CardPrefab card;
    /// <summary>
    /// Number of slots lit as bet, including the free pillz when one is granted; its floor is 1 in
    /// that case and 0 otherwise.
    /// </summary>
    private int pillzPlayed = 0;
    /// <summary>
    /// Compared in RefreshPillz to choose a plus or minus bounce; ClearPillz resets it to 0.
    /// </summary>
    private int oldAttack = 0; // Track previous attack value

    private bool fury = false;
    /// <summary>
    /// isOverdose means the card's owner has overdose available, which replaces the fury button;
    /// isOverdoseEnabled is whether the player has switched it on.
    /// </summary>
    private bool isOverdose = false;
    private bool isOverdoseEnabled = false;

    public void Show(CardPrefab c)
    {   
        card = c;
        
        gameObject.SetActive(true);

        // Send OPEN_PILLZBOX event to opponent
        if (BattleScene.Instance != null && BattleMng.Instance.CurrentBattle != null)
        { 
            SocketMng.Instance.SendDirectEvent(
                BattleMng.Instance.CurrentBattle.Opponent.ID,
                SocketMng.EVENT_TYPE.OPEN_PILLZBOX,
                card.CardInBattle.InBattleID.ToString(), 
                "" 
            );
        }

        // Pre-lights the free pillz; ClearPillz, called below, sets the same floor again.
        if (SettingsMng.Instance.CurrentFreePillzIndex > 0 && pillzPlayed == 0)
        {
            pillzPlayed = 1; 
        }

        // Overdose is read from whichever side owns the card, and the fury and overdose buttons
        // are never shown together.
        isOverdose = card.CardInBattle.IsPlayerCard
            ? BattleMng.Instance.CurrentBattle.Player.HasOverdose()
            : BattleMng.Instance.CurrentBattle.Opponent.HasOverdose();
        
        furyBtn.gameObject.SetActive(!isOverdose);
        isOverdoseEnabled = false;
        overdoseBtn.gameObject.SetActive(isOverdose);
        
        // Order matters: ClearPillz resets the bet and removes old slots before SpawnPillz creates
        // new ones and RefreshPillz draws them.
        Unfold();
        ClearPillz();
        SpawnPillz();
        RefreshPillz();
    }
    
    public void Hide(bool keepPillzPlayed = false)
    {
        if (card != null && BattleScene.Instance != null && BattleMng.Instance.CurrentBattle != null)
        {
            // Send CLOSE_PILLZBOX to opponent
            SocketMng.Instance.SendDirectEvent(
                BattleMng.Instance.CurrentBattle.Opponent.ID,
                SocketMng.EVENT_TYPE.CLOSE_PILLZBOX,
                card.CardInBattle.InBattleID.ToString(),
                ""
            );
            
            // Removes the ability and bonus pillz marks that RefreshPillz set on the card.
            card.SetAbilityPillzCheck(false, false);
            card.SetBonusPillzCheck(false, false);
        }
        
        // RefreshPillz shows the player's pillz minus the bet, so the full count is shown again
        // unless the caller keeps that preview.
        if (!keepPillzPlayed && BattleMng.Instance.CurrentBattle != null)
        {
            BattleScene.Instance.PlayerInBattleUI.SetPillz(BattleMng.Instance.CurrentBattle.Player.Pillz);
        }
        
        // Every fury and overdose effect is switched off so that a later Show starts with none of
        // them running.
        furyLoopParticles.gameObject.SetActive(false);
        furyFlamesBurstVFX.SetActive(false);
        furyBurstVFX.SetActive(false);
        furySmallBurstVFX.SetActive(false);
        furyButtonLoopParticles.gameObject.SetActive(false);
        furyButtonFlamesBurstVFX.SetActive(false);
        
        overdoseLoopParticles.gameObject.SetActive(false);
        overdoseFlamesBurstVFX.SetActive(false);
        overdoseBurstVFX.SetActive(false);
        overdoseSmallBurstVFX.SetActive(false);
        overdoseButtonLoopParticles.gameObject.SetActive(false);
        overdoseButtonFlamesBurstVFX.SetActive(false);

        ClearPillz();
        Fold();
    }

    private void SpawnPillz()
    {
        // Slots are numbered from 0 and report clicks to OnSlot with that index; the attack text
        // starts at the card's evo power until RefreshPillz replaces it.
        for (int i = 0; i < BattleMng.Instance.CurrentBattle.Player.Pillz; i++)
        {
            GameObject newPillz = Instantiate(pillzInBoxPrefab, pillzLayout, false);
            newPillz.GetComponent<PillzInBoxPrefab>().Index = i;
            newPillz.GetComponent<PillzInBoxPrefab>().OnSlot = OnSlot;
        }

        attackText.text = card.CardInBattle.GetEvo().Power.ToString();
    }
    
    public void RefreshPillz()
    {
        var i = 0;
        foreach (Transform pillz in pillzLayout)
        {
            // With fury on, the last GetFuryCost slots are marked as reserved: with 5 pillz and a
            // cost of 2, slots 3 and 4 show the fury overlay.
            pillz.gameObject.GetComponent<PillzInBoxPrefab>().OnFury.SetActive(i >= BattleMng.Instance.CurrentBattle.Player.Pillz - BattleMng.Instance.GetFuryCost() && fury);
            pillz.gameObject.GetComponent<PillzInBoxPrefab>().PillzImg.SetActive(i < pillzPlayed);
            // Slot 0 holds the free pillz and is grayed.
            if (SettingsMng.Instance.CurrentFreePillzIndex > 0 && i == 0)
            {
                pillz.gameObject.GetComponent<PillzInBoxPrefab>().SetGray();
            }
            i++;
        }

        if (isOverdose)
        {
            overdoseChecked.SetActive(isOverdoseEnabled);
        }
        else
        {
            furyDisabledWeatherIcon.gameObject.SetActive(BattleMng.Instance.IsFuryDisabledByWeather());
            // Fury can be switched on only when the player holds at least its cost and the weather
            // does not disable it.
            if (BattleMng.Instance.CurrentBattle.Player.Pillz < BattleMng.Instance.GetFuryCost() || BattleMng.Instance.IsFuryDisabledByWeather()) 
            {
                furyBtn.interactable = false;
                furyBtn.GetComponent<Image>().sprite = furyGraySprite;
            }
            else
            {
                furyBtn.interactable = true;
                furyBtn.GetComponent<Image>().sprite = furyNormalSprite;
            }
            // One fury icon is shown per pillz of fury cost, up to three (a cost of 2 shows the
            // first two), and the icons are lit only while fury is on.
            furyPillz1.gameObject.SetActive(BattleMng.Instance.GetFuryCost() > 0);
            furyPillz1.PillzImg.SetActive(fury);
            furyPillz2.gameObject.SetActive(BattleMng.Instance.GetFuryCost() > 1);
            furyPillz2.PillzImg.SetActive(fury);
            furyPillz3.gameObject.SetActive(BattleMng.Instance.GetFuryCost() > 2);
            furyPillz3.PillzImg.SetActive(fury);
        }

        // Attack is power times the paid pillz plus one power for the card itself. With power 3
        // and pillzPlayed 3 including a free pillz, (3-1)*3+3 gives 9; with no free pillz,
        // pillzPlayed 2 gives the same 9.
        var newAttack = ((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? (pillzPlayed-1) : (pillzPlayed)) * card.CardInBattle.GetEvo(card.CardInBattle.Level).Power + card.CardInBattle.GetEvo(card.CardInBattle.Level).Power;
        attackText.text = newAttack.ToString();

        // Equal values produce no bounce.
        if (oldAttack < newAttack)
        {
            attackText.GetComponent<BounceEffect>().BouncePlus(true);
        }
        else if (oldAttack > newAttack)
        {
            attackText.GetComponent<BounceEffect>().BounceMinus(true);
        }

        oldAttack = newAttack;

        // Previews the pillz left after the bet and any fury cost; Hide restores the full count.
        BattleScene.Instance.PlayerInBattleUI.SetPillz(BattleMng.Instance.CurrentBattle.Player.Pillz - (pillzPlayed + (fury ? BattleMng.Instance.GetFuryCost() : 0)));
        
        //ABILITY
        if (card.CardInBattle.Ability.AbilityData.BetPillzLink != null && !card.CardInBattle.Ability.AbilityData.BetPillzLink.Equals("no"))
        {
            // The tested count is the paid pillz plus one in both modes, because with a free pillz
            // pillzPlayed already holds the extra one. A "more" link marks the condition met when
            // that count is at most ValueCondition, and a "less" link when it is at least; with
            // ValueCondition 3 and a count of 3, both are met. Links that are null or "no" leave
            // the mark unchanged.
            if (card.CardInBattle.Ability.AbilityData.BetPillzLink.Equals("more"))
            {
                if (((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? pillzPlayed : pillzPlayed+1) <= card.CardInBattle.Ability.AbilityData.ValueCondition)
                {
                    card.SetAbilityPillzCheck(true, true);
                }
                else
                {
                    card.SetAbilityPillzCheck(true, false);
                }
            }
            else if (card.CardInBattle.Ability.AbilityData.BetPillzLink.Equals("less"))
            {
                if (((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? pillzPlayed : pillzPlayed+1) >= card.CardInBattle.Ability.AbilityData.ValueCondition)
                {
                    card.SetAbilityPillzCheck(true, true);
                }
                else
                {
                    card.SetAbilityPillzCheck(true, false);
                }
            }
        }
        
        //BONUS
        if (card.CardInBattle.Bonus.AbilityData.BetPillzLink != null && !card.CardInBattle.Bonus.AbilityData.BetPillzLink.Equals("no"))
        {
            // Applies the same rule as the ability block, using the bonus and its own
            // ValueCondition.
            if (card.CardInBattle.Bonus.AbilityData.BetPillzLink.Equals("more"))
            {
                if (((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? pillzPlayed : pillzPlayed+1) <= card.CardInBattle.Bonus.AbilityData.ValueCondition)
                {
                    card.SetBonusPillzCheck(true, true);
                }
                else
                {
                    card.SetBonusPillzCheck(true, false);
                }
            }
            else if (card.CardInBattle.Bonus.AbilityData.BetPillzLink.Equals("less"))
            {
                if (((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? pillzPlayed : pillzPlayed+1) >= card.CardInBattle.Bonus.AbilityData.ValueCondition)
                {
                    card.SetBonusPillzCheck(true, true);
                }
                else
                {
                    card.SetBonusPillzCheck(true, false);
                }
            }
        }
    }

    public void OnPlusPillz()
    {
        // Stops when the bet plus any reserved fury cost already uses every pillz: with 5 pillz, a
        // fury cost of 2 and 3 bet, nothing is added.
        if (pillzPlayed + (fury ? BattleMng.Instance.GetFuryCost() : 0) >= BattleMng.Instance.CurrentBattle.Player.Pillz)
            return;
            
        pillzPlayed += 1;
        
        // Notes 1 to 12 follow the bet size; larger bets reuse note 13, and a bet of 0 plays note
        // 1.
        if (pillzPlayed <= 12)
        {
            SoundMng.Instance.PlaySFX("pillz_note_" + (pillzPlayed > 0 ? pillzPlayed : 1), 1);
        }
        else
        {
            SoundMng.Instance.PlaySFX("pillz_note_13", 1);
        }
        
        //Bounce battle button
        fightBtn.GetComponent<BounceEffect>().Bounce(true, 0.1f, 0f);
        
        RefreshPillz();
    }

    public void OnMinusPillz()
    {
        // The bet cannot go below its floor, which is 1 with a free pillz and 0 without.
        if (pillzPlayed <= ((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? 1 : 0))
            return;
            
        pillzPlayed -= 1;
        if (pillzPlayed <= 12)
        {
            SoundMng.Instance.PlaySFX("pillz_note_" + (pillzPlayed > 0 ? pillzPlayed : 1), 1);
        }
        else
        {
            SoundMng.Instance.PlaySFX("pillz_note_13", 1);
        }
        
        //Bounce battle button
        fightBtn.GetComponent<BounceEffect>().Bounce(true, 0.1f, 0f);
        
        RefreshPillz();
    }

    public void OnFury()
    {
        // One button toggles three ways: overdose on or off when overdose is available, otherwise
        // fury off if it is on, otherwise fury on.
        if (isOverdose)
        {
            if (isOverdoseEnabled)
            {
                // Switching off only stops emission, so particles already emitted play out instead
                // of vanishing.
                isOverdoseEnabled = false;
                
                var overdoseMainEmission = overdoseLoopParticles.emission;
                overdoseMainEmission.enabled = false;
                
                var overdoseButtonMainEmission = overdoseButtonLoopParticles.emission;
                overdoseButtonMainEmission.enabled = false;
            }
            else
            {
                SoundMng.Instance.PlaySFX("fight_overdose", 1);
                isOverdoseEnabled = true;
                
                // Each effect is deactivated and then reactivated so its bursts replay from the
                // start on every toggle.
                overdoseLoopParticles.gameObject.SetActive(false);
                overdoseLoopParticles.gameObject.SetActive(true);
                var overdoseMainEmission = overdoseLoopParticles.emission;
                overdoseMainEmission.enabled = true;
                overdoseFlamesBurstVFX.SetActive(false);
                overdoseFlamesBurstVFX.SetActive(true);
                overdoseBurstVFX.SetActive(false);
                overdoseBurstVFX.SetActive(true);
                overdoseSmallBurstVFX.SetActive(false);
                overdoseSmallBurstVFX.SetActive(true);
                
                overdoseButtonLoopParticles.gameObject.SetActive(false);
                overdoseButtonLoopParticles.gameObject.SetActive(true);
                var overdoseButtonMainEmission = overdoseButtonLoopParticles.emission;
                overdoseButtonMainEmission.enabled = true;
                overdoseButtonFlamesBurstVFX.SetActive(false);
                overdoseButtonFlamesBurstVFX.SetActive(true);
                
                //Bounce overdose button
                overdoseBtn.GetComponent<BounceEffect>().Bounce(true, 0.1f, 0f);
            }
        }
        else if (fury)
        {
            fury = false;
            
            var furyMainEmission = furyLoopParticles.emission;
            furyMainEmission.enabled = false;
                
            var furyButtonMainEmission = furyButtonLoopParticles.emission;
            furyButtonMainEmission.enabled = false;
        }
        else
        {
            // Fury needs its cost in pillz, plus one more when a free pillz is counted.
            if (BattleMng.Instance.CurrentBattle.Player.Pillz < ((SettingsMng.Instance.CurrentFreePillzIndex > 0) ? BattleMng.Instance.GetFuryCost()+1 : BattleMng.Instance.GetFuryCost()))
                return;

            SoundMng.Instance.PlaySFX("fight_fury_" + Random.Range(1, 6), 1);
            // Lowers the bet so that the bet plus the fury cost fits: with 6 pillz, a cost of 3
            // and 5 bet, the bet drops to 3.
            if (pillzPlayed + BattleMng.Instance.GetFuryCost() >
                BattleMng.Instance.CurrentBattle.Player.Pillz)
            {
                pillzPlayed = BattleMng.Instance.CurrentBattle.Player.Pillz - BattleMng.Instance.GetFuryCost();
            }

            //HANDLE VFX & SFX
            fury = true;
            
            furyLoopParticles.gameObject.SetActive(false);
            furyLoopParticles.gameObject.SetActive(true);
            var furyMainEmission = furyLoopParticles.emission;
            furyMainEmission.enabled = true;
            furyFlamesBurstVFX.SetActive(false);
            furyFlamesBurstVFX.SetActive(true);
            furyBurstVFX.SetActive(false);
            furyBurstVFX.SetActive(true);
            furySmallBurstVFX.SetActive(false);
            furySmallBurstVFX.SetActive(true);
            
            furyButtonLoopParticles.gameObject.SetActive(false);
            furyButtonLoopParticles.gameObject.SetActive(true);
            var furyButtonMainEmission = furyButtonLoopParticles.emission;
            furyButtonMainEmission.enabled = true;
            furyButtonFlamesBurstVFX.SetActive(false);
            furyButtonFlamesBurstVFX.SetActive(true);
        }
        
        //Bounce battle button
        fightBtn.GetComponent<BounceEffect>().Bounce(true, 0.1f, 0f);

        RefreshPillz();
    }

    private void ClearPillz()
    {
        // Resets the bet to its floor and clears fury; isOverdoseEnabled is reset by Show instead.
        pillzPlayed = SettingsMng.Instance.CurrentFreePillzIndex > 0 ? 1 : 0;
        oldAttack = 0;
        fury = false;
        
        foreach (Transform child in pillzLayout)
        {
            // Slot objects are destroyed rather than reused, and SpawnPillz builds new ones.
            Destroy(child.gameObject);
        }
    }

    public void OnPlayCard()
    {
        // Playing is blocked when the minimum bet is not met but the player could afford it; a
        // player holding fewer pillz than the minimum can still play. The count shown in the popup
        // adds one when a free pillz is granted.
        if (BattleMng.Instance.MinimumPillzToPlay() > pillzPlayed && BattleMng.Instance.CurrentBattle.Player.Pillz >= BattleMng.Instance.MinimumPillzToPlay())
        {
            GenericPopupView.Instance.Show(T._("Wind weather"),
                                           T._("You must play at least {0} pillz",
                                               SettingsMng.Instance.CurrentFreePillzIndex > 0 ? BattleMng.Instance.CurrentBattle.BattleWeather.Value + 1 : BattleMng.Instance.CurrentBattle.BattleWeather.Value));
            return;
        }

        SoundMng.Instance.PlaySFX("button_play", 1);

        // The reported bet excludes the free pillz, and the boost flag is set by either fury or an
        // enabled overdose.
        BattleMng.Instance.PlayCard(card.CardInBattle, SettingsMng.Instance.CurrentFreePillzIndex > 0 ? pillzPlayed-1 : pillzPlayed, fury || isOverdoseEnabled);
        BattleScene.Instance.CardInBattleZoomedUI.CloseZoom(true);
        // Tips are looked up at PosInBattle minus 1.
        BattleScene.Instance.BattleTips[card.CardInBattle.PosInBattle - 1].Hide();
    }

    public void OnSlot(int index)
    {
        // Clicking slot index bets index + 1 pillz, provided that plus any fury cost fits: with 5
        // pillz and a fury cost of 2, index 2 is accepted and index 3 is ignored.
        if (BattleMng.Instance.CurrentBattle.Player.Pillz < index + (fury ? BattleMng.Instance.GetFuryCost() + 1 : 1))
            return;

        pillzPlayed = index + 1;
        if (pillzPlayed <= 12)
        {
            SoundMng.Instance.PlaySFX("pillz_note_" + (pillzPlayed > 0 ? pillzPlayed : 1), 1);
        }
        else
        {
            SoundMng.Instance.PlaySFX("pillz_note_13", 1);
        }
        
        //Bounce battle button
        fightBtn.GetComponent<BounceEffect>().Bounce(true, 0.1f, 0f);

        RefreshPillz();
    }

    #region Tween

    /// <summary>
    /// Id of the running scale tween, or -1 when none; Unfold and Fold each cancel the previous
    /// tween before starting their own.
    /// </summary>
    private int unfoldTweenID = -1;

    private void Unfold()
    {
        if (unfoldTweenID != -1)
        {
            LeanTween.cancel(unfoldTweenID);
            unfoldTweenID = -1;
        }

        transform.localScale = new Vector3(0, 1, 1);
        unfoldTweenID = LeanTween.scaleX(gameObject, 1, 0.25f)
            .setEase(LeanTweenType.easeOutBack)
            .setOnComplete(() =>
            {
                unfoldTweenID = -1;
            }).uniqueId;
    }

    private void Fold()
    {
        if (unfoldTweenID != -1)
        {
            LeanTween.cancel(unfoldTweenID);
            unfoldTweenID = -1;
        }

        unfoldTweenID = LeanTween.scaleX(gameObject, 0, 0.1f)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() =>
            {
                // The panel is deactivated only when the fold completes; an Unfold started before
                // then cancels the fold and keeps the panel active.
                gameObject.SetActive(false);
                unfoldTweenID = -1;
            }).uniqueId;
    }

    #endregion Tween
}

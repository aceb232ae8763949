/*
 * Shows one rift card on a 3D card model and animates its changes. SetCard stores the card and
 * passes it to CheckForEffects. When a different character arrives, or on first display, it
 * redraws everything: name, power, stars, rarity frame, materials, illustration and stage
 * modifier. When the same character is updated, it compares the remembered level and power with
 * the new ones and plays a level or power tween instead. The level shown is always the card's
 * level minus GetLevelMalus, which comes from stage variables on the card's slot. The animation
 * methods tween the first child transform with LeanTween and hold isAnimating, which makes hover
 * calls do nothing. The VFX methods switch particle objects on and hide them again after a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The cardShape renderer must have at least four material slots: slot 1 takes the faction frame,
/// slot 2 the character illustration and slot 3 the background. Only those three slots are
/// rewritten.
/// </summary>
public class RiftCardPrefab : MonoBehaviour
{
    [Header("Cards infos")]
    [SerializeField] private TextMeshPro nameText;
    [SerializeField] private SpriteRenderer raritySprite;
    [SerializeField] private TextMeshPro powerText;
    [SerializeField] private SpriteRenderer pillzSpriteRenderer;
    /// <summary>
    /// RefreshInfos only touches these when the list holds at least five entries, with index 0 to 4
    /// standing for levels 1 to 5.
    /// </summary>
    [SerializeField] private List<SpriteRenderer> stars;
    /// <summary>
    /// Drawn on stars whose levels are taken away by an EVO_DOWN stage variable.
    /// </summary>
    [SerializeField] private Sprite starMalus;

    [Header("Cards shape")]
    [SerializeField] private GameObject cardShape;

    [Header("Illustration materials")]
    [SerializeField] private Material characterMat;
    [SerializeField] private Material prismaticCharacterMat;
    [SerializeField] private Material uniqueCharacterMat;

    [Header("Cards factions")]
    [SerializeField] private Material guardianMat;
    [SerializeField] private Material urbanMat;
    [SerializeField] private Material activistMat;
    [SerializeField] private Material psychoMat;
    [SerializeField] private Material supernaturalMat;
    [SerializeField] private Material technophileMat;
    [SerializeField] private Material leaderMat;
    [SerializeField] private Material oculusMat;

    [Header("Cards factions prismatic")]
    [SerializeField] private Material guardianMatPrismatic;
    [SerializeField] private Material urbanMatPrismatic;
    [SerializeField] private Material activistMatPrismatic;
    [SerializeField] private Material psychoMatPrismatic;
    [SerializeField] private Material supernaturalMatPrismatic;
    [SerializeField] private Material technophileMatPrismatic;
    [SerializeField] private Material leaderMatPrismatic;
    [SerializeField] private Material oculusMatPrismatic;

    [Header("Cards factions backgrounds")]
    [SerializeField] private Material normalBackgroundMat;
    [SerializeField] private Material leaderBackgroundMat;
    [SerializeField] private Material normalBackgroundMatPrismatic;

    [SerializeField] private Material goldenBackgroundMat;
    [SerializeField] private Material sapphireBackgroundMat;
    [SerializeField] private Material frostBackgroundMat;
    [SerializeField] private Material wonderBackgroundMat;

    [SerializeField] private Material andromedaBackgroundMat;
    [SerializeField] private Material knightBackgroundMat;
    [SerializeField] private Material voidBackgroundMat;

    [Header("Card rarities")]
    [SerializeField] private Sprite[] rarities;

    [Header("VFX")]
    [SerializeField] private GameObject playerHitCardVFX;
    [SerializeField] private GameObject opponentHitCardVFX;
    [SerializeField] private GameObject levelUpCardVFX;
    [SerializeField] private GameObject glowCardVFX;
    [SerializeField] private GameObject powerUpVFX;
    [SerializeField] private GameObject factionVFX;

    [Header("Bonus")]
    [SerializeField] private TextMeshPro infoText;
    [SerializeField] private SpriteRenderer slotSprite;

    [Header("Effects Prefabs")]
    [SerializeField] private bool shouldPlayOpponentVortexSound;
    [SerializeField] private GameObject portalEffectPrefab;


    [Header("Particles FXs")]
    [SerializeField] private GameObject knightBlazeParticles;
    [SerializeField] private GameObject andromedaParticles;
    [SerializeField] private GameObject voidParticles;

    private int currentCharacterID;

    /// <summary>
    /// The last values CheckForEffects drew. A value of -1 means nothing has been drawn yet, which
    /// forces a full redraw. oldLevel holds the effective level after the malus, not the raw card
    /// level.
    /// </summary>
    private int oldCharID = -1;
    private int oldLevel = -1;
    private int oldPower = -1;

    public int CurrentCharacterID
    {
        get { return currentCharacterID; }
    }

    private RiftCard card;
    public RiftCard Card
    {
        get { return card; }
    }

    /// <summary>
    /// Decides which side's stage variables apply, which hit VFX plays and which way the arena and
    /// versus animations move.
    /// </summary>
    private bool inPlayerHand;
    public bool InPlayerHand
    {
        get { return inPlayerHand; }
        set { inPlayerHand = value; }
    }

    /// <summary>
    /// Set by ShowTerrainModifier when a SWITCH stage variable sits on this card's slot and side.
    /// </summary>
    private bool noSwitch;
    public bool NoSwitch
    {
        get { return noSwitch; }
    }

    private bool isGlowing;
    public bool IsGlowing
    {
        get { return isGlowing; }
    }

    /// <summary>
    /// Info cards ignore stage variables and hover. SetCard also resets their remembered values, so
    /// they always get a full redraw.
    /// </summary>
    private bool isInfoCard;

    /// <summary>
    /// Unique IDs of the running hover and select LeanTween tweens, or -1 when none is running. The
    /// running one is cancelled before a new one starts, so two moves never fight over the child
    /// transform.
    /// </summary>
    private int hoverTweenID = -1;
    private int selectTweenID = -1;

    /// <summary>
    /// Set by ShowTerrainModifier. The power animations use them to choose the text colour they
    /// fade back to.
    /// </summary>
    private bool hasPowerBonus;
    private bool hasPowerMalus;

    /// <summary>
    /// True while a scripted animation runs, and hover calls are ignored during that time. It is
    /// cleared in the completion callbacks, except after OnSelect, where only OnDeselect clears it.
    /// </summary>
    private bool isAnimating;

    #region General card prefab feature
    /// <summary>
    /// Takes a card and decides between an animated update and a full redraw. For info cards the
    /// remembered values are set to -1 first, so the check that follows always redraws in full. The
    /// sibling index follows card.Position, so the order in the hierarchy matches the slot order.
    /// </summary>
    public void SetCard(RiftCard c, bool isInfo = false, bool delayLeaderPower = false)
    {
        isInfoCard = isInfo;

        if (isAnimating)
            Debug.Log("WARNING, SET " + c.Name + " WHILE ANIMATING");

        card = c;

        if (isInfoCard)
        {
            oldCharID = -1;
            oldLevel = -1;
            oldPower = -1;
        }

        currentCharacterID = card.CharacterID;
        transform.SetSiblingIndex(c.Position);

        CheckForEffects(delayLeaderPower);

        CheckForFactionFX();
    }

    /// <summary>
    /// When the same character was already shown, a change in effective level plays a level
    /// animation, and power is only animated when the level did not change. Example: oldLevel 2,
    /// Level 4 and malus 1 give an effective level of 3, which is above 2, so LevelUpAnim runs.
    /// Otherwise the baseline is recorded and every part is redrawn without animation.
    /// </summary>
    private void CheckForEffects(bool delayLeaderPower = false)
    {
        if (oldLevel > -1 && oldCharID == card.CharacterID)
        {
            bool alreadyPlayed = false;
            if (oldLevel < card.Level - GetLevelMalus())
            {
                alreadyPlayed = true;
                LevelUpAnim();
            }
            else if (oldLevel > card.Level - GetLevelMalus())
            {
                alreadyPlayed = true;
                LevelDownAnim();
            }

            if (!alreadyPlayed)
            {
                if (oldPower < card.Power)
                {
                    bool skipFirstPowerAnim = false;

                    // Do not play power up anim if new leader is displayed (can be caused when opponent level up a troup and spawn a leader)
                    if (card.IsLeader && RiftMng.Instance != null)
                    {
                        // Example in normal mode: old power 5 and a leader with power 6 skip the
                        // VFX and only refresh the text. In prismatic mode the step is 10, so 20
                        // to 30 is skipped.
                        if (oldPower + (RiftMng.Instance.CurrentRift.PrismaticMode ? 10 : 1) == card.Power)
                        {
                            skipFirstPowerAnim = true;
                        }
                    }

                    PowerUpAnim(skipFirstPowerAnim, delayLeaderPower);
                }
                else if (oldPower > card.Power)
                    PowerDownAnim(delayLeaderPower);
            }

            // Stored after the animations are scheduled, so the next SetCard compares against the
            // values now being shown.
            oldPower = card.Power;
            oldLevel = card.Level - GetLevelMalus();
        }
        else
        {
            oldCharID = card.CharacterID;
            oldLevel = card.Level - GetLevelMalus();
            oldPower = card.Power;

            RefreshShape();
            RefreshInfos(false);
            RefreshRarity();
            RefreshPicture();
            ShowTerrainModifier();
        }
    }

    /// <summary>
    /// The info panel grows from zero scale only when it was hidden, so calling this again does not
    /// restart the pop-in. The text is the leader bonus description for this character, and the
    /// last argument tells whether the card has a non-empty State.
    /// </summary>
    public void ShowBonus()
    {
        bool wasActive = infoText.transform.parent.gameObject.activeSelf;
        infoText.transform.parent.gameObject.SetActive(true);
        if (!wasActive)
        {
            infoText.transform.parent.localScale = Vector3.zero;
            LeanTween.scale(infoText.transform.parent.gameObject, new Vector3(1.45f, 1.35f, 22f), 0.25f).setEase(LeanTweenType.easeOutSine);
        }
        RiftConfig.GetLeaderSkillDescriptionInTranslatable(RiftMng.Instance.GetLeaderBonus(card.CharacterID), infoText.GetComponent<Translatable>(), !string.IsNullOrEmpty(card.State));
    }

    public void HideBonus()
    {
        infoText.transform.parent.gameObject.SetActive(false);
        slotSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the power colour and the bonus flags, then scans every stage variable of the current
    /// stage for ones on this card's Position and side. Each match shows the panel and slot sprite
    /// and schedules its description. SWITCH sets noSwitch. POWER_UP and POWER_DOWN tint the power
    /// text, but only when the card is not Pickable. With no match, the panel and slot are hidden.
    /// </summary>
    public void ShowTerrainModifier()
    {
        // White is set before the info-card return, so info cards also lose any earlier tint.
        powerText.color = Color.white;

        if (isInfoCard)
            return;

        noSwitch = false;
        hasPowerBonus = false;
        hasPowerMalus = false;

        bool alreadyPlayed = false;
        foreach (RiftStageVariableSet variableSet in RiftMng.Instance.CurrentRift.Stage.StageVariablesSets)
        {
            foreach (RiftStageVariable stageVariable in variableSet.StageVariables)
            {
                if (stageVariable.Position != card.Position || stageVariable.AffectsPlayer != inPlayerHand)
                    continue;

                alreadyPlayed = true;

                bool wasActive = infoText.transform.parent.gameObject.activeSelf;
                infoText.transform.parent.gameObject.SetActive(true);
                slotSprite.gameObject.SetActive(true);
                // The text is cleared at once and the translated description is filled in 0.1s
                // later.
                infoText.GetComponent<Translatable>().X_Start("").Translate();
                if (!wasActive)
                {
                    infoText.transform.parent.localScale = Vector3.zero;
                    LeanTween.scale(infoText.transform.parent.gameObject, new Vector3(1.45f, 1.35f, 22f), 0.25f).setEase(LeanTweenType.easeOutSine);
                }
                // Each foreach iteration has its own stageVariable in C#, so each delayed call
                // describes its own variable.
                LeanTween.delayedCall(0.1f, () =>
                {
                    infoText.GetComponent<Translatable>().T_Start(RiftConfig.GetStageVariableDescription((RiftConfig.STAGE_VARIABLE)stageVariable.ID, stageVariable.Intensity)).Translate();
                });

                if (stageVariable.ID == (int)RiftConfig.STAGE_VARIABLE.SWITCH)
                {
                    noSwitch = true;
                }

                if (!card.Pickable)
                {
                    if (stageVariable.ID == (int)RiftConfig.STAGE_VARIABLE.POWER_UP)
                    {
                        powerText.color = Color.green;
                        hasPowerBonus = true;
                    }
                    else if (stageVariable.ID == (int)RiftConfig.STAGE_VARIABLE.POWER_DOWN)
                    {
                        powerText.color = Color.red;
                        hasPowerMalus = true;
                    }
                }
            }
        }
        if (!alreadyPlayed)
        {
            infoText.transform.parent.gameObject.SetActive(false);
            slotSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns how many levels the first matching EVO_DOWN variable on this slot and side takes
    /// away. The result is limited so the effective level never drops below MinLevel. Example:
    /// Level 3, MinLevel 1 and Intensity 4 give 3 - 4 = -1, which is below 1, so the result is 2
    /// and the effective level is 1. Info cards and slots without EVO_DOWN give 0. This reads card,
    /// so SetCard must run first.
    /// </summary>
    public int GetLevelMalus()
    {
        if (isInfoCard)
            return 0;

        foreach (RiftStageVariableSet variableSet in RiftMng.Instance.CurrentRift.Stage.StageVariablesSets)
        {
            foreach (RiftStageVariable stageVariable in variableSet.StageVariables)
            {
                if (stageVariable.Position != card.Position || stageVariable.AffectsPlayer != inPlayerHand)
                    continue;

                if (stageVariable.ID == (int)RiftConfig.STAGE_VARIABLE.EVO_DOWN)
                {
                    // If card become to weak, reduce the malus
                    if (card.Level - stageVariable.Intensity < card.MinLevel)
                    {
                        return card.Level - card.MinLevel;
                    }

                    return stageVariable.Intensity;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// The power text is blank when power is 0 or less. For a leader with delayed power, when the
    /// increase is unlocked, the text first shows power minus one step, and PowerUpAnim shows the
    /// real value one second later. Example: prismatic power 30 shows 20, then 30. The callback
    /// checks this != null because the object may be destroyed by then.
    /// </summary>
    public void RefreshInfos(bool delayLeaderPower = false)
    {
        nameText.text = card.Name;

        if (card.IsLeader && delayLeaderPower && RiftMng.Instance != null && RiftMng.Instance.IsLeaderPowerIncreaseUnlocked())
        {
            LeanTween.delayedCall(1f, () =>
            {
                if (this != null && gameObject != null && card != null)
                    PowerUpAnim();
            });
            powerText.text = card.Power > 0 ? (card.Power - (RiftMng.Instance.CurrentRift.PrismaticMode ? 10 : 1)).ToString() : "";
        }
        else
            powerText.text = card.Power > 0 ? card.Power.ToString() : "";

        int levelMalus = GetLevelMalus();

        // Example: Level 4, malus 1 and MaxLevel 5 give stars 1 to 3 lit, star 4 with the malus
        // sprite and star 5 off. Stars above MaxLevel are hidden.
        if (stars.Count >= 5)
        {
            for (int i = 1; i <= 5; i++)
            {
                stars[i - 1].sprite = card.Level >= i ? CommonAssetsMng.Instance.GetStarSprite(card.Rarity, card.State) : CommonAssetsMng.Instance.GetStarOffSprite();
                stars[i - 1].material = card.Level >= i ? CommonAssetsMng.Instance.GetStarMaterial(card.State) : CommonAssetsMng.Instance.GetStarMaterial("");

                if (i > card.Level - levelMalus && i <= card.Level)
                {
                    stars[i - 1].sprite = starMalus;
                    stars[i - 1].material = CommonAssetsMng.Instance.GetStarMaterial("");

                }

                stars[i - 1].gameObject.SetActive(card.MaxLevel >= i);
            }
        }
    }

    /// <summary>
    /// The checks run in order: leader first, then non-legendary oculus, then rarity. A rarity
    /// outside the five cases leaves the sprite as it was.
    /// </summary>
    public void RefreshRarity()
    {
        if (card.IsLeader)
            raritySprite.sprite = rarities[5];
        else if (card.IsOculus && card.Rarity != RarityConfig.RARITIES.LEGENDARY)
            raritySprite.sprite = rarities[6];
        else
        {
            switch (card.Rarity)
            {
                case RarityConfig.RARITIES.COMMON:
                    raritySprite.sprite = rarities[0];
                    break;
                case RarityConfig.RARITIES.UNCOMMON:
                    raritySprite.sprite = rarities[1];
                    break;
                case RarityConfig.RARITIES.RARE:
                    raritySprite.sprite = rarities[2];
                    break;
                case RarityConfig.RARITIES.COLLECTOR:
                    raritySprite.sprite = rarities[3];
                    break;
                case RarityConfig.RARITIES.LEGENDARY:
                    raritySprite.sprite = rarities[4];
                    break;
            }
        }
    }

    /// <summary>
    /// Unity's Renderer.materials returns an array, so the code edits that array and assigns it
    /// back at the end; without the assignment nothing changes. A null or empty State picks the
    /// plain frame and background, and any other State picks the prismatic variants. The later
    /// blocks then override the background and character material for special states, and toggle
    /// the particle effects.
    /// </summary>
    public void RefreshShape()
    {
        Material[] materials = cardShape.GetComponent<Renderer>().materials;

        if (card.IsLeader)
        {
            materials[1] = string.IsNullOrEmpty(card.State) ? leaderMat : leaderMatPrismatic;
            materials[3] = string.IsNullOrEmpty(card.State) ? leaderBackgroundMat : knightBackgroundMat;
        }
        else if (card.IsOculus)
        {
            materials[1] = string.IsNullOrEmpty(card.State) ? oculusMat : oculusMatPrismatic;
            materials[3] = string.IsNullOrEmpty(card.State) ? leaderBackgroundMat : voidBackgroundMat;
        }
        else
        {
            switch ((RiftConfig.FACTION)card.FactionID)
            {
                case RiftConfig.FACTION.NONE:
                    materials[1] = string.IsNullOrEmpty(card.State) ? leaderMat : leaderMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? leaderBackgroundMat : knightBackgroundMat;
                    break;
                case RiftConfig.FACTION.GUARDIAN:
                    materials[1] = string.IsNullOrEmpty(card.State) ? guardianMat : guardianMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? normalBackgroundMat : normalBackgroundMatPrismatic;
                    break;
                case RiftConfig.FACTION.URBAN:
                    materials[1] = string.IsNullOrEmpty(card.State) ? urbanMat : urbanMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? normalBackgroundMat : normalBackgroundMatPrismatic;
                    break;
                case RiftConfig.FACTION.ACTIVIST:
                    materials[1] = string.IsNullOrEmpty(card.State) ? activistMat : activistMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? normalBackgroundMat : normalBackgroundMatPrismatic;
                    break;
                case RiftConfig.FACTION.PSYCHO:
                    materials[1] = string.IsNullOrEmpty(card.State) ? psychoMat : psychoMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? normalBackgroundMat : normalBackgroundMatPrismatic;
                    break;
                case RiftConfig.FACTION.SUPERNATURAL:
                    materials[1] = string.IsNullOrEmpty(card.State) ? supernaturalMat : supernaturalMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? normalBackgroundMat : normalBackgroundMatPrismatic;
                    break;
                case RiftConfig.FACTION.TECHNOPHILE:
                    materials[1] = string.IsNullOrEmpty(card.State) ? technophileMat : technophileMatPrismatic;
                    materials[3] = string.IsNullOrEmpty(card.State) ? normalBackgroundMat : normalBackgroundMatPrismatic;
                    break;
            }
        }

        // Only the first matching case replaces the background, and meteora with "p" is checked
        // before the collector variants.
        if (card.IsMeteora && card.State.Equals("p"))
        {
            materials[3] = andromedaBackgroundMat;
        }
        else if (card.Rarity == RarityConfig.RARITIES.COLLECTOR && card.State.Equals("p"))
        {
            materials[3] = goldenBackgroundMat;
        }
        else if (card.Rarity == RarityConfig.RARITIES.COLLECTOR && card.State.Equals("m1"))
        {
            materials[3] = sapphireBackgroundMat;
        }
        else if (card.Rarity == RarityConfig.RARITIES.COLLECTOR && card.State.Equals("m2"))
        {
            materials[3] = frostBackgroundMat;
        }
        else if (card.Rarity == RarityConfig.RARITIES.COLLECTOR && card.State.Equals("m3"))
        {
            materials[3] = wonderBackgroundMat;
        }

        // Example: a common card with "p" gets prismaticCharacterMat, while a collector or leader
        // with "p", or any card with "m1" to "m3", gets uniqueCharacterMat.
        if (card.State.Equals("m1") || card.State.Equals("m2") || card.State.Equals("m3") || (card.State.Equals("p") && (card.Rarity == RarityConfig.RARITIES.COLLECTOR || card.IsLeader || card.IsMeteora || card.IsOculus)))
        {
            materials[2] = uniqueCharacterMat;
        }
        else
        {
            materials[2] = card.State.Equals("p") ? prismaticCharacterMat : characterMat;
        }

        if (knightBlazeParticles != null)
        {
            knightBlazeParticles.SetActive(card.State.Equals("p") && card.IsLeader);
        }

        if (andromedaParticles != null)
        {
            andromedaParticles.SetActive(card.State.Equals("p") && card.IsMeteora);
        }

        if (voidParticles != null)
        {
            voidParticles.SetActive(card.State.Equals("p") && card.IsOculus);
        }

        cardShape.GetComponent<Renderer>().materials = materials;
    }

    /// <summary>
    /// Works in two asynchronous steps: it looks up the card data, then loads a texture from a URL
    /// built from the effective level and from whether State is "i" or "rp". The this != null check
    /// skips SetTexture when the object was destroyed while the download was running.
    /// </summary>
    public void RefreshPicture()
    {
        CardsDB.Instance.GetCardData(card.CharacterID, delegate (CardData data)
        {
            TextureAPI.LoadTexture(gameObject, GameMng.Instance.ClientParameters.GetSetCharacterURL(data, card.Level - GetLevelMalus(), card.State != null && card.State.Equals("i"), card.State != null && card.State.Equals("rp")), delegate (Texture texture)
            {
                if (this != null)
                {
                    SetTexture(texture);
                }
            });
        });
    }

    /// <summary>
    /// Sets the illustration's _Alpha to 0, sets the texture, then tweens _Alpha from 0 to 1 over
    /// 0.25s so the new picture fades in. Material slot 2 must have both shader properties.
    /// </summary>
    private void SetTexture(Texture texture)
    {
        cardShape.GetComponent<Renderer>().materials[2].SetFloat("_Alpha", 0);

        if (card.State.Equals("p") || card.State.Equals("m1") || card.State.Equals("m2") || card.State.Equals("m3"))
        {
            cardShape.GetComponent<Renderer>().materials[2].SetTexture("_Character_Texture", texture);
            LeanTween.value(cardShape, (float value) =>
            {
                cardShape.GetComponent<Renderer>().materials[2].SetFloat("_Alpha", value);
            }, 0, 1, 0.25f);
        }
        else
        {
            cardShape.GetComponent<Renderer>().materials[2].SetTexture("_Character_Texture", texture);
            LeanTween.value(cardShape, (float value) =>
            {
                cardShape.GetComponent<Renderer>().materials[2].SetFloat("_Alpha", value);
            }, 0, 1, 0.25f);
        }
    }

    #endregion

    #region Animation
    public void OnClick()
    {
        if (RiftScene.Instance != null)
            RiftScene.Instance.OnCardClicked(this);
    }

    /// <summary>
    /// Finds the collection entry whose card ID matches this character and opens the info view with
    /// this card's own level and state. If there is no entry, nothing is shown.
    /// </summary>
    public void OnLongClick()
    {
        Card card = CardsDB.Instance.CollectionCards.FirstOrDefault(crd => crd.Value != null && crd.Value.ID == this.card.CharacterID).Value;
        if (card != null)
            InfoCardView.Instance.ShowCardInfos(card, "", this.card.Level, this.card.State, true);
    }

    /// <summary>
    /// Lifts child 0 one unit toward -Z over 0.15s. It does nothing for info cards or while an
    /// animation runs.
    /// </summary>
    public void OnHover()
    {
        if (isInfoCard || isAnimating)
            return;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        hoverTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, -1), 0.15f).setEase(LeanTweenType.easeOutSine).uniqueId;
    }

    public void OnUnhover()
    {
        if (isInfoCard || isAnimating)
            return;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        hoverTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, 0), 0.15f).setEase(LeanTweenType.easeInSine).uniqueId;
    }

    /// <summary>
    /// The animation runs in phases. From 0 to 0.75s the card rises to z -3. At 0.25s the VFX and
    /// sound start. At 0.5s it spins 360° over 0.5s. At 0.75s, the top of the rise, the infos and
    /// picture are refreshed. From 0.75s to 1.5s it comes back down, and then isAnimating is
    /// cleared.
    /// </summary>
    private void LevelUpAnim()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        LeanTween.delayedCall(.75f, () =>
        {
            RefreshInfos(false);
            RefreshPicture();
        });

        PlayLevelUpCardVFX();
        LeanTween.moveLocalZ(transform.GetChild(0).gameObject, -3f, 0.75f).setOnComplete(() =>
        {
            LeanTween.moveLocalZ(transform.GetChild(0).gameObject, 0f, 0.75f).setOnComplete(() =>
            {
                isAnimating = false;
            });
        });

        LeanTween.delayedCall(.5f, () =>
        {
            LeanTween.rotateAroundLocal(transform.GetChild(0).gameObject, transform.GetChild(0).forward, 360f, .5f).setEase(LeanTweenType.easeOutQuart);
        });
    }

    /// <summary>
    /// Follows the same timing as LevelUpAnim, but spins the other way and plays no VFX or sound.
    /// </summary>
    private void LevelDownAnim()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        LeanTween.delayedCall(.75f, () =>
        {
            RefreshInfos(false);
            RefreshPicture();
        });

        LeanTween.moveLocalZ(transform.GetChild(0).gameObject, -3f, 0.75f).setOnComplete(() =>
        {
            LeanTween.moveLocalZ(transform.GetChild(0).gameObject, 0f, 0.75f).setOnComplete(() =>
            {
                isAnimating = false;
            });
        });

        LeanTween.delayedCall(.5f, () =>
        {
            LeanTween.rotateAroundLocal(transform.GetChild(0).gameObject, transform.GetChild(0).forward, -360f, .5f).setEase(LeanTweenType.easeOutQuart);
        });
    }

    /// <summary>
    /// With skipFirstPowerAnim only the text is refreshed. Otherwise the VFX shows for 0.66s and
    /// the pill icon spins once, then its rotation is reset so small errors do not add up. The
    /// power text grows to 4x and fades to green over 0.33s. It is then refreshed and goes back to
    /// normal size and its bonus, malus or white colour.
    /// </summary>
    private void PowerUpAnim(bool skipFirstPowerAnim =false, bool delayLeaderPower = false)
    {
        if (skipFirstPowerAnim)
        {
            RefreshInfos(delayLeaderPower);
            return;
        }

        powerUpVFX.SetActive(true);
        LeanTween.delayedCall(.66f, () =>
        {
            powerUpVFX.SetActive(false);
        });

        if (pillzSpriteRenderer != null)
        {
            LeanTween.rotateAroundLocal(pillzSpriteRenderer.gameObject, new Vector3(0, 0, 1), -360f, .66f).setOnComplete(() =>
            {
                pillzSpriteRenderer.transform.localRotation = Quaternion.identity;
            });
        }

        LeanTween.scale(powerText.gameObject, new Vector3(4f, 4f, 4f), .33f);
        TweenUtils.LerpTextColor(powerText, Color.green, .33f);

        LeanTween.delayedCall(.33f, () =>
        {
            RefreshInfos(delayLeaderPower);
            TweenUtils.LerpTextColor(powerText, hasPowerBonus ? Color.green : hasPowerMalus ? Color.red : Color.white, .33f);
            LeanTween.scale(powerText.gameObject, new Vector3(1f, 1f, 1f), .33f);
        });
    }

    /// <summary>
    /// Works like PowerUpAnim, without VFX, and flashes red instead of green.
    /// </summary>
    private void PowerDownAnim(bool delayLeaderPower = false)
    {
        LeanTween.scale(powerText.gameObject, new Vector3(4f, 4f, 4f), .33f);
        TweenUtils.LerpTextColor(powerText, Color.red, .33f);

        LeanTween.delayedCall(.33f, () =>
        {
            RefreshInfos(delayLeaderPower);
            TweenUtils.LerpTextColor(powerText, hasPowerBonus ? Color.green : hasPowerMalus ? Color.red : Color.white, .33f);
            LeanTween.scale(powerText.gameObject, new Vector3(1f, 1f, 1f), .33f);
        });
    }

    /// <summary>
    /// Lifts the card to z -4. isAnimating stays true until OnDeselect's tween finishes, so hover
    /// cannot pull the selected card back down.
    /// </summary>
    public void OnSelect()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }
        selectTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, -4), 0.15f).setEase(LeanTweenType.easeOutSine).uniqueId;
    }

    public void OnDeselect()
    {
        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }
        selectTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, 0), 0.15f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
        {
            isAnimating = false;
        }).uniqueId;
    }

    /// <summary>
    /// Player cards jump +10 on Y and opponent cards -10, with a tilt of ±20° and a z lift. The hit
    /// VFX starts at 0.2s. isAnimating is cleared when the Y return ends, about 0.6s after the
    /// start.
    /// </summary>
    public void VersusWonAnim()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        LeanTween.delayedCall(.2f, () =>
        {
            PlayHitCardVFX();
        });

        LeanTween.moveLocalY(transform.GetChild(0).gameObject, inPlayerHand ? 10f : -10f, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            LeanTween.moveLocalY(transform.GetChild(0).gameObject, 0f, 0.3f).setOnComplete(() =>
            {
                isAnimating = false;
            });
        });

        LeanTween.moveLocalZ(transform.GetChild(0).gameObject, -4f, 0.3f).setOnComplete(() =>
        {
            LeanTween.delayedCall(.15f, () =>
            {
                LeanTween.moveLocalZ(transform.GetChild(0).gameObject, 0f, 0.2f);
            });
        });

        LeanTween.delayedCall(.1f, () =>
        {
            LeanTween.rotateLocal(transform.GetChild(0).gameObject, new Vector3(inPlayerHand ? 20 : -20, 0, 0), .2f).setOnComplete(() =>
            {
                LeanTween.delayedCall(.1f, () =>
                {
                    LeanTween.rotateLocal(transform.GetChild(0).gameObject, Vector3.zero, .1f);
                });
            });
        });
    }

    /// <summary>
    /// Player cards dip -8 on Y and opponent cards +8, starting after 0.25s, with a short z lift.
    /// isAnimating is cleared when the Y return ends, about 0.85s after the start.
    /// </summary>
    public void VersusLostAnim()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        LeanTween.delayedCall(.25f, () =>
        {
            LeanTween.moveLocalY(transform.GetChild(0).gameObject, inPlayerHand ? -8f : 8f, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
            {
                LeanTween.moveLocalY(transform.GetChild(0).gameObject, 0f, 0.3f).setOnComplete(() =>
                {
                    isAnimating = false;
                });
            });
        });

        LeanTween.moveLocalZ(transform.GetChild(0).gameObject, -2f, 0.2f).setOnComplete(() =>
        {
            LeanTween.delayedCall(.15f, () =>
            {
                LeanTween.moveLocalZ(transform.GetChild(0).gameObject, 0f, 0.2f);
            });
        });
    }

    /// <summary>
    /// The card lifts to z -8, shrinks to zero scale, stays hidden for 2s, then grows back.
    /// isAnimating is cleared only after the delayed X tween ends, about 2.45s after the start.
    /// </summary>
    public void VersusKOAnim()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        LeanTween.moveX(transform.GetChild(0).gameObject, 0f, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            LeanTween.delayedCall(2f, () =>
            {
                LeanTween.moveLocalX(transform.GetChild(0).gameObject, 0f, 0.15f).setOnComplete(() =>
                {
                    isAnimating = false;
                });
            });
        });

        LeanTween.moveZ(transform.GetChild(0).gameObject, 0f, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            LeanTween.delayedCall(2f, () =>
            {
                LeanTween.moveLocalY(transform.GetChild(0).gameObject, 0f, 0.15f);
            });
        });

        LeanTween.moveLocalZ(transform.GetChild(0).gameObject, -8f, 0.2f).setOnComplete(() =>
        {
            LeanTween.scale(transform.GetChild(0).gameObject, Vector3.zero, 0.1f).setOnComplete(() =>
            {
                LeanTween.delayedCall(2f, () =>
                {
                    LeanTween.scale(transform.GetChild(0).gameObject, Vector3.one, 0.15f).setEase(LeanTweenType.easeOutQuart);
                });
            });
            LeanTween.moveLocalZ(transform.GetChild(0).gameObject, 0f, 0.1f);
        });

        LeanTween.delayedCall(.1f, () =>
        {
            LeanTween.rotateLocal(transform.GetChild(0).gameObject, new Vector3(inPlayerHand ? 20 : -20, 0, 0), .2f).setOnComplete(() =>
            {
                LeanTween.delayedCall(.1f, () =>
                {
                    LeanTween.rotateLocal(transform.GetChild(0).gameObject, Vector3.zero, .1f);
                });
            });
        });
    }

    /// <summary>
    /// Shrinks the info panel and slides child 0 by 30 units, down for player cards and up for
    /// opponent cards. Nothing here clears isAnimating; OnEnterArena's completion or
    /// OnInstantEnterArena does.
    /// </summary>
    public void OnExitArena()
    {
        isAnimating = true;

        if (infoText.transform.parent.gameObject.activeSelf)
        {
            LeanTween.cancel(infoText.transform.parent.gameObject);
            LeanTween.scale(infoText.transform.parent.gameObject, Vector3.zero, .25f).setEase(LeanTweenType.easeOutBack);
        }

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        selectTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, inPlayerHand ? -30f : 30f, 0), 0.33f).setEase(LeanTweenType.easeOutSine).uniqueId;
    }

    /// <summary>
    /// Works as the mirror of OnExitArena: it places child 0 at the exit offset and slides it back
    /// to rest, and grows the info panel back to its normal scale.
    /// </summary>
    public void OnEnterArena()
    {
        isAnimating = true;

        LeanTween.cancel(infoText.transform.parent.gameObject);
        LeanTween.scale(infoText.transform.parent.gameObject, new Vector3(1.45f, 1.35f, 22f), .25f).setEase(LeanTweenType.easeOutSine);

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        transform.GetChild(0).localPosition = new Vector3(0, inPlayerHand ? -30f : 30f, 0);
        // reset
        LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0f, 0), 0.33f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
        {
            isAnimating = false;
        });
    }

    /// <summary>
    /// Unless fast is set, a random delay of up to 0.5s makes cards leave at different times. Each
    /// card spawns a portal, sinks to z 1.5 and shrinks to zero, and isAnimating clears when the
    /// shrink ends.
    /// </summary>
    public void OnExitArenaByPortal(bool fast = false)
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        LeanTween.delayedCall(fast ? 0f : UnityEngine.Random.Range(0f, .5f), () =>
        {
            SpawnPortalEffect();
            LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, 1.5f), 0.33f).setEase(LeanTweenType.easeOutSine);
            LeanTween.delayedCall(transform.GetChild(0).gameObject, .13f, () =>
            {
                LeanTween.scale(transform.GetChild(0).gameObject, Vector3.zero, .2f).setOnComplete(() =>
                {
                    isAnimating = false;
                });
            });
        });
    }

    /// <summary>
    /// z is the local depth of a short hop, while worldPos gives the world X and Z targets reached
    /// in 0.2s. isAnimating clears when the X move ends.
    /// </summary>
    public void MoveTo(Vector3 worldPos, float z)
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        LeanTween.moveLocalZ(transform.GetChild(0).gameObject, z, .05f).setOnComplete(() =>
        {
            LeanTween.delayedCall(.1f, () =>
            {
                LeanTween.moveLocalZ(transform.GetChild(0).gameObject, 0, .05f);
            });
        });

        LeanTween.moveX(transform.GetChild(0).gameObject, worldPos.x, .2f).setOnComplete(() =>
        {
            isAnimating = false;
        });
        LeanTween.moveZ(transform.GetChild(0).gameObject, worldPos.z, .2f);
    }

    /// <summary>
    /// Cancels every tween on child 0 and snaps it to rest position, rotation and scale, so hover
    /// works again right away.
    /// </summary>
    public void OnInstantEnterArena()
    {
        LeanTween.cancel(transform.GetChild(0).gameObject);
        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        transform.GetChild(0).transform.localPosition = Vector3.zero;
        transform.GetChild(0).transform.localRotation = Quaternion.Euler(Vector3.zero);
        transform.GetChild(0).transform.localScale = Vector3.one;

        isAnimating = false;
    }

    /// <summary>
    /// Starts from the portal pose: behind the card, at zero scale and tipped -90° on X. After a
    /// random delay of up to 0.5s it spawns the portal. 0.2s later the card grows and rises to z
    /// -10, then settles with an elastic ease, and isAnimating clears at that point.
    /// </summary>
    public void OnEnterArenaByPortal()
    {
        isAnimating = true;

        if (hoverTweenID > -1)
        {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }

        if (selectTweenID > -1)
        {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        transform.GetChild(0).localPosition = new Vector3(0, 0, 1.5f);
        transform.GetChild(0).localScale = new Vector3(0, 0, 0);
        transform.GetChild(0).localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));

        LeanTween.delayedCall(UnityEngine.Random.Range(0f, .5f), () =>
        {
            SpawnPortalEffect();
            LeanTween.delayedCall(.2f, () =>
            {
                LeanTween.scale(transform.GetChild(0).gameObject, Vector3.one, .2f);
                LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, -10), 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
                {
                    LeanTween.rotateLocal(transform.GetChild(0).gameObject, Vector3.zero, .2f);
                    LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0, 0, 0), 0.75f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
                    {
                        isAnimating = false;
                    });
                });
            });
        });
    }

    /// <summary>
    /// The portal is created as a child at local (0, -1.5, 0) and destroyed one second later,
    /// whether or not the card still exists.
    /// </summary>
    private void SpawnPortalEffect()
    {
        if (shouldPlayOpponentVortexSound)
        {
            SoundMng.Instance.PlaySFX("rift_vortex_opponent");
        }
        else
        {
            SoundMng.Instance.PlaySFX("rift_vortex");
        }
        GameObject portalEffect = Instantiate(portalEffectPrefab, this.transform, false);
        portalEffect.transform.localPosition = new Vector3(0, -1.5f, 0);
        LeanTween.delayedCall(1f, () =>
        {
            Destroy(portalEffect);
        });
    }
    #endregion

    #region VFX
    /// <summary>
    /// Calling Stop before Play restarts the system even when it is already running. The object is
    /// switched off after main.duration.
    /// </summary>
    public void PlayHitCardVFX()
    {
        if (inPlayerHand)
        {
            playerHitCardVFX.SetActive(true);
            playerHitCardVFX.GetComponent<ParticleSystem>().Stop();
            playerHitCardVFX.GetComponent<ParticleSystem>().Play();
            LeanTween.delayedCall(playerHitCardVFX.GetComponent<ParticleSystem>().main.duration, () =>
            {
                playerHitCardVFX.SetActive(false);
            });
        }
        else
        {
            opponentHitCardVFX.SetActive(true);
            opponentHitCardVFX.GetComponent<ParticleSystem>().Stop();
            opponentHitCardVFX.GetComponent<ParticleSystem>().Play();
            LeanTween.delayedCall(opponentHitCardVFX.GetComponent<ParticleSystem>().main.duration, () =>
            {
                opponentHitCardVFX.SetActive(false);
            });
        }
    }

    /// <summary>
    /// The sound and particles start 0.25s after the call, which matches the timing of LevelUpAnim.
    /// </summary>
    public void PlayLevelUpCardVFX()
    {
        LeanTween.delayedCall(.25f, () =>
        {
            SoundMng.Instance.PlaySFX("rift_card_evolve");
            levelUpCardVFX.SetActive(true);
            levelUpCardVFX.GetComponent<ParticleSystem>().Stop();
            levelUpCardVFX.GetComponent<ParticleSystem>().Play();
            LeanTween.delayedCall(levelUpCardVFX.GetComponent<ParticleSystem>().main.duration, () =>
            {
                levelUpCardVFX.SetActive(false);
            });
        });
    }

    /// <summary>
    /// The start colour is set between Stop and Play, so the restarted particles use the new
    /// colour. A hideAfter of 0 or less keeps the glow until HideGlowCardVFX is called.
    /// </summary>
    public void ShowGlowCardVFX(Color color, float hideAfter = 0f)
    {
        isGlowing = true;

        glowCardVFX.SetActive(true);
        glowCardVFX.GetComponent<ParticleSystem>().Stop();

        var main = glowCardVFX.GetComponent<ParticleSystem>().main;
        main.startColor = color;
        glowCardVFX.GetComponent<ParticleSystem>().Play();

        if (hideAfter > 0f)
        {
            LeanTween.delayedCall(hideAfter, () =>
            {
                HideGlowCardVFX();
            });
        }
    }

    public void HideGlowCardVFX()
    {
        isGlowing = false;
        glowCardVFX.GetComponent<ParticleSystem>().Stop();
        glowCardVFX.SetActive(false);
    }

    /// <summary>
    /// Hides the faction VFX for a negative Position or when there is no scene or rift. During the
    /// PICK step an opponent card keeps its current VFX state. In all other cases the VFX is shown
    /// only when the card's faction is in its side's bonus-enabled list for this State, and it is
    /// tinted with the faction colour.
    /// </summary>
    public void CheckForFactionFX()
    {
        if (factionVFX == null)
        {
            return;
        }

        if (card.Position < 0 || RiftScene.Instance == null || RiftMng.Instance.CurrentRift == null)
        {
            factionVFX.SetActive(false);
            return;
        }

        if (!inPlayerHand && RiftMng.Instance.CurrentRift.Step == RiftConfig.STEP.PICK)
        {
            return;
        }

        List<int> factionsWithBonusEnabled =
            inPlayerHand ?
            RiftScene.Instance.OtherInfosInRiftUI.GetPlayerFactionsWithBonusEnabled(card.State) :
            RiftScene.Instance.OtherInfosInRiftUI.GetOpponentFactionsWithBonusEnabled(card.State);

        factionVFX.SetActive(factionsWithBonusEnabled.Contains(card.FactionID));

        var main = factionVFX.GetComponent<ParticleSystem>().main;
        main.startColor = RiftConfig.GetFactionColor((RiftConfig.FACTION)card.FactionID);
    }
    #endregion
}

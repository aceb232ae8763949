/*
 * Displays one card on a 3D model and drives its battle feedback. SetCard works out the serial,
 * waits for the card's data to load, then picks the level and state to show and calls Refresh.
 * Refresh writes the texts, switches off every effect object, chooses front, picture and back
 * materials from displayedState and the card's flags, and then updates price, owned count, stars,
 * pictures and bans. The battle methods cast the same card to CardInBattle and read BattleMng's
 * current battle, so they need a battle card. Move and rotate tweens keep their LeanTween ids, so
 * a new tween cancels the one still running.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Most references below are set in the inspector. The material fields are grouped by display
/// state, and Refresh copies the chosen ones into slots 1 to 3 of the card model's renderer.
/// </summary>
public class CardPrefab : MonoBehaviour
{
    /// <summary>
    /// Refresh and RefreshPictures index the renderer's materials up to slot 3, so this model needs
    /// at least four material slots. Slot 1 is the front, slot 2 the picture and slot 3 the back.
    /// </summary>
    [Header("Card Model")]
    [SerializeField]
    private GameObject cardModel;

    /// <summary>
    /// Active only in the "m3" and "i" states. Refresh swaps its first material for
    /// rainbowGalaxyMat or blackGalaxyMat.
    /// </summary>
    [Header("Border Model")]
    [SerializeField]
    private GameObject borderModel;

    [Header("Border materials")]
    [SerializeField]
    private Material rainbowGalaxyMat;

    [SerializeField]
    private Material blackGalaxyMat;

    /// <summary>
    /// Shows "#" and the serial only in the "rp" state when the serial is above zero, and is
    /// emptied otherwise.
    /// </summary>
    [Header("Rampage Serial")]
    [SerializeField]
    private TextMeshPro rampageSerialText;

    /// <summary>
    /// Hidden in the "i" and "rp" states so the full art shows; ShowImmortalInfos and
    /// HideImmortalInfos toggle it on hover.
    /// </summary>
    [Header("Base infos group")]
    [SerializeField]
    private GameObject baseInfosGroup;

    [Header("Components")]
    [SerializeField]
    private TextMeshPro nameText;

    [SerializeField]
    private TextMeshPro powerText;

    [SerializeField]
    private TextMeshPro damagesText;

    [SerializeField]
    private TextMeshPro abilityText;

    [SerializeField]
    private TextMeshPro bonusText;

    [SerializeField]
    private SpriteRenderer clanSprite;

    /// <summary>
    /// Used by the default branch of Refresh, picked by rarity. The "p" state switches to the
    /// prismatic set further down.
    /// </summary>
    [Header("Normal Rarity Materials")]
    public Material regularBackMaterial;

    public Material regularPictureMaterial;

    public Material commonFrontMaterial;

    public Material uncommonFrontMaterial;

    public Material rareFrontMaterial;

    [Header("Holo & Prismatic Character Material")]
    public Material holoPictureMaterial;

    public Material prismaticPictureMaterial;

    /// <summary>
    /// The picture for every branch that sets isUniqueMaterial, whose hover tweens animate this
    /// material's parallax, tiling and offset.
    /// </summary>
    public Material uniquePictureMaterial;

    [Header("Normal Prismatic Rarity Materials")]
    public Material regularPrismaticBackMaterial;

    public Material commonPrismaticFrontMaterial;

    public Material uncommonPrismaticFrontMaterial;

    public Material rarePrismaticFrontMaterial;

    [Header("Leader, Oculus & Legendary Materials")]
    public Material leaderFrontMaterial;

    public Material oculusFrontMaterial;

    public Material legendaryFrontMaterial;

    public Material leaderPrismaticFrontMaterial;

    public Material oculusPrismaticFrontMaterial;

    public Material legendaryPrismaticFrontMaterial;

    public Material leaderBackMaterial;

    public Material oculusBackMaterial;

    public Material legendaryBackMaterial;

    public Material leaderPrismaticBackMaterial;

    public Material oculusPrismaticBackMaterial;

    public Material legendaryPrismaticBackMaterial;

    [Header("Cr Materials")]
    public Material crBackMaterial;

    public Material crFrontMaterial;

    public Material crPrismaticBackMaterial;

    public Material crPrismaticFrontMaterial;

    [Header("Meteora M1 Materials")]
    public Material meteoraM1BackMaterial;

    public Material meteoraM1FrontMaterial;

    [Header("Knight blaze M1 Materials")]
    public Material knightBlazeM1BackMaterial;

    public Material knightBlazeM1FrontMaterial;

    [Header("Void M1 Materials")]
    public Material voidM1BackMaterial;

    public Material voidM1FrontMaterial;

    [Header("m1 Materials")]
    public Material m1BackMaterial;

    public Material m1FrontMaterial;

    [Header("m2 Materials")]
    public Material m2BackMaterial;

    public Material m2FrontMaterial;

    [Header("m3 Materials")]
    public Material m3BackMaterial;

    public Material m3FrontMaterial;

    [Header("Meteora Material")]
    public Material meteoraFrontMaterial;
    public Material meteoraFrontPrismaticMaterial;

    [Header("Immortal Legacy Material")]
    public Material immortalBackMaterial;

    public Material immortalPictureMaterial;

    public Material immortalPictureHoloMaterial;

    public Material immortalFrontMaterial;

    public Material immortalFrontInfosMaterial;

    [Header("Rampage Material")]
    public Material rampageBackMaterial;

    public Material rampageFrontMaterial;

    public Material rampageFrontInfosMaterial;

    [Header("Savage Materials")]
    public Material savageBackMaterial;

    public Material savageBackLDMaterial;

    public Material savageBackLeaderMaterial;

    public Material savageBackMeteoraMaterial;

    public Material savageBackOculusMaterial;

    public Material savagePictureMaterial;

    public Material savageFrontMaterial;

    [Header("Savage Collector Materials")]
    public Material savageCrBackMaterial;

    public Material savageCrPictureMaterial;

    public Material savageCrFrontMaterial;

    /// <summary>
    /// The cold, glam and arcade particles and auras are switched on only in the "m1" state, for
    /// IsNoel, IsMiss and legendary cards respectively.
    /// </summary>
    [Header("Cold Material and effects")]
    public Material coldFrontMaterial;

    public Material coldBackMaterial;

    public GameObject coldParticles;

    public GameObject coldAura;

    [Header("Glam Material and effects")]
    public Material glamFrontMaterial;

    public Material glamBackMaterial;

    public GameObject glamParticles;

    public GameObject glamAura;

    [Header("Arcade Material and effects")]
    public Material arcadeFrontMaterial;

    public Material arcadeBackMaterial;

    public GameObject arcadeParticles;

    public GameObject arcadeAura;

    [Header("Sparkles")]
    [SerializeField]
    private GameObject mtSparkles;

    [SerializeField]
    private GameObject crSparkles;

    [SerializeField]
    private GameObject prismaticSparkles;

    [SerializeField]
    private GameObject andromedaSparkles;

    [SerializeField]
    private GameObject knightBlazeSparkles;

    [SerializeField]
    private GameObject voidSparkles;

    /// <summary>
    /// Battle feedback objects. Refresh does not touch them; RefreshFightEffects and the block,
    /// protect, hit and fury methods switch them.
    /// </summary>
    [Header("In Battle")]
    public GameObject previouslyPlayedEffect;

    public GameObject furyEffect;

    public GameObject overdoseEffect;

    [SerializeField]
    private GameObject winRoundSprite;

    [SerializeField]
    private GameObject loseRoundSprite;

    [SerializeField]
    private GameObject abilityAdvantageEffect;

    [SerializeField]
    private GameObject abilityBlockedEffect;

    [SerializeField]
    private GameObject bonusAdvantageEffect;

    [SerializeField]
    private GameObject bonusBlockedEffect;

    [SerializeField]
    private GameObject playerHitCardEffect;

    [SerializeField]
    private GameObject opponentHitCardEffect;

    [SerializeField]
    private GameObject clanAngryParticlesEffect;

    [SerializeField]
    private GameObject abilityProtectedEffect;

    [SerializeField]
    private GameObject bonusProtectedEffect;

    /// <summary>
    /// Assigned to clanSprite in RefreshPictures when a battle card has an infiltrated clan, which
    /// then receives that clan's sprite texture.
    /// </summary>
    [SerializeField]
    private Material glitchMaterial;

    [SerializeField]
    private GameObject hoverEffect;

    [SerializeField]
    private GameObject selectedEffect;

    [SerializeField]
    private GameObject pillzingEffect;

    [SerializeField]
    private GameObject pillzUsedBg;

    [SerializeField]
    private TextMeshPro pillzUsedText;

    [SerializeField]
    private GameObject hazardEffect;

    [SerializeField]
    private GameObject kateRevealEffect;

    /// <summary>
    /// Each child is one star, read in order. RefreshStars numbers them from 1 and compares that
    /// number with the displayed level and LevelMax.
    /// </summary>
    [Header("Stars")]
    [SerializeField]
    private Transform starLayout;

    [Header("Owned Count")]
    [SerializeField]
    private GameObject ownedCountGroup;

    [SerializeField]
    private TextMeshPro ownedCountText;

    [Header("Price")]
    [SerializeField]
    private GameObject priceGroup;

    [SerializeField]
    private TextMeshPro priceText;

    [SerializeField]
    private GameObject noPriceGroup;

    [Header("Bans")]
    [SerializeField]
    private GameObject efcBan;

    [SerializeField]
    private GameObject efcMaxEvoBan;

    [SerializeField]
    private GameObject efcTempBan;

    [SerializeField]
    private GameObject efcLowBonus;

    [SerializeField]
    private GameObject efcHighBonus;

    [SerializeField]
    private GameObject tourneyBan;

    [SerializeField]
    private GameObject tourneyMaxEvoBan;

    [Header("Meteora sleeping")]
    [SerializeField]
    private GameObject meteoraSleepingEffect;

    [SerializeField]
    private GameObject meteoraTimerGroup;

    [SerializeField]
    private TextMeshPro meteoraTimerText;

    [Header("Pillz Ability Condition Check")]
    [SerializeField]
    private GameObject abilityPillzCheckGroup;

    [SerializeField]
    private GameObject abilityPillzCheckCrossed;

    [SerializeField]
    private GameObject abilityPillzCheckOk;

    [SerializeField]
    private GameObject bonusPillzCheckGroup;

    [SerializeField]
    private GameObject bonusPillzCheckCrossed;

    [SerializeField]
    private GameObject bonusPillzCheckOk;

    /// <summary>
    /// Click callbacks. They can only be set through the write-only properties below and are null
    /// until a caller sets them.
    /// </summary>
    protected Action<CardPrefab> onClickCb;

    protected Action<CardPrefab> onLongClickCb;

    protected Action<CardPrefab, float> duringLongClickCb;

    protected Card card;

    /// <summary>
    /// Exposed for callers to set. Within this class only ResetPowerAndDamages clears it.
    /// </summary>
    private bool isProjectionApplied;

    /// <summary>
    /// Chosen in SetCard's load callback. Every GetEvo call here uses it, so it selects the power,
    /// damages, ability and picture shown.
    /// </summary>
    private int displayedLevel;

    /// <summary>
    /// Null until SetCard's load callback runs. RefreshPictures returns early while it is null; the
    /// other methods call Equals on it directly.
    /// </summary>
    private string displayedState;

    /// <summary>
    /// -1 until SetCard runs. Afterwards it holds the battle serial, the lowest owned certificate
    /// number for "i" or "rp", or 0. IsHoloILE only fires at 1.
    /// </summary>
    private int serial = -1;

    /// <summary>
    /// -1 means no tracked move tween. The completion callbacks set it back to -1, so a finished
    /// tween is not cancelled again.
    /// </summary>
    private int moveTweenID = -1;

    private int rotateTweenID = -1;

    /// <summary>
    /// Only stored and exposed here.
    /// </summary>
    private bool shouldDisable;

    private bool isInfoCard;

    private bool isCraftCard;

    /// <summary>
    /// Set again on every Refresh. OnHover and OnUnhover run the picture parallax tweens only when
    /// it is true.
    /// </summary>
    private bool isUniqueMaterial;

    /// <summary>
    /// Handle for the MeteoraTimer coroutine. Refresh stops it through Coroutines.SecureStop before
    /// it may start a new one.
    /// </summary>
    private Coroutine meteoraTimerCr;

    public GameObject CardModel
    {
        get
        {
            return cardModel;
        }
    }

    public GameObject BorderModel
    {
        get
        {
            return borderModel;
        }
    }

    public TextMeshPro PowerText
    {
        get
        {
            return powerText;
        }
    }

    public TextMeshPro DamagesText
    {
        get
        {
            return damagesText;
        }
    }

    public TextMeshPro AbilityText
    {
        get
        {
            return abilityText;
        }
    }

    public TextMeshPro BonusText
    {
        get
        {
            return bonusText;
        }
    }

    public SpriteRenderer ClanSprite
    {
        get
        {
            return clanSprite;
        }
    }

    public Transform StarLayout
    {
        get
        {
            return starLayout;
        }
    }

    public Action<CardPrefab> OnClickCb
    {
        set
        {
            onClickCb = value;
        }
    }

    public Action<CardPrefab> OnLongClickCb
    {
        set
        {
            onLongClickCb = value;
        }
    }

    public Action<CardPrefab, float> DuringLongClickCb
    {
        set
        {
            duringLongClickCb = value;
        }
    }

    public Card Card
    {
        get
        {
            return card;
        }

        set
        {
            card = value;
        }
    }

    /// <summary>
    /// Returns null for any other card type instead of throwing on a cast.
    /// </summary>
    public CardInDeck CardInDeck
    {
        get
        {
            if (!(card is CardInDeck))
            {
                return null;
            }

            return (CardInDeck)card;
        }
    }

    /// <summary>
    /// Returns null when the card is not a battle card. The battle methods dereference it without a
    /// check, so they need a CardInBattle.
    /// </summary>
    public CardInBattle CardInBattle
    {
        get
        {
            if (!(card is CardInBattle))
            {
                return null;
            }

            return (CardInBattle)card;
        }
    }

    public bool IsProjectionApplied
    {
        get
        {
            return isProjectionApplied;
        }

        set
        {
            isProjectionApplied = value;
        }
    }

    public int DisplayedLevel
    {
        get
        {
            return displayedLevel;
        }
    }

    public string DisplayedState
    {
        get
        {
            return displayedState;
        }
    }

    public bool ShouldDisable
    {
        get
        {
            return shouldDisable;
        }

        set
        {
            shouldDisable = value;
        }
    }

    /// <summary>
    /// Cancels tweens that target cardModel, such as the picture alpha fade RefreshPictures starts,
    /// so they do not keep running while the object is off.
    /// </summary>
    private void OnDisable()
    {
        LeanTween.cancel(cardModel);
    }

    /// <summary>
    /// level and state override the card's own values only when level is above zero. infoCard and
    /// craftCard change sorting layers, price and owned-count display in Refresh.
    /// </summary>
    public void SetCard(Card c, int level = 0, string state = "", bool infoCard = false, bool craftCard = false)
    {
        card = c;
        // A battle card's own serial wins. Otherwise the "i" and "rp" states ask the player for
        // the lowest certificate number they own for this card ID, and every other state gets 0.
        if (c is CardInBattle)
        {
            serial = ((CardInBattle)c).Serial;
        }
        else if (state.Equals("i"))
        {
            serial = PlayerMng.Instance.Player.GetMinImmortalNumberCertificateForCard(card.ID);
        }
        else if (state.Equals("rp"))
        {
            serial = PlayerMng.Instance.Player.GetMinRampageNumberCertificateForCard(card.ID);
        }
        else
        {
            serial = 0;
        }

        // The serial label is set before the null-card return below, so a null card still leaves
        // the label cleared for non-"rp" states.
        if (state.Equals("rp") && serial > 0)
        {
            rampageSerialText.text = "<size=6>#</size>" + serial;
        }
        else
        {
            rampageSerialText.text = "";
        }

        // With no card, nothing is loaded and the displayed fields keep their previous values.
        if (card == null)
        {
            return;
        }

        // The displayed fields are set only inside the load callback, so Refresh runs with the
        // card's data loaded. Until then displayedState may still be null.
        card.LoadCardData(delegate ()
        {
            isInfoCard = infoCard;
            isCraftCard = craftCard;
            // Precedence: an explicit level above zero also forces the passed state. Otherwise the
            // level and state come from the card's subtype, and a plain card gets LevelMin with
            // the passed state. For example, SetCard(plainCard, 0, "p") shows LevelMin as
            // prismatic, while SetCard(deckCard, 3, "") shows level 3 in the "" state whatever the
            // deck card holds.
            if (level > 0)
            {
                displayedLevel = level;
                displayedState = state;
            }
            else if (card is CardInBattle)
            {
                displayedLevel = ((CardInBattle)card).Level;
                displayedState = ((CardInBattle)card).State;
            }
            else if (card is CardInMarket)
            {
                displayedLevel = ((CardInMarket)card).Level;
                displayedState = ((CardInMarket)card).State;
            }
            else if (card is CardInReward)
            {
                displayedLevel = ((CardInReward)card).Level;
                displayedState = ((CardInReward)card).State;
            }
            else if (card is CardInDeck)
            {
                displayedLevel = ((CardInDeck)card).Level;
                displayedState = ((CardInDeck)card).State;
            }
            else
            {
                displayedLevel = card.LevelMin;
                displayedState = state;
            }

            Refresh();
        });
    }

    /// <summary>
    /// Needs SetCard's load to have finished, because it reads displayedLevel and displayedState
    /// and calls GetEvo. It can be called again to redraw after the card's data changes.
    /// </summary>
    public void Refresh()
    {
        nameText.text = card.Name;
        // In a running battle the texts show the battle descriptions, with a fallback text when
        // one is empty. Outside a battle they show the evolution's ability and the clan's current
        // bonus.
        if (card is CardInBattle && BattleMng.Instance.CurrentBattle != null)
        {
            abilityText.text = ((CardInBattle)card).Ability.DescriptionInBattle;
            if (abilityText.text == null || abilityText.text.Equals(""))
            {
                abilityText.text = T._("No ability");
            }

            bonusText.text = ((CardInBattle)card).Bonus.DescriptionInBattle;
            if (bonusText.text == null || bonusText.text.Equals(""))
            {
                bonusText.text = T._("No bonus");
            }
        }
        else
        {
            abilityText.text = card.GetEvo(displayedLevel).GetCurrentAbility().Description;
            bonusText.text = card.Clan.GetCurrentBonus().Description;
        }

        // These are the base values for the displayed evolution. RaiseRoundPower and
        // RaiseRoundDamages compare later round values against the same GetEvo numbers.
        powerText.text = card.GetEvo(displayedLevel).Power.ToString();
        damagesText.text = card.GetEvo(displayedLevel).Damages.ToString();

        // A MockCharacterID of 0 or more makes the ability text gain the name of the battle card
        // with that ID after 0.1 seconds, or "???" when BattleManager has no such card.
        if (card is CardInBattle && ((CardInBattle)card).MockCharacterID >= 0)
        {
            LeanTween.delayedCall(0.1f, delegate ()
            {
                CardInBattle c = BattleMng.Instance.GetCardByID(((CardInBattle)card).MockCharacterID);
                if (c != null)
                {
                    abilityText.text = abilityText.text + ": <color=#D97000>" + c.Name + "</color>";
                }
                else
                {
                    abilityText.text = abilityText.text + ": <color=#D97000>???</color>";
                }
            });
        }

        // Every sparkle, particle, aura and Meteora object is switched off first, so a reused
        // prefab keeps nothing from its previous state. The switch below turns back on only what
        // the new state needs.
        prismaticSparkles.SetActive(false);
        crSparkles.SetActive(false);
        mtSparkles.SetActive(false);
        andromedaSparkles.SetActive(false);
        // Info cards move these sparkles to the "ForceUIParticles" sorting layer; all other cards
        // use "Default".
        andromedaSparkles.GetComponent<SortingGroup>().sortingLayerName = (isInfoCard) ? "ForceUIParticles" : "Default";
        knightBlazeSparkles.SetActive(false);
        knightBlazeSparkles.GetComponent<SortingGroup>().sortingLayerName = (isInfoCard) ? "ForceUIParticles" : "Default";
        voidSparkles.SetActive(false);
        voidSparkles.GetComponent<SortingGroup>().sortingLayerName = (isInfoCard) ? "ForceUIParticles" : "Default";
        meteoraSleepingEffect.SetActive(false);
        meteoraTimerGroup.SetActive(false);

        coldParticles.SetActive(false);
        coldAura.SetActive(false);
        glamParticles.SetActive(false);
        glamAura.SetActive(false);
        arcadeParticles.SetActive(false);
        arcadeAura.SetActive(false);

        // Any timer from an earlier Refresh is stopped here. The Meteora branch restarts it only
        // when it shows the timer again.
        Coroutines.SecureStop(ref meteoraTimerCr);

        // The array is edited in place and written back to the renderer at the end of the material
        // selection. Slots the switch does not set keep the renderer's current materials.
        Material[] mats = cardModel.GetComponent<Renderer>().materials;

        // Rotation and hover levitation are reset before the switch, because the Meteora branch
        // can flip the card and turn levitation off for this state only.
        transform.localRotation = Quaternion.Euler(0, 0, 0);
        GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, false);
        GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, true);
        isUniqueMaterial = false;

        // Cases "m1", "m2", "m3", "i", "rp" and "s" each have a dedicated set. Any other state,
        // including "" and "p", falls to the default branch by rarity.
        switch (displayedState)
        {
            // Checks run in order: Meteora, Leader, Oculus that is not legendary, Noel, Miss,
            // legendary, then the generic set. A legendary Oculus card therefore skips the void
            // set and gets the arcade one.
            case "m1":
                if (card.IsMeteora)
                {
                    borderModel.SetActive(false);

                    mats[1] = meteoraM1FrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = meteoraM1BackMaterial;

                    andromedaSparkles.SetActive(true);
                    isUniqueMaterial = true;
                }
                else if (card.IsLeader)
                {
                    borderModel.SetActive(false);

                    mats[1] = knightBlazeM1FrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = knightBlazeM1BackMaterial;

                    knightBlazeSparkles.SetActive(true);
                    isUniqueMaterial = true;
                }
                else if (card.IsOculus && card.Rarity != RarityConfig.RARITIES.LEGENDARY)
                {
                    borderModel.SetActive(false);

                    mats[1] = voidM1FrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = voidM1BackMaterial;

                    voidSparkles.SetActive(true);
                    isUniqueMaterial = true;
                }
                else if (card.IsNoel)
                {
                    borderModel.SetActive(false);

                    mats[1] = coldFrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = coldBackMaterial;

                    coldParticles.SetActive(true);
                    coldAura.SetActive(true);
                    isUniqueMaterial = true;
                }
                else if (card.IsMiss)
                {
                    borderModel.SetActive(false);

                    mats[1] = glamFrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = glamBackMaterial;

                    glamParticles.SetActive(true);
                    glamAura.SetActive(true);
                    isUniqueMaterial = true;
                }
                else if (card.Rarity == RarityConfig.RARITIES.LEGENDARY)
                {
                    borderModel.SetActive(false);

                    mats[1] = arcadeFrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = arcadeBackMaterial;

                    arcadeParticles.SetActive(true);
                    arcadeAura.SetActive(true);
                    isUniqueMaterial = true;
                }
                else
                {
                    borderModel.SetActive(false);

                    mats[1] = m1FrontMaterial;
                    mats[2] = uniquePictureMaterial;
                    mats[3] = m1BackMaterial;

                    mtSparkles.SetActive(true);
                    isUniqueMaterial = true;
                }
                break;

            // One material set for every card in this state, with the shared sparkles.
            case "m2":
                borderModel.SetActive(false);

                mats[1] = m2FrontMaterial;
                mats[2] = uniquePictureMaterial;
                mats[3] = m2BackMaterial;

                mtSparkles.SetActive(true);
                isUniqueMaterial = true;
                break;

            // The only unique state that shows the border. The border's materials are copied,
            // edited and reassigned, because editing the copied array alone changes nothing.
            case "m3":
                borderModel.SetActive(true);

                Material[] borderMats1 = borderModel.GetComponent<Renderer>().materials;
                borderMats1[0] = rainbowGalaxyMat;
                borderModel.GetComponent<Renderer>().materials = borderMats1;

                mats[1] = m3FrontMaterial;
                mats[2] = uniquePictureMaterial;
                mats[3] = m3BackMaterial;

                mtSparkles.SetActive(true);
                isUniqueMaterial = true;
                break;

            // The immortal picture is the holo variant only when IsHoloILE holds. isUniqueMaterial
            // stays false, so hovering plays no parallax tween on this picture.
            case "i":
                borderModel.SetActive(true);

                Material[] borderMats2 = borderModel.GetComponent<Renderer>().materials;
                borderMats2[0] = blackGalaxyMat;
                borderModel.GetComponent<Renderer>().materials = borderMats2;

                mats[1] = immortalFrontMaterial;
                mats[2] = (IsHoloILE()) ? immortalPictureHoloMaterial : immortalPictureMaterial;
                mats[3] = immortalBackMaterial;
                break;

            case "rp":
                borderModel.SetActive(false);

                mats[1] = rampageFrontMaterial;
                mats[2] = uniquePictureMaterial;
                mats[3] = rampageBackMaterial;

                mtSparkles.SetActive(true);
                isUniqueMaterial = true;
                break;

            // Collector cards get their own three materials and the parallax hover. Other cards
            // share the savage front and picture, and the back is chosen by leader, then
            // legendary, then Meteora, then Oculus. A legendary leader gets the leader back.
            case "s":
                borderModel.SetActive(false);

                if (card.Rarity == RarityConfig.RARITIES.COLLECTOR)
                {
                    mats[1] = savageCrFrontMaterial;
                    mats[2] = savageCrPictureMaterial;
                    mats[3] = savageCrBackMaterial;
                    isUniqueMaterial = true;
                }
                else
                {
                    mats[1] = savageFrontMaterial;
                    mats[2] = savagePictureMaterial;
                    if (card.IsLeader)
                    {
                        mats[3] = savageBackLeaderMaterial;
                    }
                    else if (card.Rarity == RarityConfig.RARITIES.LEGENDARY)
                    {
                        mats[3] = savageBackLDMaterial;
                    }
                    else if (card.IsMeteora)
                    {
                        mats[3] = savageBackMeteoraMaterial;
                    }
                    else if (card.IsOculus)
                    {
                        mats[3] = savageBackOculusMaterial;
                    }
                    else
                    {
                        mats[3] = savageBackMaterial;
                    }
                }
                break;

            // Only "p" selects prismatic materials here; every other state takes the holo or
            // regular ones. Leader is checked before Oculus, and legendary Oculus cards fall
            // through to the rarity switch.
            default:
                borderModel.SetActive(false);

                if (card.IsLeader) // Leader
                {
                    if (displayedState.Equals("p")) // Prismatic
                    {
                        mats[1] = leaderPrismaticFrontMaterial;
                        mats[2] = prismaticPictureMaterial;
                        mats[3] = leaderPrismaticBackMaterial;
                        prismaticSparkles.SetActive(true);
                    }
                    else // Holo
                    {
                        mats[1] = leaderFrontMaterial;
                        mats[2] = holoPictureMaterial;
                        mats[3] = leaderBackMaterial;
                    }
                }
                else if (card.IsOculus && card.Rarity != RarityConfig.RARITIES.LEGENDARY) // Oculus
                {
                    if (displayedState.Equals("p"))
                    {
                        mats[1] = oculusPrismaticFrontMaterial;
                        mats[2] = prismaticPictureMaterial;
                        mats[3] = oculusPrismaticBackMaterial;
                        prismaticSparkles.SetActive(true);
                    }
                    else
                    {
                        mats[1] = oculusFrontMaterial;
                        mats[2] = holoPictureMaterial;
                        mats[3] = oculusBackMaterial;
                    }
                }
                else // Not a Leader
                {
                    // A rarity not listed here leaves slots 1 to 3 as they were on the renderer.
                    switch (card.Rarity)
                    {
                        case RarityConfig.RARITIES.COMMON:
                            if (displayedState.Equals("p"))
                            {
                                mats[1] = commonPrismaticFrontMaterial;
                                mats[2] = prismaticPictureMaterial;
                                mats[3] = regularPrismaticBackMaterial;
                                prismaticSparkles.SetActive(true);
                            }
                            else
                            {
                                mats[1] = commonFrontMaterial;
                                mats[2] = regularPictureMaterial;
                                mats[3] = regularBackMaterial;
                            }
                            break;

                        case RarityConfig.RARITIES.UNCOMMON:
                            if (displayedState.Equals("p"))
                            {
                                mats[1] = uncommonPrismaticFrontMaterial;
                                mats[2] = prismaticPictureMaterial;
                                mats[3] = regularPrismaticBackMaterial;
                                prismaticSparkles.SetActive(true);
                            }
                            else
                            {
                                mats[1] = uncommonFrontMaterial;
                                mats[2] = regularPictureMaterial;
                                mats[3] = regularBackMaterial;
                            }
                            break;

                        case RarityConfig.RARITIES.RARE:
                            if (displayedState.Equals("p"))
                            {
                                mats[1] = rarePrismaticFrontMaterial;
                                mats[2] = prismaticPictureMaterial;
                                mats[3] = regularPrismaticBackMaterial;
                                prismaticSparkles.SetActive(true);
                            }
                            else
                            {
                                mats[1] = rareFrontMaterial;
                                mats[2] = holoPictureMaterial;
                                mats[3] = regularBackMaterial;
                            }
                            break;

                        // The prismatic collector is the only default-branch case that sets
                        // isUniqueMaterial and uses the unique picture.
                        case RarityConfig.RARITIES.COLLECTOR:
                            if (displayedState.Equals("p"))
                            {
                                mats[1] = crPrismaticFrontMaterial;
                                mats[2] = uniquePictureMaterial;
                                mats[3] = crPrismaticBackMaterial;
                                prismaticSparkles.SetActive(true);
                                isUniqueMaterial = true;
                            }
                            else
                            {
                                mats[1] = crFrontMaterial;
                                mats[2] = holoPictureMaterial;
                                mats[3] = crBackMaterial;
                                crSparkles.SetActive(true);
                            }
                            break;

                        case RarityConfig.RARITIES.LEGENDARY:
                            if (displayedState.Equals("p"))
                            {
                                mats[1] = legendaryPrismaticFrontMaterial;
                                mats[2] = prismaticPictureMaterial;
                                mats[3] = legendaryPrismaticBackMaterial;
                                prismaticSparkles.SetActive(true);
                            }
                            else
                            {
                                mats[1] = legendaryFrontMaterial;
                                mats[2] = holoPictureMaterial;
                                mats[3] = legendaryBackMaterial;
                            }
                            break;
                    }
                }

                // ------ Meteora --------
                if (card.IsMeteora)
                {
                    // For Meteora cards only the front is replaced after the rarity choice; the
                    // picture and back from the rarity switch stay.
                    if (displayedState.Equals("p"))
                    {
                        mats[1] = meteoraFrontPrismaticMaterial;
                    }
                    else
                    {
                        mats[1] = meteoraFrontMaterial;
                    }

                    // Meteoras Sleeping
                    if (card.NextEvoReleaseTime > AcuteUtils.Timestamp && displayedLevel == card.LevelMax)
                    {
                        meteoraSleepingEffect.SetActive(true);
                    }
                    else if (displayedLevel > card.LevelMax)
                    {
                        //Flip the card
                        transform.localRotation = Quaternion.Euler(0, 180, 0);
                        // Display timer if next release
                        if (card.NextEvoReleaseTime > AcuteUtils.Timestamp)
                        {
                            meteoraTimerGroup.SetActive(true);
                            // The first text is written before the coroutine starts, so the timer
                            // does not show blank until its first tick.
                            meteoraTimerText.text = TextUtils.GetTimerTextFromTimestamp((int)card.NextEvoReleaseTime, false, -1, false);
                            Coroutines.SecureStart(MeteoraTimer(), ref meteoraTimerCr);
                        }

                        GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, false);
                        GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, true);
                    }
                }
                // ---------------
                break;
        }

        // ========= Immortal Legacy
        if (displayedState.Equals("i"))
        {
            // The "i" state doubles the model's z scale, and "rp" and the others reset it to 1.
            // Both "i" and "rp" hide the base infos until hover.
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 2f);
            baseInfosGroup.SetActive(false);
        }
        else if (displayedState.Equals("rp"))
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1f);
            baseInfosGroup.SetActive(false);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1f);
            baseInfosGroup.SetActive(true);
        }

        // The edited copy is written back here. Setting materials after all branches keeps one
        // assignment for every state.
        cardModel.GetComponent<Renderer>().materials = mats;

        // The price shows only for cards that are not battle, info or market cards and have a
        // positive price for this state, and it is still hidden for "i". Otherwise the no-price
        // marker shows under the same card-type rules, except for "i" or while the team battle
        // deck builder view is active.
        if (!(card is CardInBattle) && !isInfoCard && !(card is CardInMarket) && card.MarketData.GetPriceForState(displayedState) > 0)
        {
            noPriceGroup.SetActive(false);
            priceGroup.SetActive(!displayedState.Equals("i"));
            priceText.text = TextUtils.GetCleanNumber(card.MarketData.GetPriceForState(displayedState));
        }
        else
        {
            noPriceGroup.SetActive(!displayedState.Equals("i") && !(card is CardInBattle) && !isInfoCard && !(card is CardInMarket) && !TeamBattleDeckBuilderView.Instance.gameObject.activeSelf);
            priceGroup.SetActive(false);
        }

        // The check uses TotalOwned for market cards and the count for this level and state
        // otherwise. Craft cards display TotalOwned after passing the per-level check: with 2
        // owned at this level and 5 in total, "x5" shows; with 0 at this level, the group hides.
        if (!(card is CardInBattle) && !isInfoCard &&
            ((card is CardInMarket) ? card.CollectionData.TotalOwned : card.CollectionData.GetOwnedForLevel(displayedLevel, displayedState)) > 0)
        {
            ownedCountGroup.SetActive(!displayedState.Equals("i"));
            ownedCountText.text = "<size=3>x</size>" +
                ((card is CardInMarket || isCraftCard) ? card.CollectionData.TotalOwned : card.CollectionData.GetOwnedForLevel(displayedLevel, displayedState));
        }
        else
        {
            ownedCountGroup.SetActive(false);
        }

        // The optional ImmortalInk component runs only in the "i" state.
        if (GetComponent<ImmortalInk>() != null)
        {
            GetComponent<ImmortalInk>().enabled = displayedState.Equals("i");
        }

        // These run after the materials are written back, since RefreshPictures sets textures on
        // the new slot 2 material.
        RefreshStars();
        RefreshPictures();
        RefreshBans();
    }

    /// <summary>
    /// Star n is on when displayedLevel is at least n, off when only LevelMax reaches n, and hidden
    /// beyond LevelMax. With six children, LevelMax 5 and level 3, stars 1 to 3 are on, 4 and 5
    /// off, and 6 hidden.
    /// </summary>
    public void RefreshStars()
    {
        int n = 1;
        foreach (Transform t in starLayout)
        {
            if (displayedLevel >= n) // Star on
            {
                t.gameObject.SetActive(true);
                t.GetComponent<SpriteRenderer>().sprite = CommonAssetsMng.Instance.GetStarSprite(card.Rarity, displayedState);
                t.GetComponent<SpriteRenderer>().material = CommonAssetsMng.Instance.GetStarMaterial(displayedState);
            }
            else if (card.LevelMax >= n) // Star off
            {
                t.gameObject.SetActive(true);
                t.GetComponent<SpriteRenderer>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
                t.GetComponent<SpriteRenderer>().material = CommonAssetsMng.Instance.GetStarMaterial("");
            }
            else // No star
            {
                t.gameObject.SetActive(false);
            }

            n++;
        }
    }

    /// <summary>
    /// True only for serial 1 whose displayed evolution has a non-empty ILE mask URL. Refresh uses
    /// it to pick the holo immortal picture, and RefreshPictures uses it to load the mask.
    /// </summary>
    private bool IsHoloILE()
    {
        return serial == 1 && !string.IsNullOrEmpty(card.GetEvo(displayedLevel).ILEMaskPictureURL);
    }

    /// <summary>
    /// The first check uses Unity's overloaded equality, which treats a destroyed component as
    /// null, so a refresh on a destroyed card returns before touching the renderer.
    /// </summary>
    public void RefreshPictures()
    {
        if (this == null || gameObject == null ||
        cardModel == null || clanSprite == null || displayedState == null)
        {
            return;
        }

        // The picture is hidden at once and faded in over 0.25 seconds once the texture arrives,
        // so the previous card's picture does not stay visible meanwhile.
        cardModel.GetComponent<Renderer>().materials[2].SetFloat("_Alpha", 0f);
        // The year passed is TimestampAvailable read as Unix seconds from 1970. The URL depends on
        // the level and on whether the state is "i" or "rp".
        TextureAPI.LoadCharacterPictureTexture(gameObject, GameMng.Instance.ClientParameters.GetSetCharacterURL(card, displayedLevel, displayedState.Equals("i"), displayedState.Equals("rp")), new DateTime(1970, 01, 01, 00, 00, 00, 0).AddSeconds(card.TimestampAvailable).Year, card.TimestampLastUpdate, delegate (Texture texture)
        {
            // The load is asynchronous, so the object may be gone by then. The state read here is
            // the one current when the texture arrives.
            if (this != null && gameObject != null && cardModel != null)
            {
                if (displayedState.Equals("i"))
                {
                    // The serial is written into the picture material's number texture before the
                    // holo mask is requested.
                    cardModel.GetComponent<Renderer>().materials[2].SetTexture("_Number", CommonAssetsMng.Instance.GetCertificateNumber(serial));

                    if (IsHoloILE())
                    {
                        TextureAPI.LoadCharacterPictureTexture(gameObject, card.GetEvo(displayedLevel).ILEMaskPictureURL, new DateTime(1970, 01, 01, 00, 00, 00, 0).AddSeconds(card.TimestampAvailable).Year, card.TimestampLastUpdate, delegate (Texture holoMask)
                        {
                            cardModel.GetComponent<Renderer>().materials[2].SetTexture("_HoloMask", holoMask);
                        });
                    }
                }
                else if (displayedState.Equals("s") && card.Rarity != RarityConfig.RARITIES.COLLECTOR)
                {
                    // Non-collector savage fronts are tinted with the rarity color; this helper
                    // also takes leader and Oculus into account.
                    cardModel.GetComponent<Renderer>().materials[1].SetColor("_Replace_Color", RarityConfig.GetRarityColorIncludeLeaderOculus(card));
                }

                cardModel.GetComponent<Renderer>().materials[2].SetTexture("_Character_Texture", texture);
                LeanTween.value(cardModel, delegate (float value)
                {
                    if (cardModel != null)
                    {
                        cardModel.GetComponent<Renderer>().materials[2].SetFloat("_Alpha", value);
                    }
                }, 0f, 1f, 0.25f);
            }
        });

        // The sprite is always set from the card's own clan. Only battle cards with an infiltrated
        // clan ID of 0 or more switch to the glitch material.
        clanSprite.sprite = ClansMng.Instance.GetClanSpriteLow(card.Clan);

        // Clan Glitching
        if (card is CardInBattle)
        {
            int infiltratedClanId = ((CardInBattle)card).InfiltratedClanID;
            if (infiltratedClanId >= 0)
            {
                Clan infiltratedClan = ClansMng.Instance.GetClan(infiltratedClanId);
                if (infiltratedClan != null)
                {
                    Sprite infiltratedClanSprite = ClansMng.Instance.GetClanSpriteLow(infiltratedClan);
                    clanSprite.material = glitchMaterial;
                    if (infiltratedClanSprite != null)
                    {
                        // The glitch material is kept even when the infiltrated clan has no
                        // sprite; only the texture is skipped.
                        clanSprite.material.SetTexture("_GlitchedSprite", infiltratedClanSprite.texture);
                    }
                }
            }
        }
    }

    private void RefreshBans()
    {
        // The exact runtime type is compared, so only objects whose type is CardInBattle itself
        // skip the ban markers.
        if (card.GetType().Equals(typeof(CardInBattle)))
        {
            return;
        }

        // Each marker mirrors one card flag, so several can show at once.
        efcBan.SetActive(card.EFCBanned);
        efcMaxEvoBan.SetActive(card.EFCMaxEvoBanned);
        efcTempBan.SetActive(card.EFCTempBanned);
        efcLowBonus.SetActive(card.EFCBonusLow);
        efcHighBonus.SetActive(card.EFCBonusHigh);
        tourneyBan.SetActive(card.TourneyBanned);
        tourneyMaxEvoBan.SetActive(card.TourneyMaxEvoBanned);
    }

    public void OnClick()
    {
        if (onClickCb != null)
        {
            onClickCb(this);
        }
    }

    /// <summary>
    /// Without a long-click callback, a long click acts as a normal click.
    /// </summary>
    public void OnLongClick()
    {
        if (onLongClickCb != null)
        {
            onLongClickCb(this);
        }
        else
        {
            OnClick();
        }
    }

    /// <summary>
    /// The held duration is passed straight to the callback, if there is one.
    /// </summary>
    public void DuringLongClick(float duration)
    {
        if (duringLongClickCb != null)
        {
            duringLongClickCb(this, duration);
        }
    }

    /// <summary>
    /// This only greys a text whose pillz-played requirement fails; turning it back to white is
    /// done by RefreshFightEffects.
    /// </summary>
    public void RefreshPillzPlayedConditionInVersus()
    {
        if (CardInBattle.Ability.AbilityData != null && !AbilityFeedbackHandler.IsPillzPlayedRequirementMet(BattleMng.Instance.CurrentBattle, CardInBattle.IsPlayerCard, CardInBattle.Ability.AbilityData, CardInBattle.PillzUsed))
        {
            abilityText.color = new Color(0.6f, 0.6f, 0.6f);
        }

        if (CardInBattle.Bonus.AbilityData != null && !AbilityFeedbackHandler.IsPillzPlayedRequirementMet(BattleMng.Instance.CurrentBattle, CardInBattle.IsPlayerCard, CardInBattle.Bonus.AbilityData, CardInBattle.PillzUsed))
        {
            bonusText.color = new Color(0.6f, 0.6f, 0.6f);
        }
    }

    /// <summary>
    /// Returns without an active battle. Past that point the card must be a CardInBattle, since
    /// CardInBattle is dereferenced directly.
    /// </summary>
    public void RefreshFightEffects()
    {
        if (BattleMng.Instance == null || BattleMng.Instance.CurrentBattle == null)
        {
            return;
        }

        // No ability data gives white text with no effect. A met in-hand requirement gives white
        // text, and the advantage glow shows only when the ability really has in-hand
        // requirements. An unmet requirement gives grey text.
        if (CardInBattle.Ability.AbilityData != null)
        {
            if (AbilityFeedbackHandler.IsAbilityInHandRequirementsMet(BattleMng.Instance.CurrentBattle, CardInBattle.InfiltratedClanID, CardInBattle.IsPlayerCard, CardInBattle.Ability.AbilityData, HasBeenPlayedInPreviousRound(), CardInBattle.PillzUsed))
            {
                abilityText.color = Color.white;
                if (AbilityFeedbackHandler.HasInHandRequirements(CardInBattle.Ability.AbilityData))
                {
                    abilityAdvantageEffect.SetActive(true);
                }
                else
                {
                    abilityAdvantageEffect.SetActive(false);
                }
            }
            else
            {
                abilityAdvantageEffect.SetActive(false);
                abilityText.color = new Color(0.6f, 0.6f, 0.6f);
            }
        }
        else
        {
            abilityAdvantageEffect.SetActive(false);
            abilityText.color = Color.white;
        }

        if (CardInBattle.Bonus.AbilityData != null)
        {
            if (AbilityFeedbackHandler.IsAbilityInHandRequirementsMet(BattleMng.Instance.CurrentBattle, CardInBattle.InfiltratedClanID, CardInBattle.IsPlayerCard, CardInBattle.Bonus.AbilityData, HasBeenPlayedInPreviousRound(), CardInBattle.PillzUsed))
            {
                bonusText.color = Color.white;
                if (AbilityFeedbackHandler.HasInHandRequirements(CardInBattle.Bonus.AbilityData))
                {
                    bonusAdvantageEffect.SetActive(true);
                }
                else
                {
                    bonusAdvantageEffect.SetActive(false);
                }
            }
            else
            {
                bonusAdvantageEffect.SetActive(false);
                bonusText.color = new Color(0.6f, 0.6f, 0.6f);
            }
        }
        else
        {
            bonusAdvantageEffect.SetActive(false);
            bonusText.color = Color.white;
        }


        // Cards played this round get the selected glow, 1.1 scale and sorting order 1, so they
        // draw above the others.
        selectedEffect.SetActive(HasBeenPlayedThisRound());

        // Cards played in an earlier round show how many pillz they used; other cards hide the
        // badge.
        if (HasBeenPlayedInPreviousRound())
        {
            SetPillzUsed(((CardInBattle)card).PillzUsed);
        }
        else
        {
            pillzUsedBg.SetActive(false);
        }

        transform.localScale = HasBeenPlayedThisRound() ? Vector3.one * 1.1f : Vector3.one;
        GetComponent<SortingGroup>().sortingOrder = HasBeenPlayedThisRound() ? 1 : 0;

        // Once a card belongs to a previous round, levitation is switched off. Nothing in this
        // method switches it back on.
        if (GetComponent<LevitateOnHover>().enabled && HasBeenPlayedInPreviousRound())
        {
            GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, false);
            GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, false);
            GetComponent<LevitateOnHover>().enabled = false;
        }

        // The previously-played overlay also needs BattleMng to report that cards cannot be
        // replayed.
        previouslyPlayedEffect.SetActive(HasBeenPlayedInPreviousRound() && !BattleMng.Instance.CanReplayCard());

        // This runs after the ability and bonus steps and overrides them: win or lose sprite,
        // every advantage, block and protect effect off, and both texts white.
        if (HasBeenPlayedInPreviousRound())
        {
            winRoundSprite.SetActive(((CardInBattle)card).RoundWon);
            loseRoundSprite.SetActive(!((CardInBattle)card).RoundWon);
            abilityAdvantageEffect.SetActive(false);
            abilityBlockedEffect.SetActive(false);
            abilityProtectedEffect.SetActive(false);
            bonusAdvantageEffect.SetActive(false);
            bonusBlockedEffect.SetActive(false);
            bonusProtectedEffect.SetActive(false);
            abilityText.color = Color.white;
            bonusText.color = Color.white;
        }

        // For clan "frozn", the angry particles follow whether the bonus advantage glow ended up
        // active.
        if (card.Clan != null && card.Clan.GetCodename().Equals("frozn"))
        {
            clanAngryParticlesEffect.SetActive(bonusAdvantageEffect.activeSelf);
        }
    }

    /// <summary>
    /// When the ability is inverted (IsAbilityStopAdvantage), a block turns into an advantage. The
    /// text scales to 2x over 0.2 seconds and back only when the glow was not already on, so
    /// repeated calls do not pop it again.
    /// </summary>
    public void CheckIfAbilityAndBonusBlocked(bool abilityBlocked, bool bonusBlocked)
    {
        if (abilityBlocked)
        {
            if (IsAbilityStopAdvantage())
            {
                if (!abilityAdvantageEffect.activeSelf)
                {
                    LeanTween.scale(abilityText.gameObject, Vector3.one * 2f, 0.2f).setOnComplete(delegate () { LeanTween.scale(abilityText.gameObject, Vector3.one, 0.2f); });
                }

                abilityAdvantageEffect.SetActive(true);
            }
            else
            {
                BlockAbility();
            }
        }

        if (bonusBlocked)
        {
            if (IsBonusStopAdvantage())
            {
                if (!bonusAdvantageEffect.activeSelf)
                {
                    LeanTween.scale(bonusText.gameObject, Vector3.one * 2f, 0.2f).setOnComplete(delegate () { LeanTween.scale(bonusText.gameObject, Vector3.one, 0.2f); });
                }

                bonusAdvantageEffect.SetActive(true);
            }
            else
            {
                BlockBonus();
            }
        }
    }

    /// <summary>
    /// The advantage glow is cleared first, so a blocked ability does not show both effects.
    /// </summary>
    public void BlockAbility()
    {
        abilityAdvantageEffect.SetActive(false);
        abilityBlockedEffect.SetActive(true);
    }

    /// <summary>
    /// crossed picks the crossed or ok icon even while show is false, so the group shows the right
    /// icon when it is enabled later.
    /// </summary>
    public void SetAbilityPillzCheck(bool show, bool crossed)
    {
        abilityPillzCheckGroup.SetActive(show);
        abilityPillzCheckCrossed.SetActive(crossed);
        abilityPillzCheckOk.SetActive(!crossed);
    }

    /// <summary>
    /// Protection replaces the blocked effect; the advantage glow is left as it is.
    /// </summary>
    public void ProtectAbility()
    {
        abilityBlockedEffect.SetActive(false);
        abilityProtectedEffect.SetActive(true);
    }

    /// <summary>
    /// Unlike BlockAbility, this also stops the "frozn" angry particles, which follow the bonus
    /// advantage.
    /// </summary>
    public void BlockBonus()
    {
        bonusAdvantageEffect.SetActive(false);
        bonusBlockedEffect.SetActive(true);
        clanAngryParticlesEffect.SetActive(false);
    }

    public void SetBonusPillzCheck(bool show, bool crossed)
    {
        bonusPillzCheckGroup.SetActive(show);
        bonusPillzCheckCrossed.SetActive(crossed);
        bonusPillzCheckOk.SetActive(!crossed);
    }

    /// <summary>
    /// Stop then Play restarts the particles even if they are still playing. The object is switched
    /// off after one main duration.
    /// </summary>
    public void ShowPlayerHitCardEffect()
    {
        playerHitCardEffect.SetActive(true);
        playerHitCardEffect.GetComponent<ParticleSystem>().Stop();
        playerHitCardEffect.GetComponent<ParticleSystem>().Play();
        LeanTween.delayedCall(playerHitCardEffect.GetComponent<ParticleSystem>().main.duration, delegate () { playerHitCardEffect.SetActive(false); });
    }

    public void ShowOpponentHitCardEffect()
    {
        opponentHitCardEffect.SetActive(true);
        opponentHitCardEffect.GetComponent<ParticleSystem>().Stop();
        opponentHitCardEffect.GetComponent<ParticleSystem>().Play();
        LeanTween.delayedCall(opponentHitCardEffect.GetComponent<ParticleSystem>().main.duration, delegate () { opponentHitCardEffect.SetActive(false); });
    }

    /// <summary>
    /// LocalRound counts one ahead of RoundPlayed. With LocalRound 3, RoundPlayed 2 means this
    /// round and RoundPlayed 1 means a previous round.
    /// </summary>
    public bool HasBeenPlayedThisRound()
    {
        return BattleMng.Instance.CurrentBattle.LocalRound - 1 == ((CardInBattle)card).RoundPlayed;
    }

    public bool HasBeenPlayedInPreviousRound()
    {
        // The second check keeps unplayed cards, which have a negative RoundPlayed such as -1,
        // from counting as previously played.
        return (BattleMng.Instance.CurrentBattle.LocalRound - 1 > ((CardInBattle)card).RoundPlayed) && ((CardInBattle)card).RoundPlayed >= 0;
    }

    public bool HasWonRound()
    {
        return ((CardInBattle)card).RoundWon;
    }

    /// <summary>
    /// Overdose takes priority: a fury card whose side has overdose shows no fury here. A shown
    /// fury also spawns floating text at the damages label and plays a sound.
    /// </summary>
    public bool CheckIfShowFury()
    {
        bool fury = CardInBattle.IsFury && !IsOverdose();

        furyEffect.SetActive(fury);

        if (fury)
        {
            FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("FURY", true, FightFXsUI.TEXT_COLOR.HIT_LIFE, damagesText.transform.position, 1f, 3f, true);

            SoundMng.Instance.PlaySFX("fight_fury_*");
        }

        return fury;
    }

    public bool IsOverdose()
    {
        // && binds tighter than ||, so this reads as fury and either (opponent card and the
        // opponent has overdose) or (player card and the player has overdose).
        return CardInBattle.IsFury &&
                        (!CardInBattle.IsPlayerCard && BattleMng.Instance.CurrentBattle.Opponent.HasOverdose() ||
                        CardInBattle.IsPlayerCard && BattleMng.Instance.CurrentBattle.Player.HasOverdose());
    }
    /// <summary>
    /// IsOverdose is read three times. The effect, text and sound match as long as the battle state
    /// does not change between the calls.
    /// </summary>
    public bool CheckIfShowOverdose()
    {
        overdoseEffect.SetActive(IsOverdose());
        if (IsOverdose())
        {
            FightFXsUI.Instance.SpawnFadingTextFromWorldPosition("OVERDOSE", true, FightFXsUI.TEXT_COLOR.DECREASE, damagesText.transform.position, 1f, 3f, true);
            SoundMng.Instance.PlaySFX("fight_fury_*");
        }
        return IsOverdose();
    }

    public void HideFury()
    {
        furyEffect.SetActive(false);
        overdoseEffect.SetActive(false);
    }

    /// <summary>
    /// Adds the evolution's base power to the number on screen, so repeated calls stack: 4 becomes
    /// 8, then 12. The text must hold a plain integer for Convert.ToInt32 to parse it.
    /// </summary>
    public void IncreasePowerByPillz()
    {
        powerText.text = (Convert.ToInt32(powerText.text) + card.GetEvo(displayedLevel).Power).ToString();
    }

    /// <summary>
    /// The running move is cancelled before a new one starts, so two moves never fight over the
    /// position. The id resets to -1 when the tween completes.
    /// </summary>
    public void MoveTo(Vector3 destination, float duration, LeanTweenType easing = LeanTweenType.easeOutQuad)
    {
        if (moveTweenID != -1)
        {
            LeanTween.cancel(moveTweenID);
            moveTweenID = -1;
        }

        moveTweenID = LeanTween.move(gameObject, destination, duration).setEase(easing).setOnComplete(delegate () { moveTweenID = -1; }).uniqueId;
    }

    /// <summary>
    /// Same as the overload above, with an AnimationCurve for the easing.
    /// </summary>
    public void MoveTo(Vector3 destination, float duration, AnimationCurve easing)
    {
        if (moveTweenID != -1)
        {
            LeanTween.cancel(moveTweenID);
            moveTweenID = -1;
        }

        moveTweenID = LeanTween.move(gameObject, destination, duration).setEase(easing).setOnComplete(delegate () { moveTweenID = -1; }).uniqueId;
    }

    /// <summary>
    /// The previous rotation is cancelled when the delay ends, not at call time. Two calls with
    /// delays 1 and 0.5 start the 0.5 one first, and the later one cancels it after 1 second.
    /// </summary>
    public void RotateTo(Vector3 rotation, float duration, float delay = 0f, LeanTweenType easing = LeanTweenType.easeOutQuad)
    {
        LeanTween.delayedCall(delay, delegate ()
        {
            if (rotateTweenID != -1)
            {
                LeanTween.cancel(rotateTweenID);
                rotateTweenID = -1;
            }

            rotateTweenID = LeanTween.rotate(gameObject, rotation, duration).setEase(easing).setOnComplete(delegate () { rotateTweenID = -1; }).uniqueId;
        });
    }

    /// <summary>
    /// Tweens local position and rotation back to zero, and cancels any tracked move or rotation
    /// first so they do not pull against it.
    /// </summary>
    public void ResetPosAndRot(float duration, LeanTweenType easing = LeanTweenType.easeOutQuad)
    {
        if (moveTweenID != -1)
        {
            LeanTween.cancel(moveTweenID);
            moveTweenID = -1;
        }

        moveTweenID = LeanTween.moveLocal(gameObject, Vector3.zero, duration).setEase(easing).setOnComplete(delegate () { moveTweenID = -1; }).uniqueId;

        if (rotateTweenID != -1)
        {
            LeanTween.cancel(rotateTweenID);
            rotateTweenID = -1;
        }

        rotateTweenID = LeanTween.rotateLocal(gameObject, Vector3.zero, duration).setEase(easing).setOnComplete(delegate () { rotateTweenID = -1; }).uniqueId;
    }

    /// <summary>
    /// Only the move is reset; a tracked rotation keeps running.
    /// </summary>
    public void ResetPos(float duration, LeanTweenType easing = LeanTweenType.easeOutQuad)
    {
        if (moveTweenID != -1)
        {
            LeanTween.cancel(moveTweenID);
            moveTweenID = -1;
        }

        moveTweenID = LeanTween.moveLocal(gameObject, Vector3.zero, duration).setEase(easing).setOnComplete(delegate () { moveTweenID = -1; }).uniqueId;
    }

    /// <summary>
    /// Moves 5 units back along z and tilts by up to 5 degrees per axis at random over 0.33
    /// seconds, then returns to zero over another 0.33. These tweens are not tracked, so MoveTo and
    /// RotateTo do not cancel them.
    /// </summary>
    public void Bump()
    {
        LeanTween.moveLocal(gameObject, new Vector3(0, 0, -5f), 0.33f).setEase(LeanTweenType.easeInBack).setOnComplete(delegate ()
        {
            LeanTween.moveLocal(gameObject, Vector3.zero, 0.33f).setEase(LeanTweenType.easeInOutBack);
        });

        LeanTween.rotateLocal(gameObject, new Vector3(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f)), 0.33f).setEase(LeanTweenType.easeInBack).setOnComplete(delegate ()
        {
            LeanTween.rotateLocal(gameObject, Vector3.zero, 0.33f).setEase(LeanTweenType.easeInOutBack);
        });
    }

    /// <summary>
    /// The color compares the round value with the evolution's base power. With base 5, a value of
    /// 7 uses the increase color, 5 the normal color, and 3 the decrease color with a white
    /// underlay. SetMaterialDirty makes the font material change show.
    /// </summary>
    public void RaiseRoundPower(int roundPower)
    {
        powerText.text = roundPower.ToString();
        if (roundPower > card.GetEvo(displayedLevel).Power)
        {
            powerText.color = FightFXsUI.Instance.IncreaseColor;
            powerText.fontMaterial.SetColor("_UnderlayColor", Color.black);
            powerText.SetMaterialDirty();
        }
        else if (roundPower == card.GetEvo(displayedLevel).Power)
        {
            powerText.color = FightFXsUI.Instance.NormalColor;
            powerText.fontMaterial.SetColor("_UnderlayColor", Color.black);
            powerText.SetMaterialDirty();
        }
        else
        {
            powerText.color = FightFXsUI.Instance.DecreaseColor;
            powerText.fontMaterial.SetColor("_UnderlayColor", Color.white);
            powerText.SetMaterialDirty();
        }
    }

    /// <summary>
    /// Same comparison as RaiseRoundPower, against the evolution's base damages.
    /// </summary>
    public void RaiseRoundDamages(int roundDamages)
    {
        damagesText.text = roundDamages.ToString();
        if (roundDamages > card.GetEvo(displayedLevel).Damages)
        {
            damagesText.color = FightFXsUI.Instance.IncreaseColor;
            damagesText.fontMaterial.SetColor("_UnderlayColor", Color.black);
            damagesText.SetMaterialDirty();
        }
        else if (roundDamages == card.GetEvo(displayedLevel).Damages)
        {
            damagesText.color = FightFXsUI.Instance.NormalColor;
            damagesText.fontMaterial.SetColor("_UnderlayColor", Color.black);
            damagesText.SetMaterialDirty();
        }
        else
        {
            damagesText.color = FightFXsUI.Instance.DecreaseColor;
            damagesText.fontMaterial.SetColor("_UnderlayColor", Color.white);
            damagesText.SetMaterialDirty();
        }
    }

    /// <summary>
    /// Restores the base numbers and white text with a black underlay, and clears
    /// isProjectionApplied.
    /// </summary>
    public void ResetPowerAndDamages()
    {
        powerText.text = card.GetEvo(displayedLevel).Power.ToString();
        damagesText.text = card.GetEvo(displayedLevel).Damages.ToString();

        powerText.color = Color.white;
        powerText.fontMaterial.SetColor("_UnderlayColor", Color.black);
        powerText.SetMaterialDirty();
        damagesText.color = Color.white;
        damagesText.fontMaterial.SetColor("_UnderlayColor", Color.black);
        damagesText.SetMaterialDirty();

        isProjectionApplied = false;
    }

    /// <summary>
    /// Shows the overlay regardless of round state. CancelPlayedEffect and
    /// ResetPreviouslyPlayedEffect undo it.
    /// </summary>
    public void ForcePlayedEffect()
    {
        previouslyPlayedEffect.SetActive(true);
    }

    public void CancelPlayedEffect()
    {
        previouslyPlayedEffect.SetActive(false);
    }

    /// <summary>
    /// An inverted ability treats a block as an advantage; CheckIfAbilityAndBonusBlocked relies on
    /// this.
    /// </summary>
    public bool IsAbilityStopAdvantage()
    {
        return CardInBattle.Ability.AbilityData != null && CardInBattle.Ability.AbilityData.IsInverted;
    }

    public bool IsBonusStopAdvantage()
    {
        return CardInBattle.Bonus.AbilityData != null && CardInBattle.Bonus.AbilityData.IsInverted;
    }

    public void ForcePreviouslyPlayedEffect()
    {
        previouslyPlayedEffect.SetActive(true);
    }

    /// <summary>
    /// Restores the overlay from the round check alone; unlike RefreshFightEffects, CanReplayCard
    /// is not consulted.
    /// </summary>
    public void ResetPreviouslyPlayedEffect()
    {
        previouslyPlayedEffect.SetActive(HasBeenPlayedInPreviousRound());
    }

    /// <summary>
    /// Clears every played-state visual that RefreshFightEffects can set, including the 1.1 scale
    /// and the raised sorting order.
    /// </summary>
    public void DisablePlayedEffect()
    {
        selectedEffect.SetActive(false);
        previouslyPlayedEffect.SetActive(false);
        pillzUsedBg.SetActive(false);
        winRoundSprite.SetActive(false);
        loseRoundSprite.SetActive(false);
        transform.localScale = Vector3.one;
        GetComponent<SortingGroup>().sortingOrder = 0;
    }

    public void EnableHoverEffect(bool s)
    {
        hoverEffect.SetActive(s);
    }

    public void EnableSelectedInDeckEffect(bool s)
    {
        selectedEffect.SetActive(s);
    }

    public void EnablePillzingEffect(bool s)
    {
        pillzingEffect.SetActive(s);
    }

    /// <summary>
    /// In a running battle scene, the hover is sent to the opponent with the card's battle ID and
    /// no local infos are shown. Elsewhere, "i" and "rp" cards reveal their infos.
    /// </summary>
    public void OnHover()
    {
        if (BattleScene.Instance != null && BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.Opponent != null && CardInBattle != null)
        {
            SocketMng.Instance.SendDirectEvent(BattleMng.Instance.CurrentBattle.Opponent.ID, SocketMng.EVENT_TYPE.HOVER_CARD, CardInBattle.InBattleID.ToString());
        }
        else
        {
            ShowImmortalInfos();
        }

        if (GetComponent<ImmortalInk>() != null && displayedState.Equals("i"))
        {
            GetComponent<ImmortalInk>().OnHover();
        }

        if (isUniqueMaterial)
        {
            // The array holds the renderer's material instances, so setting properties on its slot
            // 2 changes the picture. Over 0.05 seconds, parallax goes from 0 to 0.07, tiling from
            // 1 to 0.92 and offset from 0 to 0.035.
            Material[] mats = cardModel.GetComponent<Renderer>().materials;
            LeanTween.value(gameObject, delegate (float value)
            {
                mats[2].SetFloat("_ParallaxPower", value);
            }, 0f, 0.07f, 0.05f);

            LeanTween.value(gameObject, delegate (float value)
            {
                mats[2].SetVector("_PictureTiling", new Vector4(value, value, 0, 0));
            }, 1f, 0.92f, 0.05f);

            LeanTween.value(gameObject, delegate (float value)
            {
                mats[2].SetVector("_PictureOffset", new Vector4(value, value, 0, 0));
            }, 0f, 0.035f, 0.05f);
        }
    }

    /// <summary>
    /// Mirrors OnHover: the unhover is sent to the opponent in battle, infos hide otherwise, and
    /// the picture tweens run back to parallax 0, tiling 1 and offset 0.
    /// </summary>
    public void OnUnhover()
    {
        if (BattleScene.Instance != null && BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.Opponent != null && CardInBattle != null)
        {
            SocketMng.Instance.SendDirectEvent(BattleMng.Instance.CurrentBattle.Opponent.ID, SocketMng.EVENT_TYPE.UNHOVER_CARD, CardInBattle.InBattleID.ToString());
        }
        else
        {
            HideImmortalInfos();
        }

        if (GetComponent<ImmortalInk>() != null && displayedState.Equals("i"))
        {
            GetComponent<ImmortalInk>().OnUnhover();
        }

        if (isUniqueMaterial)
        {
            Material[] mats = cardModel.GetComponent<Renderer>().materials;
            LeanTween.value(gameObject, delegate (float value)
            {
                mats[2].SetFloat("_ParallaxPower", value);
            }, 0.07f, 0f, 0.05f);

            LeanTween.value(gameObject, delegate (float value)
            {
                mats[2].SetVector("_PictureTiling", new Vector4(value, value, 0, 0));
            }, 0.92f, 1f, 0.05f);

            LeanTween.value(gameObject, delegate (float value)
            {
                mats[2].SetVector("_PictureOffset", new Vector4(value, value, 0, 0));
            }, 0.035f, 0f, 0.05f);
        }
    }

    /// <summary>
    /// Shows the badge with the pillz sprite, a small "x" and the count.
    /// </summary>
    public void SetPillzUsed(int p)
    {
        pillzUsedBg.SetActive(true);
        pillzUsedText.text = "<sprite name=\"pillz\"><size=3>x</size>" + p;
    }

    /// <summary>
    /// Ticks once per second and stops when the timer group is hidden or the release time has
    /// passed. The last text written stays on screen.
    /// </summary>
    private IEnumerator MeteoraTimer()
    {
        while (meteoraTimerGroup.activeSelf && card.NextEvoReleaseTime > AcuteUtils.Timestamp)
        {
            meteoraTimerText.text = TextUtils.GetTimerTextFromTimestamp((int)card.NextEvoReleaseTime, false, 3, false);

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Only "i" and "rp" react. The front changes to the infos variant, and the owned count shows
    /// under the same card-type and count checks Refresh uses, without Refresh's extra "i"
    /// exclusion.
    /// </summary>
    public void ShowImmortalInfos()
    {
        if (displayedState.Equals("i"))
        {
            Material[] mats = cardModel.GetComponent<Renderer>().materials;
            mats[1] = immortalFrontInfosMaterial;
            cardModel.GetComponent<Renderer>().materials = mats;
            baseInfosGroup.SetActive(true);
            if (!(card is CardInBattle) && !isInfoCard &&
            ((card is CardInMarket) ? card.CollectionData.TotalOwned : card.CollectionData.GetOwnedForLevel(displayedLevel, displayedState)) > 0)
            {
                ownedCountGroup.SetActive(true);
            }
        }
        else if (displayedState.Equals("rp"))
        {
            Material[] mats = cardModel.GetComponent<Renderer>().materials;
            mats[1] = rampageFrontInfosMaterial;
            cardModel.GetComponent<Renderer>().materials = mats;
            baseInfosGroup.SetActive(true);
            if (!(card is CardInBattle) && !isInfoCard &&
            ((card is CardInMarket) ? card.CollectionData.TotalOwned : card.CollectionData.GetOwnedForLevel(displayedLevel, displayedState)) > 0)
            {
                ownedCountGroup.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reverses ShowImmortalInfos, restoring the plain front material and hiding the infos and
    /// owned count for "i" and "rp".
    /// </summary>
    public void HideImmortalInfos()
    {
        if (displayedState.Equals("i"))
        {
            Material[] mats = cardModel.GetComponent<Renderer>().materials;
            mats[1] = immortalFrontMaterial;
            cardModel.GetComponent<Renderer>().materials = mats;
            baseInfosGroup.SetActive(false);
            ownedCountGroup.SetActive(false);
        }
        else if (displayedState.Equals("rp"))
        {
            Material[] mats = cardModel.GetComponent<Renderer>().materials;
            mats[1] = rampageFrontMaterial;
            cardModel.GetComponent<Renderer>().materials = mats;
            baseInfosGroup.SetActive(false);
            ownedCountGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Puts back the out-of-battle ability description for the displayed evolution, as Refresh
    /// writes outside a battle.
    /// </summary>
    public void ForceBaseAbility()
    {
        abilityText.text = card.GetEvo(displayedLevel).GetCurrentAbility().Description;
    }

    /// <summary>
    /// Same battle text and fallback as Refresh. The card must be a CardInBattle or the cast
    /// throws.
    /// </summary>
    public void ForceFightAbility()
    {
        abilityText.text = ((CardInBattle)card).Ability.DescriptionInBattle;
        if (abilityText.text == null || abilityText.text.Equals(""))
        {
            abilityText.text = T._("No ability");
        }
    }

    public void ForceFightBonus()
    {
        bonusText.text = ((CardInBattle)card).Bonus.DescriptionInBattle;
        if (bonusText.text == null || bonusText.text.Equals(""))
        {
            bonusText.text = T._("No bonus");
        }
    }

    /// <summary>
    /// Shows the effect for 0.5 seconds. The null check skips the hide if the object was destroyed
    /// before the delay ended.
    /// </summary>
    public void PlayHazardEffect()
    {
        hazardEffect.SetActive(true);
        LeanTween.delayedCall(0.5f, delegate ()
        {
            if (hazardEffect != null)
            {
                hazardEffect.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Same pattern as PlayHazardEffect, with a 3 second display.
    /// </summary>
    public void PlayKateRevealEffect()
    {
        kateRevealEffect.SetActive(true);
        LeanTween.delayedCall(3f, delegate ()
        {
            if (kateRevealEffect != null)
            {
                kateRevealEffect.SetActive(false);
            }
        });
    }

    /// <summary>
    /// For "i" the serial goes into the picture's number texture; for "rp" it goes into the label
    /// only when above zero. Other states only store it.
    /// </summary>
    public void SetSerial(int s)
    {
        serial = s;
        if (displayedState.Equals("i"))
        {
            cardModel.GetComponent<Renderer>().materials[2].SetTexture("_Number", CommonAssetsMng.Instance.GetCertificateNumber(serial));
        }
        else if (displayedState.Equals("rp") && serial > 0)
        {
            rampageSerialText.text = "<size=6>#</size>" + serial;
        }
    }
}

using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Holds tween-driven feedback helpers plus the tracked battle values they mutate. Apart from
/// PlayDialog's recursion and BounceClanIcon's guard, no state carries between calls except those
/// tracked fields, the two block flags and the lights flag.
/// </summary>
public class FightFXsUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed FightFXsUI; other
    /// classes reach this component through this static field.
    /// </summary>
    public static FightFXsUI Instance;

    /// <summary>
    /// Kept inactive except inside GetCardAsSprite, which turns it on, points it at a temporary
    /// render texture, renders once and turns it off again.
    /// </summary>
    [Header("KOs")] [SerializeField] private Camera loserCardCamera;
    /// <summary>
    /// Parent transform for the KO prefabs that ShowKO instantiates; those KO objects are not
    /// destroyed anywhere in this class.
    /// </summary>
    [SerializeField] private Transform koParent;
    /// <summary>
    /// Receives the snapshot sprite built by GetCardAsSprite and is shown in place of the losing
    /// card, which is deactivated during the KO effect.
    /// </summary>
    [SerializeField] private SpriteRenderer loserCardSprite;

    /// <summary>
    /// spawnableTextPrefab and spawnableText2Prefab must carry a TextMeshProUGUI, because
    /// SpawnMovingText reads that component without a null check; the second one is used only when
    /// alternate is true.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField] private GameObject spawnableTextPrefab;
    [SerializeField] private GameObject spawnableText2Prefab;
    /// <summary>
    /// The slash and image prefabs must carry a UI Image: SpawnSlash drives its fillAmount and
    /// SpawnImage sets its sprite.
    /// </summary>
    [SerializeField] private GameObject spawnableSlashPrefab;
    [SerializeField] private GameObject spawnableImagePrefab;
    [SerializeField] private GameObject starsProjectilePrefab;

    /// <summary>
    /// Every floating text, slash and image is instantiated under fxParent and then placed with
    /// screen-space positions produced by RectTransformUtility.WorldToScreenPoint.
    /// </summary>
    [Header("Parents")]
    [SerializeField] private Transform fxParent;

    /// <summary>
    /// The five colors feed the TEXT_COLOR switch in SpawnMovingText and are also exposed read-only
    /// through the matching properties.
    /// </summary>
    [Header("Colors")]
    [SerializeField] private Color normalColor;

    public Color NormalColor => normalColor;

    [SerializeField] private Color decreaseColor;

    public Color DecreaseColor => decreaseColor;

    [SerializeField] private Color increaseColor;

    public Color IncreaseColor => increaseColor;

    [SerializeField] private Color hitLifeColor;

    public Color HitLifeColor => hitLifeColor;

    [SerializeField] private Color poisonColor;

    public Color PoisonColor => poisonColor;

    [Header("Sprites")]
    [SerializeField] private Sprite heartSprite;

    [Header("Dialogs")]
    [SerializeField] private GameObject fightDialogUIPrefab;

    /// <summary>
    /// Chooses the fill color and the underlay color in SpawnMovingText. PERFECT has no color field
    /// of its own: it uses increaseColor with decreaseColor as the underlay.
    /// </summary>
    public enum TEXT_COLOR
    {
        NORMAL = 0,
        DECREASE = 1,
        INCREASE = 2,
        HIT_LIFE = 3,
        POISON = 4,
        PERFECT = 5
    }

    /// <summary>
    /// Set by ArenaLightsOff and cleared by ArenaLightsOn; it makes a second lights-off call a
    /// no-op so the running fade is not restarted.
    /// </summary>
    private bool areLightsOff;
    
    private Dictionary<Light, float> lastLightsIntensities;
    
    /// <summary>
    /// Tracked values for the player's side. Life, pillz, power and damages are seeded by
    /// LoadPlayersValues and attack by LoadPlayersAttacks. The Show methods then change them step
    /// by step, so a later effect sees the result of earlier ones.
    /// </summary>
    private int playerLife;
    private int playerPillz;
    private int playerAttack;
    private int playerCardPower;
    private int playerCardDamages;

    /// <summary>
    /// Tracked values for the opponent's side, seeded and mutated the same way as the player's
    /// fields above.
    /// </summary>
    private int opponentLife;
    private int opponentPillz;
    private int opponentAttack;
    private int opponentCardPower;
    private int opponentCardDamages;

    /// <summary>
    /// Set by the raptors neutral pre-reveal bonus and cleared by LoadPlayersValues. While set, the
    /// post-reveal ability and post-reveal bonus steps leave that side's attack unchanged.
    /// </summary>
    private bool blockPlayerAttackModifications;
    private bool blockOpponentAttackModifications;

    /// <summary>
    /// Instance is assigned here when the component object is constructed, not in a Unity lifecycle
    /// callback.
    /// </summary>
    public FightFXsUI()
    {
        Instance = this;
    }
    
    /// <summary>
    /// Projects a world point through Camera.main into screen space, then spawns a fading text
    /// there.
    /// </summary>
    public void SpawnFadingTextFromWorldPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1, bool alternate = false)
    {   
        SpawnFadingText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(Camera.main, from), fadeDuration, scale, alternate);
    }

    /// <summary>
    /// Same as the world variant, but projects through CameraUI.Instance; callers use it for points
    /// that belong to the UI, such as the life and pillz texts.
    /// </summary>
    public void SpawnFadingTextFromUICameraPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1, bool alternate = false)
    {   
        SpawnFadingText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), fadeDuration, scale, alternate);
    }      
    
    /// <summary>
    /// The text travels 50 screen units straight up or down from its start. Screen y grows upward,
    /// so goUp true gives from.y + 50.
    /// </summary>
    public void SpawnFadingText(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1, bool alternate = false)
    {   
        SpawnMovingText(text, textColor, from, from + new Vector3(0, goUp ? 50 : -50, 0), fadeDuration, scale, alternate);
    }

    /// <summary>
    /// Both endpoints are projected through Camera.main, so the text travels between the screen
    /// positions of two world points.
    /// </summary>
    public void SpawnMovingTextFromWorldPosition(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1, bool alternate = false)
    {   
        SpawnMovingText(text, textColor, RectTransformUtility.WorldToScreenPoint(Camera.main, from), RectTransformUtility.WorldToScreenPoint(Camera.main, to), fadeDuration, scale, alternate);
    }    
    
    /// <summary>
    /// Spawns one text object, colors it from TEXT_COLOR, then runs one of two tween timelines that
    /// both end by destroying the object. The default style moves from from to to while fading, and
    /// the alternate style grows, holds and then blows up in place.
    /// </summary>
    public void SpawnMovingText(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1, bool alternate = false)
    {
        // Passing false keeps the prefab's local transform values under fxParent; the world
        // position is overwritten on the next line anyway.
        GameObject spawnableText = Instantiate(alternate ? spawnableText2Prefab : spawnableTextPrefab, fxParent, false);
        spawnableText.transform.position = from;

        // fontMaterial gives this text its own material instance in TextMeshPro, so setting the
        // underlay color here does not change other texts that share the font asset.
        TextMeshProUGUI tmp = spawnableText.GetComponent<TextMeshProUGUI>();
        tmp.text = text;
        
        // Each case sets the fill color and an underlay color chosen for contrast, black or white.
        // A value outside the enum matches no case and keeps the prefab's own colors.
        switch (textColor)
        {
            case TEXT_COLOR.NORMAL:
                tmp.color = normalColor;   
                tmp.fontMaterial.SetColor("_UnderlayColor", Color.black);
                break;
            case TEXT_COLOR.DECREASE:
                tmp.color = decreaseColor;   
                tmp.fontMaterial.SetColor("_UnderlayColor", Color.white);
                break;
            case TEXT_COLOR.INCREASE:
                tmp.color = increaseColor;   
                tmp.fontMaterial.SetColor("_UnderlayColor", Color.black);
                break;
            case TEXT_COLOR.HIT_LIFE:
                tmp.color = hitLifeColor;   
                tmp.fontMaterial.SetColor("_UnderlayColor", Color.white);
                break;
            case TEXT_COLOR.POISON:
                tmp.color = poisonColor;   
                tmp.fontMaterial.SetColor("_UnderlayColor", Color.black);
                break;
            case TEXT_COLOR.PERFECT:
                tmp.color = increaseColor;   
                tmp.fontMaterial.SetColor("_UnderlayColor", decreaseColor);
                break;
        }
        
        // SetMaterialDirty makes the changed underlay show up; the alpha is reset to 1 so that the
        // fade tween below starts from fully opaque.
        tmp.SetMaterialDirty();
        tmp.alpha = 1;

        // Default timeline: the alpha fades from 1 to 0 over fadeDuration while the text moves to
        // to. At the same time the scale pops from (1,0,1) to (2,3,2) in 0.15 s and settles back
        // to 1 in another 0.15 s, all multiplied by scale.
        if (!alternate)
        {
            // Starting with a y scale of 0 makes the text stretch open vertically in the first
            // 0.15 s pop.
            spawnableText.transform.localScale = new Vector3(1, 0, 1) * scale;
            LeanTween.value(spawnableText, (float value) => { tmp.alpha = value; }, 1, 0, fadeDuration);
            LeanTween.scale(spawnableText, new Vector3(2, 3, 2) * scale, 0.15f)
                .setOnComplete(() => { LeanTween.scale(spawnableText, new Vector3(1, 1, 1) * scale, 0.15f); });
            // Destruction is tied to the move tween, which has the same fadeDuration as the alpha
            // fade, so the object disappears just as it becomes invisible.
            LeanTween.move(spawnableText, to, fadeDuration).setOnComplete(() =>
            {
                Destroy(spawnableText);
            });
        }
        else
        {
            // Alternate timeline: grow from zero to scale in a third of fadeDuration, wait 0.1 s,
            // then fade out over a third while growing to 15 times scale over a third plus 0.1 s.
            // For fadeDuration 1 that is about 0.33 + 0.1 + 0.43 = 0.87 s before Destroy runs.
            spawnableText.transform.localScale = Vector3.zero;
            LeanTween.scale(spawnableText, Vector3.one * scale, fadeDuration / 3f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
            {
                LeanTween.delayedCall(spawnableText, 0.1f, () =>
                {
                    LeanTween.value(spawnableText, (float value) => { tmp.alpha = value; }, 1, 0, fadeDuration / 3f);
                    LeanTween.scale(spawnableText, Vector3.one * scale * 15f, fadeDuration / 3f + 0.1f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                    {
                        Destroy(spawnableText);
                    });
                });
            });
        }
    }

    /// <summary>
    /// Projects the world point through Camera.main and spawns the slash at the resulting screen
    /// position.
    /// </summary>
    public void SpawnSlashFromWorldPosition(Vector3 pos, float fadeDuration, float scale = 1)
    {   
        SpawnSlash(RectTransformUtility.WorldToScreenPoint(Camera.main, pos), fadeDuration, scale);
    }    
    
    /// <summary>
    /// Splits fadeDuration into tenths: the slash is drawn in 1 tenth, held for 5, then faded and
    /// grown for 4. For 0.5 s that is 0.05 s to draw, 0.25 s held and 0.2 s to fade before the
    /// object is destroyed.
    /// </summary>
    public void SpawnSlash(Vector3 pos, float fadeDuration, float scale = 1)
    {
        float fadeDurationFragment = fadeDuration / 10f;
        
        GameObject spawnableSlash = Instantiate(spawnableSlashPrefab, fxParent, false);
        spawnableSlash.transform.position = pos;
        spawnableSlash.transform.localScale = Vector3.one * scale;
        
        // The fill starts empty from the bottom origin, so the tween below reveals the slash by
        // raising fillAmount from 0 to 1.
        spawnableSlash.GetComponent<Image>().fillAmount = 0;
        spawnableSlash.GetComponent<Image>().fillOrigin = (int) Image.Origin360.Bottom;
        // The Image is looked up again in every tween update rather than cached.
        LeanTween.value(spawnableSlash, (float value) => { spawnableSlash.GetComponent<Image>().fillAmount = value; }, 0, 1, fadeDurationFragment).setOnComplete(() => 
        {
            LeanTween.delayedCall(fadeDurationFragment * 5, () =>
            {
                // Fading to transparent white and growing to 1.5 times the start scale run
                // together over the last four tenths; only the scale tween's completion destroys
                // the object.
                LeanTween.color(spawnableSlash.GetComponent<RectTransform>(), new Color(1, 1, 1, 0), fadeDurationFragment * 4);
                LeanTween.scale(spawnableSlash, Vector3.one * scale * 1.5f, fadeDurationFragment * 4).setOnComplete(() =>
                {
                    Destroy(spawnableSlash);
                });
            });
            
        });
    }    
    
    /// <summary>
    /// Only the start point is projected, through the UI camera; to must already be a screen
    /// position, which is why the huracan caller converts its target itself.
    /// </summary>
    public void SpawnImageFromUICameraPosition(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1)
    {   
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), to, fadeDuration, scale);
    }    
    
    /// <summary>
    /// As above, but the start point is projected through Camera.main; to is still used as given.
    /// </summary>
    public void SpawnImageFromWorldPosition(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1)
    {   
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(Camera.main, from), to, fadeDuration, scale);
    }
    
    /// <summary>
    /// The image moves from from to to over the whole fadeDuration while its scale grows from zero
    /// in a quarter, holds for a half, and shrinks back to zero in the last quarter, at which point
    /// it is destroyed. With 0.2 s the phases are 0.05, 0.1 and 0.05 s.
    /// </summary>
    public void SpawnImage(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1)
    {
        GameObject spawnableImage = Instantiate(spawnableImagePrefab, fxParent, false);
        spawnableImage.transform.position = from;
        spawnableImage.transform.localScale = Vector3.zero;
        spawnableImage.GetComponent<Image>().sprite = sprite;

        LeanTween.move(spawnableImage, to, fadeDuration);
        LeanTween.scale(spawnableImage, Vector3.one * scale, fadeDuration / 4f).setOnComplete(() =>
        {
            LeanTween.delayedCall(fadeDuration / 2f, () =>
            {
                LeanTween.scale(spawnableImage, Vector3.zero, fadeDuration / 4f).setOnComplete(() =>
                {
                    Destroy(spawnableImage);
                });    
            });
        });
    }

    /// <summary>
    /// Wobbles and bounces a card's clan icon: a random tilt of up to 20 degrees either way, then
    /// scale up to magnitude times the base, down to a tenth of that, and back to the base with an
    /// elastic ease. With duration 1.5 each tenth is 0.15 s, so the icon reaches 2x in 0.75 s,
    /// shrinks for 0.6 s and settles in 0.15 s.
    /// </summary>
    public void BounceClanIcon(CardPrefab card, float magnitude, float duration)
    {
        // A bounce already running on the icon makes this call return. Without this guard the next
        // line would read a mid-tween scale as the base scale, and the icon could settle at the
        // wrong size.
        if (LeanTween.isTweening(card.ClanSprite.gameObject))
        {
            return;
        }
        
        Vector3 baseScale = card.ClanSprite.transform.localScale;
        float durationFragment = duration / 10f;
        
        // The rotation returns to zero after 5 plus 2.5 tenths, which ends before the scale
        // sequence's 10 tenths have passed.
        LeanTween.rotateLocal(card.ClanSprite.gameObject, new Vector3(0, 0, Random.Range(-20f, 20f)), durationFragment * 5).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
        {
            LeanTween.rotateLocal(card.ClanSprite.gameObject, Vector3.zero, durationFragment * 2.5f).setEase(LeanTweenType.easeInExpo);
        });
        LeanTween.scale(card.ClanSprite.gameObject, baseScale * magnitude, durationFragment * 5).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
        {
            // This phase shrinks to magnitude times 0.1 of the base, so with magnitude 2 the icon
            // dips to 0.2 of its base before springing back.
            LeanTween.scale(card.ClanSprite.gameObject, baseScale * (magnitude * 0.1f), durationFragment * 4).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
            {
                LeanTween.scale(card.ClanSprite.gameObject, baseScale, durationFragment).setEase(LeanTweenType.easeOutElastic);
            });
        });
    }
    
    /// <summary>
    /// Same scale sequence as BounceClanIcon but without the rotation and without the tweening
    /// guard. Calling it on an object that is still bouncing captures that object's current,
    /// tweened scale as the base.
    /// </summary>
    public void BounceGameObject(GameObject go, float magnitude, float duration)
    {   
        Vector3 baseScale = go.transform.localScale;
        float durationFragment = duration / 10f;
        
        LeanTween.scale(go, baseScale * magnitude, durationFragment * 5).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
        {
            LeanTween.scale(go, baseScale * (magnitude * 0.1f), durationFragment * 4).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
            {
                LeanTween.scale(go, baseScale, durationFragment).setEase(LeanTweenType.easeOutElastic);
            });
        });
    }

    /// <summary>
    /// The projectile is parented to the card and starts at its StarLayout. It moves to 2 units
    /// right of to.x and 1 unit beyond to.z while keeping its own height, then is destroyed when
    /// the move completes.
    /// </summary>
    public void ThrowStarsTo(CardPrefab card, Vector3 to, float duration)
    {
        GameObject spawnableProjectile = Instantiate(starsProjectilePrefab, card.transform, false);
        spawnableProjectile.transform.position = card.StarLayout.position;
        
        LeanTween.move(spawnableProjectile, new Vector3(to.x + 2, spawnableProjectile.transform.position.y, to.z + 1), duration).setOnComplete(() =>
        {
            Destroy(spawnableProjectile);
        });
    }

    /// <summary>
    /// Snapshots life and pillz from both players and power and damages from each card's current
    /// evo. Every tracked change in the pre-reveal and post-fight steps starts from these numbers,
    /// so this must run before them.
    /// </summary>
    public void LoadPlayersValues(PlayerInBattle player, PlayerInBattle opponent, CardPrefab playerCard, CardPrefab opponentCard)
    {
        playerLife = player.Life;
        playerPillz = player.Pillz;
        playerCardPower = playerCard.CardInBattle.GetEvo().Power;
        playerCardDamages = playerCard.CardInBattle.GetEvo().Damages;
        
        opponentLife = opponent.Life;
        opponentPillz = opponent.Pillz;
        opponentCardPower = opponentCard.CardInBattle.GetEvo().Power;
        opponentCardDamages = opponentCard.CardInBattle.GetEvo().Damages;

        // Clearing the raptors block flags here means a block set during one fight does not carry
        // into the next.
        blockPlayerAttackModifications = false;
        blockOpponentAttackModifications = false;
    }

    /// <summary>
    /// Adds a flat 3 to the tracked damages of the chosen side; no feedback text is spawned here.
    /// </summary>
    public void AddFuryDamages(bool isPlayer)
    {
        if (isPlayer)
        {
            playerCardDamages += 3;
        }
        else
        {
            opponentCardDamages += 3;
        }
    }

    /// <summary>
    /// Runs over the cards on the side opposite the played card. For each, the card's ability and
    /// its bonus are checked through ProjectInHandAbility, and a clan-icon bounce follows only when
    /// the bonus check returns true.
    /// </summary>
    public void ProjectBonusOnCardPlayed(bool isPlayerCard, CardPrefab cardPlayed)
    {
        CardPrefab[] targetCards = isPlayerCard ? BattleScene.Instance.OpponentCards : BattleScene.Instance.PlayerCards;

        foreach (var targetCard in targetCards)
        {
            var projectedInHandAbility =
                ProjectInHandAbility(cardPlayed, targetCard, targetCard.CardInBattle.Ability.AbilityData);

            var projectedInHandBonus =
                ProjectInHandAbility(cardPlayed, targetCard, targetCard.CardInBattle.Bonus.AbilityData);

            if (projectedInHandBonus)
            {
                BounceClanIcon(targetCard, 2, 1.5f);
            }
        }
    }

    private bool ProjectInHandAbility(CardPrefab cardPlayed, CardPrefab cP, AbilityData aD)
    {
        return false;
    }

    /// <summary>
    /// Reports whether any of the four ability slots is a SIMPLIFY action that is not stopped and
    /// whose requirements are met. stoppedAbilities is indexed 0 player ability, 1 player bonus, 2
    /// opponent ability, 3 opponent bonus, and a list shorter than four throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool IsTuneOutVS(List<bool> stoppedAbilities, CardPrefab playerCard, CardPrefab opponentCard)
    {
        // The result only goes from false to true; the four checks are independent, so any single
        // matching slot is enough.
        bool isTuneOutVS = false;
        
        // PLAYER CARD - TUNE OUT
        
        if (playerCard.CardInBattle.Ability.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.SIMPLIFY &&
            stoppedAbilities[0] == false &&
            AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, playerCard.CardInBattle.InfiltratedClanID, true, playerCard.CardInBattle.Ability.AbilityData, playerCard.CardInBattle.PillzUsed))
        {
            isTuneOutVS = true;
        }

        // PLAYER CARD - SWITCH OFF
        
        if (playerCard.CardInBattle.Bonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.SIMPLIFY &&
            stoppedAbilities[1] == false &&
            AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, playerCard.CardInBattle.InfiltratedClanID, true, playerCard.CardInBattle.Bonus.AbilityData, playerCard.CardInBattle.PillzUsed))
        {
            isTuneOutVS = true;
        }
        
        // OPPONENT CARD - TUNE OUT
        
        if (opponentCard.CardInBattle.Ability.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.SIMPLIFY &&
            stoppedAbilities[2] == false &&
            AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, opponentCard.CardInBattle.InfiltratedClanID, false, opponentCard.CardInBattle.Ability.AbilityData, opponentCard.CardInBattle.PillzUsed))
        {
            isTuneOutVS = true;
        }

        // OPPONENT CARD - SWITCH OFF
        
        if (opponentCard.CardInBattle.Bonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.SIMPLIFY &&
            stoppedAbilities[3] == false &&
            AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, opponentCard.CardInBattle.InfiltratedClanID, false, opponentCard.CardInBattle.Bonus.AbilityData, opponentCard.CardInBattle.PillzUsed))
        {
            isTuneOutVS = true;
        }

        return isTuneOutVS;
    }

    /// <summary>
    /// Applies one ability to the tracked card power and/or damages before the reveal. Each
    /// attribute has its own block, so a POWER_AND_DAMAGES ability runs both blocks and can be
    /// protected or stopped on one attribute but not the other. When a tracked value ends up
    /// different, a number is spawned over the current card's power or damages text.
    /// </summary>
    public void ShowPreRevealAbility(List<bool> stoppedAbilities, bool isPlayer, CardInBattle emitterCard, CardInBattle opponentCard, Ability ability, Ability otherAbility, Ability otherBonus)
    {
        if (ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER ||
            ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
        {
            // Decides whose values change, relative to the emitter: the player emitting with side
            // PLAYER and the opponent emitting with side OPPONENT both reach the player's values.
            // BOTH also reaches only this first branch, so in this method it changes the player's
            // values alone. The player emitting with OPPONENT and the opponent emitting with
            // PLAYER go to the else branch and change the opponent's values.
            if ((isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.PLAYER) || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH || (!isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.OPPONENT || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH))
            {
                // Protection applies only when the opponent emitted the change; then the player's
                // own ability and bonus (slots 0 and 1) are checked for a PROTECT on power. The
                // flags passed are the non-emitting side's, so otherAbility and otherBonus are
                // checked against that side's stopped state.
                bool shouldProtectPower = !isPlayer && ShouldProtectPowerModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                // A stop applies only when the player is changing its own power; then the
                // opponent's unstopped ability and bonus (slots 2 and 3) are checked for a
                // STOP_MODIFICATION on power.
                bool shouldStopPower = isPlayer && ShouldStopPowerModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                if (!shouldProtectPower && !shouldStopPower)
                {
                    // The old value is kept so that the feedback shows the difference; for
                    // example, 6 raised to 8 spawns "+2" over the power text.
                    int power = playerCardPower;
                    
                    playerCardPower = GetModifiedValue(playerCardPower, emitterCard, opponentCard, ability.AbilityData);

                    // GetModifiedValue can leave the value as it is, for instance a LIMIT of 5
                    // applied to a power of 3, and then no number is shown.
                    if (power != playerCardPower)
                    {
                        ShowModifiedValueFeedback(power, playerCardPower, BattleScene.Instance.CurrentPlayerCard().PowerText.transform.position);
                    }
                }
            }
            else
            {
                // Mirror of the player branch: protection needs the player as emitter and checks
                // the opponent's own slots 2 and 3, while a stop needs the opponent as emitter and
                // checks the player's slots 0 and 1.
                bool shouldProtectPower = isPlayer && ShouldProtectPowerModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopPower = !isPlayer && ShouldStopPowerModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                if (!shouldProtectPower && !shouldStopPower)
                {
                    int power = opponentCardPower;
                    
                    opponentCardPower = GetModifiedValue(opponentCardPower, emitterCard, opponentCard, ability.AbilityData);

                    if (power != opponentCardPower)
                    {
                        ShowModifiedValueFeedback(power, opponentCardPower, BattleScene.Instance.CurrentOpponentCard().PowerText.transform.position);
                    }
                }
            }
        }

        // Same side test, protect and stop rules as the power block, but with the damages
        // predicates, writing to the tracked damages and showing the number over the DamagesText.
        if (ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.DAMAGES ||
            ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
        {
            if ((isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.PLAYER) || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH || (!isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.OPPONENT || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH))
            {
                bool shouldProtectDamages = !isPlayer && ShouldProtectDamagesModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopDamages = isPlayer && ShouldStopDamagesModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                if (!shouldProtectDamages && !shouldStopDamages)
                {
                    int damages = playerCardDamages;
                    
                    playerCardDamages = GetModifiedValue(playerCardDamages, emitterCard, opponentCard, ability.AbilityData);

                    if (damages != playerCardDamages)
                    {
                        ShowModifiedValueFeedback(damages, playerCardDamages, BattleScene.Instance.CurrentPlayerCard().DamagesText.transform.position);
                    }
                }
            }
            else
            {
                bool shouldProtectDamages = isPlayer && ShouldProtectDamagesModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopDamages = !isPlayer && ShouldStopDamagesModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                if (!shouldProtectDamages && !shouldStopDamages)
                {
                    int damages = opponentCardDamages;
                    
                    opponentCardDamages = GetModifiedValue(opponentCardDamages, emitterCard, opponentCard, ability.AbilityData);

                    if (damages != opponentCardDamages)
                    {
                        ShowModifiedValueFeedback(damages, opponentCardDamages, BattleScene.Instance.CurrentOpponentCard().DamagesText.transform.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the unstopped ability or the unstopped bonus is a PROTECT action aimed at POWER or
    /// POWER_AND_DAMAGES. A slot whose stopped flag is true is ignored, and a PROTECT on DAMAGES
    /// alone does not count here.
    /// </summary>
    public bool ShouldProtectPowerModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldProtect = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldProtect = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldProtect = true;
                }
            }
        }

        return shouldProtect;
    }

    /// <summary>
    /// True when the unstopped ability or bonus is a STOP_MODIFICATION action aimed at POWER or
    /// POWER_AND_DAMAGES; a stopped slot is ignored.
    /// </summary>
    public bool ShouldStopPowerModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldStop = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldStop = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldStop = true;
                }
            }
        }

        return shouldStop;
    }
    
    /// <summary>
    /// Damages counterpart of the power-protect check: PROTECT aimed at DAMAGES or
    /// POWER_AND_DAMAGES on an unstopped slot.
    /// </summary>
    public bool ShouldProtectDamagesModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldProtect = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.DAMAGES ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldProtect = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.DAMAGES ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldProtect = true;
                }
            }
        }

        return shouldProtect;
    }

    /// <summary>
    /// Damages counterpart of the power-stop check: STOP_MODIFICATION aimed at DAMAGES or
    /// POWER_AND_DAMAGES on an unstopped slot.
    /// </summary>
    public bool ShouldStopDamagesModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldStop = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.DAMAGES ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldStop = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.DAMAGES ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.POWER_AND_DAMAGES)
                {
                    shouldStop = true;
                }
            }
        }

        return shouldStop;
    }

    /// <summary>
    /// Computes the new value of one attribute under one ability. It first derives the ability's
    /// amount, starting from aD.Value and replaced by each special flag in turn, so if several
    /// flags are set the last true one in source order wins. It then applies the action and floors
    /// the result at 0. showClanFeedback only controls the icon bounces for support and
    /// anti-support abilities.
    /// </summary>
    public int GetModifiedValue(int valueToModify, CardInBattle emitterCard, CardInBattle opponentCard, AbilityData aD, bool showClanFeedback = true)
    {
        int abilityValue = aD.Value;

        // Whether the emitter's side has an ability that cancels min/max caps. It only matters to
        // the INCREASE and DECREASE cases below.
        bool cancelMinMax = AbilityFeedbackHandler.HasCancelMinMaxAbility(emitterCard.IsPlayerCard ? BattleMng.Instance.CurrentBattle.Player : BattleMng.Instance.CurrentBattle.Opponent);
        
        if (aD.IsSupport)
        {
            // Support scales the value by the number of cards of the emitter's clan on the
            // emitter's side, for example 3 cards with Value 2 give 6.
            abilityValue = (emitterCard.IsPlayerCard ? BattleMng.Instance.CurrentBattle.Player : BattleMng.Instance.CurrentBattle.Opponent).HowManyOfClan(emitterCard.Clan) * aD.Value;

            // Bounces the icon of each card on the emitter's side whose effective clan matches the
            // emitter's. The effective clan is the infiltrated one when its ID is above 0,
            // otherwise the card's own, and BounceClanIcon ignores icons that are already
            // bouncing.
            if (showClanFeedback)
            {
                foreach (var prefab in emitterCard.IsPlayerCard ? BattleScene.Instance.PlayerCards : BattleScene.Instance.OpponentCards)
                {
                    var emitterClanID = emitterCard.InfiltratedClanID > 0 ? emitterCard.InfiltratedClanID : emitterCard.ClanID;
                    var cardClanID = prefab.CardInBattle.InfiltratedClanID > 0 ? prefab.CardInBattle.InfiltratedClanID : prefab.CardInBattle.ClanID;
                    
                    if (emitterClanID == cardClanID)
                    {
                        BounceClanIcon(prefab, 2f, 1.5f);
                    }
                }
            }
        }

        // Anti-support counts cards of the opposing card's clan on the opposing side; with no
        // opposing card it is skipped and the amount so far is kept.
        if (aD.IsAntiSupport && opponentCard != null)
        {
            abilityValue = (emitterCard.IsPlayerCard ? BattleMng.Instance.CurrentBattle.Opponent : BattleMng.Instance.CurrentBattle.Player).HowManyOfClan(opponentCard.Clan) * aD.Value;
            
            if (showClanFeedback)
            {
                foreach (var prefab in emitterCard.IsPlayerCard ? BattleScene.Instance.OpponentCards : BattleScene.Instance.PlayerCards)
                {
                    var opponentClanID = opponentCard.InfiltratedClanID > 0 ? opponentCard.InfiltratedClanID : opponentCard.ClanID;
                    var cardClanID = prefab.CardInBattle.InfiltratedClanID > 0 ? prefab.CardInBattle.InfiltratedClanID : prefab.CardInBattle.ClanID;
                    
                    if (opponentClanID == cardClanID)
                    {
                        BounceClanIcon(prefab, 2f, 1.5f);
                    }
                }
            }
        }
        
        // Overdrive grows with the round: Value 2 in LocalRound 3 gives 6.
        if (aD.IsOverdrive)
        {
            abilityValue = aD.Value * BattleMng.Instance.CurrentBattle.LocalRound;
        }

        // Divide uses integer division, so Value 10 in round 3 gives 3 and Value 5 in round 6
        // gives 0; a LocalRound of 0 would throw DivideByZeroException.
        if (aD.IsDivide)
        {
            abilityValue = aD.Value / BattleMng.Instance.CurrentBattle.LocalRound;
        }
        
        // Reads the life shown in the UI rather than the battle model, so it reflects what the
        // player currently sees.
        if(aD.IsLifeLinked)
        {
            abilityValue = (emitterCard.IsPlayerCard ? BattleScene.Instance.PlayerInBattleUI : BattleScene.Instance.OpponentInBattleUI).DisplayedLife * aD.Value;
        }

        if (aD.IsPillzLinked)
        {
            abilityValue = (emitterCard.IsPlayerCard ? BattleMng.Instance.CurrentBattle.Player : BattleMng.Instance.CurrentBattle.Opponent).Pillz * aD.Value;
        }
        
        // Lost life is base life minus displayed life: base 12 and displayed 7 give 5, and with
        // Value 2 the amount is 10. Life above base would make it negative, so it is floored at 0.
        if (aD.IsLostLifeLinked)
        {
            int lostLife = emitterCard.IsPlayerCard
                ? BattleMng.Instance.CurrentBattle.Player.BaseLife - BattleScene.Instance.PlayerInBattleUI.DisplayedLife
                : BattleMng.Instance.CurrentBattle.Opponent.BaseLife - BattleScene.Instance.OpponentInBattleUI.DisplayedLife;

            if (lostLife < 0)
            {
                lostLife = 0;
            }
            
            abilityValue = aD.Value * lostLife;
        }

        // Same as lost life but from the battle model's pillz: base 10 with 4 left gives 6 lost,
        // also floored at 0.
        if (aD.IsLostPillzLinked)
        {
            int lostPillz = emitterCard.IsPlayerCard
                ? BattleMng.Instance.CurrentBattle.Player.BasePillz - BattleMng.Instance.CurrentBattle.Player.Pillz
                : BattleMng.Instance.CurrentBattle.Opponent.BasePillz - BattleMng.Instance.CurrentBattle.Opponent.Pillz;
            
            if (lostPillz < 0)
            {
                lostPillz = 0;
            }
            
            abilityValue = aD.Value * lostPillz;
        }

        // Scales by the opposing card's Level; skipped when there is no opposing card.
        if (aD.IsOpponentStarsLinked && opponentCard != null)
        {
            abilityValue = aD.Value * opponentCard.Level;
        }

        // Actions not listed here, such as PROTECT or STOP_MODIFICATION, leave the value untouched
        // apart from the final floor at 0.
        switch (aD.AttributeAction)
        {
            // LIMIT caps the value at the amount and never raises it: 9 under a limit of 5 becomes
            // 5, while 3 stays 3. cancelMinMax plays no part here.
            case AbilitiesConfig.ATTRIBUTE_ACTION.LIMIT:
                if (valueToModify > abilityValue)
                {
                    valueToModify = abilityValue;
                }
                break;
            case AbilitiesConfig.ATTRIBUTE_ACTION.INCREASE:
                // With caps cancelled the amount is added with no ceiling at all.
                if (cancelMinMax)
                {
                    valueToModify += abilityValue;
                }
                else
                {
                    // A ValueMax of 0 or less means no cap. A value already at or above the cap is
                    // left as it is rather than lowered; otherwise the sum is clipped, so 5 + 4
                    // with cap 7 gives 7.
                    if (valueToModify < aD.ValueMax || aD.ValueMax <= 0)
                    {
                        valueToModify += abilityValue;

                        if (valueToModify > aD.ValueMax && aD.ValueMax > 0)
                        {
                            valueToModify = aD.ValueMax;
                        }
                    }
                }
                break;
            case AbilitiesConfig.ATTRIBUTE_ACTION.DECREASE:
                if (cancelMinMax)
                {
                    valueToModify -= abilityValue;
                }
                else
                {
                    // A ValueMin of 0 or less means no floor beyond 0. A value at or below the
                    // floor is left unchanged; otherwise the result is raised back to it, so 5 - 4
                    // with floor 3 gives 3.
                    if (valueToModify > aD.ValueMin || aD.ValueMin <= 0)
                    {
                        valueToModify -= abilityValue;

                        if (valueToModify < aD.ValueMin && aD.ValueMin > 0)
                        {
                            valueToModify = aD.ValueMin;
                        }
                    }
                }

                break;
            // SIMPLIFY sets the value to 1 whatever the amount or the current value.
            case AbilitiesConfig.ATTRIBUTE_ACTION.SIMPLIFY:
                valueToModify = 1;
                break;
        }

        // Final floor: with no ValueMin, or with caps cancelled, 3 - 5 would give -2 and is
        // returned as 0.
        if (valueToModify < 0)
        {
            valueToModify = 0;
        }

        return valueToModify;
    }

    /// <summary>
    /// Shows the signed difference over feedbackPosition. A positive difference such as 2 becomes a
    /// rising "+2" in the increase color; zero or negative becomes a falling "0" or "-3" in the
    /// decrease color. It lasts 2 s at 4 times scale.
    /// </summary>
    public void ShowModifiedValueFeedback(int value, int modifiedValue, Vector3 feedbackPosition)
    {
        int diffValue = modifiedValue - value;
        
        SpawnFadingTextFromWorldPosition(
            diffValue > 0 ? ("+" + diffValue) : diffValue.ToString(), 
            diffValue > 0, 
            diffValue > 0 ? TEXT_COLOR.INCREASE : TEXT_COLOR.DECREASE, 
            feedbackPosition, 
            2f, 
            4f
        );
    }

    /// <summary>
    /// Runs the clan pre-reveal bonus in three stages: neutral at once, positive 0.1 s later and
    /// negative 0.3 s later. The delayed stages read the tracked values when they run, so they see
    /// any changes made to them in between.
    /// </summary>
    public void ShowPreRevealBonus(bool isPlayer, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        // The gate checks the card's printed clan even when an infiltrated clan later replaces the
        // codename used for the bonus.
        if (emitterPlayer.IsBonusEnabled(emitterCard.Card.Clan) == false)
        {
            return;
        }

        var emitterCardClanName = emitterCard.Card.Clan.GetCodename();
        
        // Any non-negative InfiltratedClanID swaps in that clan's codename. Both branches then run
        // the same three stages, and the lambdas capture the chosen name.
        if (emitterCard.CardInBattle.InfiltratedClanID >= 0)
        {
            var infiltratedClan = ClansMng.Instance.GetClan(emitterCard.CardInBattle.InfiltratedClanID);
            emitterCardClanName = infiltratedClan.GetCodename();
            
            ShowNeutralPreRevealBonus(emitterCardClanName, isPlayer, emitterPlayer, emitterCard, targetCard);
            LeanTween.delayedCall(.1f, () =>
            {
                ShowPositivePreRevealBonus(emitterCardClanName, isPlayer, emitterPlayer, emitterCard, targetCard);
            });
            LeanTween.delayedCall(.3f, () =>
            {
                ShowNegativePreRevealBonus(emitterCardClanName, isPlayer, emitterPlayer, emitterCard, targetCard);
            });
        }
        else
        {
            ShowNeutralPreRevealBonus(emitterCardClanName, isPlayer, emitterPlayer, emitterCard, targetCard);
            LeanTween.delayedCall(.1f, () =>
            {
                ShowPositivePreRevealBonus(emitterCardClanName, isPlayer, emitterPlayer, emitterCard, targetCard);
            });
            LeanTween.delayedCall(.3f, () =>
            {
                ShowNegativePreRevealBonus(emitterCardClanName, isPlayer, emitterPlayer, emitterCard, targetCard);
            });
        }
    }

    /// <summary>
    /// Adds flat clan bonuses to the emitter's own tracked power or damages and shows the number
    /// over the matching text. Codenames not listed do nothing, and nothing here lowers a value.
    /// </summary>
    private void ShowPositivePreRevealBonus(string emitterCardClanName, bool isPlayer, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        switch (emitterCardClanName)
        {
            // fangpiclang and lajunta add 2 to damages.
            case "fangpiclang":
            case "lajunta":
                BounceClanIcon(emitterCard, 2, 1.5f);
                SpawnFadingTextFromWorldPosition("+2", true, TEXT_COLOR.INCREASE, emitterCard.DamagesText.transform.position, 2f, 4);
                
                if (isPlayer)
                {
                    playerCardDamages += 2;
                }
                else
                {
                    opponentCardDamages += 2;
                }

                break;
            // uluwatu and bangers add 2 to power.
            case "uluwatu":
            case "bangers":
                BounceClanIcon(emitterCard, 2, 1.5f);
                SpawnFadingTextFromWorldPosition("+2", true, TEXT_COLOR.INCREASE, emitterCard.PowerText.transform.position, 2f, 4);
                
                if (isPlayer)
                {
                    playerCardPower += 2;
                }
                else
                {
                    opponentCardPower += 2;
                }
                break;
            // ghostown gives +1 power and +1 damages only by day; at night its effect is in the
            // negative stage instead.
            case "ghostown":
                var diurne = DaytimeMng.Instance.IsDay();

                if (diurne)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    SpawnFadingTextFromWorldPosition("+1", true, TEXT_COLOR.INCREASE, emitterCard.PowerText.transform.position, 2f, 4);
                    SpawnFadingTextFromWorldPosition("+1", true, TEXT_COLOR.INCREASE, emitterCard.DamagesText.transform.position, 2f, 4);
                    
                    if (isPlayer)
                    {
                        playerCardPower += 1;
                        playerCardDamages += 1;
                    }
                    else
                    {
                        opponentCardPower += 1;
                        opponentCardDamages += 1;
                    }
                }
                break;
            // frozn adds 2 to both power and damages unconditionally.
            case "frozn":
                BounceClanIcon(emitterCard, 2, 1.5f);
                SpawnFadingTextFromWorldPosition("+2", true, TEXT_COLOR.INCREASE, emitterCard.PowerText.transform.position, 2f, 4);
                SpawnFadingTextFromWorldPosition("+2", true, TEXT_COLOR.INCREASE, emitterCard.DamagesText.transform.position, 2f, 4);
                
                if (isPlayer)
                {
                    playerCardPower += 2;
                    playerCardDamages += 2;
                }
                else
                {
                    opponentCardPower += 2;
                    opponentCardDamages += 2;
                }
                break;
            case "paradox":
                // paradox adds 3 damages only when the emitter and target sit at different
                // positions in the battle and the emitter's projection has not been applied.
                if (emitterCard.CardInBattle.PosInBattle != targetCard.CardInBattle.PosInBattle && emitterCard.IsProjectionApplied == false)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    SpawnFadingTextFromWorldPosition("+3", true, TEXT_COLOR.INCREASE, emitterCard.DamagesText.transform.position, 2f, 4);
                    
                    if (isPlayer)
                    {
                        playerCardDamages += 3;
                    }
                    else
                    {
                        opponentCardDamages += 3;
                    }
                }
                break;
            // tolvack compares with the previous card played on the emitter's own side; when there
            // is none, or its clan ID differs, nothing happens. On a match power rises by 3.
            case "tolvack":
                CardInBattle previousCard = isPlayer
                    ? BattleMng.Instance.CurrentBattle.GetPreviousPlayerCardInBattle()
                    : BattleMng.Instance.CurrentBattle.GetPreviousOpponentCardInBattle();

                if (previousCard != null && emitterCard.CardInBattle.Clan.ID == previousCard.Clan.ID)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    SpawnFadingTextFromWorldPosition("+3", true, TEXT_COLOR.INCREASE, emitterCard.PowerText.transform.position, 2f, 4);
                                    
                    if (isPlayer)
                    {
                        playerCardPower += 3;
                    }
                    else
                    {
                        opponentCardPower += 3;
                    }
                }
                break;
        }
    }
    
    /// <summary>
    /// Clan effects that change no tracked number: slashes over the target's texts, ability
    /// protection, or the raptors attack-block sprites. Codenames not listed do nothing.
    /// </summary>
    private void ShowNeutralPreRevealBonus(string emitterCardClanName, bool isPlayer, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        switch (emitterCardClanName)
        {
            // roots and gheist slash the target's ability text and piranas and nightmare its bonus
            // text, one world unit to the left of the text, for 0.5 s at 1.5 times scale.
            case "roots":
            case "gheist":
                BounceClanIcon(emitterCard, 2, 1.5f);
                SpawnSlashFromWorldPosition(targetCard.AbilityText.transform.position + new Vector3(-1f, 0, 0), 0.5f, 1.5f);
                break;
            case "piranas":
            case "nightmare":
                BounceClanIcon(emitterCard, 2, 1.5f);
                SpawnSlashFromWorldPosition(targetCard.BonusText.transform.position + new Vector3(-1f, 0, 0), 0.5f, 1.5f);
                break;
            // skeelz bounces its icon and calls ProtectAbility on the emitter card itself.
            case "skeelz":
                BounceClanIcon(emitterCard, 2, 1.5f);
                emitterCard.ProtectAbility();
                break;
            // raptors shows a protected-attack sprite on the emitter's side and a blocked-attack
            // sprite on the other side, and sets the block flag for the other side's attack. Each
            // sprite is activated with its alpha set to 0 before AlphaSpriteRenderer is called
            // with 1 and 0.2.
            case "raptors":
                if (isPlayer)
                {
                    BattleScene.Instance.ProtectedPlayerAttackSprite.gameObject.SetActive(true);
                    BattleScene.Instance.ProtectedPlayerAttackSprite.color =
                        new Color(
                            BattleScene.Instance.ProtectedPlayerAttackSprite.color.r,
                            BattleScene.Instance.ProtectedPlayerAttackSprite.color.g,
                            BattleScene.Instance.ProtectedPlayerAttackSprite.color.b,
                            0f);
                    BattleScene.Instance.ProtectedPlayerAttackSprite.AlphaSpriteRenderer(1f, 0.2f);
                    
                    BattleScene.Instance.BlockedOpponentAttackSprite.gameObject.SetActive(true);
                    BattleScene.Instance.BlockedOpponentAttackSprite.color =
                        new Color(
                            BattleScene.Instance.BlockedOpponentAttackSprite.color.r,
                            BattleScene.Instance.BlockedOpponentAttackSprite.color.g,
                            BattleScene.Instance.BlockedOpponentAttackSprite.color.b,
                            0f);
                    BattleScene.Instance.BlockedOpponentAttackSprite.AlphaSpriteRenderer(1f, 0.2f);
                    // From here until LoadPlayersValues clears it, the opponent's attack is left
                    // unchanged by ShowPostRevealAbility and by the opponent's own post-reveal
                    // bonuses.
                    blockOpponentAttackModifications = true;
                }
                else
                {
                    BattleScene.Instance.BlockedPlayerAttackSprite.gameObject.SetActive(true);
                    BattleScene.Instance.BlockedPlayerAttackSprite.color =
                        new Color(
                            BattleScene.Instance.BlockedPlayerAttackSprite.color.r,
                            BattleScene.Instance.BlockedPlayerAttackSprite.color.g,
                            BattleScene.Instance.BlockedPlayerAttackSprite.color.b,
                            0f);
                    BattleScene.Instance.BlockedPlayerAttackSprite.AlphaSpriteRenderer(1f, 0.2f);
                    
                    BattleScene.Instance.ProtectedOpponentAttackSprite.gameObject.SetActive(true);
                    BattleScene.Instance.ProtectedOpponentAttackSprite.color =
                        new Color(
                            BattleScene.Instance.ProtectedOpponentAttackSprite.color.r,
                            BattleScene.Instance.ProtectedOpponentAttackSprite.color.g,
                            BattleScene.Instance.ProtectedOpponentAttackSprite.color.b,
                            0f);
                    BattleScene.Instance.ProtectedOpponentAttackSprite.AlphaSpriteRenderer(1f, 0.2f);
                    blockPlayerAttackModifications = true;
                }
                break;
        }
    }
    
    /// <summary>
    /// Lowers the opposing card's tracked power or damages. Each formula removes up to a fixed
    /// amount but never takes the value below a floor, and nothing happens when the value is
    /// already at or below that floor. The values are read when this stage runs, 0.3 s after the
    /// bonus started.
    /// </summary>
    private void ShowNegativePreRevealBonus(string emitterCardClanName, bool isPlayer, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        int power = isPlayer ? opponentCardPower : playerCardPower;
        int damages = isPlayer ? opponentCardDamages : playerCardDamages; 
           
        switch (emitterCardClanName)
        {
            case "allstars":
                // allstars removes up to 2 power with a floor of 1: power 5 gives 2 (5 to 3),
                // power 2 gives 1 (2 to 1), and power 1 gives 0.
                int modifier = power > 1
                    ? +power - 2 >= 1
                        ? 2
                        : +power - 1
                    : 0;
                            
                // With a modifier of 0 there is no bounce, slash or text, so an already floored
                // value shows no feedback.
                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    SpawnSlashFromWorldPosition(targetCard.PowerText.transform.position, 0.5f, 1.5f);
                    SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetCard.PowerText.transform.position, 2f, 4);
                
                    if (isPlayer)
                    {
                        opponentCardPower -= modifier;
                    }
                    else
                    {
                        playerCardPower -= modifier;
                    }
                }
                break;
            case "pussycats":
                // pussycats applies the same up-to-2, floor-1 rule to damages: damages 3 become 1,
                // damages 2 become 1.
                modifier = damages > 1
                    ? +damages - 2 >= 1
                        ? 2
                        : +damages - 1
                    : 0;
                            
                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    SpawnSlashFromWorldPosition(targetCard.DamagesText.transform.position, 0.5f, 1.5f);
                    SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetCard.DamagesText.transform.position, 2f, 4);
                
                    if (isPlayer)
                    {
                        opponentCardDamages -= modifier;
                    }
                    else
                    {
                        playerCardDamages -= modifier;
                    }
                }
                break;
            // ghostown at night removes 1 from power and 1 from damages, each only when above 1;
            // power 1 with damages 4 leaves power and gives damages 3. The icon bounces if either
            // can drop.
            case "ghostown":
                var diurne = DaytimeMng.Instance.IsDay();

                if (diurne == false)
                {
                    if (power - 1 >= 1 || damages - 1 >= 1)
                    {
                        BounceClanIcon(emitterCard, 2, 1.5f);
                    }
                        
                    // Once power is above 1, power - 1 is at least 1, so this modifier is 1 or 0.
                    modifier = power > 1
                        ? +power - 1 >= 1
                            ? 1
                            : +power - 1
                        : 0;
                            
                    if (modifier > 0)
                    {
                        SpawnSlashFromWorldPosition(targetCard.PowerText.transform.position, 0.5f, 1.5f);
                        SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetCard.PowerText.transform.position, 2f, 4);
                    
                        if (isPlayer)
                        {
                            opponentCardPower -= modifier;
                        }
                        else
                        {
                            playerCardPower -= modifier;
                        }
                    }
                    
                    modifier = damages > 1
                        ? +damages - 1 >= 1
                            ? 1
                            : +damages - 1
                        : 0;
                            
                    if (modifier > 0)
                    {   
                        SpawnSlashFromWorldPosition(targetCard.DamagesText.transform.position, 0.5f, 1.5f);
                        SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetCard.DamagesText.transform.position, 2f, 4);
                    
                        if (isPlayer)
                        {
                            opponentCardDamages -= modifier;
                        }
                        else
                        {
                            playerCardDamages -= modifier;
                        }
                    }
                }
                break;
            
            case "dominion":
                
                // dominion removes LocalRound power with a floor of 4: power 7 in round 2 gives 2
                // (7 to 5), and power 6 in round 3 gives only 2 (6 to 4). Power 4 or less is
                // untouched.
                modifier = power > 4
                    ? +power - BattleMng.Instance.CurrentBattle.LocalRound >= 4
                        ? BattleMng.Instance.CurrentBattle.LocalRound
                        : +power - 4
                    : 0;
                            
                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);

                    // The round counter is shown first; 0.25 s later its text pulses to 1.5 times
                    // and back once while the slash and number appear over the target's power. The
                    // timer is hidden again after 1 s.
                    BattleScene.Instance.TimerUI.ShowRoundOnly();
                
                    LeanTween.delayedCall(0.25f, () =>
                    {
                        LeanTween.scale(BattleScene.Instance.TimerUI.RoundText.gameObject, BattleScene.Instance.TimerUI.RoundText.transform.localScale * 1.5f, 0.2f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong(1);
                        
                        SpawnSlashFromWorldPosition(targetCard.PowerText.transform.position, 0.5f, 1.5f);
                        SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetCard.PowerText.transform.position, 2f, 4);
                    });
                
                    // The tracked value drops at once, before the delayed visuals, so later
                    // calculations already see the lower power.
                    if (isPlayer)
                    {
                        opponentCardPower -= modifier;
                    }
                    else
                    {
                        playerCardPower -= modifier;
                    }
                    
                    LeanTween.delayedCall(1.0f, () =>
                    {
                        BattleScene.Instance.TimerUI.HideTimer();
                    });
                }
                break;
        }
    }
    
    /// <summary>
    /// Seeds the tracked attacks from the two attack texts; it must run before the post-reveal
    /// steps. Convert.ToInt32 throws FormatException for text that is not an integer, and a null
    /// string gives 0.
    /// </summary>
    public void LoadPlayersAttacks(TextMeshPro playerAttackText, TextMeshPro opponentAttackText)
    {
        playerAttack = Convert.ToInt32(playerAttackText.text);
        opponentAttack = Convert.ToInt32(opponentAttackText.text);
    }

    /// <summary>
    /// Attack counterpart of ShowPreRevealAbility, with the same side test and protect/stop slot
    /// rules, applied only to ATTACK abilities. It also honours the raptors block flag of whichever
    /// side is being changed.
    /// </summary>
    public void ShowPostRevealAbility(List<bool> stoppedAbilities, bool isPlayer, CardInBattle emitterCard, CardInBattle opponentCard, Ability ability, Ability otherAbility, Ability otherBonus)
    {
        if (ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.ATTACK)
        {
            if ((isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.PLAYER) || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH || (!isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.OPPONENT || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH))
            {
                bool shouldProtectAttack = !isPlayer && ShouldProtectAttackModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopAttack = isPlayer && ShouldStopAttackModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );
                
                // A raptors block on the player's attack skips this change entirely, including the
                // feedback, even when nothing protects or stops it.
                if (!shouldProtectAttack && !shouldStopAttack && !blockPlayerAttackModifications)
                {
                    int attack = playerAttack;
                    
                    playerAttack = GetModifiedValue(playerAttack, emitterCard, opponentCard, ability.AbilityData);
                
                    if (attack != playerAttack)
                    {
                        ShowModifiedValueFeedback(attack, playerAttack, BattleScene.Instance.PlayerAttackText.transform.position);
                    }
                }
            }
            else
            {
                bool shouldProtectAttack = isPlayer && ShouldProtectAttackModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopAttack = !isPlayer && ShouldStopAttackModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );
                
                // Same for the opponent: blockOpponentAttackModifications, set by the player's
                // raptors bonus, skips the change.
                if (!shouldProtectAttack && !shouldStopAttack && !blockOpponentAttackModifications)
                {
                    int attack = opponentAttack;
                    
                    opponentAttack = GetModifiedValue(opponentAttack, emitterCard, opponentCard, ability.AbilityData);
                
                    if (attack != opponentAttack)
                    {
                        ShowModifiedValueFeedback(attack, opponentAttack, BattleScene.Instance.OpponentAttackText.transform.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when an unstopped ability or bonus is a PROTECT aimed at ATTACK; no combined attribute
    /// counts here.
    /// </summary>
    public bool ShouldProtectAttackModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldProtect = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.ATTACK)
                {
                    shouldProtect = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.ATTACK)
                {
                    shouldProtect = true;
                }
            }
        }

        return shouldProtect;
    }
    
    /// <summary>
    /// True when an unstopped ability or bonus is a STOP_MODIFICATION aimed at ATTACK.
    /// </summary>
    public bool ShouldStopAttackModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldStop = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.ATTACK)
                {
                    shouldStop = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.ATTACK)
                {
                    shouldStop = true;
                }
            }
        }

        return shouldStop;
    }
    
    /// <summary>
    /// Same three-stage staging as ShowPreRevealBonus, with the printed-clan gate and infiltration
    /// swap, passing the attack texts so numbers appear over them.
    /// </summary>
    public void ShowPostRevealBonus(bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard, TextMeshPro emitterAttackText, TextMeshPro targetAttackText)
    {
        if (emitterPlayer.IsBonusEnabled(emitterCard.Card.Clan) == false)
        {
            return;
        }

        var emitterCardClanName = emitterCard.Card.Clan.GetCodename();
        
        if (emitterCard.CardInBattle.InfiltratedClanID >= 0)
        {
            var infiltratedClan = ClansMng.Instance.GetClan(emitterCard.CardInBattle.InfiltratedClanID);
            emitterCardClanName = infiltratedClan.GetCodename();
            
            ShowNeutralPostRevealBonus(emitterCardClanName, isPlayer, emitterPlayerUI, emitterPlayer, emitterCard, targetCard, emitterAttackText, targetAttackText);
            LeanTween.delayedCall(.1f, () =>
            {
                ShowPositivePostRevealBonus(emitterCardClanName, isPlayer, emitterPlayerUI, emitterPlayer, emitterCard, targetCard, emitterAttackText, targetAttackText);
            });
            LeanTween.delayedCall(.3f, () =>
            {
                ShowNegativePostRevealBonus(emitterCardClanName, isPlayer, emitterPlayerUI, emitterPlayer, emitterCard, targetCard, emitterAttackText, targetAttackText);
            });
        }
        else
        {
            ShowNeutralPostRevealBonus(emitterCardClanName, isPlayer, emitterPlayerUI, emitterPlayer, emitterCard, targetCard, emitterAttackText, targetAttackText);
            LeanTween.delayedCall(.1f, () =>
            {
                ShowPositivePostRevealBonus(emitterCardClanName, isPlayer, emitterPlayerUI, emitterPlayer, emitterCard, targetCard, emitterAttackText, targetAttackText);
            });
            LeanTween.delayedCall(.3f, () =>
            {
                ShowNegativePostRevealBonus(emitterCardClanName, isPlayer, emitterPlayerUI, emitterPlayer, emitterCard, targetCard, emitterAttackText, targetAttackText);
            });
        }
    }
    
    /// <summary>
    /// Raises the emitter's tracked attack. It returns at once when the emitter's own attack is
    /// blocked by the other side's raptors bonus.
    /// </summary>
    public void ShowPositivePostRevealBonus(string emitterCardClanName, bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard, TextMeshPro emitterAttackText, TextMeshPro targetAttackText)
    {
        if ((isPlayer && blockPlayerAttackModifications) || (!isPlayer && blockOpponentAttackModifications))
        {
            return;
        }
        
        int attack = isPlayer ? playerAttack : opponentAttack;

        switch (emitterCardClanName)
        {
            // rescue adds 3 per card of its printed clan on the emitter's side: 2 cards give +6,
            // and 0 cards give nothing, with no feedback.
            case "rescue":
                int modifier = emitterPlayer.HowManyOfClan(emitterCard.Card.Clan) * 3;

                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    SpawnFadingTextFromWorldPosition("+" + modifier, true, TEXT_COLOR.INCREASE, emitterAttackText.transform.position, 2f, 4);

                    if (isPlayer)
                    {
                        playerAttack += modifier;
                    }
                    else
                    {
                        opponentAttack += modifier;
                    }
                }
                break;
            // sentinel and junkz add a flat 8 with no condition.
            case "sentinel":
            case "junkz":
                BounceClanIcon(emitterCard, 2, 1.5f);
                SpawnFadingTextFromWorldPosition("+8", true, TEXT_COLOR.INCREASE, emitterAttackText.transform.position, 2f, 4);

                if (isPlayer)
                {
                    playerAttack += 8;
                }
                else
                {
                    opponentAttack += 8;
                }
                break;
            // huracan adds the emitter's current life from the battle model, so life 9 gives +9; a
            // life of 0 gives nothing.
            case "huracan":
                modifier = emitterPlayer.Life;

                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    // A heart flies from the life text, projected through the UI camera, to the
                    // attack text, projected through the main camera, in 0.2 s; the number follows
                    // 0.1 s later while the tracked attack rises at once.
                    SpawnImageFromUICameraPosition(heartSprite, emitterPlayerUI.LifeText.transform.position, RectTransformUtility.WorldToScreenPoint(Camera.main, emitterAttackText.transform.position), 0.2f, 1);
                    LeanTween.delayedCall(0.1f, () =>
                    {
                        SpawnFadingTextFromWorldPosition("+" + modifier, true, TEXT_COLOR.INCREASE, emitterAttackText.transform.position, 2f, 4);
                    });

                    if (isPlayer)
                    {
                        playerAttack += modifier;
                    }
                    else
                    {
                        opponentAttack += modifier;
                    }
                }
                break;
        }
    }

    public void ShowNeutralPostRevealBonus(string emitterCardClanName, bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard, TextMeshPro emitterAttackText, TextMeshPro targetAttackText)
    {
        int attack = isPlayer ? playerAttack : opponentAttack;
    }

    /// <summary>
    /// Lowers the opposing attack by clan rules with floors, like the negative pre-reveal stage.
    /// The raptors check still uses the emitter's own block flag, so a blocked side cannot lower
    /// the other side's attack either.
    /// </summary>
    public void ShowNegativePostRevealBonus(string emitterCardClanName, bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard, TextMeshPro emitterAttackText, TextMeshPro targetAttackText)
    {
        if ((isPlayer && blockPlayerAttackModifications) || (!isPlayer && blockOpponentAttackModifications))
        {
            return;
        }
        
        int attack = isPlayer ? opponentAttack : playerAttack;
        
        switch (emitterCardClanName)
        {
            case "sakrohm":
            case "uppers":
                // sakrohm removes up to 8 and uppers up to 10, never taking attack below 3:
                // sakrohm on 15 gives 8 (to 7), uppers on 9 gives 6 (to 3), and attack 3 or less
                // gives 0.
                int modifier = attack > 3
                    ? +attack - (emitterCardClanName == "sakrohm" ? 8 : 10) >= 3
                        ? (emitterCardClanName == "sakrohm" ? 8 : 10)
                        : +attack - 3
                    : 0;
                
                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    
                    SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetAttackText.transform.position, 2f, 4);
                    
                    if (isPlayer)
                    {
                        opponentAttack -= modifier;
                    }
                    else
                    {
                        playerAttack -= modifier;
                    }
                }
                break;
            case "montana":
                // montana removes up to 12 with a floor of 8: attack 25 gives 12 (to 13), attack
                // 15 gives 7 (to 8).
                modifier = attack > 8
                    ? +attack - 12 >= 8
                        ? 12
                        : +attack - 8
                    : 0;
                
                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    
                    SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetAttackText.transform.position, 2f, 4);
                    
                    if (isPlayer)
                    {
                        opponentAttack -= modifier;
                    }
                    else
                    {
                        playerAttack -= modifier;
                    }
                }
                break;
            case "hive":
                // hive's cap is 3 per level of the target card, with a floor of 5: level 2 caps at
                // 6, so attack 8 loses 3 (to 5) and attack 20 loses 6.
                int maxModifier = targetCard.CardInBattle.Level * 3; 
                modifier = attack > 5
                    ? +attack - maxModifier >= 5
                        ? maxModifier
                        : +attack - 5
                    : 0;
                
                if (modifier > 0)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    
                    // The number appears when the 0.33 s star throw lands, but the tracked attack
                    // drops immediately.
                    ThrowStarsTo(targetCard, targetAttackText.transform.position, 0.33f);
                    LeanTween.delayedCall(0.33f, () =>
                    {
                        SpawnFadingTextFromWorldPosition("-" + modifier, true, TEXT_COLOR.DECREASE, targetAttackText.transform.position, 2f, 4);    
                    });
                    
                    
                    if (isPlayer)
                    {
                        opponentAttack -= modifier;
                    }
                    else
                    {
                        playerAttack -= modifier;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Post-fight counterpart of ShowPreRevealAbility for LIFE and PILLZ, with the same side test
    /// and protect/stop slot rules; LIFE_AND_PILLZ runs both blocks independently. Numbers appear
    /// over the life or pillz texts of the players' UI panels.
    /// </summary>
    public void ShowPostFightAbility(List<bool> stoppedAbilities, bool isPlayer, CardInBattle emitterCard, CardInBattle opponentCard, Ability ability, Ability otherAbility, Ability otherBonus)
    {
        if (ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
            ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
        {
            if ((isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.PLAYER) || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH || (!isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.OPPONENT || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH))
            {
                bool shouldProtectLife = !isPlayer && ShouldProtectLifeModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopLife = isPlayer && ShouldStopLifeModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );
                
                if (!shouldProtectLife && !shouldStopLife)
                {
                    int life = playerLife;
                    
                    playerLife = GetModifiedValue(playerLife, emitterCard, opponentCard, ability.AbilityData);
                
                    if (life != playerLife)
                    {
                        ShowModifiedValueFeedback(life, playerLife, BattleScene.Instance.PlayerInBattleUI.LifeText.transform.position);
                    }
                }
            }
            else
            {
                bool shouldProtectLife = isPlayer && ShouldProtectLifeModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopLife = !isPlayer && ShouldStopLifeModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );
                
                if (!shouldProtectLife && !shouldStopLife)
                {
                    int life = opponentLife;
                    
                    opponentLife = GetModifiedValue(opponentLife, emitterCard, opponentCard, ability.AbilityData);
                                    
                    if (life != opponentLife)
                    {
                        ShowModifiedValueFeedback(life, opponentLife, BattleScene.Instance.OpponentInBattleUI.LifeText.transform.position);
                    }
                }
            }
        }

        // Pillz block: same rules as the life block, using the pillz predicates and tracked pillz.
        if (ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
            ability.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
        {
            if ((isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.PLAYER) || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH || (!isPlayer && ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.OPPONENT || ability.AbilityData.SideAffected == AbilitiesConfig.SITE_AFFECTED.BOTH))
            {
                bool shouldProtectPillz = !isPlayer && ShouldProtectPillzModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopPillz = isPlayer && ShouldStopPillzModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );
                
                if (!shouldProtectPillz && !shouldStopPillz)
                {
                    int pillz = playerPillz;
                    
                    playerPillz = GetModifiedValue(playerPillz, emitterCard, opponentCard, ability.AbilityData);
                
                    if (pillz != playerPillz)
                    {
                        ShowModifiedValueFeedback(pillz, playerPillz, BattleScene.Instance.PlayerInBattleUI.PillzText.transform.position);
                    }
                }
            }
            else
            {
                bool shouldProtectPillz = isPlayer && ShouldProtectPillzModification(
                    stoppedAbilities[2], 
                    stoppedAbilities[3], 
                    otherAbility, 
                    otherBonus
                );

                bool shouldStopPillz = !isPlayer && ShouldStopPillzModification(
                    stoppedAbilities[0], 
                    stoppedAbilities[1], 
                    otherAbility, 
                    otherBonus
                );
                
                if (!shouldProtectPillz && !shouldStopPillz)
                {
                    int pillz = opponentPillz;
                    
                    opponentPillz = GetModifiedValue(opponentPillz, emitterCard, opponentCard, ability.AbilityData);
                
                    if (pillz != opponentPillz)
                    {
                        ShowModifiedValueFeedback(pillz, opponentPillz, BattleScene.Instance.OpponentInBattleUI.PillzText.transform.position);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// True when an unstopped ability or bonus is a PROTECT aimed at LIFE or LIFE_AND_PILLZ.
    /// </summary>
    public bool ShouldProtectLifeModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldProtect = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldProtect = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldProtect = true;
                }
            }
        }

        return shouldProtect;
    }
    
    /// <summary>
    /// True when an unstopped ability or bonus is a STOP_MODIFICATION aimed at LIFE or
    /// LIFE_AND_PILLZ.
    /// </summary>
    public bool ShouldStopLifeModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldStop = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldStop = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldStop = true;
                }
            }
        }

        return shouldStop;
    }
    
    /// <summary>
    /// True when an unstopped ability or bonus is a PROTECT aimed at PILLZ or LIFE_AND_PILLZ.
    /// </summary>
    public bool ShouldProtectPillzModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldProtect = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldProtect = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.PROTECT)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldProtect = true;
                }
            }
        }

        return shouldProtect;
    }
    
    /// <summary>
    /// True when an unstopped ability or bonus is a STOP_MODIFICATION aimed at PILLZ or
    /// LIFE_AND_PILLZ.
    /// </summary>
    public bool ShouldStopPillzModification(bool stoppedAbility, bool stoppedBonus, Ability otherAbility, Ability otherBonus)
    {
        bool shouldStop = false;
        
        if (stoppedAbility == false)
        {
            if (otherAbility.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
                    otherAbility.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldStop = true;
                }
            }
        }
        
        if (stoppedBonus == false)
        {
            if (otherBonus.AbilityData.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.STOP_MODIFICATION)
            {
                if (otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
                    otherBonus.AbilityData.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
                {
                    shouldStop = true;
                }
            }
        }

        return shouldStop;
    }

    /// <summary>
    /// Same three-stage staging as the other bonus entry points, with the printed-clan gate and
    /// infiltration swap, for effects after the fight.
    /// </summary>
    public void ShowPostFightBonus(bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattleUI targetPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        if (emitterPlayer.IsBonusEnabled(emitterCard.Card.Clan) == false)
        {
            return;
        }

        var emitterCardClanName = emitterCard.Card.Clan.GetCodename();
        
        if (emitterCard.CardInBattle.InfiltratedClanID >= 0)
        {
            var infiltratedClan = ClansMng.Instance.GetClan(emitterCard.CardInBattle.InfiltratedClanID);
            emitterCardClanName = infiltratedClan.GetCodename();
            
            ShowNeutralPostFightBonus(emitterCardClanName, isPlayer, emitterPlayerUI, targetPlayerUI, emitterPlayer, emitterCard, targetCard);
            LeanTween.delayedCall(.1f, () =>
            {
                ShowPositivePostFightBonus(emitterCardClanName, isPlayer, emitterPlayerUI, targetPlayerUI, emitterPlayer, emitterCard, targetCard);
            });
            LeanTween.delayedCall(.3f, () =>
            {
                ShowNegativePostFightBonus(emitterCardClanName, isPlayer, emitterPlayerUI, targetPlayerUI, emitterPlayer, emitterCard, targetCard);
            });
        }
        else
        {
            ShowNeutralPostFightBonus(emitterCardClanName, isPlayer, emitterPlayerUI, targetPlayerUI, emitterPlayer, emitterCard, targetCard);
            LeanTween.delayedCall(.1f, () =>
            {
                ShowPositivePostFightBonus(emitterCardClanName, isPlayer, emitterPlayerUI, targetPlayerUI, emitterPlayer, emitterCard, targetCard);
            });
            LeanTween.delayedCall(.3f, () =>
            {
                ShowNegativePostFightBonus(emitterCardClanName, isPlayer, emitterPlayerUI, targetPlayerUI, emitterPlayer, emitterCard, targetCard);
            });
        }
    }
    
    /// <summary>
    /// Unlike the earlier stages, these bonuses also change the UI panel through AddPillz and
    /// AddLife as well as the tracked values. Numbers go through the UI camera at scale 2 and rise
    /// for the player and fall for the opponent, following emitterPlayer.IsPlayer.
    /// </summary>
    public void ShowPositivePostFightBonus(string emitterCardClanName, bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattleUI targetPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        switch (emitterCardClanName)
        {
            // vortex refunds pillz only after a lost round: ceil(PillzUsed * 2/3), so 4 used gives
            // 3, 3 gives 2, 1 gives 1 and 0 gives nothing.
            case "vortex":
                var wonRound = emitterCard.HasWonRound();

                if (wonRound == false)
                {
                    int modifier = (int) Mathf.Ceil(emitterCard.CardInBattle.PillzUsed * (2f / 3f));
                
                    if (modifier > 0)
                    {
                        BounceClanIcon(emitterCard, 2, 1.5f);
                        SpawnFadingTextFromUICameraPosition("+" + modifier, emitterPlayer.IsPlayer, TEXT_COLOR.INCREASE, emitterPlayerUI.PillzText.transform.position, 2f, 2);

                        emitterPlayerUI.AddPillz(modifier);
                
                        if (isPlayer)
                        {
                            playerPillz += modifier;
                        }
                        else
                        {
                            opponentPillz += modifier;
                        }
                    }
                }
                break;
            // komboka grants +1 life and +1 pillz only after a won round.
            case "komboka":
                var wonRound2 = emitterCard.HasWonRound();
                
                if (wonRound2)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);

                    SpawnFadingTextFromUICameraPosition("+1", emitterPlayer.IsPlayer, TEXT_COLOR.INCREASE, emitterPlayerUI.LifeText.transform.position, 2f, 2);
                    SpawnFadingTextFromUICameraPosition("+1", emitterPlayer.IsPlayer, TEXT_COLOR.INCREASE, emitterPlayerUI.PillzText.transform.position, 2f, 2);

                    emitterPlayerUI.AddLife(1);
                    emitterPlayerUI.AddPillz(1);
                    
                    if (isPlayer)
                    {
                        playerLife += 1;
                        playerPillz += 1;
                    }
                    else
                    {
                        opponentLife += 1;
                        opponentPillz += 1;
                    }
                }
                break;
            // jungo grants +2 life only after a won round.
            case "jungo":
                var wonRound3 = emitterCard.HasWonRound();
                
                if (wonRound3)
                {
                    BounceClanIcon(emitterCard, 2, 1.5f);
                    
                    SpawnFadingTextFromUICameraPosition("+2", emitterPlayer.IsPlayer, TEXT_COLOR.INCREASE, emitterPlayerUI.LifeText.transform.position, 2f, 2);

                    emitterPlayerUI.AddLife(2);
                    
                    if (isPlayer)
                    {
                        playerLife += 2;
                    }
                    else
                    {
                        opponentLife += 2;
                    }
                }
                break;
            
            // riots grants +1 pillz whether or not the round was won.
            case "riots":
                BounceClanIcon(emitterCard, 2, 1.5f);
                
                SpawnFadingTextFromUICameraPosition("+1", emitterPlayer.IsPlayer, TEXT_COLOR.INCREASE, emitterPlayerUI.PillzText.transform.position, 2f, 2);
                
                emitterPlayerUI.AddPillz(1);
                
                if (isPlayer)
                {
                    playerPillz += 1;
                }
                else
                {
                    opponentPillz += 1;
                }
                break;
        }
    }

    public void ShowNeutralPostFightBonus(string emitterCardClanName, bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattleUI targetPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
    }
    
    /// <summary>
    /// Lowers the opposing side's life after the fight. Only berzerk acts, and the value is read
    /// from the tracked opposing life when this stage runs.
    /// </summary>
    public void ShowNegativePostFightBonus(string emitterCardClanName, bool isPlayer, PlayerInBattleUI emitterPlayerUI, PlayerInBattleUI targetPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard, CardPrefab targetCard)
    {
        int life = isPlayer ? opponentLife : playerLife;
        
        switch (emitterCardClanName)
        {
            case "berzerk":
                var wonRound = emitterCard.HasWonRound();

                if (wonRound)
                {
                    // berzerk removes up to 2 life with a floor of 2, only after a won round: life
                    // 10 gives 2 (to 8), life 3 gives 1 (to 2), life 2 or less gives 0.
                    int modifier = life > 2
                        ? +life - 2 >= 2
                            ? 2
                            : +life - 2
                        : 0;
                
                    if (modifier > 0)
                    {
                        BounceClanIcon(emitterCard, 2, 1.5f);
                        
                        // The number is placed on the target panel and moves the opposite way to
                        // the emitter's numbers, because goUp is the negation of
                        // emitterPlayer.IsPlayer.
                        SpawnFadingTextFromUICameraPosition("-" + modifier, !emitterPlayer.IsPlayer, TEXT_COLOR.DECREASE, targetPlayerUI.LifeText.transform.position, 2f, 2);

                        // Life is removed from the target UI and the tracked value alike, and the
                        // LifeBarXantiaxEffect object is switched on for 1 s.
                        targetPlayerUI.RemoveLife(modifier);
                        targetPlayerUI.LifeBarXantiaxEffect.SetActive(true);
                        LeanTween.delayedCall(1f, () =>
                        {
                            targetPlayerUI.LifeBarXantiaxEffect.SetActive(false);
                        });
                
                        if (isPlayer)
                        {
                            opponentLife -= modifier;
                        }
                        else
                        {
                            playerLife -= modifier;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Picks the emitter's bonus codename only when the bonus exists, its requirements are met, and
    /// slot 1 of stoppedAbilities is false or the card has a bonus-stop advantage. A disabled bonus
    /// for the printed clan clears the choice, and only freaks shows the poison effect on the
    /// target.
    /// </summary>
    public void ShowPostHitBonus(List<bool> stoppedAbilities, PlayerInBattleUI targetPlayerUI, PlayerInBattle emitterPlayer, CardPrefab emitterCard)
    {
        // An empty codename matches no case in the switch below, so every failed condition ends
        // with no effect.
        string bonus = "";
        if (emitterCard.CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, emitterCard.CardInBattle.InfiltratedClanID, emitterCard.CardInBattle.IsPlayerCard, emitterCard.CardInBattle.Bonus.AbilityData, emitterCard.CardInBattle.PillzUsed))
        {
            if (stoppedAbilities[1] == false || emitterCard.IsBonusStopAdvantage())
            {
                bonus = emitterCard.Card.Clan.GetCodename();
                // A non-negative InfiltratedClanID replaces the printed clan's codename with the
                // infiltrated clan's.
                if (emitterCard.CardInBattle.InfiltratedClanID >= 0)
                {
                    bonus = ClansMng.Instance.GetClan(emitterCard.CardInBattle.InfiltratedClanID).GetCodename();
                }
            }
        }
        
        if (emitterPlayer.IsBonusEnabled(emitterCard.Card.Clan) == false)
        {
            bonus = "";
        }

        switch (bonus)
        {
            case "freaks":
                targetPlayerUI.ShowPoisonFX();
                break;
        }
    }

    /// <summary>
    /// Chooses the projectile prefab for the winner's hit. The poison projectile is returned only
    /// for a freaks printed clan whose bonus exists, meets its requirements, is not stopped in slot
    /// 1 (or has the stop advantage) and is enabled; every other path returns the plain health
    /// projectile.
    /// </summary>
    public GameObject GetProjectileToSend(List<bool> stoppedAbilities, PlayerInBattle winnerPlayer, CardPrefab winnerCard)
    {
        if (winnerCard.CardInBattle.Bonus.AbilityData != null && AbilityFeedbackHandler.IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, winnerCard.CardInBattle.InfiltratedClanID, winnerCard.CardInBattle.IsPlayerCard, winnerCard.CardInBattle.Bonus.AbilityData, winnerCard.CardInBattle.PillzUsed))
        {
            if (stoppedAbilities[1] == false || winnerCard.IsBonusStopAdvantage())
            {
                if (winnerPlayer.IsBonusEnabled(winnerCard.Card.Clan) == false)
                {
                    return BattleScene.Instance.ProjectileToHealthPrefab;
                }

                // This switch uses the printed clan's codename; an infiltrated clan plays no part
                // in the projectile choice.
                switch (winnerCard.Card.Clan.GetCodename())
                {
                    case "freaks":
                        return BattleScene.Instance.ProjectilePoisonToHealthPrefab;
                }
            }
        }

        return BattleScene.Instance.ProjectileToHealthPrefab;
    }

    /// <summary>
    /// Fades the lights-out overlay to 0.9 alpha over 0.33 s, or at once when now is true. It does
    /// nothing while areLightsOff is already set, so repeated calls do not restart the fade.
    /// </summary>
    public void ArenaLightsOff(bool now = false)
    {
        if (areLightsOff == true)
        {
            return;
        }
        
        // Cancelling first keeps an earlier lights-on fade from fighting this one on the same
        // RectTransform.
        LeanTween.cancel(BattleScene.Instance.ArenaLightsOutImg.rectTransform);
        LeanTween.alpha(BattleScene.Instance.ArenaLightsOutImg.rectTransform, 0.9f, now ? 0 : 0.33f);

        areLightsOff = true;
    }

    /// <summary>
    /// Fades the overlay back to transparent in 0.33 s. It has no guard, so it always cancels
    /// running overlay tweens and clears the flag.
    /// </summary>
    public void ArenaLightsOn()
    {
        LeanTween.cancel(BattleScene.Instance.ArenaLightsOutImg.rectTransform);
        LeanTween.alpha(BattleScene.Instance.ArenaLightsOutImg.rectTransform, 0, 0.33f);

        areLightsOff = false;
    }
    
    /// <summary>
    /// Merges both sides' post-round ability records, player first, spawns a signed number for each
    /// life or pillz change, and then shows or hides the poison effect per side. A null or empty
    /// list adds nothing; with both empty, the loop is skipped and the effect toggles at the end
    /// still run.
    /// </summary>
    public void ProcessPostRoundAbilities(List<AbilityAppliedData> playerPostRoundAbilities, List<AbilityAppliedData> opponentPostRoundAbilities)
    {
        List<AbilityAppliedData> postRoundAbilities = new List<AbilityAppliedData>();

        if (playerPostRoundAbilities != null && playerPostRoundAbilities.Count > 0)
        {
            postRoundAbilities.AddRange(playerPostRoundAbilities);
        }

        if (opponentPostRoundAbilities != null && opponentPostRoundAbilities.Count > 0)
        {
            postRoundAbilities.AddRange(opponentPostRoundAbilities);
        }

        bool playerPoison = false;
        bool opponentPoison = false;
        bool playerHeal = false;
        bool opponentHeal = false;
        bool playerConsume = false;
        bool opponentConsume = false;
        bool playerDope = false;
        bool opponentDope = false;
        
        foreach (var appliedAbility in postRoundAbilities)
        {
            // "decrease" with IsPermanent gives POISON, "decrease" alone gives DECREASE, and any
            // other action gives INCREASE. The string comparisons are exact and case-sensitive.
            var textColor = appliedAbility.AttributeAction.Equals("decrease") ? appliedAbility.IsPermanent ? TEXT_COLOR.POISON : TEXT_COLOR.DECREASE : TEXT_COLOR.INCREASE;
            
            if (appliedAbility.AttributeAffected.Equals("life"))
            {
                // Records aimed at the player's ID put a rising number on the player's panel; any
                // other target ID goes to the opponent's panel with a falling number.
                if (appliedAbility.TargetPlayerID == BattleMng.Instance.CurrentBattle.Player.ID)
                {
                    if (appliedAbility.Quantity > 0)
                    {
                        // A quantity of 0 or less spawns nothing. Otherwise the sign is "-" only
                        // for "decrease", so a quantity of 3 reads "-3" or "+3".
                        SpawnFadingTextFromUICameraPosition((!appliedAbility.AttributeAction.Equals("decrease") ? "+" : "-") + appliedAbility.Quantity,
                            true,
                            textColor,
                            BattleScene.Instance.PlayerInBattleUI.LifeText.transform.position, 2f, 2);
                    }
                }
                else
                {
                    if (appliedAbility.Quantity > 0)
                    {
                        SpawnFadingTextFromUICameraPosition((!appliedAbility.AttributeAction.Equals("decrease") ? "+" : "-") + appliedAbility.Quantity,
                            false,
                            textColor,
                            BattleScene.Instance.OpponentInBattleUI.LifeText.transform.position, 2f, 2);
                    }
                }
            }

            if (appliedAbility.AttributeAffected.Equals("pillz"))
            {
                if (appliedAbility.TargetPlayerID == BattleMng.Instance.CurrentBattle.Player.ID)
                {
                    if (appliedAbility.Quantity > 0)
                    {
                        SpawnFadingTextFromUICameraPosition((!appliedAbility.AttributeAction.Equals("decrease") ? "+" : "-") + appliedAbility.Quantity,
                            true,
                            textColor,
                            BattleScene.Instance.PlayerInBattleUI.PillzText.transform.position, 2f, 2);
                    }
                }
                else
                {
                    if (appliedAbility.Quantity > 0)
                    {
                        SpawnFadingTextFromUICameraPosition((!appliedAbility.AttributeAction.Equals("decrease") ? "+" : "-") + appliedAbility.Quantity,
                            false,
                            textColor,
                            BattleScene.Instance.OpponentInBattleUI.PillzText.transform.position, 2f, 2);
                    }
                }
            }

            // Only a permanent life decrease marks a side as poisoned; permanent pillz changes do
            // not.
            if (appliedAbility.AttributeAffected.Equals("life") &&
                appliedAbility.AttributeAction.Equals("decrease") && appliedAbility.IsPermanent == true)
            {
                if (appliedAbility.TargetPlayerID == BattleMng.Instance.CurrentBattle.Player.ID)
                {
                    playerPoison = true;
                }
                else
                {
                    opponentPoison = true;
                }
            }
        }
        
        // A poisoned side shows the poison effect; with no permanent life decrease this round, the
        // side's poison and heal effects are hidden.
        if (playerPoison == true)
        {
            BattleScene.Instance.PlayerInBattleUI.ShowPoisonFX();
        }
        else if (playerHeal == true)
        {
            BattleScene.Instance.PlayerInBattleUI.ShowHealFX();
        }
        else
        {
            BattleScene.Instance.PlayerInBattleUI.HidePoisonFX();
            BattleScene.Instance.PlayerInBattleUI.HideHealFX();
        }
        
        if (opponentPoison == true)
        {
            BattleScene.Instance.OpponentInBattleUI.ShowPoisonFX();
        }
        else if (opponentHeal == true)
        {
            BattleScene.Instance.OpponentInBattleUI.ShowHealFX();
        }
        else
        {
            BattleScene.Instance.OpponentInBattleUI.HidePoisonFX();
            BattleScene.Instance.OpponentInBattleUI.HideHealFX();
        }
        
        if (playerConsume)
        {
            BattleScene.Instance.PlayerInBattleUI.ShowConsumeFX();
        }
        else if (playerDope)
        {
            BattleScene.Instance.PlayerInBattleUI.ShowDopeFX();
        }
        else
        {
            BattleScene.Instance.PlayerInBattleUI.HideConsumeFX();
            BattleScene.Instance.PlayerInBattleUI.HideDopeFX();
        }
        
        if (opponentConsume)
        {
            BattleScene.Instance.OpponentInBattleUI.ShowConsumeFX();
        }
        else if (opponentDope)
        {
            BattleScene.Instance.OpponentInBattleUI.ShowDopeFX();
        }
        else
        {
            BattleScene.Instance.OpponentInBattleUI.HideConsumeFX();
            BattleScene.Instance.OpponentInBattleUI.HideDopeFX();
        }
    }

    /// <summary>
    /// Instantiates the KO prefab for the winner's printed clan under koParent, starts PlayKOAnim,
    /// and returns the prefab's KODuration plus an extra number of seconds. The extra is 1.55 for
    /// most clans, 1.0 for montana and 2.55 for zenith. A clan codename not listed spawns nothing
    /// and returns 0.
    /// </summary>
    public float ShowKO(bool playerWon, CardPrefab winnerCard, CardPrefab loserCard)
    {
        // Logs the clan's lower-cased Name, while the switch below uses GetCodename, so the two
        // strings need not match.
        Debug.Log("Winner card clan : " + winnerCard.Card.Clan.Name.ToLower());
        
        GameObject ko;
        
        switch (winnerCard.Card.Clan.GetCodename())
        {
            case "leader":
                // Resources.Load returns null for a missing asset, and Instantiate then throws
                // instead of producing a KO object.
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Leader"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                // KODuration is read from the KOEffect component on the new instance, so the
                // prefab must carry one.
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "pussycats":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Pussycats"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "junkz":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Junkz"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "allstars":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-AllStars"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "oblivion":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Oblivion"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "sakrohm":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Sakrohm"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "paradox":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Paradox"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "montana":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Montana"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                // montana's extra is 1.0 s instead of the usual 1.55.
                return ko.GetComponent<KOEffect>().KODuration + 1.0f;
            
            case "sentinel":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Sentinel"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "cosmohnuts":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Cosmohnuts"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "hive":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Hive"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "komboka":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Komboka"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "vortex":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Vortex"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "dominion":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Dominion"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "freaks":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Freaks"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "berzerk":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Berzerk"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "frozn":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Frozn"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "huracan":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Huracan"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "nightmare":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Nightmare"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "roots":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Roots"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "uluwatu":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Uluwatu"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "piranas":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Piranas"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "riots":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Riots"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "raptors":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Raptors"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "ghostown":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Ghostown"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "lajunta":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-LaJunta"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "rescue":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Rescue"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "skeelz":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Skeelz"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "oculus":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Oculus"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "bangers":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Bangers"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "fangpiclang":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-FangPiClang"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "jungo":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Jungo"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "gheist":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Gheist"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;
            
            case "uppers":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Uppers"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                return ko.GetComponent<KOEffect>().KODuration + 1.55f;

            case "zenith":
                ko = Instantiate(Resources.Load<GameObject>("KOs/KO-Zenith"), koParent, false);

                PlayKOAnim(playerWon, winnerCard, loserCard, ko);
                // zenith's extra is 2.55 s, one second longer than most clans.
                return ko.GetComponent<KOEffect>().KODuration + 2.55f;
            
            default:
                return 0;
        }
    }

    /// <summary>
    /// Timeline: the KO text at once, the cards start moving at 1.0 s over 0.25 s, and at 1.3 s,
    /// once the moves have finished, the losing card is swapped for a rendered sprite and the KO
    /// effect starts on it.
    /// </summary>
    private void PlayKOAnim(bool playerWon, CardPrefab winnerCard, CardPrefab loserCard, GameObject ko)
    {
        ShowFinishText();

        LeanTween.delayedCall(1.0f, () =>
        {
            MoveCards(playerWon, winnerCard, loserCard);
        });
        
        LeanTween.delayedCall(1.3f, () =>
        {
            loserCard.HideFury();
                        
            // Passing true also reaches inactive children. The whole card is moved to layer 15
            // before GetCardAsSprite renders it through loserCardCamera.
            foreach (var t in loserCard.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = 15;
            }

            // The sprite is built first and then placed at the fight camera's x and z, keeping its
            // own height, where MoveCards put the losing card.
            loserCardSprite.sprite = GetCardAsSprite();
            loserCardSprite.transform.position = new Vector3(BattleScene.Instance.FightCamera.transform.position.x, loserCardSprite.transform.position.y, BattleScene.Instance.FightCamera.transform.position.z);
            loserCardSprite.gameObject.SetActive(true);
            // The real card is hidden only after the sprite has been rendered from it.
            loserCard.gameObject.SetActive(false);
            
            ko.transform.position = new Vector3(BattleScene.Instance.FightCamera.transform.position.x, ko.transform.position.y, BattleScene.Instance.FightCamera.transform.position.z);
            // The effect gets the sprite and the negation of playerWon, so it is true when the
            // opponent won.
            ko.GetComponent<KOEffect>().ShowEffect(loserCardSprite, !playerWon);
        });
    }

    private void ShowFinishText()
    {
        // Vector3.zero is projected through Camera.main, so the "KO" appears at the world origin's
        // screen position and uses the alternate style, lasting about 0.87 s for a duration of 1.
        SpawnFadingTextFromWorldPosition("KO", true, TEXT_COLOR.HIT_LIFE, Vector3.zero, 1.0f, 4, true);
    }

    private void MoveCards(bool playerWon, CardPrefab winnerCard, CardPrefab loserCard)
    {
        // The winner slides vertically off to y -500 when the player won, or +500 otherwise. Its x
        // is kept, and z becomes 0 because the two-argument Vector3 constructor is used.
        winnerCard.MoveTo(new Vector3(winnerCard.transform.position.x, playerWon ? -500f : 500f), 0.25f, LeanTweenType.linear);
        // The loser is brought to the fight camera's x and z at a height of 2 and rotated 90
        // degrees about x over the same 0.25 s.
        loserCard.MoveTo(new Vector3(BattleScene.Instance.FightCamera.transform.position.x, 2f, BattleScene.Instance.FightCamera.transform.position.z), 0.25f, LeanTweenType.linear);
        loserCard.RotateTo(new Vector3(90f, 0, 0), 0.25f, 0, LeanTweenType.linear);
    }

    /// <summary>
    /// Renders loserCardCamera once into a 360 by 512 texture and reads it back to the CPU. Pixels
    /// with red and blue near 1 and green near 0 are made fully transparent, and the result becomes
    /// a centred sprite.
    /// </summary>
    private Sprite GetCardAsSprite()
    {
        // 24 is the depth buffer's bit count for the temporary render target.
        RenderTexture tempRT = new RenderTexture(360, 512, 24);
        loserCardCamera.gameObject.SetActive(true);
        // The capture camera is moved over the fight camera's x and z, keeping its own height, to
        // line up with the loser card's position.
        loserCardCamera.transform.position = new Vector3(BattleScene.Instance.FightCamera.transform.position.x, loserCardCamera.transform.position.y, BattleScene.Instance.FightCamera.transform.position.z);
        loserCardCamera.targetTexture = tempRT;
        loserCardCamera.Render();
        // ReadPixels copies from the currently active render texture, so tempRT has to be made
        // active before the read.
        RenderTexture.active = tempRT;
        Texture2D tex = new Texture2D(360, 512, TextureFormat.RGBA32, false);
        tex.ReadPixels(new Rect(0, 0, 360, 512), 0, 0);
        // 360 * 512 = 184,320 entries, the same count GetPixels returns for this texture, so the
        // indices line up one to one.
        Color[] imgData = new Color[360 * 512];
        Color[] imgPixels = tex.GetPixels();
        for (int i = 0; i < imgPixels.Length; i++)
        {
            // The test uses thresholds rather than exact equality, so pixels that are almost pure
            // magenta after rendering are also cut out.
            if (imgPixels[i].r > 0.99f && imgPixels[i].g < 0.01f && imgPixels[i].b > 0.99f)
            {
                imgData[i] = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            }
            else
            {
                imgData[i] = imgPixels[i];
            }
        }
        // Apply uploads the edited pixels; without it the sprite would show the unmodified
        // read-back data.
        tex.SetPixels(imgData);
        tex.Apply();
        // Clearing the active render texture and switching the camera off returns rendering to its
        // normal state.
        RenderTexture.active = null;
        loserCardCamera.gameObject.SetActive(false);
        return Sprite.Create(tex, new Rect(0, 0, 360, 512), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Shows one dialog line as a bubble next to its speaking card, then after the bubble closes
    /// calls itself for the next line until currentLine reaches the end. Each line is on screen for
    /// about 2.3 s: the 0.3 s pop-in runs inside the 2 s wait, and the 0.3 s pop-out follows.
    /// </summary>
    public void PlayDialog(CharacterDialogue dialog, int currentLine = 0)
    {
        // An index at or past the end stops the chain, so an empty dialog shows nothing.
        if (dialog.Lines.Count <= currentLine)
        {
            return;
        }
        
        CharacterDialogueLine dialogLine = dialog.Lines[currentLine];

        // The speaker is looked up by its battle ID, and its world position is used below to place
        // the bubble.
        CardPrefab cardInBattle = BattleScene.Instance.GetCardByID(dialogLine.CharacterInBattleID);
        
        // Bubbles are parented to this component's own transform, not fxParent.
        GameObject spawnableDialog = Instantiate(fightDialogUIPrefab, transform, false);
        FightDialogUI dialogUI = spawnableDialog.GetComponent<FightDialogUI>();
        dialogUI.transform.localScale = Vector3.zero;

        // The pop-in starts from the zero scale set above and overshoots slightly through the
        // easeOutBack ease.
        LeanTween.scale(spawnableDialog, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack);
        
        dialogUI.SetDialog(dialogLine);

        // The card's world position is projected through Camera.main, giving the bubble a
        // screen-space position.
        dialogUI.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, cardInBattle.transform.position);

        Material dialogUIMaterial = dialogUI.GetComponent<Image>().material;
        
        // Player cards get a bubble offset 100 left and 100 up with both keywords off. Opponent
        // cards get 100 right and 100 down with both keywords on, so the two sides' bubbles differ
        // by those two shader keywords.
        if (cardInBattle.CardInBattle.IsPlayerCard)
        {
            dialogUI.transform.position += new Vector3(-100, 100, 0);
            dialogUIMaterial.DisableKeyword("_HORIZONTAL_ON");
            dialogUIMaterial.DisableKeyword("_VERTICAL_ON");
        }
        else
        {
            dialogUI.transform.position += new Vector3(100, -100, 0);
            dialogUIMaterial.EnableKeyword("_HORIZONTAL_ON");
            dialogUIMaterial.EnableKeyword("_VERTICAL_ON");
        }

        // The material is assigned back and marked dirty so that the keyword change is picked up
        // when the Image redraws.
        dialogUI.GetComponent<Image>().material = dialogUIMaterial;
        dialogUI.GetComponent<Image>().SetMaterialDirty();

        LeanTween.delayedCall(2.0f, () =>
        {
            LeanTween.scale(spawnableDialog, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                Destroy(dialogUI.gameObject);
                // The next line starts only after this bubble has been destroyed, so no two
                // bubbles from the same dialog are on screen together.
                PlayDialog(dialog, currentLine + 1);
            });
        });
    }
}

/*
 * Shows one rift perk as a sprite with a rarity material and a translated label, and animates its
 * hover, selection and its arrival or departure through a portal. SetPerk stores the perk and the
 * opponent flag, then Refresh picks the sprite by perk ID and the material by rarity, and builds
 * the label from GetPerkPlusMinus, the value, GetPerkAffect and GetPerkAffectPosition. Every
 * animation moves or scales the first child transform with LeanTween. The hover and select tween
 * ids let each new tween cancel the running one. isAnimating, set by OnSelect and the arena
 * animations, blocks hover and unhover until OnDeselect or OnEnterArena's last tween clears it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// // RIFT ACTUAL PERK
/// </summary>
public class RiftPerkPrefab : MonoBehaviour {
    #region VARIABLES
    [Header("Infos")]
    [SerializeField] private SpriteRenderer perkSprite;
    [SerializeField] private Renderer perkRenderer;
    [SerializeField] private TextMeshPro perkText;

    [Header("Resources")]
    [SerializeField] private Sprite[] perksSprites;
    [SerializeField] private Material[] perksRaritiesMats;
    [SerializeField] private Sprite alternativeArcadeSprite;

    [Header("Effects Prefabs")]
    [SerializeField] private GameObject portalEffectPrefab;
    [SerializeField] private GameObject legendaryPortalEffectPrefab;
    [SerializeField] private GameObject opponentPortalEffectPrefab;

    private RiftPerk perk;
    /// <summary>
    /// When true, OnClick ignores input and SpawnPortalEffect uses the opponent sound and prefab.
    /// </summary>
    private bool isOpponentPerk = false;

    // Positions & Rotation
    private int hoverTweenID = -1;
    /// <summary>
    /// Holds the select tween's uniqueId, or -1 when none is tracked. The hover id above follows
    /// the same rule. An id is checked with &gt; -1 and cancelled before a new tween on the same
    /// child starts, so two moves never fight over its position.
    /// </summary>
    private int selectTweenID = -1;
    /// <summary>
    /// True while a selection or arena animation owns the child's position. OnHover and OnUnhover
    /// return early so they cannot pull it back mid-animation.
    /// </summary>
    private bool isAnimating = false;
    #endregion
    #region GETTERS
    public RiftPerk Perk { get { return perk; } }
    #endregion
    #region SETTERS
    /// <summary>
    /// Must run before Refresh, PlayPerkSound or any label helper, because all of them read perk
    /// without a null check.
    /// </summary>
    public void SetPerk(RiftPerk p, bool opponentPerk = false) {
        perk = p;
        isOpponentPerk = opponentPerk;
        Refresh();
    }
    #endregion
    #region VIEW MANAGEMENT
    public void Refresh() {
        // Sprites are indexed directly by perk ID, so perksSprites needs an entry for every
        // PERK_TYPE value that can arrive.
        perkSprite.sprite = perksSprites[perk.ID];
        // Renderer.materials hands back an array copy, so changing slot 0 has no visible effect
        // until the array is assigned back two lines below.
        Material[] mats = perkRenderer.materials;
        // Prismatic mode shifts the index by five. For example, rarity 2 uses material 2 normally
        // and material 7 in prismatic mode, so each prismatic material sits five slots after its
        // normal counterpart.
        mats[0] = perksRaritiesMats[perk.Rarity + (RiftMng.Instance.CurrentRift.PrismaticMode ? 5 : 0)];
        perkRenderer.materials = mats;

        // Text Styling
        if(perk.ID == (int)RiftConfig.PERK_TYPE.LD_PATH) {
            // Path perks show only their affect label, with no sign or value. With the
            // paths-rarity leader bonus, the sprite is swapped and GetPerkAffect returns the
            // secret-way text, so both branches can share the same label call.
            if (RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility != null && RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility.Affects == RiftConfig.BONUS_AFFECTS.PATHS_RARITY) {
                perkSprite.sprite = alternativeArcadeSprite;
                perkText.GetComponent<Translatable>().X_Start(GetPerkAffect()).Translate();
            }
            else {
                perkText.GetComponent<Translatable>().X_Start(GetPerkAffect()).Translate();
            }
        }
        else if(perk.ID == (int)RiftConfig.PERK_TYPE.OCULUS_PATH) {
            // Oculus path perks likewise show just their label, from GetPerkAffect.
            perkText.GetComponent<Translatable>().X_Start(GetPerkAffect()).Translate();
        }
        else {
            // Joins sign, value, affect and position with spaces. For example, LIVES_DOWN with
            // Value 3 gives "-3 Opp. Health points " with an empty position, and EVO with Value 2
            // gives "+2 Stars to a card". In prismatic mode PrismaticValue replaces Value.
            perkText.GetComponent<Translatable>().X_Start(GetPerkPlusMinus()).X_Add(RiftMng.Instance.CurrentRift.PrismaticMode ? perk.PrismaticValue.ToString() : perk.Value.ToString()).X_Add(" ").X_Add(GetPerkAffect()).X_Add(" ").X_Add(GetPerkAffectPosition()).Translate();
        }
    }
    /// <summary>
    /// Maps the perk ID to its affect name. Power-up perks return a TextMeshPro sprite tag instead
    /// of words, and any ID not listed falls through to the unknown label.
    /// </summary>
    private string GetPerkAffect() {
        switch ((RiftConfig.PERK_TYPE)perk.ID) {
            case RiftConfig.PERK_TYPE.UNKNOWN: return T._("Unknown Perk");
            case RiftConfig.PERK_TYPE.REWARD: return T._("Dimensional shards");
            case RiftConfig.PERK_TYPE.EVO: return T._("Stars");
            case RiftConfig.PERK_TYPE.EVO_RANDOM: return T._("Stars");
            case RiftConfig.PERK_TYPE.POWER_UP: return "<sprite name=\"pillz\">";
            case RiftConfig.PERK_TYPE.POWER_UP_RANDOM: return "<sprite name=\"pillz\">";
            case RiftConfig.PERK_TYPE.LIVES_UP: return T._("Health points");
            case RiftConfig.PERK_TYPE.LIVES_DOWN: return T._("Opp. Health points");
            case RiftConfig.PERK_TYPE.MAX_LIVES_UP: return T._("Max. health points");
            case RiftConfig.PERK_TYPE.SHIELD_UP: return T._("Shield points");
            case RiftConfig.PERK_TYPE.LD_PATH:
                // Uses the same leader-bonus test as Refresh and PlayPerkSound. Changing the
                // condition in one place without the others would mismatch text, sprite and sound.
                if(RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility != null && RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility.Affects == RiftConfig.BONUS_AFFECTS.PATHS_RARITY)
                    return T._("Arcade's secret way");
                else
                    return T._("Arcade's way");
            case RiftConfig.PERK_TYPE.OCULUS_PATH:
                return T._("Into the shadows");
        }
        return T._("Unknown Perk");
    }
    /// <summary>
    /// Only the EVO and POWER_UP variants name a target. OCULUS_PATH and unlisted IDs reach the
    /// final empty string.
    /// </summary>
    private string GetPerkAffectPosition() {
        switch ((RiftConfig.PERK_TYPE)perk.ID) {
            case RiftConfig.PERK_TYPE.UNKNOWN: return "";
            case RiftConfig.PERK_TYPE.REWARD: return "";
            case RiftConfig.PERK_TYPE.EVO: return T._("to a card");
            case RiftConfig.PERK_TYPE.EVO_RANDOM: return T._("randomly spread");
            case RiftConfig.PERK_TYPE.POWER_UP: return T._("to a card");
            case RiftConfig.PERK_TYPE.POWER_UP_RANDOM: return T._("randomly spread");
            case RiftConfig.PERK_TYPE.LIVES_UP: return "";
            case RiftConfig.PERK_TYPE.LIVES_DOWN: return "";
            case RiftConfig.PERK_TYPE.MAX_LIVES_UP: return "";
            case RiftConfig.PERK_TYPE.SHIELD_UP: return "";
            case RiftConfig.PERK_TYPE.LD_PATH: return "";
        }
        return "";
    }
    /// <summary>
    /// LIVES_DOWN is the only perk shown with a minus. Unlisted IDs default to plus.
    /// </summary>
    private string GetPerkPlusMinus() {
        switch ((RiftConfig.PERK_TYPE)perk.ID) {
            case RiftConfig.PERK_TYPE.UNKNOWN: return "+";
            case RiftConfig.PERK_TYPE.REWARD: return "+";
            case RiftConfig.PERK_TYPE.EVO: return "+";
            case RiftConfig.PERK_TYPE.EVO_RANDOM: return "+";
            case RiftConfig.PERK_TYPE.POWER_UP: return "+";
            case RiftConfig.PERK_TYPE.POWER_UP_RANDOM: return "+";
            case RiftConfig.PERK_TYPE.LIVES_UP: return "+";
            case RiftConfig.PERK_TYPE.LIVES_DOWN: return "-";
            case RiftConfig.PERK_TYPE.MAX_LIVES_UP: return "+";
            case RiftConfig.PERK_TYPE.SHIELD_UP: return "+";
            case RiftConfig.PERK_TYPE.LD_PATH: return "";
        }
        return "+";
    }
    /// <summary>
    /// UNKNOWN, OCULUS_PATH and unlisted IDs play no sound. LD_PATH picks between two sounds with
    /// the same leader-bonus test used for its text.
    /// </summary>
    public void PlayPerkSound() {
        switch ((RiftConfig.PERK_TYPE)perk.ID) {
            case RiftConfig.PERK_TYPE.REWARD:
                SoundMng.Instance.PlaySFX("rift_perk_reward_up");
                break;
            case RiftConfig.PERK_TYPE.EVO:
                SoundMng.Instance.PlaySFX("rift_perk_evolve");
                break;
            case RiftConfig.PERK_TYPE.EVO_RANDOM:
                SoundMng.Instance.PlaySFX("rift_perk_evolve");
                break;
            case RiftConfig.PERK_TYPE.POWER_UP:
                SoundMng.Instance.PlaySFX("rift_perk_power_up");
                break;
            case RiftConfig.PERK_TYPE.POWER_UP_RANDOM:
                SoundMng.Instance.PlaySFX("rift_perk_power_up");
                break;
            case RiftConfig.PERK_TYPE.LIVES_UP:
                SoundMng.Instance.PlaySFX("rift_perk_hp_heal");
                break;
            case RiftConfig.PERK_TYPE.LIVES_DOWN:
                SoundMng.Instance.PlaySFX("rift_perk_hp_down");
                break;
            case RiftConfig.PERK_TYPE.MAX_LIVES_UP:
                SoundMng.Instance.PlaySFX("rift_perk_hp_up");
                break;
            case RiftConfig.PERK_TYPE.SHIELD_UP:
                SoundMng.Instance.PlaySFX("rift_perk_shield_up");
                break;
            case RiftConfig.PERK_TYPE.LD_PATH:
                if (RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility != null && RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility.Affects == RiftConfig.BONUS_AFFECTS.PATHS_RARITY)
                    SoundMng.Instance.PlaySFX("rift_perk_arcade");
                else
                    SoundMng.Instance.PlaySFX("rift_perk_ld");
                break;
        }
    }
    #endregion
    #region CLICKS
    /// <summary>
    /// Opponent perks are display-only. Clicks on the player's perks go to RiftScene with this
    /// instance.
    /// </summary>
    public void OnClick() {
        if (this.isOpponentPerk)
            return;

        RiftScene.Instance.OnPerkClicked(this);
    }
    /// <summary>
    /// Lifts the first child to z -1 over 0.15 s. GetChild(0) assumes the visual sits in a first
    /// child.
    /// </summary>
    public void OnHover() {
        if (isAnimating)
            return;

        if (hoverTweenID > -1) {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        hoverTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, -1f), 0.15f).setEase(LeanTweenType.easeOutQuad).uniqueId;
    }
    public void OnUnhover() {
        if (isAnimating)
            return;

        if (hoverTweenID > -1) {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        // Returns the child to its resting local origin over 0.15 s.
        hoverTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, 0f), 0.15f).setEase(LeanTweenType.easeInQuad).uniqueId;
    }
    /// <summary>
    /// isAnimating is set before tweening, so hover events are ignored until OnDeselect's tween
    /// completes.
    /// </summary>
    public void OnSelect() {
        this.isAnimating = true;
        if (hoverTweenID > -1) {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        if (selectTweenID > -1) {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }
        // Moves to z -4, further forward than the hover offset of -1, so the selected perk stands
        // out from the hovered ones.
        selectTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, -4f), 0.15f).setEase(LeanTweenType.easeOutQuad).uniqueId;
    }
    public void OnDeselect() {
        if (hoverTweenID > -1) {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        if (selectTweenID > -1) {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }
        // The completion callback clears isAnimating only once the child is back at the origin.
        // Cancelling this tween early would leave hover blocked.
        selectTweenID = LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, 0f), 0.15f).setEase(LeanTweenType.easeInQuad).setOnComplete(() => { this.isAnimating = false; }).uniqueId;
    }
    /// <summary>
    /// Nothing here clears isAnimating, so the perk stays unhoverable unless a later OnDeselect or
    /// OnEnterArena completes.
    /// </summary>
    public void OnExitArena() {
        isAnimating = true;
        if (hoverTweenID > -1) {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        if (selectTweenID > -1) {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }

        // A random delay from 0 to 0.5 s spreads out perks leaving together. From the delay, the
        // child sinks to z 1.5 over 0.33 s and shrinks to zero from 0.13 s, ending by 0.33 s.
        // These tweens are not stored in the id fields, so later cancels do not reach them.
        LeanTween.delayedCall(UnityEngine.Random.Range(0f, 0.5f), () => {
            SpawnPortalEffect();
            LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, 1.5f), 0.33f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.delayedCall(0.13f, () => { 
                LeanTween.scale(transform.GetChild(0).gameObject, Vector3.zero, 0.2f); 
            });
        });
    }
    public void OnEnterArena() {
        isAnimating = true;
        if (hoverTweenID > -1) {
            LeanTween.cancel(hoverTweenID);
            hoverTweenID = -1;
        }
        if (selectTweenID > -1) {
            LeanTween.cancel(selectTweenID);
            selectTweenID = -1;
        }
        // Before the delay, the child is placed behind the portal at z 1.5, at zero scale and
        // tipped -90° on X, so it stays hidden until it emerges.
        transform.GetChild(0).localPosition = new Vector3(0f, 0f, 1.5f);
        transform.GetChild(0).localScale = new Vector3(0f, 0f, 0f);
        transform.GetChild(0).localRotation = Quaternion.Euler(new Vector3(-90f, 0f, 0f));

        // Timeline after the random delay d: the portal spawns, and 0.2 s later the child grows to
        // full size while rising to z -10 over 0.5 s. It then straightens and settles back at the
        // origin over 0.75 s, so isAnimating clears at about d + 1.45 s.
        LeanTween.delayedCall(UnityEngine.Random.Range(0f, 0.5f), () => {
            SpawnPortalEffect();
            LeanTween.delayedCall(0.2f, () => {
                LeanTween.scale(transform.GetChild(0).gameObject, Vector3.one, 0.2f);
                LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, -10f), 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
                    LeanTween.rotateLocal(transform.GetChild(0).gameObject, Vector3.zero, 0.2f);
                    LeanTween.moveLocal(transform.GetChild(0).gameObject, new Vector3(0f, 0f, 0f), 0.75f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() => { isAnimating = false; });
                });
            });
        });
    }
    /// <summary>
    /// Creates a portal effect as a child of this perk and destroys it after one second.
    /// </summary>
    private void SpawnPortalEffect() {
        GameObject pE;

        if(isOpponentPerk) {
            SoundMng.Instance.PlaySFX("rift_vortex_opponent");
            pE = Instantiate(opponentPortalEffectPrefab, transform, false);
        }
        else {
            SoundMng.Instance.PlaySFX("rift_vortex");
            // Legendary and collector perks share the larger portal effect. Every other rarity
            // uses the regular one.
            switch ((RiftConfig.PERK_RARITY)perk.Rarity) {
                case RiftConfig.PERK_RARITY.LEGENDARY:
                case RiftConfig.PERK_RARITY.COLLECTOR:
                    pE = Instantiate(legendaryPortalEffectPrefab, transform, false);
                    break;
                default: pE = Instantiate(portalEffectPrefab, transform, false); break;
            }
        }

        // Places the effect 1.5 units below the perk's origin in local space, because it was
        // instantiated without keeping world position.
        pE.transform.localPosition = new Vector3(0f, -1.5f, 0f);
        LeanTween.delayedCall(1f, () => { Destroy(pE); });
    }
    #endregion
}

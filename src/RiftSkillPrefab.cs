/*
 * Shows one node of the rift skill tree: the icon is dimmed until unlocked, and a lightning effect
 * plays while the skill can be unlocked but is not yet. SetSkill stores the skill and both flags,
 * then Refresh redraws. A click scrolls the parent ScrollRect to this node and opens
 * SkillPopupView with OnUnlockClick as its unlock callback. That callback asks RiftMng to unlock
 * the skill, reloads the rift player and refreshes the home screen's skill list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// // RIFT SKILL IN TREE
/// </summary>
public class RiftSkillPrefab : MonoBehaviour {
    #region VARIABLES
    [Header("ID (Important, skill with same ID will be set")]
    [SerializeField] private int skillID = 0;

    [Header("Elements")]
    [SerializeField] private Image skillImg;
    [SerializeField] private Image priceImg;

    [Header("More Infos Zone")]
    [SerializeField] private GameObject moreInfosGroup;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descText;

    [Header("Sprites")]
    [SerializeField] private Sprite redLock;
    [SerializeField] private Sprite greenLock;
    [SerializeField] private Sprite unlockedIcon;
    [SerializeField] private Sprite grayBtn;
    [SerializeField] private Sprite yellowBtn;

    [Header("FXs")]
    [SerializeField] private GameObject lightningFX;

    private RiftSkill skill;
    private bool isUnlocked = false;
    private bool isUnlockable = false;
    #endregion
    #region GETTERS
    public int SkillID { get { return skillID; } }
    public RiftSkill Skill { get { return skill; } }
    public bool IsUnlocked { get { return isUnlocked; } }
    #endregion
    #region SETTERS
    public void SetSkill(RiftSkill rS, bool unlocked, bool unlockable) {
        skill = rS;
        isUnlocked = unlocked;
        isUnlockable = unlockable;
        Refresh();
    }
    #endregion
    #region VIEW MANAGEMENT
    private void Refresh() {
        // Locked icons are tinted near-black at 0.1 brightness instead of being hidden.
        skillImg.color = isUnlocked ? Color.white : new Color(0.1f, 0.1f, 0.1f, 1f);
        skillImg.sprite = RiftConfig.GetSkillIcon(skill);
        // Lightning stays on only for skills that are unlockable and still locked.
        lightningFX.SetActive(isUnlockable && !IsUnlocked);
    }
    #endregion
    #region CLICKS
    public void OnClick() {
        // Passes no completion action, so the popup opens at once while the scroll is still
        // running.
        MoveViewToSkill(null);
        SkillPopupView.Instance.Show(skill, OnUnlockClick, isUnlocked, isUnlockable);
    }
    /// <summary>
    /// Three cases. An unlockable locked skill is unlocked, then the player and the home skill list
    /// are reloaded. A locked skill whose parent is already unlocked, but which is not unlockable,
    /// gets the not-enough-points popup. Anything else, including an already unlocked skill, does
    /// nothing.
    /// </summary>
    public void OnUnlockClick() {
        if (!isUnlocked && isUnlockable)
            RiftMng.Instance.UnlockSkill(skill.ID, () => RiftMng.Instance.GetRiftPlayer(() => { if(HomeScene.Instance != null) HomeScene.Instance.RiftView.RefreshSkills(); }));
        else if(RiftMng.Instance.RiftPlayer.UnlockedSkillsIDs.Contains(skill.ParentID) && !isUnlocked)
            GenericPopupView.Instance.Show(T._("Wait a minute"), T._("You don't have enough skill points to unlock this skill"));
    }
    #endregion
    #region FXS
    /// <summary>
    /// Acts only when the effect is inactive, so the steady lightning Refresh turns on for
    /// unlockable skills is not switched off after a second.
    /// </summary>
    public void ShowLightingEffect() {
        if(!lightningFX.activeSelf) {
            LeanTween.cancel(lightningFX);
            lightningFX.SetActive(true);
            LeanTween.delayedCall(lightningFX, 1f, () => lightningFX.SetActive(false));
        }
    }
    #endregion
    #region HELPER
    /// <summary>
    /// // Scroll to this skill
    /// </summary>
    private void MoveViewToSkill(Action onComplete) {
        // Requires a ScrollRect above this node; GetComponentInParent finds it and its content is
        // what gets moved.
        GameObject prefabsContainer = GetComponentInParent<ScrollRect>().content.gameObject;
        Vector2 startContentPos = prefabsContainer.transform.localPosition;
        Vector2 endContentPos = AcuteUtils.GetContentSnapPosTo(GetComponentInParent<ScrollRect>(), GetComponent<RectTransform>());

        LeanTween.cancel(prefabsContainer);
        // Uses a 0.01 s duration when already in place so the completion still fires. onComplete
        // then runs after a further 0.01 s. Tweens are tied to the container, so the cancel above
        // stops any earlier scroll.
        LeanTween.value(prefabsContainer, (Vector2 value) => { prefabsContainer.transform.localPosition = value; }, startContentPos, endContentPos, startContentPos == endContentPos ? 0.01f : 0.15f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
            LeanTween.delayedCall(prefabsContainer, 0.01f, () => {
                if (onComplete != null)
                    onComplete();
            });
        });
    }
    #endregion
}

/*
 * Shows a pop-up for one RiftSkill, filling its title, description and icon from RiftConfig. It
 * scales in and out with LeanTween. The unlock callback passed to Show is kept until the next Show
 * and runs from OnUnlock after the hide animation has started.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillPopupView : MonoBehaviour
{
    public static SkillPopupView Instance;

    [Header("Popup")]
    [SerializeField] private GameObject popup;

    [Header("infos")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI contentText;
    [SerializeField] private TextMeshProUGUI unlockText;
    [SerializeField] private Image skillIcon;

    [Header("Buttons")]
    [SerializeField] private Button unlockBtn;

    private System.Action unlockCb;
    private RiftSkill skill;

    public SkillPopupView()
    {
        Instance = this;
    }

    public void Show(RiftSkill s, System.Action onUnlock, bool unlocked, bool unlockable)
    {
        gameObject.SetActive(true);

        // Cancel previous animations
        LeanTween.cancel(popup);

        // Reset visual state
        popup.transform.localScale = Vector3.zero;

        // Animate in
        LeanTween.scale(popup, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);

        unlockCb = onUnlock;
        skill = s;

        titleText.text = RiftConfig.GetSkillTitle(skill);
        contentText.text = RiftConfig.GetSkillDescription(skill);
        skillIcon.sprite = RiftConfig.GetSkillIcon(skill);
        unlockText.gameObject.SetActive(!unlocked);
        // The button can be pressed only for a skill that is still locked and that the caller
        // marks as unlockable.
        unlockBtn.interactable = !unlocked && unlockable;

        if (unlocked)
            unlockBtn.GetComponentInChildren<TextMeshProUGUI>().GetComponent<Translatable>().T_Start("Unlocked").Translate();
        else
            unlockBtn.GetComponentInChildren<TextMeshProUGUI>().GetComponent<Translatable>().T_Start("Unlock").Translate();
    }

    public void Hide()
    {
        // Cancel previous animations
        LeanTween.cancel(popup);

        LeanTween.scale(popup, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
            gameObject.SetActive(false);
        });
    }

    public void OnBack()
    {
        Hide();
    }

    public void OnUnlock()
    {
        if (unlockCb != null)
        {
            // The hide starts before the callback runs, so the callback can open other UI while
            // this pop-up scales out.
            OnBack();

            unlockCb();
        }
        else
        {
            OnBack();
        }
    }
}

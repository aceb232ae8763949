using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Handles the hovering effect for a button.
/// </summary>
public class HomeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler  {

    // Tweens
    int alphaTweenID = -1, moveTextID = -1;
    Image bgImg;
    TextMeshProUGUI childText;

    /// <summary>
    /// Initialization
    /// </summary>
    protected void OnEnable() {
        // References are fetched on every enable, before any pointer event can use them.
        bgImg = GetComponent<Image>();
        childText = GetComponentInChildren<TextMeshProUGUI>();
    }

    /// <summary>
    /// Reset
    /// </summary>
    protected void OnDisable() {
        // Leaving an unhovered state means a re-enabled button does not stay highlighted.
        UnhoverEffect();
    }

    /// <summary>
    /// Hover
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        HoverEffect();
    }

    /// <summary>
    /// Unhover
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) {
        UnhoverEffect();
    }

    /// <summary>
    /// Hovering visual effect.
    /// </summary>
    private void HoverEffect() {

        // Running tweens are cancelled first so hover and unhover never fight over the same
        // properties.
        CancelTweens();

        // Over 0.2 seconds the background fades to 0.75 alpha and the text slides to x = 50.
        alphaTweenID = LeanTween.alpha(bgImg.rectTransform, 0.75f, 0.2f).setOnComplete(() => {
            alphaTweenID = -1;
        }).uniqueId;

        moveTextID = LeanTween.moveLocalX(childText.gameObject, 50f, 0.2f).setOnComplete(() => {
            moveTextID = -1;
        }).uniqueId;
    }

    /// <summary>
    /// Unhovering visual effect.
    /// </summary>
    private void UnhoverEffect() {

        CancelTweens();

        // This returns to 0 alpha and x = 0, the resting state.
        alphaTweenID = LeanTween.alpha(bgImg.rectTransform, 0f, 0.2f).setOnComplete(() => {
            alphaTweenID = -1;
        }).uniqueId;

        moveTextID = LeanTween.moveLocalX(childText.gameObject, 0f, 0.2f).setOnComplete(() => {
            moveTextID = -1;
        }).uniqueId;
    }

    /// <summary>
    /// Cancels any running tweens.
    /// </summary>
    private void CancelTweens() {
        // The IDs are not reset here because both are reassigned right after every call.
        if (alphaTweenID != -1) {
            LeanTween.cancel(alphaTweenID);
        }

        if (moveTextID != -1) {
            LeanTween.cancel(moveTextID);
        }
    }
}

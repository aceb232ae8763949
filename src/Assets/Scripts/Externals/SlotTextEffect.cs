/*
 * Rolls new text in like a slot reel. The new string is put on a line above the old one, and the
 * top margin is tweened from minTopPadding to maxTopPadding. At the end only the new text remains
 * and the margin is cleared.
 */
using UnityEngine;
using TMPro;

public class SlotTextEffect : MonoBehaviour
{
    #region Variables
    [Header("Text")]
    [SerializeField] private TextMeshProUGUI slotText;

    [Header("Parameters")]
    [SerializeField] private float minTopPadding;
    [SerializeField] private float maxTopPadding;
    [SerializeField] private float duration;

    private string oldText;
    #endregion

    #region Public
    public void SetText(string text)
    {
        // Repeating the current text does nothing, and a null text throws here.
        if (text.Equals(oldText))
            return;
        oldText = text;

        LeanTween.cancel(gameObject);

        slotText.text = text + "\n" + slotText.text;

        Vector4 margin = new Vector4(0, minTopPadding, 0, 0);
        LeanTween.value(gameObject, (float value) =>
        {
            margin.y = value;
            slotText.margin = margin;
        }, minTopPadding, maxTopPadding, duration).setOnComplete(() =>
        {
            slotText.margin = Vector4.zero;
            slotText.text = text;
        });
    }
    #endregion
}

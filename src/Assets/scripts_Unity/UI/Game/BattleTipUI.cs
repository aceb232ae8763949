/*
 * Scales a tip popup in and out with LeanTween and fills it with a localized hint naming a round
 * and a pillz cost, with an optional fury note. Show and Hide share tweenID, so each one cancels
 * the other's running scale tween before starting its own.
 */
using TMPro;
using UnityEngine;

public class BattleTipUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro tipText;

    /// <summary>
    /// Unique id of the running scale tween, or -1 when none is running; each tween's completion
    /// callback resets it to -1.
    /// </summary>
    private int tweenID = -1;

    public void Show (int round, int pillz, bool fury)
    {
        // A scale tween that is still running is cancelled first, so two tweens never drive the
        // scale at once.
        if (tweenID != -1) {
            SoundMng.Instance.PlaySFX ("teambattles_tip");
            LeanTween.cancel (tweenID);
            tweenID = -1;
        }

        tweenID = LeanTween.scale (gameObject, Vector3.one * 2f, 0.33f).
                            setEase (LeanTweenType.easeOutBack).
                            setOnComplete (() => {
            tweenID = -1;
        }).uniqueId;

        // The round is wrapped in font, size and orange color rich-text tags, and the pillz count
        // is followed by a sprite tag.
        string targetString = T._(
			"Play me on round {0} with {1}",
			"<font=\"Hauser\"><size=4><color=orange>" + round.ToString () + "</color></size></font>",
			pillz.ToString () + "<sprite name=pillz>"
        );
		// The fury clause is appended after a space, with red color tags passed in around the
		// word.
		if (fury) {
			targetString += " ";
			targetString += T._("and {0}fury{1}", "<color=red>", "</color>");
		}

        tipText.text = targetString;
    }

    public void Hide ()
    {
        if (tweenID != -1) {
            LeanTween.cancel (tweenID);
            tweenID = -1;
        }

        tweenID = LeanTween.scale (gameObject, Vector3.zero, 0.33f).
                            setEase (LeanTweenType.easeInBack).
                            setOnComplete (() => {
            tweenID = -1;
        }).uniqueId;
    }

    public void OnClick()
    {
        Hide();
    }
}

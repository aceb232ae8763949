/*
 * Plays the zoom-and-fade titles for the start of a fight and for a won or lost round, then calls
 * the caller's callback. ShouldShowTransition remembers the rift step it last animated, so a
 * repeated request for the same step skips the animation and calls the callback at once. That
 * remembered step is reset to NO_RUN when an animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TransitionTitlesInRiftUI : MonoBehaviour {

	//-----------------------------------------
	// Reference
	//-----------------------------------------
	
	[SerializeField] public TextMeshProUGUI fightTransitionText;
	[SerializeField] private TextMeshProUGUI winTransitionText;
	[SerializeField] private TextMeshProUGUI lostTransitionText;

	//-----------------------------------------
	// Public methods
	//-----------------------------------------

	public void ShowFightTransition(System.Action onTransitionFinished) {
		if (!ShouldShowTransition(onTransitionFinished)) {
			return;
		}
		ShowTransition(fightTransitionText, onTransitionFinished, true, 0.25f, 1f);
	}

	public void ShowWinTransition(int damages, System.Action onTransitionFinished) {
		if (!ShouldShowTransition(onTransitionFinished)) {
			return;
		}
		// The damage figure is appended after the translated word; in English, 12 gives "WIN 12".
		winTransitionText.text = T._("WIN") + " " + damages.ToString();
		ShowTransition(winTransitionText, onTransitionFinished, false, 0f, 1f);
	}

	public void ShowLostTransition(int damages, System.Action onTransitionFinished) {
		if (!ShouldShowTransition(onTransitionFinished)) {
			return;
		}
		lostTransitionText.text = T._("LOST") + " " + damages.ToString();
		ShowTransition(lostTransitionText, onTransitionFinished, false, 0f, 1f);
	}

	private bool ShouldShowTransition(System.Action onTransitionFinished) {
		// The callback runs even when the title is skipped, so callers continue the same way in
		// both cases.
		if (RiftMng.Instance.CurrentRift.Step == currentStep) {
			if (onTransitionFinished != null) {
				onTransitionFinished();
			}
			return false;
		}
		currentStep = RiftMng.Instance.CurrentRift.Step;
		return true;
	}

	private void ShowTransition(TextMeshProUGUI transition, System.Action onTransitionFinished, bool newRoundSound = false, float showDelay = 0.25f, float showDuration = 1f) {
		// The x position is 62.5 or 190, half of the 125 or 380 panel widths set by
		// StageInRiftUI.FoldUnfold; scale 0 and alpha 1 undo whatever a previous run left behind.
		transition.transform.localPosition = new Vector3(RiftScene.Instance.IsInfosPanelSmall() ? 62.5f : 190f, 50, 0);
		transition.transform.localScale = Vector3.zero;
		transition.alpha = 1f;
		transition.gameObject.SetActive(true);
		// Timeline: wait showDelay, then grow from 0 to 10 in 0.3 s. After a further 0.25 s the
		// title fades out over 0.3 s while growing to 50 over 0.3 s. Only when that last scale
		// ends is it hidden and the callback run.
		LeanTween.delayedCall(showDelay, delegate() {
			LeanTween.scale(transition.gameObject, Vector3.one * 10f, 0.3f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate() {
				if (newRoundSound) {
					SoundMng.Instance.PlaySFX("new_round_*", 1f);
				}
				TweenUtils.AlphaText(transition, 0f, 0.3f).setDelay(0.25f);
				LeanTween.scale(transition.gameObject, Vector3.one * 50f, 0.3f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate() {
					transition.gameObject.SetActive(false);
					if (onTransitionFinished != null) {
						onTransitionFinished();
					}
					currentStep = RiftConfig.STEP.NO_RUN;
				}).setDelay(0.25f);
			});
		});
	}

	/// <summary>
	/// Rift step of the transition in progress or last shown; set back to NO_RUN after each
	/// completed animation.
	/// </summary>
	private RiftConfig.STEP currentStep;
}

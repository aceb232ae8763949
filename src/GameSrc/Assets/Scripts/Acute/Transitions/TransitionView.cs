/*
 * Covers screen changes with LeanTween overlays. The plain overlay fades a full-screen image to
 * opaque in 0.1 s, runs the callback while the screen is covered, then fades out and deactivates
 * the image. The stylized overlay widens a soft-mask rect from 0 to 10000 in 0.33 s, then calls
 * back. Unless told to stay, it then runs CloseStylizedTransition, which inverts the mask and
 * widens it again so the view opens back up. tweenID holds the latest tween so CancelTransition
 * can stop it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SoftMasking;

public class TransitionView : MonoBehaviour
{
	public static TransitionView Instance;
	[SerializeField] Image transitionImg;

	[SerializeField] GameObject stylizedTransitionGroup;
	[SerializeField] RectTransform maskTransform;
	[SerializeField] SoftMask transitionMask;
	/// <summary>
	/// -1 means no tween to cancel. Only ShowTransition's fade-in resets it afterwards.
	/// </summary>
	int tweenID = -1;

	public TransitionView()
    {
		Instance = this;
	}

	public void ShowTransition(Action onTransitionDone = null)
	{
		transitionImg.gameObject.SetActive(true);
		transitionImg.color = new Color(0, 0, 0, 0);
		tweenID = LeanTween.alpha(transitionImg.rectTransform, 1, .1f).setOnComplete(() =>
		{
			tweenID = -1;
			onTransitionDone?.Invoke();
			// The fade-out id is not stored, so CancelTransition cannot stop it.
			LeanTween.alpha(transitionImg.rectTransform, 0, .1f).setOnComplete(() =>
			{
				transitionImg.gameObject.SetActive(false);
			});
		}).uniqueId;
	}


	public void CancelTransition()
	{
		if (tweenID != -1)
		{
			LeanTween.cancel(tweenID);
			tweenID = -1;
		}
	}

	public void ShowStylizedTransition(GameObject caller, Action onTransitionDone, bool dontClose = false)
	{
		stylizedTransitionGroup.SetActive(true);
		transitionMask.invertMask = false;
		transitionMask.invertOutsides = false;
		// Starting at zero width makes the masked area grow from nothing.
		maskTransform.sizeDelta = new Vector2(0, 0);
		tweenID = LeanTween.value(maskTransform.gameObject, (value) =>
		{
			maskTransform.sizeDelta = new Vector2(value, maskTransform.sizeDelta.y);
		}, 0, 10000, .33f)
		.setOnComplete(() =>
		{
			// A destroyed Unity object compares equal to null, so the callback is skipped when the
			// caller is gone.
			if (caller != null) 
				onTransitionDone?.Invoke();
			if (!dontClose)
				CloseStylizedTransition();  
		}).uniqueId;
	}

	public void CloseStylizedTransition()
    {
		// Inverting the mask makes the same widening motion uncover the screen instead of covering
		// it.
		transitionMask.invertMask = true;
		transitionMask.invertOutsides = true;
		maskTransform.sizeDelta = new Vector2(0, maskTransform.sizeDelta.y);
		tweenID = LeanTween.value(maskTransform.gameObject, (value) =>
		{
			maskTransform.sizeDelta = new Vector2(value, maskTransform.sizeDelta.y);
		}, 0, 10000, .33f)
		.setOnComplete(() =>
		{
			stylizedTransitionGroup.SetActive(false);
		}).uniqueId;
	}

}

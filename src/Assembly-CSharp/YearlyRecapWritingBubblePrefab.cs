/*
 * Animates three typing-indicator dots while the object is active: each one pulses between scale
 * 0.75 and 1.33 over 0.6 s, staggered by 0.2 s, and OnDisable cancels the tweens.
 */
using UnityEngine;

public class YearlyRecapWritingBubblePrefab : MonoBehaviour
{
	[SerializeField] private GameObject[] dots = null;

	public void OnEnable()
	{
		// The scales are reset and old tweens cancelled first, so re-enabling does not stack
		// tweens or start mid-pulse; the array needs at least three dots.
		dots[0].transform.localScale = Vector3.one * 0.75f;
		dots[1].transform.localScale = Vector3.one * 0.75f;
		dots[2].transform.localScale = Vector3.one * 0.75f;

		LeanTween.cancel(dots[0]);
		LeanTween.cancel(dots[1]);
		LeanTween.cancel(dots[2]);

		LeanTween.scale(dots[0], Vector3.one * 1.33f, 0.6f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong();
		LeanTween.scale(dots[1], Vector3.one * 1.33f, 0.6f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong().setDelay(0.2f);
		LeanTween.scale(dots[2], Vector3.one * 1.33f, 0.6f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong().setDelay(0.4f);
	}

	public void OnDisable()
	{
		LeanTween.cancel(dots[0]);
		LeanTween.cancel(dots[1]);
		LeanTween.cancel(dots[2]);
	}
}

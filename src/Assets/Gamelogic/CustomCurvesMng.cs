using UnityEngine;

/// <summary>
/// Holds the custom easing curves shared by the battle animations.
/// </summary>
public class CustomCurvesMng : MonoBehaviour
{
	public static CustomCurvesMng Instance = null;

	// Fast start, slowed-down middle, fast end (card reveal / zoom)
	[SerializeField]
	private AnimationCurve slowmo = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 0.45f), new Keyframe(0.75f, 0.55f), new Keyframe(1f, 1f));
	// Quick slide that settles softly (cards entering the board)
	[SerializeField]
	private AnimationCurve cardSlide = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.6f, 0.95f), new Keyframe(1f, 1f));

	public AnimationCurve Slowmo { get { return slowmo; } }
	public AnimationCurve CardSlide { get { return cardSlide; } }

	public CustomCurvesMng()
	{
		Instance = this;
	}
}

using UnityEngine;

/// <summary>
/// Bounce the gameObject where this script is attached from startSize to targetSize.
/// </summary>
public class BounceThis : MonoBehaviour
{
    /// <summary>
    /// Initizalizes the scale size to startSize and bounces
    /// </summary>
    protected void OnEnable() {
        
        // A tween left from a previous activation is cancelled so two bounce chains never run at
        // once.
        transform.localScale = startSize;
        if (tweenID != -1) {
            LeanTween.cancel(tweenID, false);
            tweenID = -1;
        }

        Bounce();
    }

    /// <summary>
    /// Bounces from startSize to targetSize
    /// </summary>
    /// <param name="iteration">From 0 to bouncesNumber, the iteration onto which we refer to (bonuded towards bouncesBeforeDelay)</param>
    private void Bounce(int iteration = 0) {

        // The chain stops on its own once the object is deactivated.
        if (!gameObject.activeSelf) {
            return;
        }

        // Each bounce is 0.5 seconds up and 0.5 seconds down. tweenID always holds the stage
        // currently running, so a single cancel stops the whole chain.
        tweenID = LeanTween.scale(gameObject, targetSize, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
            tweenID = LeanTween.scale(gameObject, startSize, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
                // Iterations 0 to bouncesBeforeDelay each bounce. With the default of 3, that is
                // four bounces, then the delay, then it restarts from 0.
                if (iteration >= bouncesBeforeDelay) {

                    tweenID = LeanTween.delayedCall(delay, () => {
                        Bounce();
                    }).uniqueId;
                } else {
                    Bounce(iteration + 1);
                }
            }).uniqueId;
        }).uniqueId;
    }

    /// <summary>
    /// Resets the scale size to startSize
    /// </summary>
    protected void OnDisable() {
        // Cancelling first stops a completing tween from rescaling the object after the reset
        // below.
        if (tweenID != -1) {
            LeanTween.cancel(tweenID, false);
            tweenID = -1;
        }
        transform.localScale = startSize;
    }

    [SerializeField]
    private Vector3 startSize = Vector3.one;

    [SerializeField]
    private Vector3 targetSize;

    /// <summary>
    /// The delay between each bounces block.
    /// </summary>
    [SerializeField]
    private float delay;

    /// <summary>
    /// The number of bounce between each delay / bounces block.
    /// </summary>
    [SerializeField]
    private int bouncesBeforeDelay = 3;

    /// <summary>
    /// -1 means no tween is running.
    /// </summary>
    private int tweenID = -1;
}

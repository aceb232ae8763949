using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FloatingObject : MonoBehaviour {

    public bool ShouldAnimate { get { return shouldAnimate; } }
    public Vector3 BasePos { get { return basePos; } set { basePos = value; } }

    [SerializeField]
    private float magnitude = 0.1f;

    private int tweenID = -1;
    private bool shouldAnimate = false;
    private Vector3 basePos;
    private bool isInit = false;
    private Coroutine animateCr = null;


    /// <summary>
    /// Stopping animation.
    /// </summary>
    private void OnDisable() {
        // Deactivation snaps the object back to basePos.
        StopAnimation();
    }

    /// <summary>
    /// Starts animating the object.
    /// </summary>
    public void StartAnimation() {

        // basePos is captured only on the first start, so every stop restores that same point
        // unless BasePos is set.
        if(!isInit) {
            basePos = transform.localPosition;
            isInit = true;
        }

        // This guard stops a second coroutine from starting alongside the first.
        if(shouldAnimate) {
            // Already animating
            return;
        }

        shouldAnimate = true;

        Coroutines.SecureStart(Animate(), ref animateCr);
    }

    /// <summary>
    /// Stops animating the object, and back it to its original position.
    /// </summary>
    public void StopAnimation() {

        if(!shouldAnimate) {
            // Already stopped
            return;
        }

        shouldAnimate = false;

        Coroutines.SecureStop(ref animateCr);

        // The running move tween is cancelled before the snap so it cannot pull the object away
        // from basePos afterwards.
        if (tweenID > -1) {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }

        transform.localPosition = basePos;
    }

    /// <summary>
    /// Animates the game object.
    /// </summary>
    /// <returns>The animation coroutine.</returns>
    private IEnumerator Animate() {

        // Each step heads for a random point within magnitude of basePos over 1.5 to 2.5 seconds.
        // It waits that same time, so moves never overlap.
        while (gameObject.activeSelf && shouldAnimate) {
            Vector3 randomVector = Random.insideUnitSphere * magnitude;
            float randomTime = Random.Range(1.5f, 2.5f);

            tweenID = LeanTween.moveLocal(gameObject, basePos + randomVector, randomTime).setEase(LeanTweenType.easeInOutQuad).uniqueId;

            // Waiting for the random amount of time before being able to move again
            yield return new WaitForSeconds(randomTime);
        }
    }
}

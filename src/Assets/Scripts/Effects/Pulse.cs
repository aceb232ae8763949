/*
 * Scales the object from baseScale up to finalScale and snaps it back. This happens once per
 * StartPulse call, or repeatedly with a random wait between pulses when shouldRandomlyPulse is
 * set. OnEnable resets the scale and schedules the first wait, and each pulse's completion
 * schedules the next. tweenID holds whichever LeanTween call is pending, so StopTween on disable
 * cancels either the wait or the scale tween.
 */
using UnityEngine;
using System;

public class Pulse : MonoBehaviour
{
    #region Variables
    [SerializeField] private Vector3 baseScale = Vector3.zero;
    [SerializeField] private Vector3 finalScale = Vector3.one;
    [SerializeField] private Vector2 randomPulseTime = new Vector2(3, 5);
    [SerializeField] private float timeToPulse = 0.75f;
    [SerializeField] private bool shouldRandomlyPulse = false;

    private int tweenID = -1;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        transform.localScale = baseScale;

        CheckRandomPulse();
    }

    protected void OnDisable()
    {
        StopTween();
    }
    #endregion

    #region Private
	private void CheckRandomPulse()
    {
        if (shouldRandomlyPulse)
        {
            StopTween();

            // Waits a random time between randomPulseTime.x and .y seconds (3 to 5 with the
            // defaults), then pulses.
            tweenID = LeanTween.delayedCall(UnityEngine.Random.Range(randomPulseTime.x, randomPulseTime.y), () =>
            {
                tweenID = -1;
                StartPulse();
            }).uniqueId;
        }
    }

    private void StopTween()
    {
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }
    }
    #endregion

    #region Public
    public void StartPulse()
    {
        StopTween();

        if (null == this)
            return;

        tweenID = LeanTween.scale(gameObject, finalScale, timeToPulse).setOnComplete(() =>
        {
            tweenID = -1;
            transform.localScale = baseScale;

            CheckRandomPulse();
        }).uniqueId;
    }
    #endregion
}

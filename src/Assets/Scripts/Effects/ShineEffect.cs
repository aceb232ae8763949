/*
 * Loops a shine sweep. Each cycle snaps the object to startPos and startSize, tweens position and
 * scale to the end values over duration, then waits and starts again. The next cycle is scheduled
 * from the move tween's completion. Shine does not run while the object is inactive, so disabling
 * the object ends the loop and OnEnable starts a fresh one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShineEffect : MonoBehaviour
{
    #region Variables
    [SerializeField] private Vector3 startPos = Vector3.zero;
    [SerializeField] private Vector3 endPos = Vector3.zero;
    [SerializeField] private Vector3 startSize = Vector3.zero;
    [SerializeField] private Vector3 endSize = Vector3.zero;
    [SerializeField] private float duration = 0.75f;
    [SerializeField] private float delay = 0.75f;
    [SerializeField] private float randomDelay = 0f;

    private int tweenID = -1;
    private int tweendID2 = -1;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        Shine();
    }

    protected void OnDisable()
    {
        CancelShine();
    }
    #endregion

    #region Private
    private void Shine()
    {
        if (null == this || null == gameObject || !gameObject.activeInHierarchy)
            return;

        transform.localPosition = startPos;
        transform.localScale = startSize;

        CancelShine();

        LeanTween.scale(gameObject, endSize, duration).setOnComplete(() =>
        {
            tweendID2 = -1;
        });

        LeanTween.moveLocal(gameObject, endPos, duration).setOnComplete(() =>
        {
            tweenID = -1;

            // With randomDelay above zero the wait is picked in [delay, delay + randomDelay], e.g.
            // 0.75 to 1.25 seconds; otherwise it is exactly delay.
            LeanTween.delayedCall(randomDelay > 0 ? UnityEngine.Random.Range(delay, delay + randomDelay) : delay, () =>
            {
                Shine();
            });
        });
    }

    private void CancelShine()
    {
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }

        if (tweendID2 != -1)
        {
            LeanTween.cancel(tweendID2);
            tweendID2 = -1;
        }
    }
    #endregion
}

/*
 * Animates the float property _Ink on the third material of cardModel between 7 and 0 with
 * LeanTween. While the object is enabled, the AnimInk loop waits 10 to 20 seconds, tweens the
 * value down to 0 over 2 seconds, holds for 3 to 5 seconds, then tweens it back to 7 over 5
 * seconds, and repeats. Hovering stops that loop and eases from the current value to 0. Unhovering
 * eases back to 7 and restarts the loop. All tweens share tweenID, so each new tween first cancels
 * the running one, and OnDisable stops both the tween and the loop.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ImmortalInk : MonoBehaviour
{
    [SerializeField]
    private Renderer cardModel;
    private Coroutine animInkCr;

    /// <summary>
    /// -1 means no tween is running; every tween's completion callback sets it back to -1, so a
    /// stale ID is never cancelled later.
    /// </summary>
    private int tweenID = -1;

    #region Monobehavior Functions
    public void OnEnable()
    {
        // Resetting to 7 on enable makes the idle loop start from a known value, whatever state
        // the last disable left.
        cardModel.materials[2].SetFloat("_Ink", 7.0f);
        Coroutines.SecureStart(AnimInk(), ref animInkCr);
    }
    #endregion
    #region Public Functions
    public void OnHover()
    {
        // Hover events on an inactive object start no tween and do not touch the coroutine handle.
        if (isActiveAndEnabled)
        {
            Coroutines.SecureStop(ref animInkCr);
            if (tweenID != -1)
            {
                LeanTween.cancel(tweenID);
                tweenID = -1;
            }
            // The tween starts from GetFloat rather than a constant, so hovering in the middle of
            // an automatic tween continues from the value on screen instead of jumping.
            tweenID = LeanTween.value(cardModel.gameObject, (float value) => { cardModel.materials[2].SetFloat("_Ink", value); }, cardModel.materials[2].GetFloat("_Ink"), 0.0f, 1.0f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => { tweenID = -1; }).uniqueId;
        }
    }
    public void OnUnhover()
    {
        if (isActiveAndEnabled)
        {
            if (tweenID != -1)
            {
                LeanTween.cancel(tweenID);
                tweenID = -1;
            }
            tweenID = LeanTween.value(cardModel.gameObject, (float value) => { cardModel.materials[2].SetFloat("_Ink", value); }, cardModel.materials[2].GetFloat("_Ink"), 7.0f, 1.0f).setEase(LeanTweenType.easeInQuart).setOnComplete(() => { tweenID = -1; }).uniqueId;
            // Restarting the loop gives it a fresh 10 to 20 second wait, so the automatic
            // animation never starts right after the pointer leaves.
            Coroutines.SecureStart(AnimInk(), ref animInkCr);
        }
    }
    public void OnDisable()
    {
        Coroutines.SecureStop(ref animInkCr);
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }
    }
    #endregion
    #region Private Functions
    private IEnumerator AnimInk()
    {
        // The condition is only checked after each full cycle, once the final 5 second tween has
        // been started.
        while (gameObject.activeSelf)
        {
            yield return new WaitForSeconds(Random.Range(10.0f, 20.0f));
            if (tweenID != -1)
            {
                LeanTween.cancel(tweenID);
                tweenID = -1;
            }
            // Unlike the hover tweens, this one starts from a fixed 7, so any value left by an
            // earlier tween is overwritten at once.
            tweenID = LeanTween.value(cardModel.gameObject, (float value) => { cardModel.materials[2].SetFloat("_Ink", value); }, 7.0f, 0.0f, 2.0f).setEase(LeanTweenType.easeOutQuad).setOnComplete(()=> { tweenID = -1; }).uniqueId;
            yield return new WaitForSeconds(Random.Range(3.0f, 5.0f));
            if (tweenID != -1)
            {
                LeanTween.cancel(tweenID);
                tweenID = -1;
            }
            tweenID = LeanTween.value(cardModel.gameObject, (float value) => { cardModel.materials[2].SetFloat("_Ink", value); }, 0.0f, 7.0f, 5.0f).setEase(LeanTweenType.easeInQuart).setOnComplete(() => { tweenID = -1; }).uniqueId;
        }
    }
    #endregion
}

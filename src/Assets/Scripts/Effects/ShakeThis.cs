/*
 * Shake runs a timed jitter around the local position captured at the last OnEnable, and returns
 * the object to that position when the time is up.
 */
using UnityEngine;
using System.Collections;

public class ShakeThis : MonoBehaviour
{
    #region Variables
    private Vector2 basePos = Vector2.zero;
    private Coroutine shakeAnimCr = null;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        basePos = transform.localPosition;
    }
    #endregion

    #region Private
    private IEnumerator ShakeAnim(float magnitude, float duration)
    {
        // The step count rounds up: duration 0.5 gives ceil(15.15) = 16 steps of 0.033 seconds.
        int loops = Mathf.CeilToInt(duration / 0.033f);
        for (int i = 0; i < loops; i++)
        {
            // Stops quietly if the object is destroyed mid-shake.
            if (null == this || null == transform)
                yield break;
            transform.localPosition = basePos + Vector2.one * (UnityEngine.Random.insideUnitCircle * magnitude);
            yield return new WaitForSeconds(0.033f);
        }
        transform.localPosition = basePos;
	}
    #endregion

    #region Public
    public void Shake(float magnitude, float duration)
    {
        Coroutines.SecureStart(ShakeAnim(magnitude, duration), ref shakeAnimCr);
    }
    #endregion
}

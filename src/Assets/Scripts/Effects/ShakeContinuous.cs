/*
 * Jitters the object around the local position it had when enabled, taking a new random offset of
 * at most magnitude every 0.033 seconds. A non-negative shakesPerLoop gives bursts of that many
 * steps separated by pause seconds, while a negative value shakes without rest. Disabling stops
 * the coroutine and puts the object back.
 */
using UnityEngine;
using System.Collections;

public class ShakeContinuous : MonoBehaviour
{
    #region Variables
    [SerializeField] private int shakesPerLoop = -1;
    [SerializeField] private float magnitude = .1f;
    [SerializeField] private float pause = 0f;

    private Vector2 basePos = Vector2.zero;
    private Coroutine shakeAnimCr = null;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        basePos = transform.localPosition;

        Coroutines.SecureStart(ShakeAnim(), ref shakeAnimCr);
	}

	protected void OnDisable()
    {
        Coroutines.SecureStop(ref shakeAnimCr);

        transform.localPosition = basePos;
	}
    #endregion

    #region Private
	private IEnumerator ShakeAnim()
    {
        // Example: shakesPerLoop 5 and pause 1 give about 0.17 seconds of jitter, then one second
        // standing still.
        if (shakesPerLoop >= 0)
        {
            while (enabled)
            {
                for (int i = 0; i < shakesPerLoop; i++)
                {
                    transform.localPosition = basePos + Vector2.one * (UnityEngine.Random.insideUnitCircle * magnitude);
                    yield return new WaitForSeconds(0.033f);
                }
                yield return new WaitForSeconds(this.pause);
            }
        }
        else
        {
            while (this.enabled)
            {
                transform.localPosition = this.basePos + Vector2.one * (UnityEngine.Random.insideUnitCircle * magnitude);
                yield return new WaitForSeconds(0.033f);
            }
        }
    }
    #endregion
}

/*
 * Bobs the object between its position and that position plus addToPos, taking time seconds each
 * way. It starts 0.1 s after enable and is cancelled on disable or destroy.
 */
using UnityEngine;

public class MoveLoopThis : MonoBehaviour
{
    [SerializeField] private Vector3 addToPos;
    [SerializeField] private float time;

    protected void OnEnable()
    {
        LeanTween.delayedCall(gameObject, 0.1f, () =>
        {
            LeanTween.move(gameObject, transform.position + addToPos, time).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong();
        });
    }
    protected void OnDisable()
    {
        LeanTween.cancel(gameObject);
    }

    protected void OnDestroy()
    {
        LeanTween.cancel(gameObject);
    }
}

/*
 * Plays short squash-and-stretch bounces on a RectTransform's height. Each bounce tweens to
 * baseScaleY plus or minus bounceMagnitude, then chains a tween back to baseScaleY. BouncePlus and
 * BounceMinus anchor at the bottom edge, and Bounce anchors at the vertical centre. Each call
 * cancels the bounce in progress first, and tweenID moves to the second tween when it starts, so
 * cancelling reaches whichever phase is running.
 */
using UnityEngine;

public class BounceEffect : MonoBehaviour
{
    #region Variables
    [SerializeField] private float baseScaleY = 1;
    [SerializeField] private float bounceMagnitude = 0.2f;

    private RectTransform rect = null;
    private int tweenID = -1;
    #endregion

    #region Private
    private void StopThisTween()
    {
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }
    }

    private void CheckRect()
    {
        if (null == rect)
            rect = GetComponent<RectTransform>();
    }
    #endregion

    #region Public
    public void BouncePlus(bool setPivot = true)
    {
        CheckRect();
        StopThisTween();

        // With setPivot false the pivot is assigned directly, which in Unity keeps
        // anchoredPosition and so shifts where the rect is drawn; otherwise TweenUtils.SetPivot
        // makes the change.
        if (setPivot)
            TweenUtils.SetPivot(rect, new Vector2(rect.pivot.x, 0));
        else
            rect.pivot = new Vector2(rect.pivot.x, 0);

        // Example: baseScaleY 1 and bounceMagnitude 0.2 stretch to 1.2 over 0.1 seconds, then
        // return to 1 over another 0.1.
        tweenID = LeanTween.scaleY(rect.gameObject, baseScaleY + bounceMagnitude, 0.1f).setOnComplete(() =>
        {
            tweenID = LeanTween.scaleY(rect.gameObject, baseScaleY, 0.1f).setOnComplete(() =>
            {
                tweenID = -1;
            }).uniqueId;
        }).uniqueId;
    }

    public void Bounce(bool setPivot = true, float duration = 0.1f, float delay = 0f)
    {
        CheckRect();
        StopThisTween();

        if (setPivot)
            TweenUtils.SetPivot(rect, new Vector2(rect.pivot.x, 0.5f));
        else
            rect.pivot = new Vector2(rect.pivot.x, 0.5f);

        // The delay applies only to the first tween, and each phase lasts duration, so the bounce
        // takes 2 × duration after the delay.
        tweenID = LeanTween.scaleY(rect.gameObject, baseScaleY + bounceMagnitude, duration).setOnComplete(() =>
        {
            tweenID = LeanTween.scaleY(rect.gameObject, baseScaleY, duration).setOnComplete(() =>
            {
                tweenID = -1;
            }).uniqueId;
        }).setDelay(delay).uniqueId;
    }

    public void BounceMinus(bool setPivot = true)
    {
        CheckRect();
        StopThisTween();

        if (setPivot)
            TweenUtils.SetPivot(rect, new Vector2(rect.pivot.x, 0));
        else
            rect.pivot = new Vector2(rect.pivot.x, 0);

        tweenID = LeanTween.scaleY(rect.gameObject, baseScaleY - bounceMagnitude, 0.1f).setOnComplete(() =>
        {
            tweenID = LeanTween.scaleY(rect.gameObject, baseScaleY, 0.1f).setOnComplete(() =>
            {
                tweenID = -1;
            }).uniqueId;
        }).uniqueId;
    }
    #endregion
}

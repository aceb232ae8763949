/*
 * Opens and closes popupGroup, animating whichever optional parts are assigned. Show activates the
 * group, scales popupZone from flat (x and z at 0) to full size over 0.25 seconds with an
 * overshooting ease, and slides popupBackArrowRT from x -320 to 32. Hide plays the reverse. It
 * runs the callback and deactivates the group only when the driving animation finishes. The
 * isHiding flag lets Show interrupt a close in progress and blocks a second Hide while one is
 * running.
 */
using System;
using UnityEngine;

public class MotionPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject popupGroup;
    [SerializeField]
    private GameObject popupZone;
    [SerializeField]
    private RectTransform popupBackArrowRT;

    private bool isHiding = false;

    public void Show()
    {
        // A group that is visible but still hiding falls through, so Show can reopen a popup
        // partway through its close.
        if (popupGroup.activeSelf && !isHiding) return;

        isHiding = false;
        popupGroup.SetActive(true);
        if (popupZone != null)
        {
            // Cancelling first stops an unfinished hide tween from completing later and
            // deactivating the group after it has been reopened.
            LeanTween.cancel(popupZone);
            popupZone.transform.localScale = new Vector3(0, 1, 0);
            LeanTween.scale(popupZone, Vector3.one, .25f).setEase(LeanTweenType.easeOutBack);
        }
        if (popupBackArrowRT != null)
        {
            LeanTween.cancel(popupBackArrowRT);
            popupBackArrowRT.anchoredPosition = new Vector2(-320, -32);
            TweenUtils.MoveAnchoredX(popupBackArrowRT, 32f, .25f);
        }
    }

    public void Hide(Action cb = null)
    {
        if (isHiding) return;

        isHiding = true;
        // When popupZone exists, its scale tween carries the completion callback and the arrow
        // simply slides out alongside it.
        if (popupZone != null)
        {
            if (popupBackArrowRT != null)
            {
                LeanTween.cancel(popupBackArrowRT);
                TweenUtils.MoveAnchoredX(popupBackArrowRT, -320f, .25f);
            }
            LeanTween.cancel(popupZone);
            LeanTween.scale(popupZone, new Vector3(0, 1, 0), .25f).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
                cb?.Invoke();
                popupGroup.SetActive(false);
                isHiding = false;
            });
        }
        else if (popupBackArrowRT != null)
        {
            LeanTween.cancel(popupBackArrowRT);
            TweenUtils.MoveAnchoredX(popupBackArrowRT, -320, .25f).setOnComplete(() =>
            {
                cb?.Invoke();
                popupGroup.SetActive(false);
                isHiding = false;
            });
        }
        else
        {
            // With neither animated part assigned, the popup closes at once and the callback runs
            // synchronously.
            cb?.Invoke();
            popupGroup.SetActive(false);
            isHiding = false;
        }
    }
}

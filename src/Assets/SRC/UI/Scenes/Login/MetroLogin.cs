/*
 * Moves this object along the line through start and end in repeating passes. The first pass runs
 * three seconds after enabling, and each pass then schedules the next one after a random 12 to 20
 * seconds. tweenID holds the pending delayed call, so enabling again or disabling cancels it.
 */
using UnityEngine;

public class MetroLogin : MonoBehaviour
{
    [SerializeField] private RectTransform start;
    [SerializeField] private RectTransform end;
    private Vector3 direction;
    private int tweenID = -1;

    protected void OnEnable()
    {
        CancelTween();
        tweenID = LeanTween.delayedCall(3, () =>
        {
            tweenID = -1;
            direction = new Vector3(end.localPosition.x - start.localPosition.x, end.localPosition.y - start.localPosition.y, end.localPosition.z - start.localPosition.z);
            Animate();
        }).uniqueId;
    }

    protected void OnDisable()
    {
        CancelTween();
    }

    protected void Animate()
    {
        // Each pass starts ten direction lengths before start and ends ten past it, so the object
        // travels 20 times the start-to-end distance in 4 seconds.
        transform.localPosition = start.localPosition - 10f * direction;

        // The sound plays only when the subway sound setting is above zero and neither popup view
        // is active.
        if (SettingsMng.Instance.CurrentSubwaySoundIndex > 0)
        {
            if (SlotMachinePopupView.Instance == null || !SlotMachinePopupView.Instance.isActiveAndEnabled)
            {
                if (CauldronView.Instance == null || !CauldronView.Instance.isActiveAndEnabled)
                {
                    SoundMng.Instance.PlaySFX("metro_passing", 1f);
                }
            }
        }
        
        LeanTween.moveLocal(gameObject, start.localPosition + 10f * direction, 4);
        CancelTween();
        tweenID = LeanTween.delayedCall(UnityEngine.Random.Range(12f, 20f), () =>
        {
            tweenID = -1;
            Animate();
        }).uniqueId;
    }

    private void CancelTween()
    {
        if (tweenID != -1)
        {
            LeanTween.cancel(tweenID);
            tweenID = -1;
        }
    }
}

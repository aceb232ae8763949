/*
 * Shows and hides the exit popup with a scale tween and handles its three buttons: back closes it,
 * home goes to the home scene and closes it, and forfeit asks for confirmation through the generic
 * popup before ending the current rift run.
 */
using UnityEngine;

public class ExitRiftPopupView : MonoBehaviour
{
    public static ExitRiftPopupView Instance;

    #region Contents
    [Header("Popup")]
    [SerializeField]
    GameObject popup = null;

    #endregion

    #region Behaviour
    public ExitRiftPopupView()
    {
        Instance = this;
    }
    #endregion

    #region Utils
    public void Show()
    {
        gameObject.SetActive(true);

        // Cancelling first stops a Hide that is still running from deactivating the object right
        // after it was shown again.
        LeanTween.cancel(popup);
        popup.transform.localScale = Vector3.zero;

        LeanTween.scale(popup, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);
    }

    public void Hide()
    {
        LeanTween.cancel(popup);

        LeanTween.scale(popup, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    #endregion

    #region Helpers
    public void OnBack()
    {
        Hide();
    }

    public void OnHome()
    {
        ScenesMng.Instance.ShowHome();
        Hide();
    }

    public void OnForfeit()
    {
        if (RiftScene.Instance == null)
        {
            Hide();
            return;
        }

        // Forfeit only applies to a live run, so with no current rift, or a rift at GAMEOVER or
        // NO_RUN, the popup just closes.
        if (RiftMng.Instance.CurrentRift == null || RiftMng.Instance.CurrentRift.Step == RiftConfig.STEP.GAMEOVER || RiftMng.Instance.CurrentRift.Step == RiftConfig.STEP.NO_RUN)
        {
            Hide();
            return;
        }

        GenericPopupView.Instance.Show(T._("Forfeit current rift"), T._("Are you sure you want to forfeit your current run? You will be able to spend your rewards but you won't be able to progress any further in this run"), () =>
        {
            RiftScene.Instance.ForfeitRift();
            Hide();
        }, null);
    }
    #endregion
}

/*
 * Runs the first loading screen: callers push a status text and a 0 to 1 bar fill through
 * SetLoadingInfos, and Hide shows a full bar before deactivating.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FirstLoadingView : MonoBehaviour
{
    public static FirstLoadingView Instance;

    #region Contents
    [SerializeField]
    TextMeshProUGUI loadingInfosText = null;
    [SerializeField]
    Image loadingBarImg = null;
    #endregion

    #region Behaviour
    public FirstLoadingView()
    {
        Instance = this;
    }
    #endregion

    #region Utils
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        SetLoadingInfos(T._("Ready to become the number one in Clint City"), 1f);
        // The half-second delay keeps the final message and full bar on screen before the view
        // disappears.
        LeanTween.delayedCall(0.5f, () =>
        {
            gameObject.SetActive(false);
        });
    }

    public void SetLoadingInfos(string s, float f)
    {
        loadingInfosText.text = s;
        loadingBarImg.fillAmount = f;
    }

    #endregion

    #region Helpers

    #endregion
}

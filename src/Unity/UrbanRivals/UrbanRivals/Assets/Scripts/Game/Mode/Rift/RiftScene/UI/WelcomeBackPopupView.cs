/*
 * Scales the welcome popup in and out and greets the player by name through the translation
 * component. Its buttons open outside web pages, and some of those links get the web login
 * parameters added.
 */
using TMPro;
using UnityEngine;

public class WelcomeBackPopupView : MonoBehaviour
{
    #region Fields
    public static WelcomeBackPopupView Instance;

    [Header("Popup")]
    [SerializeField] GameObject popup;

    [Header("Components")]
    [SerializeField] TextMeshProUGUI welcomeBackText;
    #endregion

    public WelcomeBackPopupView()
    {
        Instance = this;
    }

    #region Public Methods
    public void Show()
    {
        gameObject.SetActive(true);

        // Cancels any running hide so its completion cannot switch off the popup that was just
        // shown.
        LeanTween.cancel(popup);
        popup.transform.localScale = Vector3.zero;
        LeanTween.scale(popup, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);

        welcomeBackText.GetComponent<Translatable>().T_Start("Welcome back {0}", PlayerMng.Instance.Player.Name).Translate();
    }

    public void Hide()
    {
        LeanTween.cancel(popup);
        // The object is switched off only after the shrink finishes, so the closing animation
        // stays visible.
        LeanTween.scale(popup, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
            gameObject.SetActive(false);
        });
    }

    public void OnBack()
    {
        Hide();
    }

    public void OnTimeline()
    {
        LinkURL.OpenURL("https://www.cardgame.example/game/timeline/" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnDiscord()
    {
        LinkURL.OpenURL("https://discord.com/invite/INVITE_CODE", true);
    }

    public void OnDecks()
    {
        LinkURL.OpenURL("https://www.cardgame.example/presets/list.php" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnRules()
    {
        LinkURL.OpenURL("https://www.cardgame.example/game/rules/" + LinkURL.GetWebLoginParams(), false);
    }
    #endregion
}

/*
 * Login screen built on the View lifecycle. On enable it registers itself as the shared instance,
 * hides the loader and logs a view event; with animations on, it pops in both buttons and drops in
 * the logo. The hasOpenLoginURL flag links the web-login button to OnApplicationFocus, so coming
 * back to the app after the login URL opens triggers one login check. New-player registration and
 * server login failures turn the loader on or off.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoginScene : View
{
    public static LoginScene Instance;

    [Header("Logo")]
    [SerializeField] public Image logo;

    [Header("Buttons")]
    [SerializeField] private GameObject loginBtn;
    [SerializeField] private GameObject guestBtn;

    [Header("Login loader")]
    [SerializeField] private GameObject loginLoader;

    bool hasOpenLoginURL = false;

    protected override IEnumerator PreInitialize()
    {
        Instance = this;

        HideLoader();

        // Assigning replaces any earlier failure callback, so a failed login hides this view's
        // loader.
        ServerMng.Instance.OnLoginFailed = () =>
        {
            loginLoader.SetActive(false);
        };

        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "LoginView");

        return base.PreInitialize();
    }

    protected override IEnumerator PlayOnEnableAnimations()
    {
        hasOpenLoginURL = false;

        // A zero X scale collapses the buttons sideways; after 0.66 s they stretch back to full
        // size with an elastic overshoot.
        loginBtn.transform.localScale = new Vector3(0, 1, 1);
        guestBtn.transform.localScale = new Vector3(0, 1, 1);

        LeanTween.scale(loginBtn, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutElastic).setDelay(0.66f);
        LeanTween.scale(guestBtn, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutElastic).setDelay(0.66f);

        logo.transform.localScale = new Vector3(3, 3, 3);
        logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, 0f);

        // The joined tweens start together after the 0.2 s interval: the logo shrinks from 3x to
        // 1x over animationSpeed seconds while fading in over half that time. The trailing 0.3 s
        // interval makes the coroutine wait that much longer.
        var sequence = DOTween.Sequence();
        sequence.AppendInterval(0.2f);
        sequence.Join(logo.transform.DOScale(1.0f, animationSpeed).SetEase(Ease.OutBounce));
        sequence.Join(logo.DOFade(1.0f, animationSpeed * 0.5f));
        sequence.AppendInterval(0.3f);

        sequence.Play();

        yield return sequence.WaitForCompletion();
    }

    protected void OnApplicationFocus(bool focus)
    {
        // The flag is cleared before the check, so a later focus gain does not start a second
        // check.
        if (focus && hasOpenLoginURL)
        {
            hasOpenLoginURL = false;
            ServerMng.Instance.CheckWebLogin();
        }
    }

    public void OnNewPlayer()
    {
        loginLoader.SetActive(true);
        ServerMng.Instance.Register(() =>
        {
            loginLoader.SetActive(false);
        });
    }

    public void ShowLoader()
    {
        loginLoader.SetActive(true);
    }

    public void HideLoader()
    {
        loginLoader.SetActive(false);
    }

    public void OnWebLogin()
    {
        hasOpenLoginURL = true;
        API.OpenLoginURL(ServerMng.Instance.GetOAuth().OAuthToken);
    }

    public void OnPrivacyPolicy()
    {
        LinkURL.OpenURL("https://www.cardgame.example/privacy_policy.php", false);
    }

    public void OnLoginCompletedViaSafari()
    {
        SFSafariView.Dismiss();
        // The flag is cleared here as well, so the focus handler does not repeat this check.
        hasOpenLoginURL = false;
        ServerMng.Instance.CheckWebLogin();
    }
}

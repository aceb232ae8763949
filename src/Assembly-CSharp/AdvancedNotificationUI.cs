/*
 * Shows one in-game notification banner at a time. It parks the banner off-screen, fills in
 * localized text chosen by the notification type, slides the banner in, and starts a ten-second
 * timer that slides it back out. Hiding can come from that timer or from a direct call. Either
 * way, the banner is deactivated once the slide-out ends, and then AdvancedNotificationsView is
 * asked for the next notification, so the two classes hand control back and forth to work through
 * pending notifications.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdvancedNotificationUI : MonoBehaviour
{
    #region Components
    [SerializeField] private TextMeshProUGUI notificationText = null;
    #endregion

    #region Variables
    private AdvancedNotification currentAdvancedNotification;
    /// <summary>
    /// LeanTween id of the pending auto-hide call; -1 means no timer is being tracked.
    /// </summary>
    private int uniqueTweenID;
    #endregion

    public void ShowAdvancedNotification(AdvancedNotification aN)
    {
        currentAdvancedNotification = aN;
        gameObject.SetActive(true);
        // Resetting to x = -1000 on every show makes each banner slide in from the same off-screen
        // start, even if the previous banner was still visible.
        GetComponent<RectTransform>().anchoredPosition = new Vector3(-1000, 250);
        // A type without a case here leaves the label showing whatever text it last held.
        switch (currentAdvancedNotification.Type)
        {
            case AdvancedNotification.TYPE.IMMORTAL_BOT_AVAILABLE:
                notificationText.text = T._("An IMMORTAL card available in {0}", new object[] { T._("Fight") });
                break;
            case AdvancedNotification.TYPE.IMMORTAL_SLOT_AVAILABLE:
                notificationText.text = T._("An IMMORTAL card available in {0}", new object[] { T._("Slot machine") });
                break;
            case AdvancedNotification.TYPE.IMMORTAL_MISSION_AVAILABLE:
                notificationText.text = T._("An IMMORTAL card available in {0}", new object[] { T._("Mission") });
                break;
            case AdvancedNotification.TYPE.IMMORTAL_WON:
                notificationText.text = T._("{0} has been won", new object[] { currentAdvancedNotification.ValueDisplayed });
                break;
            case AdvancedNotification.TYPE.BOT_AVAILABLE:
                // When ValueDisplayed is null or empty, the place falls back to the localized word
                // for Fight, with a space in front of it.
                notificationText.text = T._(
                    "A bot is available in {0}",
                    new object[]
                    {
                        currentAdvancedNotification.ValueDisplayed != null && currentAdvancedNotification.ValueDisplayed.Length > 0
                        ? currentAdvancedNotification.ValueDisplayed
                        : " " + T._("Fight")
                    });
                break;
            case AdvancedNotification.TYPE.LIVE_AVAILABLE:
                notificationText.text = T._("A live video by {0} is available right now!", new object[] { currentAdvancedNotification.ValueDisplayed });
                break;
            case AdvancedNotification.TYPE.NEW_BLOODS_AVAILABLE:
                notificationText.text = T._("New bloods release is finally here!");
                break;
            case AdvancedNotification.TYPE.METEORA_AVAILABLE:
                notificationText.text = T._("METEORA {0} can finally evolve!", new object[] { currentAdvancedNotification.ValueDisplayed });
                break;
            case AdvancedNotification.TYPE.VERSUS_EVENT_AVAILABLE:
                notificationText.text = T._("A versus event is available in game rooms!");
                break;
            case AdvancedNotification.TYPE.COMMUNITY_EVENT_AVAILABLE:
                notificationText.text = T._("A community event is available!");
                break;
        }

        TweenUtils.MoveAnchoredX(GetComponent<RectTransform>(), 400, 0.5f).setEase(LeanTweenType.easeOutQuad);

        // Cancelling the earlier timer stops an older notification's countdown from hiding this
        // one early.
        if (uniqueTweenID != -1) {
            LeanTween.cancel(uniqueTweenID);
            uniqueTweenID = -1;
        }
        uniqueTweenID = LeanTween.delayedCall(10.0f, () => {
            // Cleared before Hide runs so that Hide does not try to cancel the call that is
            // already firing.
            uniqueTweenID = -1;
            Hide();
        }).uniqueId;
    }

    public void Hide()
    {
        if (uniqueTweenID != -1) {
            LeanTween.cancel(uniqueTweenID);
            uniqueTweenID = -1;
        }

        TweenUtils.MoveAnchoredX(GetComponent<RectTransform>(), -1000, 0.5f).setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() => {
                gameObject.SetActive(false);
                AdvancedNotificationsView.Instance.ShowNextAdvancedNotification();
            });
    }
}

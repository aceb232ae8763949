/*
 * Shows one notification row, with a background sprite that reflects whether it has been read.
 * Clicking the row first runs the callback given to SetNotification. If the notification is
 * unread, the click then asks the API to mark it read and reloads the unread notifications.
 * Deleting asks for confirmation, sends the delete request, and destroys the row when it
 * completes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationPrefab : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField]
    private Image notificationBgImg = null;
    [SerializeField]
    private TextMeshProUGUI messageTitleText = null;
    [SerializeField]
    private TextMeshProUGUI dateText = null;

    [Header("Sprites")]
    [SerializeField]
    private Sprite readNotificationSprite = null;
    [SerializeField]
    private Sprite unreadNotificationSprite = null;

    private System.Action<NotificationPrefab> onClick;
    private Notification notification;

    public Notification Notification { get { return notification; } }

    public void SetNotification(Notification n, System.Action<NotificationPrefab> onClickOnConversation)
    {
        onClick = onClickOnConversation;
        notification = n;
        Refresh();
    }

    private void Refresh()
    {
        notificationBgImg.sprite = notification.IsRead ? readNotificationSprite : unreadNotificationSprite;
        messageTitleText.text = notification.Title;
        // Date is in Unix seconds. DateTimeOffset.DateTime returns a value of Unspecified kind,
        // which ToLocalTime treats as UTC, and the result is printed as hour:minute followed by
        // day/month/year.
        System.DateTime t = System.DateTimeOffset.FromUnixTimeSeconds(notification.Date).DateTime;
        dateText.text = t.ToLocalTime().ToString("HH:mm | dd/MM/yyyy");
    }

    public void OnClick()
    {
        // The callback runs on every click, read or not, and before the read request is sent.
        if (onClick != null)
            onClick(this);
        if (!notification.IsRead)
        {
            API.DoSingleApiCall(new APICall("notifications.setRead", new Dictionary<string, object>() { { "notificationsIDs", new int[] { notification.ID } } }, (Data data, ErrorsData errors) =>
            {
                // On an error nothing changes, so the notification stays unread and the next click
                // sends the request again.
                if (errors != null && errors.HasErrors()) return;
                notification.IsRead = true;
                notificationBgImg.sprite = readNotificationSprite;
                // Reloads the unread notifications in NotificationsMng once this one is marked
                // read.
                NotificationsMng.Instance.LoadUnreadNotifications();
            }));
        }
    }

    public void OnDelete()
    {
        GenericPopupView.Instance.Show(T._("Delete notification"), T._("Do you really want to delete this notification?"), () =>
        {
            List<int> l = new List<int>();
            l.Add(notification.ID);
            CommunityHandler.DeleteNotifications(l, () =>
            {
                // The row may already be destroyed by the time the delete completes; Unity's null
                // comparison catches that case.
                if (this != null && this.gameObject != null)
                    Destroy(this.gameObject);
            });
        });
    }
}

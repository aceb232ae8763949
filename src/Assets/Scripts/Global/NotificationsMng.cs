// Keeps the counts of unread private messages and notifications (from the server and the socket) and shows them on the home and community views.
using System.Collections.Generic;
using UnityEngine;

public class NotificationsMng : MonoBehaviour
{
    public static NotificationsMng Instance;

    private int nbMessagesUnread;
    private int nbNotificationsUnread;

    public int NbMessagesUnread
    {
        get { return nbMessagesUnread; }
    }

    public int NbNotificationsUnread
    {
        get { return nbNotificationsUnread; }
    }

    public NotificationsMng()
    {
        Instance = this;
    }

    public void LoadUnreadMessages()
    {
        // Both loads go through LoadUnreadCount and differ only in the call name and the setter it
        // feeds.
        LoadUnreadCount("messaging.unreadCount", SetUnreadMessages);
    }

    public void LoadUnreadNotifications()
    {
        LoadUnreadCount("notifications.unreadCount", SetUnreadNotifications);
    }

    public void SetUnreadMessages(int nb)
    {
        // Negative counts are clamped to zero; for example, -3 is stored as 0.
        nbMessagesUnread = Mathf.Max(0, nb);
        RefreshViews();
    }

    public void SetUnreadNotifications(int nb)
    {
        nbNotificationsUnread = Mathf.Max(0, nb);
        RefreshViews();
    }

    private void LoadUnreadCount(string call, System.Action<int> onLoaded)
    {
        API.DoSingleApiCall(new APICall(call, new Dictionary<string, object>(), (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                Debug.Log(errors.Errors[0].Message);
                return;
            }

            // If the response has no "nbUnread", the stored count stays as it was and the views
            // are not refreshed.
            if (data.Exist("nbUnread"))
                onLoaded(data.Get<int>("nbUnread"));
        }, null));
    }

    private void RefreshViews()
    {
        // Outside the home scene the counts are still stored, so the getters stay current; only
        // the views are skipped.
        if (HomeScene.Instance == null)
            return;

        if (HomeScene.Instance.HomeView != null)
            HomeScene.Instance.HomeView.SetMessagesNotifications(nbMessagesUnread + nbNotificationsUnread);

        // The community view is refreshed only while it is active and enabled; otherwise nothing
        // is pushed to it.
        if (HomeScene.Instance.CommunityView != null && HomeScene.Instance.CommunityView.isActiveAndEnabled)
            HomeScene.Instance.CommunityView.RefreshNotificationsUnreadCount();
    }
}

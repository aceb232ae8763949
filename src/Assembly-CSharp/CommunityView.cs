/*
 * Drives a three-tab community screen for conversations with their messages, a followers/followed
 * list, and notifications. Each tab handler sets currentTab, then RefreshCurrentGroup shows the
 * matching panel and RefreshButtons restyles the tab strip. The three lists are paged. Clearing a
 * list resets its page counter and scrolls it to the top. A CommunityHandler callback appends one
 * page of prefab rows and stores whether more pages exist. Scroll handlers request the next page
 * near the bottom, while a loading flag blocks overlapping requests. Enabling the component always
 * opens the messages tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommunityView : MonoBehaviour
{
    [Header("Buttons")]
    [SerializeField]
    Image messagesBtn;
    [SerializeField]
    Image friendsBtn;
    [SerializeField]
    Image notificationsBtn;
    [SerializeField]
    GameObject writeBtn;
    [SerializeField]
    GameObject friendsFilterBtn;

    [Header("Conversations")]
    [SerializeField]
    TMPro.TextMeshProUGUI messagesUnreadCountText;
    [SerializeField]
    GameObject conversationsGroup;
    [SerializeField]
    ScrollRect conversationsScroll;
    [SerializeField]
    Transform conversationsLayout;
    [SerializeField]
    GameObject conversationPrefab;
    [SerializeField]
    GameObject conversationsLoader;
    /// <summary>
    /// Conversation whose messages are displayed. It is null until a row is clicked, and OnReply
    /// does nothing while it is null.
    /// </summary>
    Conversation currentConversation;

    /// <summary>
    /// Zero-based page passed to LoadConversations. It is incremented in the load callback and
    /// reset to 0 by ClearConversations.
    /// </summary>
    int conversationPage = 0;
    bool hasNextConversationPage = false;
    /// <summary>
    /// Set before a request and cleared 0.1 s after its callback, so scroll events fired while new
    /// rows are added cannot start a second request.
    /// </summary>
    bool isLoadingNewConversations = false;

    [Header("Messages")]
    [SerializeField]
    ScrollRect messagesScrollRect;
    [SerializeField]
    Transform messagesLayout;
    [SerializeField]
    GameObject otherMessagePrefab;
    [SerializeField]
    GameObject playerMessagePrefab;
    [SerializeField]
    TMPro.TMP_InputField replyInputfield;
    [SerializeField]
    GameObject selectMessageGroup;

    [Header("Friends")]
    [SerializeField]
    GameObject friendsGroup;
    [SerializeField]
    ScrollRect friendsScroll;
    [SerializeField]
    Transform friendsLayout;
    [SerializeField]
    GameObject friendsPrefab;
    [SerializeField]
    GameObject friendsLoader;

    /// <summary>
    /// Unlike the conversation and notification pages, this index is advanced in OnFriendsScroll
    /// before the request rather than in the load callback.
    /// </summary>
    int currentFriendsPage = 0;
    bool hasNextFriendsPage = false;
    bool isAlreadyLoadingNextFriends = false;

    /// <summary>
    /// Key compared by RefreshCurrentGroup and RefreshButtons. Only "messages", "friends" and
    /// "notifications" match a case, and the initial empty value changes nothing.
    /// </summary>
    string currentTab = "";

    /// <summary>
    /// Chooses which list ShowFriends loads: true for followers, false for followed.
    /// </summary>
    bool isFollowers = true;

    [Header("Notifications")]
    [SerializeField]
    TMPro.TextMeshProUGUI notificationsUnreadCountText;
    [SerializeField]
    GameObject notificationsGroup;
    [SerializeField]
    ScrollRect notificationsScroll;
    [SerializeField]
    Transform notificationsLayout;
    [SerializeField]
    GameObject notificationPrefab;
    [SerializeField]
    TMPro.TextMeshProUGUI notificationTitle;
    [SerializeField]
    TMPro.TextMeshProUGUI notificationContent;
    [SerializeField]
    GameObject notificationRewardsButton;

    Notification currentNotification;

    int notificationPage = 0;
    bool hasNextNotificationPage = false;
    bool isLoadingNewNotifications = false;

    [SerializeField]
    GameObject selectNotificationGroup;
    [SerializeField]
    GameObject notificationsLoader;


    protected void OnEnable()
    {
        HomeScene.Instance.ShowBricksBackground();
        SoundMng.Instance.PlayMusic("music_home_loop", true, true, false, 1f);
        // Opening the messages tab here makes it the starting tab each time the view becomes
        // active.
        OnMessages();
    }

    public void OnBack()
    {
        HomeScene.Instance.OnHome(false);
    }

    public void OnMessages()
    {
        currentTab = "messages";
        currentConversation = null;
        // Placeholder shown until a conversation is picked. RefreshMessages hides it once messages
        // arrive.
        selectMessageGroup.SetActive(true);
        conversationsLoader.SetActive(true);
        RefreshCurrentGroup();
        RefreshButtons();
        RefreshNotificationsUnreadCount();
        // Clearing comes before loading so the request uses the page index that ClearConversations
        // reset to 0.
        ClearConversations();
        LoadNextConversationPage();
    }

    public void RefreshNotificationsUnreadCount()
    {
        if (NotificationsMng.Instance.NbMessagesUnread > 0)
        {
            messagesUnreadCountText.gameObject.SetActive(true);
            // The badge is capped: counts 1 to 9 show as digits, and 10 or more show "9+", so 12
            // unread displays "9+". A count of zero or less hides the badge. The notifications
            // badge below follows the same rule.
            messagesUnreadCountText.text = NotificationsMng.Instance.NbMessagesUnread < 10 ? NotificationsMng.Instance.NbMessagesUnread.ToString() : "9+";
        }
        else
        {
            messagesUnreadCountText.gameObject.SetActive(false);
        }

        if (NotificationsMng.Instance.NbNotificationsUnread > 0)
        {
            notificationsUnreadCountText.gameObject.SetActive(true);
            notificationsUnreadCountText.text = NotificationsMng.Instance.NbNotificationsUnread < 10 ? NotificationsMng.Instance.NbNotificationsUnread.ToString() : "9+";
        }
        else
        {
            notificationsUnreadCountText.gameObject.SetActive(false);
        }
    }

    void LoadNextConversationPage()
    {
        if (isLoadingNewConversations)
            return;

        isLoadingNewConversations = true;

        // The callback receives one page of conversations plus whether another page exists.
        // conversationPage is read when the request is made, as the page argument.
        CommunityHandler.LoadConversations((loadedConversations, hasNextPage) =>
        {
            conversationsLoader.SetActive(false);
            hasNextConversationPage = hasNextPage;
            conversationPage++;

            foreach (Conversation c in loadedConversations)
            {
                // Each row gets OnClickOnConversation as its click handler, which reads the
                // conversation back from the clicked row.
                Instantiate(conversationPrefab, conversationsLayout, false).GetComponent<ConversationPrefab>().SetConversation(c, OnClickOnConversation);
            }

            // The flag is released after a delay rather than at once, so the newly added rows are
            // in place before OnScrollOnConversation can request again.
            LeanTween.delayedCall(0.1f, () => { isLoadingNewConversations = false; });
        }, conversationPage);
    }

    private void OnClickOnConversation(ConversationPrefab cP)
    {
        currentConversation = cP.Conversation;
        RefreshMessages();
    }

    public void OnScrollOnConversation()
    {
        if (!hasNextConversationPage)
            return;

        // verticalNormalizedPosition runs from 1 at the top to 0 at the bottom, so below 0.1 means
        // the last tenth of the scroll range is showing.
        if (conversationsScroll.verticalNormalizedPosition < 0.1f)
        {
            LoadNextConversationPage();
        }
    }

    void RefreshMessages()
    {
        // The callback reads currentConversation.Messages after LoadMessages completes and
        // rebuilds the whole message list instead of appending to it.
        CommunityHandler.LoadMessages(currentConversation, () =>
        {
            selectMessageGroup.SetActive(false);
            ClearMessages();

            foreach (Message m in currentConversation.Messages)
            {
                // IsFromPlayer picks which prefab is used, so the player's own messages and other
                // messages get different layouts.
                if (m.IsFromPlayer)
                {
                    Instantiate(playerMessagePrefab, messagesLayout, false).GetComponent<MessagePrefab>().SetMessage(m);
                }
                else
                {
                    Instantiate(otherMessagePrefab, messagesLayout, false).GetComponent<MessagePrefab>().SetMessage(m);
                }
            }

            // Unread counts are reloaded only when the conversation was unread when opened, and
            // IsRead is then set locally so reopening it skips the reload.
            if (!currentConversation.IsRead)
                NotificationsMng.Instance.LoadUnreadMessages();

            currentConversation.IsRead = true;

            // After a short delay, scrolling to 0 moves the view to the bottom, where the last
            // instantiated message sits.
            LeanTween.delayedCall(0.1f, () => { messagesScrollRect.verticalNormalizedPosition = 0f; });
        });
    }

    public void OnReply()
    {
        // Replies are ignored when they are empty or when no conversation is open.
        if (currentConversation != null && replyInputfield.text.Length > 0)
        {
            CommunityHandler.ReplyTo(currentConversation, replyInputfield.text, () =>
            {
                // The input is cleared only in the completion callback, and the conversation is
                // reloaded so the sent reply appears.
                replyInputfield.text = "";
                RefreshMessages();
            });
        }
    }

    private void ClearConversations()
    {
        foreach (Transform c in conversationsLayout)
        {
            // Destroy takes effect at the end of the frame, so the old rows still exist in the
            // layout during this frame.
            Destroy(c.gameObject);
        }

        // Resetting the page and scrolling to the top together make the next load start a fresh
        // list from page 0.
        conversationPage = 0;
        conversationsScroll.verticalNormalizedPosition = 1f;
    }

    private void ClearMessages()
    {
        foreach (Transform c in messagesLayout)
        {
            Destroy(c.gameObject);
        }
    }

    public void OnFriends()
    {
        currentTab = "friends";
        // Entering the friends tab always starts on followers.
        isFollowers = true;

        RefreshCurrentGroup();
        RefreshButtons();
        ShowFriends();
    }

    public void OnFollowersFollowed()
    {
        // Switches between followers and followed, and ShowFriends then reloads from the first
        // page.
        isFollowers = !isFollowers;
        RefreshButtons();
        ShowFriends();
    }

    /// <summary>
    /// When fresh is true, the list is emptied and paging restarts at 0. OnFriendsScroll passes
    /// false so the next page is appended to the existing rows.
    /// </summary>
    public void ShowFriends(bool fresh = true)
    {
        if (fresh)
        {
            friendsLoader.SetActive(true);
            ClearFriends();
            currentFriendsPage = 0;
            friendsScroll.verticalNormalizedPosition = 1f;
        }

        if (isFollowers)
        {
            CommunityHandler.LoadFollowers((followers, hasNext) =>
            {
                friendsLoader.SetActive(false);
                hasNextFriendsPage = hasNext;

                foreach (Player p in followers)
                {
                    // Each follower passes its own Followed state, whereas every player in the
                    // followed list is passed true.
                    Instantiate(friendsPrefab, friendsLayout, false).GetComponent<FollowerPrefab>().SetPlayer(p, p.Followed);
                }

                // Releases the flag that OnFriendsScroll set, 0.1 s after the page arrives.
                LeanTween.delayedCall(0.1f, () => { isAlreadyLoadingNextFriends = false; });
            }, currentFriendsPage);
        }
        else
        {
            CommunityHandler.LoadFollowed((followers, hasNext) =>
            {
                friendsLoader.SetActive(false);
                hasNextFriendsPage = hasNext;

                foreach (Player p in followers)
                {
                    Instantiate(friendsPrefab, friendsLayout, false).GetComponent<FollowerPrefab>().SetPlayer(p, true);
                }

                LeanTween.delayedCall(0.1f, () => { isAlreadyLoadingNextFriends = false; });
            }, currentFriendsPage);
        }
    }

    public void OnFriendsScroll()
    {
        // All three conditions must hold: the view is near the bottom, the server reported more
        // pages, and no request is pending. For example, after page 0 returns with hasNext true,
        // scrolling down requests page 1.
        if (friendsScroll.verticalNormalizedPosition < 0.1f && hasNextFriendsPage && !isAlreadyLoadingNextFriends)
        {
            isAlreadyLoadingNextFriends = true;
            currentFriendsPage++;
            ShowFriends(false);
        }
    }

    private void ClearFriends()
    {
        foreach (Transform c in friendsLayout)
        {
            Destroy(c.gameObject);
        }
    }

    public void OnDiscordBtn()
    {
        LinkURL.OpenURL("https://discord.com/invite/ySgXp2Qvar", true);
    }

    public void OnNotifications()
    {
        currentTab = "notifications";
        // Same reset sequence as OnMessages: the placeholder and loader are shown, the list is
        // emptied, and the first page is requested.
        currentNotification = null;
        selectNotificationGroup.SetActive(true);
        notificationsLoader.SetActive(true);
        RefreshCurrentGroup();
        RefreshButtons();
        ClearNotifications();
        LoadNextNotificationPage();
    }

    void LoadNextNotificationPage()
    {
        if (isLoadingNewNotifications)
            return;

        isLoadingNewNotifications = true;

        CommunityHandler.LoadNotifications((notifications, hasNextPage) =>
        {
            notificationsLoader.SetActive(false);
            hasNextNotificationPage = hasNextPage;
            notificationPage++;

            foreach (Notification c in notifications)
            {
                Instantiate(notificationPrefab, notificationsLayout, false).GetComponent<NotificationPrefab>().SetNotification(c, OnClickOnNotification);
            }

            LeanTween.delayedCall(0.1f, () => { isLoadingNewNotifications = false; });
        }, notificationPage);
    }

    private void OnClickOnNotification(NotificationPrefab nP)
    {
        selectNotificationGroup.SetActive(false);
        currentNotification = nP.Notification;

        notificationTitle.text = nP.Notification.Title;
        notificationContent.text = nP.Notification.Message;

        // The rewards button is visible only when the notification's Rewards flag is true.
        notificationRewardsButton.SetActive(nP.Notification.Rewards);
    }

    public void OnClickOnNotificationRewards()
    {
        // The button stays disabled while the request is in flight, so it cannot be pressed again
        // until the callback re-enables it and shows the rewards.
        notificationRewardsButton.GetComponent<Button>().interactable = false;

        CommunityHandler.GetNotificationRewards(currentNotification.ID, (rewards) =>
        {
            notificationRewardsButton.GetComponent<Button>().interactable = true;
            RewardsView.Instance.ShowRewards(rewards, null, true);
        });
    }


    public void OnScrollOnNotification()
    {
        if (!hasNextNotificationPage)
            return;

        if (notificationsScroll.verticalNormalizedPosition < 0.1f)
        {
            LoadNextNotificationPage();
        }
    }

    private void ClearNotifications()
    {
        foreach (Transform c in notificationsLayout)
        {
            Destroy(c.gameObject);
        }

        notificationPage = 0;
        notificationsScroll.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// For a known tab exactly one of the three panels is active. Any other value leaves the panels
    /// unchanged.
    /// </summary>
    public void RefreshCurrentGroup()
    {
        switch (currentTab)
        {
            case "messages":
                conversationsGroup.SetActive(true);
                friendsGroup.SetActive(false);
                notificationsGroup.SetActive(false);
                break;

            case "friends":
                conversationsGroup.SetActive(false);
                friendsGroup.SetActive(true);
                notificationsGroup.SetActive(false);
                break;

            case "notifications":
                conversationsGroup.SetActive(false);
                friendsGroup.SetActive(false);
                notificationsGroup.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Every tab is first reset to a transparent background with a white label, and then the
    /// selected tab gets an opaque background and a black label. The write and filter buttons are
    /// toggled per tab.
    /// </summary>
    public void RefreshButtons()
    {
        messagesBtn.color = new Color(1f, 1f, 1f, 0f);
        messagesBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.white;

        friendsBtn.color = new Color(1f, 1f, 1f, 0f);
        friendsBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.white;

        notificationsBtn.color = new Color(1f, 1f, 1f, 0f);
        notificationsBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.white;

        switch (currentTab)
        {
            case "messages":
                writeBtn.SetActive(true);
                friendsFilterBtn.SetActive(false);
                messagesBtn.color = new Color(1f, 1f, 1f, 1f);
                messagesBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.black;
                break;

            case "friends":
                writeBtn.SetActive(false);
                friendsFilterBtn.SetActive(true);
                // The filter label reflects isFollowers, so it has to be refreshed after each
                // toggle, as OnFollowersFollowed does.
                friendsFilterBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = isFollowers ? T._("Followers") : T._("Followed");
                friendsBtn.color = new Color(1f, 1f, 1f, 1f);
                friendsBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.black;
                break;

            case "notifications":
                writeBtn.SetActive(true);
                friendsFilterBtn.SetActive(false);
                notificationsBtn.color = new Color(1f, 1f, 1f, 1f);
                notificationsBtn.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.black;
                break;
        }
    }

    public void OnNewMessage()
    {
        // OnMessages is handed to the popup, so when it is invoked the messages tab reopens and
        // reloads conversations from page 0.
        PopupsMng.Instance.ShowNewMessage(OnMessages, null);
    }

    public void OnMoreInfos()
    {
        // Opens a web page with the login parameters from LinkURL.GetWebLoginParams appended to
        // the address.
        LinkURL.OpenURL("https://www.cardgame.example/game/rules/" + LinkURL.GetWebLoginParams() + "&question=97", false);
    }

}

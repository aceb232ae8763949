/*
 * Drives the club chat popup. It renders the messages held by ClubChatMng as bubble prefabs under
 * chatLayout, merges text sent close together by the same player into one bubble, plays chat
 * sounds, counts unread messages on a badge while the popup is hidden, and animates an emote
 * picker. Show clears the layout and redraws the whole history, while AppendMessage and
 * AppendSystemMessage add single bubbles as they arrive. Once more than 100 bubbles have been
 * added through AddBubble, the oldest child is destroyed. The picker's open and close animations
 * are serialised by isAnimatingEmotesLayout.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ClubChatView : MonoBehaviour
{
    [SerializeField] private MotionPopup motionPopup;
    [Header( "Overlay" )]
    [SerializeField] private TMP_InputField chatInputField;
    [SerializeField] private Transform chatLayout;
    [SerializeField] private GameObject chatNotification;
    [SerializeField] private Transform emotesLayout;
    [SerializeField] private GameObject emoteButtonPrefab;
    [Header( "Prefabs" )]
    [SerializeField] private GameObject playerChatBubblePrefab;
    [SerializeField] private GameObject playerEmoteChatBubblePrefab;
    [SerializeField] private GameObject otherChatBubblePrefab;
    [SerializeField] private GameObject otherEmoteChatBubblePrefab;
    [SerializeField] private GameObject systemChatBubblePrefab;

    public static ClubChatView Instance;

    /// <summary>
    /// Counts bubbles made by AddBubble since the last ClearMessages; system bubbles are not
    /// counted.
    /// </summary>
    private int bubblesCount;
    /// <summary>
    /// Unread count shown on the chatNotification badge. It only grows while the chat is hidden.
    /// </summary>
    private int chatNotificationsCount;
    private int emoteTweenID;
    private int emoteCooldownTweenID;
    private bool isEmoteOnCooldown;
    /// <summary>
    /// Set from the start of a picker show or hide animation until it finishes. Both
    /// ShowEmotesLayout and HideEmotesLayout refuse to start while it is set.
    /// </summary>
    private bool isAnimatingEmotesLayout;

    public ClubChatView()
    {
        Instance = this;
    }

    public void Show()
    {
        // If the chat is already open, it returns early, so the history is not rebuilt.
        if ( gameObject.activeSelf ) return;
        motionPopup.Show();
        // Open
        chatNotification.SetActive( false );
        // Opening counts as reading everything, so the badge is hidden and the unread count is
        // reset before the history is redrawn.
        chatNotificationsCount = 0;
        // ShowMessages appends every stored message, so leftover bubbles must go first or they
        // would be duplicated.
        ClearMessages();
        ShowMessages();
        chatInputField.ActivateInputField();
    }

    public void Hide()
    {
        // Hide
        motionPopup.Hide( () =>
        {
            // Bubbles are destroyed only after the hide animation completes, so the popup keeps
            // its content while it closes.
            ClearMessages();
        } );
    }

    public void OnSend()
    {
        // Passes the raw field text, even an empty one, to ClubChatMng, then clears the field.
        ClubChatMng.Instance.SendNewMessage( chatInputField.text );
        chatInputField.text = "";
    }

    protected void OnApplicationFocus( bool focus )
    {
        // Regaining focus always forces a reload and full redraw of the history, even while the
        // chat is hidden.
        if ( focus ) ShowMessages( true );
    }

    /// <summary>
    /// Renders the whole stored history. If the manager is not loaded, or a refresh is forced, it
    /// clears the layout and asks ClubChatMng to load. It then re-enters from the load callback
    /// without the flag, and only that second pass draws bubbles.
    /// </summary>
    private void ShowMessages( bool forceRefresh = false )
    {
        if ( !ClubChatMng.Instance.IsLoaded || forceRefresh )
        {
            ClearMessages();
            ClubChatMng.Instance.LoadMessages( () =>
            {
                ShowMessages();
            } );
            return;
        }

        foreach ( var message in ClubChatMng.Instance.ChatContent )
        {
            // PlayerID 0 marks a system message. It gets its own system bubble and is never
            // merged.
            if ( message.PlayerID == 0 )
            {
                AddSystemBubble( message );
            }
            else
            {
                // Grouping rule: the sender matches the last bubble and the last bubble's
                // timestamp is within 60 of the new one. For example, with the previous message at
                // 1000, a new one at 1050 gives 1000 > 990, so they group. A new one at 1061 gives
                // 1000 > 1001, which is false, so it gets a fresh bubble with the sender shown.
                if ( GetPreviousBubble() != null
                    && GetPreviousBubble().ChatBubble.PlayerID == message.PlayerID
                    && GetPreviousBubble().ChatBubble.Timestamp > message.Timestamp - 60
                )
                {
                    // Text joins the previous bubble only when neither message is an emote. An
                    // emote in a group still gets its own bubble, but without repeating the
                    // sender.
                    if ( ( message.IsEmote || GetPreviousBubble().ChatBubble.IsEmote ) == false )
                    {
                        GetPreviousBubble().AppendText( message.Message );
                    }
                    else
                    {
                        AddBubble( message, hideSender: true );
                    }
                }
                else
                {
                    AddBubble( message );
                }
            }
        }
        ScrollToBottom();
    }

    /// <summary>
    /// Adds one incoming message using the same grouping rule as ShowMessages, then handles sounds,
    /// scrolling and the unread badge.
    /// </summary>
    public void AppendMessage( ChatBubble message )
    {
        if ( GetPreviousBubble() != null
            && GetPreviousBubble().ChatBubble.PlayerID == message.PlayerID
            && GetPreviousBubble().ChatBubble.Timestamp > message.Timestamp - 60
        )
        {
            if ( ( message.IsEmote || GetPreviousBubble().ChatBubble.IsEmote ) == false )
            {
                GetPreviousBubble().AppendText( message.Message );
            }
            else
            {
                AddBubble( message, hideSender: true );
            }
        }
        else
        {
            AddBubble( message );
        }

        // Play SFX
        if ( gameObject.activeSelf && message.IsEmote )
        {
            // The emote sound plays only while the chat is open. EmoteID is cast to the EMOTE enum
            // to look up the effect name.
            SoundMng.Instance.PlaySFX( EmotesConfig.GetEmoteSFXName( (EmotesConfig.EMOTE)message.EmoteID ), 1.0f );
        }
        if ( !message.IsEmote )
        {
            // Text messages pop while the chat is open, or while it is hidden if chat
            // notifications are enabled in settings.
            if ( gameObject.activeSelf || SettingsMng.Instance.CurrentChatNotifications )
            {
                SoundMng.Instance.PlaySFX( "chat_pop", 1.0f );
            }
        }

        ScrollToBottom();
        // This does nothing while the chat is open; otherwise it bumps the unread badge.
        ShowNotification();
    }

    /// <summary>
    /// System messages skip grouping, the unread badge and the bubble count.
    /// </summary>
    public void AppendSystemMessage( ChatBubble message )
    {
        AddSystemBubble( message );
        if ( gameObject.activeSelf || SettingsMng.Instance.CurrentChatNotifications )
        {
            SoundMng.Instance.PlaySFX( "chat_pop", 1.0f );
        }
        ScrollToBottom();
    }

    /// <summary>
    /// Picks one of four prefabs depending on whether the sender is the local player and whether
    /// the message is an emote.
    /// </summary>
    private void AddBubble( ChatBubble message, bool hideSender = false )
    {
        GameObject tmpCB;
        if ( message.PlayerID == PlayerMng.Instance.Player.ID )
        {
            if ( message.IsEmote )
            {
                tmpCB = Instantiate( playerEmoteChatBubblePrefab, chatLayout, false );
            }
            else
            {
                tmpCB = Instantiate( playerChatBubblePrefab, chatLayout, false );
            }
        }
        else
        {
            if ( message.IsEmote )
            {
                tmpCB = Instantiate( otherEmoteChatBubblePrefab, chatLayout, false );
            }
            else
            {
                tmpCB = Instantiate( otherChatBubblePrefab, chatLayout, false );
            }
        }
        tmpCB.GetComponent<ChatBubbleUI>().SetChatBubble( message, hideSender );
        bubblesCount++;

        // Once the counted bubbles exceed 100, the oldest child is removed, bringing the count
        // back to 100.
        if ( bubblesCount > 100 ) DestroyFirstBubble();
    }

    private void AddSystemBubble( ChatBubble message )
    {
        var tmpCB = Instantiate( systemChatBubblePrefab, chatLayout, false );
        tmpCB.GetComponent<ChatBubbleUI>().SetChatBubble( message, false );
    }

    private void ClearMessages()
    {
        while ( chatLayout.childCount > 0 )
        {
            Transform child = chatLayout.GetChild( 0 );
            // Detaching before Destroy matters. Destroy only takes effect at the end of the frame,
            // so without SetParent(null) childCount would never drop and this loop would not end.
            child.SetParent( null, false );
            Destroy( child.gameObject );
        }
        bubblesCount = 0;
    }

    private void DestroyFirstBubble()
    {
        // Child 0 is the oldest, because Instantiate with a parent adds each new bubble as the
        // last sibling.
        Destroy( chatLayout.GetChild( 0 ).gameObject );
        bubblesCount--;
    }

    public void ShowNotification()
    {
        if ( !gameObject.activeSelf )
        {
            chatNotificationsCount++;

            if ( SettingsMng.Instance.CurrentChatNotifications )
                SoundMng.Instance.PlaySFX( "chat_notification", 1.0f );

            chatNotification.SetActive( true );
            // The badge shows the exact count up to 9 and "9+" from the tenth unread message on.
            chatNotification
                .GetComponent<TextMeshProUGUI>().text =
                    ( chatNotificationsCount ) > 9 ? "9+"
                                                  : ( chatNotificationsCount ).ToString();
        }
    }

    private ChatBubbleUI GetPreviousBubble()
    {
        // Returns the last child's ChatBubbleUI, or null when the layout is empty. The last child
        // is the newest bubble, which may be a system bubble.
        if ( chatLayout.childCount < 1 || chatLayout.GetChild( chatLayout.childCount - 1 ) == null ) return null;
        return chatLayout.GetChild( chatLayout.childCount - 1 ).GetComponent<ChatBubbleUI>();
    }

    public void OnEmotesLayout()
    {
        EventSystem.current.SetSelectedGameObject( null );

        if ( emotesLayout.gameObject.activeSelf )
        {
            HideEmotesLayout();
        }
        else
        {
            ShowEmotesLayout();
        }
    }

    public void ShowEmotesLayout()
    {
        // Refused while any picker animation runs or while isEmoteOnCooldown is set.
        if ( isAnimatingEmotesLayout || isEmoteOnCooldown ) return;
        isAnimatingEmotesLayout = true;

        // Buttons left over from an interrupted show are destroyed at once, and then the panel
        // grows from zero scale.
        ClearEmotesLayout( fast: true );
        emotesLayout.gameObject.SetActive( true );
        emotesLayout.transform.localScale = Vector3.zero;
        LeanTween.scale( emotesLayout.gameObject, Vector3.one, 0.2f )
            .setEase( LeanTweenType.easeOutBack )
            .setOnComplete( () =>
            {
                // count is shared by all delayed callbacks. They fire in delay order (0.02 s, 0.04
                // s, … 0.52 s), so each one creates the next emote from 1 to 26. The 26th callback
                // clears isAnimatingEmotesLayout because count then reaches 27.
                int count = 1;
                int emotesCount = 26;
                for ( int i = 1; i <= emotesCount; i++ )
                {
                    LeanTween.delayedCall( i * 0.02f, () =>
                    {
                        var emoteButton = Instantiate( emoteButtonPrefab, emotesLayout, false );
                        emoteButton.GetComponent<EmoteButtonPrefab>().SetEmote( (EmotesConfig.EMOTE)count, true, false );
                        emoteButton.transform.localScale = Vector3.zero;
                        LeanTween.scale( emoteButton.gameObject, Vector3.one, 0.2f )
                            .setEase( LeanTweenType.easeOutElastic );

                        if ( ++count > emotesCount )
                            isAnimatingEmotesLayout = false;
                    } );
                }
            } );
    }

    public void HideEmotesLayout()
    {
        if ( isAnimatingEmotesLayout ) return;
        isAnimatingEmotesLayout = true;

        // Buttons shrink over 0.1 s while the panel waits 0.1 s. The panel then shrinks over 0.25
        // s and is deactivated, which releases the animation lock.
        ClearEmotesLayout( fast: false );
        LeanTween.scale( emotesLayout.gameObject, Vector3.zero, 0.25f )
            .setEase( LeanTweenType.easeInBack )
            .setDelay( 0.1f )
            .setOnComplete( () =>
            {
                emotesLayout.gameObject.SetActive( false );
                isAnimatingEmotesLayout = false;
            } );
    }

    /// <summary>
    /// With fast, buttons are destroyed immediately; otherwise each is scaled to zero first and
    /// destroyed when its tween ends.
    /// </summary>
    private void ClearEmotesLayout( bool fast )
    {
        foreach ( Transform child in emotesLayout )
        {
            if ( fast )
            {
                Destroy( child.gameObject );
            }
            else
            {
                LeanTween.scale( child.gameObject, Vector3.zero, 0.1f )
                    .setOnComplete( () =>
                    {
                        Destroy( child.gameObject );
                    } );
            }
        }
    }

    private void ScrollToBottom()
    {
        // The layout is rebuilt now so the content height includes the new bubbles. The scroll to
        // the bottom (normalized position 0) is applied 0.1 s later, and only if the chat is still
        // open. The ScrollRect is found on chatLayout's grandparent.
        LayoutRebuilder.ForceRebuildLayoutImmediate( chatLayout.GetComponent<RectTransform>() );
        LeanTween.delayedCall( 0.1f, () =>
        {
            if ( gameObject.activeSelf )
                chatLayout.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0.0f;
        } );
    }
}

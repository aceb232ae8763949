// Keeps the club chat's messages: loads them from the server, sends new ones, and receives the live ones from the socket (cmd 23/24) for ClubChatView.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClubChatMng : MonoBehaviour
{
    public static ClubChatMng Instance;

    private const int MAX_MESSAGES = 100;

    private List<ChatBubble> chatContent = new List<ChatBubble>();
    private bool isLoaded;

    public List<ChatBubble> ChatContent
    {
        get { return chatContent; }
    }

    public bool IsLoaded
    {
        get { return isLoaded; }
    }

    public ClubChatMng()
    {
        Instance = this;
    }

    public void LoadMessages(Action onMessagesLoaded)
    {
        API.DoSingleApiCall(new APICall("clubchat.messages", new Dictionary<string, object>()
        {
            { "nbPerPage", MAX_MESSAGES },
        }, (data, errors) =>
        {
            // On error the list, isLoaded and the callback are all left untouched.
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            // Clearing first makes a reload replace the list instead of duplicating it.
            chatContent.Clear();
            if (data.Exist("messages"))
            {
                foreach (object message in data.Get("messages") as List<object>)
                {
                    chatContent.Add(new ChatBubble(new Data(message)));
                }
            }
            isLoaded = true;

            if (onMessagesLoaded != null)
                onMessagesLoaded();
        }, null));
    }

    public void SendNewMessage(string message)
    {
        // Whitespace-only text is not sent; a null message throws here.
        if (string.IsNullOrEmpty(message.Trim()))
            return;

        API.DoSingleApiCall(new APICall("clubchat.send", new Dictionary<string, object>()
        {
            { "message", TextUtils.Base64Encode(message) },
            { "encoded", true },
        }, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
        }, null));
    }

    public void AppendMessage(string json)
    {
        // The message is kept even with no view open, so the view can show it later.
        ChatBubble message = Keep(json);
        if (ClubChatView.Instance != null)
            ClubChatView.Instance.AppendMessage(message);
    }

    public void AppendSystemMessage(string json)
    {
        ChatBubble message = Keep(json);
        if (ClubChatView.Instance != null)
            ClubChatView.Instance.AppendSystemMessage(message);
    }

    private ChatBubble Keep(string json)
    {
        ChatBubble message = new ChatBubble(json);
        chatContent.Add(message);
        // Each Keep adds exactly one message, so dropping the single oldest keeps the list at
        // MAX_MESSAGES at most; the 101st message removes index 0.
        if (chatContent.Count > MAX_MESSAGES)
            chatContent.RemoveAt(0);
        return message;
    }
}

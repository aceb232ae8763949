/*
 * Compose form for a new message: Show clears the fields and optionally prefills the recipient,
 * and OnSend passes all three fields to the community handler.
 */
using System;
using TMPro;
using UnityEngine;

public class NewMessagePopupView : MonoBehaviour
{
    [Header("Input Field")]
    [SerializeField]
    private TMP_InputField toInputField;
    [SerializeField]
    private TMP_InputField subjectInputField;
    [SerializeField]
    private TMP_InputField messageInputField;

    private Action onSentCb;

    public void Show(Action onSent = null, string playerName = "")
    {
        gameObject.SetActive(true);

        onSentCb = onSent;

        toInputField.text = playerName;
        subjectInputField.text = "";
        messageInputField.text = "";
    }

    public void OnBack()
    {
        gameObject.SetActive(false);
    }

    public void OnSend()
    {
        // All three fields must be non-empty, otherwise nothing is sent.
        if (toInputField.text.Length < 1 || subjectInputField.text.Length < 1 || messageInputField.text.Length < 1)
        {
            return;
        }

        // On success the form closes before the caller's optional callback runs.
        CommunityHandler.SendNewMessage(subjectInputField.text, messageInputField.text, toInputField.text, () =>
        {
            OnBack();

            onSentCb?.Invoke();
        });
    }
}

/*
 * Displays one message: its body text and its creation time, which is stored as Unix seconds and
 * converted to local time.
 */
using System;
using TMPro;
using UnityEngine;

public class MessagePrefab : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField]
    private TextMeshProUGUI contentText;
    [SerializeField]
    private TextMeshProUGUI dateText;

    private Message message;

    /// <summary>
    /// Set current message
    /// </summary>
    /// <param name="m">Message</param>
    public void SetMessage(Message m)
    {
        message = m;

        Refresh();
    }

    /// <summary>
    /// Refresh message
    /// </summary>
    private void Refresh()
    {
        contentText.text = message.Body;

        DateTime thisDate = DateTimeOffset.FromUnixTimeSeconds(message.DateCreation).DateTime;

        // Formats the time as hours:minutes, a bar, then day/month/four-digit year.
        dateText.text = thisDate.ToLocalTime().ToString("HH:mm | dd/MM/yyyy");
    }
}

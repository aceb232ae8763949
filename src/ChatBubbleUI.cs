/*
 * Fills one chat bubble from a ChatBubble: date, optional sender name, and either an emote or the
 * message text. The text is kept in rawString so AppendText can add lines, and each call sets the
 * whole string again. Emotes other than LEVEL get a short page-curl sticker animation on a
 * temporary material.
 */
using UnityEngine;
using TMPro;

public class ChatBubbleUI : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI playerNameText = null;

    [SerializeField]
    TextMeshProUGUI messageText = null;

    [SerializeField]
    TextMeshProUGUI dateText = null;

    [SerializeField]
    EmotePrefab emotePrefab = null;

    [SerializeField]
    Material stickerMat = null;

    ChatBubble chatBubble;
    public ChatBubble ChatBubble { get { return chatBubble; } }

    // The raw string has to be set separately to avoid TMPro bugs when appending text
    private string rawString;

    /// <summary>
    /// Setting a bubble resets rawString, so an emote bubble starts with empty text and later
    /// AppendText calls build on this bubble only.
    /// </summary>
    public void SetChatBubble( ChatBubble cb, bool hideSender = false )
    {
        chatBubble = cb;

        dateText.text = chatBubble.Date;

        if ( hideSender )
            playerNameText.gameObject.SetActive( false );
        else if ( playerNameText != null )
            playerNameText.text = chatBubble.PlayerLogin;

        string textMessage = "";

        if ( chatBubble.IsEmote )
        {
            if ( emotePrefab != null )
            {
                emotePrefab.SetEmote( ( EmotesConfig.EMOTE )chatBubble.EmoteID, chatBubble.PlayerLevel );
                // Sticker pattern effect for every emote except the "just playing" one
                if ( chatBubble.EmoteID != ( int )EmotesConfig.EMOTE.LEVEL )
                    StickerEffect();
            }
        }
        else
        {
            textMessage += chatBubble.Message;
        }

        rawString = textMessage;
        if ( messageText != null )
            messageText.SetText( rawString );
    }

    /// <summary>
    /// Adds the new line after a newline, then sets the full accumulated string again.
    /// </summary>
    public void AppendText( string text ) {
        rawString += "\n" + text;
        messageText.SetText( rawString );
    }

    /// <summary>
    /// Applies the sticker material and sets its page-curl values. It then tweens the movement
    /// value from 2 to 0 over 0.33 seconds and clears the material when the tween completes.
    /// </summary>
    void StickerEffect()
    {
        emotePrefab.EmoteImg.material = stickerMat;
        emotePrefab.EmoteImg.materialForRendering.SetFloat( "_PageCurl_rotation_1", 0.1f );
        emotePrefab.EmoteImg.materialForRendering.SetFloat( "_PageCurl_Curve_1", 0.3f );
        emotePrefab.EmoteImg.materialForRendering.SetFloat( "_PageCurl_movement_1", 2f );

        LeanTween.value( gameObject, ( float value ) => emotePrefab.EmoteImg.materialForRendering.SetFloat( "_PageCurl_movement_1", value ), 2f, 0f, 0.33f )
            .setOnComplete( () => {
                emotePrefab.EmoteImg.material = null;
            } );
    }

}

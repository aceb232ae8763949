using System;

/// <summary>
/// Chat Bubble associated to a character.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class ChatBubble : ServerObject
{
    /// <summary>
    /// Filled by SetData through reflection: the server key must match this field name exactly, so
    /// renaming any of these fields stops it being set.
    /// </summary>
    private int playerID;

    /// <summary>
    /// Gets the player unique identifier.
    /// </summary>
    /// <value>The player unique identifier.</value>
    public int PlayerID
    {
        get { return playerID; }
    }

    private string playerLogin;
    /// <summary>
    /// Gets the player login.
    /// </summary>
    /// <value>The player login.</value>
    public string PlayerLogin
    {
        get
        {
            return playerLogin;
        }
    }

    private int playerLevel;

    /// <summary>
    /// Gets the player level.
    /// </summary>
    /// <value>The player level.</value>
    public int PlayerLevel
    {
        get { return playerLevel; }
    }

    int timestamp;
    /// <summary>
    /// Gets the timestamp that the chatbubble was created.
    /// </summary>
    /// <value>The timestamp.</value>
    public int Timestamp
    {
        get
        {
            return timestamp;
        }
    }
    /// <summary>
    /// Gets the date in HH:mm:ss.
    /// </summary>
    /// <value>The date.</value>
    public string Date
    {
        get
        {
            // "HH" is the 24-hour clock, so 3 pm shows as 15:00:00.
            return AcuteUtils.GetDateTimeFromTimestamp(timestamp).ToString("HH:mm:ss");
        }
    }

    private string message;

    /// <summary>
    /// Gets the chat bubble message.
    /// </summary>
    /// <value>The message.</value>
    public string Message
    {
        get
        {
			// A null message reads as empty, which also makes IsEmote false instead of throwing.
			if (message == null)
			{
				UnityEngine.Debug.Log("MESSAGE HAS NULL CONTENT PLAYERID: " + playerID + " rip");
				return "";
			}
			else
			{
				return message;
			}
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is an emote or not.
    /// </summary>
    /// <value><c>true</c> if this instance is emote; otherwise, <c>false</c>.</value>
    public bool IsEmote
    {
        get
        {
            return Message.Contains("@EMOTE:");
        }
    }

    /// <summary>
    /// Gets the emote ID.
    /// </summary>
    /// <value>The emote ID.</value>
    public int EmoteID
    {
        get
        {
            // Call only when IsEmote is true: "@EMOTE:12" gives 12, while any other text makes
            // Convert.ToInt32 throw.
            return Convert.ToInt32(message.Replace("@EMOTE:", ""));
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChatBubble"/> class from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public ChatBubble(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChatBubble"/> class from a json string.
    /// </summary>
    /// <param name="json">The json.</param>
    public ChatBubble(string json)
    {
        // A JSON value that is not an object becomes an empty Data, leaving every field at its
        // default.
        Data d = new Data(Json.Deserialize(json));
        SetData(d);
    }
}

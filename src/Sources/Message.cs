using System;

/// <summary>
/// Message sent to a player.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class Message : ServerObject
{
    protected long id;

    /// <summary>
    /// Gets the message ID.
    /// </summary>
    /// <value>The ID.</value>
    public long ID
    {
        get { return id; }
    }

    protected long conversationID;

    /// <summary>
    /// Gets the unique ID of the conversation where the message is.
    /// </summary>
    /// <value>The conversation ID.</value>
    public long ConversationID
    {
        get { return conversationID; }
    }

    protected int dateCreation;

    /// <summary>
    /// Gets when the message was created in timestamp.
    /// </summary>
    /// <value>
    /// The date creation.
    /// </value>
    public int DateCreation
    {
        get { return dateCreation; }
    }

    protected int fromPlayerID;

    /// <summary>
    /// Gets the id of the sender player.
    /// </summary>
    /// <value>From player ID.</value>
    public int FromPlayerID
    {
        get { return fromPlayerID; }
    }

    protected int toPlayerID;

    /// <summary>
    /// Gets the id of the receiver player.
    /// </summary>
    /// <value>To player ID.</value>
    public int ToPlayerID
    {
        get { return toPlayerID; }
    }

    protected string body;

    /// <summary>
    /// Gets the message content.
    /// </summary>
    /// <value>The body.</value>
    public string Body
    {
        get { return TextUtils.GenerateLinksWithTag(body); }
    }

    protected bool isRead;

    /// <summary>
    /// Gets a value indicating whether message was read.
    /// </summary>
    /// <value><c>true</c> if this instance is read; otherwise, <c>false</c>.</value>
    public bool IsRead
    {
        get { return isRead; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is from player.
    /// </summary>
    /// <value><c>true</c> if this instance is from player; otherwise, <c>false</c>.</value>
    public bool IsFromPlayer
    {
        get { return fromPlayerID == PlayerMng.Instance.Player.ID; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Message"/> class from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public Message(Data data)
    {
        SetData(data);
    }
}

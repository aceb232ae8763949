using System;
using System.Collections.Generic;

/// <summary>
/// Data for a conversation.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class Conversation : ServerObject
{
    /// <summary>
    /// id and conversationID are separate server keys, each filled by reflection from the key of
    /// the same name.
    /// </summary>
    protected long id;

    /// <summary>
    /// Gets the conversation ID.
    /// </summary>
    /// <value>
    /// The ID.
    /// </value>
    public long ID
    {
        get { return id; }
    }

    protected long conversationID;

    /// <summary>
    /// Gets the conversation identifier.
    /// </summary>
    /// <value>The conversation identifier.</value>
    public long ConversationID
    {
        get { return conversationID; }
    }

    /// <summary>
    /// Numbers are converted to int by Convert.ChangeType; a value beyond the int range throws, is
    /// caught, and leaves the field unchanged.
    /// </summary>
    protected int dateCreation;

    /// <summary>
    /// Gets the date of the creation of the conversation.
    /// </summary>
    /// <value>The date creation.</value>
    public int DateCreation
    {
        get { return dateCreation; }
    }

    protected int fromPlayerID;

    /// <summary>
    /// Gets the "from" player ID.
    /// </summary>
    /// <value>The from player ID.</value>
    public int FromPlayerID
    {
        get { return fromPlayerID; }
    }

    protected int toPlayerID;

    /// <summary>
    /// Gets the "to" player ID.
    /// </summary>
    /// <value>The to player ID.</value>
    public int ToPlayerID
    {
        get { return toPlayerID; }
    }

    /// <summary>
    /// Filled from the server key "type" and exposed as MessageType.
    /// </summary>
    protected string type;

    /// <summary>
    /// Gets the type of the message.
    /// </summary>
    /// <value>The type of the message.</value>
    public string MessageType
    {
        get { return type; }
    }

    protected string subject;

    /// <summary>
    /// Gets the subject of the conversation.
    /// </summary>
    /// <value>The subject.</value>
    public string Subject
    {
        get { return subject; }
    }

    protected string body;

    /// <summary>
    /// Gets the last message of the conversation.
    /// </summary>
    /// <value>The body.</value>
    public string Body
    {
        get { return body; }
    }

    protected bool isRead;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is read or not.
    /// </summary>
    /// <value><c>true</c> if this instance is read; otherwise, <c>false</c>.</value>
    public bool IsRead
    {
        get { return isRead; }
        // The only public setter here; a later SetData overwrites it if the data holds isRead.
        set { isRead = value; }
    }

    protected Player otherPlayer;

    /// <summary>
    /// Gets the other player.
    /// </summary>
    /// <value>The other player.</value>
    public Player OtherPlayer
    {
        get { return otherPlayer; }
    }

    /// <summary>
    /// Starts empty rather than null; the setter can replace the whole list.
    /// </summary>
    protected List<Message> messages = new List<Message>();

    /// <summary>
    /// Gets or sets the messages.
    /// </summary>
    /// <value>The messages.</value>
    public List<Message> Messages
    {
        get { return messages; }
        set { messages = value; }
    }

    /// <summary>
    /// Constructor from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public Conversation(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Manage specific data.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("otherPlayer"))
        {
            Data d = new Data(value);
            // The login is handed to Player under "name", and the rename is skipped if "name" is
            // already present. Data wraps the same dictionary, so RawData sees the rename too.
            d.ChangeKey("login", "name");
            otherPlayer = new Player(d);
        }
        base.SetSpecificData(key, value);
    }
}

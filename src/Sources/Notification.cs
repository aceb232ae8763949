using System;

/// <summary>
/// Notification sent to a player on mail.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class Notification : ServerObject
{
    protected int id;

    /// <summary>
    /// Gets the ID of the notification.
    /// </summary>
    /// <value>The ID.</value>
    public int ID
    {
        get { return id; }
    }

    protected string title;

    /// <summary>
    /// Gets the title of the notification.
    /// </summary>
    /// <value>The title.</value>
    public string Title
    {
        get { return title; }
    }

    protected string message;

    /// <summary>
    /// Gets the details of the notification.
    /// </summary>
    /// <value>The message.</value>
    public string Message
    {
        get { return TextUtils.GenerateLinksWithTag(message); }
    }

    protected int date;

    /// <summary>
    /// Gets the date of the creation of the notification.
    /// </summary>
    /// <value>The date.</value>
    public int Date
    {
        get { return date; }
    }

    protected bool isRead;

    /// <summary>
    /// Gets or sets a value indicating whether notification is read or not.
    /// </summary>
    /// <value><c>true</c> if this instance is read; otherwise, <c>false</c>.</value>
    public bool IsRead
    {
        get { return isRead; }
        set { isRead = value; }
    }

    protected bool rewards;

    /// <summary>
    /// Gets a value indicating whether the notification contains a reward package.
    /// </summary>
    /// <value><c>true</c> if this instance has rewards; otherwise, <c>false</c>.</value>
    public bool Rewards
    {
        get { return rewards; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Notification"/> class from ws Data.
    /// </summary>
    /// <param name="data">The data.</param>
    public Notification(Data data)
    {
        SetData(data);
    }
}

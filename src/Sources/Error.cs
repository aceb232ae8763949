using System;

/// <summary>
/// Error with message and codes.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class Error : ServerObject
{
    /// <summary>
    /// id, errorCode and message are filled by reflection from server keys with these exact names.
    /// </summary>
    private int id;

    /// <summary>
    /// Gets the ID of this error.
    /// </summary>
    /// <value>The ID.</value>
    public int ID
    {
        get
        {
            return id;
        }
    }

    private int errorCode;

    /// <summary>
    /// Gets the error code.
    /// </summary>
    /// <value>The error code.</value>
    public int ErrorCode
    {
        get { return errorCode; }
    }

    private string message;

    /// <summary>
    /// Gets the specific message referring the error.
    /// </summary>
    /// <value>The message.</value>
    public string Message
    {
        get { return message; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Error"/> class from ws data.
    /// </summary>
    /// <param name="data">The data.</param>
    public Error(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Error"/> class.
    /// </summary>
    /// <param name="idCode">Error ID.</param>
    /// <param name="internalErrorCode">Internal server error code.</param>
    /// <param name="msg">Internal server error message.</param>
    public Error(int idCode, int internalErrorCode, string msg)
    {
        // This constructor does not go through SetData, so RawData stays null.
        id = idCode;
        errorCode = internalErrorCode;
        message = msg;
    }
}

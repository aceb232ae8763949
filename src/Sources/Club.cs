using System;

/// <summary>
/// Clan club or Team with its Unique ID and name.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class Club : ServerObject
{
    /// <summary>
    /// id and name are set through reflection in SetData from server keys spelled exactly "id" and
    /// "name".
    /// </summary>
    protected int id;
	
    /// <summary>
    /// Gets the ID.
    /// </summary>
    /// <value>The ID.</value>
	public int ID
	{ 
		get { return id; } 
	}

    protected string name;
	
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
	public string Name
	{
		get { return name; }
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="Club"/> class from ws Data.
    /// </summary>
    /// <param name="data">The data.</param>
	public Club(Data data)
	{
		SetData(data);
	}
}

/// <summary>
/// SeasonLevel
/// </summary>
public class SeasonLevel : ServerObject
{
    /// <summary>ID</summary>
    private int id;
    /// <summary>Whether this level is available</summary>
    private bool available;
    /// <summary>Whether this level is claimed</summary>
    private bool claimed;

    /// <summary>Gets the ID</summary>
    public int ID { get { return id; } }

    /// <summary>Gets if this level is available</summary>
    public bool Available { get { return available; } }

    /// <summary>Gets/Sets if this level is claimed</summary>
    public bool Claimed { get { return claimed; } set { claimed = value; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data used to initialize this season level</param>
    public SeasonLevel(Data data)
    {
        // Only Claimed has a setter. ID and Available can be changed by no shown member once the
        // data is read.
        SetData(data);
    }
}

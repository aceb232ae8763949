/// <summary>
/// SeasonPlayer
/// </summary>
public class SeasonPlayer : ServerObject
{
    /// <summary>ID</summary>
    private int id;
    /// <summary>Nb of points</summary>
    private int nbPoints;
    /// <summary>Level</summary>
    private int level;
    /// <summary>Whether this player has unclaimed rewards</summary>
    private bool hasUnclaimedRewards;

    /// <summary>Gets the ID</summary>
    public int ID { get { return id; } }
    /// <summary>Gets the amount of points</summary>
    public int NbPoints { get { return nbPoints; } }
    /// <summary>Gets the season player level</summary>
    public int Level { get { return level; } }
    /// <summary>Gets/Sets if this player has unclaimed rewards</summary>
    public bool HasUnclaimedRewards { get { return hasUnclaimedRewards; } set { hasUnclaimedRewards = value; } }

    /// <summary>Constructor with data</summary>
    /// <param name="data">Data for this player</param>
    public SeasonPlayer(Data data)
    {
        // Only HasUnclaimedRewards has a setter, so callers can change that flag locally. ID,
        // points and level keep what the data gave them.
        SetData(data);
    }
}

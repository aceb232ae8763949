/// <summary>
/// Read-only record of a player ID, a character ID, a serial number and a lock flag; nothing here
/// writes them except SetData, which the constructor calls once with the given Data.
/// </summary>
public class CardCertificate : ServerObject
{
    #region PARAMTERS
    /// <summary>
    /// Player object ID.
    /// </summary>
    private int id_player;
    public int PlayerID { get { return id_player; } }

    private int id_character;
    public int CharacterID { get { return id_character; } }

    private int serial;
    public int Serial { get { return serial; } }

    private bool is_locked;
    public bool IsLocked { get { return is_locked; } }

    #endregion PARAMETERS

    #region CONSTRUCTORS
    public CardCertificate(Data data)
    {
        SetData(data);
    }
    #endregion CONSTRUCTORS
}

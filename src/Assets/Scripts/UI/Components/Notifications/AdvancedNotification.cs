/// <summary>
/// Holds one notification's type and the text to display, both read-only after construction. The
/// constructor maps numeric type IDs 1 to 10 onto TYPE values. The enum's declaration order differs
/// from this numbering, so an ID can't be cast directly, and any other ID, such as 0 or 11, becomes
/// NEW_BLOODS_AVAILABLE.
/// </summary>
public struct AdvancedNotification
{

	public enum TYPE
    {

        IMMORTAL_BOT_AVAILABLE,
        IMMORTAL_SLOT_AVAILABLE,
        IMMORTAL_MISSION_AVAILABLE,
        IMMORTAL_WON,
        BOT_AVAILABLE,
        LIVE_AVAILABLE,
        NEW_BLOODS_AVAILABLE,
        METEORA_AVAILABLE,
        VERSUS_EVENT_AVAILABLE,
        COMMUNITY_EVENT_AVAILABLE

    };

    private TYPE type;
    public TYPE Type { get => type; }
    private string valueDisplayed;
    public string ValueDisplayed { get => valueDisplayed; }

    public AdvancedNotification(int typeID, string vD)
    {

        switch (typeID)
        {
            case 1: type = TYPE.NEW_BLOODS_AVAILABLE; break;
            case 2: type = TYPE.VERSUS_EVENT_AVAILABLE; break;
            case 3: type = TYPE.COMMUNITY_EVENT_AVAILABLE; break;
            case 4: type = TYPE.BOT_AVAILABLE; break;
            case 5: type = TYPE.LIVE_AVAILABLE; break;
            case 6: type = TYPE.METEORA_AVAILABLE; break;
            case 7: type = TYPE.IMMORTAL_WON; break;
            case 8: type = TYPE.IMMORTAL_BOT_AVAILABLE; break;
            case 9: type = TYPE.IMMORTAL_SLOT_AVAILABLE; break;
            case 10: type = TYPE.IMMORTAL_MISSION_AVAILABLE; break;
            default: type = TYPE.NEW_BLOODS_AVAILABLE; break;
        }

        valueDisplayed = vD;
    }
}

// Ids of the FAQ questions (`general.faq` {id}) opened from the game.
public class FAQList
{
    public enum FAQ_ID
    {
        IMMORTAL_LOTTERY = 197,
    }
}

/// <summary>
/// Numbers the team battle steps 1 to 6 in order, and adds two forfeit timing values.
/// </summary>
public class TeamBattleConfig
{
    public const int STEP_READY = 1;
    public const int STEP_BANS = 2;
    public const int STEP_PICKS = 3;
    public const int STEP_DECKS = 4;
    public const int STEP_BATTLES = 5;
    public const int STEP_RESULT = 6;

    public const int SECONDES_BETWEEN_FORFEIT = 180;
    public const float FORFEIT_TIMER = 10f;
}

/// <summary>
/// Onboarding: where the player stands in the first steps of the game (sent with the player's data).
/// </summary>
public class Onboarding : ServerObject
{
    /// <summary>Whether the first (tutorial) fight has been played</summary>
    private bool isFightDone;
    /// <summary>Whether the onboarding objectives are all done</summary>
    private bool areObjectivesDone;
    /// <summary>Whether the first onboarding step (opening the missions) is done</summary>
    private bool isFirstStepDone;
    /// <summary>NPC fought in the first fight</summary>
    private int tutorialNPCID;

    public bool IsFightDone { get { return isFightDone; } }
    public bool AreObjectivesDone { get { return areObjectivesDone; } }
    public bool IsFirstStepDone { get { return isFirstStepDone; } set { isFirstStepDone = value; } }
    public int TutorialNPCID { get { return tutorialNPCID; } }

    public Onboarding(Data data)
    {
        SetData(data);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player's onboarding (from the player's data) and starts its steps.
/// </summary>
public class OnboardingMng : MonoBehaviour
{
    public static OnboardingMng Instance;

    // Until the player's data says otherwise, there is no onboarding to do
    private Onboarding onboarding = new Onboarding(new Data(new Dictionary<string, object>
    {
        { "isFightDone", true },
        { "areObjectivesDone", true },
        { "isFirstStepDone", true }
    }));
    private bool fightTutorialStarted;
    private bool faqVisited;

    public Onboarding Onboarding
    {
        get { return onboarding; }
    }

    /// <summary>Whether the current battle is the onboarding's first (tutorial) fight.</summary>
    public bool InFirstFight
    {
        get { return fightTutorialStarted && BattleMng.Instance != null && BattleMng.Instance.IsFirstTutorial(); }
    }

    public bool FAQVisited
    {
        get { return faqVisited; }
        set { faqVisited = value; }
    }

    public OnboardingMng()
    {
        Instance = this;
    }

    public void Init(Data data)
    {
        onboarding = new Onboarding(data);
    }

    /// <summary>
    /// Starts the first fight against the onboarding's tutorial NPC (home when there is none).
    /// </summary>
    public void FightTutorial()
    {
        if (onboarding.TutorialNPCID <= 0)
        {
            ScenesMng.Instance.ShowHome();
            return;
        }
        fightTutorialStarted = true;
        MatchmakingMng.Instance.ChallengeNpc(new Player(onboarding.TutorialNPCID, ""));
    }

    /// <summary>
    /// The player opened the missions: the first onboarding step is done (told once to the server).
    /// </summary>
    public void DoneFirstOnboardingStep()
    {
        if (onboarding.IsFirstStepDone)
        {
            return;
        }
        onboarding.IsFirstStepDone = true;
        API.DoSingleApiCall(new APICall("general.doneOnboardingStep", new Dictionary<string, object>() { { "step", 1 } }, null));
    }
}

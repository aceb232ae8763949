/*
 * Popup that collects ready confirmations for the current team battle before the step timer runs
 * out. Show reads the remaining step time once, as both the total and the time left, so the bar
 * starts full, and Update shrinks it each frame to timeLeft / totalTime. At zero, Update waits two
 * seconds and then, if the popup is still active, requests the battle status from TeamBattleMng.
 * Refresh shows the ready count and disables the button once the local player is ready.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class TeamBattleFoundView : MonoBehaviour
{
    public static TeamBattleFoundView Instance;

    [SerializeField] MotionPopup motionPopup;

    [Header("Elements")]
    [SerializeField] TextMeshProUGUI readyText;
    [SerializeField] Button readyBtn;
    [SerializeField] Image timerBarImg;

    float totalTime;
    float timeLeft;

    public TeamBattleFoundView()
    {
        Instance = this;
    }

    public void Show()
    {
        motionPopup.Show();

        SoundMng.Instance.PlaySFX("teambattles_teamdone", 1f);

        // If the step time is zero or less, Update never runs its countdown, and the bar keeps its
        // previous fill.
        totalTime = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetStepTimeLeft();
        timeLeft = totalTime;

        Refresh();
    }

    public void Update()
    {
        if (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;

            if (timeLeft <= 0)
            {
                timeLeft = 0;
                LeanTween.delayedCall(2.0f, () =>
                {
                    if (this != null && gameObject != null && gameObject.activeSelf)
                    {
                        TeamBattleMng.Instance.GetTeamBattleStatus();
                    }
                });
            }

            timerBarImg.fillAmount = timeLeft / totalTime;
        }
    }

    public void Refresh()
    {
        readyText.text = T._("{0}/{1} players ready", TeamBattleMng.Instance.CurrentTeam.TeamBattle.ReadyPlayersCount(), TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayersCount());
        readyBtn.interactable = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().IsReady == false;
        readyBtn.GetComponent<BounceThis>().enabled = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().IsReady == false;
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    public void OnReady()
    {
        // The button is disabled before the request is sent, which blocks repeated taps. The null
        // callback means nothing runs when the server replies.
        readyBtn.interactable = false;
        readyBtn.GetComponent<BounceThis>().enabled = false;
        TeamBattleHandler.SetReadyInTeamBattle(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, null);
    }
}

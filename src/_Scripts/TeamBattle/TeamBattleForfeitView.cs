/*
 * Popup that counts down a forfeit window and lets the player forfeit the current team battle.
 * Show plays a sound, seeds the countdown from the battle's last-forfeit timestamp and sets
 * whether the button can be pressed. Update drains the timer each frame. Two seconds after it
 * reaches zero, it asks TeamBattleMng for a new battle status if the popup is still active.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamBattleForfeitView : MonoBehaviour
{
    public static TeamBattleForfeitView Instance;

    [SerializeField] MotionPopup motionPopup;

    [Header("Elements")]
    [SerializeField] Image timerBarImg;
    [SerializeField] Button forfeitBtn;

    float timeLeft;

    public TeamBattleForfeitView()
    {
        Instance = this;
    }

    public void Show()
    {
        motionPopup.Show();

        SoundMng.Instance.PlaySFX("teambattles_teamdone", 1f);

        // The time left is the last forfeit plus 10 minus now. For example, a timestamp 3 behind
        // now gives 7 and a bar filled to 0.7.
        timeLeft = TeamBattleMng.Instance.CurrentTeam.TeamBattle.TimestampLastForfeit - AcuteUtils.Timestamp + 10;

        Refresh();
    }

    public void Hide()
    {
        motionPopup.Hide();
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

            timerBarImg.fillAmount = timeLeft / 10;
        }
    }

    public void Refresh()
    {
        forfeitBtn.interactable = TeamBattleMng.Instance.CurrentTeam.TeamBattle.CanForfeit();
    }

    public void OnForfeit()
    {
        TeamBattleHandler.Forfeit(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID,
        () =>
        {
            forfeitBtn.interactable = false;
        });
    }
}

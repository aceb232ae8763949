/*
 * Fills one mission row with its name, an icon loaded from Resources, the description, points, a
 * timer, a progress bar and a completed mark. Several fields are optional and null-checked, so the
 * same script serves row variants that lack them. A mission that names an earlier mission is
 * treated as locked until MissionsView reports that mission as done, and both the description and
 * the click behaviour follow this rule. In progress mode the bar first shows the value from before
 * the latest update, then animates to the current value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class MissionInListPrefab : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI nameText;                 // Name Text
    [SerializeField]
    private Image iconImg;
    [SerializeField]
    private TextMeshProUGUI descriptionText;          // Description text

    [SerializeField]
    private GameObject pointsGroup;
    [SerializeField]
    private TextMeshProUGUI pointsText;

    [SerializeField]
    private TextMeshProUGUI progressionText;          // Progression Text
    [SerializeField]
    private TextMeshProUGUI timerText;                // Timer text
    [SerializeField]
    private Image progressBarImg;                     // Progress bar image
    [SerializeField]
    private Image completedImg;

    [SerializeField]
    private Image bgImg;
    [SerializeField]
    private Image avatarFrameImg;

    [SerializeField]
    private Material battlePassMat;
    [SerializeField]
    private Material battlePassFrameMat;

    private PlayerMission playerMission;                    // The mission
    public PlayerMission PlayerMission { get { return playerMission; } }
    /// <summary>
    /// Set a new mission
    /// </summary>
    /// <param name="pM">The mission</param>
    public void SetMission(PlayerMission pM, bool isMissionProgress = false, System.Action onRewards = null)
    {
        playerMission = pM;
        // Kept only so that OnShowRewards can invoke it; when it is null, that button does
        // nothing.
        onShowRewards = onRewards;

        Refresh(isMissionProgress);
    }

    /// <summary>
    /// Refresh prefab
    /// </summary>
    private void Refresh(bool isMissionProgress)
    {
        nameText.text = playerMission.Mission.Name;
        // The sprite is looked up under "Missions/" followed by the mission's icon name.
        iconImg.sprite = Resources.Load<Sprite>("Missions/" + playerMission.Mission.IconName);

        if (descriptionText != null)
        {
            descriptionText.text = GetDescriptionText(isMissionProgress);
        }

        if (pointsGroup != null)
            pointsGroup.gameObject.SetActive(playerMission.Mission.Points != 0);
        if (pointsText != null)
        {
            pointsText.text = playerMission.Mission.Points.ToString();
        }

        if (timerText != null)
        {
            // A DateEnd of 0 marks a mission with no end. Otherwise the seconds left until DateEnd
            // are shown as days:hours:minutes:seconds, so 90061 seconds reads 01:01:01:01.
            if (playerMission.Mission.DateEnd == 0)
                timerText.text = "Permanent";
            else
                timerText.text = new System.TimeSpan(0, 0, playerMission.Mission.DateEnd - (int)AcuteUtils.Timestamp).ToString(@"dd\:hh\:mm\:ss");
        }

        if (progressBarImg != null && progressionText != null)
        {
            // A finished mission hides the bar, through its parent, and the progression text; the
            // completed image is shown instead.
            progressBarImg.transform.parent.gameObject.SetActive(!playerMission.IsDone);
            progressionText.gameObject.SetActive(!playerMission.IsDone);
            if (!playerMission.IsDone)
            {
                if (isMissionProgress)
                {
                    // With Quantity 7, ProgressSinceLastUpdate 2 and a goal of 10, the row first
                    // reads 5/10.
                    progressionText.text = (playerMission.Quantity - playerMission.ProgressSinceLastUpdate).ToString() + "/" + playerMission.Mission.Quantity.ToString();

                    // The casts keep the division in floating point; integer division would give 0
                    // for every unfinished mission, so 5/10 would fill nothing instead of 0.5.
                    float baseFill = (float)(playerMission.Quantity - playerMission.ProgressSinceLastUpdate) / (float)playerMission.Mission.Quantity;
                    float progressFill = (float)playerMission.Quantity / (float)playerMission.Mission.Quantity;

                    progressBarImg.fillAmount = baseFill;

                    // Half a second later the text changes to 7/10 and the bar tweens from 0.5 to
                    // 0.7 over one second.
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        progressionText.text = playerMission.Quantity.ToString() + "/" + playerMission.Mission.Quantity.ToString();

                        LeanTween.value(gameObject, (float value) =>
                        {
                            progressBarImg.fillAmount = value;
                        }, baseFill, progressFill, 1f);
                    });
                }
                else
                {
                    progressionText.text = playerMission.Quantity.ToString() + "/" + playerMission.Mission.Quantity.ToString();
                    float fill = (float)playerMission.Quantity / (float)playerMission.Mission.Quantity;

                    progressBarImg.fillAmount = fill;
                }
            }
        }

        completedImg.gameObject.SetActive(playerMission.IsDone);

        // A mission whose icon name is "battlepass" uses the battle pass materials for its
        // background and avatar frame.
        if (playerMission.Mission.IconName.Equals("battlepass"))
        {
            bgImg.material = battlePassMat;
            avatarFrameImg.material = battlePassFrameMat;

            // For these missions, a zero or negative point value also hides the parent of the
            // points text.
            if (playerMission.Mission.Points <= 0 && pointsText != null)
            {
                pointsText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Get description text
    /// </summary>
    /// <returns></returns>
    private string GetDescriptionText(bool isMissionProgress)
    {
        // If mission is locked
        if (playerMission.Mission.MissionBeforeID != 0 && !isMissionProgress)
        {
            // A mission with a nonzero MissionBeforeID is locked unless the earlier mission is
            // found and done. Progress mode skips this check and always shows the plain
            // description.
            PlayerMission mBe = null;

            // Find previous mission
            if (HomeScene.Instance != null)
                mBe = HomeScene.Instance.MissionsView.GetMissionByID(playerMission.Mission.MissionBeforeID);

            // If mission before does not exist
            if (mBe == null)
                return T._("Complete a mission to unlock this mission");

            // Check if the mission is done
            if (mBe.IsDone)
                return playerMission.Mission.Description;
            else
                return T._("Complete the mission {0} to unlock this mission", mBe.Mission.Name);
        }
        else
            return playerMission.Mission.Description;
    }


    /// <summary>
    /// Set by SetMission and run by OnShowRewards.
    /// </summary>
    private System.Action onShowRewards;

    public void OnShowRewards()
    {
        if(onShowRewards != null)
        {
            onShowRewards();
        }
    }


    /// <summary>
    /// Display prizes popup
    /// </summary>
    public void OnClick()
    {
        // Follows the same lock rule as GetDescriptionText: an unknown or unfinished earlier
        // mission shows a locked popup, and otherwise the prizes popup opens.
        if (playerMission.Mission.MissionBeforeID != 0)
        {
            PlayerMission mBe = null;

            // Find previous mission
            if (HomeScene.Instance != null)
                mBe = HomeScene.Instance.MissionsView.GetMissionByID(playerMission.Mission.MissionBeforeID);

            // If mission before does not exist
            if (mBe == null)
            {
                GenericPopupView.Instance.Show(T._("This mission is locked"), T._("Complete a mission to unlock this mission"));
                return;
            }

            // If the previous mission is done
            if (mBe.IsDone)
            {
                // Show prizes
                ShowPrizesPopup();
            }
            else
            {
                GenericPopupView.Instance.Show(T._("This mission is locked"), T._("Complete the mission {0} to unlock this mission", mBe.Mission.Name));
                return;
            }
        }
        else
        {
            // Show prizes
            ShowPrizesPopup();
        }
    }

    /// <summary>
    /// Show popup of prizes
    /// </summary>
    private void ShowPrizesPopup()
    {
        // Create prizes string
        string prizesString = "";

        // Prize descriptions are joined with ", ", so "100 gold" and "1 chest" give "100 gold, 1
        // chest"; with no list the popup body stays empty.
        if (playerMission.PrizesDescription != null)
        {
            foreach (string p in playerMission.PrizesDescription)
            {
                if (!prizesString.IsNullOrEmpty())
                    prizesString += ", ";
                prizesString += p;
            }
        }

        // The title holds the name and, on a new line inside font and size tags, the description
        // with the lock text applied.
        GenericPopupView.Instance.Show(playerMission.Mission.Name + "\n<font=\"KOMIKAX_\"><size=32>" + GetDescriptionText(false) + "</size></font>", prizesString);
    }
}

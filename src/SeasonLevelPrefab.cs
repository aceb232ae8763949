/*
 * Shows one season battle-pass level in one of three states: locked, ready to claim, or claimed.
 * SetLevel stores the level and Refresh sets the text, badge size and colour, the shine and the
 * claimed mark. A click fetches and displays the rewards when claimed, claims them when available,
 * or lists their descriptions in a popup when locked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// // HANDLE 1 SEASON BATTLE PASS LEVEL
/// </summary>
public class SeasonLevelPrefab : MonoBehaviour {
    #region VARIABLES
    [SerializeField] private TextMeshProUGUI contentText;
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private GameObject claimShine;
    [SerializeField] private GameObject claimedImg;
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color unselectedColor;

    private SeasonLevel level;
    #endregion
    #region SETTERS
    public void SetLevel(SeasonLevel l) {
        level = l;
        Refresh();
    }
    #endregion
    #region VIEW MANAGEMENT
    private void Refresh() {
        // Text depends on Available first and Claimed second. An unavailable level always shows
        // its unlock requirement, with level.ID filled into the placeholder.
        contentText.text = level.Available ? level.Claimed ? T._("You already unlocked and claimed these rewards") : T._("Touch to claim your season level rewards") : T._("Reach season level {0} to unlock", level.ID);
        // Claimed levels shrink the level badge's parent to 70% size.
        levelText.transform.parent.localScale = level.Claimed ? Vector3.one * 0.7f : Vector3.one;
        levelText.text = level.ID.ToString();
        levelText.color = level.Available ? selectedColor : unselectedColor;
        claimShine.SetActive(level.Available && !level.Claimed);
        claimedImg.SetActive(level.Claimed);
    }
    #endregion
    #region CLICKS
    public void OnClick() {
        if(level.Available) {
            if (level.Claimed) {
                // Get reward display dialog
                MissionsHandler.GetSeasonLevelReward(level, (rewards, rewardsDescription) => {
                    // An already claimed level only displays its rewards again; the descriptions
                    // go unused here.
                    LightRewardsView.Instance.ShowRewards(rewards);
                });
            }
            else {
                // Claim reward
                MissionsHandler.ClaimSeasonLevelReward(level, (rewards) => {
                    RewardsView.Instance.ShowRewards(rewards, null);
                    // After the claim callback, the level is marked claimed locally and redrawn.
                    // Notification icons are then refreshed only in home views that are currently
                    // active.
                    level.Claimed = true;
                    Refresh();

                    if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
                        HomeScene.Instance.HomeView.RefreshNotificationsIcons();
                    if (HomeScene.Instance != null && HomeScene.Instance.MissionsView.isActiveAndEnabled)
                        HomeScene.Instance.MissionsView.RefreshSeasonNotification();
                });
            }
        }
        else {
            // Show rewards in generic
            MissionsHandler.GetSeasonLevelReward(level, (rewards, rewardsDescription) => {
                // Joins the descriptions with commas. For example, ["A", "B"] becomes "A, B", and
                // an empty list leaves the popup body empty.
                string description = "";
                foreach(string d in rewardsDescription) {
                    if (!string.IsNullOrEmpty(description))
                        description += ", ";

                    description += d;
                }

                GenericPopupView.Instance.Show(T._("Season level") + " " + level.ID, description);
            });
        }
    }
    #endregion
}

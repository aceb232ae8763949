/*
 * Shows a list of reward items: ShowRewards stores the list, closes any battle card zoom and info
 * card overlay, then LoadRewards rebuilds one prefab per reward. Hide clears the layout and
 * deactivates the view.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightRewardsView : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently constructed instance.
    /// </summary>
    public static LightRewardsView Instance;

    private List<Reward> rewardsToShow;

    [SerializeField]
    private GameObject rewardPrefab;
    [SerializeField]
    private GameObject cardRewardPrefab;
    [SerializeField]
    private Transform rewardsLayout;

    public LightRewardsView()
    {
        Instance = this;
    }

    public void ShowRewards(List<Reward> rewards)
    {
        if (BattleScene.Instance != null)
        {
            BattleScene.Instance.CardInBattleZoomedUI.CloseZoomNow();
        }

        gameObject.SetActive(true);
        rewardsToShow = rewards;

        if (InfoCardView.Instance.isActiveAndEnabled)
        {
            InfoCardView.Instance.Hide();
        }

        LoadRewards();
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "LightRewardsView");
    }

    private void LoadRewards()
    {
        int i = 0;
        // Destroy is deferred to the end of the frame, so old entries still exist while the new
        // ones are added.
        foreach (Transform t in rewardsLayout)
        {
            Destroy(t.gameObject);
        }

        foreach (Reward reward in rewardsToShow)
        {
            // Rewards typed "card" use the card prefab at scale 40; every other type uses the
            // generic prefab at scale 60. i always points at the same element as reward.
            if (rewardsToShow[i].Type.Equals("card"))
            {
                GameObject rewardGO = Instantiate(cardRewardPrefab, rewardsLayout, false);
                rewardGO.transform.localScale = new Vector3(40, 40, 40);
                rewardGO.GetComponent<RewardCardHandlerPrefab>().SetCard(rewardsToShow[i].Card, true);
            }
            else
            {
                GameObject rewardGO = Instantiate(rewardPrefab, rewardsLayout, false);
                rewardGO.transform.localScale = new Vector3(60, 60, 60);
                rewardGO.GetComponent<RewardPrefab>().SetReward(rewardsToShow[i], true);
            }
            i++;
        }
    }

    public void Hide()
    {
        foreach (Transform t in rewardsLayout)
        {
            Destroy(t.gameObject);
        }

        gameObject.SetActive(false);
    }
}

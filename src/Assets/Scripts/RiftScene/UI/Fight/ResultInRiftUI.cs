/*
 * Runs the result screen shown at the end of a rift run. ShowGameOver reveals the panel, picks a
 * result sound from the fight count and asks RiftMng to end the run. Its callback sets the rift
 * back to the no-run step and hands any rewards to ShowRewards, which spawns one entry per reward.
 * RefreshGameOverInfos fills the stat labels from the current rift as a separate call.
 * OnBackToMenu hides the panel and returns control to RiftScene's step processing, and
 * OnShareToSpot sends a share request through the API.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class ResultInRiftUI : MonoBehaviour
{
    [Header("Game Over")]
    [SerializeField] private GameObject gameOverGroup = null;
    [SerializeField] private TextMeshProUGUI fightsText = null;
    [SerializeField] private TextMeshProUGUI stationsText = null;
    [SerializeField] private TextMeshProUGUI timestampText = null;
    [SerializeField] private TextMeshProUGUI victoriesText = null;
    [SerializeField] private TextMeshProUGUI defeatsText = null;
    [SerializeField] private TextMeshProUGUI drawLeftText = null;
    [SerializeField] private TextMeshProUGUI lifeText = null;

    [SerializeField] private GameObject xpGroup = null;
    [SerializeField] private TextMeshProUGUI xpWonText = null;
    [SerializeField] private TextMeshProUGUI levelText = null;
    [SerializeField] private TextMeshProUGUI totalXpText = null;
    [SerializeField] private Image xpBarImg = null;

    [SerializeField] private Button shareBtn = null;

    [Header("Rewards zone")]
    [SerializeField] private Transform rewardsLayout = null;
    [SerializeField] private GameObject rewardResultPrefab = null;
    [SerializeField] private GameObject cardUIPrefab = null;

    /// <summary>
    /// Reset to zero in ShowGameOver, then summed by ShowRewards from rewards whose type matches
    /// "theriftxp" in any letter case.
    /// </summary>
    private int riftXpWon = 0;

    // Show Game Over Panel
    public void ShowGameOver()
    {
        gameOverGroup.SetActive(true);
        xpGroup.SetActive(false);

        // The cut-off is 30 fights: 29 fights plays "rift_result_bad" and 30 plays "rift_result".
        if (RiftMng.Instance.CurrentRift.FightsCount < 30)
        {
            SoundMng.Instance.PlaySFX("rift_result_bad");
        }
        else
        {
            SoundMng.Instance.PlaySFX("rift_result");
        }

        // Cleared before the run ends, so XP from an earlier result is not added to this one.
        riftXpWon = 0;
        RiftMng.Instance.EndRiftRun((rewards) =>
        {
            // Runs whether or not rewards came back, so the rift always ends in NO_RUN once the
            // callback fires.
            RiftMng.Instance.CurrentRift.Step = RiftConfig.STEP.NO_RUN;

            // A null or empty list spawns nothing in the rewards layout.
            if (rewards != null && rewards.Count > 0)
            {
                ShowRewards(rewards);
            }
        });
    }
    public void Hide()
    {
        gameOverGroup.SetActive(false);
    }
    // Refresh Game Over Group
    public void RefreshGameOverInfos()
    {
        fightsText.text = RiftMng.Instance.CurrentRift.FightsCount.ToString();
        // Rich text with a white "x" and a larger number: stage 5 renders as "x" followed by 5 at
        // size 48.
        stationsText.text = "<color=white>x</color><size=48>" + RiftMng.Instance.CurrentRift.Stage.StageNumber.ToString() + "</size>";
        // Elapsed time is the current timestamp minus the rift's creation value, formatted by
        // TextUtils and suffixed with " ago".
        timestampText.text = TextUtils.GetTimerTextFromSecondsLeft((int)AcuteUtils.Timestamp - RiftMng.Instance.CurrentRift.DateCreation) + " ago";
        victoriesText.text = "<color=white>x</color><size=48>" + RiftMng.Instance.CurrentRift.VictoriesCount.ToString() + "</size>";
        defeatsText.text = "<color=white>x</color><size=48>" + RiftMng.Instance.CurrentRift.DefeatsCount.ToString() + "</size>";
        drawLeftText.text = "<color=white>x</color><size=48>" + RiftMng.Instance.CurrentRift.PicksLeftCount.ToString() + "</size>";
        // Current lives in white with a slash, then the maximum enlarged: 3 of 5 lives renders as
        // "3/" then 5 at size 48.
        lifeText.text = "<color=white>" + RiftMng.Instance.CurrentRift.PlayerLives.ToString() + "/</color><size=48>" + RiftMng.Instance.CurrentRift.PlayerMaxLives.ToString() + "</size>";
    }
    public void ShowRewards(List<Reward> rewards)
    {
        foreach (Reward r in rewards)
        {
            if (r.Type.ToLower().Equals("theriftxp"))
            {
                riftXpWon += System.Convert.ToInt32(r.Value);
            }

            // Card rewards use the card prefab and every other reward uses the generic reward
            // prefab, both parented to the layout without keeping world position.
            if (r.Card != null)
            {
                GameObject obj = Instantiate(cardUIPrefab, rewardsLayout, false);
                obj.GetComponent<CardUIPrefab>().SetCard(r.Card);
            }
            else
            {
                GameObject obj = Instantiate(rewardResultPrefab, rewardsLayout, false);
                obj.GetComponent<RewardResultPrefab>().SetReward(r);
            }
        }
    }

    // On Back to Menu Button
    public void OnBackToMenu()
    {
        MatchmakingMng.Instance.LastBattleRuleID = -99;

        Hide();
        RiftScene.Instance.ProcessStep(false);
    }
    // On Share Button
    public void OnShareToSpot()
    {
        // disable button
        shareBtn.interactable = false;
        // The button stays non-interactable after this; only its label changes again, in the
        // callback.
        shareBtn.GetComponentInChildren<TextMeshProUGUI>().text = "Sharing...";

        string action = "spot.shareExternal";
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("refTypeID", 10);
        parameters.Add("id", PlayerMng.Instance.Player.ID);
        parameters.Add("message", "");

        // The callback sets "Shared !" without reading data or errors.
        APICall request = new APICall(action, parameters, (Data data, ErrorsData errors) =>
        {
            shareBtn.GetComponentInChildren<TextMeshProUGUI>().text = "Shared !";
        });

        API.DoSingleApiCall(request);
    }
}

/*
 * Shows one reward line in a summary. The icon and type label are chosen from the reward's type,
 * and the count is passed in separately rather than read from the reward.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardInSummaryPrefab : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField]
    Image rewardImg;

    [SerializeField]
    TextMeshProUGUI rewardTypeText;
    [SerializeField]
    TextMeshProUGUI countText;

    [Header("Sprites")]
    [SerializeField]
    Sprite[] rewardIcons;

    Reward reward;
    long count;

    public void SetReward(Reward r, long ct)
    {
        reward = r;
        count = ct;
        Refresh();
    }

    void Refresh()
    {

        // Type is lower-cased before matching, so "Credits" and "credits" hit the same case. The
        // three XP and battle-point spellings share icon 1. An unknown type shows its raw type
        // text with icon 0, so rewardIcons needs at least six entries.
        switch (reward.Type.ToLower())
        {
            case "playerxp":
            case "player_xp":
            case "battlepoints":
                rewardTypeText.text = T._("Battle Points");
                rewardImg.sprite = rewardIcons[1];
                break;
            case "valleno":
                rewardTypeText.text = T._("Valleno");
                rewardImg.sprite = rewardIcons[2];
                break;
            case "credits":
                rewardTypeText.text = T._("Credits");
                rewardImg.sprite = rewardIcons[3];
                break;
            case "missionpoints":
                rewardTypeText.text = T._("Mission points");
                rewardImg.sprite = rewardIcons[4];
                break;
            case "characterxp":
                rewardTypeText.text = T._("Character XP");
                rewardImg.sprite = rewardIcons[5];
                break;
            default:
                rewardTypeText.text = reward.Type;
                rewardImg.sprite = rewardIcons[0];
                break;
        }

        // The x is wrapped in a size tag so it renders at size 24 before the number; a count of
        // 1500 shows that x followed by GetCleanNumber's form of 1500.
        countText.text = "<size=24>x</size>" + TextUtils.GetCleanNumber(count);
    }

}

/*
 * Sets a result reward's background sprite and value text from its type in a single pass, with no
 * separate refresh and no animation.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardResultPrefab : MonoBehaviour
{
    [SerializeField]
    Image bgImg;

    [SerializeField]
    TextMeshProUGUI valueText;

    [SerializeField]
    Sprite[] bgSprites;


    Reward reward;

    public void SetReward(Reward r)
	{
		reward = r;
		// The lower-cased type picks bgSprites 1 to 6. The three XP and battle-point spellings
		// share 1 and "theriftxp" uses 6. Any other type uses sprite 0 and puts its raw type name
		// before the value, so value 5 shows the type followed by " x5". bgSprites needs at least
		// seven entries.
		switch (reward.Type.ToLower())
		{
			case "playerxp":
            case "player_xp":
			case "battlepoints":
				bgImg.sprite = bgSprites[1];
				valueText.text = "x" + reward.Value.ToString();
				break;
			case "valleno":
				bgImg.sprite = bgSprites[2];
				valueText.text = "x" + reward.Value.ToString();
				break;
			case "credits":
				bgImg.sprite = bgSprites[3];
				valueText.text = "x" + reward.Value.ToString();
				break;
			case "missionpoints":
				bgImg.sprite = bgSprites[4];
				valueText.text = "x" + reward.Value.ToString();
				break;
            case "characterxp":
                bgImg.sprite = bgSprites[5];
                valueText.text = "x" + reward.Value.ToString();
                break;
            case "theriftxp":
                bgImg.sprite = bgSprites[6];
                valueText.text = "x" + reward.Value.ToString();
                break;
            default:
                bgImg.sprite = bgSprites[0];
                valueText.text = reward.Type + " x" + reward.Value.ToString();
                break;
		}
	}
}

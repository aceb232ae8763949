/*
 * Shows one day of a rewards calendar and handles clicks on it. An available day that is not yet
 * claimed is claimed through RewardsCalendarHandler, whose callback refreshes the calendar view
 * and shows the returned rewards. A claimed day shows its rewards again, and an unavailable day
 * shows a popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewardsCalendarDayPrefab : MonoBehaviour
{
    [SerializeField]
    Image borderImg;

    [SerializeField]
    TextMeshProUGUI dayText;

    [SerializeField]
    GameObject rewardUnlockedGroup;

    [SerializeField]
    GameObject shineGroup;

    [SerializeField]
    Image rewardImg;

    [SerializeField]
    Material grayMat;

    RewardsCalendarDay day;

    public void SetDay(RewardsCalendarDay d)
	{
		day = d;
		borderImg.material = (day.Claimed) ? grayMat : null;
		// The day number appears only on days that are neither available nor claimed; the other
		// days show the unlocked reward group instead.
		dayText.gameObject.SetActive(!day.Available && !day.Claimed);
		// Uses the third '-'-separated part of the ID as the day label, so an ID "x-y-17" shows
		// 17.
		dayText.text = day.ID.Split('-')[2];
		rewardUnlockedGroup.SetActive(day.Available || day.Claimed);
		shineGroup.SetActive(!day.Claimed);
		rewardImg.material = (day.Claimed) ? grayMat : null;
	}

	public void OnClick()
	{
		if (day.Available)
		{
			if (day.Claimed)
			{
                LightRewardsView.Instance.ShowRewards(day.Rewards);
			}
			else
			{
				RewardsCalendarHandler.ClaimRewards(day, delegate (List<Reward> rewards)
				{
					RewardsCalendarView.Instance.Refresh();
					RewardsView.Instance.ShowRewards(rewards, null, false);
				});
			}
		}
		else
		{
			GenericPopupView.Instance.Show(T._("Wait"), T._("Not available yet"));
		}
	}
}

/*
 * Shows a season's name, remaining time, player level and banner in a popup, then fills a scroll
 * list of levels once MissionsHandler returns them. The levels are listed from highest ID to
 * lowest. The scroll is tweened to the first level the player has reached, or to the bottom when
 * no level is reached. A coroutine refreshes the remaining time every real second while the object
 * is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class SeasonLevelPopupView : MonoBehaviour
{
	public static SeasonLevelPopupView Instance = null;

	[SerializeField] MotionPopup motionPopup = default;
	[SerializeField] TextMeshProUGUI seasonName = default;
	[SerializeField] TextMeshProUGUI timeLeftText = default;
	[SerializeField] TextMeshProUGUI seasonLevelText = default;

	[SerializeField] GameObject levelLoader = default;
	[SerializeField] ScrollRect scrollView = default;
	[SerializeField] Transform levelLayout = default;
	[SerializeField] GameObject seasonLevelPrefab = default;
	[SerializeField] Image bannerImg = default;

	MissionSeason currentSeason;
	Coroutine seasonTimerCr;


	public SeasonLevelPopupView()
	{
		Instance = this;
	}

	public void Show(MissionSeason season, SeasonPlayer seasonPlayer)
	{
		currentSeason = season;
		motionPopup.Show();
		levelLoader.SetActive(true);
		seasonName.text = season.Title;
		timeLeftText.text = TextUtils.GetTimerTextFromTimestamp(season.EndTimestamp, true, -1, true) + " " + T._("left");
		Coroutines.SecureStart(SeasonTimer(), ref seasonTimerCr);
		seasonLevelText.text = seasonPlayer.Level.ToString();
		if (!string.IsNullOrEmpty(season.BannerURL))
		{
			ImageAPI.LoadImage(gameObject, season.BannerURL, bannerImg);
		}
		MissionsHandler.GetLevels((List<SeasonLevel> levels) =>
		{
			ShowLevels(levels, seasonPlayer);
		});
	}

	public void Hide()
	{
		// Level entries are destroyed right away, before the popup's hide animation plays.
		foreach (Transform t in levelLayout.transform)
		{
			Destroy(t.gameObject);
		}
		motionPopup.Hide(null);
	}

	void ShowLevels(List<SeasonLevel> levels, SeasonPlayer seasonPlayer)
	{
		levelLoader.SetActive(false);
		bool foundPlayerPosition = false;
		int childIndex = 0;
		// Sorting by ID and then walking backwards puts the highest level first in the layout.
		levels = levels.OrderBy(l => l.ID).ToList();
		if (levels.Count > 0)
		{
			for (int i = levels.Count - 1; i >= 0; i--)
			{
				Instantiate(seasonLevelPrefab, levelLayout, false).GetComponent<SeasonLevelPrefab>().SetLevel(levels[i]);
				// childIndex stops counting at the first level whose ID is at or below the player
				// level: with IDs 1 to 20 and player level 15 it ends at 5.
				if (levels[i].ID <= seasonPlayer.Level && !foundPlayerPosition)
				{
					LeanTween.delayedCall(0.1f, () =>
					{
						MoveScrollToLevel(childIndex);
					});
					foundPlayerPosition = true;
				}
				if (!foundPlayerPosition)
				{
					childIndex++;
				}
			}
		}

		// When no level is reached, including when the list is empty, the list scrolls to the
		// bottom, where the lowest IDs are.
		if (!foundPlayerPosition)
		{
			ScrollRect scroll = levelLayout.GetComponentInParent<ScrollRect>();
			LeanTween.delayedCall(0.1f, () =>
			{
				LeanTween.value(scroll.content.gameObject, (float value) =>
				{
					scroll.verticalNormalizedPosition = value;
				}, scroll.verticalNormalizedPosition, 0, 0.25f);
			});
		}
	}

	public void MoveScrollToLevel(int childIndex)
	{
		// Each child takes an equal share of the normalized scroll; with 20 children and index 5
		// the target is 1 - 5/20 = 0.75.
		float moveValue = 1f / levelLayout.transform.childCount;
		LeanTween.cancel(scrollView.gameObject);
		LeanTween.value(scrollView.gameObject, (float value) =>
		{
			scrollView.verticalNormalizedPosition = value;
		}, scrollView.verticalNormalizedPosition, 1f - (childIndex * moveValue), 0.25f);
	}

	IEnumerator SeasonTimer()
	{
		// The loop ends once the object is inactive. The text is empty when no season is set or
		// its end time has passed.
		while (gameObject.activeSelf)
		{
			if (currentSeason == null)
			{
				timeLeftText.text = "";
			}
			else
			{
				if (currentSeason.EndTimestamp > AcuteUtils.Timestamp)
				{
					timeLeftText.text = currentSeason == null ? "" : TextUtils.GetTimerTextFromTimestamp(currentSeason.EndTimestamp, true, -1, true) + " " + T._("left");
				}
				else
				{
					timeLeftText.text = "";
				}
			}
			yield return new WaitForSecondsRealtime(1f);
		}
	}

	public void OnSeasonInfos()
	{
		GenericToolTipView.Instance.Show(currentSeason.Title, currentSeason.Description);
	}
}

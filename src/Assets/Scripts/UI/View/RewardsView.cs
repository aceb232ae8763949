/*
 * Reveals a list of rewards one by one and then shows a grouped summary. ShowRewards resets all
 * per-showing state and builds one unrevealed object per reward in a horizontal layout. Each
 * touch, or the auto timer, calls ShowNextReward, which scrolls to the next object, reveals it and
 * adds its value. After the last reward, or on skip, the summary groups cards by ID and state and
 * groups other rewards by type. Hide clears the summary, deactivates the view and runs the
 * callback passed to ShowRewards once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class RewardsView : MonoBehaviour
{
	public static RewardsView Instance = null;

	public bool Auto
	{
		get { return auto; }
	}
	[SerializeField] GameObject rewardPrefab = default;
	[SerializeField] GameObject cardRewardPrefab = default;
	[SerializeField] Transform rewardsLayout = default;

	[Header("Pack value")]
	[SerializeField] GameObject packValueGroup = default;
	[SerializeField] TextMeshProUGUI packValueText = default;

	[Header("Summary zone")]
	[SerializeField] GameObject summaryGroup = default;
	[SerializeField] ScrollRect summaryScroll = default;
	[SerializeField] Transform summaryLayout = default;
	[SerializeField] GameObject cardInSummaryPrefab = default;
	[SerializeField] GameObject rewardInSummaryPrefab = default;

	[Header("Auto")]
	[SerializeField] TextMeshProUGUI autoText = default;


	List<Reward> rewardsToShow;
	List<GameObject> rewardsObjects;

	/// <summary>
	/// Summary tallies: the number of copies for each card (ID plus state), and the summed value
	/// for each non-card reward type; BuildSummary fills them.
	/// </summary>
	Dictionary<CardInReward, int> cardsInSummaryToShow;
	Dictionary<Reward, long> rewardsInSummaryToShow;

	/// <summary>
	/// Index of the reward currently revealed; it is -1 before the first touch.
	/// </summary>
	int currentReward = -1;
	int scrollTweenID = -1;
	/// <summary>
	/// IDs of cards already opened through ShowNewCard during this showing, so IsNewCard returns
	/// false for them afterwards.
	/// </summary>
	List<int> newCardsDisplayedIDs;
	Action onRewardsShown;

	/// <summary>
	/// Running total that the pack value text shows. AddToPackValue updates it at once while the
	/// text animates toward it.
	/// </summary>
	long currentPackValue;

	bool auto;


	public RewardsView()
	{
		Instance = this;
	}

	/// <summary>
	/// Takes raw JSON data. The argument must be a List&lt;object&gt;; each item is wrapped in Data
	/// and turned into a Reward before the typed overload is called.
	/// </summary>
	public void ShowRewards(object rewardsList, Action callback = null, bool isPack = false)
	{
		List<Reward> rs = new List<Reward>();
		foreach (object json in rewardsList as List<object>)
		{
			rs.Add(new Reward(new Data(json)));
		}
		ShowRewards(rs, callback, isPack);
	}
	public void ShowRewards(List<Reward> rewards, Action callback = null, bool isPack = false)
	{
		onRewardsShown = callback;
		if (BattleScene.Instance != null)
			BattleScene.Instance.CardInBattleZoomedUI.CloseZoomNow();

		gameObject.SetActive(true);
		// Every showing starts in manual mode with fresh tracking collections, and the layout sits
		// at x -3, which is where ShowNextReward places reward 0.
		auto = false;
		RefreshAutoButton();
		newCardsDisplayedIDs = new List<int>();
		cardsInSummaryToShow = new Dictionary<CardInReward, int>();
		rewardsInSummaryToShow = new Dictionary<Reward, long>();
		rewardsToShow = rewards;
		currentReward = -1;
		rewardsLayout.transform.localPosition = new Vector3(-3, -0.5f, 0);
		if (InfoCardView.Instance.isActiveAndEnabled)
			InfoCardView.Instance.Hide();

		LoadRewards();
		currentPackValue = 0;
		packValueText.text = "0";
		packValueGroup.SetActive(isPack);
		FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "RewardsView");
	}

	void LoadRewards()
	{
		int c = 0;
		foreach (Transform t in rewardsLayout)
		{
			Destroy(t.gameObject);
		}
		rewardsObjects = new List<GameObject>();
		foreach (Reward r in rewardsToShow)
		{
			// Rewards of type "card" get the card prefab and all others get the generic prefab,
			// both created unrevealed; rewardsObjects keeps the same order as rewardsToShow.
			if (rewardsToShow[c].Type.Equals("card"))
			{
				GameObject gO = Instantiate(cardRewardPrefab, rewardsLayout, false);
				gO.GetComponent<RewardCardHandlerPrefab>().SetCard(rewardsToShow[c].Card, false);
				rewardsObjects.Add(gO);
			}
			else
			{
				GameObject gO = Instantiate(rewardPrefab, rewardsLayout, false);
				gO.GetComponent<RewardPrefab>().SetReward(rewardsToShow[c], false);
				rewardsObjects.Add(gO);
			}
			c++;
		}
	}

	void ShowNextReward()
	{
		if (currentReward < rewardsObjects.Count - 1)
		{
			currentReward++;
			if (scrollTweenID != -1)
			{
				LeanTween.cancel(scrollTweenID);
				scrollTweenID = -1;
			}
			// The layout x is -3 minus 5.5 per index, so reward 2 sits at x -14. Any running
			// scroll tween is cancelled, so quick touches jump to the latest target.
			scrollTweenID = LeanTween.moveLocalX(rewardsLayout.gameObject, currentReward * -5.5f - 3, 0.2f).setOnComplete(() =>
			{
				scrollTweenID = -1;
			}).uniqueId;
			if (rewardsObjects[currentReward].GetComponent<RewardCardHandlerPrefab>() != null)
			{
				rewardsObjects[currentReward].GetComponent<RewardCardHandlerPrefab>().ShowCard(false);
				// Only card rewards add to the pack value.
				AddToPackValue(rewardsObjects[currentReward].GetComponent<RewardCardHandlerPrefab>().GetCardValue());
			}
			else if (rewardsObjects[currentReward].GetComponent<RewardPrefab>() != null)
			{
				rewardsObjects[currentReward].GetComponent<RewardPrefab>().ShowReward();
			}
			// Only five revealed rewards stay visible; revealing index 7 hides index 2.
			if (currentReward > 4)
			{
				if (rewardsObjects[currentReward - 5].GetComponent<RewardCardHandlerPrefab>() != null)
				{
					rewardsObjects[currentReward - 5].GetComponent<RewardCardHandlerPrefab>().HideCard();
				}
				else if (rewardsObjects[currentReward - 5].GetComponent<RewardPrefab>() != null)
				{
					rewardsObjects[currentReward - 5].GetComponent<RewardPrefab>().HideReward();
				}
			}
			if (auto)
			{
				// Auto mode chains a reveal every 0.4 seconds, and this check stops the chain once
				// the view is deactivated.
				LeanTween.delayedCall(0.4f, () =>
				{
					if (gameObject.activeSelf && rewardsObjects != null)
					{
						ShowNextReward();
					}
				});
			}
		}
		else
		{
			// A single reward closes the view directly instead of showing a one-line summary.
			if (rewardsToShow.Count <= 1)
			{
				Hide();
				return;
			}
			ShowRewardsSummary();
		}
	}

	public void OnTouch()
	{
		// In auto mode the timed chain drives the reveal, so touches are ignored.
		if (auto)
		{
			return;
		}
		ShowNextReward();
	}


	void BuildSummary()
	{
		bool foundSomething;
		foreach (Reward r in rewardsToShow)
		{
			foundSomething = true;
			if (r.Card != null)
			{
				// Loops over a copy of the keys so counts can be written inside the loop; the
				// first CardInReward seen for each ID and state becomes the summary key.
				foreach (CardInReward cIR in cardsInSummaryToShow.Keys.ToList())
				{
					if (cIR.ID == r.Card.ID && cIR.State.Equals(r.Card.State))
					{
						cardsInSummaryToShow[cIR] += 1;
						foundSomething = false;
						break;
					}
				}
				if (foundSomething)
				{
					cardsInSummaryToShow.Add(r.Card, 1);
				}
			}
			else
			{
				// Non-card rewards merge by Type: two rewards of one type worth 100 and 50 give
				// one entry of 150, keyed by the first of them.
				foreach (Reward rT in rewardsInSummaryToShow.Keys.ToList())
				{
					if (rT.Type.Equals(r.Type))
					{
						rewardsInSummaryToShow[rT] += r.Value;
						foundSomething = false;
						break;
					}
				}
				if (foundSomething)
				{
					rewardsInSummaryToShow.Add(r, r.Value);
				}
			}
		}
	}

	void ShowRewardsSummary()
	{
		if (summaryLayout.childCount > 0) return; // already shown (skipped, then the last cards flipped)
		BuildSummary();
		summaryGroup.SetActive(true);

		foreach (KeyValuePair<Reward, long> kv in rewardsInSummaryToShow)
		{
			Instantiate(rewardInSummaryPrefab, summaryLayout, false).GetComponent<RewardInSummaryPrefab>().SetReward(kv.Key, kv.Value);
		}
		// Card lines are sorted by card name.
		foreach (KeyValuePair<CardInReward, int> kv in cardsInSummaryToShow.OrderBy(kv => kv.Key.Name))
		{
			Instantiate(cardInSummaryPrefab, summaryLayout, false).GetComponent<CardInSummaryPrefab>().SetCard(kv.Key, kv.Value);
		}
	}

	public void Hide()
	{
		// The scroll reset and child removal let the next summary start empty, and
		// ShowRewardsSummary's child-count check depends on that.
		summaryScroll.verticalNormalizedPosition = 1;
		foreach (Transform t in summaryLayout)
		{
			Destroy(t.gameObject);
		}
		summaryGroup.SetActive(false);
		GenericFXsUI.Instance.HideVallenoWon();
		gameObject.SetActive(false);
		// The callback is cleared after it runs, so it fires at most once per ShowRewards call.
		if (onRewardsShown != null)
		{
			onRewardsShown();
			onRewardsShown = null;
		}
	}

	public void ShowNewCard(CardInReward c)
	{
		// Opening a new card's info turns auto mode off, which stops the reveal chain.
		auto = false;
		RefreshAutoButton();
		newCardsDisplayedIDs.Add(c.ID);
		InfoCardView.Instance.ShowCardInfos(c, "#new", c.Level, c.State, false, null);
	}

	/// <summary>
	/// A card counts as new unless it was already shown through ShowNewCard or is owned more times
	/// than it appears in this reward list. With two copies of an ID in the list, TotalOwned 2
	/// returns true and 3 returns false.
	/// </summary>
	public bool IsNewCard(Card c)
	{
		if (newCardsDisplayedIDs.Contains(c.ID))
		{
			return false;
		}
		if (c.CollectionData.TotalOwned > GetCardIDCountInPack(c.ID))
		{
			return false;
		}
		return true;
	}
	int GetCardIDCountInPack(int id)
	{
		int c = 0;
		foreach (Reward r in rewardsToShow)
		{
			if (r.Card != null && r.Card.ID == id)
			{
				c++;
			}
		}
		return c;
	}

	public void AddToPackValue(long v)
	{
		// Cancels the count and scale tweens running on the text, then counts from the old total
		// to the new one after a 0.4 second delay with a short 1.1x pulse. The total itself
		// updates at once, so a quick second call starts from the right value.
		LeanTween.cancel(packValueText.gameObject);
		LeanTween.value(packValueText.gameObject, (float value) =>
		{
			packValueText.text = TextUtils.GetCleanNumber((long)value);
		}, currentPackValue, currentPackValue + v, 0.2f).setDelay(0.4f);
		LeanTween.scale(packValueText.gameObject, Vector3.one * 1.1f, 0.2f).setDelay(0.2f);
		LeanTween.scale(packValueText.gameObject, Vector3.one, 0.2f).setDelay(0.5f);
		currentPackValue += v;
	}

	/// <summary>
	/// Skipping leaves unrevealed rewards unflipped, but the summary still lists every reward
	/// because BuildSummary reads rewardsToShow.
	/// </summary>
	public void OnSkipOpening()
	{
		ShowRewardsSummary();
	}
	public void OnAutoOpen()
	{
		// Turning auto on reveals the next reward at once and starts the 0.4 second chain.
		auto = !auto;
		RefreshAutoButton();
		if (auto)
		{
			ShowNextReward();
		}
	}
	void RefreshAutoButton()
	{
		autoText.text = T._("Automatic") + " : " + (auto ? "<color=green>" + T._("ON") + "</color>" : "<color=red>" + T._("OFF") + "</color>");
	}
}

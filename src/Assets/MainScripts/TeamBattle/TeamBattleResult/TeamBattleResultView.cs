/*
 * Presents the end screen of a team battle from the current team's stored result. Show picks the
 * win, draw or lose heading, fills the four player slots, places the XP panel beside the local
 * player's slot and starts the AnimateResult coroutine. That coroutine reveals the heading,
 * players, lives, win badges, rewards and score in timed steps. XP and league data are applied
 * separately in the PlayerMng.LoadPlayer callback, whose delayed tweens first check that the view
 * still exists and is active. OnDisable stops the coroutine, and OnContinue ends the battle before
 * hiding.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamBattleResultView : MonoBehaviour
{
	public static TeamBattleResultView Instance;
	[SerializeField][Header("Result Text")] private TextMeshProUGUI winText;
	[SerializeField] private TextMeshProUGUI drawText;
	[SerializeField] private TextMeshProUGUI loseText;

	[SerializeField][Header("Players")] private PlayerInTeamResultUI playerInFirstTeam1UI;
	[SerializeField] private PlayerInTeamResultUI playerInFirstTeam2UI;
	[SerializeField] private PlayerInTeamResultUI playerInSecondTeam1UI;
	[SerializeField] private PlayerInTeamResultUI playerInSecondTeam2UI;

	[SerializeField] [Header("Xp group")] private GameObject xpGroup;
	[SerializeField] private TextMeshProUGUI xpGainText;
	[SerializeField] private TextMeshProUGUI xpText;
	[SerializeField] private Image xpGauge;
	[SerializeField] [Header("Xp Sprites")] private Sprite normalXpBarSprite;
	[SerializeField] private Sprite ultraXpBarSprite;
	[SerializeField] private Sprite normalXpBarBgSprite;
	[SerializeField] private Sprite ultraXpBarBgSprite;
	[SerializeField] private Material ultraXpBarMat;
	
	[SerializeField] [Header("Rewards zone")] private Transform rewardsLayout;
	[SerializeField] private GameObject rewardResultPrefab;
	[SerializeField] private GameObject cardUIPrefab;

	[SerializeField] [Header("Score zone")] private TextMeshProUGUI scoreText;

	[SerializeField] [Header("Teams lifes")] private TextMeshProUGUI team1LifeText;
	[SerializeField] private TextMeshProUGUI team2LifeText;

	[SerializeField] [Header("Teams won")] private Image team1WonImg;
	[SerializeField] private Image team1LostImg;
	[SerializeField] private Image team2WonImg;
	[SerializeField] private Image team2LostImg;

	private TextMeshProUGUI currentResultText;
	/// <summary>
	/// Handle of the running AnimateResult sequence, kept so OnDisable can stop it if the view is
	/// hidden partway through.
	/// </summary>
	private Coroutine animateResultCr;

	public TeamBattleResultView()
	{
		Instance = this;
	}

	public void OnDisable()
	{
		Coroutines.SecureStop(ref animateResultCr);
	}

	public void Show()
	{
		gameObject.SetActive(true);

		winText.gameObject.SetActive(false);
		drawText.gameObject.SetActive(false);
		loseText.gameObject.SetActive(false);

		team1WonImg.gameObject.SetActive(false);
		team1LostImg.gameObject.SetActive(false);
		team2WonImg.gameObject.SetActive(false);
		team2LostImg.gameObject.SetActive(false);

		// Draw
		if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.WinningTeamID == 0)
		{
			// A WinningTeamID of 0 is read as a draw; any other value is settled by HasWon on the
			// result.
			drawText.gameObject.SetActive(true);
			currentResultText = drawText;
		}
		else if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.HasWon()) // Won
		{
			winText.gameObject.SetActive(true);
			currentResultText = winText;
		}
		else // Lose
		{
			loseText.gameObject.SetActive(true);
			currentResultText = loseText;
		}

		// Set players UI
		playerInFirstTeam1UI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattleWithID(TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[0].Players[0].ID));
		// The four slots read Teams[0] and Teams[1], players 0 and 1 of each, so the result must
		// hold two teams of at least two players each or this indexing throws.
		playerInFirstTeam2UI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattleWithID(TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[0].Players[1].ID));

		playerInSecondTeam1UI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattleWithID(TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[1].Players[0].ID));
		playerInSecondTeam2UI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattleWithID(TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[1].Players[1].ID));

		// The XP panel sits at an offset of (70, 60) from the first slot whose IsPlayer returns
		// true, checked in slot order; if no slot matches, the panel keeps its previous position.
		if(playerInFirstTeam1UI.IsPlayer())
			xpGroup.transform.localPosition = playerInFirstTeam1UI.transform.localPosition + new Vector3(70, 60);
		else if(playerInFirstTeam2UI.IsPlayer())
			xpGroup.transform.localPosition = playerInFirstTeam2UI.transform.localPosition + new Vector3(70, 60);
		else if(playerInSecondTeam1UI.IsPlayer())
			xpGroup.transform.localPosition =playerInSecondTeam1UI.transform.localPosition + new Vector3(70, 60);
		else if(playerInSecondTeam2UI.IsPlayer())
			xpGroup.transform.localPosition = playerInSecondTeam2UI.transform.localPosition + new Vector3(70, 60);

		// The XP panel starts at zero scale and pops in one second after the player data has
		// loaded, then shrinks again two seconds later.
		PlayerMng.Instance.LoadPlayer(gameObject, () =>
		{
			xpGroup.transform.localScale = Vector3.zero;
			LeanTween.delayedCall(1f, () =>
			{
				// Hide may have deactivated the view during the delay, so the update is skipped
				// when the object is gone or inactive.
				if (this == null || gameObject == null || !gameObject.activeSelf) return;
				
				// A level gain shows the "Level up" text; otherwise the gain is CurrentLevelPoints
				// minus OldXP, for example 340 - 300 gives "+40".
				xpGainText.text = PlayerMng.Instance.Player.OldLevel < PlayerMng.Instance.Player.LevelNumber ? T._("Level up") : "+" + (PlayerMng.Instance.Player.CurrentLevelPoints - PlayerMng.Instance.Player.OldXP);
				xpText.text = PlayerMng.Instance.Player.CurrentLevelPoints + "/" + PlayerMng.Instance.Player.NextLevelPoints + " xp";
				// The fill is the fraction of the current level done, for example 340 / 500 gives
				// 0.68.
				xpGauge.fillAmount = PlayerMng.Instance.Player.CurrentLevelPoints / (float) PlayerMng.Instance.Player.NextLevelPoints;

				// Levels above 1000 switch the bar, its background and its material to the ultra
				// set; at 1000 or below the material is cleared to null.
				xpGauge.transform.parent.GetComponent<Image>().sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarBgSprite : normalXpBarBgSprite;
				xpGauge.sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarSprite : normalXpBarSprite;
				xpGauge.material = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarMat : null;
				LeanTween.scale(xpGroup, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutElastic);

				LeanTween.delayedCall(2f, () =>
				{
					if (this == null || gameObject == null || !gameObject.activeSelf) return;
					
					LeanTween.scale(xpGroup, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInElastic);
				});
			});
			
			// The rank-up animation plays only when the stored old league differs from the current
			// one, and SyncLeague is called straight after it starts.
			if (PlayerMng.Instance.Player.OldEFCLeague != PlayerMng.Instance.Player.EFCleague)
			{
				GenericFXsUI.Instance.ShowRankUpAnim(PlayerMng.Instance.Player.OldEFCLeague, PlayerMng.Instance.Player.EFCleague, null);
				PlayerMng.Instance.Player.SyncLeague();
			}
		});

		Coroutines.SecureStart(AnimateResult(currentResultText), ref animateResultCr);
	}

	private IEnumerator AnimateResult(TextMeshProUGUI currentResultText)
	{
		// The heading starts invisible at 15 times its size; after 0.1s it fades in and shrinks to
		// normal over 0.3s, then the first ShakeThis found in the children shakes the view.
		currentResultText.alpha = 0f;
		currentResultText.transform.localScale = Vector3.one*15f;
		LeanTween.delayedCall(0.1f, () =>
		{
			currentResultText.AlphaText(1f, 0.3f);
			LeanTween.scale(currentResultText.gameObject, Vector3.one, 0.3f).setOnComplete(() => { GetComponentInChildren<ShakeThis>().Shake(8f, 0.3f); });
		});

		// Player slots, life counts and score are reset before the reveal, so a view that is shown
		// again starts from a blank state.
		playerInFirstTeam1UI.gameObject.transform.localScale = Vector3.zero;
		playerInFirstTeam2UI.gameObject.transform.localScale = Vector3.zero;
		playerInSecondTeam1UI.gameObject.transform.localScale = Vector3.zero;
		playerInSecondTeam2UI.gameObject.transform.localScale = Vector3.zero;
		team1LifeText.text = "0";
		team2LifeText.text = "0";
		scoreText.text = "";

		// After 0.5s the four slots pop in one after another, 0.2s apart, in the same order as
		// they were filled in Show.
		yield return new WaitForSeconds(0.5f);

		LeanTween.scale(playerInFirstTeam1UI.gameObject, Vector3.one, 0.2f);
		
		yield return new WaitForSeconds(0.2f);
		
		LeanTween.scale(playerInFirstTeam2UI.gameObject, Vector3.one, 0.2f);
		
		yield return new WaitForSeconds(0.2f);
		
		LeanTween.scale(playerInSecondTeam1UI.gameObject, Vector3.one, 0.2f);
		
		yield return new WaitForSeconds(0.2f);
		
		LeanTween.scale(playerInSecondTeam2UI.gameObject, Vector3.one, 0.2f);
		
		yield return new WaitForSeconds(0.2f);

		// Each team's life count rises from 0 over 0.5s, with the second count starting 0.2s after
		// the first.
		team1LifeText.CountFromTo(0, TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[0].Life, 0.5f);
		
		yield return new WaitForSeconds(0.2f);
		
		team2LifeText.CountFromTo(0, TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[1].Life, 0.5f);
		
		yield return new WaitForSeconds(0.25f);

		// The win badge goes to the team whose ID equals WinningTeamID and the lost badge to the
		// other team; if neither ID matches, no badge is shown.
		if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.WinningTeamID == TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[0].ID)
		{
			team1WonImg.gameObject.SetActive(true);
			team1WonImg.transform.localScale = Vector3.zero;
			LeanTween.scale(team1WonImg.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutElastic);
			team2LostImg.gameObject.SetActive(true);
			team2LostImg.transform.localScale = Vector3.zero;
			LeanTween.scale(team2LostImg.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutElastic);
		}
		
		else if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.WinningTeamID == TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.Teams[1].ID)
		{
			team1LostImg.gameObject.SetActive(true);
			team1LostImg.transform.localScale = Vector3.zero;
			LeanTween.scale(team1LostImg.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutElastic);
			team2WonImg.gameObject.SetActive(true);
			team2WonImg.transform.localScale = Vector3.zero;
			LeanTween.scale(team2WonImg.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutElastic);
		}

		yield return new WaitForSeconds(0.25f);

		// Reward entries from any earlier showing are destroyed before the current player's
		// rewards are added.
		foreach (Transform child in rewardsLayout)
			Destroy(child.gameObject);

		foreach (Reward reward in TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.GetPlayerInResult().Rewards)
		{
			// Rewards with a Card use the card prefab; every other reward uses the generic reward
			// result prefab.
			if (reward.Card != null)
			{
				GameObject instantiatedCardUIPrefab = Instantiate(cardUIPrefab, rewardsLayout, false);
				instantiatedCardUIPrefab.transform.localScale = Vector3.zero;
				LeanTween.scale(instantiatedCardUIPrefab, Vector3.one, 0.2f);
				instantiatedCardUIPrefab.GetComponent<CardUIPrefab>().SetCard(reward.Card, 0);
			}
			else
			{
				GameObject instantiatedGarmentRewardResultPrefab = Instantiate(rewardResultPrefab, rewardsLayout, false);
				instantiatedGarmentRewardResultPrefab.GetComponent<RewardResultPrefab>().SetReward(reward);
				LeanTween.scale(instantiatedGarmentRewardResultPrefab, Vector3.one, 0.2f);
			}

			// Rewards appear 0.05s apart, so ten rewards take about half a second.
			yield return new WaitForSeconds(0.05f);
		}

		// The ScrollRect is expected on the layout's grandparent, and its vertical position is
		// tweened from 1 to 0 over 0.5s, which scrolls from the top down to the last reward.
		ScrollRect rewardsScroll = rewardsLayout.transform.parent.parent.GetComponent<ScrollRect>();
		LeanTween.value(rewardsLayout.transform.parent.parent.gameObject, value => { rewardsScroll.verticalNormalizedPosition = value; }, 1f, 0f, 0.5f);

		int i = 0;
		SoundMng.Instance.PlaySFX("result_score");
		int score = TeamBattleMng.Instance.CurrentTeam.TeamBattle.Result.GetPlayerInResult().NewScore;
		// The score counts up in about 20 steps, for example 150 gives floor(7.5) = 7, so the
		// display runs 0, 7, 14 … 147. Scores of 20 or less step by 1.
		int incrementScore = score > 20 ? Mathf.FloorToInt(score / 20f) : 1;

		// A score of 0 or less skips the loop entirely, and the exact value is then written below.
		while (i < score)
		{
			scoreText.text = i.ToString();
			i += incrementScore;
			yield return new WaitForSeconds(0.025f);
		}

		// The loop stops below or at the score, so the exact value is set at the end before the
		// bounce plays.
		scoreText.text = score.ToString();
		scoreText.GetComponent<BounceEffect>().Bounce(true, 0.1f);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Refresh()
	{
	}

	public void OnContinue()
	{
		// The view hides only after EndTeamBattle calls back with the current battle's ID.
		TeamBattleHandler.EndTeamBattle(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, () =>
		{
			Hide();
		});
	}
}

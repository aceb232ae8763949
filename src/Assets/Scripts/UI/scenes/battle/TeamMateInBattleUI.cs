/*
 * Drives the teammate panel in a team battle. It loads the mate's and the opposing mate's avatars
 * and toggles button groups on avatar clicks. It also sends and shows help requests as timed
 * bubbles, and animates team-battle ability bonuses onto the life and pillz counters. Show must
 * run before the other methods, because it stores the mate references and captures the ability
 * icons' start positions that later animations use. The two help bubbles chain three LeanTween
 * steps (pop in, a 2 s wait, pop out) and keep the current step's id, so a repeat call or
 * OnDisable can cancel the chain.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Team mate in battle UI
/// <summary>
public class TeamMateInBattleUI : MonoBehaviour
{
	[SerializeField]
	private TeamEmotesUI teamEmotesUI;
	[SerializeField]
	private Image mateAvatarImg;
	[SerializeField]
	private GameObject mateButtonsGroup;
	[SerializeField]
	private GameObject myButtonsGroup;
	[SerializeField]
	private GameObject helpBubbleGroup;
	[SerializeField]
	private GameObject askedMate;
	public TeamEmotesUI TeamEmotesUI
	{
		get
		{
			return teamEmotesUI;
		}
	}

	// TEAM BATTLE ABILITY
	[Header("Team Battle Abilities")]
	[SerializeField]
	private TextMeshProUGUI abilityText;
	[SerializeField]
	private Image abilityHeartImg;
	[SerializeField]
	private Image abilityPillzImg;

	/// <summary>
	/// -1 means no bubble chain is running; otherwise the id is that of whichever step of the chain
	/// is currently live.
	/// </summary>
	private int sendHelpTweenID = -1;
	private int askedHelpTweenID = -1;
	private PlayerInTeamBattle mate;
	private PlayerInTeamBattle opponentMate;
	private Vector3 baseAbilityIconsPos;
	private Vector3 baseOpponentAbilityIconsPos;

	// OPPONENT TEAM BATTLE ABILITY
	[Header("Opponent")]
	[SerializeField]
	private GameObject opponentMateAvatarGroup;
	[SerializeField]
	private Image opponentMateAvatarImg;
	[SerializeField]
	private TextMeshProUGUI opponentAbilityText;
	[SerializeField]
	private Image opponentAbilityHeartImg;
	[SerializeField]
	private Image opponentAbilityPillzImg;


	/// <summary>
	/// Stops any bubble chain when the panel is disabled, so no pending callback later reactivates
	/// or hides a bubble.
	/// </summary>
	protected void OnDisable()
	{
		if (sendHelpTweenID != -1)
		{
			LeanTween.cancel(sendHelpTweenID);
			sendHelpTweenID = -1;
		}
		if (askedHelpTweenID != -1)
		{
			LeanTween.cancel(askedHelpTweenID);
			askedHelpTweenID = -1;
		}
	}

	public void Show(PlayerInTeamBattle m, PlayerInTeamBattle oM)
	{
		gameObject.SetActive(true);
		opponentMateAvatarGroup.SetActive(true);

		mate = m;
		opponentMate = oM;

		// The ability icons are moved by later animations, so their world start positions are
		// captured here on each Show.
		baseAbilityIconsPos = abilityHeartImg.transform.position;
		baseOpponentAbilityIconsPos = opponentAbilityHeartImg.transform.position;

		Refresh();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private void Refresh()
	{
		// GET TEAM MATE PICTURE
		ImageAPI.LoadImage(gameObject, mate.PictureURL, mateAvatarImg);
		ImageAPI.LoadImage(gameObject, opponentMate.PictureURL, opponentMateAvatarImg);
	}

	/// <summary>
	/// If either button group is open, both close; otherwise the "my" buttons open when this mate
	/// is the local player and the mate buttons open for anyone else.
	/// </summary>
	public void OnAvatarClick()
	{
		if (mateButtonsGroup.activeSelf || myButtonsGroup.activeSelf)
		{
			mateButtonsGroup.SetActive(false);
			myButtonsGroup.SetActive(false);
		}
		else
		{
			if (mate.ID == PlayerMng.Instance.Player.ID)
				myButtonsGroup.SetActive(true);
			else
				mateButtonsGroup.SetActive(true);
		}
	}

	/// <summary>
	/// Sends an ask-help event to the mate with empty payloads, shows the local confirmation bubble
	/// and closes the mate buttons.
	/// </summary>
	public void OnNeedHelp()
	{
		SocketMng.Instance.SendDirectEvent(mate.ID, SocketMng.EVENT_TYPE.ASK_TEAMMATE_HELP, "", "");
		ShowAskedHelp();
		mateButtonsGroup.SetActive(false);
	}

	/// <summary>
	/// The bubble's y offset is 145 when the mate is the local player, otherwise 0. Cancelling a
	/// running chain first makes a repeat request restart the bubble from scale zero.
	/// </summary>
	public void ShowNeedHelp()
	{
		SoundMng.Instance.PlaySFX("teambattles_tip", 1.0f);

		// Show help bubble for opponent
		if (sendHelpTweenID != -1)
		{
			LeanTween.cancel(sendHelpTweenID);
			sendHelpTweenID = -1;
		}
		helpBubbleGroup.gameObject.SetActive(true);
		helpBubbleGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(helpBubbleGroup.GetComponent<RectTransform>().anchoredPosition.x, mate.ID == PlayerMng.Instance.Player.ID ? 145.0f : 0.0f);
		helpBubbleGroup.transform.localScale = Vector3.zero;
		// Each completion overwrites sendHelpTweenID with the next step's uniqueId, so a cancel
		// always targets the live step. The last step resets the id to -1 after roughly 2.5 s in
		// total.
		sendHelpTweenID = LeanTween.scale(helpBubbleGroup, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack)
			.setOnComplete(() =>
			{
				sendHelpTweenID = LeanTween.delayedCall(2.0f, () =>
				{
					sendHelpTweenID = LeanTween.scale(helpBubbleGroup, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack)
					.setOnComplete(() =>
					{
						sendHelpTweenID = -1;
						helpBubbleGroup.gameObject.SetActive(false);
					}).uniqueId;
				}).uniqueId;
			}).uniqueId;
	}

	/// <summary>
	/// Same three-step bubble as ShowNeedHelp, tracked by askedHelpTweenID and shown on the asking
	/// player's side.
	/// </summary>
	public void ShowAskedHelp()
	{
		// Show asked bubble for player
		if (askedHelpTweenID != -1)
		{
			LeanTween.cancel(askedHelpTweenID);
			askedHelpTweenID = -1;
		}
		askedMate.gameObject.SetActive(true);
		askedMate.transform.localScale = Vector3.zero;
		askedHelpTweenID = LeanTween.scale(askedMate, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack)
			.setOnComplete(() =>
			{
				askedHelpTweenID = LeanTween.delayedCall(2.0f, () => 
				{
					askedHelpTweenID = LeanTween.scale(askedMate, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack)
					.setOnComplete(() =>
					{
						askedHelpTweenID = -1;
						askedMate.gameObject.SetActive(false);
					}).uniqueId;
				}).uniqueId;
			}).uniqueId;
	}

	/// <summary>
	/// Both watch handlers call the same swap, so either button toggles between the two battles.
	/// </summary>
	public void OnWatchMateFight()
	{
		TeamBattleMng.Instance.SwapWatchingBattle();
	}

	public void OnWatchMyFight()
	{
		TeamBattleMng.Instance.SwapWatchingBattle();
	}


	/// <summary>
	/// Animates an ability bonus for the local side. The text pops in over 0.75 s and shrinks over
	/// 0.75 s. Then a heart and/or pillz icon flies in 0.5 s to the player's counter, after which
	/// floating text appears and the counter changes. Every callback re-checks this and gameObject,
	/// because the panel may be destroyed while tweens run; Unity's null comparison reports
	/// destroyed objects as null.
	/// </summary>
	public void ShowTeamBattleAbility(TeamBattleAbilityData ability)
	{
		if (this == null || 
			gameObject == null || 
			BattleScene.Instance == null ||
			BattleMng.Instance.CurrentBattle == null ||
			ability == null)
			return;

		// Set text
		string str = "";
		// An ID outside these three cases leaves the title empty and plays no sound, so the text
		// starts with the newline.
		switch (ability.ID)
		{
			case AbilitiesConfig.ID_TEAMBATTLE_ABILITY.KO:
				SoundMng.Instance.PlaySFX("teambattles_ko", 1.0f);
				str += "KO BONUS!";
				break;
			case AbilitiesConfig.ID_TEAMBATTLE_ABILITY.SURESHOT:
				SoundMng.Instance.PlaySFX("teambattles_killshot", 1.0f);
				str += "KILLSHOT BONUS!";
				break;
			case AbilitiesConfig.ID_TEAMBATTLE_ABILITY.PERFECT:
				SoundMng.Instance.PlaySFX("teambattles_perfect", 1.0f);
				str += "PERFECT BONUS!";
				break;
		}
		bool modifyHealth = false;
		bool modifyPillz = false;
		// Any action other than INCREASE is treated as a decrease: it gets a "-" prefix and the
		// negated quantity is applied.
		bool increase = ability.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.INCREASE;
		str += "\n";
		if (ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
			ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
		{
			// For LIFE_AND_PILLZ with INCREASE and Quantity 2, the second line reads "+2" with a
			// heart sprite followed by "+2" with a pillz sprite, and both icons fly.
			str += (increase ? "+" : "-") + ability.Quantity.ToString() + "<sprite name=heartfull> ";
			modifyHealth = true;
		}
		if (ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
			ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
		{
			str += (increase ? "+" : "-") + ability.Quantity.ToString() + "<sprite name=pillz>";
			modifyPillz = true;
		}
		abilityText.gameObject.SetActive(true);
		abilityText.text = str;
		abilityText.transform.localScale = Vector3.zero;
		LeanTween.scale(abilityText.gameObject, Vector3.one, 0.75f).setEase(LeanTweenType.easeOutElastic)
		    .setOnComplete(() =>
			{
				if (this != null && gameObject != null)
				{
					LeanTween.scale(abilityText.gameObject, Vector3.zero, 0.75f).setEase(LeanTweenType.easeOutQuad)
						.setOnComplete(() =>
						{
							if (this != null && gameObject != null)
							{
								abilityText.gameObject.SetActive(false);
								if (modifyHealth)
								{
									abilityHeartImg.gameObject.SetActive(true);
									abilityHeartImg.transform.position = baseAbilityIconsPos;
									LeanTween.move(abilityHeartImg.gameObject, BattleScene.Instance.PlayerInBattleUI.LifeText.transform.position, 0.5f)
										.setOnComplete(() => 
										{
											if (this != null && gameObject != null)
											{
												abilityHeartImg.gameObject.SetActive(false);
												FightFXsUI.Instance.SpawnFadingTextFromUICameraPosition((increase ? "+" : "-") + ability.Quantity.ToString(),
												true, (increase ? FightFXsUI.TEXT_COLOR.INCREASE : FightFXsUI.TEXT_COLOR.DECREASE), BattleScene.Instance.PlayerInBattleUI.LifeText.transform.position, 2f, 2f);
												// The counter only changes once the icon has
												// arrived, so the value update lands after the
												// animation.
												BattleScene.Instance.PlayerInBattleUI.AddLife((increase ? ability.Quantity : -ability.Quantity));
												SoundMng.Instance.PlaySFX("rift_perk_hp_heal", 1.0f);
											}
										});
								}
								if (modifyPillz)
								{
									abilityPillzImg.gameObject.SetActive(true);
									// The pillz icon also starts from the heart icon's captured
									// position, so both icons leave from one point.
									abilityPillzImg.transform.position = baseAbilityIconsPos;
									LeanTween.move(abilityPillzImg.gameObject, BattleScene.Instance.PlayerInBattleUI.PillzText.transform.position, 0.5f)
										.setOnComplete(() => 
										{
											if (this != null && gameObject != null)
											{
												abilityPillzImg.gameObject.SetActive(false);
												FightFXsUI.Instance.SpawnFadingTextFromUICameraPosition((increase ? "+" : "-") + ability.Quantity.ToString(),
												true, (increase ? FightFXsUI.TEXT_COLOR.INCREASE : FightFXsUI.TEXT_COLOR.DECREASE), BattleScene.Instance.PlayerInBattleUI.PillzText.transform.position, 2f, 2f);
												BattleScene.Instance.PlayerInBattleUI.AddPillz((increase ? ability.Quantity : -ability.Quantity));
												SoundMng.Instance.PlaySFX("pillz_note_*", 1.0f);
											}
										});
								}
							}
						});
				}
			});
	}



	/// <summary>
	/// Mirror of ShowTeamBattleAbility for the opposing side: it uses the opponent widgets and
	/// OpponentInBattleUI counters, and its SURESHOT title reads "SURESHOT BONUS!".
	/// </summary>
	public void ShowOpponentTeamBattleAbility(TeamBattleAbilityData ability)
	{
		if (this == null || 
			gameObject == null || 
			BattleScene.Instance == null ||
			BattleMng.Instance.CurrentBattle == null ||
			ability == null)
			return;

		// Set text
		string str = "";
		switch (ability.ID)
		{
			case AbilitiesConfig.ID_TEAMBATTLE_ABILITY.KO:
				SoundMng.Instance.PlaySFX("teambattles_ko", 1.0f);
				str += "KO BONUS!";
				break;
			case AbilitiesConfig.ID_TEAMBATTLE_ABILITY.SURESHOT:
				SoundMng.Instance.PlaySFX("teambattles_killshot", 1.0f);
				str += "SURESHOT BONUS!";
				break;
			case AbilitiesConfig.ID_TEAMBATTLE_ABILITY.PERFECT:
				SoundMng.Instance.PlaySFX("teambattles_perfect", 1.0f);
				str += "PERFECT BONUS!";
				break;
		}
		bool modifyHealth = false;
		bool modifyPillz = false;
		bool increase = ability.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.INCREASE;
		str += "\n";
		if (ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE ||
			ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
		{
			str += (increase ? "+" : "-") + ability.Quantity.ToString() + "<sprite name=heartfull> ";
			modifyHealth = true;
		}
		if (ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ ||
			ability.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
		{
			str += (increase ? "+" : "-") + ability.Quantity.ToString() + "<sprite name=pillz>";
			modifyPillz = true;
		}
		opponentAbilityText.gameObject.SetActive(true);
		opponentAbilityText.text = str;
		opponentAbilityText.transform.localScale = Vector3.zero;
		LeanTween.scale(opponentAbilityText.gameObject, Vector3.one, 0.75f).setEase(LeanTweenType.easeOutElastic)
		    .setOnComplete(() =>
			{
				if (this != null && gameObject != null)
				{
					LeanTween.scale(opponentAbilityText.gameObject, Vector3.zero, 0.75f).setEase(LeanTweenType.easeOutQuad)
						.setOnComplete(() =>
						{
							if (this != null && gameObject != null)
							{
								opponentAbilityText.gameObject.SetActive(false);
								if (modifyHealth)
								{
									opponentAbilityHeartImg.gameObject.SetActive(true);
									// The opponent icons start from the position captured from
									// opponentAbilityHeartImg in Show.
									opponentAbilityHeartImg.transform.position = baseOpponentAbilityIconsPos;
									LeanTween.move(opponentAbilityHeartImg.gameObject, BattleScene.Instance.OpponentInBattleUI.LifeText.transform.position, 0.5f)
										.setOnComplete(() => 
										{
											if (this != null && gameObject != null)
											{
												opponentAbilityHeartImg.gameObject.SetActive(false);
												FightFXsUI.Instance.SpawnFadingTextFromUICameraPosition((increase ? "+" : "-") + ability.Quantity.ToString(),
												true, (increase ? FightFXsUI.TEXT_COLOR.INCREASE : FightFXsUI.TEXT_COLOR.DECREASE), BattleScene.Instance.OpponentInBattleUI.LifeText.transform.position, 2f, 2f);
												// Applies the signed quantity to the opponent's life
												// only after the heart icon reaches the opponent's
												// life text.
												BattleScene.Instance.OpponentInBattleUI.AddLife((increase ? ability.Quantity : -ability.Quantity));
												SoundMng.Instance.PlaySFX("rift_perk_hp_heal", 1.0f);
											}
										});
								}
								if (modifyPillz)
								{
									opponentAbilityPillzImg.gameObject.SetActive(true);
									opponentAbilityPillzImg.transform.position = baseOpponentAbilityIconsPos;
									LeanTween.move(opponentAbilityPillzImg.gameObject, BattleScene.Instance.OpponentInBattleUI.PillzText.transform.position, 0.5f)
										.setOnComplete(() => 
										{
											if (this != null && gameObject != null)
											{
												opponentAbilityPillzImg.gameObject.SetActive(false);
												FightFXsUI.Instance.SpawnFadingTextFromUICameraPosition((increase ? "+" : "-") + ability.Quantity.ToString(),
												true, (increase ? FightFXsUI.TEXT_COLOR.INCREASE : FightFXsUI.TEXT_COLOR.DECREASE), BattleScene.Instance.OpponentInBattleUI.PillzText.transform.position, 2f, 2f);
												// Applies the signed quantity to the opponent's
												// pillz only after the pillz icon reaches the
												// opponent's pillz text.
												BattleScene.Instance.OpponentInBattleUI.AddPillz((increase ? ability.Quantity : -ability.Quantity));
												SoundMng.Instance.PlaySFX("pillz_note_*", 1.0f);
											}
										});
								}
							}
						});
				}
			});
	}
}

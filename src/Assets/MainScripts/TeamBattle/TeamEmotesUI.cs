/*
 * Drives the two teammates' emote bubbles, the emote picker and the emote cooldown. ShowEmote
 * decides which bubble and sender to use by comparing the local player with the team or battle
 * player. Each bubble then runs a chained tween: it grows, plays the emote sound, holds for 2s,
 * shrinks and deactivates. The picker opens and closes through the isAnimatingEmotesLayout flag,
 * and it cannot open while StartCooldown's 3s countdown is running.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamEmotesUI : MonoBehaviour
{
	[SerializeField] private GameObject player1EmoteBubble;
	[SerializeField] private EmotePrefab player1EmotePrefab;
	[SerializeField] private GameObject player2EmoteBubble;
	[SerializeField] private EmotePrefab player2EmotePrefab;
	[SerializeField] private GameObject closeEmotesBtn;
	[SerializeField] private Transform emotesLayout;
	[SerializeField] private GameObject emoteButtonPrefab;
	[SerializeField] private Image emoteCooldownImg;
	[SerializeField] private Image emoteCooldownImgBonus;

	/// <summary>
	/// Hold the uniqueId of whichever tween stage is currently active for each bubble and for the
	/// cooldown; a value of -1 means that chain has finished.
	/// </summary>
	private int player1EmoteTweenID = 0;
	private int player2EmoteTweenID = 0;
	private int emoteCooldownTweenID = 0;

	private bool isEmoteOnCooldown;
	private bool isAnimatingEmotesLayout;

	protected void OnDestroy()
	{
		if (emoteCooldownTweenID != -1)
		{
			LeanTween.cancel(emoteCooldownTweenID);
			emoteCooldownTweenID = -1;
		}
	}

	public void ShowEmote(EmotesConfig.EMOTE emote, bool fromSocket, bool inFight = false)
	{
		if (TeamBattleMng.Instance.CurrentTeam == null)
		{
			return;
		}

		// The local player counts as the first player when it matches the battle player in a
		// fight, or Players[0] outside one. An emote sent from the socket comes from the teammate
		// and goes to the other bubble. Bubble 1 is always paired with Players[0] as sender, and
		// bubble 2 with Players[1].
		if (inFight ? BattleMng.Instance.CurrentBattle.Player.ID == PlayerMng.Instance.Player.ID : TeamBattleMng.Instance.CurrentTeam.Players[0].ID == PlayerMng.Instance.Player.ID)
		{
			if (fromSocket)
				ShowPlayer2Emote(emote, TeamBattleMng.Instance.CurrentTeam.Players[1]);
			else
				ShowPlayer1Emote(emote, TeamBattleMng.Instance.CurrentTeam.Players[0]);
		}
		else
		{
			if (fromSocket)
				ShowPlayer1Emote(emote, TeamBattleMng.Instance.CurrentTeam.Players[0]);
			else
				ShowPlayer2Emote(emote, TeamBattleMng.Instance.CurrentTeam.Players[1]);
		}
	}

	private void ShowPlayer1Emote(EmotesConfig.EMOTE emote, Player sender)
	{
		player1EmoteBubble.SetActive(true);
		player1EmotePrefab.gameObject.SetActive(true);

		player1EmoteBubble.transform.localScale = Vector3.zero;
		// Each stage of the chain stores its own ID over the previous one, and the completion of
		// the final shrink sets it to -1 and deactivates the bubble.
		player1EmoteTweenID = LeanTween.scale(player1EmoteBubble, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
		{
			SoundMng.Instance.PlaySFX(EmotesConfig.GetEmoteSFXName(emote));

			player1EmoteTweenID = LeanTween.delayedCall(player1EmoteBubble, 2f, () =>
			{
				player1EmoteTweenID = LeanTween.scale(player1EmoteBubble, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
				{
					player1EmoteTweenID = -1;
					player1EmotePrefab.gameObject.SetActive(false);
					player1EmoteBubble.SetActive(false);
				}).uniqueId;
			}).uniqueId;
		}).uniqueId;
		// The emote content is set at once, while the sound waits until the bubble has finished
		// growing.
		player1EmotePrefab.SetEmote(emote, sender.LevelNumber);
	}

	private void ShowPlayer2Emote(EmotesConfig.EMOTE emote, Player sender)
	{
		player2EmoteBubble.SetActive(true);
		player2EmotePrefab.gameObject.SetActive(true);

		player2EmoteBubble.transform.localScale = Vector3.zero;
		player2EmoteTweenID = LeanTween.scale(player2EmoteBubble, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
		{
			SoundMng.Instance.PlaySFX(EmotesConfig.GetEmoteSFXName(emote));

			player2EmoteTweenID = LeanTween.delayedCall(player2EmoteBubble, 2f, () =>
			{
				player2EmoteTweenID = LeanTween.scale(player2EmoteBubble, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
				{
					player2EmoteTweenID = -1;
					player2EmotePrefab.gameObject.SetActive(false);
					player2EmoteBubble.SetActive(false);
				}).uniqueId;
			}).uniqueId;
		}).uniqueId;
		player2EmotePrefab.SetEmote(emote, sender.LevelNumber);
	}

	public void HideEmote()
	{
		player1EmotePrefab.gameObject.SetActive(false);
		player1EmoteBubble.SetActive(false);
		player2EmotePrefab.gameObject.SetActive(false);
		player2EmoteBubble.SetActive(false);
	}

	public void OnEmotesLayout()
	{
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		if (emotesLayout.gameObject.activeSelf)
		{
			HideEmotesLayout();
		}
		else
		{
			ShowEmotesLayout();
		}
	}

	public void ShowEmotesLayout()
	{
		// The picker cannot open while it is still animating or while the emote cooldown is
		// running.
		if (isAnimatingEmotesLayout || isEmoteOnCooldown) return;
		isAnimatingEmotesLayout = true;

		ClearEmotesLayout(true);

		closeEmotesBtn.SetActive(true);
		emotesLayout.gameObject.SetActive(true);

		emotesLayout.transform.localScale = Vector3.zero;

		LeanTween.scale(emotesLayout.gameObject, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
		{
			// The 26 delayed calls share the counter i: each one builds a button for emote i and
			// then increments it. The buttons therefore get emotes 1 to 26 in firing order, 0.02s
			// apart, and the last call clears the animating flag.
			int i = 1;
			int emotesCount = 26;

			for (int j = 1; j <= emotesCount; j++)
			{
				LeanTween.delayedCall(j * 0.02f, () =>
				{
					GameObject emoteButton = Instantiate(emoteButtonPrefab, emotesLayout, false);
					emoteButton.GetComponent<EmoteButtonPrefab>().SetEmote((EmotesConfig.EMOTE)i, false, true);

					emoteButton.transform.localScale = Vector3.zero;
					LeanTween.scale(emoteButton.gameObject, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutElastic);

					i++;

					if (i > emotesCount)
						isAnimatingEmotesLayout = false;
				});
			}
		});
	}

	public void HideEmotesLayout()
	{
		// Closing is refused until every button from the opening animation exists; otherwise later
		// delayed calls would add buttons to the layout after it is cleared.
		if (isAnimatingEmotesLayout) return;
		isAnimatingEmotesLayout = true;

		closeEmotesBtn.SetActive(false);

		ClearEmotesLayout(false);

		// The 0.1s delay lets the buttons finish shrinking before the layout itself shrinks and is
		// deactivated.
		LeanTween.scale(emotesLayout.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setDelay(0.1f).setOnComplete(() =>
		{
			emotesLayout.gameObject.SetActive(false);
			isAnimatingEmotesLayout = false;
		});
	}

	private void ClearEmotesLayout(bool fast)
	{
		foreach (Transform child in emotesLayout)
		{
			if (fast)
			{
				Destroy(child.gameObject);
			}
			else
			{
				// The slow path shrinks each child over 0.1s and destroys it only when that shrink
				// completes.
				LeanTween.scale(child.gameObject, Vector3.zero, 0.1f).setOnComplete(() => { Destroy(child.gameObject); });
			}
		}
	}

	public void StartCooldown()
	{
		isEmoteOnCooldown = true;
		// Both fill images count down from 1 to 0 over 3s. The bonus image is optional, and the
		// cooldown flag clears when the countdown ends.
		emoteCooldownImg.fillAmount = 1f;
		if(emoteCooldownImgBonus != null)
			emoteCooldownImgBonus.fillAmount = 1f;

		emoteCooldownTweenID = LeanTween.value(emoteCooldownImg.gameObject, value =>
		{
			emoteCooldownImg.fillAmount = value;
			if(emoteCooldownImgBonus != null)
				emoteCooldownImgBonus.fillAmount = value;
		}, 1f, 0f, 3f).setOnComplete(() =>
		{
			isEmoteOnCooldown = false;
			emoteCooldownTweenID = -1;
		}).uniqueId;
	}
}

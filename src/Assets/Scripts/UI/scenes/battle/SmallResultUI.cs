/*
 * Fills a compact end-of-battle panel from the current battle's result. It shows each side's name,
 * remaining life and pillz, win or lose markers, and KO icons. Show is the only entry point: it
 * returns before activating anything when there is no battle or no result, so Refresh can read the
 * result chain without null checks. Every value is read fresh from
 * BattleMng.Instance.CurrentBattle.Result, and the panel keeps no state of its own.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Smallest kind of result only showing damages (health and pillz)
/// <summary>
public class SmallResultUI : MonoBehaviour
{

	// OPPONENT
	[Header("Opponent")]
	[SerializeField]
	private TextMeshProUGUI opponentNameText;
	[SerializeField]
	private TextMeshProUGUI opponentHealthText;
	[SerializeField]
	private TextMeshProUGUI opponentPillzText;
	[SerializeField]
	private GameObject opponentWinImg;
	[SerializeField]
	private GameObject opponentLoseImg;

	// PLAYER
	[Header("Player")]
	[SerializeField]
	private TextMeshProUGUI playerNameText;
	[SerializeField]
	private TextMeshProUGUI playerHealthText;
	[SerializeField]
	private TextMeshProUGUI playerPillzText;
	[SerializeField]
	private GameObject playerWinImg;
	[SerializeField]
	private GameObject playerLoseImg;

	// KO icons
	[Header("KO icons")]
	[SerializeField]
	private GameObject playerKOIcon;
	[SerializeField]
	private GameObject opponentKOIcon;

	// Swap Battle Button
	[Header("Swap Battle Button")]
	[SerializeField]
	private GameObject swapBattleButton;


	/// <summary>
	/// Callers pass whether each side has left the battle; each flag forces the matching KO icon on
	/// even when that side still has life.
	/// </summary>
	public void Show(bool hasAllyOrSelfLeft, bool hasOpponentLeft)
	{
		if (BattleMng.Instance.CurrentBattle == null ||
			BattleMng.Instance.CurrentBattle.Result == null)
			return;
		
		gameObject.SetActive(true);
		Refresh(hasAllyOrSelfLeft, hasOpponentLeft);
	}


	private void Refresh(bool hasAllyOrSelfLeft, bool hasOpponentLeft)
	{
		opponentNameText.text = BattleMng.Instance.CurrentBattle.Result.Opponent.Name;
		opponentHealthText.text = BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life.ToString();
		opponentPillzText.text = BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Pillz.ToString();

		// Win and lose markers compare life only, so when both lives are equal (for example 3 and
		// 3) neither image shows on either side.
		opponentWinImg.SetActive(BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life > BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life);
		opponentLoseImg.SetActive(BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life < BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life);

		// KO shows when the opponent left or its life is zero or below; a life of -2 also counts
		// as KO.
		opponentKOIcon.SetActive(hasOpponentLeft || !(BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life > 0));


		playerNameText.text = BattleMng.Instance.CurrentBattle.Result.Player.Name;
		playerHealthText.text = BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life.ToString();
		playerPillzText.text = BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Pillz.ToString();

		playerWinImg.SetActive(BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life > BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life);
		playerLoseImg.SetActive(BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life < BattleMng.Instance.CurrentBattle.Result.OpponentInBattle.Life);

		playerKOIcon.SetActive(hasAllyOrSelfLeft || !(BattleMng.Instance.CurrentBattle.Result.PlayerInBattle.Life > 0));

		// The swap button is visible only when BattleScene reports it was not playing before the
		// result.
		swapBattleButton.SetActive(!BattleScene.Instance.WasPlayingBeforeResult);
	}


}

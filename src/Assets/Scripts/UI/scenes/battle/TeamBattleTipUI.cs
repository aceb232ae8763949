/*
 * Lets a team-battle player compose a tip with cycling buttons and send it over the socket, then
 * shows tips as markers on the battle's tip slots. A tip holds a card slot, a pillz amount, a
 * target round and a fury flag. Show resets the draft and pops the panel in; each On* handler
 * changes one draft value and calls Refresh to redraw. OnSendTip packs the draft as
 * "card_pillz_round_fury" and passes it through OnReceiveTip as an own tip, which stores the
 * string in the team battle's SentTips or ReceivedTips list. ShowTip and ShowPreviousTips parse
 * those strings back. Card positions are 1-based throughout, so every lookup subtracts one.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using System;

/// <summary>
/// Team Battle Tip UI
/// <summary>
public class TeamBattleTipUI : MonoBehaviour
{
	[SerializeField]
	private GameObject popupGroup;
	[SerializeField]
	private TextMeshProUGUI cardNameText;
	[SerializeField]
	private TextMeshProUGUI pillzCountText;
	[SerializeField]
	private TextMeshProUGUI roundCountText;
	[SerializeField]
	private TextMeshProUGUI furyStateText;

	/// <summary>
	/// Draft tip values; selectedCardPos is a 1-based index into BattleScene.Instance.PlayerCards.
	/// </summary>
	private int selectedCardPos;
	private int pillzCount;
	private int roundCount;
	private bool fury;


	/// <summary>
	/// pos is a 1-based card slot and is not checked against played state here. Tweens on the popup
	/// are cancelled before its scale is reset, so a Hide still in progress cannot keep shrinking
	/// the reopened panel.
	/// </summary>
	public void Show(int pos)
	{
		gameObject.SetActive(true);

		// Popup
		LeanTween.cancel(popupGroup);
		popupGroup.transform.localScale = Vector3.zero;
		LeanTween.scale(popupGroup, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);

		selectedCardPos = pos;
		pillzCount = 0;
		// The draft round starts at the battle's current local round, the lowest value the round
		// buttons allow.
		roundCount = BattleMng.Instance.CurrentBattle.LocalRound;
		fury = false;
		Refresh();
	}

	private void Refresh()
	{
		cardNameText.text = BattleScene.Instance.PlayerCards[selectedCardPos - 1].Card.Name;
		pillzCountText.text = pillzCount.ToString();
		roundCountText.text = roundCount.ToString();
		furyStateText.text = fury ? "on" : "off";
	}

	public void Hide()
	{
		LeanTween.cancel(popupGroup);
		// Popup
		LeanTween.scale(popupGroup, Vector3.zero, 0.33f).setEase(LeanTweenType.easeInBack)
			.setOnComplete(() => 
			{ 
				gameObject.SetActive(false); 
			});
	}

	public void OnPreviousCard()
	{
		selectedCardPos = GetPreviousUnplayedCard(selectedCardPos);
		Refresh();
	}

	public void OnNextCard()
	{
		selectedCardPos = GetNextUnplayedCard(selectedCardPos);
		Refresh();
	}

	public void OnPreviousPillz()
	{
		// Pillz cycles downward and wraps from 0 to the player's full pillz, so 0 becomes 7 when
		// the player holds 7.
		if (pillzCount > 0)
			pillzCount--;
		else
			pillzCount = BattleMng.Instance.CurrentBattle.Player.Pillz;

		Refresh();
	}

	public void OnNextPillz()
	{
		// With fury on, three pillz are reserved for it. Holding 7 pillz, the count then climbs to
		// 4 and wraps to 0; without fury it climbs to 7 before wrapping.
		if ((fury ? pillzCount + 3 : pillzCount) < BattleMng.Instance.CurrentBattle.Player.Pillz)
			pillzCount++;
		else 
			pillzCount = 0;

		Refresh();
	}

	public void OnPreviousRound()
	{
		// Rounds cycle between the current local round and 4. With local round 2, pressing
		// previous goes 2 -> 4 -> 3 -> 2.
		if (roundCount > BattleMng.Instance.CurrentBattle.LocalRound)
			roundCount--;
		else 
			roundCount = 4;

		Refresh();
	}

	public void OnNextRound()
	{
		if (roundCount < 4)
			roundCount++;
		else 
			roundCount = BattleMng.Instance.CurrentBattle.LocalRound;

		Refresh();
	}

	public void OnFuryOnOff()
	{
		// Fury can only be toggled on when the player holds at least 3 pillz; otherwise it is
		// forced off.
		if (BattleMng.Instance.CurrentBattle.Player.Pillz >= 3)
			fury = !fury;
		else
			fury = false;

		// Turning fury on lowers the draft so that draft plus 3 fits within the player's pillz.
		// For example, a draft of 6 with 7 pillz becomes 4.
		if (fury && pillzCount + 3 > BattleMng.Instance.CurrentBattle.Player.Pillz)
			pillzCount = BattleMng.Instance.CurrentBattle.Player.Pillz - 3;

		Refresh();
	}

	/// <summary>
	/// Returns the 1-based position of the first card not played in the previous round or this one,
	/// or 1 when every card has been played.
	/// </summary>
	private int GetFirstUnplayedCard()
	{
		for (int i = 1; i <= BattleScene.Instance.PlayerCards.Count(); i++)
		{
			if (!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedInPreviousRound() &&
				!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedThisRound())
				return i;
		}
		return 1;
	}

	/// <summary>
	/// Mirror of GetFirstUnplayedCard scanning from the end; it falls back to 4 when every card has
	/// been played.
	/// </summary>
	private int GetLastUnplayedCard()
	{
		for (int i = BattleScene.Instance.PlayerCards.Count(); i > 0; i--)
		{
			if (!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedInPreviousRound() &&
				!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedThisRound())
				return i;
		}
		return 4;
	}

	/// <summary>
	/// Scans down from the slot before lastPos and wraps to the last unplayed card once it passes
	/// slot 1.
	/// </summary>
	private int GetPreviousUnplayedCard(int lastPos)
	{
		for (int i = lastPos - 1; i > 0; i--)
		{
			if (!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedInPreviousRound() &&
				!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedThisRound())
				return i;
		}
		return GetLastUnplayedCard();
	}

	/// <summary>
	/// Scans up from the slot after lastPos and wraps to the first unplayed card once it passes the
	/// last slot.
	/// </summary>
	private int GetNextUnplayedCard(int lastPos)
	{
		for (int i = lastPos + 1; i <= BattleScene.Instance.PlayerCards.Count(); i++)
		{
			if (!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedInPreviousRound() &&
				!BattleScene.Instance.PlayerCards[i - 1].HasBeenPlayedThisRound())
				return i;
		}
		return GetFirstUnplayedCard();
	}


	/// <summary>
	/// The same payload, e.g. "2_3_4_1" for card 2, 3 pillz, round 4 and fury on, is sent to the
	/// battle player's ID and also recorded locally as an own tip before the panel hides.
	/// </summary>
	public void OnSendTip()
	{
		// Send tip
		SocketMng.Instance.SendDirectEvent(BattleMng.Instance.CurrentBattle.Player.ID, SocketMng.EVENT_TYPE.SEND_TEAMMATE_TIP, selectedCardPos.ToString() + "_" + pillzCount.ToString() + "_" + roundCount.ToString() + "_" + (fury ? 1 : 0).ToString());

		// Add tip
		OnReceiveTip(selectedCardPos.ToString() + "_" + pillzCount.ToString() + "_" + roundCount.ToString() + "_" + (fury ? 1 : 0).ToString(), true);
		Hide();
	}

	/// <summary>
	/// Removing and re-adding keeps a single copy of a duplicate tip string and moves it to the end
	/// of its list. Received tips are displayed only when the battle on screen is the local
	/// player's; own tips are displayed only when it is not.
	/// </summary>
	public void OnReceiveTip(string dataString, bool isOwnTip = false)
	{
		if (BattleMng.Instance == null || 
			BattleMng.Instance.CurrentBattle == null ||
			BattleScene.Instance == null || 
			TeamBattleMng.Instance.CurrentTeam == null || 
			TeamBattleMng.Instance.CurrentTeam.TeamBattle == null) return;

		if (!isOwnTip)
		{
			// Add to received dic
			if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.ReceivedTips.Contains(dataString))
				TeamBattleMng.Instance.CurrentTeam.TeamBattle.ReceivedTips.Remove(dataString);
			TeamBattleMng.Instance.CurrentTeam.TeamBattle.ReceivedTips.Add(dataString);

			// Show if my battle
			if (BattleMng.Instance.CurrentBattle.Player.ID == PlayerMng.Instance.Player.ID)
				ShowTip(dataString);
		}
		else
		{
			// Add to sent dic
			if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.SentTips.Contains(dataString))
				TeamBattleMng.Instance.CurrentTeam.TeamBattle.SentTips.Remove(dataString);
			TeamBattleMng.Instance.CurrentTeam.TeamBattle.SentTips.Add(dataString);

			// Show if opponent battle
			if (BattleMng.Instance.CurrentBattle.Player.ID != PlayerMng.Instance.Player.ID)
				ShowTip(dataString);
		}
	}

	/// <summary>
	/// Expects four underscore-separated integers; Convert.ToInt32 throws on a non-numeric part,
	/// and a short string fails on the array index. A tip for a round already past is skipped: at
	/// local round 3, a round-2 tip is ignored, while a round-3 tip still shows on slot cardPos -
	/// 1.
	/// </summary>
	public void ShowTip(string dataString)
	{
		string[] tipData = dataString.Split("_");
		int cardPos = Convert.ToInt32(tipData[0]);
		int pillz = Convert.ToInt32(tipData[1]);
		int round = Convert.ToInt32(tipData[2]);
		bool fury = Convert.ToInt32(tipData[3]) > 0;

		// Ignore if battle round is superior to tip round
		if (round >= BattleMng.Instance.CurrentBattle.LocalRound)
			BattleScene.Instance.BattleTips[cardPos - 1].Show(round, pillz, fury);
	}

	/// <summary>
	/// Replays the stored list with the same rule as OnReceiveTip: received tips on the local
	/// player's own battle, sent tips otherwise.
	/// </summary>
	public void ShowPreviousTips()
	{
		if (BattleMng.Instance.CurrentBattle.Player.ID == PlayerMng.Instance.Player.ID)
		{
			foreach (string dataString in TeamBattleMng.Instance.CurrentTeam.TeamBattle.ReceivedTips)
			{
				ShowTip(dataString);
			}
		}
		else
		{
			foreach (string dataString in TeamBattleMng.Instance.CurrentTeam.TeamBattle.SentTips)
			{
				ShowTip(dataString);
			}
		}
	}
}

/*
 * Runs solo matchmaking and direct challenges between players. StartMatchmaking asks the server to
 * queue the player, and only after the server accepts does SetInQueue open the matchmaking view;
 * StopMatchmaking closes it. A sent challenge first asks for a message in a popup, then keeps the
 * opponent's name for a later refusal popup. A received challenge opens an accept or refuse popup
 * with a 15-second countdown that refuses by itself when it runs out. Accepted challenges,
 * including NPC ones, keep the battle ID and ask for the status. isChallengePopupShown and
 * challengePopupCr are shared by every challenge path, so HideChallengePopup stops the timer
 * before it hides the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatchmakingMng : MonoBehaviour
{
	/// <summary>
	/// Set by the constructor, so it points to the last instance created.
	/// </summary>
	public static MatchmakingMng Instance = null;

	// ========================================================================================

	private long battleID = 0;
	public long BattleID
	{
		get { return battleID; }
		set { battleID = value; }
	}

	private long lastBattleRuleID = 0;
	public long LastBattleRuleID
	{
		get { return lastBattleRuleID; }
		set { lastBattleRuleID = value; }
	}

	// Set by the socket server (13/14 solo matchmaking, 38/39 team draft)
	private bool isOnline = true;
	public bool IsOnline
	{
		get { return isOnline; }
		set { isOnline = value; }
	}

	private bool isTeamDraftOnline = true;
	public bool IsTeamDraftOnline
	{
		get { return isTeamDraftOnline; }
		set { isTeamDraftOnline = value; }
	}

	private bool inQueue = false;
	public bool InQueue
	{
		get { return inQueue; }
	}

	// ========================================================================================

	private bool isChallengePopupShown = false;
	private string challengedPlayerName = "";
	private Coroutine challengePopupCr;

	// ========================================================================================

	public MatchmakingMng()
	{
		Instance = this;
	}

	// ========================================================================================

	public void SetInQueue(bool queued)
	{
		// The earlier value is kept so the view opens only when the queue goes from off to on; a
		// second SetInQueue(true) does not reopen it.
		bool wasInQueue = inQueue;
		inQueue = queued;

		// Without a view the flag is still updated, only the display is skipped.
		if (MatchmakingView.Instance == null)
			return;

		if (queued && !wasInQueue)
			MatchmakingView.Instance.ShowMatchmakingView();
		else if (!queued && MatchmakingView.Instance.gameObject.activeSelf)
			MatchmakingView.Instance.HideMatchmakingView();
	}

	public void StartMatchmaking(long battleRuleID)
	{
		if (!isOnline)
		{
			GenericPopupView.Instance.Show(T._("Wait!"), T._("Matchmaking is down, try again later"));
			return;
		}

		API.DoSingleApiCall(new APICall("battles.quickBattle", new Dictionary<string, object>()
		{
			{ "battleRuleID", battleRuleID },
		}, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}
			// The player counts as queued only once the server has accepted the request.
			SetInQueue(true);
		}));
	}

	public void StopMatchmaking()
	{
		API.DoSingleApiCall(new APICall("battles.stopQuickBattle", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("Error while stopping matchmaking : " + errors.Errors[0].Message);
			}
			// This runs even when the server returns an error, so the view always closes.
			SetInQueue(false);
		}));
	}

	// Socket 16: the server waits for this ack before creating the battle
	public void FoundOpponent(int value)
	{
		SocketMng.Instance.SendString("ack");
	}

	// ========================================================================================

	public void ChallengeNpc(Player npc)
	{
		// The loading view is hidden here only on error; on success OnChallengeAccepted takes
		// over.
		TrainingLoadingView.Instance.Show();
		API.DoSingleApiCall(new APICall("battles.challengeNpc", new Dictionary<string, object>()
		{
			{ "playerID", npc.ID },
		}, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				TrainingLoadingView.Instance.Hide();
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}
			OnChallengeAccepted(data);
		}));
	}

	public void ChallengePlayer(Player player)
	{
		if (!isOnline)
		{
			GenericPopupView.Instance.Show(T._("Wait!"), T._("Matchmaking is down, try again later"));
			return;
		}

		// The popup's text field hands the typed message to this callback, which sends the
		// challenge.
		GenericPopupView.Instance.Show(T._("Challenge {0}", player.Name), T._("Add a message to your challenge"), T._("Message"), (string message) =>
		{
			API.DoSingleApiCall(new APICall("battles.challenge", new Dictionary<string, object>()
			{
				{ "playerID", player.ID },
				{ "message", message },
			}, (Data data, ErrorsData errors) =>
			{
				if (errors != null && errors.HasErrors())
				{
					GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
					return;
				}
				// Kept for OnChallengeRefused, which names this player.
				challengedPlayerName = player.Name;
				GenericPopupView.Instance.Show(T._("Challenge sent"), T._("Waiting for {0} to answer your challenge...", player.Name));
				isChallengePopupShown = true;
			}));
		}, null);
	}

	// Socket 29
	public void OnReceivedChallengeFromPlayer(int challengerID, string challengerName, string challengeText)
	{
		// The same parameters serve accepting, refusing and the timeout refusal.
		var challengeParams = new Dictionary<string, object>()
		{
			{ "playerID", challengerID },
		};

		// Closes any earlier challenge popup and stops its timer, so only one countdown runs at a
		// time.
		HideChallengePopup();
		GenericPopupView.Instance.Show(T._("Challenge received"), T._("{0} challenges you!", challengerName) + (string.IsNullOrEmpty(challengeText) ? "" : "\n\"" + challengeText + "\""), () =>
		{
			StopChallengeTimer();
			isChallengePopupShown = false;
			API.DoSingleApiCall(new APICall("battles.acceptChallenge", challengeParams, (Data data, ErrorsData errors) =>
			{
				if (errors != null && errors.HasErrors())
				{
					GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
					return;
				}
				OnChallengeAccepted(data);
			}));
		}, () =>
		{
			StopChallengeTimer();
			isChallengePopupShown = false;
			RefuseChallenge(challengeParams);
		});
		// Set after Show so that HideChallengePopup knows there is a popup to close.
		isChallengePopupShown = true;

		// If neither button is pressed within 15 seconds, the popup closes and the challenge is
		// refused.
		challengePopupCr = StartCoroutine(ChallengePopupTimer(() =>
		{
			HideChallengePopup();
			RefuseChallenge(challengeParams);
		}));
	}

	// Socket 30
	public void OnChallengeRefused()
	{
		HideChallengePopup();
		GenericPopupView.Instance.Show(T._("Challenge refused"), T._("{0} refused your challenge", challengedPlayerName));
	}

	public void HideChallengePopup()
	{
		StopChallengeTimer();
		if (isChallengePopupShown)
		{
			isChallengePopupShown = false;
			GenericPopupView.Instance.Hide();
		}
	}

	// ========================================================================================

	private void OnChallengeAccepted(Data data)
	{
		// Without a "Battle" entry the previous battleID is kept.
		if (data.Exist("Battle"))
		{
			battleID = data.GetData("Battle").Get<long>("id");
		}
		StatusHandler.GetStatusNow();
	}

	private void RefuseChallenge(Dictionary<string, object> challengeParams)
	{
		API.DoSingleApiCall(new APICall("battles.refuseChallenge", challengeParams));
	}

	private void StopChallengeTimer()
	{
		if (challengePopupCr != null)
		{
			StopCoroutine(challengePopupCr);
			challengePopupCr = null;
		}
	}

	private IEnumerator ChallengePopupTimer(Action onTimerFinished)
	{
		// Shows 15, 14 … 1, one real second each (WaitForSecondsRealtime ignores the time scale),
		// so the refusal comes after about 15 seconds.
		for (int secondsLeft = 15; secondsLeft > 0; --secondsLeft)
		{
			GenericPopupView.Instance.RefreshTimer(secondsLeft);
			yield return new WaitForSecondsRealtime(1);
		}

		// Cleared first, so the StopChallengeTimer called by HideChallengePopup in the callback
		// finds nothing to stop.
		challengePopupCr = null;
		if (onTimerFinished != null)
			onTimerFinished();
	}
}

/*
 * Keeps the player's team and its team battle in step with the server through TeamBattleHandler,
 * and chooses which team-battle views are open from the battle's Step. GetTeamBattleStatus is the
 * central refresh: it loads available clans once, fetches the team, stores it through UpdateTeam
 * and then opens or closes views. currentStep makes each step-change sound play once across
 * repeated refreshes. Invitations go through the same handler, with a ten-second countdown on
 * received invites. The watching methods switch which battle is followed by setting flags that
 * other code reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamBattleMng : MonoBehaviour
{
	public static TeamBattleMng Instance = null;

	// ========================================================================================
	
	private Team currentTeam = null;
	public Team CurrentTeam
	{
		get { return currentTeam; }
	}
	
	// ========================================================================================
	
	private List<int> availableClans = null;
	public List<int> AvailableClans
	{
		get { return availableClans; }
	}

	// ========================================================================================
	
	private bool isInMatchmaking = false;
	public bool IsInMatchmaking
	{
		get { return isInMatchmaking; }
	}

	// ========================================================================================
	
	private bool shouldReloadCompleteBattle = false;
	public bool ShouldReloadCompleteBattle
	{
		get { return shouldReloadCompleteBattle; }
		set { shouldReloadCompleteBattle = value; }
	}

	// ========================================================================================
	
	private string currentStep = "none";
	/// <summary>
	/// Last step handled by GetTeamBattleStatus, so a sound plays only when the step changes.
	/// shouldGetStatus is raised when a different team is stored and consumed by the first refresh
	/// that finds Step 5.
	/// </summary>
	private bool shouldGetStatus = false;
	/// <summary>
	/// Countdown coroutine of the received-invite popup.
	/// </summary>
	private Coroutine teamInvitePopupCr = null;

	// ========================================================================================
	
	public TeamBattleMng()
	{
		Instance = this;
	}
	
	// ========================================================================================

	public void UpdateTeam(Data data)
	{
		// No team yet, or a different team id, builds a fresh Team and arms the one-time status
		// request for Step 5; the data is not merged into the old team.
		if(currentTeam == null || currentTeam.ID != data.Get<int>("id"))
		{
			currentTeam = new Team(data);
			shouldGetStatus = true;
			return;
		}

		// Clears TeamBattle explicitly when the key is absent, rather than leaving that to
		// SetData.
		if(!data.Exist("TeamBattle"))
		{
			Debug.Log("No TeamBattle in Data, removing...");
			currentTeam.TeamBattle = null;
		}
		
		currentTeam.SetData(data);
	}
	
	// ========================================================================================

	public void GetTeamBattleStatus(Action cb = null)
	{
		// Clans are fetched only while the list is null; the callback re-enters this method with
		// the same cb, so cb runs only after both requests.
		if(availableClans == null)
		{
			TeamBattleHandler.GetAvailableClans((List<int> clansIDs) =>
			{
				availableClans = clansIDs;
				GetTeamBattleStatus(cb);
			});
			
			return;
		}
		
		TeamBattleHandler.GetCurrentTeam((bool hasNoTeam, Data data) =>
		{
			// Without a team every team-battle view is closed, the result view included.
			if(hasNoTeam)
			{
				currentTeam = null;
				isInMatchmaking = false;
				
				ShouldCloseTeamMatchmakingView();
				ShouldCloseTeamInviteView();
				ShouldCloseTeamBattleFoundView();
				ShouldCloseTeamBattlePicksAndBansView();
				ShouldCloseTeamBattleDeckBuilderView();
				ShouldCloseTeamBattleResultView();
				ShouldCloseTeamBattleForfeitView();
				
				if(cb != null)
					cb();
				
				return;
			}
			
			UpdateTeam(data);
			
			// With a battle the matchmaking and invite views close and matchmaking is cleared; the
			// Step then decides the rest.
			if(currentTeam.TeamBattle != null)
			{
				ShouldCloseTeamMatchmakingView();
				ShouldCloseTeamInviteView();
				
				isInMatchmaking = false;
				
				if(currentTeam.TeamBattle.Step == 1)
				{
					ShouldOpenTeamBattleFoundView();
					ShouldCloseTeamBattlePicksAndBansView();
					ShouldCloseTeamBattleDeckBuilderView();
					ShouldCloseTeamBattleResultView();
					ShouldCloseTeamBattleForfeitView();
					
					if(!currentStep.Equals("ready"))
						currentStep = "ready";
				}
				else if(currentTeam.TeamBattle.Step == 2 || currentTeam.TeamBattle.Step == 3)
				{
					ShouldCloseTeamBattleFoundView();
					ShouldOpenTeamBattlePicksAndBansView();
					ShouldCloseTeamBattleDeckBuilderView();
					ShouldCloseTeamBattleResultView();
					ShouldCloseTeamBattleForfeitView();
					
					// Sounds play only on the transition, since this method runs again on every
					// refresh; Steps 2 and 3 share one view and one step name, so moving from 2 to
					// 3 plays nothing.
					if(!currentStep.Equals("banspicks"))
					{
						SoundMng.Instance.PlaySFX("teambattles_teamdone");
						currentStep = "banspicks";
					}
				}
				else if(currentTeam.TeamBattle.Step == 4)
				{
					ShouldCloseTeamBattleFoundView();
					ShouldCloseTeamBattlePicksAndBansView();
					ShouldOpenTeamBattleDeckBuilderView();
					ShouldCloseTeamBattleResultView();
					ShouldCloseTeamBattleForfeitView();
					
					if(!currentStep.Equals("decks"))
					{
						SoundMng.Instance.PlaySFX("teambattles_draftdone");
						currentStep = "decks";
					}
				}
				else if(currentTeam.TeamBattle.Step == 5)
				{
					// At Step 5 the battle scene, when loaded, refreshes its forfeit button, and
					// the forfeit popup follows ShouldShowForfeitPopup.
					if(BattleScene.Instance != null)
						BattleScene.Instance.StartRefreshTeamBattleForfeitButton();
					
					if(currentTeam.TeamBattle.ShouldShowForfeitPopup())
						ShouldOpenTeamBattleForfeitView();
					else
						ShouldCloseTeamBattleForfeitView();
					
					ShouldCloseTeamBattleFoundView();
					ShouldCloseTeamBattlePicksAndBansView();
					ShouldCloseTeamBattleDeckBuilderView();
					ShouldCloseTeamBattleResultView();
					
					// Only the first Step 5 refresh after a new team was stored requests a status
					// at once.
					if(shouldGetStatus)
					{
						StatusHandler.GetStatusNow();
						shouldGetStatus = false;
					}
					
					if(!currentStep.Equals("battles"))
					{
						SoundMng.Instance.PlaySFX("teambattles_deckdone");
						currentStep = "battles";
					}
				}
				else
				{
					// Any other Step value counts as a finished battle: the result view opens only
					// outside the battle scene, and inside it currentStep keeps its value.
					ShouldCloseTeamBattleFoundView();
					ShouldCloseTeamBattlePicksAndBansView();
					ShouldCloseTeamBattleDeckBuilderView();
					ShouldCloseTeamBattleForfeitView();
					
					if(BattleScene.Instance == null)
					{
						ShouldOpenTeamBattleResultView();
						
						if(!currentStep.Equals("result"))
							currentStep = "result";
					}
				}
			}
			else
			{
				// No battle yet means back to matchmaking; the result view and isInMatchmaking are
				// left as they are.
				ShouldOpenTeamMatchmakingView();
				ShouldCloseTeamBattleFoundView();
				ShouldCloseTeamBattlePicksAndBansView();
				ShouldCloseTeamBattleDeckBuilderView();
				ShouldCloseTeamBattleForfeitView();
				
				currentStep = "none";
			}

			if(cb != null)
				cb();

		});
	}
	
	// ========================================================================================

	private void ShouldOpenTeamMatchmakingView()
	{
		// Open helpers show an inactive view or refresh an active one, so repeated refreshes
		// update its content without showing it again; close helpers hide only active views.
		if(!TeamBattleMatchmakingView.Instance.gameObject.activeSelf)
			TeamBattleMatchmakingView.Instance.Show();
		else
			TeamBattleMatchmakingView.Instance.Refresh();
	} 

	private void ShouldCloseTeamMatchmakingView()
	{
		if(TeamBattleMatchmakingView.Instance.gameObject.activeSelf) 
			TeamBattleMatchmakingView.Instance.Hide();
	}

	private void ShouldCloseTeamInviteView()
	{
		if(TeamBattleInviteView.Instance.gameObject.activeSelf) 
			TeamBattleInviteView.Instance.Hide();
	}

	private void ShouldOpenTeamBattleFoundView()
	{
		if(!TeamBattleFoundView.Instance.gameObject.activeSelf)
			TeamBattleFoundView.Instance.Show();
		else
			TeamBattleFoundView.Instance.Refresh();
	} 

	private void ShouldCloseTeamBattleFoundView()
	{
		if(TeamBattleFoundView.Instance.gameObject.activeSelf) 
			TeamBattleFoundView.Instance.Hide();
	}
	
	private void ShouldOpenTeamBattlePicksAndBansView()
	{
		if(!TeamBattlePicksAndBansView.Instance.gameObject.activeSelf)
			TeamBattlePicksAndBansView.Instance.Show();
		else
			TeamBattlePicksAndBansView.Instance.Refresh();
	} 

	private void ShouldCloseTeamBattlePicksAndBansView()
	{
		if(TeamBattlePicksAndBansView.Instance.gameObject.activeSelf) 
			TeamBattlePicksAndBansView.Instance.Hide();
	}
	
	private void ShouldOpenTeamBattleDeckBuilderView()
	{
		if(!TeamBattleDeckBuilderView.Instance.gameObject.activeSelf)
			TeamBattleDeckBuilderView.Instance.Show();
		else
			TeamBattleDeckBuilderView.Instance.Refresh();
	} 
	
	private void ShouldCloseTeamBattleDeckBuilderView()
	{
		if(TeamBattleDeckBuilderView.Instance.gameObject.activeSelf) 
			TeamBattleDeckBuilderView.Instance.Hide();
	}

	private void ShouldOpenTeamBattleResultView()
	{
		if(!TeamBattleResultView.Instance.gameObject.activeSelf)
			TeamBattleResultView.Instance.Show();
		else
			TeamBattleResultView.Instance.Refresh();
	} 

	private void ShouldCloseTeamBattleResultView()
	{
		if(TeamBattleResultView.Instance.gameObject.activeSelf) 
			TeamBattleResultView.Instance.Hide();
	}

	public void ShouldOpenTeamBattleForfeitView()
	{
		if(!TeamBattleForfeitView.Instance.gameObject.activeSelf)
			TeamBattleForfeitView.Instance.Show();
		else
			TeamBattleForfeitView.Instance.Refresh();
	} 
	
	private void ShouldCloseTeamBattleForfeitView()
	{
		if(TeamBattleForfeitView.Instance.gameObject.activeSelf) 
			TeamBattleForfeitView.Instance.Hide();
	}

	// ========================================================================================

	public void InvitePlayerToTeam(Player player)
	{
		// On failure the whole status is reloaded instead of reporting an error.
		TeamBattleHandler.InvitePlayerInTeam(player.ID, (Data data) =>
		{
			UpdateTeam(data);

			GenericPopupView.Instance.Show(T._("Team invitation"), T._("Team invitation sent to {0}", player.Name));

		}, () =>
		{
			GetTeamBattleStatus(null);
		});
	}

	public void InviteAIToTeam()
	{
		// Same request with player ID 0, and no confirmation popup.
		TeamBattleHandler.InvitePlayerInTeam(0, (Data data) =>
		{
			UpdateTeam(data);

		}, () =>
		{
			GetTeamBattleStatus(null);
		});
	}

	public void OnTeamInviteReceived(string playerName, int teamID)
	{
		// Accepting or declining stops the countdown first; accepting then joins the team and
		// stores the reply.
		GenericPopupView.Instance.Show(T._("Team invitation received"), T._("{0} invited you to join their team.", playerName), ()=>
		{
			Coroutines.SecureStop(ref teamInvitePopupCr);

			TeamBattleHandler.JoinTeam(teamID, (Data data) =>
			{
				UpdateTeam(data);

			});
		}, ()=>
		{
			Coroutines.SecureStop(ref teamInvitePopupCr);
		});

		// The countdown starts after the popup is shown and hides it if no choice is made in time.
		Coroutines.SecureStart(TeamInvitePopup(()=>
		{
			GenericPopupView.Instance.Hide();

		}), ref teamInvitePopupCr);
	}

	IEnumerator TeamInvitePopup(Action onTimerFinished)
	{
		// Shows 10 down to 1, one per real-time second, so Time.timeScale does not stretch it;
		// onTimerFinished runs after about ten seconds.
		for(int secondsLeft = 10; secondsLeft > 0; --secondsLeft)
		{
			GenericPopupView.Instance.RefreshTimer(secondsLeft);
			yield return new WaitForSecondsRealtime(1);
		}

		if(onTimerFinished != null)
			onTimerFinished();
	}

	// ========================================================================================

	public void SetInMatchmakingInfo(bool inMM)
	{
		// Set by callers; GetTeamBattleStatus only ever clears it.
		isInMatchmaking = inMM;
	}
	
	// ========================================================================================
	
	public bool IsInTeamBattle()
	{
		// True only when a battle exists and the player's entry in it has a BattleID above 0.
		return currentTeam != null && currentTeam.TeamBattle != null && currentTeam.TeamBattle.GetPlayerInTeamBattle().BattleID > 0;
	}

	// ========================================================================================
	
	public void WatchPlayingBattle()
	{
		// Does nothing when BattleTurnID is already watched; otherwise switches to it and raises
		// shouldReloadCompleteBattle for the code that reloads the battle.
		if(currentTeam == null || currentTeam.TeamBattle == null || currentTeam.TeamBattle.WatchingBattleTurnID == currentTeam.TeamBattle.BattleTurnID)
			return;
		
		SoundMng.Instance.PlaySFX("teambattles_switch");
		shouldReloadCompleteBattle = true;
		currentTeam.TeamBattle.WatchingBattleTurnID = currentTeam.TeamBattle.BattleTurnID;
	}
	
	public void SwapWatchingBattle()
	{
		if(currentTeam == null || currentTeam.TeamBattle == null)
			return;
		
		// Takes the first ID in BattlesIDs that differs from the watched one: with [12, 15] and 12
		// watched it moves to 15, and back to 12 on the next call. If none differs nothing
		// happens; after a switch a status is requested at once.
		foreach(var bid in currentTeam.TeamBattle.BattlesIDs)
		{
			if(bid != currentTeam.TeamBattle.WatchingBattleTurnID)
			{
				SoundMng.Instance.PlaySFX("teambattles_switch");
				shouldReloadCompleteBattle = true;
				currentTeam.TeamBattle.WatchingBattleTurnID = bid;
				StatusHandler.GetStatusNow();
				break;
			}
		}
	}
}

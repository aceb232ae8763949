/*
 * Holds the tournament planning loaded from server data and answers whether a tournament is
 * running and how many seconds remain until its end or until the next start. Subscribing to
 * OnTournamentPeriodDecreased starts a coroutine that calls the subscribers once per real-time
 * second, so countdown displays can redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class TourneyMng : MonoBehaviour 
{
	// Instance of this manager.
	public static TourneyMng Instance = null;
	
	// ========================================================================================
	
	private System.Action onTournamentPeriodDecreased = null;
	public System.Action OnTournamentPeriodDecreased
	{
		get { return onTournamentPeriodDecreased; }
		set
		{
			onTournamentPeriodDecreased = value;

			// Runs on every assignment, += and -= included: a non-null delegate starts the ticking
			// coroutine, and null stops it.
			if(onTournamentPeriodDecreased != null && onTournamentPeriodDecreased.GetInvocationList().Count() > 0)
				Coroutines.SecureStart(RefreshTournamentPeriodTimers(), ref refreshTournamentPeriodTimersCr);
			else
				Coroutines.SecureStop(ref refreshTournamentPeriodTimersCr);
		}
	}
	
	// ========================================================================================

	Coroutine refreshTournamentPeriodTimersCr = null;
	
	// ========================================================================================
	
	private List<TournamentPeriod> planning = new List<TournamentPeriod>();

	// ========================================================================================
	
	public TourneyMng()
	{
		Instance = this;
	}
	
	public void LoadTourneyPlanning(Data data)
	{
		// Cleared first, so each load replaces the planning; a missing value or one of another
		// shape leaves it empty.
		planning.Clear();

		if(data.Exist("planning"))
		{
			// The dictionary form groups lists of periods under keys, which are ignored; all the
			// lists are flattened into one.
			if(data.Get("planning") is Dictionary<string, object>)
			{
				var planningDict = data.GetData("planning").GetData();
				foreach(var plan in planningDict)
				{
					var planList = plan.Value as List<object>;
					foreach(var p in planList)
					{
						planning.Add(new TournamentPeriod(new Data(p)));
					}
				}
			}
			else if(data.Get("planning") is List<object>)
			{
				var planList = data.Get("planning") as List<object>;
				foreach(var p in planList)
				{
					planning.Add(new TournamentPeriod(new Data(p)));
				}
			}
		}
	}
	
	public int GetCurrentTournamentPeriodInSecondsFromNow()
	{
		TournamentPeriod period = null;
		
		foreach(var p in planning)
		{
			// Uses the first period that started at or before now and ends after now; returns 0
			// when there is none.
			if(p.TournamentStartTimeFromNowInSec <= 0 && p.TournamentEndTimeFromNowInSec > 0)
			{
				period = p;
				break;
			}
		}
		
		if(period == null)
			return 0;
		
		return period.TournamentEndTimeFromNowInSec;
	}
	
	public int GetNextTournamentPeriodInSecondsFromNow()
	{
		TournamentPeriod period = null;
		
		foreach(var p in planning)
		{
			// Soonest future start: with starts of -100, 500 and 3600 seconds it returns 500, and
			// 0 when none lie ahead.
			if(p.TournamentStartTimeFromNowInSec > 0)
			{
				if(period == null || p.TournamentStartTimeFromNowInSec < period.TournamentStartTimeFromNowInSec)
					period = p;
			}
		}
		
		if(period == null)
			return 0;
		
		return period.TournamentStartTimeFromNowInSec;
	}

	IEnumerator RefreshTournamentPeriodTimers()
	{
		while(gameObject.activeSelf)
		{
			// Waits before each call, so the first tick comes one second after subscribing.
			yield return new WaitForSecondsRealtime(1);

			if(onTournamentPeriodDecreased != null)
				onTournamentPeriodDecreased();
		}
	}

	public bool IsTourneyRunning()
	{
		foreach(var p in planning)
		{
			if(p.TournamentStartTimeFromNowInSec <= 0 && p.TournamentEndTimeFromNowInSec > 0)
			{
				return true;
			}
		}
		return false;
	}
	
}

/*
 * Wraps each server action of the rift mode in a single API call and converts the reply for the
 * caller's callback. Most public methods send a named request, with position parameters where a
 * card, perk or stage is chosen. They log when the reply carries errors and, if a callback was
 * given, hand the raw reply to one of the private Send helpers. SendRiftData unwraps the nested
 * "TheRift" state or substitutes one with step 0, and on failure shows the first error in a popup
 * instead of calling back. The other helpers build typed results such as rewards, the player, the
 * ranking, round results or the rift settings, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RiftHandler
{
	/// <summary>
	/// The reply is forwarded with null in place of the errors object, so a failed load is only
	/// logged and the reply still goes through the TheRift-or-step-0 conversion in SendRiftData.
	/// </summary>
	public static void GetRift(Action<Data> onRiftLoaded)
	{
		API.DoSingleApiCall(new APICall("therift.get", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while loading the rift");
			}

			if (onRiftLoaded != null)
			{
				SendRiftData(data, null, onRiftLoaded);
			}
		}));
	}

	public static void StartRift(Action<Data> onRiftStarted)
	{
		API.DoSingleApiCall(new APICall("therift.start", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while starting the rift");
			}

			// When the reply has errors, SendRiftData shows the popup and skips onRiftStarted, so
			// the log line above is the only step that runs in both cases.
			if (onRiftStarted != null)
			{
				SendRiftData(data, errors, onRiftStarted);
			}
		}));
	}

	public static void ForfeitRift(Action<Data> onRiftForfeited)
	{
		API.DoSingleApiCall(new APICall("therift.quit", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while forfeiting the rift");
			}

			if (onRiftForfeited != null)
			{
				SendRiftData(data, errors, onRiftForfeited);
			}
		}));
	}

	public static void EndRiftRest(Action<Data> onRiftRestEnded)
	{
		API.DoSingleApiCall(new APICall("therift.pause", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while ending the rest");
			}

			if (onRiftRestEnded != null)
			{
				SendRiftData(data, errors, onRiftRestEnded);
			}
		}));
	}

	public static void EndRiftShield(Action<Data> onRiftShieldEnded)
	{
		API.DoSingleApiCall(new APICall("therift.shield", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while ending the rest");
			}

			if (onRiftShieldEnded != null)
			{
				SendRiftData(data, errors, onRiftShieldEnded);
			}
		}));
	}

	public static void EndRiftTraining(Action<Data> onRiftTrainingEnded)
	{
		API.DoSingleApiCall(new APICall("therift.train", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while ending the training");
			}

			if (onRiftTrainingEnded != null)
			{
				SendRiftData(data, errors, onRiftTrainingEnded);
			}
		}));
	}

	/// <summary>
	/// Both slot indexes are sent as given, without range checks, and the server's reply decides
	/// whether the swap happened.
	/// </summary>
	public static void SwitchCards(long cardMovedPos, long cardTargetedPos, Action<Data> onSwitchDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("switchPosition", cardMovedPos);
		getParams.Add("withPosition", cardTargetedPos);

		API.DoSingleApiCall(new APICall("therift.switch", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while switching rift cards");
			}

			if (onSwitchDone != null)
			{
				SendRiftData(data, errors, onSwitchDone);
			}
		}));
	}

	/// <summary>
	/// Unlike the other rift calls, a failed round shows its own popup and returns here, because
	/// SendRiftAndResultData does not look at errors.
	/// </summary>
	public static void PlayRiftRound(Action<Data, List<bool>, int> onRiftRoundPlayed)
	{
		API.DoSingleApiCall(new APICall("therift.play", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while playing rift round");
				// GetErrors()[0] is safe to index only because HasErrors returned true just above;
				// only the first message is shown.
				GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
				return;
			}

			if (onRiftRoundPlayed != null)
			{
				SendRiftAndResultData(data, onRiftRoundPlayed);
			}
		}));
	}

	public static void PickLeader(long cardPickedPos, long cardTargetedPos, Action<Data> onPickDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", cardPickedPos);
		getParams.Add("handPosition", cardTargetedPos);

		API.DoSingleApiCall(new APICall("therift.pickLeader", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking Leader");
			}

			if (onPickDone != null)
			{
				SendRiftData(data, errors, onPickDone);
			}
		}));
	}

	/// <summary>
	/// Sends the same pickLeader request as PickLeader, but with -1 for both positions in place of
	/// real slot indexes.
	/// </summary>
	public static void SkipPickLeader(Action<Data> onPickDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", -1);
		getParams.Add("handPosition", -1);

		API.DoSingleApiCall(new APICall("therift.pickLeader", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking Leader");
			}

			if (onPickDone != null)
			{
				SendRiftData(data, errors, onPickDone);
			}
		}));
	}

	public static void PickOculus(long cardPickedPos, long cardTargetedPos, Action<Data> onPickDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", cardPickedPos);
		getParams.Add("handPosition", cardTargetedPos);

		API.DoSingleApiCall(new APICall("therift.pickOculus", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking Oculus");
			}

			if (onPickDone != null)
			{
				SendRiftData(data, errors, onPickDone);
			}
		}));
	}

	public static void SkipPickOculus(Action<Data> onPickDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", -1);
		getParams.Add("handPosition", -1);

		API.DoSingleApiCall(new APICall("therift.pickOculus", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking Oculus");
			}

			if (onPickDone != null)
			{
				SendRiftData(data, errors, onPickDone);
			}
		}));
	}

	public static void PickCard(long cardPickedPos, long cardTargetedPos, Action<Data> onPickDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", cardPickedPos);
		getParams.Add("handPosition", cardTargetedPos);

		API.DoSingleApiCall(new APICall("therift.pick", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking rift card");
			}

			if (onPickDone != null)
			{
				SendRiftData(data, errors, onPickDone);
			}
		}));
	}

	public static void SkipPickCard(Action<Data> onPickDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", -1);
		getParams.Add("handPosition", -1);

		API.DoSingleApiCall(new APICall("therift.pick", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while switching rift cards");

			}

			if (onPickDone != null)
			{
				SendRiftData(data, errors, onPickDone);
			}
		}));
	}

	/// <summary>
	/// onPerkError is passed on as SendRiftData's cbError and runs after the error popup, but only
	/// when onPerkDone is non-null, because the whole forward sits inside that check.
	/// </summary>
	public static void PickPerk(long perkPickedPos, long cardTargetedPos, Action<Data> onPerkDone, Action onPerkError)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("perkPosition", perkPickedPos);
		getParams.Add("handPosition", cardTargetedPos);

		API.DoSingleApiCall(new APICall("therift.perk", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking a perk");
			}

			if (onPerkDone != null)
			{
				SendRiftData(data, errors, onPerkDone, onPerkError);
			}
		}));
	}

	/// <summary>
	/// Only the chosen stage index is sent, because no hand slot is involved.
	/// </summary>
	public static void PickStage(long stagePickedPos, Action<Data> onPickStageDone)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("pickPosition", stagePickedPos);

		API.DoSingleApiCall(new APICall("therift.pickStage", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while picking a stage");

			}

			if (onPickStageDone != null)
			{
				SendRiftData(data, errors, onPickStageDone);
			}

		}));
	}

	/// <summary>
	/// SendRewards returns an empty list when the reply has no Rewards key, so a failed end still
	/// reaches the callback with zero rewards.
	/// </summary>
	public static void EndRiftRun(Action<List<Reward>> onRewardsReceived)
	{
		API.DoSingleApiCall(new APICall("therift.end", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while ending the run");
			}

			if (onRewardsReceived != null)
			{
				SendRewards(data, onRewardsReceived);
			}
		}));
	}

	/// <summary>
	/// The four ints arrive in SendInfos' order: reset cost per skill, fights per damage floor,
	/// percentage damage increase and prismatic multiplier.
	/// </summary>
	public static void LoadInfos(Action<List<RiftBonus>, List<RiftFaction>, List<RiftAchievement>, RiftSkill, int, int, int, int> onInfosLoaded)
	{
		API.DoSingleApiCall(new APICall("therift.data", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while loading rift data");
			}

			if (onInfosLoaded != null)
			{
				SendInfos(data, onInfosLoaded);
			}
		}));
	}

	public static void GetRiftPlayer(Action<RiftPlayer> onRiftPlayerLoaded)
	{
		API.DoSingleApiCall(new APICall("therift.player", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while receiving rift player");
			}

			if(onRiftPlayerLoaded!=null)
				SendRiftPlayerData(data, onRiftPlayerLoaded);
		}));
	}

	public static void GetRanking(Action<Ranking> onRankingLoaded)
	{
		API.DoSingleApiCall(new APICall("therift.ranking", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("An error occured while receiving rift ranking");
			}

			if (onRankingLoaded != null)
				SendRankingData(data, onRankingLoaded);
		}));
	}

	/// <summary>
	/// On failure the first error is shown and the callback is skipped; on success the callback
	/// gets no reply data, so the caller must reload anything the unlock changed.
	/// </summary>
	public static void UnlockSkill(int skillID, Action onSkillUnlocked)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("id", skillID);

		API.DoSingleApiCall(new APICall("therift.unlockSkill", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
				return;
			}

			if (onSkillUnlocked != null)
				onSkillUnlocked();
		}));
	}

	public static void ResetSkills(Action onSkillsReset)
	{
		API.DoSingleApiCall(new APICall("therift.resetSkills", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
				return;
			}

			if (onSkillsReset != null)
				onSkillsReset();
		}));
	}

	//APICalls needed for the other APICalls
	static void SendRiftData(Data data, ErrorsData errors, Action<Data> cb, Action cbError = null)
	{
		// On failure only the popup and the optional cbError run, and cb is never called with a
		// state built from a failed reply.
		if (errors != null && errors.HasErrors())
		{
			GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);

			if (cbError != null)
				cbError();
		}
		else
		{
			// Successful replies carry the state under TheRift, and it is rewrapped in its own
			// Data so callers read its fields directly. Without that key, cb gets a minimal state
			// whose only field is step = 0.
			if (data.Exist("TheRift"))
			{
				cb(new Data(data.Get("TheRift")));
			}
			else
			{
				var newData = new Dictionary<string, object>();

				newData.Add("step", 0);

				var newDatas = new Data(newData);

				cb(newDatas);
			}
		}
	}

	/// <summary>
	/// cb receives null when the reply has no Player key, so callbacks must handle a missing
	/// player.
	/// </summary>
	static void SendRiftPlayerData(Data data, Action<RiftPlayer> cb)
	{
		RiftPlayer riftPlayer = null;
		if(data.Exist("Player"))
			riftPlayer = new RiftPlayer(data.GetData("Player"));
		
		cb(riftPlayer);
	}

	static void SendRankingData(Data data, Action<Ranking> cb)
	{
		// The ranking is built from the whole reply, not from a nested key.
		var ranking = new Ranking(data);
		cb(ranking);
	}

	static void SendRiftAndResultData(Data data, Action<Data, List<bool>, int> cb)
	{
		// Builds a fresh Data and copies the TheRift fields into it, so the caller gets the same
		// shape as from SendRiftData.
		var newDatas = new Data(new Dictionary<string, object>());
		var resultData = new List<bool>();
		int totalDamages = 0;

		if (data.Exist("TheRift"))
		{
			newDatas.AddData(data.Get("TheRift") as Dictionary<string, object>);
		}
		else
		{
			newDatas.AddSingleData("step", 0);
		}

		if (data.Exist("results"))
		{
			resultData = new List<bool>();
			foreach (object res in data.Get("results") as List<object>)
			{
				// Convert.ToBoolean accepts the JSON values as bools or numbers, so a result of 1
				// becomes true and 0 becomes false.
				resultData.Add(Convert.ToBoolean(res));
			}
		}
		else
		{
			// Without results the caller still gets a list of exactly seven entries, all false, so
			// code indexing the seven outcomes does not go out of range.
			for (int i = 0; i < 7; i++)
			{
				resultData.Add(false);
			}
		}

		if (data.Exist("damages"))
		{
			// Without a damages key the total stays 0.
			totalDamages = data.Get<int>("damages");
		}

		cb(newDatas, resultData, totalDamages);
	}

	static void SendInfos(Data data, Action<List<RiftBonus>, List<RiftFaction>, List<RiftAchievement>, RiftSkill, int, int, int, int> onInfosLoaded)
	{
		var leaders = new List<RiftBonus>();
		// Leaders and Factions are read without an Exist check, unlike Achievements and the
		// numeric settings, which fall back to an empty list or 0.
		foreach (object leaderObject in data.Get<List<object>>("Leaders"))
		{
			leaders.Add(new RiftBonus(new Data(leaderObject)));
		}

		var factions = new List<RiftFaction>();
		foreach (object factionObject in data.Get<List<object>>("Factions"))
		{
			factions.Add(new RiftFaction(new Data(factionObject)));
		}

		var achievements = new List<RiftAchievement>();
		if(data.Exist("Achievements"))
		{
			foreach (object achievementObject in data.Get<List<object>>("Achievements"))
			{
				achievements.Add(new RiftAchievement(new Data(achievementObject)));
			}
		}

		int nbStageFightsDamageIncreaseFloor = 0;
		if (data.Exist("nbStageFightsDamageIncreaseFloor"))
			nbStageFightsDamageIncreaseFloor = data.Get<int>("nbStageFightsDamageIncreaseFloor");

		int percentageDamageIncrease = 0;
		if (data.Exist("percentageDamageIncrease"))
			percentageDamageIncrease = data.Get<int>("percentageDamageIncrease");

		int multiplierPrismaticMode = 0;
		if (data.Exist("multiplierPrismaticMode"))
			multiplierPrismaticMode = data.Get<int>("multiplierPrismaticMode");

		//skills
		if (data.Exist("Skills"))
		{
			var skillObject = data.Get("Skills") as List<object>;
			// Only the first entry of the Skills list is turned into a RiftSkill, and it is built
			// with 0 as its second argument.
			var skill = new RiftSkill(new Data(skillObject[0]), 0);

			if(onInfosLoaded != null)
				onInfosLoaded(leaders, factions, achievements, skill, data.Get<int>("resetVallenoPerSkill"), nbStageFightsDamageIncreaseFloor, percentageDamageIncrease, multiplierPrismaticMode);
		}
		else if(onInfosLoaded != null)
		{
			// Without Skills the callback still gets the parsed leaders and the three numeric
			// settings, but empty faction and achievement lists, a null skill and a reset cost of
			// 0.
			onInfosLoaded(leaders, new List<RiftFaction>(), new List<RiftAchievement>(), null, 0, nbStageFightsDamageIncreaseFloor, percentageDamageIncrease, multiplierPrismaticMode);
		}
	}

	static void SendRewards(Data data, Action<List<Reward>> onRewardsReceived)
	{
		var rewardsList = new List<Reward>();
		// A missing Rewards key yields an empty list rather than null.
		if (data.Exist("Rewards"))
		{
			foreach(var rewardObject in data.Get("Rewards") as List<object>)
			{
				rewardsList.Add(new Reward(new Data(rewardObject)));
			}
		}

		if (onRewardsReceived != null)
			onRewardsReceived(rewardsList);
	}
}

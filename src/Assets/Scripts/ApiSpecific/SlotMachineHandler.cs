/*
 * Talks to the slot machine API to fetch the allowed bets, spin with a chosen bet and read the
 * bonus-reward progress. Replies are parsed into lists of ints, SlotSpin and Reward objects. A
 * spin also pushes any returned player data into PlayerMng before its callback runs. Errors in the
 * two fetch calls are dropped without a callback, while a failed spin shows a popup and calls
 * failedCallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SlotMachineHandler
{
	public static void GetSlotMachineData(Action<List<int>> callback)
	{
		API.DoSingleApiCall(new APICall("slotmachine.get", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				return;
			}

			if(callback != null)
			{
				List<int> bets = new List<int>();
				// Convert.ToInt32 turns each bet from the numeric type the JSON parser produced
				// into an int.
				foreach(object bet in data.Get("bets") as List<object>)
				{
					bets.Add(Convert.ToInt32(bet));
				}

				callback(bets);
			}
		}));
	}

	public static void SpinSlotMachine(int bet, Action<List<SlotSpin>, int, List<Reward>> callback, Action failedCallback)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("bet", bet);

		API.DoSingleApiCall(new APICall("slotmachine.spin", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				if(failedCallback!=null)
					failedCallback();
				return;
			}

			List<SlotSpin> spins = new List<SlotSpin>();
			foreach (object spinObject in data.Get("spins") as List<object>)
			{
				spins.Add(new SlotSpin(new Data(spinObject)));
			}

			int vallenoWon = 0;
			if (data.Exist("totalValleno"))
			{
				vallenoWon = data.Get<int>("totalValleno");
			}

			// The player is updated before the callback, so the callback runs with the new player
			// data already in place.
			if (data.Exist("Player"))
			{
				PlayerMng.Instance.UpdatePlayer(new Data(data.Get("Player")));
			}

			// rewards stays null, not empty, when the reply has no Rewards key, so callers must
			// check for null.
			List<Reward> rewards = null;
			if (data.Exist("Rewards"))
			{
				rewards = new List<Reward>();
				foreach (object rewardObject in data.Get("Rewards") as List<object>)
				{
					rewards.Add(new Reward(new Data(rewardObject)));
				}
			}

			if (callback != null)
			{
				callback(spins, vallenoWon, rewards);
			}
		}));
	}

	public static void GetUniqueReward(Action<List<string>, int, int> callback)
	{
		API.DoSingleApiCall(new APICall("slotmachine.uniqueReward", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				return;
			}

			if (callback != null)
			{
				List<string> description = new List<string>();

				// Missing counters default to 0, so the callback gets 0 and 0 when the reply
				// carries neither.
				int luckyNumber = data.Exist("nbBonusToWin") ? data.Get<int>("nbBonusToWin") : 0;
				int nbAccumulated = data.Exist("nbBonusAccumulated") ? data.Get<int>("nbBonusAccumulated") : 0;
				// A descriptionData given as a single string is skipped and leaves the list empty;
				// otherwise each entry is passed through TextUtils.GenerateLinksWithTag.
				if(data.Exist("descriptionData") && !(data.Get("descriptionData") is string))
				{
					description = new List<string>();
					foreach(object desc in data.Get("descriptionData") as List<object>)
					{
						description.Add(TextUtils.GenerateLinksWithTag(desc.ToString()));
					}
				}
				
				callback(description, luckyNumber, nbAccumulated);
			}
		}));
	}
}

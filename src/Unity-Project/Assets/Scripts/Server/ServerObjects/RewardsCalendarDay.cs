/*
 * One day of a rewards calendar, with a string ID, claimed and available flags, and its rewards.
 * The "Rewards" array is rebuilt into Reward objects whenever it arrives. The other fields come
 * through the base SetData.
 */
using System.Collections.Generic;

public class RewardsCalendarDay : ServerObject {
	private string id;
	private bool claimed;
	private bool available;
	private List<Reward> rewards;

	#region getters/setters
	public string ID {
		get {
			return id;
		}
	}

	public bool Claimed {
		get {
			return claimed;
		}
	}

	public bool Available {
		get {
			return available;
		}
	}

	public List<Reward> Rewards {
		get {
			return rewards;
		}
	}
	#endregion



	public RewardsCalendarDay(Data data) {
		SetData(data);
	}

	protected override void SetSpecificData(string key, object value) {
		if(key.Equals("Rewards")) {
			rewards = new List<Reward>();
			foreach(object json in value as List<object>) {
				rewards.Add(new Reward(new Data(json)));
			}
		}

		base.SetSpecificData(key, value);
	}
}

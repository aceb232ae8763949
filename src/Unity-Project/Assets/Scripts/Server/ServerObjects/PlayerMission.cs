/*
 * The player's progress on one mission: quantity, update time, progress since the last update,
 * new/done flags, prize rewards, the mission definition and prize descriptions. The prize lists
 * are rebuilt whenever their keys arrive.
 */
using System.Collections.Generic;

public class PlayerMission : ServerObject {
	protected int quantity;
	protected int dateUpdate;
	protected int progressSinceLastUpdate;
	protected bool isNew;
	protected bool isDone;
	protected List<Reward> missionPrizes;
	protected Mission mission;
	protected List<string> prizesDescription;

	#region getters/setters
	public int Quantity {
		get {
			return quantity;
		}
	}

	public int DateUpdate {
		get {
			return dateUpdate;
		}
	}

	public int ProgressSinceLastUpdate {
		get {
			return progressSinceLastUpdate;
		}
	}

	public bool IsNew {
		get {
			return isNew;
		}
	}

	public bool IsDone {
		get {
			return isDone;
		}
	}

	public List<Reward> MissionPrizes {
		get {
			return missionPrizes;
		}
	}

	public Mission Mission {
		get {
			return mission;
		}
	}

	public List<string> PrizesDescription {
		get {
			return prizesDescription;
		}
	}
	#endregion


	public PlayerMission(Data data) {
		SetData(data);
	}

	protected override void SetSpecificData(string key, object value) {
		if(key.Equals("missionPrize")) {
			missionPrizes = new List<Reward>();
			foreach(object json in value as List<object>) {
				missionPrizes.Add(new Reward(new Data(json)));
			}
		} else if(key.Equals("prizesDescription")) {
			prizesDescription = new List<string>();
			foreach(object json in value as List<object>) {
				// Each description is stored only after TextUtils.GenerateLinksWithTag has
				// processed it, so callers receive the processed text, not the raw server string.
				prizesDescription.Add(TextUtils.GenerateLinksWithTag(json.ToString()));
			}
		} else if(key.Equals("mission")) {
			// The mission definition is replaced with a new Mission each time this key arrives.
			mission = new Mission(new Data(value));
		}

		base.SetSpecificData(key, value);
	}
}

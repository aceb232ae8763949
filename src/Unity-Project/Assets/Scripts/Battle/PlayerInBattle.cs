using System.Collections.Generic;
using System;

/// <summary>
/// Battle-side player state. Server updates are merged into the existing character list by
/// inBattleID, so the same CardInBattle objects survive across rounds.
/// </summary>
public class PlayerInBattle : Player {
	protected int life;
	protected int baseLife;
	protected int pillz;
	protected int basePillz;
	protected bool isPlayer;

	protected List<AbilityAppliedData> postRoundAbilitiesNew;
	protected List<TeamBattleAbilityData> teamBattleEffects;

	protected List<CardInBattle> characterList = new List<CardInBattle>();

	#region getters/setters
	public int Life {
		get {
			return life;
		}
	}

	public int BaseLife {
		get {
			return baseLife;
		}
	}

	/// <summary>
	/// Always 0 during the first tutorial. Otherwise one extra pill is added when a free-pillz
	/// index is active, e.g. pillz 12 with index 2 gives 13.
	/// </summary>
	public int Pillz {
		get {
			if(BattleMng.Instance != null) {
				if(BattleMng.Instance.IsFirstTutorial()) {
					return 0;
				}
			}

			if( SettingsMng.Instance.CurrentFreePillzIndex <= 0 ) {
				return pillz;
			} else {
				return pillz + 1;
			}
		}
	}

	/// <summary>
	/// Same adjustment as Pillz, applied to the base value.
	/// </summary>
	public int BasePillz {
		get {
			if(BattleMng.Instance != null) {
				if(BattleMng.Instance.IsFirstTutorial()) {
					return 0;
				}
			}

			if( SettingsMng.Instance.CurrentFreePillzIndex <= 0 ) {
				return basePillz;
			} else {
				return basePillz + 1;
			}
		}
	}

	public bool IsPlayer {
		get {
			return isPlayer;
		}
		set {
			isPlayer = value;
		}
	}

	public List<CardInBattle> CharacterList {
		get {
			return characterList;
		}
	}

	public List<AbilityAppliedData> PostRoundAbilitiesNew {
		get {
			return postRoundAbilitiesNew;
		}
	}

	public List<TeamBattleAbilityData> TeamBattleEffects {
		get {
			return teamBattleEffects;
		}
	}
	#endregion

	public PlayerInBattle(Data data) : base(data) {
		SetData(data);
	}

	protected override void SetSpecificData(string key, object value) {
		if(key.Equals("Characters"))	{
			// With local characters present, each server entry is matched by inBattleID. An
			// existing card keeps its PosInBattle, and only new cards take the 1-based server
			// order in cont. Local cards absent from the payload stay in the list.
			if(characterList.Count > 0) {
				int cont = 1;
				foreach(object json in value as List<object>) {
					// We try to find the inBattleID of the character that comes from the server
					// we loop through all the local characters to see if the server character inBattleID match any of it
					long inBattleIDfromServer = new Data(json).Get<long>("inBattleID");
					int idFromServer = new Data(json).Get<int>("id");
					CardInBattle character = GetCharacter(inBattleIDfromServer);

					// We found a match that means we have already read this character from server before.
					if(character != null) {
						// check if it changed it's data, if it did we have to get all the card data again like before.
						if(idFromServer != character.ID) {
							// Clearing the loaded flag makes the card data load again for the new
							// ID.
							character.IsCardDataLoaded = false;
							character.HasChangedID = true;
						}
						character.SetData(new Data(json));
					} else {  // If no match, we have to create a new card in battle.
						CardInBattle newCard = new CardInBattle(new Data(json));
						newCard.IsPlayerCard = isPlayer;
						newCard.PosInBattle = cont;
						characterList.Add(newCard);
					}
					cont++;
				}
			} else {
				// No local characters yet, so positions are 1-based in server order.
				int cont = 1;
				foreach(object json in value as List<object>) {
					// We don't have local characters, just create card in battle from server data
					CardInBattle newCard = new CardInBattle(new Data(json));
					newCard.IsPlayerCard = isPlayer;
					newCard.PosInBattle = cont;

					characterList.Add(newCard);

					cont++;
				}
			}

		} else if(key.Equals("postRoundAbilities")) {
			// Replaced wholesale on each update, never appended.
			postRoundAbilitiesNew = new List<AbilityAppliedData>();
			foreach(object data in value as List<object>) {
				postRoundAbilitiesNew.Add(new AbilityAppliedData(new Data(data)));
			}
		} else if(key.Equals("teamBattleEffects")) {
			teamBattleEffects = new List<TeamBattleAbilityData>();
			foreach(object data in value as List<object>) {
				teamBattleEffects.Add(new TeamBattleAbilityData(new Data(data)));
			}
		}

		// The base class still receives every key, including those handled above.
		base.SetSpecificData(key, value);
	}

	/// <summary>
	/// Returns the first card with that inBattleID, or null.
	/// </summary>
	protected CardInBattle GetCharacter(long inBattleID) {
		foreach(CardInBattle character in characterList) {
			if(character.InBattleID == inBattleID) {
				return character;
			}
		}

		return null;
	}

	/// <summary>
	/// Positions start at 1. Returns null when no card holds the slot.
	/// </summary>
	public CardInBattle GetCharacterByPos(int pos) {
		foreach (CardInBattle character in characterList) {
			if(character.PosInBattle == pos) {
				return character;
			}
		}

		return null;
	}

	/// <summary>
	/// Counts distinct card IDs, so duplicates of one card count once. Infiltrated cards also count
	/// for the clan they infiltrate. Two copies of ID 5 plus one ID 8 gives 2.
	/// </summary>
	public int HowManyOfClan(Clan clan) {
		int count = 0;
		List<int> alreadyCounted = new List<int>();
		foreach (CardInBattle character in CharacterList) {
			if(character.Clan.GetCodename().Equals(clan.GetCodename()) || character.InfiltratedClanID == clan.ID) {
				if(!alreadyCounted.Contains(character.ID)) {
					count++;
					alreadyCounted.Add(character.ID);
				}
			}
		}

		return count;
	}

	/// <summary>
	/// The bonus needs two distinct clan members unless an activate-all effect is present.
	/// </summary>
	public bool IsBonusEnabled(Clan clan) {
		return AbilityFeedbackHandler.HasActivateAllBonuses(this) || HowManyOfClan(clan) >= 2;
	}

	public bool HasOverdose() {
		return AbilityFeedbackHandler.HasOverdose(this);
	}

	/// <summary>
	/// Leader and oculus cards are counted together without removing duplicates, so one of each
	/// gives 2 and returns true.
	/// </summary>
	public bool ShouldDisableLeaderAndOculus() {
		int count = 0;
		foreach(CardInBattle character in CharacterList) {
			if(character.Clan.GetCodename().Equals("leader") || character.Clan.GetCodename().Equals("oculus")) {
				count++;
			}
		}

		return count > 1;
	}
}

/*
 * Crafting recipe from the server with a name, cost, rarity, card collection and a grid of slot
 * states. Collection entries are looked up in CardsDB rather than built as new cards. Each
 * looked-up card gets CollectionData and MarketData parsed from the same card payload.
 */
using System.Collections.Generic;

public class Recipe : ServerObject {
	protected int id;
	protected string name;
	protected long costInKraftz;
	protected string rarity;
	protected List<Card> collection;
	protected List<List<string>> slotsStates;

	#region getters/setters
	public int ID {
		get {
			return id;
		}
	}

	public string Name {
		get {
			return name;
		}
	}

	public long CostInKraftz {
		get {
			return costInKraftz;
		}
	}

	public string Rarity {
		get {
			return rarity;
		}
	}

	public List<Card> Collection {
		get {
			return collection;
		}
	}

	public List<List<string>> SlotsStates {
		get {
			return slotsStates;
		}
	}
	#endregion



	public Recipe(Data data) {
		SetData(data);
	}

	protected override void SetSpecificData(string key, object value) {
		if(key.Equals("Collection")) {
			collection = new List<Card>();
			foreach(object cardData in value as List<object>) {
				Data data = new Data(cardData);
				// The card comes from CardsDB.Instance.CollectionCards by the payload's id. This
				// recipe then overwrites that card's CollectionData and MarketData.
				Card newCard = CardsDB.Instance.CollectionCards[data.Get<int>("id")];
				newCard.CollectionData = new CollectionData(data);
				newCard.MarketData = new MarketData(data);
				collection.Add(newCard);
			}
		} else if(key.Equals("slotsStates")) {
			// Each inner server array becomes one row. Every slot value is stored through
			// ToString.
			slotsStates = new List<List<string>>();
			foreach(object rowData in value as List<object>) {
				List<string> row = new List<string>();
				foreach(object slotState in rowData as List<object>) {
					row.Add(slotState.ToString());
				}
				slotsStates.Add(row);
			}
		}

		base.SetSpecificData(key, value);
	}
}

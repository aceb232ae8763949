using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Ordered cards in a rift hand, merged in place across server updates.
/// </summary>
public class RiftHand {
	private List<RiftCard> cards;
	private Dictionary<int, RiftCard> lastCardsUpdate;

	#region getters/setters
	public List<RiftCard> Cards {
		get {
			return cards;
		}
		set {
			cards = value;
		}
	}
	
	public Dictionary<int, RiftCard> LastCardsUpdate {
		get {
			return lastCardsUpdate;
		}
	}
	#endregion

	public RiftHand() {
	}

	/// <summary>
	/// Each payload entry takes its index as position and updates the card with the same ID, or is
	/// added. Cards absent from the payload keep their old position.
	/// </summary>
	public void UpdateHand( List<object> cardsData ) {
		if( cards == null ) {
			cards = new List<RiftCard>();
		}

		int index = 0;
		List<int> updatedCardsIds = new List<int>();

		foreach( object json in cardsData ) {
			Data cowData = new Data( json );


			cowData.AddSingleData("position", index);

			RiftCard cr = GetCardByCharacterID( cowData.Get<int>("id") );

			if( cr != null ) {
				cr.SetData( cowData );
			} else {
				cr = new RiftCard( cowData ) ;
				cards.Add( cr );
			}
			updatedCardsIds.Add(cr.ID);
			index++ ;
		}
		
		// Sorting by position lets CleanHand settle slot conflicts in slot order.
		cards.Sort( (RiftCard c, RiftCard d) => c.Position.CompareTo( d.Position ) ) ;

		CleanHand(updatedCardsIds);
	}
	
	private RiftCard GetCardByCharacterID( int id ) {
		if( cards == null ) {
			return null ;
		}
		foreach ( RiftCard c in cards ) {
			if( c.ID == id ) {
				return c ;
			}
		}
		
		return null ;
	}

	/// <summary>
	/// Keeps one card per slot, preferring cards updated this round. LastCardsUpdate maps each slot
	/// to its updated card. If ID 7 sat at slot 0 and the payload puts ID 9 there, 7 is removed and
	/// slot 0 maps to 9.
	/// </summary>
	private void CleanHand(List<int> updatedCardsIds) {
		List<int> cardsToRemove = new List<int>();
		Dictionary<int, RiftCard> posDictionary = new Dictionary<int, RiftCard>();

		// Go through all the cards
		foreach(RiftCard card in cards) {
			// If there alaredy a card on this slot
			if(posDictionary.ContainsKey(card.Position)) {

				// If the card that has to be on this slot has been changed we want to keep it
				if(updatedCardsIds.Contains(card.ID)) {
					cardsToRemove.Add(posDictionary[card.Position].ID);
					posDictionary[card.Position] = card;
				} else {
					// If not just remove this card
					cardsToRemove.Add(card.ID);
				}
			} else { // If there is no card on this slot 
				posDictionary.Add(card.Position, card);
			}
		}

		// We want to control the cards that changed when we replace so we use this
		lastCardsUpdate = new Dictionary<int, RiftCard>();
		foreach(KeyValuePair<int, RiftCard> pair in posDictionary) {
			// If the card has been replaced we add it to the array that tells us what cards have been changed
			if(updatedCardsIds.Contains(pair.Value.ID)) {
				lastCardsUpdate.Add(pair.Key, pair.Value);
			}
		}

		// Remove all the cards that needs to be removed
		foreach(int id in cardsToRemove) {
			// Removal is by ID, so every card sharing that ID goes.
			cards.RemoveAll(c => c.ID == id);
		}
	}

	/// <summary>
	/// Needs UpdateHand to have run at least once, because cards starts null.
	/// </summary>
	public RiftCard GetCardAtPosition(int pos) {
		foreach(RiftCard card in cards) {
			if(card.Position == pos) {
				return card;
			}
		}

		return null;
	}
}

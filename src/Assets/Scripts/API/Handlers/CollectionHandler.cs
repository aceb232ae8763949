/*
 * Wraps the server's collection, deck, evolution, deck format and certificate calls as static
 * methods. Each one builds an APICall from a method name, a parameter dictionary and a response
 * lambda, then hands it to API.DoSingleApiCall. Most response lambdas show the first server error
 * in a popup and stop; otherwise they parse the reply into model objects and invoke the caller's
 * optional callbacks. The card collection lives in CardsDB.Instance.CollectionCards, which
 * GetAllCards fills page by page and RefreshCardsOwned later updates in place. RefreshCardsOwned
 * sends the timestamp that GetAllCards records, so a refresh before a completed full load sends
 * -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CollectionHandler
{
	/// <summary>
	/// Gets all the cards from the player's library from the server. Loads each pages available, then if a callback is given, it calls it
	/// </summary>
	/// <param name="onCardsLoaded">Lambda to call back when the cards are received and stored from the server</param>
	public static void GetAllCards(Action onCardsLoaded)
	{
		Debug.Log("[COLLECTION] Starting API Call GetAllCards");

		// Starts at page 0. This lambda runs only after the last page has loaded, and a failing
		// page logs out and never reaches it, so the timestamp marks the end of a complete load.
		GetAllCardsPagined(0, () => {
			Debug.Log("[COLLECTION] Received all collection get pages");
			// RefreshCardsOwned later sends this value as timestampLastUpdate.
			timestampLastRefreshCardsOwned = AcuteUtils.Timestamp;
            
			if(onCardsLoaded != null)
				LeanTween.delayedCall(0.1f, () => {
					FirstLoadingView.Instance.SetLoadingInfos(T._("Summoning the Glibon Dashra Sakrh"), 0.7f); // % progress
					LeanTween.delayedCall(0.1f, () => {
						// Last server card data is fetched before collection card data. Each step
						// starts from the previous one's callback, and onCardsLoaded runs only
						// after both.
						CardsDB.Instance.GetLastCardsDataFromServer(() => {
							Debug.Log("[COLLECTION] Fetching last cards from server");
							CardsDB.Instance.GetCollectionCardsData(() => {
								Debug.Log("[COLLECTION] All cards loaded in cache, drawing collection");
								onCardsLoaded();
							});
						});
					});
				});
		});
	}
	
	/// <summary>
	/// Requests one page of 200 cards and, when the reply sets hasNextPage, recurses on page + 1
	/// from inside the response. Pages therefore load one after another, and onAllCardsLoaded fires
	/// after the final page.
	/// </summary>
	private static void GetAllCardsPagined(int page, Action onAllCardsLoaded)
	{
		APICall apiCall = new APICall("collections.get", new Dictionary<string,object> ()
		{
			{ "page", page},
			{ "nbPerPage", 200}
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				// An error on any page logs the player out and abandons the remaining pages and
				// the completion callback.
				ServerMng.Instance.Logout();
				return;
			}
			
			// Created on the first page; later pages add to the same dictionary, so a card ID
			// already present makes Dictionary.Add throw.
			if(CardsDB.Instance.CollectionCards == null)
				CardsDB.Instance.CollectionCards = new Dictionary<int, Card>();
			
			foreach(System.Object collectionCard in data.Get<List<System.Object>>("Collection"))
			{
				// One Data wrapper feeds the card, its collection data and its market data, all
				// read from the same collection entry.
				Data collectionCardData = new Data(collectionCard);
				Card card = new Card(collectionCardData);
				card.CollectionData = new CollectionData(collectionCardData);
				card.MarketData = new MarketData(collectionCardData);
				CardsDB.Instance.CollectionCards.Add(card.ID, card);
			}

			// Progress climbs 0.02 per page from 0.3: page 0 gives 0.3, page 5 gives 0.4 and page
			// 14 gives 0.58. From page 15 onward it stays at 0.6, below the 0.7 set once all pages
			// are in.
			FirstLoadingView.Instance.SetLoadingInfos(T._("Eating some ChocoMuscle bars"), page < 15 ? 0.3f + 0.02f * (page) : 0.6f);
			
			// A missing hasNextPage key counts as the last page.
			if(data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"))
				GetAllCardsPagined(page + 1, onAllCardsLoaded);
			else if(onAllCardsLoaded != null)
				onAllCardsLoaded();
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	/// <summary>
	/// -1 until GetAllCards finishes; each successful refresh resets it to the current time.
	/// </summary>
	private static long timestampLastRefreshCardsOwned = -1;

	public static void RefreshCardsOwned(Action onRefreshDone)
	{
		Debug.Log("[COLLECTION] Starting API Call refresh cards owned");
		// Asks only for changes since the stored timestamp, in a single request without paging.
		APICall apiCall = new APICall("collections.get", new Dictionary<string,object> ()
		{
			{ "timestampLastUpdate", timestampLastRefreshCardsOwned},
		}, (data, errors) => {
			Debug.Log("[COLLECTION] Received response refresh cards owned");

			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			// Set before the entries are processed and only when the reply has no errors, so a
			// failed refresh resends the same timestamp next time.
			timestampLastRefreshCardsOwned = AcuteUtils.Timestamp;
			
			foreach(System.Object collectionCard in data.Get<List<System.Object>>("Collection"))
			{
				Data collectionCardData = new Data(collectionCard);

				// Scans every entry for a matching ID, so CollectionCards must already exist. When
				// none matches, FirstOrDefault returns a default pair whose Value is null, so
				// cards not already in the collection are skipped rather than added.
				Card currentCard = CardsDB.Instance.CollectionCards.Where(crd => crd.Value.ID == collectionCardData.Get<int>("id")).FirstOrDefault().Value;

				if(currentCard != null)
				{
					currentCard.SetData(collectionCardData);
					currentCard.CollectionData = new CollectionData(collectionCardData);
					currentCard.MarketData = new MarketData(collectionCardData);
				}
			}

			if(onRefreshDone != null)
				onRefreshDone();
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void GetDecks(GameObject caller, Action<List<Deck>> onDecksLoaded, Action onNoDecks = null, long deckFormatID = -1)
	{
		// With the default deckFormatID of -1 no parameters are sent; any other value is passed as
		// deckFormatID.
		APICall apiCall = new APICall("collections.decks", deckFormatID != -1 ? new Dictionary<string,object>()
		{
			{ "deckFormatID", deckFormatID},
		} : null, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onDecksLoaded != null)
			{
				List<Deck> decks = new List<Deck>();
				foreach(System.Object deck in data.Get<List<System.Object>>("Decks"))
				{
					decks.Add(new Deck(new Data(deck)));
				}

				// A null caller suppresses both callbacks. Example: zero decks with onNoDecks set
				// calls onNoDecks only, while zero decks without it passes an empty list to
				// onDecksLoaded.
				if(caller != null && decks.Count < 1 && onNoDecks != null)
				{
					onNoDecks();
					return;
				}

				if(caller != null)
					onDecksLoaded(decks);
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void GetDeckCharacters(long deckID, Action<List<CardInDeck>> onDeckLoaded)
	{
		APICall apiCall = new APICall("collections.deck", new Dictionary<string,object>()
		{
			{ "id", deckID},
		}, (data, errors) => {
			// The callback runs only when the reply contains Deck; its Characters list becomes
			// CardInDeck entries.
			if(onDeckLoaded != null && data.Exist("Deck"))
			{
				List<CardInDeck> deckCards = new List<CardInDeck>();
				foreach(System.Object deckCharacter in data.GetData("Deck").Get("Characters") as List<System.Object>)
				{
					deckCards.Add(new CardInDeck(new Data(deckCharacter)));
				}

				onDeckLoaded(deckCards);
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void SelectDeck(Deck deck, Action onDeckSelected)
	{
		APICall apiCall = new APICall("collections.setCurrentDeckID", new Dictionary<string,object>()
		{
			{ "id", deck.ID},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onDeckSelected != null)
				onDeckSelected();

		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void SaveDeck(Deck deck, Action onDeckSaved)
	{
		// Sends the deck's temporary cards and temporary name.
		Dictionary<string,object> parameters = new Dictionary<string,object>()
		{
			{ "charactersData", deck.GetTemporaryCardsToSend()},
			{ "name", deck.TemporaryName}
		};

		// Only a positive ID is sent, so a deck with ID 0 or less goes out without id.
		if(deck.ID > 0)
			parameters.Add("id", deck.ID);

		APICall apiCall = new APICall("collections.saveDeck", parameters, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(data.Exist("Deck"))
			{
				Data deckData = data.GetData("Deck");

				// The deck takes the id and name returned by the server; onDeckSaved runs only
				// when the reply includes Deck.
				deck.HasBeenSaved(deckData.Get<long>("id"), deckData.Get<string>("name"));

				if(onDeckSaved != null)
					onDeckSaved();
			}

		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void RemoveDeck(Deck deck, Action onDeckRemoved)
	{
		APICall apiCall = new APICall("collections.deleteDeck", new Dictionary<string,object>()
		{
			{ "id", deck.ID},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}
			
			if(onDeckRemoved != null)
				onDeckRemoved();
			
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void EvolveCard(Card c, int level, string state, int quantity, Action onEvolveDone, Action onEvolveFailed)
	{
		APICall apiCall = new APICall("collections.evolve", new Dictionary<string,object>()
		{
			{ "id", c.ID},
			{ "level", level},
			{ "state", state},
			{ "quantity", quantity},
		}, (data, errors) => {
			// On failure both the popup and onEvolveFailed run.
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				if(onEvolveFailed != null)
					onEvolveFailed();
				return;
			}

			// Player data and this card's collection data are replaced from the reply before
			// onEvolveDone, so the callback sees the updated values.
			PlayerMng.Instance.Player.SetData(data.GetData("Player"));
			c.CollectionData.SetData(data.GetData("CollectionCharacter"));

			if(onEvolveDone != null)
				onEvolveDone();
			
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	/// <summary>
	/// Mirrors EvolveCard against collections.devolve, including the failure callback and the
	/// Player and CollectionCharacter updates.
	/// </summary>
	public static void DevolveCard(Card c, int level, string state, int quantity, Action onDevolveDone, Action onDevolveFailed)
	{
		APICall apiCall = new APICall("collections.devolve", new Dictionary<string,object>()
		{
			{ "id", c.ID},
			{ "level", level},
			{ "state", state},
			{ "quantity", quantity},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				if(onDevolveFailed != null)
					onDevolveFailed();
				return;
			}
 
			PlayerMng.Instance.Player.SetData(data.GetData("Player"));
			c.CollectionData.SetData(data.GetData("CollectionCharacter"));

			if(onDevolveDone != null)
				onDevolveDone();
			
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void GetAllDeckFormats(Action<List<DeckFormat>> onDeckFormatLoaded)
	{
		APICall apiCall = new APICall("deckformats.get", null, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			// A reply without DeckFormats produces no callback at all, not an empty list.
			if(data.Exist("DeckFormats"))
			{
				List<DeckFormat> deckFormats = new List<DeckFormat>();
				foreach(System.Object dt in (data.Get("DeckFormats") as List<System.Object>))
				{
					deckFormats.Add(new DeckFormat(new Data(dt)));
				}

				if(onDeckFormatLoaded != null)
					onDeckFormatLoaded(deckFormats);
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void LoadCertificates(Action<List<CardCertificate>, List<CardCertificate>> onCertificatesReceived)
	{
		APICall apiCall = new APICall("collections.certificates", null, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			// Both lists start empty, so a missing ILECertificates or RECertificates key yields an
			// empty list and the callback still runs.
			List<CardCertificate> ileCertificates = new List<CardCertificate>();
			List<CardCertificate> reCertificates = new List<CardCertificate>();

			if(data.Exist("ILECertificates"))
			{
				foreach(System.Object c in (data.Get("ILECertificates") as List<System.Object>))
				{
					ileCertificates.Add(new CardCertificate(new Data(c)));
				}
			}
			if(data.Exist("RECertificates"))
			{
				foreach(System.Object c in (data.Get("RECertificates") as List<System.Object>))
				{
					reCertificates.Add(new CardCertificate(new Data(c)));
				}
			}

			if(onCertificatesReceived != null)
				onCertificatesReceived(ileCertificates, reCertificates);

		}, null);

		API.DoSingleApiCall(apiCall);
	}
}

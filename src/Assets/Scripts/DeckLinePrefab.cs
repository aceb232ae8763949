/*
 * Shows one deck as a row in a deck list and hands clicks, edits and deletes back to the owner
 * through the callbacks given to SetDeck. SetDeck stores the deck and callbacks, loads every
 * card's data, and calls Refresh only after the last load finishes. Refresh fills the texts,
 * rebuilds the clan icons and sets the selected marker and delete button from whether this is the
 * current deck. CheckCriterias and HideFormatChecker drive the invalid-format marker on their own,
 * apart from Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class DeckLinePrefab : MonoBehaviour
{
	[Header("Elements")]
	[SerializeField] private TextMeshProUGUI nameText = null;
	[SerializeField] private TextMeshProUGUI cardsCountText = null;
	[SerializeField] private TextMeshProUGUI starsText = null;
	[SerializeField] private TextMeshProUGUI powerText = null;
	[SerializeField] private TextMeshProUGUI damagesText = null;
	[SerializeField] private Transform clansLayout = null;
	[SerializeField] private Image selectedImg = null;
	[SerializeField] private Image invalidFormatImg = null;

	[SerializeField] private GameObject deleteBtn = null;

	/// <summary>
	/// Shared by every handler below; SetDeck must run before any of them.
	/// </summary>
	private Deck deck;
	private System.Action<Deck> deckClickedCb;
	private System.Action<Deck> deckEditCb;
	private System.Action<Deck> deckRemovingCb;


	public Deck Deck { get { return deck; } }


	public void SetDeck(Deck d, System.Action<Deck> onDeckClicked, System.Action<Deck> onDeckEdit, System.Action<Deck> onDeckRemoving)
	{
		deck = d;
		deckClickedCb = onDeckClicked;
		deckEditCb = onDeckEdit;
		deckRemovingCb = onDeckRemoving;

		// When the deck has no temporary cards, its cards are fetched and assigned to deck.Cards
		// when the request answers.
		if (deck.TemporaryCharacters == null)
		{
			CollectionHandler.GetDeckCharacters(deck.ID,
				delegate (List<CardInDeck> cards){
					deck.Cards = cards;
				});
		}

		// The row is drawn only once every card's data has loaded.
		LoadCardsData(delegate
			{ 
				Refresh();
			});
	}

	private void Refresh()
	{
		// An edited deck shows its temporary name with a star, so a deck renamed "Fire" but not
		// saved reads "Fire*".
		nameText.text = deck.IsEdited() ? deck.TemporaryName + "*" : deck.Name;

		cardsCountText.text = deck.NbCards.ToString();
		starsText.text = deck.Stars.ToString();

		if (powerText != null)
			powerText.text = deck.Power.ToString();

		if (damagesText != null)
			damagesText.text = deck.Damages.ToString();

		// Clan icons need the card list; without it the previous icons stay.
		if (clansLayout != null && deck.TemporaryCharacters != null)
		{
			// Old icons are destroyed first so repeated refreshes do not stack them.
			foreach (Transform t in clansLayout)
			{
				Destroy(t.gameObject);
			}

			// Collects each clan once, in first-seen order: cards of clans 3, 1, 3 give icons for
			// 3 then 1.
			List<int> clansIDs = new List<int>();
			foreach (CardInDeck c in deck.TemporaryCharacters)
			{
				if (!clansIDs.Contains(c.ClanID))
				{
					clansIDs.Add(c.ClanID);
				}
			}

			foreach (int cID in clansIDs)
			{
				GameObject go = new GameObject("Image-ClanIcon", typeof(Image));

				// Local position, rotation and scale are reset after parenting so the icon fits
				// the layout and renders on the UI layer.
				go.transform.parent = clansLayout;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				go.layer = LayerMask.NameToLayer("UI");

				Image img = go.GetComponent<Image>();

				img.sprite = ClansMng.Instance.GetClanSprite(ClansMng.Instance.GetClan(cID), false);
			}
		}

		if (selectedImg != null)
		{
			selectedImg.gameObject.SetActive(deck.IsCurrent);
		}

		// The current deck hides its delete button, so it cannot be removed from this row.
		if (deleteBtn != null)
		{
			deleteBtn.SetActive(!deck.IsCurrent);
		}
	}

	public void OnClick()
	{
		if (deckClickedCb != null)
		{
			deckClickedCb(deck);
		}
	}

	public void OnEdit()
	{
		if (deckEditCb != null)
		{
			// With no temporary cards loaded, the edit callback waits for the fetched cards so it
			// never receives a deck without them.
			if (deck.TemporaryCharacters == null)
			{
				CollectionHandler.GetDeckCharacters(deck.ID,
					delegate (List<CardInDeck> cards){
						deck.Cards = cards;
						deckEditCb(deck);

						return;
					});
			}
			else
				deckEditCb(deck);
		}
	}

	public void OnDelete()
	{
		if (deckRemovingCb != null)
		{
			// The delete callback runs only if the player confirms the popup; the prompt shows the
			// temporary name.
			GenericPopupView.Instance.Show(T._("Confirmation"), T._("Are you sure you want to delete the deck {0}?", this.deck.TemporaryName), 
				delegate { deckRemovingCb(deck); }, null);
		}
	}

	public void CheckCriterias(List<Criteria> criterias)
	{
		// A null list or a row without the marker leaves the marker as it was.
		if (criterias == null || invalidFormatImg == null)
			return;
		
		// Cleared first, then shown at the first failing criterion; later criteria are not
		// checked.
		invalidFormatImg.gameObject.SetActive(false);

		foreach (Criteria c in criterias)
		{
			if (!c.IsDeckGood(deck))
			{
				invalidFormatImg.gameObject.SetActive(true);

				return;
			}
		}
	}

	public void HideFormatChecker()
	{
		invalidFormatImg.gameObject.SetActive(false);
	}

    private void LoadCardsData(System.Action cb)
    {
        // Shared by every load closure below; each finished load adds one, and the callback runs
        // once the count reaches the number of cards.
        int cardsLoaded = 0;
        // An empty deck has nothing to wait for, so the callback runs at once.
        if (deck.TemporaryCharacters.Count == 0)
        {
            if (cb != null)
                cb();
            return;
        }
        foreach (CardInDeck c in deck.TemporaryCharacters)
        {
            c.LoadCardData(()=> 
            {
                cardsLoaded++;
                if (cardsLoaded >= deck.TemporaryCharacters.Count && cb != null)
                    cb();
            });
        }
    } 
}

/*
 * Lists market offers for one card in pages of 100 and lets the player buy them. Show makes two
 * requests. The first passes 20, fills the list quickly and resets the scroll. The second passes
 * 9999, replaces the list, enables the page buttons and redraws without moving the scroll. Page
 * handlers change currentPage and redraw, and RefreshPageButtons rebuilds the numbered strip
 * around the current page. A confirmed purchase reloads the player, refreshes the market view when
 * one exists, and removes the offer's line and list entry.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class SalesPopupView : MonoBehaviour
{
	public static SalesPopupView Instance = null;

	[SerializeField] CardPrefab cardPrefab = default;
	[SerializeField] Transform offersLayout = default;
	[SerializeField] GameObject offerLinePrefab = default;
	[SerializeField] GameObject loader = default;
	[SerializeField] GameObject pagesLoader = default;
	[SerializeField] ScrollRect scroll = default;


	[Header("Page buttons")]
	[SerializeField] Transform pageButtonsLayout = default;
	[SerializeField] GameObject pageButtonPrefab = default;

	private const int OFFERS_PER_PAGE = 100;
	int currentPage;

	/// <summary>
	/// Offers from the most recently completed request; paging reads from this list.
	/// </summary>
	List<MarketOffer> marketOffers = new List<MarketOffer>();


	public SalesPopupView()
	{
		Instance = this;
	}

	public void Show(Card c)
	{
		gameObject.SetActive(true);
		cardPrefab.SetCard(c, 0, "", false, false);
		cardPrefab.OnClickCb = OnCardClick;
		ClearOffers();
		loader.SetActive(true);
		pagesLoader.SetActive(true);
		// Page buttons stay hidden until the second request returns.
		pageButtonsLayout.gameObject.SetActive(false);
		MarketHandler.LoadOffers(c, (List<MarketOffer> offers) =>
		{
			loader.SetActive(false);
			marketOffers = offers;
			currentPage = 0;
			ShowOffers(true);

			MarketHandler.LoadOffers(c, (List<MarketOffer> otherOffers) =>
			{
				pagesLoader.SetActive(false);
				pageButtonsLayout.gameObject.SetActive(true);
				marketOffers = otherOffers;
				currentPage = 0;
				ShowOffers(false);
			}, 0, 9999,"all");
		}, 0, 20,"all");
	}

	void ShowOffers(bool resetScroll)
	{
		ClearOffers();
		if(resetScroll)
			scroll.verticalNormalizedPosition = 1;
		// Number of offers on the current page, the smaller of the remainder and 100: with 250
		// offers, page 2 holds 50 offers, indices 200 to 249.
		int offersForThisPage = marketOffers.Count - OFFERS_PER_PAGE * currentPage < OFFERS_PER_PAGE ? marketOffers.Count - OFFERS_PER_PAGE * currentPage : OFFERS_PER_PAGE;
		RefreshPageButtons();
		for (int i = currentPage * OFFERS_PER_PAGE; i < currentPage * OFFERS_PER_PAGE + offersForThisPage; i++)
		{
			Instantiate(offerLinePrefab, offersLayout, false).GetComponent<OfferInMarketPrefab>().SetOffer(marketOffers[i], OnClickOnOffer);
		}
	}

	public void Hide()
	{
		ClearOffers();
		gameObject.SetActive(false);
	}

	void ClearOffers()
	{
		foreach (Transform t in offersLayout)
		{
			Destroy(t.gameObject);
		}
	}

	void OnClickOnOffer(OfferInMarketPrefab offer)
	{
		GenericPopupView.Instance.Show(T._("Buy {0}?", offer.Offer.Card.Name), T._("Do you really want to buy {0} for {1} valleno?", "<font=\"KOMIKAX_\">" + offer.Offer.Card.Name + "</font>", offer.Offer.Price), () =>
		{
			MarketHandler.BuyOffer(offer.Offer, () =>
			{
				SoundMng.Instance.PlaySFX("slotmachine_bet_plus", 1);
				GenericPopupView.Instance.Show(T._("Success!"), T._("You bought {0} for {1} valleno", offer.Offer.Card.Name, offer.Offer.Price));
				PlayerMng.Instance.LoadPlayer(gameObject, () =>
				{
					if (HomeScene.Instance != null && HomeScene.Instance.MarketView != null)
					{
						HomeScene.Instance.MarketView.RefreshCardsWithID(offer.Offer.Card.ID);
						HomeScene.Instance.MarketView.RefreshMoney();
					}
				}, false);
				Destroy(offer.gameObject);
				// Removing the entry means the next redraw no longer shows this offer.
				marketOffers.Remove(offer.Offer);
			}, null);
		});
	}


	void OnPreviousPage()
	{
		if (currentPage > 0)
		{
			currentPage--;
			ShowOffers(true);
		}
	}
	void OnNextPage()
	{
		currentPage++;
		ShowOffers(true);
	}
	void OnPage(int p)
	{
		currentPage = p;
		ShowOffers(true);
	}
	void RefreshPageButtons()
	{
		foreach (Transform t in pageButtonsLayout)
		{
			Destroy(t.gameObject);
		}

		// Zero-based last page: 250 offers give ceil(2.5) - 1 = 2, while an empty list gives -1
		// and no numbered buttons.
		int lastPageID = Mathf.CeilToInt(marketOffers.Count / (float)OFFERS_PER_PAGE) - 1;

		if (currentPage > 0)
		{
			Instantiate(pageButtonPrefab, pageButtonsLayout, false).GetComponent<PageButton>().SetButton(OnPreviousPage, null, true, false, 0, false);
		}

		// The window covers up to four pages on each side and widens forward to nine buttons near
		// the start. With 15 pages, page 0 shows buttons 1 to 9 and page 10 shows 7 to 15.
		int startIndex = currentPage <= 4 ? 0 : currentPage - 4;
		int endIndex = lastPageID - currentPage < 4 ? lastPageID : currentPage + 4;
		while (endIndex - startIndex < 8 && endIndex < lastPageID)
		{
			endIndex++;
		}

		for (int i = startIndex; i <= endIndex; i++)
		{
			// Labels are one-based, and the button for the current page is marked.
			Instantiate(pageButtonPrefab, pageButtonsLayout, false).GetComponent<PageButton>().SetButton(null, OnPage, false, false, i + 1, currentPage == i);
		}

		if (currentPage < lastPageID)
		{
			Instantiate(pageButtonPrefab, pageButtonsLayout, false).GetComponent<PageButton>().SetButton(OnNextPage, null, false, true, 0, false);
		}
	}

	public void OnCardClick(CardPrefab cP)
	{
		InfoCardView.Instance.ShowCardInfos(cP.Card, "", 0, "", false, null);
	}
}

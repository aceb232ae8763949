/*
 * Shows market offers for a selected card and lets the player filter, buy or cancel them.
 * ShowOffers loads the card's offers through MarketHandler, and ShowFilteredOffers copies them
 * into filteredOffers, applies the prismatic and star filters and rebuilds the rows. The flags
 * isPrivateSales, isMySales, isSalesHistory and showPastSales select the mode: they decide the
 * title, whether clicking a row buys or cancels, and whether the back button appears. OnBack and
 * OnEnable return to the empty "Select a card" state with filters cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class OffersUI : MonoBehaviour {

	[SerializeField] TextMeshProUGUI nameText;
	[SerializeField] TextMeshProUGUI nbOffersText;
	[SerializeField] Transform offersLayout;
	[SerializeField] GameObject offerInMarketPrefab;

	[SerializeField] Image prismaBtnImg;
	[SerializeField] TextMeshProUGUI starsText;
	[SerializeField] Transform starsLayout;
	[SerializeField] Sprite starOn;
	[SerializeField] Sprite starOff;

	[SerializeField] TextMeshProUGUI vallenoText;

	[SerializeField] GameObject backButton;

    public Transform OffersLayout { get { return offersLayout; } }
    
    /// <summary>
    /// When set, only offers whose State is "p" are kept.
    /// </summary>
    private bool prismaOnly;
    /// <summary>
    /// Star filter: 0 means any level, otherwise only offers whose Level equals this value are
    /// kept.
    /// </summary>
    private int stars;

    private List<MarketOffer> offers;
    private List<MarketOffer> filteredOffers;

    private bool isPrivateSales;
    private bool isMySales;
    private bool isSalesHistory;
    private bool showPastSales;

    private Card selectedCard;

    private System.Action onOffersLoaded;
    /// <summary>
    /// Callback run once, a quarter second after the next list rebuild, and then cleared.
    /// </summary>
    public System.Action OnOffersLoaded { set => onOffersLoaded = value; }

	protected void OnEnable()
	{
		prismaOnly = false;
		stars = 0;
		RefreshButtons();
		RefreshMoney();
		ClearOffers();
        // Scrolls the list back to the top.
        offersLayout.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1f;

		nameText.GetComponent<Translatable>().T_Start("< Select a card").Translate();
        nbOffersText.text = string.Empty;
	}
	protected void OnDisable()
	{
		ClearOffers();
	}

    public void ShowOffers(Card c)
    {
        // A null argument keeps the previously selected card, which is how the mode toggles reopen
        // the same view.
        if(c != null) selectedCard = c;

		RefreshButtons();

        // Back appears in private sales, my sales and past sales modes.
        backButton.SetActive(isPrivateSales || isMySales || showPastSales);

		nbOffersText.GetComponent<Translatable>().T_Start("Loading...").Translate();

        // Offers are fetched only in the plain card view; the history branch just sets the title.
        if (!isPrivateSales && !isMySales)
        {
            if (isSalesHistory)
            {
                if (showPastSales) nameText.GetComponent<Translatable>().T_Start("Sales history").Translate();
                else nameText.GetComponent<Translatable>().T_Start("Purchases history").Translate();
            }
            else
            {
                nameText.text =  selectedCard.Name;

                MarketHandler.LoadOffers(selectedCard, (o) =>
                {
                    offers = o;
                    ShowFilteredOffers();
                }, 0, 999, "all");
            }
        }
    }
    
    public void ShowFilteredOffers()
	{
		// Filters work on a copy, so offers keeps the full list for later filter changes. With
		// stars at 3 and prismaOnly on, an offer survives only if its State is "p" and its Level
		// is 3.
		filteredOffers = new List<MarketOffer>(offers);

        if (prismaOnly) filteredOffers.RemoveAll((c) => { return !c.State.Equals("p"); });
        if (stars > 0) filteredOffers.RemoveAll((c) => { return c.Level != stars; });

        nbOffersText.GetComponent<Translatable>().X_Start(filteredOffers.Count.ToString() + " ").T_Add("offers").Translate();

        ClearOffers();

		foreach (MarketOffer o in filteredOffers)
		{
			GameObject g = Instantiate(offerInMarketPrefab, offersLayout, false);
			g.GetComponent<OfferInMarketPrefab>().SetOffer(o, OnClickOnOffer, isMySales);
        }

        LeanTween.delayedCall(0.25f, () =>
        {
            onOffersLoaded?.Invoke();
            onOffersLoaded = null;
        });
    }
    private void ClearOffers()
    {
        foreach (Transform t in offersLayout) Destroy(t.gameObject);
    }

    private void OnClickOnOffer(OfferInMarketPrefab oIMP)
    {
        // In private sales and in the plain card view a click offers to buy; in my sales it offers
        // to cancel; in sales history it does nothing.
        if (isPrivateSales)
        {
            GenericPopupView.Instance.Show(T._("Buy {0}?", oIMP.Offer.Card.Name), T._("Do you really want to buy {0} for {1} valleno?", "<font=\"KOMIKAX_\">" + oIMP.Offer.Card.Name + "</font>", oIMP.Offer.Price), () =>
            {
                MarketHandler.BuyOffer(oIMP.Offer, ()=>
                {
                    SoundMng.Instance.PlaySFX("slotmachine_bet_plus");
                    GenericPopupView.Instance.Show(T._("Success!"), T._("You bought {0} for {1} valleno", oIMP.Offer.Card.Name, oIMP.Offer.Price));

                    // The player is reloaded to get the new valleno balance before the money label
                    // refreshes, while the row is removed at once without waiting.
                    PlayerMng.Instance.LoadPlayer(gameObject, () =>
                    {
                        RefreshMoney();
                    });
                    Destroy(oIMP.gameObject);
                    // The bought offer leaves both lists so a later filter change doesn't bring it
                    // back, and the count text is redrawn.
                    filteredOffers.Remove(oIMP.Offer);
                    offers.Remove(oIMP.Offer);
                    nbOffersText.GetComponent<Translatable>().X_Start(filteredOffers.Count.ToString() + " ").T_Add("offers").Translate();
                }, null);
            });
        }
        else if (isMySales)
        {
            GenericPopupView.Instance.Show(T._("Cancel you sale of {0}?", oIMP.Offer.Card.Name),T._("Do you really want to cancel your sale of {0} for {1} valleno?", oIMP.Offer.Card.Name, oIMP.Offer.Price), () =>
            {
                MarketHandler.CancelSale(oIMP.Offer, () =>
                {
                    // Cancelling removes the row and the offer the same way a purchase does, but
                    // the balance is not reloaded.
                    GenericPopupView.Instance.Show(T._("Success!"), T._("Sale of {0} succesfully cancelled", oIMP.Offer.Card.Name));
                    Destroy(oIMP.gameObject);
                    filteredOffers.Remove(oIMP.Offer);
                    offers.Remove(oIMP.Offer);
                    nbOffersText.GetComponent<Translatable>().X_Start(filteredOffers.Count.ToString() + " ").T_Add("offers").Translate();
                });
            });
        }
        else if (isSalesHistory)
        {


        }
        else
        {
			GenericPopupView.Instance.Show(T._("Buy {0}?", oIMP.Offer.Card.Name), T._("Do you really want to buy {0} for {1} valleno?", "<font=\"KOMIKAX_\">" + oIMP.Offer.Card.Name + "</font>", oIMP.Offer.Price), () =>
			{
				MarketHandler.BuyOffer(oIMP.Offer, () =>
                {
                    SoundMng.Instance.PlaySFX("slotmachine_bet_plus");
                    GenericPopupView.Instance.Show(T._("Success!"), T._("You bought {0} for {1} valleno", oIMP.Offer.Card.Name, oIMP.Offer.Price));

                    PlayerMng.Instance.LoadPlayer(gameObject, () =>
					{
						RefreshMoney();
                    });
                    Destroy(oIMP.gameObject);
                    filteredOffers.Remove(oIMP.Offer);
                    offers.Remove(oIMP.Offer);
                    nbOffersText.GetComponent<Translatable>().X_Start(filteredOffers.Count.ToString() + " ").T_Add("offers").Translate();
                }, null);
            });
        }
    }

    private void RefreshButtons()
    {
        // Filter buttons stay hidden until a card is selected, since the star range comes from
        // that card.
        if (selectedCard == null)
        {
            prismaBtnImg.transform.parent.gameObject.SetActive(false);
			starsText.transform.parent.gameObject.SetActive(false);
		}
        else
        {
            prismaBtnImg.transform.parent.gameObject.SetActive(true);
			starsText.transform.parent.gameObject.SetActive(true);

			prismaBtnImg.color = prismaOnly ? Color.white : Color.black;

            if (stars == 0)
            {
                starsLayout.gameObject.SetActive(false);
                starsText.text = T._("Any level");
            }
            else
            {
                starsLayout.gameObject.SetActive(true);
                starsText.text = "";

                // Star children are walked with a 1-based index: filled up to stars, empty up to
                // the card's LevelMax, hidden beyond; stars 2 and LevelMax 4 over five children
                // give on, on, off, off, hidden.
                int i = 1;
                foreach (Transform t in starsLayout)
                {
                    if (stars >= i)
                    {
                        t.gameObject.SetActive(true);
                        t.GetComponent<Image>().sprite = starOn;
                    }
                    else
                    {
                        if (selectedCard.LevelMax >= i)
                        {
                            t.gameObject.SetActive(true);
                            t.GetComponent<Image>().sprite = starOff;
                        }
                        else
                        {
                            t.gameObject.SetActive(false);
                        }
                    }
                    i++;
                }
            }
        }
    }

    private void RefreshMoney()
    {
        vallenoText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.Valleno);
	}

    public void OnPrismatic()
    {
        prismaOnly = !prismaOnly;
        RefreshButtons();
        ShowFilteredOffers();
    }
    public void OnStars()
    {
        // Cycles from any level to LevelMin, up one per click to LevelMax, then back to any level;
        // LevelMin 1 and LevelMax 3 give 0, 1, 2, 3, 0.
        if(stars == 0)
        {
            stars = selectedCard.LevelMin;
        }
        else if(stars < selectedCard.LevelMax)
        {
            stars++;
        }
        else
        {
            stars = 0;
        }
        RefreshButtons();
        ShowFilteredOffers();
    }

    public void OnPrivateSales()
    {
        // Private sales turns off my sales and history; switching it on reuses selectedCard
        // through the null argument.
        isMySales = false;
        isSalesHistory = false;

		isPrivateSales = !isPrivateSales;
        if (isPrivateSales)
        {
            ShowOffers(null);
		}
        else
        {
		// Leaving private sales returns to the selected card's offers, or to the empty state when
		// no card is chosen.
		if (selectedCard != null)
            {
				ShowOffers(selectedCard);
            }
            else
            {
				ClearOffers();

                prismaOnly = false;
                stars = 0;
                RefreshButtons();
                RefreshMoney();
                ClearOffers();

                nameText.GetComponent<Translatable>().T_Start("< Select a card").Translate();
                nbOffersText.text = string.Empty;

            }
        }
    }
    public void OnMySales()
    {
        // Mirrors OnPrivateSales for the player's own sales.
        isPrivateSales = false;
        isSalesHistory = false;

        isMySales = !isMySales;
        if (isMySales)
        {
            ShowOffers(null);
        }
        else
        {
            if (selectedCard != null)
            {
				ShowOffers(selectedCard);
            }
            else
            {
				ClearOffers();

				prismaOnly = false;
				stars = 0;
				RefreshButtons();
				RefreshMoney();
				ClearOffers();

				nameText.GetComponent<Translatable>().T_Start("< Select a card").Translate();
				nbOffersText.text = string.Empty;

			}
        }
    }
    public void OnPastSales()
    {
        // Toggles between sales and purchases history; the title changes only when neither private
        // sales nor my sales is on.
        showPastSales = !showPastSales;
        isSalesHistory = true;
        ShowOffers(null);
    }
    public void OnSalesHistory()
    {
        GenericPopupView.Instance.Show(T._("Information"), T._("Coming soon"));
	}

    public void OnBack()
    {
        backButton.SetActive(false);
        isPrivateSales = false;
        isMySales = false;
        showPastSales = false;
        isSalesHistory = false;
		// Clearing the card hides the filter buttons through RefreshButtons.
		selectedCard = null;

		ClearOffers();

		prismaOnly = false;
		stars = 0;
		RefreshButtons();
		RefreshMoney();
		ClearOffers();

		nameText.GetComponent<Translatable>().T_Start("< Select a card").Translate();
		nbOffersText.text = string.Empty;
	}
}

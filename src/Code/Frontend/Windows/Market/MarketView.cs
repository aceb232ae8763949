/*
 * Shows the card market: it loads offers from MarketHandler, turns each into a CardInMarket,
 * filters them by clan and by MarketFiltersUI, and shows them ten per page with numbered page
 * buttons. Refresh loads from the server and GenerateEvos builds the full card list. ApplyFilters
 * then narrows that list and resets to the first page, and ShowCards rebuilds the visible page
 * from the filtered list. Changing clan refilters the loaded list without reloading it, unless a
 * refresh is asked for. The view also slides a menu panel and a filters panel so that only one is
 * open at a time, and opens popups for sales and purchase histories.
 */
using System;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketView : View
{
    private const int CARDS_PER_PAGE = 10;

    /// <summary>
    /// Every card built from the last server load; filtering never changes this list, so clan or
    /// search changes can refilter without a reload.
    /// </summary>
    private List<CardInMarket> marketCards = new List<CardInMarket>();
    /// <summary>
    /// The subset that paging reads from; it is replaced each time a FilterCards callback runs.
    /// </summary>
    private List<CardInMarket> marketCardsFiltered = new List<CardInMarket>();

    [Header("Animations")]
    [SerializeField] MotionPopup clansAndFiltersMotionPopup = null;

    [Header("Top group")]
    [SerializeField] RectTransform titleBackgroundRT;
    [SerializeField] RectTransform titleRT;
    [SerializeField] RectTransform clanFilterBtnRT;
    [SerializeField] RectTransform searchBarRT;
    [SerializeField] TextMeshProUGUI vallenoText;

    [Header("Bottom group")]
    [SerializeField] RectTransform menuPanelRT;
    /// <summary>
    /// The visibility flag flips only when a slide tween completes, so it reflects the settled
    /// state, not the state the panel is moving toward.
    /// </summary>
    private bool menuPanelVisible = false;
    private Tweener menuPanelTween;

    [Header("Filters group")]
    [SerializeField] RectTransform filtersPanelRT;
        private bool filtersPanelVisible = false;
        private Tweener filtersPanelTween;
        [SerializeField] GameObject filtersArrow;

    [Header("Page buttons")]
    [SerializeField] Transform pageButtonsLayout;
    [SerializeField] GameObject pageButtonPrefab;

    [Header("Clan Selector")]
    [SerializeField] Image clanImg = null;
    [SerializeField] TextMeshProUGUI clanNameText = null;

    [Header("Cards Layout")]
    [SerializeField] ScrollRect cardsScrollRect;
    [SerializeField] TextMeshProUGUI emptySelectionTxt;
    [SerializeField] GameObject cardsOffersLayout;
    public TextMeshProUGUI ClanNameText => clanNameText;
    public GameObject CardsOffersLayout => cardsOffersLayout;
    public GameObject FiltersGroup => filtersGroup;
    public MarketFiltersUI FiltersUI => filtersUI;

    [Header("Prefabs")]
    [SerializeField] GameObject cardsOfferInMarketPrefab;
    [SerializeField] GameObject filtersGroup;

    [Header("Clan selection")]
    [SerializeField] GameObject clanSelectionZone = null;
    [SerializeField] Transform clanSelectionLayout = null;
    [SerializeField] GameObject clanSelectorPrefab;

    [Header("FiltersUI")]
    [SerializeField] MarketFiltersUI filtersUI;

    [Header("Loaders")]
    [SerializeField] GameObject cardsLoader = null;

    private Clan currentClan;

    /// <summary>
    /// Zero-based page index; ShowCards reads cards from currentPage * CARDS_PER_PAGE onward.
    /// </summary>
    private int currentPage = 0;

    private string lastSearch = "";

    private Action onFirstCardLineLoaded = null;
    public Action OnFirstCardLineLoaded
    {
        set { onFirstCardLineLoaded = value; }
    }

    private Coroutine generateEvosCr;

    protected override IEnumerator PreInitialize()
    {
        HomeScene.Instance.HideBackground();

        SoundMng.Instance.PlayMusic("music_home_loop", true, true, false, 1f);

        // Passing refresh true makes the first show load market data from the server instead of
        // only filtering an empty list.
        SetCurrentClan(ClansMng.Instance.Clans[0], true);
        
        yield return null;
    }

    protected override IEnumerator PlayOnEnableAnimations()
    {
        // The title background and title slide in together, then the clan button and search bar
        // scale up together; the coroutine waits for the whole sequence.
        Tweener tweenTitleBG = TweenUtils.MoveAnchorYByHeight(titleBackgroundRT, animationSpeed, true);
        Tweener tweenTitle = TweenUtils.MoveAnchorXByWidth(titleRT, animationSpeed, true);
        Tweener tweenClanBtn = TweenUtils.Scale(clanFilterBtnRT, Vector3.zero, Vector3.one, animationSpeed);
        Tweener tweenSearchBarBtn = TweenUtils.Scale(searchBarRT, Vector3.zero, Vector3.one, animationSpeed);

        Sequence sequence = DOTween.Sequence();
        sequence.Append(tweenTitleBG).Join(tweenTitle);
        sequence.Append(tweenClanBtn).Join(tweenSearchBarBtn);
        sequence.Play();
        yield return sequence.WaitForCompletion();
    }

    protected void OnDisable()
    {
        ClearCards();

        // Clearing the clan means the next PreInitialize does not hit the same-clan early return
        // in SetCurrentClan, so the market reloads on each enable.
        currentClan = null;
    }

    public void OnBack()
    {
        HomeScene.Instance.OnHome();
    }

    private void SetCurrentClan(Clan clan, bool refresh = false)
    {
        // The early return compares by reference and skips both the selector update and any
        // refiltering.
        if(currentClan == clan)
        {
            return;
        }

        currentClan = clan;

        RefreshClanSelector();

        if (refresh)
        {
            Refresh();
        }
        else
        {
            ApplyFilters();
        }
    }

    public void RefreshMoney()
    {
        vallenoText.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.Valleno);
    }

    public void Refresh()
    {
        RefreshMoney();

        ClearCards();
        cardsLoader.SetActive(true);
        // The edition filter is sent as "all" when its required state is an empty string; the
        // loader stays visible until the load callback runs.
        MarketHandler.LoadMarket(delegate (List<MarketData> marketCards) {
            Coroutines.SecureStart(this.GenerateEvos(marketCards), ref this.generateEvosCr);
            cardsLoader.SetActive(false);
        }, HomeScene.Instance.MarketView.FiltersUI.GetEditionStateRequired(HomeScene.Instance.MarketView.FiltersUI.EditionIndex).Equals("") ? "all" : HomeScene.Instance.MarketView.FiltersUI.GetEditionStateRequired(HomeScene.Instance.MarketView.FiltersUI.EditionIndex));
    }

    public void RefreshCardsWithID(int id)
    {
        // Passing true also collects inactive children. Only cards that already have a spawned
        // card are refreshed, and ApplyFilters then rebuilds the page from the first page.
        MarketCardHandlerPrefab[] cards = cardsOffersLayout.GetComponentsInChildren<MarketCardHandlerPrefab>(true);
        foreach (MarketCardHandlerPrefab card in cards)
        {
            if (card.CardInMarket.ID == id)
            {
                if(card.SpawnedCard != null)
                {
                    card.RefreshCard();
                }
            }
        }

        ApplyFilters();
    }

    IEnumerator GenerateEvos(List<MarketData> marketCardsData)
    {
        // The list is replaced and not appended to, so offers from an earlier load do not pile up.
        // Each card is added from its own LoadCardData callback.
        this.marketCards = new List<CardInMarket>();
        foreach (MarketData mc in marketCardsData)
        {
            CardInMarket cIM = new CardInMarket(mc.ID);
            cIM.LoadCardData(delegate ()
            {
                // Market cards are shown at their maximum level with an empty state, and their
                // collection data is taken from CardsDB by the same ID.
                cIM.Level = cIM.LevelMax;
                cIM.State = "";
                cIM.CollectionData = CardsDB.Instance.CollectionCards[cIM.ID].CollectionData;
                cIM.MarketData = mc;

                this.marketCards.Add(cIM);
            });
        }

        this.ApplyFilters();

        yield return null;
    }

    public void ApplyFilters()
    {
        // Resetting to the first page keeps a shorter filtered list from leaving currentPage past
        // its last page.
        currentPage = 0;
        filtersUI.FilterCards(currentClan, this.marketCards, delegate (List<CardInMarket> filteredCards)
        {
            marketCardsFiltered = filteredCards;
            ShowCards();
        });
    }

    private void ShowCards()
    {
        ClearCards();

        // Cards on the current page: the remaining count, capped at ten. For example, 23 filtered
        // cards on page 2 give 23 - 20 = 3, so indices 20 to 22 are spawned. An empty list gives 0
        // and spawns nothing.
        int cardsInPage = (marketCardsFiltered.Count - (CARDS_PER_PAGE * currentPage) < CARDS_PER_PAGE)
                            ? marketCardsFiltered.Count - (CARDS_PER_PAGE * currentPage) : CARDS_PER_PAGE;

        // The page buttons are rebuilt before the cards spawn, using the same filtered count.
        RefreshPageButtons();

        for (int i = currentPage * CARDS_PER_PAGE; i < (currentPage * CARDS_PER_PAGE) + cardsInPage; i++)
        {
            SpawnCard(marketCardsFiltered[i]);
        }
    }

    private void SpawnCard(CardInMarket c, bool scrollLeft = false)
    {
        GameObject cardPrefab = Instantiate(cardsOfferInMarketPrefab, cardsOffersLayout.transform, false);
        MarketCardOffersPrefab cardOfferInMarketScriptItem = cardPrefab.GetComponent<MarketCardOffersPrefab>();
        cardOfferInMarketScriptItem.SetCard(c);
        cardOfferInMarketScriptItem.gameObject.SetActive(true);

    }
    private void RefreshClanSelector()
    {
        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(currentClan);
        clanNameText.text = currentClan.Name;
    }

    private void ClearCards()
    {
        foreach (Transform c in cardsOffersLayout.transform)
        {
            Destroy(c.gameObject);
        }

        // The horizontal scroll goes back to the start, so a new page opens at its first card.
        cardsScrollRect.horizontalNormalizedPosition = 0f;
    }

    public void OnClansBack()
    {
        HideClanSelection();
    }

    public void OnClickOnClans()
    {
        clansAndFiltersMotionPopup.Show();
        RefreshClanSelection();
    }

    public void GoToShop()
    {
        HomeScene.Instance.OnShop();
    }

    private void RefreshClanSelection()
    {
        clanSelectionZone.SetActive(true);
        ClearClanSelection();
        foreach(Clan clanItem in ClansMng.Instance.Clans)
        {
            GameObject spawnedClanSelector = Instantiate(clanSelectorPrefab, clanSelectionLayout, false);
            ClanSelectorPrefab script = spawnedClanSelector.GetComponent<ClanSelectorPrefab>();

            // Picking a clan here filters the already loaded cards without a server reload, then
            // closes the selector. The current clan is matched by ID to mark its entry.
            script.SetClan(clanItem, delegate(Clan clan) {
                SetCurrentClan(clan);
                HideClanSelection();
            }, currentClan.ID == clanItem.ID);
        }
    }

    public void HideClanSelection()
    {
        // The selectors are destroyed and the zone is hidden only after the hide animation
        // completes, so they stay visible while it plays.
        clansAndFiltersMotionPopup.Hide(delegate {
            ClearClanSelection();
            clanSelectionZone.SetActive(false);
        });
    }

    private void ClearClanSelection()
    {
        foreach(Transform c in clanSelectionLayout)
        {
            Destroy(c.gameObject);
        }
    }

    public void OnSearchByText(string text)
    {
        // Repeating the same text returns without refiltering or resetting the page.
        if(lastSearch.Equals(text))
        {
            return;
        }
        lastSearch = text;
        ApplyFilters();
    }

    public void ToggleMenuPanel(bool skipHide = false)
    {
        // Calls made while the panel's tween is still playing are ignored, which keeps the visible
        // flag and position in step.
        if (menuPanelTween == null || !menuPanelTween.IsPlaying())
        {
            // Opening or closing the menu first closes the filters panel if it is open. skipHide
            // is true on that inner call, so the two toggles do not call each other back.
            if (filtersPanelVisible == true && skipHide == false)
                ToggleFiltersPanel(true);

            // The panel moves down by its height plus 10 when hidden and back up by the same
            // amount when visible. With a height of 200, y drops by 210 to show it.
            menuPanelTween = menuPanelRT.DOAnchorPosY(
                                menuPanelRT.anchoredPosition.y -
                                (menuPanelRT.rect.height + 10f) * (menuPanelVisible ? -1 : 1),
                                animationSpeed).SetEase(Ease.OutQuad).OnComplete(delegate
                                {
                                    menuPanelVisible = !menuPanelVisible;
                                    menuPanelTween = null;
                                });

        }
    }

    public void ToggleFiltersPanel(bool skipHide = false)
    {
        if (filtersPanelTween == null || !filtersPanelTween.IsPlaying())
        {
            if (menuPanelVisible == true && skipHide == false)
                ToggleMenuPanel(true);

                // The arrow turns 180 degrees on each toggle, in half the panel's slide time, so
                // it points the other way for the open and closed states.
                LeanTween.rotateAround (filtersArrow, filtersArrow.transform.up, 180f, animationSpeed/2f);

            // The same slide as the menu panel, but with a 96 offset added to the height.
            filtersPanelTween = filtersPanelRT.DOAnchorPosY(
                                filtersPanelRT.anchoredPosition.y -
                                (filtersPanelRT.rect.height + 96f) * (filtersPanelVisible ? -1 : 1),
                                animationSpeed).SetEase(Ease.OutQuad).OnComplete(delegate
                                {
                                    filtersPanelVisible = !filtersPanelVisible;
                                    filtersPanelTween = null;
                                });

        }
    }

    public void OnMySales()
    {
        // Each history button loads page 0 and passes the offers, a mode string and the next-page
        // flag to the shared popup.
        MarketHandler.LoadMySales(0, delegate (List<MarketOffer> offers, bool hasNextPage)
        {
            MarketPopupView.Instance.Show(offers, "mysales", 0, hasNextPage);
        });
    }

    public void OnPurchaseHistory()
    {
        MarketHandler.GetPurchasesHistory(0, delegate (List<MarketOffer> offers, bool hasNextPage)
        {
            MarketPopupView.Instance.Show(offers, "purchaseshistory", 0, hasNextPage);
        });
    }

    public void OnPrivateSales()
    {
        MarketHandler.LoadPrivateSales(0, delegate (List<MarketOffer> offers, bool hasNextPage)
        {
            MarketPopupView.Instance.Show(offers, "privatesales", 0, hasNextPage);
        });
    }


    public void OnSalesHistory()
    {
        MarketHandler.GetSalesHistory(0, delegate (List<MarketOffer> offers, bool hasNextPage)
        {
            MarketPopupView.Instance.Show(offers, "saleshistory", 0, hasNextPage);
        });
    }

    public void OnPopupBack()
    {
        OnClansBack();
    }

    public void OnMoreInfos()
    {
        GenericToolTipView.Instance.ShowFAQ(90);
    }

    private void OnPreviousPage()
    {
        if (currentPage > 0)
        {
            currentPage--;
            ShowCards();
        }
    }

    private void OnNextPage()
    {
        // No upper bound is checked here; the next button is spawned only when currentPage is
        // below maxPage.
        currentPage++;
        ShowCards();
    }

    private void OnPage(int p)
    {
        currentPage = p;
        ShowCards();
    }

    private void RefreshPageButtons()
    {
        foreach(Transform button in pageButtonsLayout)
        {
            Destroy(button.gameObject);
        }
        // The last zero-based page index. For example, 95 cards give ceil(9.5) - 1 = 9. With 0
        // cards it is -1, so no numbered, previous or next buttons appear.
        int maxPage = Mathf.CeilToInt((marketCardsFiltered.Count)/10f)-1;

        if (currentPage > 0)
        {
            GameObject spawnPagePref = Instantiate(pageButtonPrefab, pageButtonsLayout, false);
            PageButton pageButtonScript = spawnPagePref.GetComponent<PageButton>();
            pageButtonScript.SetButton(OnPreviousPage, null, true, false);
           
        }

        // The window of numbered buttons starts up to four pages before the current one and ends
        // up to four after it, capped at maxPage.
        int fromP = (currentPage <= 4) ? 0 : currentPage - 4;
        int toP = (maxPage - currentPage < 4) ? maxPage : currentPage + 4;

        // The window is widened to the right up to nine buttons when pages remain. With 95 cards
        // on page 2: fromP 0, toP starts at 6 and grows to 8, giving buttons 1 to 9. On page 9:
        // fromP 5, toP 9, and no growth is possible.
        while (toP - fromP < 8 && toP < maxPage)
        {
            toP++;
        }

        for (int i = fromP; i <= toP; i++)
        {
            GameObject gB = Instantiate(pageButtonPrefab, pageButtonsLayout, false);
            PageButton pageButtonScript = gB.GetComponent<PageButton>();
            // Button labels are one-based (i + 1), and the button whose index equals currentPage
            // is marked selected.
            pageButtonScript.SetButton(null, OnPage, false, false, i + 1, currentPage == i);
        }

        if (currentPage < maxPage)
        {
            GameObject spawnPagePref = Instantiate(pageButtonPrefab, pageButtonsLayout, false);
            PageButton pageButtonScript = spawnPagePref.GetComponent<PageButton>();
            pageButtonScript.SetButton(OnNextPage, null, false, true);
           
        }
    }

    public void OnValleno()
    {
        VallenoToolTipView.Instance.Show();
    }
}

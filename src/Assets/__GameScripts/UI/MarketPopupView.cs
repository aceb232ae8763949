/*
 * Popup that lists one page of market offers in one of four modes: private sales, my sales, sales
 * history and purchases history. Show stores the offers, mode, zero-based page and next-page flag.
 * It then rebuilds the list with the prefab type matching the mode and updates the pagination
 * controls. The page buttons call LoadPage, which asks MarketHandler for the requested page with
 * the loader matching the mode. The response comes back through Show, so the stored state changes
 * only once data arrives.
 */
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MarketPopupView : MonoBehaviour
{
    public static MarketPopupView Instance = default;
    public MarketPopupView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;

    [Header("Elements")]
    [SerializeField]
    private TextMeshProUGUI titleText = default;
    [SerializeField]
    private Transform layout = default;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject privateSalesPrefab = default;
    [SerializeField]
    private GameObject mySalesPrefab = default;
    [SerializeField]
    private GameObject salesHistoryPrefab = default;
    [SerializeField]
    private GameObject purchasesHistoryPrefab = default;

    [Header("Pagination")]
    [SerializeField]
    private TextMeshProUGUI currentPageText = default;
    [SerializeField]
    private Button previousPageBtn = default;
    [SerializeField]
    private Button nextPageBtn = default;

    /// <summary>
    /// Expected to be "privatesales", "mysales", "saleshistory" or "purchaseshistory". Any other
    /// value leaves the title unchanged, adds no items and makes LoadPage a no-op.
    /// </summary>
    private string displayMode;
    /// <summary>
    /// Zero-based; RefreshPages adds 1 for display.
    /// </summary>
    private int currentPage;
    /// <summary>
    /// Supplied by the loader's response, so the next button is enabled only when the server
    /// reported another page.
    /// </summary>
    private bool hasNextPage;

    private List<MarketOffer> currentOffers;

    /// <summary>
    /// Used both for the first display and as the landing point of every page load.
    /// </summary>
    public void Show(List<MarketOffer> offers, string mode, int page, bool nextPage)
    {
        motionPopup.Show();
        currentOffers = offers;
        displayMode = mode;
        currentPage = page;
        hasNextPage = nextPage;

        Refresh();
        RefreshPages();
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    /// <summary>
    /// Old rows are destroyed and the new ones instantiated in the same frame; Unity's deferred
    /// Destroy removes the old ones at frame end.
    /// </summary>
    private void Refresh()
    {
        foreach(Transform child in layout)
        {
            Destroy(child.gameObject);
        }

        switch (displayMode)
        {
            // Each mode has its own prefab and component type, so the mode string must match one
            // of these cases exactly.
            case "privatesales":
                titleText.text = T._($"Private sales");
                foreach (var o in currentOffers)
                {
                    Instantiate(privateSalesPrefab, layout, false).GetComponent<PrivateSalePrefab>().SetOffer(o);
                }
                break;

            case "mysales":
                titleText.text = T._($"My sales");
                foreach (var o in currentOffers)
                {
                    Instantiate(mySalesPrefab, layout, false).GetComponent<MySalePrefab>().SetOffer(o);
                }
                break;

            case "saleshistory":
                titleText.text = T._($"Sales history");
                foreach (var o in currentOffers)
                {
                    Instantiate(salesHistoryPrefab, layout, false).GetComponent<SalesHistoryPrefab>().SetOffer(o);
                }
                break;

            case "purchaseshistory":
                titleText.text = T._($"Purchases history");
                foreach (var o in currentOffers)
                {
                    Instantiate(purchasesHistoryPrefab, layout, false).GetComponent<PurchasesHistoryPrefab>().SetOffer(o);
                }
                break;
        }
    }

    private void RefreshPages()
    {
        // For page 0 the label reads "1" and the previous button is disabled, which keeps LoadPage
        // from being asked for page -1 through the buttons.
        currentPageText.text = (currentPage + 1).ToString();
        previousPageBtn.interactable = (currentPage > 0);
        nextPageBtn.interactable = hasNextPage;
    }

    /// <summary>
    /// Does not change currentPage itself; the page changes only when the loader calls back into
    /// Show.
    /// </summary>
    public void OnPreviousPage()
    {
        LoadPage(currentPage - 1);
    }

    public void OnNextPage()
    {
        LoadPage(currentPage + 1);
    }

    /// <summary>
    /// The requested page p is captured by each callback and passed to Show, so the label updates
    /// to p only after the load completes. displayMode is read from the field when the callback
    /// runs.
    /// </summary>
    private void LoadPage(int p)
    {
        switch (displayMode)
        {
            case "privatesales":
                MarketHandler.LoadPrivateSales(p, (offers, nextPage) =>
                {
                    Show(offers, displayMode, p, nextPage);
                });
                break;

            case "mysales":
                MarketHandler.LoadMySales(p, (offers, nextPage) =>
                {
                    Show(offers, displayMode, p, nextPage);
                });
                break;

            case "saleshistory":
                MarketHandler.GetSalesHistory(p, (offers, nextPage) =>
                {
                    Show(offers, displayMode, p, nextPage);
                });
                break;

            case "purchaseshistory":
                MarketHandler.GetPurchasesHistory(p, (offers, nextPage) =>
                {
                    Show(offers, displayMode, p, nextPage);
                });
                break;
        }
    }
}

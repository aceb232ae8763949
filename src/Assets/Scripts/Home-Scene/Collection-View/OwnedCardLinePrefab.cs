/*
 * One row in the collection list, showing a single level-and-state variant of an owned card.
 * SetCard waits for the card data to load, then stores the level and state and calls Refresh,
 * which fills in the stats, stars, owned count and state icon and enables or disables the xp
 * button. Clicking the row hands that variant to InfoCardView and marks this row as the selected
 * one there. ShowSelected and HideSelected expand and collapse the row. While a deck is being
 * edited, the add and remove buttons re-run ShowSelected after changing the deck, so the visible
 * button matches the new count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OwnedCardLinePrefab : MonoBehaviour
{
    #region Properties
    [Header("Infos")]
    [SerializeField] private Image stateImg;
    [SerializeField] private TextMeshProUGUI ownedCountText;
    [SerializeField] private TextMeshProUGUI powerText;
    [SerializeField] private TextMeshProUGUI damagesText;
    [SerializeField] private Transform starLayout;

    [Header("MoreGroup")]
    [SerializeField] private GameObject moreGroup;

    [Header("Buttons")]
    [SerializeField] private Button xpBtn;
    
    [Header("Collection")]
    [SerializeField] private GameObject selectedBorder;
    [SerializeField] private GameObject addToDeckBtn;
    [SerializeField] private GameObject removeFromDeckBtn;

    private int currentSaleType = 0;

    private Card card;
    /// <summary>
    /// Level and state of the variant this row shows. They are set only inside the load callback,
    /// so until it runs they hold their defaults (0 and null on a fresh row).
    /// </summary>
    private int displayedLevel;
    private string displayedState;
    #endregion

    #region Methods
    /// <summary>
    /// The card is stored at once, but level, state and the refresh wait for LoadCardData's
    /// callback, so Refresh never reads card data that hasn't loaded yet.
    /// </summary>
    public void SetCard(Card c, int level = 0, string state = "")
    {
        card = c;
        card.LoadCardData(() =>
        {
            displayedLevel = level;
            displayedState = state;
            Refresh();
        });
    }

    private void Refresh()
    {
        // Power and damages come from the evolution entry for the displayed level, not from the
        // card's base values.
        powerText.text = card.GetEvo(displayedLevel).Power.ToString();
        damagesText.text = card.GetEvo(displayedLevel).Damages.ToString();

        // The 1-based lvlCtrl is compared against each child star in order. For example, with
        // level 2, LevelMax 4 and five stars, stars 1–2 get the lit sprite for this rarity and
        // state, stars 3–4 get the off sprite, and star 5 is hidden.
        var lvlCtrl = 1;
        foreach (Transform star in starLayout)
        {
            if (displayedLevel >= lvlCtrl)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarSprite(card.Rarity, displayedState);
            }
            else if (card.LevelMax >= lvlCtrl)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
            }
            else
            {
                star.gameObject.SetActive(false);
            }
            lvlCtrl++;
        }

        // Counts only copies at this exact level and state, shown as for example "x3".
        ownedCountText.text = "x" + card.CollectionData.GetOwnedForLevel(displayedLevel, displayedState);
        
        stateImg.sprite = CommonAssetsMng.Instance.GetStateIcon(card.Rarity, displayedState, card.IsMeteora, card.IsLeader, card.IsOculus, card.IsNoel, card.IsMiss);

        RefreshButtons();
    }

    private void RefreshButtons()
    {
        // At LevelMax there is nothing left to gain, so the xp button is disabled.
        xpBtn.interactable = displayedLevel < card.LevelMax;
    }
    #endregion

    #region Buttons
    public void OnClick()
    {
        InfoCardView.Instance.SetCard(card, displayedLevel, displayedState);
        InfoCardView.Instance.RefreshSelectedOwned(this);
    }

    public void OnEvolve()
    {
        InfoCardView.Instance.OnEvolvePanel(displayedLevel, displayedState);
    }

    public void OnSell()
    {
        InfoCardView.Instance.OnSellPanel(displayedLevel, displayedState);
    }
    #endregion

    #region CollectionView
    public void ShowSelected()
    {
        selectedBorder.SetActive(true);

        // Both buttons require HomeScene, an active collection view and a deck in edit mode. The
        // cap passed to HasMaxCardInSelectedDeck is the owned count for this variant from CardsDB,
        // or 1 if the card is not in the collection. Add shows while the cap isn't reached, and
        // remove shows once it is, so while editing exactly one of them is visible.
        addToDeckBtn.SetActive(HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled && HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck() && !HomeScene.Instance.CollectionView.DeckbuilderUI.HasMaxCardInSelectedDeck(card.ID, displayedLevel, displayedState, CardsDB.Instance.CollectionCards.ContainsKey(card.ID) ? CardsDB.Instance.CollectionCards[card.ID].CollectionData.GetOwnedForLevel(displayedLevel, displayedState) : 1));
        removeFromDeckBtn.SetActive(HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled && HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck() && HomeScene.Instance.CollectionView.DeckbuilderUI.HasMaxCardInSelectedDeck(card.ID, displayedLevel, displayedState, CardsDB.Instance.CollectionCards.ContainsKey(card.ID) ? CardsDB.Instance.CollectionCards[card.ID].CollectionData.GetOwnedForLevel(displayedLevel, displayedState) : 1));


        moreGroup.SetActive(true);

        // The expanded row needs 200 of height to fit moreGroup; HideSelected restores 100.
        GetComponent<LayoutElement>().minHeight = 200;
    }

    public void HideSelected()
    {
        selectedBorder.SetActive(false);
        addToDeckBtn.SetActive(false);
        removeFromDeckBtn.SetActive(false);
        moreGroup.SetActive(false);

        GetComponent<LayoutElement>().minHeight = 100;
    }
    #endregion

    #region CollectionView_DeckBuilder
    public void OnAddToDeck()
    {
        // ShowSelected below runs even when no deck is being edited; in that case it just hides
        // both deck buttons.
        if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
        {
            HomeScene.Instance.CollectionView.DeckbuilderUI.AddCardToSelectedDeck(card, displayedLevel, displayedState);
            // Every collection entry is refreshed because adding a copy changes the counts that
            // other rows read.
            HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
        }

        ShowSelected();
    }

    public void OnRemoveFromDeck()
    {
        if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
        {
            // The deck lookup takes a CardInCollection built from this variant, with 0 as its last
            // argument.
            HomeScene.Instance.CollectionView.DeckbuilderUI.RemoveCardFromSelectedDeck(new CardInCollection(card, displayedLevel, displayedState, 0));
            HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
        }

        ShowSelected();
    }
    #endregion
}

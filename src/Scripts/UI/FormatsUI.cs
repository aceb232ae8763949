/*
 * Lets the user step through deck formats fetched from CollectionHandler, with an extra "None"
 * format at index 0. It lists the current format's criteria, marks whether the deck being edited
 * meets them, and can pin the format. The shared state is the formats list, loaded asynchronously,
 * plus currentFormatIndex and pinFormat. Members that index formats need the load callback to have
 * run. Each change of format or pin state redraws the popup, the filter button on HomeScene's
 * FiltersUI and the pinned label. When pinned, it also reapplies card filtering, which goes
 * through FilterCardsByCriteria and IsCardExcluded.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FormatsUI:MonoBehaviour
{
    [SerializeField]
    MotionPopup motionPopup;
    [SerializeField]
    TextMeshProUGUI selectedFormatNameText;
    [SerializeField]
    Transform criteriasLayout;
    [SerializeField]
    GameObject criteriaTextPrefab;
    [SerializeField]
    GameObject criteriasLoader;
    [SerializeField]
    GameObject pinOnBtn;
    [SerializeField]
    GameObject pinOffBtn;
    
    /// <summary>
    /// Null until the first load callback runs; OnEnable uses that to choose between loading and
    /// redrawing.
    /// </summary>
    List<DeckFormat> formats;

    public bool PinFormat
    {
        get
        {
            return pinFormat;
        }
    }

    bool pinFormat = false;
    /// <summary>
    /// Index into formats; 0 is the inserted "None" entry.
    /// </summary>
    int currentFormatIndex = 0;

    public DeckFormat CurrentDeckFormat
    {
        get
        {
            // Requires formats to be loaded and the index to be in range.
            return formats[currentFormatIndex];
        }
    }

    public void Show()
    {
        motionPopup.Show();
    }

    protected void OnEnable()
    {
        if(formats == null)
        {
            ReloadDecksFormats();
        }
        else
        {
            Refresh();
        }
    }

    public void ReloadDecksFormats()
    {
        // The popup is only touched while active; the callback checks again because the object may
        // have been deactivated while the fetch was pending.
        if (this.gameObject.activeSelf)
        {
            selectedFormatNameText.text = T._("Loading...");
            ClearCriterias();
            criteriasLoader.SetActive(true);
        }
        CollectionHandler.GetAllDeckFormats((f) =>
        {
            formats = f;
            //Add default format
            formats.Insert(0, new DeckFormat(T._("None"), true));
            // A reload keeps the current position when it still exists: index 3 survives a list of
            // 4 or more entries, otherwise it falls back to 0.
            if(currentFormatIndex<0 || currentFormatIndex>=formats.Count)
            {
                currentFormatIndex = 0;
            }

            if (this.gameObject.activeSelf)
            {
                Refresh();
                criteriasLoader.SetActive(false);
            }
            // Runs even when the popup is inactive, so the filter button always shows the loaded
            // format's name.
            RefreshFilterButton();
        });
    }

    public void OnBack()
    {
        motionPopup.Hide(null);
    }

    public void ResetFilterButton()
    {
        // Only resets the index and the button; the popup's own text is redrawn on its next
        // OnEnable.
        currentFormatIndex = 0;
        HomeScene.Instance.CollectionView.FiltersUI.FormatsButtonText.text = T._("None");
        HomeScene.Instance.CollectionView.FiltersUI.FormatInvalidImg.gameObject.SetActive(false);
        HomeScene.Instance.CollectionView.FiltersUI.FormatValidImg.gameObject.SetActive(false);
    }

    protected void RefreshFilterButton()
    {
        HomeScene.Instance.CollectionView.FiltersUI.FormatsButtonText.text = formats[currentFormatIndex].Name;

        // Valid and invalid icons appear only while a deck is being edited; otherwise both are
        // hidden.
        if(HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
        {
            HomeScene.Instance.CollectionView.FiltersUI.FormatInvalidImg.gameObject.SetActive(!formats[currentFormatIndex].Valid);
            HomeScene.Instance.CollectionView.FiltersUI.FormatValidImg.gameObject.SetActive(formats[currentFormatIndex].Valid);
        }
        else
        {
            HomeScene.Instance.CollectionView.FiltersUI.FormatInvalidImg.gameObject.SetActive(false);
            HomeScene.Instance.CollectionView.FiltersUI.FormatValidImg.gameObject.SetActive(false);
        }
    }

    protected void Refresh()
    {
        selectedFormatNameText.text = CurrentDeckFormat.Name;

        ClearCriterias();
        // A format without criteria shows a single "No rules" line and skips the layout rebuild.
        if(CurrentDeckFormat.Criterias.Count==0)
        {
            TextMeshProUGUI criteriaText = Instantiate(criteriaTextPrefab, criteriasLayout, false).GetComponent<TextMeshProUGUI>();
            criteriaText.text = T._("No rules");
        }
        else
        {
            // Added before the criteria lines, so it is the first child of the layout.
            if(HomeScene.Instance.CollectionView.DeckbuilderUI.HasUnsavedChanges())
            {
                GameObject temp = Instantiate(criteriaTextPrefab, criteriasLayout, false);
                temp.GetComponent<TextMeshProUGUI>().text = T._("Warning : Your deck has unsaved changes, deck must be saved to refresh valid criterias");
                temp.GetComponent <TextMeshProUGUI>().color = Color.red;
            }
            foreach (Criteria criteria in CurrentDeckFormat.Criterias)
            {
                GameObject temp = Instantiate(criteriaTextPrefab, criteriasLayout, false);
                temp.GetComponent<TextMeshProUGUI>().text = criteria.Description;

                if(HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
                {
                    // A criterion's line is white if the edited deck passes it and red if not;
                    // with no deck being edited, it keeps the prefab's colour.
                    temp.GetComponent<TextMeshProUGUI>().color = criteria.IsDeckGood(HomeScene.Instance.CollectionView.DeckbuilderUI.GetEditingDeck()) ? Color.white : Color.red;
                }
            }
            // Forces the layout to size the new lines immediately rather than on a later layout
            // pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(criteriasLayout.GetComponent<RectTransform>());
        }

        pinOnBtn.SetActive(pinFormat);
        pinOffBtn.SetActive(!pinFormat);
    }

    private void ClearCriterias()
    { 
        foreach (Transform child in criteriasLayout)
        {
            Destroy(child.gameObject);
        }
    }

    public void OnPreviousFormat()
    {
        // Wraps around: with 4 formats, stepping back from 0 lands on 3.
        currentFormatIndex--;
        if (currentFormatIndex < 0)
        {
            currentFormatIndex = formats.Count - 1;
        }
        Refresh();
        RefreshFilterButton();

        //refresh pin format
        RefreshPinnedFormat();

        //refresh displayed cards if pinned
        if (pinFormat)
        {
            HomeScene.Instance.CollectionView.ApplyFiltersAndShowCards();
        }
    }

    public void OnNextFormat()
    {
        currentFormatIndex++;
        // Wraps forward: with 4 formats, stepping on from 3 returns to 0.
        if(currentFormatIndex>=formats.Count)
        {
            currentFormatIndex = 0;
        }
        Refresh();
        RefreshFilterButton();
        HomeScene.Instance.CollectionView.PinnedFormatNameText.text = CurrentDeckFormat.Name;

        //refresh pin format
        RefreshPinnedFormat();

        //refresh displayed cards if pinned
        if (pinFormat)
        {
            HomeScene.Instance.CollectionView.ApplyFiltersAndShowCards();
        }
    }

    public void OnPinFormat()
    {
        pinFormat = !pinFormat;
        pinOnBtn.SetActive(pinFormat);
        pinOffBtn.SetActive(!pinFormat);

        //refresh pin format
        RefreshPinnedFormat();

        // RefreshPinnedFormat returns early when unpinned, so the per-deck checkers must be hidden
        // here.
        if (!pinFormat)
        {
            HideFormatCheckerFromDecks();
        }

        //refresh displayed cards
        HomeScene.Instance.CollectionView.ApplyFiltersAndShowCards();
    }

    public void RefreshPinnedFormat()
    {
        // The pinned label group is shown exactly when pinned.
        HomeScene.Instance.CollectionView.PinnedFormatGroup.SetActive(pinFormat);
        if (!pinFormat) return;

        HomeScene.Instance.CollectionView.PinnedFormatNameText.text = CurrentDeckFormat.Name;
        HomeScene.Instance.CollectionView.PinnedFormatNameText.color = Color.white;
        if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
        {
            // Becomes true as soon as any criterion rejects the edited deck, and that turns the
            // name red. A format with no criteria leaves the name white.
            bool allCriteriasRespected = false;
            foreach (Criteria criteria in CurrentDeckFormat.Criterias)
            {
                if (!criteria.IsDeckGood(HomeScene.Instance.CollectionView.DeckbuilderUI.GetEditingDeck()))
                {
                    allCriteriasRespected = true;
                }
            }
            HomeScene.Instance.CollectionView.PinnedFormatNameText.color = allCriteriasRespected ? Color.red : Color.white;
        }
        else
        {
            //Check current decks if it respect format
            if (HomeScene.Instance.CollectionView.DeckbuilderUI.AreDecksLoaded)
            {
                // With no deck open for editing, each loaded deck line checks itself against the
                // current criteria instead.
                foreach (DeckLinePrefab dlp in HomeScene.Instance.CollectionView.DeckbuilderUI.DeckSelectionLayout.GetComponentsInChildren<DeckLinePrefab>())
                {
                    dlp.CheckCriterias(CurrentDeckFormat.Criterias);
                }
            }
        }
        
    }

    private void HideFormatCheckerFromDecks()
    {
        if (HomeScene.Instance.CollectionView.DeckbuilderUI.AreDecksLoaded)
        {
            foreach (DeckLinePrefab dlp in HomeScene.Instance.CollectionView.DeckbuilderUI.DeckSelectionLayout.GetComponentsInChildren<DeckLinePrefab>())
            {
                dlp.HideFormatChecker();
            }
        }
    }

    public void FilterCardsByCriteria(List<CardInCollection> filteredCards)
    {
        // Unpinned, the list is left untouched; pinned, each criterion receives the same list in
        // order.
        if (pinFormat)
        {
            foreach (Criteria criteria in CurrentDeckFormat.Criterias)
            {
                criteria.FilterCards(filteredCards);
            }
        }
        
    }

    public bool IsCardExcluded(CardInCollection cIC)
    {
        if(!PinFormat)
        {
            return false;
        }
        else
        {
            // Returns true at the first criterion that excludes the card, and false when none does
            // or the format has no criteria.
            foreach (Criteria criteria in CurrentDeckFormat.Criterias)
            {
                if (criteria.IsCardExcluded(cIC))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

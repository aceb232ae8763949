/*
 * Drives a deck-building screen: it loads the player's decks into a dictionary keyed from 1, lists
 * them as selectable lines with empty "new deck" slots, and opens one deck for editing as a
 * scrollable list of card lines. Edits go to each deck's temporary card list and name, while the
 * counters cardsCount and starsCount and the cardsInDeck list mirror the lines on screen and are
 * updated in step with it. selectedDeckIndex picks the deck under edit, and 0 means none, since
 * loaded keys start at 1. Saving, selecting and removing go through CollectionHandler callbacks,
 * and most changes end by refreshing the collection view and its pinned format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DeckbuilderUI : MonoBehaviour
{
    [Header("Deck selection")]
    [SerializeField] private MotionPopup deckListMotionPopup = default;
    [SerializeField] private Transform deckSelectionLayout = default;
    [SerializeField] private GameObject deckSelectorPrefab = default;
    [SerializeField] private GameObject emptyDeckSelectorPrefab = default;
    [SerializeField] private TextMeshProUGUI decksCountText = default;

    [Header("Deck cards")]
    [SerializeField] private GameObject deckCardsZone = default;
    [SerializeField] private Transform deckCardsLayout = default;
    [SerializeField] private GameObject cardLinePrefab = default;
    [SerializeField] private TextMeshProUGUI deckNameText = default;
    [SerializeField] private TextMeshProUGUI deckCardsCountText = default;
    [SerializeField] private TextMeshProUGUI deckStarsCountText = default;
    [SerializeField] private CanvasGroup deckCardsAddCountCanvasGroup = default;
    [SerializeField] private TextMeshProUGUI deckCardsAddCountText = default;
    [SerializeField] private CanvasGroup deckStarsAddCountCanvasGroup = default;
    [SerializeField] private TextMeshProUGUI deckStarsAddCountText = default;

    [Header("Buttons effects")]
    [SerializeField] private GameObject saveBtn = default;

    /// <summary>
    /// Stays null until CollectionHandler.GetDecks answers, so AreDecksLoaded and the lazy loads
    /// below test it. Keys are assigned 1, 2, 3… in the order the decks arrive, and new decks get
    /// the largest key plus one.
    /// </summary>
    private Dictionary<int, Deck> loadedDecks;
    /// <summary>
    /// Count of card lines shown, kept in step with AddCardToDeckBuilder and
    /// RemoveCardFromDeckBuilder rather than recomputed from the deck.
    /// </summary>
    private int cardsCount = 0;
    /// <summary>
    /// Sum of the levels of the shown cards; level edits adjust it by the difference between the
    /// new and old level.
    /// </summary>
    private int starsCount = 0;
    /// <summary>
    /// One entry per card line instantiated under deckCardsLayout; used to match collection cards
    /// to lines.
    /// </summary>
    private List<CardLineInDeckPrefab> cardsInDeck = new List<CardLineInDeckPrefab>();
    /// <summary>
    /// Key into loadedDecks for the deck being edited; set to 0 when the card zone is hidden, which
    /// no loaded key can equal.
    /// </summary>
    private int selectedDeckIndex;

    /// <summary>
    /// Kept while a pop animation runs so a new trigger restarts it instead of stacking a second
    /// one; the final callback resets it to null.
    /// </summary>
    private Sequence cardsStarsSequence;
    private Sequence cardsCountSequence;

    public Transform DeckSelectionLayout => deckSelectionLayout;
    public bool AreDecksLoaded => loadedDecks != null;

    protected void OnEnable()
    {
        OpenCurrentDeck();
    }

    private void OpenCurrentDeck()
    {
        // First opening loads the decks asynchronously and continues in the callback; later
        // openings reuse the cached dictionary.
        if (loadedDecks == null)
        {
            CollectionHandler.GetDecks(gameObject, decks =>
            {
                loadedDecks = new Dictionary<int, Deck>();
                int index = 1;
                foreach (Deck deck in decks)
                {
                    loadedDecks.Add(index, deck);
                    index++;
                }
                EditCurrentDeck();
                HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
            });
        }
        else
        {
            EditCurrentDeck();
        }
    }

    public void RefreshDeckSelection()
    {
        deckListMotionPopup.Show();

        // Same lazy load as OpenCurrentDeck, but it ends by listing the decks instead of opening
        // the current one.
        if (loadedDecks == null)
        {
            CollectionHandler.GetDecks(gameObject, decks =>
            {
                loadedDecks = new Dictionary<int, Deck>();
                int index = 1;
                foreach (Deck deck in decks)
                {
                    loadedDecks.Add(index, deck);
                    index++;
                }
                ShowLoadedDecks();
                HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
            });
        }
        else
        {
            ShowLoadedDecks();
        }
    }

    private void ShowLoadedDecks()
    {
        // Rebuilds the list from scratch: one line per loaded deck, then empty slots up to the
        // player's limit.
        ClearDeckSelection();
        foreach (KeyValuePair<int, Deck> pair in loadedDecks)
        {
            GameObject go = Instantiate(deckSelectorPrefab, deckSelectionLayout, false);
            var btn = go.GetComponent<DeckLinePrefab>();
            btn.SetDeck(pair.Value, OnDeckClicked, OnDeckEdit, OnDeckRemoving);
        }

        // empty "new deck" cell
        for (int i=loadedDecks.Count; i<PlayerMng.Instance.Player.MaxDecks; i++)
        {
            GameObject go = Instantiate(emptyDeckSelectorPrefab, deckSelectionLayout, false);
            var btn = go.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.AddListener(OnNewDeckClicked);
            }
        }

        // With 3 decks and a limit of 5 this reads "3" followed by "/5 decks" in a smaller size.
        decksCountText.text = loadedDecks.Count.ToString() + "<size=28>/" + PlayerMng.Instance.Player.MaxDecks.ToString() + " decks </size>";
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    private void OnDeckClicked(Deck deck)
    {
        // A deck with unsaved edits cannot become current; the popup explains why and nothing is
        // sent.
        if (deck.IsEdited())
        {
            GenericPopupView.Instance.Show(T._("Wait"), T._("Save this deck before you can select it as your current deck"));
            return;
        }
        CollectionHandler.SelectDeck(deck, () =>
        {
            // Once the server accepts, the local flags are updated so that only decks with the
            // chosen ID are current, then the list is redrawn.
            foreach (KeyValuePair<int, Deck> d in loadedDecks)
            {
                if (d.Value.ID == deck.ID)
                {
                    d.Value.IsCurrent = true;
                }
                else
                {
                    d.Value.IsCurrent = false;
                }
            }
            RefreshDeckSelection();
        });
    }

    public void EditCurrentDeck()
    {
        if (loadedDecks == null)
        {
            return;
        }
        ShowLoadedDecks();

        // With no decks at all, a blank deck is created and opened straight away.
        if (loadedDecks.Count < 1)
        {
            OnNewDeckClicked();
            return;
        }

        // Opens every listed line whose deck is flagged current; if none is flagged, the selection
        // list stays as it is.
        DeckLinePrefab[] linePrefabs = deckSelectionLayout.GetComponentsInChildren<DeckLinePrefab>();
        foreach (var line in linePrefabs)
        {
            if (line.Deck.IsCurrent)
            {
                line.OnEdit();
            }
        }

    }


    void OnDeckEdit(Deck deck)
    {
        // Finds the dictionary key by deck ID; if no deck matches, FirstOrDefault yields key 0.
        selectedDeckIndex = loadedDecks.FirstOrDefault(d => d.Value.ID == deck.ID).Key;
        HomeScene.Instance.CollectionView.FiltersUI.FormatsUI.ReloadDecksFormats();
        RefreshDeckCards();
    }

    void OnDeckRemoving(Deck deck)
    {
        // A deck with ID 0 is only removed locally, without a server call; other decks are removed
        // locally once CollectionHandler confirms.
        if (deck.ID == 0)
        {
            int keyToRemove = loadedDecks.FirstOrDefault(d => d.Value.ID == deck.ID).Key;
            loadedDecks.Remove(keyToRemove);
            ShowLoadedDecks();
        }
        else
        {
            CollectionHandler.RemoveDeck(deck, () =>
            {
                int keyToRemove = loadedDecks.FirstOrDefault(d => d.Value.ID == deck.ID).Key;
                loadedDecks.Remove(keyToRemove);
                ShowLoadedDecks();
            });
        }
    }

    public void OnNewDeckClicked()
    {
        // Refuses when the deck limit is reached, so the key math below runs only with room left.
        if (loadedDecks.Count >= PlayerMng.Instance.Player.MaxDecks)
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("You already have {0} or more decks", PlayerMng.Instance.Player.MaxDecks));
            return;
        }
        if (loadedDecks.Count <= 0)
        {
            selectedDeckIndex = 1;
        }
        else
        {
            // Keys {1, 2, 4} give a new key of 5, so a freshly added deck never reuses a key even
            // after removals.
            selectedDeckIndex = loadedDecks.Keys.Max() + 1;
        }
        loadedDecks.Add(selectedDeckIndex, new Deck());
        RefreshDeckCards();
    }

    public void HideDeckSelection()
    {
        deckListMotionPopup.Hide();
    }

    void ClearDeckSelection()
    {
        foreach (Transform c in deckSelectionLayout)
        {
            Destroy(c.gameObject);
        }
    }

    private void RefreshDeckCards()
    {
        // In case the deck list was opened
        HideDeckSelection();

        // Shows the card zone, then redraws the name and rebuilds every card line from the
        // selected deck's temporary list.
        deckCardsZone.SetActive(true);

        RefreshDisplayedName();
        ClearDeckCards();
        RefreshDisplayedCards();
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    private void OnDeckCardClicked(CardLineInDeckPrefab c)
    {
        RemoveCardFromSelectedDeck(c);
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
    }

    private void OnDeckCardLongTouch(CardLineInDeckPrefab c)
    {
        // The info view reports the chosen level and state; the star total moves by the level
        // difference, so going from level 3 to 5 adds 2.
        InfoCardView.Instance.ShowCardInfos(c.Card, "", c.Card.Level, c.Card.State, false, (newCard, level, state) =>
        {
            CardInDeck cid = c.Card;
            starsCount += level - cid.Level;
            cid.Level = level;
            cid.State = state;
            c.ResetCard(cid);
            RefreshDisplayedCardsInfo();
        });
    }

    public void RemoveCardFromSelectedDeck(CardLineInDeckPrefab c)
    {
        if (loadedDecks.ContainsKey(selectedDeckIndex))
        {
            // Removes only the first temporary entry equal to the line's card, so one copy leaves
            // when duplicates are present.
            for (int i = 0; i < loadedDecks[selectedDeckIndex].TemporaryCharacters.Count; i++)
            {
                if (loadedDecks[selectedDeckIndex].TemporaryCharacters[i].Equals(c.Card))
                {
                    loadedDecks[selectedDeckIndex].TemporaryCharacters.RemoveAt(i);
                    break;
                }
            }
            RemoveCardFromDeckBuilder(c);
            RefreshDisplayedName();
        }
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    public void RemoveCardFromSelectedDeck(CardInCollection card)
    {
        if (loadedDecks.ContainsKey(selectedDeckIndex))
        {
            for (int i = 0; i < loadedDecks[selectedDeckIndex].TemporaryCharacters.Count; i++)
            {
                if (loadedDecks[selectedDeckIndex].TemporaryCharacters[i].Equals(card))
                {
                    loadedDecks[selectedDeckIndex].TemporaryCharacters.RemoveAt(i);
                    break;
                }
            }

            // This overload starts from a collection card, so it also has to find the first
            // matching line before removing it from the screen.
            foreach (CardLineInDeckPrefab cardInDeck in cardsInDeck)
            {
                if (cardInDeck.Card.Equals(card))
                {
                    RemoveCardFromDeckBuilder(cardInDeck);
                    break;
                }
            }
        }
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    void AnimateDeckStarsCount()
    {
        // Makes the "+stars" label fully visible at zero scale before the sequence grows it.
        deckStarsAddCountCanvasGroup.alpha = 1f;
        deckStarsAddCountCanvasGroup.transform.localScale = Vector3.zero;
        if (cardsStarsSequence != null)
        {
            cardsStarsSequence.Restart();
        }
        else
        {
            cardsStarsSequence = DOTween.Sequence();
            // Runs for about 1.7 s: a 0.3 s bouncing grow, a 1 s hold, then a 0.4 s slide down by
            // 10 units while fading out.
            cardsStarsSequence.Append(deckStarsAddCountCanvasGroup.transform.DOScale(1, 0.3f).SetEase(Ease.OutBounce));
            cardsStarsSequence.AppendInterval(1f);
            cardsStarsSequence.Append(deckStarsAddCountCanvasGroup.transform.DOLocalMoveY(deckStarsAddCountCanvasGroup.transform.localPosition.y - 10f, 0.4f));
            cardsStarsSequence.Join(deckStarsAddCountCanvasGroup.DOFade(0, 0.4f));
            cardsStarsSequence.AppendCallback(() =>
            {
                // Moves the label back up the 10 units it slid, so the next run starts from the
                // same spot.
                Vector3 pos = deckStarsAddCountCanvasGroup.transform.localPosition;
                pos = pos + new Vector3(0, 10, 0);
                deckStarsAddCountCanvasGroup.transform.localPosition = pos;
                cardsStarsSequence = null;
            });
            cardsStarsSequence.Play();
        }
    }

    void AnimateDeckCardsCount()
    {
        deckCardsAddCountCanvasGroup.alpha = 1f;
        // Same pop sequence as AnimateDeckStarsCount, applied to the "+cards" label with its own
        // sequence field.
        deckCardsAddCountCanvasGroup.transform.localScale = Vector3.zero;
        if (cardsCountSequence != null)
        {
            cardsCountSequence.Restart();
        }
        else
        {
            cardsCountSequence = DOTween.Sequence();
            cardsCountSequence.Append(deckCardsAddCountCanvasGroup.transform.DOScale(1, 0.3f).SetEase(Ease.OutBounce));
            cardsCountSequence.AppendInterval(1f);
            cardsCountSequence.Append(deckCardsAddCountCanvasGroup.transform.DOLocalMoveY(deckCardsAddCountCanvasGroup.transform.localPosition.y - 10f, 0.4f));
            cardsCountSequence.Join(deckCardsAddCountCanvasGroup.DOFade(0, 0.4f));
            cardsCountSequence.AppendCallback(()=>
            {
                Vector3 pos = deckCardsAddCountCanvasGroup.transform.localPosition;
                pos = pos + new Vector3(0, 10, 0);
                deckCardsAddCountCanvasGroup.transform.localPosition = pos;
                cardsCountSequence = null;
            });
            cardsCountSequence.Play();
        }
    }

    public void OnRenameDeck()
    {
        GenericPopupView.Instance.Show(T._("Rename your deck"), T._("Enter a new name for your deck"), loadedDecks[selectedDeckIndex].Name, name =>
        {
            // The new name is only stored as the temporary name; it is saved later with
            // OnSaveDeck.
            loadedDecks[selectedDeckIndex].TemporaryName = name;
            RefreshDisplayedName();
        });
    }

    void RefreshDisplayedName()
    {
        // An edited deck shows its temporary name with a trailing "*"; an unedited deck shows its
        // saved name.
        deckNameText.text = loadedDecks[selectedDeckIndex].IsEdited() ? loadedDecks[selectedDeckIndex].TemporaryName + "*" : loadedDecks[selectedDeckIndex].Name;
    }

    public void OnSaveDeck()
    {
        // Saves the temporary state of the selected deck; the success text appears at the save
        // button and the name loses its "*" if the deck is no longer edited.
        CollectionHandler.SaveDeck(loadedDecks[selectedDeckIndex], () =>
        {
            GenericFXsUI.Instance.SpawnFadingTextFromWorldPosition(T._("Deck Saved!"), true, GenericFXsUI.TEXT_COLOR.INCREASE, saveBtn.transform.position, 2f, 1f);
            RefreshDisplayedName();
        });
    }

    public void OnDeleteDeck()
    {
        CollectionHandler.RemoveDeck(loadedDecks[selectedDeckIndex], () =>
        {
            // The key is looked up by the ID of the deck still present at selectedDeckIndex, then
            // the dictionary entry is dropped and the view returns to the deck list.
            int keyToRemove = loadedDecks.FirstOrDefault(d => d.Value.ID == loadedDecks[selectedDeckIndex].ID).Key;
            loadedDecks.Remove(keyToRemove);
            OnDeckCardsBack();
        });
    }

    public void OnRevertChanges()
    {
        // Discards temporary edits on the deck, then rebuilds the name, the lines and the
        // collection marks from the restored data.
        loadedDecks[selectedDeckIndex].RevertChanges();
        RefreshDisplayedName();
        ClearDeckCards();
        RefreshDisplayedCards();
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
    }

    public void HideDeckCards()
    {
        HomeScene.Instance.CollectionView.ToggleBottomPanel();

        ClearDeckCards();
        // Resetting to 0 makes IsEditingDeck false and makes the ContainsKey guards in the add and
        // remove methods skip.
        selectedDeckIndex = 0;
        deckCardsZone.SetActive(false);
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    void ClearDeckCards()
    {
        foreach (Transform c in deckCardsLayout)
        {
            Destroy(c.gameObject);
        }
        // The list and both counters restart at zero, matching the now-empty layout.
        cardsInDeck = new List<CardLineInDeckPrefab>();
        cardsCount = 0;
        starsCount = 0;
        RefreshDisplayedCardsInfo();
    }

    public void RefreshDisplayedCards()
    {
        ClearDeckCards();

        foreach (CardInDeck c in loadedDecks[selectedDeckIndex].TemporaryCharacters)
        {
            AddCardToDeckBuilder(c);
        }        
    }

    void RefreshDisplayedCardsInfo()
    {
        // Counts below 8 or above 50 are shown in red, so 7 cards reads as a red "7" followed by
        // "/50"; the same text goes to the pop-up label.
        deckCardsCountText.text = deckCardsAddCountText.text = (cardsCount < 8 || cardsCount > 50 ? "<color=#FF0600>" : "") + cardsCount.ToString() + "</color>/50";
        deckStarsCountText.text = deckStarsAddCountText.text = starsCount.ToString();
    }

    public void AddCardToDeckBuilder(CardInDeck card, bool withAnim = false)
    {
        // A Meteora card whose next evolution time is still in the future and whose level is above
        // its minimum gets no line and is not counted.
        if (card.IsMeteora && card.NextEvoReleaseTime > AcuteUtils.Timestamp //ไม่มีให้แสดงใน deck
            && card.Level > card.LevelMin)
        {
            return;
        }
        GameObject go = Instantiate(cardLinePrefab, deckCardsLayout, false);
        var c = go.GetComponent<CardLineInDeckPrefab>();
        c.SetCard(card, OnDeckCardClicked, OnDeckCardLongTouch);
        cardsInDeck.Add(c);
        cardsCount++;
        starsCount+=card.Level;

        RefreshDisplayedCardsInfo();
        // The pop-up counters animate only when the bottom panel is hidden; with the panel shown,
        // the new line grows in place instead.
        if (!HomeScene.Instance.CollectionView.IsBottomPanelVisible)
        {
            AnimateDeckCardsCount();
            AnimateDeckStarsCount();
        }

        SoundMng.Instance.PlaySFX("add_deck", 1f);

        // Play a grow animation
        if (withAnim && HomeScene.Instance.CollectionView.IsBottomPanelVisible)
        {
            go.transform.localScale = Vector3.zero;
            go.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
        }

        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    public void RemoveCardFromDeckBuilder(CardLineInDeckPrefab card, bool withAnim = true)
    {
        // With the panel visible, the counters are updated only when the 0.24 s shrink finishes,
        // while the line leaves cardsInDeck at once.
        if (withAnim && HomeScene.Instance.CollectionView.IsBottomPanelVisible)
        {
            SoundMng.Instance.PlaySFX("remove_deck", 1f);
            card.transform.DOScale(Vector3.zero, 0.24f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                cardsCount--;
                starsCount-=card.Card.Level;
                RefreshDisplayedCardsInfo();
                Destroy(card.gameObject);
            });
        }
        else
        {
            SoundMng.Instance.PlaySFX("remove_deck", 1f);
            cardsCount--;
            starsCount -= card.Card.Level;
            RefreshDisplayedCardsInfo();
            AnimateDeckCardsCount();
            AnimateDeckStarsCount();
            Destroy(card.gameObject);
        }
        cardsInDeck.Remove(card);
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    public void EditCardLevelFromDeckBuilder(CardLineInDeckPrefab cLIDP, int targetLevel)
    {
        // Moves the star total by the level difference before storing the new level; 2 stars at
        // level 2 set to level 4 gives 4.
        starsCount -= cLIDP.Card.Level;
        starsCount += targetLevel;
        cLIDP.Card.Level = targetLevel;
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
        RefreshDisplayedName();
        RefreshDisplayedCardsInfo();
    }

    public void OnDeckCardsBack()
    {
        HideDeckCards();
        RefreshDeckSelection();
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
    }

    public void AddCardToSelectedDeck(Card card, int l, string s)
    {
        // Same Meteora rule as AddCardToDeckBuilder, checked earlier so that such a card never
        // enters the temporary list.
        if (card.IsMeteora && card.NextEvoReleaseTime > AcuteUtils.Timestamp // เลื่อน level ของ Meteora ได้ให้ใส่การ์ดองค์สูงสุดใน deck ไม่ได้
            && l > card.LevelMin)
        { 
            return;
        }

        // Adds only while a deck is being edited and the deck has not reached its limit for this
        // card, level and state given the owned count.
        if (loadedDecks.ContainsKey(selectedDeckIndex) 
            && !HasMaxCardInSelectedDeck(card.ID, l, s, card.CollectionData.GetOwnedForLevel(l, s)))
        {
            CardInDeck c = new CardInDeck(card.RawData);
            c.Level = l;
            c.State = s;
            loadedDecks[selectedDeckIndex].TemporaryCharacters.Add(c);
            AddCardToDeckBuilder(c, true);
            RefreshDisplayedName();
            
            // After 0.1 s the list scrolls to the bottom (normalized 0), where the new line was
            // appended.
            LeanTween.delayedCall(.1f, ()=> {
                deckCardsLayout.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0;
            });
        }
        HomeScene.Instance.CollectionView.FormatsUI.RefreshPinnedFormat();
    }

    public void ReplaceCardsToSelectedDeck(List<CardInDeck> cards)
    {
        if (loadedDecks.ContainsKey(selectedDeckIndex))
        {
            // The given list becomes the deck's temporary list itself, then every line and counter
            // is rebuilt from it without grow animations.
            loadedDecks[selectedDeckIndex].TemporaryCharacters = cards;

            foreach (Transform c in deckCardsLayout)
            {
                Destroy(c.gameObject);
            }
            cardsInDeck = new List<CardLineInDeckPrefab>();

            starsCount = 0;
            cardsCount = 0;

            foreach(CardInDeck c in cards)
            {
                AddCardToDeckBuilder(c, false);
            }

            LeanTween.delayedCall(.1f, ()=> {
                // Scrolls back to the top (normalized 1) after 0.1 s.
                deckCardsLayout.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
            });

            // Makes the save button bounce for 3 s; the null checks cover the component or button
            // being destroyed within that time.
            saveBtn.GetComponent<BounceThis>().enabled = true;
            LeanTween.delayedCall(3, () => {
                if (this == null || saveBtn == null) return;
                saveBtn.GetComponent<BounceThis>().enabled = false;
            });
        }
    }

    public bool HasMaxCardInSelectedDeck(int cID, int l, string s, int owned)
    {
        // Reports true when no deck is being edited, so callers treat "no deck" as full and add
        // nothing.
        return !loadedDecks.ContainsKey(selectedDeckIndex) || loadedDecks[selectedDeckIndex].AlreadyHasMax(cID, l, s, owned);
    }

    public bool IsCardContainedInSelectedDeck(CardInCollection cardInCollection)
    {
        // Compares against the displayed lines, not the deck's temporary list.
        foreach (CardLineInDeckPrefab c in cardsInDeck)
        {
            if (c.Card.Equals(cardInCollection))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsEditingDeck()
    {
        return loadedDecks != null && loadedDecks.ContainsKey(selectedDeckIndex);
    }

    public Deck GetEditingDeck()
    {
        // Expects IsEditingDeck to be true; with no matching key the dictionary indexer throws
        // KeyNotFoundException.
        return loadedDecks[selectedDeckIndex];
    }

    public bool HasUnsavedChanges()
    {
        // True if any loaded deck, not only the selected one, has unsaved edits; false before the
        // decks are loaded.
        if (loadedDecks != null)
        {
            foreach (KeyValuePair<int, Deck> pair in loadedDecks)
            {
                if (pair.Value.IsEdited())
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void AddDeck(Deck deck)
    {
        // Appends with the largest key plus one, or 1 when empty, then asks the server to make the
        // new deck current and updates the flags on success.
        loadedDecks.Add(loadedDecks.Count > 0 ? loadedDecks.Keys.Max() + 1 : 1, deck);
        CollectionHandler.SelectDeck(deck, () =>
        {
            foreach (KeyValuePair<int, Deck> d in loadedDecks)
            {
                if (d.Value.ID == deck.ID)
                {
                    d.Value.IsCurrent = true;
                }
                else
                {
                    d.Value.IsCurrent = false;
                }
            }
            RefreshDeckSelection();
        });
    }

    public int GetCardCountInCurrentDeck(int cardID, int level, string state)
    {
        int count = 0;
        // Counts temporary entries matching ID, level and state exactly; returns 0 when no deck is
        // being edited or the list is null.
        if (loadedDecks != null && loadedDecks.ContainsKey(selectedDeckIndex) && loadedDecks[selectedDeckIndex].TemporaryCharacters != null)
        {
            foreach (CardInDeck c in loadedDecks[selectedDeckIndex].TemporaryCharacters)
            {
                if (c.ID == cardID && c.Level == level && c.State == state)
                {
                    count++;
                }
            }
        }
        return count;
    }
}

/*
 * Drives the team-battle deck-building screen. Show resets the selection, rebuilds the player's
 * already-sent deck, fetches the pickable cards and, once every card's data is loaded, builds the
 * clan list and shows the first filtered page. The upper grid pages through filteredCards with a
 * pool of at most displayedLines × itemsPerLine card views that are recycled as lines or pages
 * move in and out. The lower list mirrors the chosen cards with one line prefab each, and running
 * card and star counts decide whether the confirm button is enabled. Update counts down the step
 * timer, and once the player's Deck is non-null the add and remove paths stop changing the deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamBattleDeckBuilderView : MonoBehaviour
{
    /// <summary>
    /// Points to the most recently constructed view; it is assigned in the constructor, so
    /// whichever instance Unity created last wins.
    /// </summary>
    public static TeamBattleDeckBuilderView Instance;

    public TeamBattleDeckBuilderView()
    {
        Instance = this;
    }

    /// <summary>
    /// Call this before any deck interaction: it creates selectedCards, which the click, add and
    /// remove paths read.
    /// </summary>
    public void Show()
    {
        this.motionPopup.Show();

        this.selectedCards = new List<CardInDeck>();
        this.nbDecksDone = 0; // Set to 0 In case a player already validated its deck.

        // Shows the loader and resets paging and scroll before the asynchronous card fetch; the
        // loader is hidden again only inside the filter callback of ApplyFiltersAndShowCards.
        ClearCards();
        ClearDeckCards();

        // The timer starts from the server-side time left in the current step; if that is 0,
        // Update never runs its countdown branch.
        totalTime = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetStepTimeLeft();
        timeLeft = totalTime;

        SoundMng.Instance.PlayMusic("music_teamdraft", true, true, false, 1);

        // Set already done deck cards
        if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null)
        {
            // Cards from the sent deck pass AddCardToDeckBuilder's sent-deck check because they
            // are contained in Deck; only the line prefabs and counts are rebuilt, selectedCards
            // stays empty.
            foreach(CardInDeck cInD in TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck)
            {
                AddCardToDeckBuilder(cInD, false);
            }
        }

        TeamBattleHandler.GetPickableCharacters(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Picks, (List<CardInDeck> cards) => 
        {
            availableCards = cards;

            // Counts down once per card, whether already loaded or loaded later, and the call that
            // reaches 0 shows the grid. Example: 3 cards with 1 loaded leaves 2, and the last of
            // the two LoadCardData callbacks calls ShowCards. With an empty list the loop never
            // runs, ShowCards is not called and the loader stays visible.
            int cardsToLoad = availableCards.Count;

            foreach(CardInDeck c in availableCards)
            {
                if(c.IsCardDataLoaded)
                {
                    cardsToLoad--;
                    if(cardsToLoad <= 0)
                    {
                        ShowCards();
                    }
                }
                else
                {
                    c.LoadCardData(() => {
                        cardsToLoad--;
                        if(cardsToLoad <= 0)
                        {
                            ShowCards();
                        }
                    });
                }
            }
            
        });
    }

    public void Update()
    {
        // The countdown only runs while time is positive; clamping to exactly 0 below makes the
        // expiry branch run a single time.
        if(timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            if(timeLeft <= 0)
            {
                timeLeft = 0;
                // Waits 2 seconds before asking for the team battle status, and skips the request
                // if this view was destroyed or deactivated meanwhile.
                LeanTween.delayedCall(2, () => {
                    if(this && this.gameObject && this.gameObject.activeSelf)
                    {
                        TeamBattleMng.Instance.GetTeamBattleStatus();
                    }
                });
            }

            // Example: totalTime 60 and timeLeft 10 give p ≈ 0.167, so the bar is about a sixth
            // full and the text switches to red because p is not above 0.2.
            float p = timeLeft / totalTime;
            timerBarImg.fillAmount = p;

            // FloorToInt shows whole seconds, so 9.7 seconds left displays as 9.
            timerText.text = Mathf.FloorToInt(timeLeft) + " " + T._("seconds left");
            timerText.color = p > 0.2f ? Color.white : Color.red;
        }


    }

    /// <summary>
    /// Builds the clan list with ClansMng's clan 0 first, then every distinct clan found among the
    /// available cards in the order they appear.
    /// </summary>
    private void ShowCards()
    {
        this.availableClans = new List<Clan>{ClansMng.Instance.GetClan(0) };
        foreach(CardInDeck c in availableCards)
        {
            if(!availableClans.Contains(c.Clan))
            {
                availableClans.Add(c.Clan);
            }
        }

        // force makes the filters run even when currentClan already equals the first clan, which
        // is needed on every Show since the grid was just cleared.
        SetCurrentClan(availableClans[0], true);
        Refresh();
    }

    /// <summary>
    /// Only redraws the deck count, stars and sent-status texts; it does not touch the card grid.
    /// </summary>
    public void Refresh()
    {
        RefreshDisplayedCardsInfo();
    }

    
    //-------------------------------------------------------------
    // Clan & NextCard & Filters
    //-------------------------------------------------------------

    private void SetCurrentClan(Clan clan, bool force = false)
    {
        // Unless forced, selecting the clan that is already current does nothing, so the grid is
        // not rebuilt.
        if (this.currentClan != clan || force)
        {
            this.currentClan = clan;
            // OnNextClan and OnPreviousClan set the index before calling, so the search is
            // skipped; other callers get the index found by a linear search, and if the clan is
            // not in the list the index stays as it was.
            if (this.currentClanIndex < 0 || this.currentClanIndex >= this.availableClans.Count || this.availableClans[this.currentClanIndex] != this.currentClan)
            {
                for (int i = 0; i < this.availableClans.Count; i++)
                {
                    if (this.availableClans[i] == this.currentClan)
                    {
                        this.currentClanIndex = i;
                    }
                }
            }
            this.RefreshClanSelector();
            ApplyFiltersAndShowCards();
        }
    }

    /// <summary>
    /// Clears the grid and lets TeamBattleFiltersUI filter availableCards for the current clan; the
    /// callback stores the result and fills only the first page.
    /// </summary>
    public void ApplyFiltersAndShowCards()
    {
        ClearCards();
        teamBattleFiltersUI.FilterCards(this.currentClan, availableCards, fC=>
        {
            this.cardsLoader.SetActive(false);
            filteredCards = fC;
            // Takes the smaller of the result count and one page. With 5 lines of 6: 47 results
            // spawn 30 views, 12 results spawn 12.
            int num = this.filteredCards.Count < this.displayedLines * this.itemsPerLine ? this.filteredCards.Count : this.displayedLines * this.itemsPerLine;
            for (int i = 0; i < num; i++)
            {
                this.SpawnCard(this.filteredCards[i], false);
            }

            this.RefreshPageButtons();
        });
    }

    //-------------------------------------------------------------
    // UI
    //-------------------------------------------------------------

    public void Hide()
    {
        this.motionPopup.Hide(null);
        SoundMng.Instance.StopMusic(true);
    }

    /// <summary>
    /// Infinite-scroll handler: when the view nears the top or bottom edge it swaps one line of
    /// cards and shifts the scroll position back so the pool never grows past one page.
    /// </summary>
    public void OnScroll()
    {
        // With scrollable index 0 or less the collection is paged with the arrow buttons instead,
        // which RefreshPageButtons shows in exactly that case.
        if (SettingsMng.Instance.CurrentScrollableCollectionIndex <= 0)
        {
            return;
        }
        if (this.lockScroll)
        {
            return;
        }
        // ScrollRect keeps its velocity and drag state in non-public fields, so they are read by
        // reflection; the velocity is written back at the end so momentum survives the position
        // jumps below.
        Vector2 m_Velocity = (Vector2)this.cardsScrollRect.GetType().GetField("m_Velocity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.cardsScrollRect);
        bool m_Dragging = (bool)this.cardsScrollRect.GetType().GetField("m_Dragging", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.cardsScrollRect);
        // Scrolling upward into the top 20% of the range prepends the previous line;
        // lastScrollVerticalNormalizedPosition gives the direction.
        if (this.lastScrollVerticalNormalizedPosition < this.cardsScrollRect.verticalNormalizedPosition && this.cardsScrollRect.verticalNormalizedPosition >= 0.8f)
        {
            if (this.ShowPreviousCardLine())
            {
                // While the user drags, the content start position is shifted by the same amount
                // the content moved, so the ongoing drag continues from the new position instead
                // of snapping back.
                if (m_Dragging)
                {
                    float anchoredPositionY = ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y;
                    this.cardsScrollRect.verticalNormalizedPosition -= 0.25f;
                    System.Reflection.FieldInfo field = this.cardsScrollRect.GetType().GetField("m_ContentStartPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    field.SetValue(this.cardsScrollRect, (Vector2)field.GetValue(this.cardsScrollRect) + new Vector2(0, ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y - anchoredPositionY));
                }
                else
                {
                    // Without a drag the view moves by one line's share of the range, 1/5 = 0.2
                    // with the default 5 lines.
                    this.cardsScrollRect.verticalNormalizedPosition -= 1f / displayedLines;
                }
            }
        }
        else if (this.lastScrollVerticalNormalizedPosition > this.cardsScrollRect.verticalNormalizedPosition && this.cardsScrollRect.verticalNormalizedPosition <= 0.2f && this.ShowNextCardLine())
        {
            if (m_Dragging)
            {
                float anchoredPositionY2 = ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y;
                this.cardsScrollRect.verticalNormalizedPosition += 0.25f;
                System.Reflection.FieldInfo field2 = this.cardsScrollRect.GetType().GetField("m_ContentStartPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                field2.SetValue(this.cardsScrollRect, (Vector2)field2.GetValue(this.cardsScrollRect) + new Vector2(0, ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y - anchoredPositionY2));
            }
            else
            {
                // The step here scales with the main camera's aspect ratio; for example aspect 0.5
                // with 5 lines moves 0.1.
                this.cardsScrollRect.verticalNormalizedPosition += Camera.main.aspect / (float)this.displayedLines;
            }
        }
        this.cardsScrollRect.GetType().GetField("m_Velocity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.cardsScrollRect, m_Velocity);
        // Stored so the next call can tell the scroll direction.
        this.lastScrollVerticalNormalizedPosition = this.cardsScrollRect.verticalNormalizedPosition;
    }

    /// <summary>
    /// currentTopCardLineIndex is 1-based, so the first card below the visible window is at (top +
    /// lines − 1) × itemsPerLine. With top 1, 5 lines and 6 per line, cards 30 to 35 are spawned,
    /// each recycling the first pool view.
    /// </summary>
    public bool ShowNextCardLine()
    {
        int num = (this.currentTopCardLineIndex + this.displayedLines - 1) * this.itemsPerLine;
        int num2 = (this.currentTopCardLineIndex + this.displayedLines - 1) * this.itemsPerLine + this.itemsPerLine;
        int num3 = 0;
        for (int i = num; i < num2; i++)
        {
            if (i < this.filteredCards.Count)
            {
                this.SpawnCard(this.filteredCards[i], false);
            }
            else
            {
                num3++;
            }
        }
        // If the whole line would be empty nothing has changed and false tells OnScroll not to
        // move the view.
        if (num3 >= this.itemsPerLine)
        {
            return false;
        }
        this.currentTopCardLineIndex++;
        // Missing slots are hidden from the front of the pool so a full line of views still leaves
        // the top. Example with 33 cards: 3 cards are spawned, 3 more views are disabled, and 6
        // views leave the top line.
        this.DisableFirstCards(num3);
        return true;
    }

    /// <summary>
    /// Same arithmetic as ShowNextCardLine but for a whole page: with top 1 it spawns cards 30 to
    /// 59 and moves top to 6, hiding the slots past the end of filteredCards.
    /// </summary>
    public void ShowNextPage()
    {
        int num = (this.currentTopCardLineIndex + this.displayedLines - 1) * this.itemsPerLine;
        int num2 = num + this.itemsPerLine * this.displayedLines;
        Debug.Log("Jump collection page from " + num + " to " + num2);
        int toDisable = 0;
        for (int i = num; i < num2; i++)
        {
            if (i < this.filteredCards.Count)
            {
                this.SpawnCard(this.filteredCards[i], false);
            }
            else
            {
                toDisable++;
            }
        }
        this.currentTopCardLineIndex += this.displayedLines;
        this.DisableFirstCards(toDisable);
        this.RefreshPageButtons();
    }

    public bool ShowPreviousCardLine()
    {
        if (this.currentTopCardLineIndex <= 1)
        {
            return false;
        }
        this.currentTopCardLineIndex--;
        for (int i = this.itemsPerLine; i > 0; i--)
        {
            // Iterates the line from its last card to its first because each scroll-up spawn
            // becomes the first sibling; the cards end in ascending order. Example: top 3 becomes
            // 2 and indices 11 down to 6 are spawned.
            this.SpawnCard(this.filteredCards[(this.currentTopCardLineIndex - 1) * this.itemsPerLine + i - 1], true);
        }
        return true;
    }

    public void ShowPreviousPage()
    {
        if (this.currentTopCardLineIndex <= 1)
        {
            return;
        }
        // Reverses ShowNextPage: from top 6 it returns to 1 and respawns indices 29 down to 0,
        // recycling views from the end of the pool, hidden padding first.
        this.currentTopCardLineIndex -= this.displayedLines;
        for (int i = this.itemsPerLine * this.displayedLines; i > 0; i--)
        {
            this.SpawnCard(this.filteredCards[(this.currentTopCardLineIndex - 1) * this.itemsPerLine + i - 1], true);
        }
        this.RefreshPageButtons();
    }

    private void RefreshPageButtons()
    {
        // The arrows are shown only when the scrollable mode is off, the same case in which
        // OnScroll returns early.
        this.previousBtn.gameObject.SetActive(SettingsMng.Instance.CurrentScrollableCollectionIndex < 1);
        this.nextBtn.gameObject.SetActive(SettingsMng.Instance.CurrentScrollableCollectionIndex < 1);
        if (this.filteredCards != null)
        {
            this.previousBtn.interactable = (this.currentTopCardLineIndex > 1);
            // Next is enabled while a card exists past the visible window. Example with 47 cards:
            // top 1 gives 30 < 47, enabled; top 6 gives 60, disabled.
            this.nextBtn.interactable = ((this.currentTopCardLineIndex + this.displayedLines - 1) * this.itemsPerLine < this.filteredCards.Count);
        }
    }

    private void RefreshClanSelector()
    {
        this.clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(this.currentClan, false);
        this.clanNameText.text = this.currentClan.Name;
    }


    public TextMeshProUGUI ClanNameText => clanNameText;

    public GridLayoutGroup CardsLayout => cardsLayout;

    public TeamBattleFiltersUI TeamBattleFiltersUI => this.teamBattleFiltersUI;

    /// <summary>
    /// Stays -1 until SetCurrentClan first finds the clan in availableClans.
    /// </summary>
    private int currentClanIndex = -1;
    /// <summary>
    /// Pool order matches sibling order in the grid: the first item is the top-left view and the
    /// last is the bottom-right or a hidden spare.
    /// </summary>
    private List<CollectionCardHandlerPrefab> collectionCardsPool = new List<CollectionCardHandlerPrefab>();
    /// <summary>
    /// 1-based index of the grid's top visible line; ClearCards resets it to 1.
    /// </summary>
    private int currentTopCardLineIndex = 1;
    /// <summary>
    /// Starts at 1, the top of a Unity vertical scroll range.
    /// </summary>
    private float lastScrollVerticalNormalizedPosition = 1f;
    private string lastSearch = "";
    /// <summary>
    /// The pool size and page size are displayedLines × itemsPerLine, 30 with these values.
    /// </summary>
    private int displayedLines = 5;
    private int itemsPerLine = 6;

    /// <summary>
    /// Instantiates new views until the pool holds one page; after that every spawn recycles an
    /// existing view instead of creating one.
    /// </summary>
    private void SpawnCard(CardInDeck c, bool scrollUp = false)
    {
        if(this.collectionCardsPool.Count < this.displayedLines * this.itemsPerLine)
        {
            CollectionCardHandlerPrefab component = UnityEngine.Object.Instantiate<GameObject>(this.cardPrefab, this.cardsLayout.transform, false).GetComponent<CollectionCardHandlerPrefab>();
            this.collectionCardsPool.Add(component);
            component.SetCard(c, true);
            component.gameObject.SetActive(true);
        }
        else
        {
            // Scrolling up takes the last view, moves it to the front of both the pool list and
            // the grid; scrolling down takes the first view and moves it to the end.
            if (scrollUp)
            {
                CollectionCardHandlerPrefab item = this.collectionCardsPool.Last<CollectionCardHandlerPrefab>();
                item.gameObject.SetActive(false);
                this.collectionCardsPool.RemoveAt(this.collectionCardsPool.Count - 1);
                item.SetCard(c, true);
                // Prepend with ToList builds a new list, so collectionCardsPool is replaced rather
                // than changed in place.
                this.collectionCardsPool = this.collectionCardsPool.Prepend(item).ToList<CollectionCardHandlerPrefab>();
                item.gameObject.SetActive(true);
                item.transform.SetAsFirstSibling();
            }
            else
            {
                CollectionCardHandlerPrefab item2 = this.collectionCardsPool.First<CollectionCardHandlerPrefab>();
                item2.gameObject.SetActive(false);
                this.collectionCardsPool.RemoveAt(0);
                item2.SetCard(c, true);
                this.collectionCardsPool.Add(item2);
                item2.gameObject.SetActive(true);
                item2.transform.SetAsLastSibling();
            }
        }
    }

    /// <summary>
    /// Rotates views from the front of the pool to the end while hidden, so the grid keeps full
    /// lines and later scroll-up spawns reuse these spares first.
    /// </summary>
    private void DisableFirstCards(int toDisable)
    {
        for (int i = 0; i < toDisable; i++)
        {
            CollectionCardHandlerPrefab item = this.collectionCardsPool.First<CollectionCardHandlerPrefab>();
            item.gameObject.SetActive(false);
            this.collectionCardsPool.RemoveAt(0);
            this.collectionCardsPool.Add(item);
            item.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Views are only hidden, not destroyed, so the pool stays full and the next fill recycles them
    /// in order.
    /// </summary>
    private void ClearCards()
    {
        this.cardsLoader.SetActive(true);
        foreach (CollectionCardHandlerPrefab collectionCardHandlerPrefab in this.collectionCardsPool)
        {
            collectionCardHandlerPrefab.gameObject.SetActive(false);
        }
        this.currentTopCardLineIndex = 1;
        this.lastScrollVerticalNormalizedPosition = 1f;
        this.cardsScrollRect.verticalNormalizedPosition = 1f;
    }

    //-------------------------------------------------------------
    // Clan Selection
    //-------------------------------------------------------------

    private void RefreshClanSelection()
    {
        this.filtersZone.SetActive(false);
        this.clansAndFiltersMotionPopup.Show();
        this.clanSelectionZone.SetActive(true);
        this.ClearClanSelection();
        foreach (Clan clan in this.availableClans)
        {
            UnityEngine.Object.Instantiate<GameObject>(this.clanSelectorPrefab, this.clanSelectionLayout, false).GetComponent<ClanSelectorPrefab>().SetClan(clan, delegate (Clan clan2) {
                // Picking a clan applies it and closes the picker; SetCurrentClan does nothing if
                // the same clan is picked again.
                this.SetCurrentClan(clan2, false);
                this.HideClanSelection();
            }, this.currentClan.ID == clan.ID, 0);
        }
    }

    public void HideClanSelection()
    {
        // Destroys the selectors only after the hide animation finishes, so they stay visible
        // while the popup closes.
        this.clansAndFiltersMotionPopup.Hide(delegate
        {
            this.ClearClanSelection();
            this.clanSelectionZone.SetActive(false);
        });
    }

    private void ClearClanSelection()
    {
        // Object.Destroy takes effect at the end of the frame, so removing children while
        // iterating the Transform does not break the loop.
        foreach ( object obj in this.clanSelectionLayout )
        {
            UnityEngine.Object.Destroy(((Transform)obj).gameObject);
        }
    }

    //-------------------------------------------------------------
    // Filters
    //-------------------------------------------------------------

    private void RefreshFilters()
    {
        this.clanSelectionZone.SetActive(false);
        this.clansAndFiltersMotionPopup.Show();
        this.filtersZone.SetActive(true);
    }

    public void HideFilters()
    {
        this.clansAndFiltersMotionPopup.Hide(delegate
        {
            this.filtersZone.SetActive(false);
        });
    }
    //-------------------------------------------------------------
    // Buttons
    //-------------------------------------------------------------

    public void OnClickOnClans()
    {
        this.RefreshClanSelection();
    }

    /// <summary>
    /// Wraps around: with 3 clans, index 2 goes to 0. The index is set before SetCurrentClan so its
    /// search is skipped.
    /// </summary>
    public void OnNextClan()
    {
        if (this.currentClanIndex == this.availableClans.Count - 1)
        {
            this.currentClanIndex = 0;
        }
        else
        {
            this.currentClanIndex++;
        }
        this.SetCurrentClan(this.availableClans[this.currentClanIndex], false);
    }

    public void OnPreviousClan()
    {
        // Wraps the other way: index 0 goes to the last clan.
        if (this.currentClanIndex == 0)
        {
            this.currentClanIndex = this.availableClans.Count - 1;
        }
        else
        {
            this.currentClanIndex--;
        }
        this.SetCurrentClan(this.availableClans[this.currentClanIndex], false);
    }

    public void OnClickOnFilters()
    {
        if (this.filtersZone.activeSelf)
        {
            this.HideFilters();
        }
        else
        {
            this.RefreshFilters();
        }
    }

    public void ToggleBottomPanel()
    {
        // Clicks are ignored while the slide tween plays, so the panel cannot be sent twice in the
        // same direction.
        if (this.bottomPanelTween == null || !this.bottomPanelTween.IsPlaying())
        {
            RectTransform component = this.bottomPanel.GetComponent<RectTransform>();
            // Slides by the panel height minus 10 in a direction picked by bottomPanelVisible.
            // Example: height 300 while not visible moves it +290, then the completion callback
            // flips the flag.
            this.bottomPanelTween = component.DOAnchorPosY(component.anchoredPosition.y + (component.rect.height - 10f) * (float)(this.bottomPanelVisible ? -1 : 1), 1f, false).SetEase<Tweener>(Ease.OutQuad).OnComplete(delegate ()
            {
                this.bottomPanelVisible = !this.bottomPanelVisible;
                this.bottomPanelTween = null;
            });
        }
    }

    public void OnClansBack()
    {
        this.HideClanSelection();
    }

    public void OnFiltersBack()
    {
        this.HideFilters();
    }

    public void OnSearchByText(string text)
    {
        // Repeated events with the same text do not refilter; the text itself is not passed on,
        // ApplyFiltersAndShowCards runs the same filter call.
        if (this.lastSearch.Equals(text))
        {
            return;
        }
        this.lastSearch = text;
        this.ApplyFiltersAndShowCards();
    }

    /// <summary>
    /// Toggles membership: a card already selected is removed, any other one is added, unless a
    /// deck was already sent.
    /// </summary>
    public void OnClickOnCard(Card c)
    {
        if(!(c is CardInDeck))
        {
            Debug.LogError("Trying to add non CardInDeck object to Team Battle deck");
            return;
        }

        CardInDeck cInD = (CardInDeck)c;

        if(this.selectedCards.Contains(cInD))
        {
            this.RemoveCardFromSelectedDeck(cInD);
        }
        else
        {
            this.AddCardToSelectedDeck(cInD);
        }
    }

    public bool IsCardAlreadyInDeck(Card c)
    {
        if(!(c is CardInDeck))
        {
            Debug.LogError("Trying to check non CardInDeck object to Team Battle");
            return false;
        }

        CardInDeck cInD = (CardInDeck)c;

        if(this.selectedCards.Contains(cInD))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Asks the server for a generated deck built from the distinct clan IDs of availableClans,
    /// leaving out ID 0.
    /// </summary>
    public void OnAutoDeck()
    {
        SoundMng.Instance.PlayMusic("teambattles_clic", true, true, false, 1f);

        List<int> clansIDs = new List<int>();

        foreach(Clan c in availableClans)
        {
            if(c.ID != 0 && !clansIDs.Contains(c.ID))
            {
                clansIDs.Add(c.ID);
            }
        }
        
        TeamBattleHandler.GenerateDeck(clansIDs, (List<CardInDeck> cards) =>
        {
            // A null or empty result shows an error popup and leaves the current selection
            // untouched.
            if (cards == null || cards.Count <= 0)
            {
                GenericPopupView.Instance.Show(T._(""), T._("An error occured while trying to generate a deck"));
                return;
            }

            // A successful result replaces the whole selection and restarts the timer from the
            // current step time.
            this.selectedCards = new List<CardInDeck>();
            this.ClearDeckCards();

            totalTime = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetStepTimeLeft();
            timeLeft = totalTime;

            SoundMng.Instance.PlayMusic("teambattles_switch", true, true, false, 1);
            foreach (CardInDeck c in cards)
            {
                // Skips duplicates in the returned list so each card is counted once.
                if(!this.selectedCards.Contains(c))
                {
                    this.selectedCards.Add(c);
                    this.AddCardToDeckBuilder(c, false);
                }
            }
        });

    }

    public void OnConfirmDeck()
    {
        // Disabled so the deck cannot be sent again while the request is pending; after success
        // the team battle status is requested again.
        this.validateDeckButton.interactable = false;
        TeamBattleHandler.CreateDeck(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, this.selectedCards, () => 
        {
            TeamBattleMng.Instance.GetTeamBattleStatus();
        });
    }

    public void OnPopupBack()
    {
        // When the filters are open, back closes them; otherwise back closes the clan picker.
        if (this.filtersZone.activeInHierarchy)
        {
            this.OnFiltersBack();
            return;
        }
        this.OnClansBack();
    }
    //-------------------------------------------------------------
    // Deck cards
    //-------------------------------------------------------------

    public void RefreshDeckCards()
    {
        this.ClearDeckCards();
        this.RefreshDisplayedCards();
        HomeScene.Instance.CollectionView.UpdateAllCardsInCollection();
    }
    

    /// <summary>
    /// Destroys every deck line and resets both counts, then redraws the texts so they show 0/8.
    /// </summary>
    private void ClearDeckCards()
    {
        foreach ( object obj in this.deckCardsLayout )
        {
            UnityEngine.Object.Destroy(((Transform)obj).gameObject);
        }
        this.cardsInDeck = new List<CardLineInDeckPrefab>();
        this.cardsCount = 0;
        this.starsCount = 0;
        this.RefreshDisplayedCardsInfo();
    }

    public void RefreshDisplayedCards()
    {
        this.ClearDeckCards();
        foreach (CardInDeck c in this.selectedCards)
        {
            this.AddCardToDeckBuilder(c, false);
        }
    }

    private void RefreshDisplayedCardsInfo()
    {
        // Plays a sound each time the number of teammates who sent a deck changes, then stores the
        // new count.
        if(nbDecksDone != TeamBattleMng.Instance.CurrentTeam.TeamBattle.HasDeckPlayerCount())
        {
            SoundMng.Instance.PlaySFX("teambattles_deckdone");
            nbDecksDone = TeamBattleMng.Instance.CurrentTeam.TeamBattle.HasDeckPlayerCount();
        }

        // One string fills both the main counter and the pop-up counter; any count other than 8 is
        // wrapped in a colour tag.
        this.deckCardsCountText.text = this.deckCardsAddCountText.text = (this.cardsCount != 8 ? "<color=#FF0600>" : "") + this.cardsCount + "</color>/8";
        this.deckStarsCountText.text = this.deckStarsAddCountText.text = (this.starsCount > 25 ? "<color=#FF0600>" : "") + this.starsCount + "</color>" + T._("(Max. 25)");
        // Confirm needs exactly 8 cards and at most 25 stars. Example: 8 cards whose levels sum to
        // 26 keep it disabled.
        this.validateDeckButton.interactable = (this.cardsCount == 8 && this.starsCount <= 25);
        
        // Before the deck is sent the confirm button is shown; afterwards the deck-sent status
        // with the team's progress is shown instead.
        this.validateDeckButton.gameObject.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck == null);

        this.deckSentText.gameObject.SetActive( TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null );
        this.deckSentText.text = T._("Deck sent") + " (" + TeamBattleMng.Instance.CurrentTeam.TeamBattle.HasDeckPlayerCount() + "/" + TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayersCount() + ")";
    }

    public void AddCardToDeckBuilder(CardInDeck card, bool withAnim = false)
    {
        // Don't add cards if deck is already sent, unless they belong to the sent deck
        if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null && !TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck.Contains(card))
        {
            return;
        }

        // Meteora special condition
        if( card.IsMeteora && card.NextEvoReleaseTime > AcuteUtils.Timestamp && card.Level > card.LevelMin)
        {
            // A rejected card adds no line; AddCardToSelectedDeck detects this by comparing
            // cardsInDeck.Count before and after.
            return;
        }


        // Each line forwards a click to OnDeckCardClicked and a long touch to OnDeckCardLongTouch.
        CardLineInDeckPrefab component = UnityEngine.Object.Instantiate<GameObject>(this.cardLinePrefab, this.deckCardsLayout, false).GetComponent<CardLineInDeckPrefab>();
        component.SetCard(card,
        (CardLineInDeckPrefab c) => { 
            OnDeckCardClicked(c); 
        }, 
        (CardLineInDeckPrefab c) => { 
            OnDeckCardLongTouch(c); 
        });
        
        this.cardsInDeck.Add(component);
        this.cardsCount++;
        // Stars are the sum of card levels. Example: levels 3, 4 and 5 give 12.
        this.starsCount += card.Level;
        this.RefreshDisplayedCardsInfo();
        // The count pop-ups only play while the bottom panel is not visible.
        if (!this.bottomPanelVisible)
        {
            this.AnimateDeckCardsCount();
            this.AnimateDeckStarsCount();
        }
        SoundMng.Instance.PlaySFX("add_deck", 1f);
        // The grow animation checks the home CollectionView's panel flag, not this view's
        // bottomPanelVisible.
        if (withAnim && HomeScene.Instance.CollectionView.IsBottomPanelVisible)
        {
            component.transform.localScale = Vector3.zero;
            component.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
        }
        this.UpdateAllCardsInCollection();
    }

    public void RemoveCardFromDeckBuilder(CardLineInDeckPrefab card, bool withAnim = true)
    {
        // Don't remove cards if deck is already sent
        if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null)
        {
            return;
        }

        // With animation the counts change and the line is destroyed after the 0.24 s shrink,
        // while the list entry below is removed at once, so for that moment cardsCount still
        // includes the card.
        if (withAnim && this.bottomPanelVisible)
        {
            SoundMng.Instance.PlaySFX("remove_deck", 1);
            card.transform.DOScale(Vector3.zero, 0.24f).SetEase(Ease.OutQuad).OnComplete(delegate ()
            {
                this.cardsCount--;
                this.starsCount -= card.Card.Level;
                this.RefreshDisplayedCardsInfo();
                UnityEngine.Object.Destroy(card.gameObject);
            });
        }
        else
        {
            SoundMng.Instance.PlaySFX("remove_deck", 1f);
            this.cardsCount--;
            this.starsCount -= card.Card.Level;
            this.RefreshDisplayedCardsInfo();
            this.AnimateDeckCardsCount();
            this.AnimateDeckStarsCount();
            UnityEngine.Object.Destroy(card.gameObject);
        }
        // Runs right away in both branches, before any animation completes.
        this.cardsInDeck.Remove(card);
        this.UpdateAllCardsInCollection();
    }

    private void OnDeckCardClicked(CardLineInDeckPrefab c)
    {
        this.RemoveCardFromSelectedDeck(c);
        this.UpdateAllCardsInCollection();
    }

    public void AddCardToSelectedDeck(CardInDeck card)
    {
        if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null)
        {
            return;
        }

        // Adds to selectedCards first and rolls back if AddCardToDeckBuilder refused the card, so
        // selectedCards and the deck lines stay in step.
        if (!this.selectedCards.Contains(card))
        {
            int countBefore = this.cardsInDeck.Count;
            this.selectedCards.Add(card);
            this.AddCardToDeckBuilder(card, true);
            if (this.cardsInDeck.Count == countBefore)
            {
                this.selectedCards.Remove(card);
                return;
            }
            // After 0.1 s the deck list scrolls to its bottom, where the new line was added.
            LeanTween.delayedCall(0.1f, () => {
                deckCardsLayout.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0;
            });
        }
    }

    public void RemoveCardFromSelectedDeck(CardLineInDeckPrefab c)
    {
        if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null)
        {
            return;
        }

        // Removes only the first entry whose card equals the line's card.
        for (int i = 0; i < this.selectedCards.Count; i++)
        {
            if (this.selectedCards[i].Equals(c.Card))
            {
                this.selectedCards.RemoveAt(i);
                break;
            }
        }
        this.RemoveCardFromDeckBuilder(c, true);
    }

    public void RemoveCardFromSelectedDeck(CardInDeck card)
    {
        if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Deck != null)
        {
            return;
        }

        for (int i = 0; i < this.selectedCards.Count; i++)
        {
            if (this.selectedCards[i].Equals(card))
            {
                this.selectedCards.RemoveAt(i);
                break;
            }
        }
        // Returns right after the removal because RemoveCardFromDeckBuilder changes cardsInDeck,
        // which would break this foreach.
        foreach (CardLineInDeckPrefab c in this.cardsInDeck)
        {
            if (c.Card.Equals(card))
            {
                this.RemoveCardFromDeckBuilder(c, true);
                return;
            }
        }
    }

    private void OnDeckCardLongTouch(CardLineInDeckPrefab c)
    {
        // The info view returns a chosen level and state; stars change by the level difference.
        // Example: level 3 changed to 5 adds 2 stars.
        InfoCardView.Instance.ShowCardInfos(c.Card, "", c.Card.Level, c.Card.State, false, delegate(Card newCard, int level, string state)
        {
            CardInDeck card = c.Card;
            this.starsCount += level - card.Level;
            // The CardInDeck object is changed in place, so the same object held in selectedCards
            // carries the new level and state.
            card.Level = level;
            card.State = state;
            c.ResetCard(card);
            this.RefreshDisplayedCardsInfo();
        });
    }

    private void AnimateDeckStarsCount()
    {
        // Alpha and scale are reset on every call so a restart begins from an invisible,
        // zero-sized counter.
        this.deckStarsAddCountCanvasGroup.alpha = 1f;
        this.deckStarsAddCountCanvasGroup.transform.localScale = Vector3.zero;
        // A running sequence is restarted rather than rebuilt; the field is cleared only by the
        // final callback.
        if (this.cardsStarsSequence != null)
        {
            this.cardsStarsSequence.Restart(true, -1f);
            return;
        }
        this.cardsStarsSequence = DOTween.Sequence();
        
        // Pops in for 0.3 s, holds 1 s, then drops 10 units while fading out over 0.4 s.
        cardsStarsSequence.Append(deckStarsAddCountCanvasGroup.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBounce));
        cardsStarsSequence.AppendInterval(1f);
        cardsStarsSequence.Append(this.deckStarsAddCountCanvasGroup.transform.DOLocalMoveY(this.deckStarsAddCountCanvasGroup.transform.localPosition.y - 10f, 0.4f, false));
        cardsStarsSequence.Join(this.deckStarsAddCountCanvasGroup.DOFade(0f, 0.4f));
        cardsStarsSequence.AppendCallback(delegate
        {
            // Moves the counter back up by the 10 units it dropped so the next run starts at the
            // same spot.
            Vector3 localPosition = this.deckStarsAddCountCanvasGroup.transform.localPosition + new Vector3(0f, 10f, 0f);
            this.deckStarsAddCountCanvasGroup.transform.localPosition = localPosition;
            this.cardsStarsSequence = null;
        });
        this.cardsStarsSequence.Play<Sequence>();
    }

    /// <summary>
    /// Same pop, hold, drop and fade sequence as AnimateDeckStarsCount, for the card count counter.
    /// </summary>
    private void AnimateDeckCardsCount()
    {
        
        this.deckCardsAddCountCanvasGroup.alpha = 1f;
        this.deckCardsAddCountCanvasGroup.transform.localScale = Vector3.zero;
        if (this.cardsCountSequence != null)
        {
            this.cardsCountSequence.Restart(true, -1f);
            return;
        }
        this.cardsCountSequence = DOTween.Sequence();
        cardsCountSequence.Append(deckCardsAddCountCanvasGroup.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBounce));
        cardsCountSequence.AppendInterval(1f);
        cardsCountSequence.Append(this.deckCardsAddCountCanvasGroup.transform.DOLocalMoveY(this.deckCardsAddCountCanvasGroup.transform.localPosition.y - 10f, 0.4f, false));
        cardsCountSequence.Join(this.deckCardsAddCountCanvasGroup.DOFade(0f, 0.4f));
        cardsCountSequence.AppendCallback(delegate
        {
            Vector3 localPosition = this.deckCardsAddCountCanvasGroup.transform.localPosition + new Vector3(0f, 10f, 0f);
            this.deckCardsAddCountCanvasGroup.transform.localPosition = localPosition;
            this.cardsCountSequence = null;
        });
        this.cardsCountSequence.Play<Sequence>();
    }

    public void UpdateAllCardsInCollection()
    {
        // GetComponentsInChildren skips inactive objects by default, so hidden pool views are not
        // updated.
        CollectionCardHandlerPrefab[] componentsInChildren = cardsLayout.GetComponentsInChildren<CollectionCardHandlerPrefab>();
        foreach (CollectionCardHandlerPrefab collectionCardHandlerPrefab in componentsInChildren)
        {
            if (collectionCardHandlerPrefab != null)
            {
                // Marks each visible tile as selected or not by looking its card up in
                // selectedCards.
                collectionCardHandlerPrefab.UpdateCollectionCardStateInTeamBattle(this.selectedCards.Contains((CardInDeck)collectionCardHandlerPrefab.CardInCollection.Card));
            }
        }
    }

    [SerializeField]
    private MotionPopup motionPopup;

    [Header("Timer")]
    [SerializeField]
    private Image timerBarImg;
    [SerializeField]
    private TextMeshProUGUI timerText;

    /// <summary>
    /// Set from the step time left in Show and OnAutoDeck; Update divides timeLeft by it for the
    /// bar.
    /// </summary>
    private float totalTime = 0;
    private float timeLeft = 0;

    [Header("Animations")]
    [SerializeField]
    private MotionPopup clansAndFiltersMotionPopup;

    [Header("Loaders")]
    [SerializeField]
    private GameObject cardsLoader;

    [Header("Clan selection")]
    [SerializeField]
    private GameObject clanSelectionZone;
    [SerializeField]
    private Transform clanSelectionLayout;
    [SerializeField]
    private GameObject clanSelectorPrefab;

    [Header("Filters")]
    [SerializeField]
    private GameObject filtersZone;

    [Header("Collection Arrows")]
    [SerializeField]
    private Button previousBtn;
    [SerializeField]
    private Button nextBtn;

    /// <summary>
    /// Every card the player may pick, as returned by the server; filteredCards is its subset for
    /// the current clan and filters, and all paging indexes point into it.
    /// </summary>
    private List<CardInDeck> availableCards;
    private List<CardInDeck> filteredCards;

    [Header("Clan Selector")]
    [SerializeField]
    private Image clanImg;
    [SerializeField]
    private TextMeshProUGUI clanNameText;

    /// <summary>
    /// Clan 0 from ClansMng is always first, followed by each clan found among the available cards.
    /// </summary>
    private List<Clan> availableClans;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject cardPrefab;

    [Header("Cards Layout")]
    [SerializeField]
    private ScrollRect cardsScrollRect;
    [SerializeField]
    private GridLayoutGroup cardsLayout;

    [Header("FiltersUI")]
    [SerializeField]
    private TeamBattleFiltersUI teamBattleFiltersUI;

    [Header("Bottom panel")]
    [SerializeField]
    private GameObject bottomPanel;
    
    [Header("Deck cards")]
    [SerializeField]
    private Transform deckCardsLayout;
    [SerializeField]
    private GameObject cardLinePrefab;
    [SerializeField]
    private TextMeshProUGUI deckCardsCountText;
    [SerializeField]
    private TextMeshProUGUI deckStarsCountText;
    [SerializeField]
    private CanvasGroup deckCardsAddCountCanvasGroup;
    [SerializeField]
    private TextMeshProUGUI deckCardsAddCountText;
    [SerializeField]
    private CanvasGroup deckStarsAddCountCanvasGroup;
    [SerializeField]
    private TextMeshProUGUI deckStarsAddCountText;
    [SerializeField]
    private Button validateDeckButton;

    [SerializeField]
    private TextMeshProUGUI deckSentText;

    /// <summary>
    /// Starts false and flips only when a slide tween completes.
    /// </summary>
    private bool bottomPanelVisible;
    /// <summary>
    /// Non-null only while a slide is playing; the completion callback clears it.
    /// </summary>
    private Tweener bottomPanelTween;

    private Clan currentClan;
    /// <summary>
    /// The deck being built; OnConfirmDeck sends this list as it stands.
    /// </summary>
    private List<CardInDeck> selectedCards;
    /// <summary>
    /// One line prefab per accepted card, in the order they were added.
    /// </summary>
    private List<CardLineInDeckPrefab> cardsInDeck;

    // Number of players who already sent their decks
    private int nbDecksDone = 0;

    /// <summary>
    /// cardsCount must reach exactly 8 and starsCount stay at or below 25 for the confirm button to
    /// be enabled.
    /// </summary>
    private int cardsCount;
    private int starsCount;

    private bool lockScroll;
    /// <summary>
    /// Null when idle; the final callback clears each one so the next pop builds a fresh sequence.
    /// </summary>
    private Sequence cardsStarsSequence;
    private Sequence cardsCountSequence;
}

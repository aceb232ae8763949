/*
 * Displays the card collection as a grid that reuses a fixed pool of card widgets. PreInitialize
 * asks CollectionHandler to refresh owned cards, and its callback builds one entry per card, level
 * and special mode, then selects the first clan. Each clan change, search or card refresh runs the
 * entries through FiltersUI and FormatsUI into filteredCards, and a window of displayedLines rows
 * of itemsPerLine cards is spawned from it. In scrollable mode OnScroll slides that window one row
 * at a time; otherwise the arrow buttons move it a page at a time. The view also drives the clan
 * and filter popups, the sliding deck panel and the back navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectionView : View
{
    /// <summary>
    /// Text of the previous OnSearchByText call, compared so that a repeated identical value does
    /// not refilter.
    /// </summary>
    private string lastSearch = "";

    [Header("Animations")]
    [SerializeField] private MotionPopup clansAndFiltersMotionPopup;
    
    [Header("Top group")]
    [SerializeField] private RectTransform topBarRT;
    [SerializeField] private RectTransform titleBackgroundRT;
    [SerializeField] private RectTransform titleRT;
    [SerializeField] private RectTransform clanFilterBtnRT;

    
    [Header("Bottom group")]
    [SerializeField] private RectTransform searchBarRT;

    [Header("Clan Selector")] 
    [SerializeField] private Image clanImg;
    [SerializeField] private TextMeshProUGUI clanNameText;

    
    [Header("Cards Layout")]
    [SerializeField] private ScrollRect cardsScrollRect;
    [SerializeField] private GridLayoutGroup cardsLayout;
    
    [Header("Collection Arrows")]
    [SerializeField] private Button previousBtn;
    [SerializeField] private Button nextBtn;
    
	[Header("Prefabs")]
	[SerializeField] private GameObject cardPrefab;

    [Header("Bottom zone")]
    [SerializeField] private GameObject deckGroup;
    
    [Header("Clan selection")]
    [SerializeField] private GameObject clanSelectionZone;
    [SerializeField] private Transform clanSelectionLayout;
    [SerializeField] private GameObject clanSelectorPrefab;
    
    [Header("Filters")] 
    [SerializeField] private GameObject filtersZone;
    
    [Header("DeckUI")]
    [SerializeField] private DeckbuilderUI deckbuilderUI;

    
    [Header("FiltersUI")]
    [SerializeField] private FiltersUI filtersUI;

    
    [Header("Formats")]
    [SerializeField] private GameObject formatsUI;
    
    
    [Header("Pinned Format")] 
    [SerializeField] private GameObject pinnedFormatGroup;
    [SerializeField] private TextMeshProUGUI pinnedFormatNameText;
    
    [Header("Loaders")] 
    [SerializeField] private GameObject cardsLoader;
    
    /// <summary>
    /// Index of currentClan in ClansMng.Instance.Clans, or -1 before a clan has been matched; the
    /// next and previous clan buttons step it with wrap-around.
    /// </summary>
    private int currentClanIndex = -1;

    public TextMeshProUGUI ClanNameText => clanNameText;

    public GridLayoutGroup CardsLayout => cardsLayout;

    public GameObject DeckGroup => deckGroup;

    public DeckbuilderUI DeckbuilderUI => deckbuilderUI;
    
    public FiltersUI FiltersUI => filtersUI;
    
    public FormatsUI FormatsUI => formatsUI.GetComponent<FormatsUI>();

    public GameObject PinnedFormatGroup => pinnedFormatGroup;

    public TextMeshProUGUI PinnedFormatNameText => pinnedFormatNameText;
    
    private Clan currentClan;

    /// <summary>
    /// Widgets in the same order as their siblings under cardsLayout, so the front of the list is
    /// the top-left card on screen. It grows to displayedLines * itemsPerLine widgets and is then
    /// recycled instead of growing further.
    /// </summary>
    private List<CollectionCardHandlerPrefab> collectionCardsPool = new List<CollectionCardHandlerPrefab>();
    
    private Action onFirstCardLineLoaded;

    public Action OnFirstCardLineLoaded
    {
        set { onFirstCardLineLoaded = value; }
    }

    /// <summary>
    /// One-based index into filteredCards, in rows, of the top row shown; row n starts at item (n -
    /// 1) * itemsPerLine.
    /// </summary>
    private int currentTopCardLineIndex = 1;
    
    /// <summary>
    /// verticalNormalizedPosition seen on the previous OnScroll call, where 1 is the top; comparing
    /// against it tells the scroll direction.
    /// </summary>
    private float lastScrollVerticalNormalizedPosition = 1;
    
    /// <summary>
    /// Rows kept alive at once. PreInitialize recomputes it from the scroll setting and screen
    /// aspect, and it sets the pool size.
    /// </summary>
    private int displayedLines = 5;
    private int itemsPerLine = 6;

    /// <summary>
    /// Consumed once by SetFirstClan, which then resets it to false.
    /// </summary>
    private bool shouldShowFirstCardToEvolve;
    public bool ShouldShowFirstCardToEvolve
    {
        set { shouldShowFirstCardToEvolve = value; }
    }

    private bool bottomPanelVisible;
    public bool IsBottomPanelVisible
    {
        get { return bottomPanelVisible; }
    }
    
    /// <summary>
    /// Running panel tween, or null once it completes; ToggleBottomPanel ignores calls while it is
    /// playing.
    /// </summary>
    private Tweener bottomPanelTween;
    
    /// <summary>
    /// Every generated card, level and mode entry, rebuilt by GenerateEvos before filtering.
    /// </summary>
    private List<CardInCollection> collectionCards;

    private List<CardInCollection> filteredCards;

    /// <summary>
    /// Set while RefreshCardsWithID re-lays the grid so that OnScroll ignores scroll events caused
    /// by the rebuild.
    /// </summary>
    private bool lockScroll;
    
    
    protected override IEnumerator PreInitialize() {

        HomeScene.Instance.HideBackground();
        SoundMng.Instance.PlayMusic(SOUNDS.music_home_loop.ToString());
        filtersUI.FormatsUI.ResetFilterButton();
        
        // The loader stays visible until a filter callback hides it.
        cardsLoader.SetActive(true);
		CollectionHandler.RefreshCardsOwned(SetFirstClan);

        // Scrollable mode keeps 5 rows. Paged mode picks from the aspect ratio: 1024x768 gives
        // 1.33, under 1.5, so 3 rows; 1920x1080 gives 1.78, so 2 rows.
        displayedLines = SettingsMng.Instance.CurrentScrollableCollectionIndex > 0 ? 5 : (((float)Screen.width / (float)Screen.height) < 1.5f ? 3 : 2);

        // The pool is emptied because its size depends on displayedLines, which may just have
        // changed.
        foreach (CollectionCardHandlerPrefab card in collectionCardsPool) Destroy(card.gameObject);
        collectionCardsPool.Clear();

        RefreshPageButtons();
        yield return null;
    }

    protected override IEnumerator PlayOnEnableAnimations() {
        Tweener titleBackAppear = TweenUtils.MoveAnchorYByHeight(titleBackgroundRT, animationSpeed, true, Ease.OutQuad);
        Tweener titleTextAppear = TweenUtils.MoveAnchorXByWidth(titleRT, animationSpeed, true, Ease.OutQuad);
        Tweener topBarAppear = TweenUtils.MoveAnchorYByHeight(topBarRT, animationSpeed, true, Ease.OutQuad);

        // The title background and title text slide in together, then the top bar follows once
        // both finish.
        var seq = DOTween.Sequence();
        seq.Append(titleBackAppear)
        .Join(titleTextAppear)
        .Append(topBarAppear);
        
        seq.Play();
        yield return seq.WaitForCompletion();
    }
    
    protected override IEnumerator PostInitializeWithAnimationsDone()
    {
        yield return new WaitForSeconds(0.2f);
        // bottomPanelVisible starts false, so this first toggle slides the deck panel into view.
        ToggleBottomPanel();
        yield return base.PostInitializeWithAnimationsDone();
    }

    protected void OnDisable()
    {
        // Setting currentClan to null means that when the view is enabled again,
        // SetCurrentClan(Clans[0]) cannot be skipped by its same-clan check.
        ClearCards();
        currentClan = null;
    }
    
    


    public void OnBack() {
        InfoCardView.Instance.OnOwnedCardsLoaded = null;

        // With unsaved deck changes, going home waits for confirmation in a popup; otherwise it
        // happens at once.
        if (deckbuilderUI.HasUnsavedChanges())
        {
            GenericPopupView.Instance.Show(T._("Unsaved changes"),
                T._("You have unsaved changes in your decks, are you sure you want to leave?"),
                () => { HomeScene.Instance.OnHome(); });
        }
        else
        {
            HomeScene.Instance.OnHome();
        }
        
        
    }

    /// <summary>
    /// Closes whichever popup zone is open, the filters if active in the hierarchy and the clan
    /// selection otherwise.
    /// </summary>
    public void OnPopupBack()
    {
        if (filtersZone.activeInHierarchy)
        {
            OnFiltersBack();
        }
        else
        {
            OnClansBack();
        }
    }
    
    /// <summary>
    /// Completion callback of CollectionHandler.RefreshCardsOwned. It regenerates all entries, then
    /// always starts on the first clan. When the evolve flag is set it forces the evolve-only
    /// filter, and passes force so filtering reruns even if that clan is already current.
    /// </summary>
    public void SetFirstClan() {
        GenerateEvos(CardsDB.Instance.CollectionCards);
        if (shouldShowFirstCardToEvolve)
        {
            shouldShowFirstCardToEvolve = false;
            filtersUI.ForceToEvolveOnly();
            SetCurrentClan(ClansMng.Instance.Clans[0], true);
        } else {
            SetCurrentClan(ClansMng.Instance.Clans[0]);
        }
    }

    /// <summary>
    /// Returns early for the current clan unless forced. The index is searched for only when it is
    /// unset or no longer points at this clan; a clan missing from the list leaves the old index.
    /// The selector label is updated before the filters run again.
    /// </summary>
    private void SetCurrentClan(Clan clan, bool force = false) {
        if (currentClan == clan && !force) return;

        currentClan = clan;

        if (currentClanIndex == -1 || ClansMng.Instance.Clans[currentClanIndex] != currentClan) {
            for (int i = 0; i < ClansMng.Instance.Clans.Count; i++) {
                if (ClansMng.Instance.Clans[i] == currentClan) currentClanIndex = i;
            }
        }

        RefreshClanSelector();
        ApplyFiltersAndShowCards();
    }

    /// <summary>
    /// Expands each card into one CardInCollection per level from LevelMin to LevelMax and per
    /// allowed special mode, going through the modes in the reverse order of RarityConfig.STATES.
    /// </summary>
    private void GenerateEvos(Dictionary<int, Card> cards) {
        List<string> specialModesReversed = new List<string>(RarityConfig.STATES);
        specialModesReversed.Reverse();
        
        collectionCards = new List<CardInCollection>();
        
        foreach (KeyValuePair<int, Card> pair in cards) {
            // Maps certificate number to owned level; the number is the key, so each number may
            // appear once per card.
            Dictionary<int, int> immortalsLevelNumbers = new Dictionary<int, int>();
            Dictionary<int, int> rampageLevelNumbers = new Dictionary<int, int>();
            
            // The smallest certificate numbers are paired with the highest owned levels. With
            // numbers [7, 12] and owned levels [3, 1], 7 maps to 3 and 12 maps to 1. Levels left
            // over once the numbers run out get no number.
            if (pair.Value.CollectionData.GetOwnedForState("i") > 0) {
                List<int> immortalNumbersList = PlayerMng.Instance.Player.GetAllImmortalNumbersCertificatesForCard(pair.Value.ID).OrderBy(s => s).ToList();
                foreach (var l in pair.Value.CollectionData.GetLevelsOwnedForState("i").OrderByDescending(l => l)) {
                    if (immortalNumbersList.Count > 0) {
                        var num = immortalNumbersList[0];
                        immortalNumbersList.RemoveAt(0);
                        immortalsLevelNumbers.Add(num, l);
                    }
                }
            }
            if (pair.Value.CollectionData.GetOwnedForState("rp") > 0) {
                List<int> rampageNumbersList = PlayerMng.Instance.Player.GetAllRampageNumbersCertificatesForCard(pair.Value.ID).OrderBy(s => s).ToList();
                foreach (var l in pair.Value.CollectionData.GetLevelsOwnedForState("rp").OrderByDescending(l => l)) {
                    if (rampageNumbersList.Count > 0) {
                        var num = rampageNumbersList[0];
                        rampageNumbersList.RemoveAt(0);
                        rampageLevelNumbers.Add(num, l);
                    }
                }
            }
            

            // A Meteora card whose next evolution release is still in the future gets one extra
            // level past LevelMax.
            for (int level = pair.Value.LevelMin;
                level <= (pair.Value.IsMeteora && pair.Value.NextEvoReleaseTime > AcuteUtils.Timestamp ? pair.Value.LevelMax+1 : pair.Value.LevelMax);
                level++) {
                foreach (string specialMode in specialModesReversed) {
                    // Mode gates: "i" only if at least one is owned; "m1" only for COLLECTOR or
                    // LEGENDARY rarity or one of the listed card flags; "s" and "rp" only when
                    // their skin is unlocked in the client parameters; "m2" and "m3" only for
                    // COLLECTOR. Any other mode is always added.
                    if(specialMode.Equals("i") && pair.Value.CollectionData.GetOwnedForState("i") <= 0)  continue;
                    if(specialMode.Equals("m1") && pair.Value.Rarity != RarityConfig.RARITIES.COLLECTOR && pair.Value.Rarity != RarityConfig.RARITIES.LEGENDARY 
                                               && !pair.Value.IsMeteora && !pair.Value.IsLeader && !pair.Value.IsOculus && !pair.Value.IsNoel  && !pair.Value.IsMiss)  continue;
                    if(specialMode.Equals("s") && !GameMng.Instance.ClientParameters.UnlockedSkins.Contains("savage"))  continue;
                    if((specialMode.Equals("m2") || specialMode.Equals("m3")) && pair.Value.Rarity != RarityConfig.RARITIES.COLLECTOR)  continue;
                    if(specialMode.Equals("rp") && !GameMng.Instance.ClientParameters.UnlockedSkins.Contains("rampage")) continue;


                    // Stays 0 when no certificate matches this level or the mode carries no
                    // numbers.
                    int foundNumber = 0;
                    
                    if (specialMode.Equals("i")) {
                        // Takes the last number mapped to this level and removes it, so a second
                        // entry for the same level cannot reuse it.
                        foreach (KeyValuePair<int, int> pair2 in immortalsLevelNumbers) {
                            if (pair2.Value == level) {
                                foundNumber = pair2.Key;
                            }
                        }
                        immortalsLevelNumbers.Remove(foundNumber);
                    }
                    if (specialMode.Equals("rp")) {
                        foreach (KeyValuePair<int, int> pair2 in rampageLevelNumbers) {
                            if (pair2.Value == level) {
                                foundNumber = pair2.Key;
                            }
                        }
                        rampageLevelNumbers.Remove(foundNumber);
                    }
                    
                    collectionCards.Add(new CardInCollection(pair.Value,level,specialMode, foundNumber));
                }
            }
        }
    }

    public void UpdateAllCardsInCollection() {
        // Without the includeInactive flag, only active widgets are updated; hidden pooled widgets
        // keep their old state.
        CollectionCardHandlerPrefab[] collectionCardsPrefabs = cardsLayout.GetComponentsInChildren<CollectionCardHandlerPrefab>();
        foreach (CollectionCardHandlerPrefab prefab in collectionCardsPrefabs) {
            if (prefab != null) prefab.UpdateCollectionCardState();
        }
    }

    public void RefreshCardsWithID(int id) {
        // Inactive widgets are included here, and only those with a spawned card are refreshed.
        CollectionCardHandlerPrefab[] collectionCardsPrefabs = cardsLayout.GetComponentsInChildren<CollectionCardHandlerPrefab>(true);
        foreach (CollectionCardHandlerPrefab collectionCardPrefab in collectionCardsPrefabs) {
            if (collectionCardPrefab.CardInCollection.Card.ID == id && collectionCardPrefab.SpawnedCard != null) {
                collectionCardPrefab.RefreshCard();
            }
        }

        // The view stays on the same top row: only the filter is rerun and the current window is
        // respawned, without ClearCards resetting the position.
        lockScroll = true;
        
        foreach (CollectionCardHandlerPrefab card in collectionCardsPool)
        {
            card.gameObject.SetActive(false);
        }
        cardsLoader.SetActive(true);
        filtersUI.FilterCards(currentClan, collectionCards, (fC) =>
        {
            cardsLoader.SetActive(false);
            filteredCards = fC;
            HomeScene.Instance.CollectionView.FormatsUI.FilterCardsByCriteria(filteredCards);
            // With top row 3 and 6 per line, spawning starts at item 12. With 5 rows the window is
            // 30 cards, but if only 20 cards pass the filter, 8 are spawned. A start past the end
            // gives a negative count, and nothing spawns.
            var currentIndex = (currentTopCardLineIndex-1)*itemsPerLine;
            var cardsToShow = filteredCards.Count - currentIndex < displayedLines * itemsPerLine ? filteredCards.Count - currentIndex : displayedLines * itemsPerLine;
            for (int i = currentIndex; i < currentIndex + cardsToShow; i++)
            {
                if (i < filteredCards.Count)
                    SpawnCard(filteredCards[i]);
            }
            // Scroll handling resumes 0.1 s later, after layout changes from the respawn have
            // raised their scroll events.
            LeanTween.delayedCall(0.1f, () => { lockScroll = false; });
        });
    }
    /// <summary>
    /// Resets to the top row and scroll position, then spawns at most one window from the start of
    /// the new filter result. With 5 rows of 6 and 14 matching cards, 14 widgets are shown.
    /// </summary>
    public void ApplyFiltersAndShowCards()
    {
        ClearCards();
        
        filtersUI.FilterCards(currentClan, collectionCards, (fC) =>
        {
            cardsLoader.SetActive(false);
            filteredCards = fC;
            HomeScene.Instance.CollectionView.FormatsUI.FilterCardsByCriteria(filteredCards);
            int cardsToShow = filteredCards.Count < displayedLines * itemsPerLine ? filteredCards.Count : displayedLines * itemsPerLine;
            for (int i = 0; i < cardsToShow; i++)
            {
                SpawnCard(filteredCards[i]);
            }

            RefreshPageButtons();
        });
    }

    /// <summary>
    /// Only runs in scrollable mode. Scrolling up into the top 20 % loads the previous row, and
    /// scrolling down into the bottom 20 % loads the next one. The scroll position is then pushed
    /// back toward the middle so the row swap is not seen as a jump.
    /// </summary>
    public void OnScroll() {
        if (SettingsMng.Instance.CurrentScrollableCollectionIndex <= 0) {
            return;
        }

        if (lockScroll) return;

        // ScrollRect's private velocity is read through reflection so it can be written back at
        // the end; changing verticalNormalizedPosition would otherwise lose the scroll momentum.
        Vector2 lastVelocity = (Vector2)cardsScrollRect.GetType().GetField("m_Velocity", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cardsScrollRect);

        bool dragging = (bool)cardsScrollRect.GetType().GetField("m_Dragging", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cardsScrollRect);

        if (lastScrollVerticalNormalizedPosition < cardsScrollRect.verticalNormalizedPosition && cardsScrollRect.verticalNormalizedPosition >= 0.8f) {
            if (ShowPreviousCardLine()) {

                // While the finger is down, ScrollRect computes the content position from
                // m_ContentStartPosition. That start point is shifted by however far the content
                // just moved, so the ongoing drag carries on from the new position.
                if (dragging) {
                    float lastContentPosition = ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y;

                    float offset = 0.25f;
                    cardsScrollRect.verticalNormalizedPosition = cardsScrollRect.verticalNormalizedPosition - offset;

                    FieldInfo startPositionField = this.cardsScrollRect.GetType().GetField("m_ContentStartPosition", BindingFlags.NonPublic | BindingFlags.Instance);
                    startPositionField.SetValue(
                        this.cardsScrollRect,
                        (Vector2)startPositionField.GetValue(this.cardsScrollRect) + new Vector2(0, ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y - lastContentPosition));
                }
                else {
                    // Without a drag, the position is pulled down by one row's share of the view,
                    // for example 0.2 with 5 rows.
                    cardsScrollRect.verticalNormalizedPosition = cardsScrollRect.verticalNormalizedPosition - 1.0f/displayedLines;
                }
            }
        }
        else if (lastScrollVerticalNormalizedPosition > cardsScrollRect.verticalNormalizedPosition && cardsScrollRect.verticalNormalizedPosition <= 0.2f) {
            if (ShowNextCardLine()) {

                if (dragging) {
                    float lastContentPosition = ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y;

                    float offset = 0.25f;
                    cardsScrollRect.verticalNormalizedPosition = cardsScrollRect.verticalNormalizedPosition + offset;

                    FieldInfo startPositionField = this.cardsScrollRect.GetType().GetField("m_ContentStartPosition", BindingFlags.NonPublic | BindingFlags.Instance);
                    startPositionField.SetValue(
                        this.cardsScrollRect,
                        (Vector2)startPositionField.GetValue(this.cardsScrollRect) + new Vector2(0, ((RectTransform)this.cardsScrollRect.GetType().GetField("m_Content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.cardsScrollRect)).anchoredPosition.y - lastContentPosition));
                } else {
                    // The downward case moves by Camera.main.aspect divided by the row count, not
                    // by a plain row fraction.
                    cardsScrollRect.verticalNormalizedPosition = cardsScrollRect.verticalNormalizedPosition + Camera.main.aspect/displayedLines;
                }
            }
        }

        this.cardsScrollRect.GetType().GetField("m_Velocity", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.cardsScrollRect, lastVelocity);
        
        // Stored after any adjustment, so the next call compares against the corrected position.
        lastScrollVerticalNormalizedPosition = cardsScrollRect.verticalNormalizedPosition;
    }

    /// <summary>
    /// Spawns the row just below the window. With top row 1, 5 rows and 6 per line, that is items
    /// 30 to 35. Returns false only if the whole row is past the end of filteredCards, and in that
    /// case nothing moves.
    /// </summary>
    public bool ShowNextCardLine() {
        int index = ((currentTopCardLineIndex + displayedLines - 1) * itemsPerLine);
        int to = ((currentTopCardLineIndex + displayedLines - 1) * itemsPerLine) + itemsPerLine;
        int notFound = 0;
        for (int i = index; i < to; i++) {
            if(i < filteredCards.Count)
                SpawnCard(filteredCards[i]);
            else
                notFound++;
        }
        if (notFound >= itemsPerLine) {
            return false;
        }
        currentTopCardLineIndex++;
        // If the row is only partly filled, each missing slot still hides one widget from the
        // front. For example 4 found and 2 missing recycles 4 and hides 2, so the whole top row
        // leaves the window.
        DisableFirstCards(notFound);
        return true;
    }
    /// <summary>
    /// Paged-mode forward jump: spawns a full window starting after the last visible row. With top
    /// row 1, 5 rows and 6 per line that is items 30 to 59, and the top row becomes 6. Slots past
    /// the end hide widgets from the front.
    /// </summary>
    public void ShowNextPage()
    {
        int index = ((currentTopCardLineIndex + displayedLines - 1) * itemsPerLine);
        int to = index + (itemsPerLine * displayedLines);
        Debug.Log("Jump collection page from "+index+" to "+to);
        int notFound = 0;
        for (int i = index; i < to; i++) {
            if(i < filteredCards.Count)
                SpawnCard(filteredCards[i]);
            else
                notFound++;
        }
        currentTopCardLineIndex += displayedLines;
        DisableFirstCards(notFound);
        RefreshPageButtons();
    }

    /// <summary>
    /// Moves the top row up by one and spawns that row from its last item to its first. Each spawn
    /// is placed at the front, so the row ends up in ascending order. Going from top row 3 to 2,
    /// items 11 down to 6 are spawned.
    /// </summary>
    public bool ShowPreviousCardLine() {
        if (currentTopCardLineIndex <= 1) {
            return false;
        }
        currentTopCardLineIndex--;
        for (int i = itemsPerLine; i > 0; i--) {
            SpawnCard(filteredCards[((currentTopCardLineIndex - 1) * itemsPerLine) + i - 1], true);
        }
        return true;
    }
    /// <summary>
    /// Reverse spawning of a whole page. Going from top row 6 back to 1 with 5 rows of 6 spawns
    /// items 29 down to 0, each to the front.
    /// </summary>
    public void ShowPreviousPage() {
        if (currentTopCardLineIndex <= 1) {
            return;
        }
        currentTopCardLineIndex -= displayedLines;
        for (int i = itemsPerLine * displayedLines; i > 0; i--) {
            SpawnCard(filteredCards[((currentTopCardLineIndex - 1) * itemsPerLine) + i - 1], true);
        }
        RefreshPageButtons();
    }

    private void RefreshPageButtons()
    {
        // The arrows are shown only when the scroll setting is below 1, that is, in paged mode.
        previousBtn.gameObject.SetActive(SettingsMng.Instance.CurrentScrollableCollectionIndex < 1);
        nextBtn.gameObject.SetActive(SettingsMng.Instance.CurrentScrollableCollectionIndex < 1);
        if (filteredCards != null)
        {
            previousBtn.interactable = currentTopCardLineIndex > 1;
            // Next is enabled while cards remain past the window. With top row 1, 5 rows and 6 per
            // line it needs more than 30 filtered cards.
            nextBtn.interactable = (currentTopCardLineIndex + displayedLines - 1) * itemsPerLine < filteredCards.Count;
        }
    }
    
    private void RefreshClanSelector() {
        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(currentClan);
        clanNameText.text = currentClan.Name;
    }

    /// <summary>
    /// Until the pool holds a full window, each call creates a widget at the end. After that the
    /// call recycles one: when scrolling up the last widget moves to the front, otherwise the first
    /// moves to the end. List order and sibling order stay the same, so the grid shows them in
    /// sequence.
    /// </summary>
    private void SpawnCard(CardInCollection c, bool scrollUp = false) {
        if (collectionCardsPool.Count < displayedLines * itemsPerLine) {
            CollectionCardHandlerPrefab cardPrefabToRecycle = Instantiate(cardPrefab, cardsLayout.transform, false).GetComponent<CollectionCardHandlerPrefab>();
            collectionCardsPool.Add(cardPrefabToRecycle);
            
            cardPrefabToRecycle.SetCard(c);
            cardPrefabToRecycle.gameObject.SetActive(true);
        } else {
            if (scrollUp) {
                CollectionCardHandlerPrefab cardPrefabToRecycle = collectionCardsPool.Last();
                
                // The widget is deactivated while its card is swapped and reactivated afterwards.
                cardPrefabToRecycle.gameObject.SetActive(false);
                
                collectionCardsPool.RemoveAt(collectionCardsPool.Count-1);
                
                cardPrefabToRecycle.SetCard(c);
                
                collectionCardsPool = collectionCardsPool.Prepend(cardPrefabToRecycle).ToList();

                cardPrefabToRecycle.gameObject.SetActive(true);
                cardPrefabToRecycle.transform.SetAsFirstSibling();
            } else {
                CollectionCardHandlerPrefab cardPrefabToRecycle = collectionCardsPool.First();
                cardPrefabToRecycle.gameObject.SetActive(false);
                
                collectionCardsPool.RemoveAt(0);
                
                cardPrefabToRecycle.SetCard(c);
                
                collectionCardsPool.Add(cardPrefabToRecycle);

                cardPrefabToRecycle.gameObject.SetActive(true);
                cardPrefabToRecycle.transform.SetAsLastSibling();
            }
        }
    }
    
    /// <summary>
    /// Moves toDisable widgets from the front to the end of both the pool and the sibling order,
    /// leaving them hidden.
    /// </summary>
    private void DisableFirstCards(int toDisable) {
        for (int i = 0; i < toDisable; i++) {
            CollectionCardHandlerPrefab cardPrefabToRecycle = collectionCardsPool.First();
            cardPrefabToRecycle.gameObject.SetActive(false);
            
            collectionCardsPool.RemoveAt(0);
            collectionCardsPool.Add(cardPrefabToRecycle);

            cardPrefabToRecycle.transform.SetAsLastSibling();
        }
    }
    
    
    /// <summary>
    /// Hides every pooled widget and resets the window to the top row, with the scroll bar at the
    /// top (normalized 1). The loader stays visible until the next filter callback.
    /// </summary>
    private void ClearCards() {
        cardsLoader.SetActive(true);
        foreach (CollectionCardHandlerPrefab card in collectionCardsPool)
        {
            card.gameObject.SetActive(false);
        }

        currentTopCardLineIndex = 1;
        lastScrollVerticalNormalizedPosition = 1;
        cardsScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Rebuilds the selector list from scratch each time it opens, with one entry per clan. The
    /// current clan is flagged by ID, and choosing an entry switches clan and closes the popup.
    /// </summary>
    private void RefreshClanSelection() {
        filtersZone.SetActive(false);
        clansAndFiltersMotionPopup.Show();
        clanSelectionZone.SetActive(true);
        ClearClanSelection();
        foreach (Clan c in ClansMng.Instance.Clans) {
            GameObject clanSelectorGO = Instantiate(clanSelectorPrefab, clanSelectionLayout, false);
            ClanSelectorPrefab csp = clanSelectorGO.GetComponent<ClanSelectorPrefab>();
            csp.SetClan(c, (clan) => {
                SetCurrentClan(clan);
                HideClanSelection();
            }, currentClan.ID == c.ID);
        }
    }

    /// <summary>
    /// The selector entries are destroyed only after the hide animation ends.
    /// </summary>
    public void HideClanSelection() {
        clansAndFiltersMotionPopup.Hide(() => {
            ClearClanSelection();
            clanSelectionZone.SetActive(false);
        });
    }

    private void ClearClanSelection() {
        foreach (Transform child in clanSelectionLayout) {
            Destroy(child.gameObject);
        }
    }

    private void RefreshFilters() {
        clanSelectionZone.SetActive(false);
        clansAndFiltersMotionPopup.Show();
        filtersZone.SetActive(true);
    }
    
    public void HideFilters() {
        clansAndFiltersMotionPopup.Hide(() => {
            filtersZone.SetActive(false);
        });
    }

    public void OnClickOnClans() {
        RefreshClanSelection();
    }

    /// <summary>
    /// Wraps around: with 4 clans, index 3 goes to 0, and OnPreviousClan takes 0 to 3.
    /// </summary>
    public void OnNextClan() {
        if (currentClanIndex == ClansMng.Instance.Clans.Count - 1) currentClanIndex = 0;
        else currentClanIndex++;
        SetCurrentClan(ClansMng.Instance.Clans[currentClanIndex]);
    }

    public void OnPreviousClan() {
        if (currentClanIndex == 0) currentClanIndex = ClansMng.Instance.Clans.Count - 1;
        else currentClanIndex--;
        SetCurrentClan(ClansMng.Instance.Clans[currentClanIndex]);
    }

    public void OnClickOnFormat() {
        formatsUI.GetComponent<FormatsUI>().Show();
    }

    /// <summary>
    /// activeSelf decides the toggle: an open filters zone is hidden, otherwise it is shown.
    /// </summary>
    public void OnClickOnFilters() {
        if (filtersZone.activeSelf) {
            HideFilters();
        } else {
            RefreshFilters();
        }
    }

    /// <summary>
    /// Slides the deck panel by its height minus 10 units, up when hidden and down when visible; a
    /// 300-unit panel moves 290. The visibility flag flips only when the tween completes.
    /// </summary>
    public void ToggleBottomPanel()
    {
        if (bottomPanelTween != null && bottomPanelTween.IsPlaying()) return;
        
        RectTransform bottomPanelRT = deckbuilderUI.GetComponent<RectTransform>();

        bottomPanelTween = bottomPanelRT.DOAnchorPosY( bottomPanelRT.anchoredPosition.y + (bottomPanelRT.rect.height - 10) * (bottomPanelVisible ? -1 : 1), animationSpeed)
            .SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                bottomPanelVisible = !bottomPanelVisible;
                bottomPanelTween = null;
            });
    }

    public void OnClansBack() {
        HideClanSelection();
    }

    public void OnFiltersBack() {
        HideFilters();
    }

    /// <summary>
    /// Filtering runs again only when the text differs from the previous call.
    /// </summary>
    public void OnSearchByText(string text)
    {
        if (lastSearch.Equals(text)) return;

        lastSearch = text;
        ApplyFiltersAndShowCards();
    }

    public void OnAutoDeck() {
        AutoDeckPopupView.Instance.Show();
    }

    /// <summary>
    /// Opens the rules page with the web login parameters appended, followed by a question
    /// parameter.
    /// </summary>
    public void OnMoreInfos() {
        LinkURL.OpenURL("https://www.cardgame.example/game/rules/"+LinkURL.GetWebLoginParams()+"&question=14");
    }
    
    /// <summary>
    /// Opens the presets list page with the web login parameters appended.
    /// </summary>
    public void OnPresets()
    {
        LinkURL.OpenURL("https://www.cardgame.example/presets/list.php"+LinkURL.GetWebLoginParams());
    }
}

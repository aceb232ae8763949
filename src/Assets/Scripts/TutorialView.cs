/*
 * Runs an on-screen tutorial as a series of lines, each able to show a speech bubble, an NPC
 * portrait, hand cursors at given positions and a Next button. StartTutorial copies the caller's
 * lines and calls ShowNextTutorialLine. That method wipes whatever the previous line displayed,
 * takes the remaining line with the lowest OrderInTutorial, removes it from the pending list and
 * draws it. When nothing is left, the view deactivates itself. A line advances through
 * OnTutorialLineAction, or through Update when the line waits for a screen press. The private
 * Get…Tutorial builders read the current positions of HomeScene view elements and turn them into
 * cursor points, so those views must already be laid out when a builder runs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialView : MonoBehaviour
{
    /// <summary>
    /// Set by the constructor rather than in Awake, so it refers to the most recently constructed
    /// TutorialView.
    /// </summary>
    public static TutorialView Instance;

    /// <summary>
    /// Each NPC has a right-side and a left-side portrait; ShowNPC picks the side from the line's
    /// Position, and ClearTutorial hides all six.
    /// </summary>
    [Header("NPCs")]
    [SerializeField]
    private Image kateNpcRightImg;

    [SerializeField]
    private Image kateNpcLeftImg;
    [SerializeField]
    private Image qubikNpcRightImg;

    [SerializeField]
    private Image qubikNpcLeftImg;
    [SerializeField]
    private Image morphunNpcRightImg;

    [SerializeField]
    private Image morphunNpcLeftImg;

    /// <summary>
    /// One bubble image and text per screen corner; ShowDialog fills only the corner that matches
    /// the line's Position.
    /// </summary>
    [Header("Text bubbles")]
    [SerializeField]
    private Image topRightBubbleImg;

    [SerializeField]
    private TextMeshProUGUI topRightBubbleText;
    [SerializeField]
    private Image bottomRightBubbleImg;

    [SerializeField]
    private TextMeshProUGUI bottomRightBubbleText;
    [SerializeField]
    private Image topLeftBubbleImg;

    [SerializeField]
    private TextMeshProUGUI topLeftBubbleText;
    [SerializeField]
    private Image bottomLeftBubbleImg;

    [SerializeField]
    private TextMeshProUGUI bottomLeftBubbleText;

    /// <summary>
    /// Templates cloned once per cursor position by ShowCursors; the clones are tracked in
    /// objectsToClean, never the prefabs themselves.
    /// </summary>
    [Header("Cursors")]
    [SerializeField]
    private GameObject handCursorPrefab;

    [SerializeField]
    private GameObject handFromUnderCursorPrefab;

    /// <summary>
    /// Shown only for lines whose WaitForAction is NONE; ClearTutorial hides it again before every
    /// line.
    /// </summary>
    [Header("Next button")]
    [SerializeField]
    private GameObject nextBtn;
    private int HOMEVIEW_TUTORIAL_VERSION = 1;
    private int SHOPVIEW_TUTORIAL_VERSION = 1;
    private int PLAYVIEW_TUTORIAL_VERSION = 1;
    private int COLLECTIONVIEW_TUTORIAL_VERSION = 1;
    private int MARKETVIEW_TUTORIAL_VERSION = 1;
    /// <summary>
    /// Lines still waiting to be shown, a private copy that ShowNextTutorialLine drains one entry
    /// per step.
    /// </summary>
    private List<TutorialLine> currentTutorialLines;

    /// <summary>
    /// The line currently on screen; Update and OnTutorialLineAction both read it, and
    /// ResetTutorial sets it back to null.
    /// </summary>
    private TutorialLine currentTutorialLine;

    /// <summary>
    /// Cursor instances spawned for the current line, which ClearTutorial destroys before the next
    /// line is drawn.
    /// </summary>
    private List<GameObject> objectsToClean = new List<GameObject>();

    public TutorialView()
    {
        Instance = this;
    }

    /// <summary>
    /// Polled every frame, but it only acts while the current line waits for START_TOUCHING_SCREEN.
    /// GetMouseButtonDown is true only in the frame the button goes down, so one press advances
    /// exactly one line.
    /// </summary>
    protected void Update()
    {
        if(currentTutorialLine != null && currentTutorialLine.WaitForAction == TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN)
        {
            if (Input.GetMouseButtonDown(0))
            {
                ShowNextTutorialLine();
            }
        }
    }

    /// <summary>
    /// Drops the pending lines and forgets the current one, which stops Update's press check. It
    /// leaves the view active and its visuals on screen. Because StartTutorial made a copy,
    /// clearing the list here does not touch the caller's list.
    /// </summary>
    public void ResetTutorial()
    {
        if (currentTutorialLines != null)
        {
            currentTutorialLines.Clear();
        }
        currentTutorialLine = null;
    }

    /// <summary>
    /// The caller's list is copied so that the Remove calls during playback do not drain it. A null
    /// argument makes the List constructor throw ArgumentNullException. An empty list shows
    /// nothing: ShowNextTutorialLine clears the view and ends at once.
    /// </summary>
    public void StartTutorial(List<TutorialLine> tutorialLines)
    {
        // Activated before the first line is drawn, so the bubble, portrait and cursor objects
        // belong to an active hierarchy and Update starts running.
        gameObject.SetActive(true);
        currentTutorialLines = new List<TutorialLine>(tutorialLines);
        ShowNextTutorialLine();
    }
    /// <summary>
    /// Deactivating also stops Update, so pending screen presses are ignored; currentTutorialLine
    /// keeps pointing at the last line shown.
    /// </summary>
    public void EndTutorial()
    {
        gameObject.SetActive(false);
    }

    private void ShowNextTutorialLine()
    {
        // Clearing first means no bubble, portrait, cursor or Next button from the previous line
        // survives into the next one, including when the tutorial ends.
        ClearTutorial();

        if (currentTutorialLines.Count < 1)
        {
            EndTutorial();
        }
        else
        {
            // OrderBy is stable, so lines sharing an OrderInTutorial value come out in list order.
            // Numbering gaps do no harm: the play tutorial uses 0, 1, 2, 4, 5 and plays them in
            // that order. The remaining list is re-sorted on every step.
            currentTutorialLine = currentTutorialLines.OrderBy(c => c.OrderInTutorial).First();
            // Removing the shown line guarantees the next call picks the next-lowest order, and
            // that the list eventually empties so EndTutorial runs.
            currentTutorialLines.Remove(currentTutorialLine);
            // Each helper reads currentTutorialLine, so the line must be assigned before these
            // calls.
            ShowDialog();
            ShowNPC();
            ShowCursors();
            BindWaitForAction();
            ShowHighlight();
        }
    }
    /// <summary>
    /// A null or empty Dialog skips the bubble entirely. A Position outside the four cases falls
    /// back to the top-right bubble set up by the defaults below.
    /// </summary>
    private void ShowDialog()
    {
        if (currentTutorialLine.Dialog == null || currentTutorialLine.Dialog.Length < 1) return;

        var bubbleImage = topRightBubbleImg;
        var bubbleText = topRightBubbleText;

        switch (currentTutorialLine.Position)
        {
            case TutorialConfig.POSITION.TOP_RIGHT:
                bubbleImage = topRightBubbleImg;
                bubbleText = topRightBubbleText;
                break;
            case TutorialConfig.POSITION.BOTTOM_RIGHT:
                bubbleImage = bottomRightBubbleImg;
                bubbleText = bottomRightBubbleText;
                break;
            case TutorialConfig.POSITION.TOP_LEFT:
                bubbleImage = topLeftBubbleImg;
                bubbleText = topLeftBubbleText;
                break;
            case TutorialConfig.POSITION.BOTTOM_LEFT:
                bubbleImage = bottomLeftBubbleImg;
                bubbleText = bottomLeftBubbleText;
                break;
        }

        // Only the chosen bubble is switched on; the other three stay hidden because ClearTutorial
        // ran just before.
        bubbleImage.gameObject.SetActive(true);
        bubbleText.text = currentTutorialLine.Dialog;
    }

    /// <summary>
    /// Only the left/right half of Position matters here. For example, QUBIK at BOTTOM_LEFT
    /// activates qubikNpcLeftImg, the same portrait as TOP_LEFT. An NPC or Position value not
    /// listed in these switches shows no portrait.
    /// </summary>
    private void ShowNPC()
    {
        if(currentTutorialLine.NPC == TutorialConfig.NPC.NONE)
        {
            return;
        }

        switch (currentTutorialLine.NPC)
        {
            case TutorialConfig.NPC.KATE:
                switch (currentTutorialLine.Position)
                {
                    case TutorialConfig.POSITION.TOP_RIGHT:
                    case TutorialConfig.POSITION.BOTTOM_RIGHT:
                        kateNpcRightImg.gameObject.SetActive(true);
                        break;
                    case TutorialConfig.POSITION.TOP_LEFT:
                    case TutorialConfig.POSITION.BOTTOM_LEFT:
                        kateNpcLeftImg.gameObject.SetActive(true);
                        break;
                }
                break;
            case TutorialConfig.NPC.QUBIK:
                switch (currentTutorialLine.Position)
                {
                    case TutorialConfig.POSITION.TOP_RIGHT:
                    case TutorialConfig.POSITION.BOTTOM_RIGHT:
                        qubikNpcRightImg.gameObject.SetActive(true);
                        break;
                    case TutorialConfig.POSITION.TOP_LEFT:
                    case TutorialConfig.POSITION.BOTTOM_LEFT:
                        qubikNpcLeftImg.gameObject.SetActive(true);
                        break;
                }
                break;
            case TutorialConfig.NPC.MORPHUN:
                switch (currentTutorialLine.Position)
                {
                    case TutorialConfig.POSITION.TOP_RIGHT:
                    case TutorialConfig.POSITION.BOTTOM_RIGHT:
                        morphunNpcRightImg.gameObject.SetActive(true);
                        break;
                    case TutorialConfig.POSITION.TOP_LEFT:
                    case TutorialConfig.POSITION.BOTTOM_LEFT:
                        morphunNpcLeftImg.gameObject.SetActive(true);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Picks the cursor template from the line's Cursor kind and spawns one copy per entry in
    /// CursorPos. An empty CursorPos list shows no cursor even when a kind is set.
    /// </summary>
    private void ShowCursors()
    {
        if(currentTutorialLine.Cursor == TutorialConfig.CURSOR.NONE)
        {
            return;
        }

        GameObject cursor = null;

        switch (currentTutorialLine.Cursor)
        {
            case TutorialConfig.CURSOR.HAND:
                cursor = handCursorPrefab;
                break;
            case TutorialConfig.CURSOR.HAND_FROM_UNDER:
                cursor = handFromUnderCursorPrefab;
                break;
        }

        foreach (Vector2 pos in currentTutorialLine.CursorPos)
        {
            // Parented to this view with worldPositionStays false; the position is then
            // overwritten with the line's point.
            var cursorObj = Instantiate(cursor, transform, false);
            // Moved to the first sibling slot so it is drawn before, and therefore under, the
            // bubbles, portraits and Next button that follow it in the hierarchy.
            cursorObj.transform.SetSiblingIndex(0);
            // The Vector2 converts implicitly to a Vector3 with z = 0.
            cursorObj.transform.position = pos;
            // Recorded so that the next ClearTutorial destroys it; without this, cursors would
            // pile up from line to line.
            objectsToClean.Add(cursorObj);
        }
    }

    /// <summary>
    /// NONE means the player advances by hand, so the Next button appears. For any other wait kind
    /// the button stays hidden, and START_TOUCHING_SCREEN lines advance through Update instead.
    /// </summary>
    private void BindWaitForAction()
    {

        if(currentTutorialLine.WaitForAction == TutorialConfig.WAITFORACTION.NONE)
        {
            nextBtn.SetActive(true);
            return;
        }
    }

    private void ShowHighlight()
    {
        if(currentTutorialLine.Highlight == TutorialConfig.HIGHLIGHT.NONE)
        {
            return;
        }
    }

    /// <summary>
    /// Runs the current line's side effect, then moves on to the next line. The default label
    /// shares the NONE branch, so any unrecognised action simply advances. This method and Update
    /// are the two places in this class that move past a line.
    /// </summary>
    public void OnTutorialLineAction()
    {
        switch(currentTutorialLine.Action)
        {
            default:
            case TutorialConfig.ACTION.NONE:
                ShowNextTutorialLine();
                break;
            // The Discord popup opens only when the home scene exists, its HomeView is active and
            // enabled, and the player is at level 1 or below. A level-2 player just advances. In
            // GetHomeTutorial, only the final news line carries this action.
            case TutorialConfig.ACTION.DISCORD_POPUP:
                if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled && PlayerMng.Instance.Player.LevelNumber <= 1)
                {
                    HomeScene.Instance.HomeView.OnDiscord();
                }
                ShowNextTutorialLine();
                break;
        }
    }

    /// <summary>
    /// Returns the overlay to blank: all six portraits and four bubbles hidden, bubble texts
    /// emptied, spawned cursors destroyed and the Next button hidden. ShowNextTutorialLine relies
    /// on this before drawing each line.
    /// </summary>
    private void ClearTutorial()
    {
        kateNpcRightImg.gameObject.SetActive(false);
        kateNpcLeftImg.gameObject.SetActive(false);
        qubikNpcRightImg.gameObject.SetActive(false);
        qubikNpcLeftImg.gameObject.SetActive(false);
        morphunNpcRightImg.gameObject.SetActive(false);
        morphunNpcLeftImg.gameObject.SetActive(false);
        topRightBubbleImg.gameObject.SetActive(false);
        topRightBubbleText.text = "";
        bottomRightBubbleImg.gameObject.SetActive(false);
        bottomRightBubbleText.text = "";
        topLeftBubbleImg.gameObject.SetActive(false);
        topLeftBubbleText.text = "";
        bottomLeftBubbleImg.gameObject.SetActive(false);
        bottomLeftBubbleText.text = "";
        foreach(var obj in objectsToClean)
        {
            // Unity's Destroy takes effect at the end of the current frame, so the objects vanish
            // after this frame rather than immediately.
            Destroy(obj);
        }
        // A fresh list replaces the old one after the loop, because the old list cannot be
        // modified while the foreach runs over it.
        objectsToClean = new List<GameObject>();
        nextBtn.SetActive(false);
    }

    public void ShowUITutorial(MonoBehaviour uiView)
    {
        return;
    }

    /// <summary>
    /// Builds seven Kate lines, numbered 0 to 6, for the Shop. Cursor points are taken once, when
    /// the method runs, from the ShopView's current layout. They do not follow later layout
    /// changes.
    /// </summary>
    private List<TutorialLine> GetShopTutorial()
    {
        List<TutorialLine> tutorialLines = new List<TutorialLine>();

        // Welcome to the Shop

        tutorialLines.Add(new TutorialLine(0, T._("You're in the Shop. Here, you use Credits, not Valleno."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        // Show you can buy credits

        tutorialLines.Add(new TutorialLine(1, T._("You can get hold of Credits by carrying out Missions or using real money."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.ShopView.CreditsOffersBtn.transform.position) }));


        // Show you can buy packs of cards

        List<Vector2> cardsPackToHighlight = new List<Vector2>();
        // Stays at Vector2.zero if no matching pack is found, so the line-4 cursor would then sit
        // at (0, 0).
        Vector2 multicolorCardPackToHighlight = Vector2.zero;
        // Packs with the first three code names each add their own cursor point. The other two
        // names share one point, so if both are present, whichever comes later among the children
        // wins. string.Equals is ordinal and case-sensitive, so a code name in different casing
        // matches neither group.
        foreach (var cardsPackPrefab in HomeScene.Instance.ShopView.CurrentPackLayout.GetComponentsInChildren<CardsPackPrefab>())
        {
            if(cardsPackPrefab.Pack.CodeName.Equals("armageddon") || cardsPackPrefab.Pack.CodeName.Equals("titanium") || cardsPackPrefab.Pack.CodeName.Equals("elite"))
            {
                cardsPackToHighlight.Add(CameraUI.Instance.WorldToScreenPoint(cardsPackPrefab.transform.position));
            } else if (cardsPackPrefab.Pack.CodeName.Equals("newbloods") || cardsPackPrefab.Pack.CodeName.Equals("multi"))
            {
                multicolorCardPackToHighlight = CameraUI.Instance.WorldToScreenPoint(cardsPackPrefab.transform.position);
            }
        }

        tutorialLines.Add(new TutorialLine(2, T._("These Credits allow you to buy packs, of which there are at least 4 different types."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        // One cursor per pack found in the first group, which can be any number from zero up.
        tutorialLines.Add(new TutorialLine(3, T._("The Elite, Titanium and Armageddon packs contain all of the game's cards (except Crs, Mts and LDs). They're perfect for completing your Collection with 3 to 5 Clans that you choose."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
           TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
           .SetCursorPos(cardsPackToHighlight));

        tutorialLines.Add(new TutorialLine(4, T._("The New Bloods' pack only contains 5 cards but they're among the 40 most recent cards in the game! They're the hardest cards to get hold of as well as the most expensive ones on the Market."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { multicolorCardPackToHighlight }));

        tutorialLines.Add(new TutorialLine(5, T._("4 new cards are released every two weeks, on Friday at 11am."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            );
        tutorialLines.Add(new TutorialLine(6, T._("Finally, there are sometimes promotional packs in the Shop. These may contain an exclusive character not available initially in the other packs or a multitude of prismatic cards!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        return tutorialLines;
    }

    /// <summary>
    /// Builds the Play tutorial from the modes currently laid out in PlayView. The builder keeps
    /// one screen point per mode ID and collects the daily-box buttons that still qualify. Each
    /// ModesConfig ID looked up below must have a ModePrefab in ModesLayout, or the dictionary
    /// indexer throws KeyNotFoundException.
    /// </summary>
    private List<TutorialLine> GetPlayTutorial()
    {
        List<TutorialLine> tutorialLines = new List<TutorialLine>();

        Dictionary<int, Vector2> modeIdsToHighlightByPosition = new Dictionary<int, Vector2>();
        List<Vector2> dailyBoxesToHighlight = new List<Vector2>();
        foreach (var modePrefab in HomeScene.Instance.PlayView.ModesLayout.GetComponentsInChildren<ModePrefab>())
        {
            // If several prefabs share a mode ID, the first one found keeps the spot and later
            // ones are ignored.
            if (!modeIdsToHighlightByPosition.ContainsKey(modePrefab.Mode.ID))
            {
                
                modeIdsToHighlightByPosition.Add(modePrefab.Mode.ID, CameraUI.Instance.WorldToScreenPoint(modePrefab.transform.position));
            }

            // A daily box is pointed at only if it exists, is not yet open and its mode is
            // unlocked for the player. For example, a mode with MinLevel 5 is skipped for a
            // level-3 player.
            if (modePrefab.DailyBox != null && !modePrefab.DailyBox.IsOpen && modePrefab.Mode.MinLevel <= PlayerMng.Instance.Player.LevelNumber)
            {
                var dailyBoxToHighlight = CameraUI.Instance.WorldToScreenPoint(modePrefab.DBButtonGroup.transform.position);
                dailyBoxesToHighlight.Add(dailyBoxToHighlight);
            }
        }

        tutorialLines.Add(new TutorialLine(0, T._("Many fighters await you in Clint City! For your safety, some places are not yet accessible to you. Strengthen your team and learn to defend yourself before challenging them!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        tutorialLines.Add(new TutorialLine(1, T._("First of all, there's Rift, the game's single player, infinite mode."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { modeIdsToHighlightByPosition[ModesConfig.RIFT] }));

        tutorialLines.Add(new TutorialLine(2, T._("Below Rift, you'll find Dojo, which is the game's tutorial. The whole fighting process is explained to you in a practical way, in the form of a fight."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { modeIdsToHighlightByPosition[ModesConfig.TUTORIAL] }));


        // Two cursors on one line, on the Free Fight and Training tiles.
        tutorialLines.Add(new TutorialLine(4, T._("In the middle row, you'll find the unranked PvP modes. The Training mode allows you to gain experience for your cards."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.BOTTOM_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { modeIdsToHighlightByPosition[ModesConfig.FREE_FIGHT], modeIdsToHighlightByPosition[ModesConfig.TRAINING] }));

        tutorialLines.Add(new TutorialLine(5, T._("Finally, on the right, you'll find the game's 3 ranked PvP modes. Tourney mode lasts 1 hour and has 2 formats that alternate with each tournament."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { modeIdsToHighlightByPosition[ModesConfig.TOURNEY] }));

        tutorialLines.Add(new TutorialLine(6, T._("EFC is Urban Rivals' ELO mode and lasts 2 weeks. The points you get will depend on the outcome of the fight, your ELO and your opponent's ELO."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { modeIdsToHighlightByPosition[ModesConfig.EFC] }));

        tutorialLines.Add(new TutorialLine(7, T._("Finally, Survivor mode is a ranked mode based on the number of victories you're able to stack up. The format is also very different, you can play any Deck as long as you have more than 10 cards in it!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { modeIdsToHighlightByPosition[ModesConfig.SURVIVOR] }));

        // If no daily box qualified, this line shows its text with no cursor.
        tutorialLines.Add(new TutorialLine(8, T._("Do you see the buttons with 0/5 inside? These are the Daily Boxes! If you finish 5 fights in a game mode, you unlock it. There are six of them every day. A bonus reward awaits you if you complete all six on the same day!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.BOTTOM_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(dailyBoxesToHighlight));

        return tutorialLines;
    }

    /// <summary>
    /// Builds six Kate lines for the Home screen, with cursors on the HomeView profile, level,
    /// messages, currencies, Shop button and news elements. The last line carries DISCORD_POPUP,
    /// which OnTutorialLineAction handles when the player advances from it.
    /// </summary>
    private List<TutorialLine> GetHomeTutorial()
    {
        List<TutorialLine> tutorialLines = new List<TutorialLine>();
        // Welcome to Home
        tutorialLines.Add(new TutorialLine(0, T._("This is the main screen of the game and where you'll find yourself every time you restart the game."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        // Show avatar
        tutorialLines.Add(new TutorialLine(1, T._("At the top, you'll find your profile. Here, you can change your username, email address, password, biography, etc."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND_FROM_UNDER, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.PlayerAvatarPrefab.AvatarImg.transform.position) }));
        // Show level
        tutorialLines.Add(new TutorialLine(2, T._("Next to it, you'll find your current level and a button to access your messages and notifications."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND_FROM_UNDER, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.PlayerLevel.transform.position + new Vector3(.5f,0f,0f)),
                CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.MessagesBtn.transform.position) }));
        // Show valleno and credits
        tutorialLines.Add(new TutorialLine(3, T._("The 2 currencies of the game are Valleno and credit. Valleno allows you to buy cards from other players on the Market, while credits allow you to buy card packs."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND_FROM_UNDER, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.PlayerValleno.transform.position),
                CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.PlayerCredits.transform.position) }));
        // Show shop button
        tutorialLines.Add(new TutorialLine(4, T._("Packs and credits can be bought in the Shop at the bottom of the list."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.ShopBtn.transform.position) }));

        // Show news
        tutorialLines.Add(new TutorialLine(5, T._("Finally, you'll find all the game news in the box on the right. This will keep you up-to-date with everything that's going on!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.DISCORD_POPUP, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.HomeView.LatestNewsContentText.transform.position) }));

        return tutorialLines;
    }

    /// <summary>
    /// Builds nine lines for the Collection. The builder projects positions through the first
    /// Camera found among CollectionView's children rather than through CameraUI. The card line
    /// points at the "Sprite-InfoBtn" child of the first card. When there are no cards it projects
    /// the far point (99999, 99999), which is meant to put the cursor out of view.
    /// </summary>
    private List<TutorialLine> GetCollectionTutorial()
    {
        List<TutorialLine> tutorialLines = new List<TutorialLine>();

        // Welcome to the Collection
        tutorialLines.Add(new TutorialLine(0, T._("Welcome to the Collection, where you'll find all your cards and much more."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        // Show there's lots of cards
        tutorialLines.Add(new TutorialLine(1, T._("One of the great pillars of Urban Rivals is its Collection with over 2,000 cards to collect from among 33 different Clans!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));
        // Plain text line with no cursor; it moves the dialog along between the intro and the card
        // pointer.
        tutorialLines.Add(new TutorialLine(2, T._("4 new fighters join the city every two weeks. Of course, you don't have to have them all to win fights!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));


        // Show cards with levels shadowed
        tutorialLines.Add(new TutorialLine(3, T._("Most of the cards in your Collection are grayed out: that's because you don't yet own them! However, you can click on the small 'i' to get more information about a particular card, or even buy it from another player."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(
                HomeScene.Instance.CollectionView.CardsLayout.transform.childCount > 0 ? HomeScene.Instance.CollectionView.CardsLayout.transform.GetChild(0).Find("Sprite-InfoBtn").transform.position : new Vector3(99999,99999))}));

        // Show Filters
        tutorialLines.Add(new TutorialLine(4, T._("You can navigate through the Collection using the search bar and filters at the bottom of the screen."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.FiltersUI.FiltersBtn.transform.position),
                HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.FiltersUI.SearchInputField.transform.position)}));

        // Show Clans
        tutorialLines.Add(new TutorialLine(5, T._("These filters only apply to the currently selected clan. You can select another Clan at the top to display other cards."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND_FROM_UNDER, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.ClanNameText.transform.position) }));

        // Show Decks
        tutorialLines.Add(new TutorialLine(6, T._("On the right side of your Collection, you'll see your Decks."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { HomeScene.Instance.CollectionView.DeckbuilderUI.DeckSelectionLayout.childCount > 0 ? HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.DeckbuilderUI.DeckSelectionLayout.GetChild(0).transform.position) : HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.DeckGroup.transform.position) }));

        // Same target as the previous line: the first deck entry, or DeckGroup when the deck list
        // has no children.
        tutorialLines.Add(new TutorialLine(7, T._("In order, you can edit or delete a Deck. On the right, you'll find its name as well as the number of cards and stars in the Deck"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2>() { HomeScene.Instance.CollectionView.DeckbuilderUI.DeckSelectionLayout.childCount > 0 ? HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.DeckbuilderUI.DeckSelectionLayout.GetChild(0).transform.position) : HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.DeckGroup.transform.position) }));

        // Final Collection line with no cursor, so the view shows only Kate and the bubble.
        tutorialLines.Add(new TutorialLine(8, T._("In Deck building mode, you can simply click on a card from your Collection to add it to your Deck, or click on a card from your Deck to remove it. If you need to review the stats and abilities of a card, long press it!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));


        return tutorialLines;
    }

    private List<TutorialLine> GetMarketTutorial()
    {
        List<TutorialLine> tutorialLines = new List<TutorialLine>();

        // Welcome to the Market
        tutorialLines.Add(new TutorialLine(0, T._("Here we are! This is the busiest place in Clint City, the Market. Are you looking for a card? You're bound to find it here!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));


        // Price explanation
        tutorialLines.Add(new TutorialLine(1, T._("On the Market, it's the players who dictate the law: prices are based on the law of supply and demand, which explains why some cards are very expensive."),
            TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));


        // Clans, filters
        tutorialLines.Add(new TutorialLine(2, T._("By default, the cards are sorted by Clan and in order of increasing price. You can choose another Clan at the top and change the sorting filters at the bottom."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND_FROM_UNDER, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> {
                HomeScene.Instance.MarketView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.MarketView.ClanNameText.transform.position),
                HomeScene.Instance.MarketView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.MarketView.FiltersUI.FiltersBtn.transform.position)
            }));
        // The search field belongs to the same FiltersUI as the filters button used by the
        // previous line.
        tutorialLines.Add(new TutorialLine(3, T._("There's also a search bar if you have a particular character or ability in mind."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_LEFT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE)
            .SetCursorPos(new List<Vector2> { HomeScene.Instance.MarketView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.MarketView.FiltersUI.SearchInputField.transform.position) }));

        // How to buy
        tutorialLines.Add(new TutorialLine(4, T._("To make a purchase, it couldn't be easier: click on a card and on the right, you'll see the different deals available, based on the card's levels. By clicking on the one that suits you, you'll confirm your purchase!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        // How to sell
        tutorialLines.Add(new TutorialLine(5, T._("You can also sell cards by going to your cards page, in the 'Owned' tab. You can sell them to everyone, to a particular player, or to Kate. Kate buys them back from you immediately, but for 50 Valleno!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT,
            TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        return tutorialLines;
    }
}

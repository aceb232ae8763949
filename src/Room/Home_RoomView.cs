/*
 * Drives the room screen shown before a match, filling it according to the room's battle rule.
 * Init stores the room and runs the setup in order: InitRoomButtons picks the visible buttons,
 * SetRoomInfos fills the header and daily box, and DisplayRoom animates the panels, joins the room
 * and opens the first tab. Deck loading finishes later and sets IsDeckCompatible, which OnFight
 * checks. The players, missions, ranking and decks tabs share currentInfoDisplayed to skip
 * redundant reloads. A coroutine syncs the player list every ten seconds until OnDisable stops it
 * and clears the lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;

/// <summary>
/// Every public On* method is a UI entry point, and every one of them reads room, so Init must run
/// before any of them.
/// </summary>
public class RoomView : MonoBehaviour {


    /// <summary>
    /// Shown at the end of Init and hidden at the end of OnBack, so it frames the whole lifetime of
    /// one room visit.
    /// </summary>
    [SerializeField]
    private MotionPopup motionPopup;

    [Header("Elements")]
    [SerializeField]
    private Image roomLogoImg;
    [SerializeField]
    private Image characterImg;
    [SerializeField]
    private GameObject playerListLoader;
    [SerializeField]
    private RectTransform scrollViewPlayersList;
    [SerializeField]
    private GameObject efcSpecialZone;
    [SerializeField]
    private TextMeshProUGUI infos1Text;
    [SerializeField]
    private TextMeshProUGUI infos2Text;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private TextMeshProUGUI modeInfos;
    [SerializeField]
    private HorizontalLayoutGroup efcLayoutGroup;
    [SerializeField]
    private Image efcRankImg;
    [SerializeField]
    private TextMeshProUGUI efcRankTxt;
    [SerializeField]
    private GameObject efcVoteBtn;




    [Header("Buttons")]
    [SerializeField]
    private TextMeshProUGUI playersBtn;
	[SerializeField]
    private TextMeshProUGUI missionsBtn;
    [SerializeField]
    private TextMeshProUGUI rulesBtn;
	[SerializeField]
    private TextMeshProUGUI decksBtn;
    [SerializeField]
    private TextMeshProUGUI rankingBtn;
    [SerializeField]
    private GameObject myTeamBtn;
    [SerializeField]
    private GameObject randomTeamBtn;
    [SerializeField]
    private GameObject teamWithAIBtn;
    [SerializeField]
    private GameObject teamBattleRankingBtn;
    [SerializeField]
    private GameObject fightBtn;
    [SerializeField]
    private Color selectedBtnColor;
    [SerializeField]
    private GameObject playersArrow;
    [SerializeField]
    private GameObject missionsArrow;
    [SerializeField]
    private GameObject rankingArrow;
    [SerializeField]
    private GameObject decksArrow;
    [SerializeField]
    private GameObject autoDeckBtn;
    [SerializeField]
    private GameObject newDeckBtn;

    /// <summary>
    /// Indexed directly by the player's EFC league number in SetRoomInfos, so it needs one sprite
    /// per league value the player can have.
    /// </summary>
    [Header("Resources")]
    [SerializeField]
    private Sprite[] efcSprites;

    [Header("Layouts")]
    [SerializeField]
	private Transform playersInRoomLayout;
    [SerializeField]
    private Transform missionsLayout;

    [Header("Prefabs")]
    [SerializeField]
	private GameObject playerInRoomPrefab;
    [SerializeField]
    private GameObject npcInRoomPrefab;
    [SerializeField]
    private GameObject missionPrefab;

    [Header("Groups")]
    [SerializeField]
    private GameObject baseGroup;
    [SerializeField]
    private GameObject playersGroup;
    [SerializeField]
    private GameObject missionsGroup;
    [SerializeField]
    private GameObject rankingGroup;
    [SerializeField]
    private GameObject decksGroup;

    [Header("Ranking")]
    [SerializeField]
    private GameObject rankingLoader;
    [SerializeField]
    private Transform rankingLayout;
    [SerializeField]
    private GameObject rankingLinePrefab;
    [SerializeField]
    private TextMeshProUGUI playerRankText;
    [SerializeField]
    private TextMeshProUGUI playerRankingPointsText;

    [Header("Decks")]
    [SerializeField]
    private Transform decksLayout;
    [SerializeField]
    private GameObject deckLinePrefab;
    [SerializeField]
    private TextMeshProUGUI deckFormatText;

    [Header("Materials")]
    [SerializeField]
    private Material grayMat;
    [Header("DailyBox")]
    [SerializeField]
    private GameObject dbButtonGroup;
    [SerializeField]
    private Image dbGauge;
    [SerializeField]
    private TextMeshProUGUI dbAdvancement;
    [SerializeField]
    private GameObject dbRewardShine;
    [SerializeField]
    private Image dbRewardImg;
    [SerializeField]
    private TextMeshProUGUI dbNextCountdown;

    public Transform PlayersInRoomLayout {
        get { return playersInRoomLayout; }
    }
    /// <summary>
    /// Exposed so other code can reach the daily box button group that RefreshDailyBox shows, hides
    /// and locks.
    /// </summary>
    public GameObject DBButtonGroup {
        get { return dbButtonGroup; }
    }

    /// <summary>
    /// One-shot callback: ShowPlayers invokes it about 0.1 s after building the list and then
    /// clears it, so each assignment fires at most once.
    /// </summary>
    private Action onRoomDisplayed;
    public Action OnRoomDisplayed {
        set { onRoomDisplayed = value; }
    }

    /// <summary>
    /// Set by Init and read by nearly every method here to branch on IDBattleRule.
    /// </summary>
    private Room room;
    public Room Room {
        get { return room; }
    }

    /// <summary>
    /// Filled by RefreshDailyBox from the battle rules manager; null means the mode has no daily
    /// box, and OnDailyBox then does nothing.
    /// </summary>
    private DailyBox dailyBox;
    public DailyBox DailyBox {
        get { return dailyBox; }
    }


    /// <summary>
    /// Only ever declared here; the format shown and passed on comes from room.DeckFormat and
    /// room.IDDeckFormat instead.
    /// </summary>
    private DeckFormat currentRoomDeckFormat;
    /// <summary>
    /// Null until the deck request succeeds, and set back to null when it fails; DisplayDecks shows
    /// an empty decks panel in that case.
    /// </summary>
    private List<Deck> decks;
    /// <summary>
    /// Name of the tab now shown ("players", "missions", "ranking" or "decks"); tab handlers
    /// compare against it to skip reloads, and OnDisable empties it so the next visit reloads.
    /// </summary>
    private string currentInfoDisplayed = "";
    /// <summary>
    /// Gates OnFight; the setter also greys the fight button, so assign through IsDeckCompatible
    /// rather than this field.
    /// </summary>
    private bool isDeckCompatible;
    public bool IsDeckCompatible {
        get { return isDeckCompatible; }
        set {
            isDeckCompatible = value;
            // A null material lets the Image fall back to its default look; false swaps in the
            // shared grayscale material as a visual lock.
            fightBtn.GetComponent<Image>().material = (isDeckCompatible ? null : CommonAssetsMng.Instance.GrayscaleMaterial);
        }
    }

    //=========================================================
    //										QUICK ACTIONS
    //=========================================================

    #region Quick actions

    protected void OnEnable() {
        // The EFC room gets its own music; every other mode keeps the home loop, passing an extra
        // true flag that EFC does not.
        if (room.IDBattleRule == ModesConfig.EFC) SoundMng.Instance.PlayMusic("music_efcroom", true);
        else SoundMng.Instance.PlayMusic("music_home_loop", true, true);
    }

    protected void OnDisable() {
        // Pairs with the subscription added in SetRoomInfos for tourney rooms; without this the
        // timer callback would keep updating a hidden view.
        TourneyMng.Instance.OnTournamentPeriodDecreased -= RefreshTourneyTimer;
        // Stops the ten-second player sync started in DisplayRoom; the coroutine also checks
        // isActiveAndEnabled, but stopping it here ends it at once.
        Coroutines.SecureStop(ref refreshPlayersCr);
        // Reset so that OnPlayers or OnDecks on the next visit do not think their tab is already
        // shown.
        currentInfoDisplayed = "";

        // Only EFC music is stopped; other modes leave the home loop playing, as it is the music
        // outside rooms too.
        if (room.IDBattleRule == ModesConfig.EFC) SoundMng.Instance.StopMusic();

        // Clears players
        ClearPlayers();

        // Clears decks
        ClearDecks();
    }

    #endregion

    /// <summary>
    /// Initializes the view.
    /// </summary>
    /// <param name="r">R.</param>
	public void Init(Room r) {
        // Entry point for each room visit; other methods assume room is set. After the synchronous
        // setup, a deck request runs in the background, and its callbacks later decide the fight
        // button's lock state.
        room = r;

        motionPopup.Show();
        // Resets the list's top offset, which InitEFCSpecials may have pushed to -200 on an
        // earlier EFC visit.
        scrollViewPlayersList.offsetMax = new Vector2(scrollViewPlayersList.offsetMin.x, 0);

        // Hidden by default here and shown again only by InitEFCSpecials, so reuse of the view
        // across rooms starts clean.
        efcSpecialZone.SetActive(false);

        // The order matters: buttons first, then header text, then DisplayRoom, which starts
        // joining the room and opens the first tab.
        InitRoomButtons();
        SetRoomInfos();
        DisplayRoom();



        // Runs after DisplayRoom, so the -200 offset it applies overrides the reset done a few
        // lines above.
        if (room.IDBattleRule == ModesConfig.EFC) InitEFCSpecials();

        // Rift rooms skip deck loading entirely and can always fight; their panel shows the
        // ranking instead of decks.
        if (room.IDBattleRule == ModesConfig.RIFT) {
            IsDeckCompatible = true;
            return;
        }

        // Locks the fight button until the asynchronous deck request below says a deck is
        // selected.
        IsDeckCompatible = false;

        // Gets decks
        CollectionHandler.GetDecks(gameObject, (List<Deck> d) => {
            decks = d;
            // The auto-deck shortcut is hidden for Rift, Tutorial, Events and Coliseum rooms and
            // shown for the rest.
            autoDeckBtn.SetActive(room.IDBattleRule != ModesConfig.RIFT
                                  && room.IDBattleRule != ModesConfig.TUTORIAL
                                  && room.IDBattleRule != ModesConfig.EVENTS
                                  && room.IDBattleRule != ModesConfig.COLISEUM);
            // With no decks the auto-deck button moves down to y 50 next to the new-deck button;
            // with decks it sits at y 420.
            autoDeckBtn.GetComponent<RectTransform>().anchoredPosition = (decks == null || decks.Count < 1 ? new Vector2(0, 50) : new Vector2(0, 420));
            newDeckBtn.SetActive(decks == null || decks.Count < 1);



            // Fighting is allowed only when one of the returned decks is flagged as current; an
            // empty list leaves the button locked.
            bool isOneDeckSelected = false;
            foreach (Deck d2 in decks) {
                if (d2.IsCurrent) isOneDeckSelected = true;
            }
            IsDeckCompatible = isOneDeckSelected;

        }, () => {
            // Failure path: with decks null the auto-deck button always lands at y 50 and the
            // new-deck button is shown.
            decks = null;
            autoDeckBtn.SetActive(room.IDBattleRule != ModesConfig.RIFT
                                  && room.IDBattleRule != ModesConfig.TUTORIAL
                                  && room.IDBattleRule != ModesConfig.EVENTS
                                  && room.IDBattleRule != ModesConfig.COLISEUM);
            autoDeckBtn.GetComponent<RectTransform>().anchoredPosition = (decks == null || decks.Count < 1 ? new Vector2(0, 50) : new Vector2(0, 420));
            newDeckBtn.SetActive(decks == null || decks.Count < 1);
            // After a failed deck load only tutorial rooms stay playable, since they do not need a
            // player deck.
            IsDeckCompatible = room.IDBattleRule == ModesConfig.TUTORIAL;
        }, room.IDDeckFormat);
    }

    /// <summary>
    /// Closes the room's view.
    /// </summary>
	public void OnBack() {
        // Rift rooms are never joined in DisplayRoom, so only other modes need to leave the
        // server-side room.
        if (room.IDBattleRule != ModesConfig.RIFT) RoomsHandler.LeaveRoom();

        // Cancels running open animations first, so they do not fight the closing tweens that
        // follow.
        LeanTween.cancel(baseGroup);
        LeanTween.cancel(playersGroup);
        LeanTween.cancel(missionsGroup);
        LeanTween.cancel(rankingGroup);
        LeanTween.cancel(decksGroup);

        // Side panels shrink horizontally in 0.1 s; the base group then shrinks to zero after a
        // 0.1 s delay, so it closes after them.
        LeanTween.scaleX(playersGroup, 0, 0.1f);
        LeanTween.scaleX(missionsGroup, 0, 0.1f);
        LeanTween.scaleX(rankingGroup, 0, 0.1f);
        LeanTween.scaleX(decksGroup, 0, 0.1f);
        LeanTween.scale(baseGroup, Vector3.zero, 0.15f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f);

        motionPopup.Hide();
    }

    /// <summary>
    /// Fight button action.
    /// </summary>
	public void OnFight() {
        // IsDeckCompatible is false until a current deck is confirmed, so this also blocks
        // fighting while decks are still loading.
        if (!isDeckCompatible) {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Your deck is not compatible with this room's format"));
            return;
        }

        // Rift fights go through the play view's Rift flow instead of matchmaking, and the room
        // view closes itself.
        if (room.IDBattleRule == ModesConfig.RIFT) {
            HomeScene.Instance.PlayView.OnRift();
            OnBack();
            return;
        }

        SoundMng.Instance.PlaySFX("button_play");
        // Matchmaking is keyed by the room's battle rule ID, not by the room ID.
        MatchmakingMng.Instance.StartMatchmaking(room.IDBattleRule);
    }

    /// <summary>
    /// Makes room for the EFC zone by pulling the players list's top edge down by 200 units.
    /// </summary>
    private void InitEFCSpecials() {
        scrollViewPlayersList.offsetMax = new Vector2(scrollViewPlayersList.offsetMin.x, -200);
        efcSpecialZone.SetActive(true);
    }

    /// <summary>
    /// Offers the possibilty to see more infos about the room in a browser.
    /// </summary>
	public void OnMoreRoomInfos() {
        // The mode's display name is lowercased and stripped of spaces, so a name like "Team
        // Draft" becomes "teamdraft" in the query string.
        string url = "https://www.cardgame.example/game/gamemodes/" + LinkURL.GetWebLoginParams() + "&gamemode="
                     + BattleRulesMng.Instance.GetBattleRule(room.IDBattleRule).GetDisplayName().ToLower().Replace(" ", "" /* No space for URL */);
        LinkURL.OpenURL(url);
    }

    /// <summary>
    /// Initialize the room buttons.
    /// </summary>
    private void InitRoomButtons() {
        // Enabled first because only Tutorial and Team Draft turn it off again below.
        fightBtn.SetActive(true);

        // Disables all possibilities at first
        myTeamBtn.gameObject.SetActive(false);
        // These team options are reset to hidden for every room; only the Team Draft branch turns
        // them back on.
        randomTeamBtn.gameObject.SetActive(false);
        teamWithAIBtn.gameObject.SetActive(false);
        teamBattleRankingBtn.SetActive(false);
        efcVoteBtn.SetActive(false);

        // Each mode branch sets all five tab buttons explicitly and returns; a battle rule
        // matching none falls through to the default set at the end.
        if (room.IDBattleRule == ModesConfig.RIFT) {
            playersBtn.gameObject.SetActive(false);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(false);
            rankingBtn.gameObject.SetActive(true);
            return;
        }
        if (room.IDBattleRule == ModesConfig.TUTORIAL) {
            playersBtn.gameObject.SetActive(false);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(false);
            rankingBtn.gameObject.SetActive(false);
            fightBtn.SetActive(false);

            return;
        }

        if (room.IDBattleRule == ModesConfig.TRAINING) {
            playersBtn.gameObject.SetActive(false);
            missionsBtn.gameObject.SetActive(true);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(true);
            rankingBtn.gameObject.SetActive(false);

            return; // Missions only
        }

        if (room.IDBattleRule == ModesConfig.TOURNEY) {
            playersBtn.gameObject.SetActive(true);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(true);
            rankingBtn.gameObject.SetActive(true);

            return;
        }

        if (room.IDBattleRule == ModesConfig.EFC) {
            playersBtn.gameObject.SetActive(true);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(true);
            rankingBtn.gameObject.SetActive(true);

            // Player data older than 600 timestamp units is reloaded before the vote button is
            // decided; otherwise the cached vote flag is used at once.
            if (PlayerMng.Instance.LastPlayerFullRefreshTimestamp < AcuteUtils.Timestamp - 600) //10 minutes
            {
                // The button stays hidden until the reload callback runs, and this branch returns
                // without waiting for it.
                PlayerMng.Instance.LoadPlayer(this.gameObject, delegate {
                    efcVoteBtn.SetActive(PlayerMng.Instance.HasEFCVotes);
                }, true);
                return;
            }
            efcVoteBtn.SetActive(PlayerMng.Instance.HasEFCVotes);

            return; // EFC info
        }

        // Team Draft replaces all tabs and the fight button with its own team buttons; matchmaking
        // then starts from OnRandomTeam or the team flows.
        if (room.IDBattleRule == ModesConfig.TEAM_DRAFT) {
            playersBtn.gameObject.SetActive(false);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(false);
            rankingBtn.gameObject.SetActive(false);
            myTeamBtn.gameObject.SetActive(true);
            randomTeamBtn.gameObject.SetActive(true);
            teamWithAIBtn.gameObject.SetActive(true);
            teamBattleRankingBtn.SetActive(true);
            fightBtn.SetActive(false);

            return; // Team Draft special options
        }

        if (room.IDBattleRule == ModesConfig.SURVIVOR) {
            playersBtn.gameObject.SetActive(true);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(true);
            rankingBtn.gameObject.SetActive(true);

            return; // Survivor
        }

        if (room.IDBattleRule == ModesConfig.FREE_FIGHT) {
            playersBtn.gameObject.SetActive(true);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(true);
            rankingBtn.gameObject.SetActive(true);

            return; // FREE_FIGHT
        }

        if (room.IDBattleRule == ModesConfig.EVENTS) {
            playersBtn.gameObject.SetActive(false);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(false);
            decksBtn.gameObject.SetActive(false);
            rankingBtn.gameObject.SetActive(false);

            return; // EVENTS
        }

        if (room.IDBattleRule == ModesConfig.COLISEUM) {
            playersBtn.gameObject.SetActive(true);
            missionsBtn.gameObject.SetActive(false);
            rulesBtn.gameObject.SetActive(true);
            decksBtn.gameObject.SetActive(true);
            rankingBtn.gameObject.SetActive(true);

            return; // COLISEUM
        }

        // Default for any battle rule not listed above: players, decks and ranking tabs.
        playersBtn.gameObject.SetActive(true);
        missionsBtn.gameObject.SetActive(false);
        rulesBtn.gameObject.SetActive(false);
        decksBtn.gameObject.SetActive(true);
        rankingBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the room infos in the header based on which room we're entering.
    /// </summary>
    public void SetRoomInfos() {
        // Looks up the battle rule for the room; the branches below use both room.IDBattleRule and
        // mode.ID to pick the mode.
        BattleRule mode = BattleRulesMng.Instance.GetBattleRule(room.IDBattleRule);


        ShowCharacter(mode);

        // The room description goes through X_Start, which is used here for raw text, while fixed
        // labels below go through T_Start.
        descriptionText.GetComponent<Translatable>().X_Start(room.Description).Translate();
        // Clears the mode info line first; only some branches below write into it, so other modes
        // show it empty.
        modeInfos.GetComponent<Translatable>().X_Start("").Translate();
        if (room.IDBattleRule == ModesConfig.FREE_FIGHT)
            infos2Text.GetComponent<Translatable>().T_Start("Free PvP").Translate();
        else if (room.IDBattleRule == ModesConfig.TRAINING)
            infos2Text.GetComponent<Translatable>().T_Start("Free PvE").Translate();
        else if (room.IDBattleRule == ModesConfig.EFC) {
            infos2Text.GetComponent<Translatable>().T_Start("PvP").Translate();
            // EFC players with mode data get their league name; those without data but with enough
            // level are shown league 0's name. The sprite always comes from the player's own
            // EFCleague index.
            if (mode.PlayerData != null) {
                efcRankImg.sprite = efcSprites[PlayerMng.Instance.Player.EFCleague];
                efcRankTxt.GetComponent<Translatable>().X_Start(ModesConfig.GetEFCLeagueName(mode.PlayerData.League)).Translate();
            } else if (mode.MinLevel <= PlayerMng.Instance.Player.LevelNumber) {
                efcRankImg.sprite = efcSprites[PlayerMng.Instance.Player.EFCleague];
                efcRankTxt.GetComponent<Translatable>().X_Start(ModesConfig.GetEFCLeagueName(0)).Translate();
            }
        }
        else if (room.IDBattleRule == ModesConfig.TEAM_DRAFT)
            infos2Text.GetComponent<Translatable>().T_Start("2v2 ELO Format").Translate();
        else if (mode.ID == ModesConfig.SURVIVOR) {
            infos2Text.GetComponent<Translatable>().T_Start("T3 PvP").Translate();
            // The win count appears only when above zero, e.g. a score of 7 shows "7" followed by
            // a smaller "Wins".
            if (mode.PlayerData != null) {
                if (mode.PlayerData.Score > 0)
                    modeInfos.GetComponent<Translatable>().X_Start(mode.PlayerData.Score.ToString() + " <size=32> ").T_Add("Wins").X_Add("</size>").Translate();
                else
                    modeInfos.GetComponent<Translatable>().X_Start("").Translate();
            }

        } else if (mode.ID == ModesConfig.EVENTS) {
            infos2Text.GetComponent<Translatable>().T_Start("Custom PvP").Translate();
            if (mode.PlayerData != null) {
                if (mode.PlayerData.NbEvents > 0)
                    modeInfos.GetComponent<Translatable>().X_Start(mode.PlayerData.NbEvents.ToString() + "<size=32> ").T_Add("active events").X_Add("</size>").Translate();
                else
                    modeInfos.GetComponent<Translatable>().X_Start("").Translate();
            }
        } else if (mode.ID == ModesConfig.TUTORIAL) {
            infos2Text.GetComponent<Translatable>().T_Start("Tutorial").Translate();
            if (mode.PlayerData != null) {
                // Shows tutorial progress as done over total with smaller font, e.g. 3 done of 5
                // gives "3/5 completed".
                modeInfos.GetComponent<Translatable>().X_Start(
                    mode.PlayerData.NbTutorialsDone.ToString()
                    + "<size=36>/" + mode.PlayerData.TotalTutorials.ToString() + "</size><size=24> "
                ).T_Add("completed")
                .X_Add("</size>").
                Translate();
            }
        } else if (mode.ID == ModesConfig.TOURNEY) {
            infos2Text.GetComponent<Translatable>().T_Start("PvP").Translate();
            // The tourney timer is shown and subscribed to only when the player meets the minimum
            // level; OnDisable removes the subscription.
            if (mode.MinLevel <= PlayerMng.Instance.Player.LevelNumber) {
                RefreshTourneyTimer();
                TourneyMng.Instance.OnTournamentPeriodDecreased += RefreshTourneyTimer;
            }
        } else if (mode.ID == ModesConfig.COLISEUM) {
            infos2Text.GetComponent<Translatable>().T_Start("Custom").Translate();
        } else if (mode.ID == ModesConfig.RIFT) {
            // Rift is the one branch that writes the text directly instead of through the
            // Translatable component.
            infos2Text.text = T._("Alternative Gameplay");
        }

        // Every mode's first info line shows its minimum level, e.g. a minimum of 10 reads "Level
        // 10+".
        infos1Text.GetComponent<Translatable>().T_Start("Level").X_Add(" " + mode.MinLevel.ToString() + "+").Translate();

        // Runs last, once the header is filled; it is also public so the daily box can be redrawn
        // on its own after it is opened.
        RefreshDailyBox();
    }

    /// <summary>
    /// Shows the mode's character.
    /// </summary>
    /// <param name="mode">Mode.</param>
    void ShowCharacter(BattleRule mode) {
        // The sprite comes from the mode; the scale below mirrors or enlarges it per mode.
        characterImg.sprite = BattleRulesMng.Instance.GetBattleRuleCharacter(mode.ID);

        // A negative X scale flips the character horizontally, as for Training, Survivor, Events
        // and Tutorial; values above 1 enlarge it.
        if (mode.ID == ModesConfig.FREE_FIGHT) characterImg.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        else if (mode.ID == ModesConfig.TRAINING) characterImg.transform.localScale = new Vector3(-1, 1, 1);
        else if (mode.ID == ModesConfig.EFC) characterImg.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        else if (mode.ID == ModesConfig.SURVIVOR) characterImg.transform.localScale = new Vector3(-1, 1, 1);
        else if (mode.ID == ModesConfig.EVENTS) characterImg.transform.localScale = new Vector3(-1, 1, 1);
        else if (mode.ID == ModesConfig.TUTORIAL) characterImg.transform.localScale = new Vector3(-1.25f, 1.25f, 1.25f);
        else if (mode.ID == ModesConfig.TOURNEY) characterImg.transform.localScale = new Vector3(1.10f, 1.10f, 1.10f);
        else if (mode.ID == ModesConfig.RIFT) characterImg.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        else characterImg.transform.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Called once from SetRoomInfos and then on each OnTournamentPeriodDecreased event, so the
    /// countdown stays current while the view is open.
    /// </summary>
    private void RefreshTourneyTimer() {
        // While a tourney runs the text turns yellow, bounces and counts down to its end;
        // otherwise it is white, still and counts down to the next one.
        if (TourneyMng.Instance.IsTourneyRunning()) {
            modeInfos.color = Color.yellow;
            modeInfos.GetComponent<Translatable>().T_Start("Ongoing tournament").X_Add("\n<size=24>").T_Add("Ends in").X_Add(" " + TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetCurrentTournamentPeriodInSecondsFromNow())).Translate();
            modeInfos.GetComponent<BounceThis>().enabled = true;
        } else {
            modeInfos.color = Color.white;
            modeInfos.GetComponent<Translatable>().T_Start("Next tourney in").X_Add("\n" + TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetNextTournamentPeriodInSecondsFromNow())).Translate();
            modeInfos.GetComponent<BounceThis>().enabled = false;
        }
    }

    /// <summary>
    /// Refreshs the daily box.
    /// </summary>
    public void RefreshDailyBox() {
        // Returns early without touching the button group, so it keeps whatever state it had
        // before.
        BattleRule mode = BattleRulesMng.Instance.GetBattleRule(room.IDBattleRule);

        // For tuto, we wait for 5 done tutorials otherwise we dont show the DB
        if (mode.ID != ModesConfig.TUTORIAL && mode.ID != ModesConfig.TRAINING && !BattleRulesMng.Instance.HasDoneFiveTutorials())
            return;

        // Don't show DB if we don't have the rights
        if (mode.MinLevel > PlayerMng.Instance.Player.LevelNumber)
            return;

        // Re-enables the button, which OnDailyBox locks while an open request is pending.
        dbButtonGroup.GetComponent<Button>().interactable = true;
        dailyBox = BattleRulesMng.Instance.GetDailyBoxForMode(mode.ID);
        if (dailyBox != null) {
            dbButtonGroup.SetActive(true);
            // Three states: already opened (countdown to the next box), enough fights (reward and
            // shine shown) or in progress (gauge and counter).
            if (dailyBox.IsOpen) {
                dbGauge.fillAmount = 0;
                dbAdvancement.gameObject.SetActive(false);
                dbRewardShine.SetActive(false);
                dbRewardImg.gameObject.SetActive(false);
                dbNextCountdown.gameObject.SetActive(true);
                dbNextCountdown.text = TextUtils.GetTimerTextFromSecondsLeft(dailyBox.NextIn, false, 16);
            } else if (dailyBox.NbFights >= dailyBox.TotalFights) {
                dbGauge.fillAmount = 1;
                dbAdvancement.gameObject.SetActive(false);
                dbRewardShine.SetActive(true);
                dbRewardImg.gameObject.SetActive(true);
                dbNextCountdown.gameObject.SetActive(false);
            } else {
                // Float division gives the fill ratio, e.g. 3 of 5 fights fills the gauge to 0.6
                // and the counter reads "3/5".
                dbGauge.fillAmount = (float)dailyBox.NbFights / (float)dailyBox.TotalFights;
                dbAdvancement.gameObject.SetActive(true);
                dbAdvancement.text = dailyBox.NbFights.ToString() + "<size=32>/" + dailyBox.TotalFights.ToString() + "</size>";
                dbRewardShine.SetActive(false);
                dbRewardImg.gameObject.SetActive(false);
                dbNextCountdown.gameObject.SetActive(false);
            }
        } else dbButtonGroup.SetActive(false);
    }

    /// <summary>
    /// Clicking on the DB button
    /// </summary>
    public void OnDailyBox() {
        if (dailyBox == null) return;

        // Covers the two cases where the box cannot be opened, each with a popup instead of a
        // request.
        if (dailyBox.IsOpen) {
            GenericPopupView.Instance.Show(T._("Next Daily Box"), T._("You already opened this Daily Box today! New Daily Box available in {0}", TextUtils.GetTimerTextFromSecondsLeft(dailyBox.NextIn, true)));
            return;
        }

        if (dailyBox.NbFights < dailyBox.TotalFights) {
            // The count shown is the remaining fights, e.g. 5 needed with 3 played asks for 2
            // more.
            GenericPopupView.Instance.Show(T._("Play to unlock"), T._("You have to play {0} more fights to unlock this Daily Box!", dailyBox.TotalFights - dailyBox.NbFights));
            return;
        }

        // Locked to stop repeated opens while the request runs; success redraws the box, which
        // unlocks it again, and failure unlocks it directly.
        dbButtonGroup.GetComponent<Button>().interactable = false;
        BattleRulesMng.Instance.OpenDailyBox(dailyBox.ID, () => {
            RefreshDailyBox();
        }, () => {
            dbButtonGroup.GetComponent<Button>().interactable = true;
        });
    }

    /// <summary>
    /// Display the current room.
    /// </summary>
    public void DisplayRoom() {
        // Stops any tweens still running from a previous open or close before resetting scales.
        LeanTween.cancel(baseGroup);
        LeanTween.cancel(playersGroup);
        LeanTween.cancel(missionsGroup);
        LeanTween.cancel(rankingGroup);
        LeanTween.cancel(decksGroup);

        // The base panel pops from zero to full size in 0.33 s; each side panel starts flattened
        // on X and only the one used by this mode grows, 0.33 s later.
        baseGroup.transform.localScale = new Vector3(0, 0, 0);
        LeanTween.scale(baseGroup, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);

        missionsGroup.transform.localScale = new Vector3(0, 1, 1);
        if (room.IDBattleRule == ModesConfig.TRAINING)
            LeanTween.scaleX(missionsGroup, 1, 0.33f).setEase(LeanTweenType.easeOutBack).setDelay(0.33f);

        playersGroup.transform.localScale = new Vector3(0, 1, 1);
        if (room.IDBattleRule != ModesConfig.RIFT && room.IDBattleRule != ModesConfig.TRAINING)
            LeanTween.scaleX(playersGroup, 1, 0.33f).setEase(LeanTweenType.easeOutBack).setDelay(0.33f);

        rankingGroup.transform.localScale = new Vector3(0, 1, 1);
        if (room.IDBattleRule == ModesConfig.RIFT)
            LeanTween.scaleX(rankingGroup, 1, 0.33f).setEase(LeanTweenType.easeOutBack).setDelay(0.33f);

        decksGroup.transform.localScale = new Vector3(0, 1, 1);
        if (room.IDBattleRule != ModesConfig.RIFT)
            LeanTween.scaleX(decksGroup, 1, 0.33f).setEase(LeanTweenType.easeOutBack).setDelay(0.33f);

        roomLogoImg.sprite = BattleRulesMng.Instance.GetBattleRuleLogo(room.IDBattleRule);

        // The handle is kept so OnDisable can stop this ten-second sync loop.
        Coroutines.SecureStart(RefreshPlayers(), ref refreshPlayersCr);

        // Training opens the missions tab after joining, other modes open the players tab with
        // force, and Rift joins nothing and shows the ranking.
        if (room.IDBattleRule == ModesConfig.TRAINING) {
            RoomsHandler.JoinRoom(room.ID, () => {
                OnMissions();
            });
        } else if (room.IDBattleRule != ModesConfig.RIFT) {
            RoomsHandler.JoinRoom(room.ID, () => {
                OnPlayers(true);
            });
        } else OnRanking();
    }

    /// <summary>
    /// Players the view.
    /// </summary>
	public void OnPlayers(bool force = false) {
        // Panels switch even when the early return below fires, so a repeated click still brings
        // the players panel forward.
        playersGroup.SetActive(true);
        missionsGroup.SetActive(false);
        rankingGroup.SetActive(false);
        decksGroup.SetActive(false);

        // force bypasses the guard, as DisplayRoom and OnMissions use it to reload after joining
        // or finding no missions.
        if (currentInfoDisplayed.Equals("players") && force == false) return;

        currentInfoDisplayed = "players";
        SetActiveButton("players");

        // Requests the list only when none is shown and no request is in flight, which the visible
        // loader marks.
        if (playersInRoomLayout.childCount <= 0 && !playerListLoader.activeSelf) {

            playerListLoader.SetActive(true);

            if (efcSpecialZone.activeInHierarchy) {
                // Toggling twice leaves the active state as it was but puts the EFC layout group
                // through a disable and enable cycle.
                efcLayoutGroup.gameObject.SetActive(!efcLayoutGroup.gameObject.activeInHierarchy);
                efcLayoutGroup.gameObject.SetActive(!efcLayoutGroup.gameObject.activeInHierarchy);
            }

            RoomsHandler.GetPlayersInRoom((List<Player> p) => {
                ShowPlayers(p);
            });
        }
    }

    /// <summary>
    /// Shows the players.
    /// </summary>
    /// <param name="players">Players.</param>
	private void ShowPlayers(List<Player> players, bool skipAnimation = false) {

        // Rebuilds from scratch; the ten-second sync in RefreshPlayers updates rows in place
        // instead.
        ClearPlayers();

        playerListLoader.SetActive(false);
        // Rows are numbered from 1 in list order; rows added later by RefreshPlayers get 0.
        int availableCount = 1;

        if (room.IDBattleRule == ModesConfig.TUTORIAL) {
            // Alpha-num sort players by name
            players = players.OrderBy(p => Convert.ToInt32(System.Text.RegularExpressions.Regex.Match("0" + p.Name, @"\d+").Value)).ToList();

            // If one of the 5 first players do not have 5 tutorials, we take only the 5 first as is
            bool first5Tutos = true;
            int idx = 0;
            foreach (Player pF in players) {
                // first5Tutos stays true only when each of the first five players has finished the
                // tutorial.
                if (!pF.IsTutorialDone && idx < 5)
                    first5Tutos = false;
                idx++;
            }

            if (!first5Tutos)
                players = players.GetRange(0, 5);
            else // Else, we make sure the 5 first are done
                players = players.OrderBy(p => p.IsTutorialDone).ToList();
        }

        int countHighlight = 0;
        foreach (Player p in players) {
            GameObject playerGo = null;
            playerGo = Instantiate(playerInRoomPrefab, playersInRoomLayout, false) as GameObject;
            playerGo.GetComponent<PlayerInRoomPrefab>().SetPlayer(p, availableCount, room.IDBattleRule, skipAnimation);

            availableCount++;

            /* Highlight the 5 first */
            if (room.IDBattleRule == ModesConfig.TUTORIAL) {
                // countHighlight counts every row, so only rows in the first five positions whose
                // tutorial is not done get highlighted.
                if (!p.IsTutorialDone && countHighlight < 5)
                    playerGo.GetComponent<PlayerInRoomPrefab>().Highlight();

                countHighlight++;
            }

        }

        // The 0.1 s delay lets the new rows exist before the one-shot callback runs; it is then
        // cleared so a later rebuild does not fire it again.
        LeanTween.delayedCall(0.1f, () => {
            if (onRoomDisplayed != null)
                onRoomDisplayed();
            onRoomDisplayed = null;
        });
    }

    /// <summary>
    /// Refreshes the players list.
    /// </summary>
    /// <returns>The players.</returns>
    private Coroutine refreshPlayersCr;
    /// <summary>
    /// Loops while the component is active, waiting ten seconds each time and checking again after
    /// the wait so a view closed mid-wait makes no request.
    /// </summary>
    IEnumerator RefreshPlayers() {
        while (isActiveAndEnabled) {
            yield return new WaitForSeconds(10);

            if (!isActiveAndEnabled) yield break;

            RoomsHandler.GetPlayersInRoom((players) => {
                // Applies the same tutorial ordering and trimming as ShowPlayers, so both paths
                // agree on which players belong in the list.
                if (room.IDBattleRule == ModesConfig.TUTORIAL) {
                    // Alpha-num sort players by name
                    players = players.OrderBy(p => Convert.ToInt32(System.Text.RegularExpressions.Regex.Match("0" + p.Name, @"\d+").Value)).ToList();

                    // If one of the 5 first players do not have 5 tutorials, we take only the 5 first as is
                    bool first5Tutos = true;
                    int idx = 0;
                    foreach (Player pF in players) {
                        if (!pF.IsTutorialDone && idx < 5)
                            first5Tutos = false;
                        idx++;
                    }

                    if (!first5Tutos)
                        players = players.GetRange(0, 5);
                    else // Else, we make sure the 5 first are done
                        players = players.OrderBy(p => p.IsTutorialDone).ToList();
                }

                // Reconciles the shown rows with the server list: known players get their
                // availability updated, new ones are added and missing ones destroyed.
                if (playersInRoomLayout != null) {
                    PlayerInRoomPrefab[] displayedPlayersArray = playersInRoomLayout.GetComponentsInChildren<PlayerInRoomPrefab>();
                    if (displayedPlayersArray != null) {
                        List<PlayerInRoomPrefab> displayedPlayers = displayedPlayersArray.ToList();

                        foreach (Player pl in players) {
                            PlayerInRoomPrefab dPMatch = displayedPlayers.Find(dP => dP.Player.ID == pl.ID);
                            if (dPMatch != null) {
                                dPMatch.UpdateAvailability(pl.IsAvailable);
                            } else {
                                GameObject playerGo = null;
                                playerGo = Instantiate(playerInRoomPrefab, playersInRoomLayout, false) as GameObject;
                                // New rows get index 0 and no skip flag, unlike the numbered rows
                                // built in ShowPlayers.
                                playerGo.GetComponent<PlayerInRoomPrefab>().SetPlayer(pl, 0, room.IDBattleRule);
                            }
                        }

                        for (int i = displayedPlayers.Count - 1; i >= 0; --i) {
                            Player match = players.Find(lP => lP.ID == displayedPlayers[i].Player.ID);
                            if (match == null) {
                                Destroy(displayedPlayers[i].gameObject);
                            } else {
                                // Rows whose player is not available move to the end of the
                                // layout, so available players stay at the top.
                                if (!displayedPlayers[i].Player.IsAvailable)
                                    displayedPlayers[i].transform.SetAsLastSibling();
                            }
                        }
                    }
                }
            });
        }
    }
    /// <summary>
    /// Clears the players.
    /// </summary>
    private void ClearPlayers() {
        // Destroy is deferred until the end of the frame, so childCount stays unchanged until
        // then.
        foreach (Transform child in playersInRoomLayout) {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Has no currentInfoDisplayed guard, so each call reloads the objectives and rebuilds the
    /// list.
    /// </summary>
    public void OnMissions() {
        playersGroup.SetActive(false);
        missionsGroup.SetActive(true);
        rankingGroup.SetActive(false);
        decksGroup.SetActive(false);

        currentInfoDisplayed = "missions";
        SetActiveButton("missions");

        missionsGroup.SetActive(true);

        MissionsProgressMng.Instance.LoadObjectives(gameObject, () => {
            // With no objectives the missions tab is removed and the view falls back to a forced
            // players tab.
            if (MissionsProgressMng.Instance.Objectives.Count <= 0) {
                missionsBtn.gameObject.SetActive(false);
                playersBtn.gameObject.SetActive(true);

                OnPlayers(true);

            } else {
                // Old mission rows are removed before new ones are added, so repeated loads do not
                // stack duplicates.
                foreach (Transform child in missionsLayout) {
                    Destroy(child.gameObject);
                }
                foreach (PlayerMission pm in MissionsProgressMng.Instance.Objectives) {
                    GameObject mPGo = Instantiate(missionPrefab, missionsLayout, false) as GameObject;
                    mPGo.GetComponent<MissionInListPrefab>().SetMission(pm);
                }
            }
        });
    }

    public void OnRanking() {
        // Only Rift shows the ranking inside the view; Coliseum and all other modes open a web
        // page instead.
        if (room.IDBattleRule == ModesConfig.RIFT) {
            if (currentInfoDisplayed.Equals("ranking")) return;

            currentInfoDisplayed = "ranking";
            SetActiveButton("ranking");

            DisplayRanking();
            return;
        }

        if (room.IDBattleRule == ModesConfig.COLISEUM) {
            LinkURL.OpenURL("https://www.cardgame.example/community/coliseum/" + LinkURL.GetWebLoginParams());
            return;
        }

        // Picks the web ranking key from the mode, defaulting to battle points for modes not
        // listed.
        string rankingAdress = "battlepoints";
        if (room.IDBattleRule == ModesConfig.TOURNEY) rankingAdress = "tourney";
        else if (room.IDBattleRule == ModesConfig.EFC) rankingAdress = "efc";
        else if (room.IDBattleRule == ModesConfig.SURVIVOR) rankingAdress = "survivor";

        string url = "https://www.cardgame.example/game/rankings/" + LinkURL.GetWebLoginParams() + "&ranking=" + rankingAdress;
        LinkURL.OpenURL(url);
    }

    private void DisplayRanking() {
        // Guard so the in-view ranking panel is only ever filled for Rift rooms.
        if (room.IDBattleRule != ModesConfig.RIFT) return;

        playersGroup.SetActive(false);
        missionsGroup.SetActive(false);
        rankingGroup.SetActive(true);
        decksGroup.SetActive(false);

        // The loader is shown and old lines removed before the request, so stale lines never mix
        // with fresh ones.
        rankingLoader.SetActive(true);

        foreach (Transform child in rankingLayout) {
            Destroy(child.gameObject);
        }

        RiftMng.Instance.GetRanking(() => {
            rankingLoader.SetActive(false);

            foreach (RankingLine rL in RiftMng.Instance.Ranking.RankingLines) {
                GameObject rankingLineGo = Instantiate(rankingLinePrefab, rankingLayout, false) as GameObject;
                rankingLineGo.GetComponent<RankingLinePrefab>().SetRankingLine(rL);
            }

            // Without a ranking line for the player, both labels show a dash instead of a rank and
            // score.
            if (RiftMng.Instance.Ranking.PlayerRankingLine != null) {
                playerRankText.GetComponent<Translatable>().T_Start("Your rank :").X_Add(" <color=#F2A704>" + RiftMng.Instance.Ranking.PlayerRankingLine.Rank + "</color>").Translate();
                playerRankingPointsText.GetComponent<Translatable>().T_Start("Your score :").X_Add(" <color=#F2A704>" + RiftMng.Instance.Ranking.PlayerRankingLine.Score + "</color>").Translate();
            } else {
                playerRankText.GetComponent<Translatable>().T_Start("Your rank :").X_Add(" <color=#F2A704>-</color>").Translate();
                playerRankingPointsText.GetComponent<Translatable>().T_Start("Your score :").X_Add(" <color=#F2A704> - </color>").Translate();
            }
        });
    }

    /// <summary>
    /// Decks the view.
    /// </summary>
	public void OnDecks(bool force = false) {

        // Without force a second click on the decks tab is ignored; this method does not pass
        // force on to DisplayDecks.
        if (currentInfoDisplayed.Equals("decks") && force == false) return;

        currentInfoDisplayed = "decks";
        SetActiveButton("decks");

        DisplayDecks();
    }

    public void OnMyTeam() {
        SoundMng.Instance.PlaySFX("teambattles_clic");
        // Each team action plays the same click sound and refuses with a popup while team
        // matchmaking is offline.
        if (!MatchmakingMng.Instance.IsTeamDraftOnline) {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Team Matchmaking is down, try again later"));
            return;
        }
        // My Team creates a team with no follow-up, while OnTeamWithAI adds an AI invite once the
        // team exists.
        TeamBattleHandler.CreateNewTeam(null);
    }

    public void OnRandomTeam() {
        SoundMng.Instance.PlaySFX("teambattles_clic");
        if (!MatchmakingMng.Instance.IsTeamDraftOnline) {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Team Matchmaking is down, try again later"));
            return;
        }
        MatchmakingMng.Instance.StartMatchmaking(room.IDBattleRule);
    }

    public void OnTeamWithAI() {
        SoundMng.Instance.PlaySFX("teambattles_clic");
        if (!MatchmakingMng.Instance.IsTeamDraftOnline) {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Team Matchmaking is down, try again later"));
            return;
        }
        TeamBattleHandler.CreateNewTeam(() => {
            TeamBattleInviteView.Instance.OnInviteAI();
        });
    }

    /// <summary>
    /// Panels switch before the null check, so the decks panel shows empty when the deck request
    /// has failed.
    /// </summary>
    private void DisplayDecks(bool force = false) {
        playersGroup.SetActive(false);
        missionsGroup.SetActive(false);
        rankingGroup.SetActive(false);
        decksGroup.SetActive(true);

        if (decks == null) return;

        // Builds rows only into an empty layout unless forced, which avoids duplicates on repeated
        // tab clicks.
        if (decksLayout.childCount <= 0 || force) {
            foreach (Deck d in decks) {
                GameObject deckGo = Instantiate(deckLinePrefab, decksLayout, false) as GameObject;
                deckGo.GetComponent<DeckLinePrefab>().SetDeck(d, OnDeckClick, null, null);
            }
        }
    }

    /// <summary>
    /// Selecting a deck refetches the list so the current flag is up to date, then rebuilds the
    /// rows.
    /// </summary>
    private void OnDeckClick(Deck deck) {
        CollectionHandler.SelectDeck(deck, () => {
            CollectionHandler.GetDecks(gameObject, (List<Deck> d) => {
                decks = d;
                ClearDecks();
                // force is needed because ClearDecks uses Destroy, so the old rows still count as
                // children this frame.
                DisplayDecks(true);
                // The fight button unlocks once selection and refetch succeed; the refetch has no
                // failure callback.
                IsDeckCompatible = true;
            }, null, room.IDDeckFormat);

        });
    }

    /// <summary>
    /// Uses the room's deck format object, while deck requests use room.IDDeckFormat.
    /// </summary>
    public void OnClickOnFormat() {
        PopupsMng.Instance.ShowFormatInfos(room.DeckFormat);
    }

    /// <summary>
    /// Opens the collection first, then closes the room, so leaving the room happens as the
    /// collection opens.
    /// </summary>
    public void OnClickOnCreateDeck() {
        HomeScene.Instance.OnCollection();
        OnBack();
    }

    /// <summary>
    /// Clears the decks.
    /// </summary>
    private void ClearDecks() {
        foreach (Transform child in decksLayout) {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Presets the view.
    /// </summary>
	public void OnPresets() {
        LinkURL.OpenURL("https://www.cardgame.example/presets/list.php" + LinkURL.GetWebLoginParams());
    }

    /// <summary>
    /// Sets the active button.
    /// </summary>
    /// <param name="button">Button.</param>
	private void SetActiveButton(string button) {
        // Resets all four tab labels and arrows, then highlights the one named; an unknown name
        // leaves all four unselected.
        playersBtn.color = Color.white;
        playersArrow.SetActive(false);
        missionsBtn.color = Color.white;
        missionsArrow.SetActive(false);
        rankingBtn.color = Color.white;
        rankingArrow.SetActive(false);
        decksBtn.color = Color.white;
        decksArrow.SetActive(false);

        switch (button) {
            case "players":
                playersBtn.color = selectedBtnColor;
                playersArrow.SetActive(true);
                break;
            case "missions":
                missionsBtn.color = selectedBtnColor;
                missionsArrow.SetActive(true);
                break;
            case "ranking":
                rankingBtn.color = selectedBtnColor;
                rankingArrow.SetActive(true);
                break;
            case "decks":
                decksBtn.color = selectedBtnColor;
                decksArrow.SetActive(true);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Rules button : offers the possibilty to see rules of a mode in a browser.
    /// </summary>
	public void OnRules() {
        // Coliseum links to its own mode page at the introduction section; every other mode opens
        // the general rules page.
        if (room.IDBattleRule == ModesConfig.COLISEUM) LinkURL.OpenURL("https://www.cardgame.example/game/gamemodes/" + LinkURL.GetWebLoginParams() + "&gamemode=coliseum&section=introduction");
        else LinkURL.OpenURL("https://www.cardgame.example/game/rules/" + LinkURL.GetWebLoginParams());
    }

    /// <summary>
    /// Opens the collection and shows the auto-deck popup for this room before closing the room
    /// view.
    /// </summary>
    public void OnAutoDeck() {
        HomeScene.Instance.OnCollection();
        AutoDeckPopupView.Instance.Show(room);
        OnBack();
    }

    /// <summary>
    /// Opens the team draft ranking page with the player's web login parameters.
    /// </summary>
    public void OnTeamDraftRanking() {
        LinkURL.OpenURL("https://www.cardgame.example/game/rankings/" + LinkURL.GetWebLoginParams() + "&ranking=teamdraft");
    }

    /// <summary>
    /// Opens the EFC vote page; the button leading here is shown only when the player has EFC
    /// votes.
    /// </summary>
    public void OnEFCVote() {
        LinkURL.OpenURL("https://www.cardgame.example/game/gamemodes/elo_vote.php" + LinkURL.GetWebLoginParams());
    }
}

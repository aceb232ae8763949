/*
 * Drives the client side of one battle as a step machine over a single shared string, currentStep,
 * which moves through init, new_round, play_card, versus, post_round and result as the On* methods
 * are called. Each step method hands its work to a matching static handler and turns
 * StatusHandler.ShouldGetStatus on only for play_card. RefreshHandler sends a battle refresh to
 * the handler for the current step, or jumps to the result step when the battle status is TIMEOUT
 * or LEFT. Alongside this it exposes the scene's Inspector-assigned objects and finds the cards
 * played this round. It also runs tutorial dialogs, the forfeit flow, weather texts and a left
 * ranking panel filled from an API call. BattleMng.Instance.CurrentBattle must be set before the
 * component is enabled, or OnEnable sends the player back home.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Main class for battle related fight handling
/// </summary>
public class BattleScene : MonoBehaviour
{
    // Team battle element
    [Header("Team Battle element")]
    [SerializeField]
    GameObject waitingOtherBattleGroup;
    /// <summary>
    /// Like the accessors below, this read-only property returns the Inspector-assigned field as it
    /// is, with no check or copy.
    /// </summary>
    public GameObject WaitingOtherBattleGroup
    {
        get
        {
            return waitingOtherBattleGroup;
        }
    }

    [SerializeField]
    SmallResultUI smallResultUI;
    public SmallResultUI SmallResultUI
    {
        get
        {
            return smallResultUI;
        }
    }

    [Header("Fight Camera")]
    [SerializeField]
    Camera fightCamera;
    public Camera FightCamera
    {
        get
        {
            return fightCamera;
        }
    }

    [Header("Click On 3D Scene")]
    [SerializeField]
    ClickOn3DScene clickOn3DScene;
    public ClickOn3DScene ClickOn3DScene
    {
        get
        {
            return clickOn3DScene;
        }
    }

    /// <summary>
    /// The left ranking objects are used only inside this class, by RefreshLeftRanking,
    /// RefreshLeftRankingTimer and OnFoldUnfoldLeftRankingPanel, which is why they have no public
    /// accessors.
    /// </summary>
    [Header("Left Ranking Panel")]
    [SerializeField]
    GameObject leftRankingPanel;

    [SerializeField]
    TextMeshProUGUI leftRankingTitleText;

    [SerializeField]
    ScrollRect leftRankingScroll;

    [SerializeField]
    Transform leftRankingLayout;

    /// <summary>
    /// One instance is created under leftRankingLayout for each ranking entry, and its
    /// ResultRankingLinePrefab component is filled with that entry.
    /// </summary>
    [SerializeField]
    GameObject smallRankingLinePrefab;

    /// <summary>
    /// Inserted between two ranking lines whose ranks differ by more than one, for example between
    /// ranks 3 and 10 but not between 3 and 4.
    /// </summary>
    [SerializeField]
    GameObject smallRankingSeparatorPrefab;

    [SerializeField]
    GameObject leftRankingFolder;

    [SerializeField]
    TextMeshProUGUI leftRankingTimerText;

    [SerializeField]
    TextMeshProUGUI leftRankingSurvivorText;
    
    [Header("Arena Layout")]
    [SerializeField]
    Transform arenaLayout;
    public Transform ArenaLayout
    {
        get
        {
            return arenaLayout;
        }
    }

    [SerializeField]
    Image arenaLightsOutImg;
    public Image ArenaLightsOutImg
    {
        get
        {
            return arenaLightsOutImg;
        }
    }

    [SerializeField]
    Image background;
    public Image Background
    {
        get
        {
            return background;
        }
    }

    [Header("Weathers")]
    [SerializeField]
    GameObject[] weathers;
    public GameObject[] Weathers
    {
        get
        {
            return weathers;
        }
    }

    [Header("Players")]
    [SerializeField]
    PlayerInBattleUI playerInBattleUI;
    public PlayerInBattleUI PlayerInBattleUI
    {
        get
        {
            return playerInBattleUI;
        }
    }

    [SerializeField]
    PlayerInBattleUI opponentInBattleUI;
    public PlayerInBattleUI OpponentInBattleUI
    {
        get
        {
            return opponentInBattleUI;
        }
    }

    [SerializeField]
    TeamMateInBattleUI teamMateInBattleUI;
    public TeamMateInBattleUI TeamMateInBattleUI
    {
        get
        {
            return teamMateInBattleUI;
        }
    }

    /// <summary>
    /// In an extra round, CurrentPlayerCard, CurrentOpponentCard and the BindExtra methods all use
    /// index 0, so each card array needs at least one element.
    /// </summary>
    [Header("Cards")]
    [SerializeField]
    CardPrefab[] playerCards;
    public CardPrefab[] PlayerCards
    {
        get
        {
            return playerCards;
        }
    }

    [SerializeField]
    CardPrefab[] opponentCards;
    public CardPrefab[] OpponentCards
    {
        get
        {
            return opponentCards;
        }
    }

    [Header("Tips")]
    [SerializeField]
    BattleTipUI[] battleTips;
    public BattleTipUI[] BattleTips
    {
        get
        {
            return battleTips;
        }
    }

    [Header("Play Card Zone")]
    [SerializeField]
    CardInBattleZoomedUI cardInBattleZoomedUI;
    public CardInBattleZoomedUI CardInBattleZoomedUI
    {
        get
        {
            return cardInBattleZoomedUI;
        }
    }

    [Header("Versus Zone")]
    [SerializeField]
    GameObject vsAnim;
    public GameObject VSAnim
    {
        get
        {
            return vsAnim;
        }
    }

    [SerializeField]
    Transform opponentVSCardPos;
    public Transform OpponentVSCardPos
    {
        get
        {
            return opponentVSCardPos;
        }
    }

    [SerializeField]
    Transform playerVSCardPos;
    public Transform PlayerVSCardPos
    {
        get
        {
            return playerVSCardPos;
        }
    }

    [SerializeField]
    GameObject opponentPillzGroup;
    public GameObject OpponentPillzGroup
    {
        get
        {
            return opponentPillzGroup;
        }
    }

    [SerializeField]
    GameObject playerPillzGroup;
    public GameObject PlayerPillzGroup
    {
        get
        {
            return playerPillzGroup;
        }
    }

    [SerializeField]
    TextMeshPro opponentPillzText;
    public TextMeshPro OpponentPillzText
    {
        get
        {
            return opponentPillzText;
        }
    }

    [SerializeField]
    TextMeshPro playerPillzText;
    public TextMeshPro PlayerPillzText
    {
        get
        {
            return playerPillzText;
        }
    }

    [SerializeField]
    TextMeshPro opponentPowerText;
    public TextMeshPro OpponentPowerText
    {
        get
        {
            return opponentPowerText;
        }
    }

    [SerializeField]
    TextMeshPro playerPowerText;
    public TextMeshPro PlayerPowerText
    {
        get
        {
            return playerPowerText;
        }
    }

    [SerializeField]
    GameObject opponentAttackGroup;
    public GameObject OpponentAttackGroup
    {
        get
        {
            return opponentAttackGroup;
        }
    }

    [SerializeField]
    GameObject playerAttackGroup;
    public GameObject PlayerAttackGroup
    {
        get
        {
            return playerAttackGroup;
        }
    }

    [SerializeField]
    TextMeshPro opponentAttackText;
    public TextMeshPro OpponentAttackText
    {
        get
        {
            return opponentAttackText;
        }
    }

    [SerializeField]
    TextMeshPro playerAttackText;
    public TextMeshPro PlayerAttackText
    {
        get
        {
            return playerAttackText;
        }
    }

    [SerializeField]
    TextMeshPro opponentAttackLabel;
    public TextMeshPro OpponentAttackLabel
    {
        get
        {
            return opponentAttackLabel;
        }
    }

    [SerializeField]
    TextMeshPro playerAttackLabel;
    public TextMeshPro PlayerAttackLabel
    {
        get
        {
            return playerAttackLabel;
        }
    }

    [SerializeField]
    TextMeshPro opponentAttackTuneOutLabel;
    public TextMeshPro OpponentAttackTuneOutLabel
    {
        get
        {
            return opponentAttackTuneOutLabel;
        }
    }

    [SerializeField]
    TextMeshPro playerAttackTuneOutLabel;
    public TextMeshPro PlayerAttackTuneOutLabel
    {
        get
        {
            return playerAttackTuneOutLabel;
        }
    }

    [SerializeField]
    SpriteRenderer opponentAttackTuneOutSlashSprite;
    public SpriteRenderer OpponentAttackTuneOutSlashSprite
    {
        get
        {
            return opponentAttackTuneOutSlashSprite;
        }
    }

    [SerializeField]
    SpriteRenderer playerAttackTuneOutSlashSprite;
    public SpriteRenderer PlayerAttackTuneOutSlashSprite
    {
        get
        {
            return playerAttackTuneOutSlashSprite;
        }
    }

    [SerializeField]
    TextMeshPro opponentSmallDialogText;
    public TextMeshPro OpponentSmallDialogText
    {
        get
        {
            return opponentSmallDialogText;
        }
    }

    [SerializeField]
    TextMeshPro playerSmallDialogText;
    public TextMeshPro PlayerSmallDialogText
    {
        get
        {
            return playerSmallDialogText;
        }
    }

    [SerializeField]
    Transform projectilesLayout;
    /// <summary>
    /// The accessor name differs from the field it returns, projectilesLayout.
    /// </summary>
    public Transform ProjectilesPillzLayout {
        get
        {
            return projectilesLayout;
        }
    }

    [SerializeField]
    SpriteRenderer protectedPlayerAttackSprite;
    public SpriteRenderer ProtectedPlayerAttackSprite
    {
        get
        {
            return protectedPlayerAttackSprite;
        }
    }

    [SerializeField]
    SpriteRenderer protectedOpponentAttackSprite;
    public SpriteRenderer ProtectedOpponentAttackSprite
    {
        get
        {
            return protectedOpponentAttackSprite;
        }
    }

    [SerializeField]
    SpriteRenderer blockedPlayerAttackSprite;
    public SpriteRenderer BlockedPlayerAttackSprite
    {
        get
        {
            return blockedPlayerAttackSprite;
        }
    }

    [SerializeField]
    SpriteRenderer blockedOpponentAttackSprite;
    public SpriteRenderer BlockedOpponentAttackSprite
    {
        get
        {
            return blockedOpponentAttackSprite;
        }
    }

    [SerializeField]
    GameObject playerImmortalVSEffect;
    public GameObject PlayerImmortalVSEffect
    {
        get
        {
            return playerImmortalVSEffect;
        }
    }

    [SerializeField]
    GameObject opponentImmortalVSEffect;
    public GameObject OpponentImmortalVSEffect
    {
        get
        {
            return opponentImmortalVSEffect;
        }
    }

    [Header("Timer")]

    [SerializeField]
    TimerUI timerUI;
    public TimerUI TimerUI
    {
        get
        {
            return timerUI;
        }
    }

    [Header("Result zone")]

    [SerializeField]
    ResultUI resultUI;
    public ResultUI ResultUI
    {
        get
        {
            return resultUI;
        }
    }

    [Header("Prefabs")]

    [SerializeField]
    GameObject pillzPrefab;
    public GameObject PillzPrefab
    {
        get
        {
            return pillzPrefab;
        }
    }

    [SerializeField]
    GameObject freePillzPrefab;
    public GameObject FreePillzPrefab
    {
        get
        {
            return freePillzPrefab;
        }
    }

    [SerializeField]
    GameObject projectileToHealthPrefab;
    public GameObject ProjectileToHealthPrefab
    {
        get
        {
            return projectileToHealthPrefab;
        }
    }

    [SerializeField]
    GameObject projectilePoisonToHealthPrefab;
    public GameObject ProjectilePoisonToHealthPrefab
    {
        get
        {
            return projectilePoisonToHealthPrefab;
        }
    }

    [Header("Forfeit")]
    [SerializeField]
    GameObject forfeitBtn;
    public GameObject ForfeitBtn
    {
        get
        {
            return forfeitBtn;
        }
    }

    [Header("Tutorial")]
    [SerializeField]
    GameObject tutorialBtn;
    public GameObject TutorialBtn
    {
        get
        {
            return tutorialBtn;
        }
    }

    [Header("Weather")]
    [SerializeField]
    GameObject weatherButton;
    public GameObject WeatherButton
    {
        get
        {
            return weatherButton;
        }
    }

    [SerializeField]
    Image weatherIcon;
    public Image WeatherIcon
    {
        get
        {
            return weatherIcon;
        }
    }

    /// <summary>
    /// weatherInformationUI and weatherText are driven by ShowWeatherText and HideWeatherText, and
    /// weatherFeedbackBg and weatherFeedbackText by ShowWeatherFeedback.
    /// </summary>
    [SerializeField]
    WeatherInformationUI weatherInformationUI;

    [SerializeField]
    TextMeshProUGUI weatherText;

    [SerializeField]
    GameObject weatherFeedbackBg;

    [SerializeField]
    TextMeshProUGUI weatherFeedbackText;

    // Step of the battle
    string currentStep = "";
    /// <summary>
    /// currentStep holds one of init, new_round, play_card, versus, post_round or result, and only
    /// the On* step methods set it. Its initial empty value matches no case in RefreshHandler and
    /// fails the play_card checks.
    /// </summary>
    public string CurrentStep
    {
        get
        {
            return currentStep;
        }
    }

    // ID of the current battle
    long currentBattleID;
    /// <summary>
    /// OnEnable copies the current battle's ID into this field, but the public setter lets outside
    /// code change it, so it can differ from BattleMng.Instance.CurrentBattle.ID.
    /// </summary>
    public long CurrentBattleID
    {
        get
        {
            return currentBattleID;
        }
        set
        {
            currentBattleID = value;
        }
    }


    /// <summary>
    /// Assigned in the constructor, so it points to the most recently constructed BattleScene,
    /// whether or not that one has been enabled.
    /// </summary>
    public static BattleScene Instance;


    public BattleScene() : base()
    {
        Instance = this;
    }

    /// <summary>
    /// Runs each time the component is enabled. Without a current battle it shows an error popup
    /// and goes home before touching any state. Otherwise it hides the loading view, caches the
    /// battle ID and turns hover back on. It then calls OnInit, so every re-enable replays the init
    /// step from the start.
    /// </summary>
    void OnEnable()
    {
        if (BattleMng.Instance.CurrentBattle == null)
        {
            GenericPopupView.Instance.Show("Error", "An unexpected error has occured while initializing the battle, please try again");

            ScenesMng.Instance.ShowHome();
            // Returning here leaves currentBattleID and currentStep unchanged from whatever the
            // previous battle set.
            return;
        }

        TrainingLoadingView.Instance.Hide();

        currentBattleID = BattleMng.Instance.CurrentBattle.ID;

        clickOn3DScene.CanHover = true;
        
        OnInit();

        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "BattleView");
    }
    /// <summary>
    /// Disabling stops the versus process and calls InitBattleHandler.StopMusicSpawn. OnResult also
    /// stops the versus process, so StopProcess can run twice for one battle.
    /// </summary>
    protected void OnDisable()
    {
        VersusBattleHandler.StopProcess();
        InitBattleHandler.StopMusicSpawn();
    }

    /// <summary>
    /// A status request is made only when focus comes back during play_card. Losing focus, or
    /// regaining it in any other step, does nothing.
    /// </summary>
    protected void OnApplicationFocus(bool focus)
    {
        if (focus && currentStep.Equals("play_card"))
        {
            StatusHandler.GetStatusNow();
        }
    }

    /// <summary>
    /// Resets the step to init, runs the init handler, then refreshes the left ranking panel.
    /// Within this class the ranking is refreshed only from here.
    /// </summary>
    public void OnInit()
    {
        Debug.Log("[DEBUG] On Init battle");

        currentStep = "init";

        // Every step method except OnPlayCard turns status fetching off before its handler runs.
        StatusHandler.ShouldGetStatus = false;

        InitBattleHandler.Process();

        RefreshLeftRanking();
    }

    public void OnNewRound()
    {
        Debug.Log("[DEBUG] On New round battle");

        currentStep = "new_round";

        StatusHandler.ShouldGetStatus = false;

        NewRoundBattleHandler.Process();
    }

    public void OnPlayCard()
    {
        Debug.Log("[DEBUG] On Play card battle");

        currentStep = "play_card";

        PlayCardBattleHandler.Process();

        // Here the flag is set to true only after the play_card handler's Process has returned,
        // the reverse order from the other steps.
        StatusHandler.ShouldGetStatus = true;

        // Save the fact that the player was playing card, it will be use to "complete" the animation next if he retreats the battle at the result
        wasPlayingBeforeResult = true;
    }

    public void OnVersus()
    {
        Debug.Log("[DEBUG] On Versus battle");

        currentStep = "versus";

        StatusHandler.ShouldGetStatus = false;

        VersusBattleHandler.Process();
    }

    public void OnPostRound()
    {
        Debug.Log("[DEBUG] On Post round battle");

        currentStep = "post_round";

        StatusHandler.ShouldGetStatus = false;

        PostRoundBattleHandler.Process();
    }

    /// <summary>
    /// True in versus and post_round only, so the result step counts as not showing versus.
    /// </summary>
    public bool IsShowingVersus
    {
        get
        {
            return currentStep.Equals("versus") || currentStep.Equals("post_round");
        }
    }

    //For the result process
    bool wasPlayingBeforeResult = false;
    /// <summary>
    /// OnPlayCard sets the flag to true, and nothing in this class sets it back. After any
    /// play_card step it stays true for the life of this component, even across later OnEnable
    /// calls.
    /// </summary>
    public bool WasPlayingBeforeResult
    {
        get
        {
            return wasPlayingBeforeResult;
        }
    }

    /// <summary>
    /// VersusBattleHandler.StopProcess runs before ResultBattleHandler.Process, so the result can
    /// be entered from any step, including mid-versus through RefreshHandler.
    /// </summary>
    public void OnResult()
    {
        Debug.Log("[DEBUG] On Result battle");


        currentStep = "result";

        StatusHandler.ShouldGetStatus = false;

        VersusBattleHandler.StopProcess();

        ResultBattleHandler.Process();
    }

    /// <summary>
    /// A TIMEOUT or LEFT status overrides the step dispatch and moves to the result step from any
    /// other step. The currentStep check stops a second refresh during result from restarting the
    /// result handler. For example, LEFT during play_card calls OnResult and returns. LEFT while
    /// already in result falls through to the switch, where result does nothing. CurrentBattle must
    /// be set when this is called.
    /// </summary>
    public void RefreshHandler()
    {
        if ((BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.TIMEOUT ||
             BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.LEFT) &&
            !currentStep.Equals("result")) {
            OnResult();
            return;
        }

        Debug.Log("[Debug] Refreshing handler : " + currentStep);

        // Only new_round, play_card and post_round forward the refresh. init, versus and result
        // ignore it, and any other value, including the empty initial step, matches no case.
        switch (currentStep)
        {
            case "init":
                //Do nothing  
                break;
            case "new_round":
                NewRoundBattleHandler.OnBattleRefresh();
                break;
            case "play_card":
                PlayCardBattleHandler.OnBattleRefresh();
                break;
            case "versus":
                // Do nothing
                break;
            case "post_round":
                PostRoundBattleHandler.OnBattleRefresh();
                break;
            case "result":
                // Do Nothing
                break;
        }
    }

    /// <summary>
    /// Card clicks are forwarded only during play_card and are dropped in every other step.
    /// </summary>
    public void OnCardClicked(CardPrefab cP)
    {
        if (currentStep.Equals("play_card"))
        {
            PlayCardBattleHandler.OnCardClicked(cP);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Rebinds slot 0 to the player's character whose RoundPlayed equals LocalRound - 1, which is
    /// the slot CurrentPlayerCard returns in an extra round. If no character matches, SetCard
    /// receives null.
    /// </summary>
    public void BindExtraPlayerCard()
    {
        playerCards[0].SetCard(GetCurrentPlayerCardInBattle(), 0);
    }
    /// <summary>
    /// Opponent counterpart of BindExtraPlayerCard, writing into opponentCards slot 0.
    /// </summary>
    public void BindExtraOpponentCard()
    {
        opponentCards[0].SetCard(GetCurrentOpponentCardInBattle(), 0);
    }

    /// <summary>
    /// In an extra round the result is always slot 0, as bound by BindExtraPlayerCard. Otherwise it
    /// is the first card, in array order, that reports HasBeenPlayedThisRound, or null when none
    /// has.
    /// </summary>
    public CardPrefab CurrentPlayerCard()
    {
        if(BattleMng.Instance.CurrentBattle.IsExtraRound())
        {
            return playerCards[0];
        }

        foreach(CardPrefab card in playerCards)
        {
            if (card.HasBeenPlayedThisRound())
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Same choice as CurrentPlayerCard, made over opponentCards.
    /// </summary>
    public CardPrefab CurrentOpponentCard()
    {
        if (BattleMng.Instance.CurrentBattle.IsExtraRound())
        {
            return opponentCards[0];
        }

        foreach (CardPrefab card in opponentCards)
        {
            if (card.HasBeenPlayedThisRound())
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches on RoundPlayed == LocalRound - 1, so with LocalRound 3 the character played in round
    /// 2 is returned. The first match in CharacterList wins, and the result is null when there is
    /// no battle or no match.
    /// </summary>
    CardInBattle GetCurrentPlayerCardInBattle()
    {
        if (BattleMng.Instance.CurrentBattle == null)
        {
            return null;
        }

        foreach (CardInBattle card in BattleMng.Instance.CurrentBattle.Player.CharacterList)
        {
            if (card.RoundPlayed == BattleMng.Instance.CurrentBattle.LocalRound - 1)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as GetCurrentPlayerCardInBattle, run over the opponent's CharacterList.
    /// </summary>
    CardInBattle GetCurrentOpponentCardInBattle()
    {
        if (BattleMng.Instance.CurrentBattle == null)
        {
            return null;
        }

        foreach (CardInBattle card in BattleMng.Instance.CurrentBattle.Opponent.CharacterList)
        {
            if (card.RoundPlayed == BattleMng.Instance.CurrentBattle.LocalRound - 1)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Looks through player cards first, then opponent cards, for the prefab whose bound
    /// CardInBattle has InBattleID cID. It toggles that prefab's hover effect and stops at the
    /// first hit. Prefabs with no bound card are skipped, and an unknown ID changes nothing.
    /// </summary>
    public void EnableCardHoverEffect(bool e, long cID)
    {
        foreach (CardPrefab pC in playerCards)
        {
            if (pC.CardInBattle != null && pC.CardInBattle.InBattleID == cID)
            {
                pC.EnableHoverEffect(e);
                return;
            }
        }

        foreach (CardPrefab oC in opponentCards)
        {
            if (oC.CardInBattle != null && oC.CardInBattle.InBattleID == cID)
            {
                oC.EnableHoverEffect(e);
                return;
            }
        }
    }
    
    /// <summary>
    /// Same lookup and stopping rule as EnableCardHoverEffect, but it toggles the pillzing effect
    /// instead.
    /// </summary>
    public void EnableCardPillzingEffect(bool e, long cID)
    {
        foreach (CardPrefab pC in playerCards)
        {
            if (pC.CardInBattle != null && pC.CardInBattle.InBattleID == cID)
            {
                pC.EnablePillzingEffect(e);
                return;
            }
        }

        foreach (CardPrefab oC in opponentCards)
        {
            if (oC.CardInBattle != null && oC.CardInBattle.InBattleID == cID)
            {
                oC.EnablePillzingEffect(e);
                return;
            }
        }
    }

    /// <summary>
    /// Plays the tutorial dialogs carried by the current battle, which must be set.
    /// </summary>
    public void OnTutorial()
    {
        TutorialView.Instance.StartTutorial(BattleMng.Instance.CurrentBattle.TutorialDialogs);
    }

    /// <summary>
    /// Builds a fixed list of seven lines for TutorialView, in this order. Every line uses the same
    /// NPC and top-right position, with no action, cursor, wait or highlight.
    /// </summary>
    public void OnFirstTutorial()
    {
        var dialog = new List<TutorialLine>();

        dialog.Add(new TutorialLine(0, T._("To play, you must have a deck, which is a team of characters."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        dialog.Add(new TutorialLine(0, T._("A deck is like a bus that carries your team. Your bus goes to the arena to meet other teams who also have come by bus."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        dialog.Add(new TutorialLine(0, T._("When an opponent accepts your challenge, four characters come out of your deck......and four come out of the opponent's deck. And then... things get serious!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        dialog.Add(new TutorialLine(0, T._("In every fight, your goal is to protect your life points <sprite name=\"heart\"> while reducing your opponent's. To do this, each player chooses a character to fight against the opponent's, each taking turns, until one of the player is knocked out."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        dialog.Add(new TutorialLine(0, T._("When you choose your character, the two will fight and the winner will inflict damage <sprite name=\"damage\"> to the opponent's player."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        dialog.Add(new TutorialLine(0, T._("The duel result between the two characters mainly depend on their respective powers <sprite name=\"power\">... For example, a character with power 5 will beat a character with power 4, ... easy, right ? "), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        dialog.Add(new TutorialLine(0, T._("Come on now, it's your turn to play: choose a character and watch!"), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));
        
        TutorialView.Instance.StartTutorial(dialog);
    }

    /// <summary>
    /// One-line dialog built with the same settings as OnFirstTutorial.
    /// </summary>
    public void OnFirstTutorialRound4()
    {
        var dialog = new List<TutorialLine>();

        dialog.Add(new TutorialLine(0, T._("Come on, let's finish this first fight to get to the serious stuff..."), TutorialConfig.NPC.KATE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.NONE, TutorialConfig.WAITFORACTION.NONE, TutorialConfig.HIGHLIGHT.NONE));

        TutorialView.Instance.StartTutorial(dialog);
    }

    /// <summary>
    /// In a team battle, three cases are checked in order. If ShouldShowForfeitPopup is true, the
    /// vote view opens. If a vote started less than 180 seconds ago, a popup shows the seconds
    /// left. Otherwise TeamBattleHandler starts a new forfeit vote. Outside a team battle,
    /// BattleMng.Forfeit runs only after the player confirms the popup.
    /// </summary>
    public void OnForfeitFight()
    {
        // Team battle
        if (TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.TeamBattle != null)
        {
            var forfeitText = forfeitBtn.GetComponentInChildren<TextMeshProUGUI>();

            // Player currently is terminating his forfeit vote, open the vote view
            if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ShouldShowForfeitPopup())
            {
                TeamBattleMng.Instance.ShouldOpenTeamBattleForfeitView();
            }

            // Player is forfeit cooldown
            else if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.TimestampLastForfeit + 180 > AcuteUtils.Timestamp)
            {
                // Example: with TimestampLastForfeit at 1000 and Timestamp at 1100, 1180 > 1100,
                // so the popup says to wait 80 seconds. At Timestamp 1180 the check fails and a
                // vote can start.
                GenericPopupView.Instance.Show(T._("Wait!"), T._("You can't start a new forfeit vote yet, wait {0} seconds", TeamBattleMng.Instance.CurrentTeam.TeamBattle.TimestampLastForfeit + 180 - AcuteUtils.Timestamp));
            }

            // Player can forfeit
            else
            {
                TeamBattleHandler.Forfeit(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, null);
            }
        }

        // No team battle
        else
        {
            GenericPopupView.Instance.Show(T._("Forfeit?"), T._("Do you really want to forfeit this fight?"), () =>
            {
                BattleMng.Instance.Forfeit();
            }, null);
        }
    }

    /// <summary>
    /// Holds the running refresh coroutine and is passed by reference, so Coroutines.SecureStart
    /// receives the field itself rather than a copy.
    /// </summary>
    Coroutine refreshTeamBattleForfeitButtonCr;
    public void StartRefreshTeamBattleForfeitButton()
    {
        Coroutines.SecureStart(RefreshTeamBattleForfeitButton(), ref refreshTeamBattleForfeitButtonCr);
    }

    /// <summary>
    /// Once per second, the button label follows the same three cases as OnForfeitFight: Waiting...
    /// when ShouldShowForfeitPopup is true, a countdown during the 180-second cooldown, and Forfeit
    /// otherwise. The loop ends when the object goes inactive, the team or its battle is gone, or
    /// the button has no text child. Only another StartRefreshTeamBattleForfeitButton call starts
    /// it again.
    /// </summary>
    IEnumerator RefreshTeamBattleForfeitButton()
    {
        // The text component is looked up once, before the loop, and reused on every tick.
        TextMeshProUGUI forfeitText = forfeitBtn != null ? forfeitBtn.GetComponentInChildren<TextMeshProUGUI>() : null;

        while (gameObject != null && gameObject.activeSelf && TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.TeamBattle != null && forfeitText != null)
        {
            if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ShouldShowForfeitPopup())
            {
                forfeitText.text = T._("Waiting...");
            }
            else if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.TimestampLastForfeit + 180 > AcuteUtils.Timestamp)
            {
                forfeitText.text = T._("Try in {0}s", TeamBattleMng.Instance.CurrentTeam.TeamBattle.TimestampLastForfeit + 180 - AcuteUtils.Timestamp);
            }
            else
            {
                forfeitText.text = T._("Forfeit");
            }
            
            // WaitForSeconds runs on scaled time, so this label stops updating while
            // Time.timeScale is 0, whereas the ranking timer waits in real time.
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Does nothing when the battle has no weather. Otherwise it opens the information panel and
    /// fills the sentence with the weather name and the description for its ID and Value, each
    /// wrapped in the same rich text color tag.
    /// </summary>
    public void ShowWeatherText()
    {
        if(BattleMng.Instance.CurrentBattle.BattleWeather == null)
        {
            return;
        }

        weatherInformationUI.Show();
        weatherText.text = T._("Watch out! The current weather is {0} and it's effect is {1}", "<color=#FFAB00>" + WeatherConfig.GetWeatherName(BattleMng.Instance.CurrentBattle.BattleWeather.ID) + "</color>", "<color=#FFAB00>" + WeatherConfig.GetWeatherDescription(BattleMng.Instance.CurrentBattle.BattleWeather.ID, BattleMng.Instance.CurrentBattle.BattleWeather.Value) + "</color>");
    }

    public void HideWeatherText()
    {
        weatherInformationUI.Hide();
    }

    /// <summary>
    /// Sets the text, then tweens the background's X scale to 1 over 0.15 s. A second tween back to
    /// 0 starts after a 3 s delay, so the banner stays open for about three seconds.
    /// </summary>
    public void ShowWeatherFeedback(string text)
    {
        weatherFeedbackText.text = text;
        LeanTween.scaleX(weatherFeedbackBg.gameObject, 1, 0.15f);
        LeanTween.scaleX(weatherFeedbackBg.gameObject, 0, 0.15f).setDelay(3);
    }

    /// <summary>
    /// Player cards are searched before opponent cards. Returns the first prefab whose bound card
    /// has the given InBattleID, or null.
    /// </summary>
    public CardPrefab GetCardByID(int inBattleID)
    {
        foreach (CardPrefab card in playerCards)
        {
            if (card.CardInBattle.InBattleID == inBattleID)
            {
                return card;
            }
        }
        foreach (CardPrefab card in opponentCards)
        {
            if (card.CardInBattle.InBattleID == inBattleID)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// previousLeftRankingUpdateTime limits refreshes to one per whole second of real time since
    /// startup. previousPlayerRank stays 0 until the local player's rank is first seen, which marks
    /// the first update apart from later ones.
    /// </summary>
    int previousLeftRankingUpdateTime;
    int previousPlayerRank;
    public void RefreshLeftRanking()
    {
        // Example: a refresh at 12.4 s stores 12, so a call at 12.9 s returns early because 12 >=
        // 12, while one at 13.1 s runs. The time is stored only on the tourney and EFC path, so
        // survivor and other modes are never throttled.
        if(previousLeftRankingUpdateTime >= (int)Time.realtimeSinceStartupAsDouble)
        {
            return;
        }

        // Only tourney, EFC and survivor battles use the panel. For any other mode, or when there
        // is no battle, it is hidden.
        if(BattleMng.Instance.CurrentBattle == null || (BattleMng.Instance.CurrentBattle.BattleRuleID != ModesConfig.TOURNEY && BattleMng.Instance.CurrentBattle.BattleRuleID != ModesConfig.EFC && BattleMng.Instance.CurrentBattle.BattleRuleID != ModesConfig.SURVIVOR))
        {
            leftRankingPanel.SetActive(false);
            return;
        }

        // Survivor shows a win streak text in place of the scroll list and timer, and makes no API
        // call. The panel is hidden when the survivor rule or its player data is missing.
        // Otherwise it keeps whatever active state it already had.
        if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.SURVIVOR)
        {
            leftRankingTitleText.text = "Survivor";

            leftRankingScroll.gameObject.SetActive(false);
            leftRankingSurvivorText.gameObject.SetActive(true);

            var br = BattleRulesMng.Instance.GetBattleRule(ModesConfig.SURVIVOR);
            if(br != null && br.PlayerData != null)
            {
                leftRankingSurvivorText.text = T._("WIN STREAK:") + br.PlayerData.Score.ToString();
            }
            else
            {
                leftRankingPanel.SetActive(false);
            }

            leftRankingTimerText.gameObject.SetActive(false);
            return;
        }

        leftRankingScroll.gameObject.SetActive(true);
        leftRankingSurvivorText.gameObject.SetActive(false);
        leftRankingTimerText.gameObject.SetActive(true);

        leftRankingPanel.SetActive(true);

        if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.TOURNEY)
            leftRankingTitleText.text = T._("Tourney ranking");

        else if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.EFC)
            leftRankingTitleText.text = T._("EFC ranking");

        // The timer coroutine is started again through Coroutines.SecureStart on every refresh
        // that passes the throttle.
        Coroutines.SecureStart(RefreshLeftRankingTimer(), ref refreshLeftRankingTimerCr);

        previousLeftRankingUpdateTime = (int)Time.realtimeSinceStartupAsDouble;

        // This callback runs only when the API call succeeds. It rebuilds the list from scratch.
        // For the local player, the rank change equals the rank itself on first sight, so a first
        // rank of 7 shows +7. Later it is the old rank minus the new one, so moving from 8 to 5
        // gives +3 and from 5 to 8 gives -3.
        GetShortRanking((ranking) =>
        {
            int previousRank = -1;
            int playerRankEvolution = 0;

            // Destroy previous lines
            foreach (Transform link in leftRankingLayout)
            {
                // Destroy takes effect at the end of the frame, so the children being removed stay
                // in place while this loop walks them.
                Destroy(link.gameObject);
            }

            // Spawn different lines
            foreach (ResultRankingLine linkData in ranking)
            {
                // Add a separator line if there is a gap between the rank of the ranking
                if(previousRank != -1 && linkData.Rank - previousRank > 1)
                {
                    Instantiate(smallRankingSeparatorPrefab, leftRankingLayout, false);
                }
                previousRank = linkData.Rank;

                // Each line receives ResultBattleHandler.LastBattleRuleID rather than the current
                // battle's rule ID.
                Instantiate(smallRankingLinePrefab, leftRankingLayout, false).GetComponent<ResultRankingLinePrefab>().SetRankingLine(linkData, ResultBattleHandler.LastBattleRuleID);

                if (linkData.Player.ID == PlayerMng.Instance.Player.ID)
                {
                    // First update
                    if(previousPlayerRank == 0)
                    {
                        playerRankEvolution = linkData.Rank;
                    }
                    else
                    {
                        playerRankEvolution = previousPlayerRank - linkData.Rank;
                    }
                    
                    previousPlayerRank = linkData.Rank;

                }
            }

            // Some animation if we gain or drop ranks
            if (playerRankEvolution != 0)
            {
                // A gain is shown with a plus sign and the increase color, and a loss with its own
                // minus sign and the decrease color, both at the fold button's position. No change
                // shows nothing.
                FightFXsUI.Instance.SpawnFadingTextFromUICameraPosition(playerRankEvolution > 0 ? "+" + playerRankEvolution : playerRankEvolution.ToString(), true, playerRankEvolution > 0 ? FightFXsUI.TEXT_COLOR.INCREASE : FightFXsUI.TEXT_COLOR.DECREASE, leftRankingFolder.transform.position, 1f);
            }
        });
    }

    Coroutine refreshLeftRankingTimerCr;
    /// <summary>
    /// Updates the timer text every real-time second while the object is active, so it keeps
    /// ticking when Time.timeScale is 0. Tourney shows the time left in the current tournament
    /// period and also rewrites the title. EFC formats EfcSeasonEndTime as given. Other modes leave
    /// the text as it is.
    /// </summary>
    IEnumerator RefreshLeftRankingTimer()
    {
        while (this.gameObject.activeSelf)
        {
            if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.TOURNEY)
            {
                leftRankingTitleText.text = T._("Tourney ranking");
                leftRankingTimerText.text = T._("Ongoing tournament") + ": " + T._("Ends in") + " " + TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetCurrentTournamentPeriodInSecondsFromNow(), false);
            }
            else if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.EFC)
            {
                leftRankingTimerText.text = T._("EFC season ends in") + " " + TextUtils.GetTimerTextFromSecondsLeft(GameMng.Instance.ClientParameters.EfcSeasonEndTime, false);
            }

            yield return new WaitForSecondsRealtime(1);
        }
    }
    
    /// <summary>
    /// Starts folded, so the first OnFoldUnfoldLeftRankingPanel call moves the panel to anchored x
    /// 0 and the next moves it back to -900.
    /// </summary>
    bool isLeftRankingPanelFolded = true;
    public void OnFoldUnfoldLeftRankingPanel()
    {
        // Any LeanTween tween on the panel is cancelled first, so a quick second tap begins its
        // move from wherever the panel currently is.
        LeanTween.cancel(leftRankingPanel);

        TweenUtils.MoveAnchoredX(leftRankingPanel.GetComponent<RectTransform>(), isLeftRankingPanelFolded ? 0 : -900, 0.25f);

        isLeftRankingPanelFolded = !isLeftRankingPanelFolded;
    }

    /// <summary>
    /// Requests rankings.getShort with ranking set to efc for EFC battles and tourney for any other
    /// rule, including survivor. On errors the callback is never invoked. On success, each entry of
    /// the Ranking list becomes a ResultRankingLine, kept in list order.
    /// </summary>
    public void GetShortRanking(Action<List<ResultRankingLine>> onRankingLoaded)
    {
        APICall call = new APICall("rankings.getShort", new Dictionary<string, System.Object>() { { "ranking", BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.EFC ? "efc" : "tourney" } }, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                return;
            }

            var ranking = new List<ResultRankingLine>();
            foreach (var linkData in data.Get("Ranking") as List<System.Object>)
            {
                ranking.Add(new ResultRankingLine(new Data(linkData)));
            }

            if (onRankingLoaded != null)
            {
                onRankingLoaded(ranking);
            }
        }, null, false);
        API.DoSingleApiCall(call);
    }
 
    List<CharacterDialogue> dialogs = new List<CharacterDialogue>();
    /// <summary>
    /// The setter stores the caller's list object, so later changes to that list are visible
    /// through Dialogs.
    /// </summary>
    public List<CharacterDialogue> Dialogs{
      get {
        return dialogs;
      }

      set {
        dialogs = value;
      }
    }
}

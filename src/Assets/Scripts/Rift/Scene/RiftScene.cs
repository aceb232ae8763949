/*
 * Runs the battle screen of a rift run. It reads the run state from RiftMng.Instance.CurrentRift,
 * and ProcessStep switches the panels, the action prompt and the fight button to match the current
 * step. Player input comes in through OnFightButton, OnCardClicked and OnPerkClicked. Each one
 * sends a request to RiftMng and, in the success callback, animates the cards, refreshes the board
 * and calls ProcessStep again, so each completed action moves the screen on to the next step. Card
 * and perk views are instantiated under layout transforms and found again later by card position.
 * Timing relies on LeanTween delayed calls and one fight coroutine, while the flags isDrawingCard,
 * isPickingPerk and areCardsFighting block input during those animations.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RiftScene : MonoBehaviour
{
    /// <summary>
    /// Static access point used by other rift UI code. It is assigned in the constructor, so it
    /// refers to the most recently constructed RiftScene.
    /// </summary>
    public static RiftScene Instance;

    [Header("Main Camera")]
    [SerializeField] Camera mainCamera;

    [Header("Rift Arena")]
    [SerializeField] RiftArenaUI riftArenaUI;
    public RiftArenaUI RiftArenaUI { get { return riftArenaUI; } }

    [Header("Interact with 3D Scene")]
    [SerializeField] ClickOn3DScene clickOn3DScene;

    [Header("Cards Zones")]
    [SerializeField] Transform playerCardsLayout;
    /// <summary>
    /// Player cards are reparented here by SetPlayerCardsInCircle and moved back to
    /// playerCardsLayout by SetPlayerCardsBackToNormal. Lookups choose between the two layouts
    /// through arePlayerCardsInCircle.
    /// </summary>
    [SerializeField] Transform playerCardsCircleLayout;
    /// <summary>
    /// Holds one view per opponent card. ShowOpponentPerkPicked reads a child by index as if it
    /// were a card position, so child order has to follow card positions.
    /// </summary>
    [SerializeField] Transform opponentCardsLayout;
    /// <summary>
    /// Receives the candidate cards from CurrentRift.Picks during the PICK, PICK_LEADER and
    /// PICK_OCULUS steps. It is emptied by ClearCardsToPick.
    /// </summary>
    [SerializeField] Transform pickCardsLayout;
    /// <summary>
    /// Receives the candidate perks from CurrentRift.Perks during the PERKS step. It is emptied by
    /// ClearPerksToPick.
    /// </summary>
    [SerializeField] Transform pickPerksLayout;

    [Header("Other Zones")]
    [SerializeField] Transform opponentPerkFeedbackLayout;

    [Header("Stage Infos")]
    [SerializeField] StageInRiftUI stageInRiftUI;

    [Header("Player Infos")]
    [SerializeField] PlayerInRiftUI playerInRiftUI;
    public PlayerInRiftUI PlayerInRiftUI { get { return playerInRiftUI; } }

    [Header("Opponent Infos")]
    [SerializeField] OpponentInRiftUI opponentInRiftUI;
    public OpponentInRiftUI OpponentInRiftUI { get { return opponentInRiftUI; } }

    [Header("Middle Infos")]
    [SerializeField] MiddleInfosInRiftUI middleInfosInRiftUI;
    public MiddleInfosInRiftUI MiddleInfosInRiftUI { get { return middleInfosInRiftUI; } }

    [Header("Other Infos")]
    [SerializeField] OtherInfosInRiftUI otherInfosInRiftUI;
    public OtherInfosInRiftUI OtherInfosInRiftUI { get { return otherInfosInRiftUI; } }

    [Header("Fight button")]
    [SerializeField] TextMeshProUGUI fightBtnText;

    [Header("Rift Map")]
    [SerializeField] RiftMapUI riftMapUI;

    [Header("Transitions Titles")]
    [SerializeField] TransitionTitlesInRiftUI transitionTitlesRiftUI;
    public TransitionTitlesInRiftUI TransitionTitlesInRiftUI { get { return transitionTitlesRiftUI; } }

    [Header("Game Over")]
    [SerializeField] ResultInRiftUI resultInRiftUI;

    [Header("Tutorial")]
    [SerializeField] RiftTutorialUI riftTutorialUI;
    public RiftTutorialUI RiftTutorialUI { get { return riftTutorialUI; } }

    [Header("Announcements")]
    [SerializeField] GameObject playerFoundPathGroup;
    [SerializeField] Image playerFoundPathBg;
    [SerializeField] TextMeshProUGUI playerFoundPathText;


    [Header("Prefabs")]
    [SerializeField] GameObject riftCardPrefab;
    /// <summary>
    /// Used in place of riftCardPrefab for opponent cards when the stage weather is SANDSTORM. Both
    /// prefabs are read through the RiftCardPrefab component.
    /// </summary>
    [SerializeField] GameObject riftHiddenCardPrefab;
    [SerializeField] GameObject riftPerkPrefab;

    [Header("Particles")]
    [SerializeField] ParticleSystem koFightParticles;

    [Header("Fight KO elements")]
    [SerializeField] GameObject fightKoBorderImg;

    [Header("Enter Prismatic Elements")]
    [SerializeField] GameObject prismaticModeParticles;
    [SerializeField] GameObject prismaticModeText;

    // Cards
    RiftCardPrefab pickedCardPrefab;
    /// <summary>
    /// The hand card the player first selected for a swap, or as the target of a pick. While it is
    /// set, OnCardClicked skips the pick-selection branch, and a second click on a glowing hand
    /// card performs the switch.
    /// </summary>
    RiftCardPrefab switchCardPrefab;
    /// <summary>
    /// The targetable perk waiting for the player to choose a card. OnCardClicked then sends that
    /// card's position as the perk target.
    /// </summary>
    RiftPerkPrefab pickedPerkPrefab;
    /// <summary>
    /// Set while a PickRiftPerk request is pending. Both the success and the failure callbacks
    /// clear it, and OnPerkClicked and the perk branch of OnCardClicked ignore clicks while it is
    /// true.
    /// </summary>
    bool isPickingPerk = false;
    /// <summary>
    /// Set while a leader, oculus or card pick is being sent and animated. It is cleared inside the
    /// 0.35 s delayed call that refreshes the hand, so extra clicks on glowing cards before then
    /// are ignored.
    /// </summary>
    bool isDrawingCard = false;
    bool arePlayerCardsInCircle = false;
    public bool ArePlayerCardsInCircle { get { return arePlayerCardsInCircle; } }
    /// <summary>
    /// True from StartVersus until the ShowTotalDamages callback. OnCardClicked uses it to refuse
    /// card switching while the fight plays.
    /// </summary>
    bool areCardsFighting = false;
    public bool AreCardsFighting { get { return areCardsFighting; } }

    // Dialogs
    public List<CharacterDialogue> Dialogs { get { return dialogs; } }
    /// <summary>
    /// Queue of character dialogs for this rift. PlayNextDialog consumes it from the front, and
    /// entering the MAP step replaces it with an empty list.
    /// </summary>
    List<CharacterDialogue> dialogs = new List<CharacterDialogue>();
    /// <summary>
    /// Set by every in-stage step, including REST, SHIELD and TRAINING. The MAP step checks it, so
    /// rewards and objective notifications appear only when the map follows a stage, not when the
    /// screen opens straight onto the map.
    /// </summary>
    bool wasInStage = false;
    /// <summary>
    /// Last seen value of CurrentRift.PrismaticMode. The prismatic intro plays only on a
    /// false-to-true change, and OnEnable resyncs it so the intro does not replay when the view is
    /// shown again.
    /// </summary>
    bool oldIsPrismaticMode = false;
    /// <summary>
    /// Seconds since the mouse button was last held. After 10 s a dialog is played and the timer
    /// restarts.
    /// </summary>
    float afkTime = 0f;

    /// <summary>
    /// Handle passed by ref to Coroutines.SecureStart for the fight animation.
    /// </summary>
    Coroutine animateVersusCr;

    // === INIT ===
    public RiftScene()
    {
        // Runs when Unity constructs the component, before OnEnable, so Instance is already set
        // when the first refresh runs.
        Instance = this;
    }
    /// <summary>
    /// Rebuilds the whole screen from the current run each time the view is enabled. It refreshes
    /// the arena, the dialogs, the player hand and the info panels, then lets ProcessStep show
    /// whatever the current step needs.
    /// </summary>
    protected void OnEnable()
    {
        riftArenaUI.Refresh();
        this.LoadDialogs();

        ShowPlayerCards();
        stageInRiftUI.RefreshStageInfos();
        playerInRiftUI.RefreshPlayerInfos();

        clickOn3DScene.CanHover = true;

        riftTutorialUI.ShowTutorial();
        middleInfosInRiftUI.RefreshWinrates(false);

        // Captured before ProcessStep so that a run already in prismatic mode does not trigger the
        // intro animation on entry.
        oldIsPrismaticMode = RiftMng.Instance.CurrentRift.PrismaticMode;

        this.ProcessStep();

        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "RiftBattleView");
    }
    protected void OnDisable()
    {
        SoundMng.Instance.StopAmbience(true);
        SoundMng.Instance.StopWeather(true);
    }

    /// <summary>
    /// Idle timer. Only a held left mouse button resets afkTime, so with no input a dialog attempt
    /// happens roughly every 10 s until the dialog queue is empty.
    /// </summary>
    protected void Update()
    {
        afkTime += Time.deltaTime;
        if (Input.GetMouseButton(0))
        {
            afkTime = 0f;
        }
        if (afkTime > 10f)
        {
            PlayNextDialog();

            afkTime = 0f;
        }
    }

    // === METHODS ===
    public void ProcessStep(bool refreshArena = false)
    {
        if (refreshArena)
        {
            riftArenaUI.Refresh();
            LoadDialogs();

            RefreshPlayerCards();
            playerInRiftUI.RefreshPlayerInfos();
        }


        // Detects only the change from normal to prismatic mode. Once oldIsPrismaticMode is true
        // it stays true for the life of this view, so the intro plays at most once per enable.
        if (!oldIsPrismaticMode && RiftMng.Instance.CurrentRift.PrismaticMode)
        {
            oldIsPrismaticMode = true;
            ShowEnterPrismaticMode();
        }

        switch (RiftMng.Instance.CurrentRift.Step)
        {
            case RiftConfig.STEP.NO_RUN:
                // No active run, so the scene hands control back to the home screen.
                ScenesMng.Instance.ShowHome();
                break;
            case RiftConfig.STEP.PICK_LEADER:
                wasInStage = true;
                otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
                opponentInRiftUI.gameObject.SetActive(false);
                middleInfosInRiftUI.HideMiddleZone();
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("Pick a leader or skip")
                    .Translate();
                stageInRiftUI.BounceActionText();
                ShowCardsToPick();
                break;
            case RiftConfig.STEP.PICK:
                wasInStage = true;
                otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
                // The opponent panel is shown only while the opponent has lives left. During PLAY
                // it is shown unconditionally.
                opponentInRiftUI.gameObject.SetActive(RiftMng.Instance.CurrentRift.OpponentLives > 0);
                opponentInRiftUI.RefreshOpponentInfos();
                middleInfosInRiftUI.ShowMiddleZone(true);
                middleInfosInRiftUI.RefreshWinrates(false);
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("Pick a card or skip")
                    .Translate();
                stageInRiftUI.BounceActionText();
                ShowCardsToPick();
                break;
            case RiftConfig.STEP.PERKS:
                wasInStage = true;
                otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
                opponentInRiftUI.gameObject.SetActive(RiftMng.Instance.CurrentRift.OpponentLives > 0);
                opponentInRiftUI.RefreshOpponentInfos();
                middleInfosInRiftUI.ShowMiddleZone(true);
                middleInfosInRiftUI.RefreshWinrates(false);
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("Pick a perk")
                    .Translate();
                stageInRiftUI.BounceActionText();
                stageInRiftUI.RefreshStageInfos();
                ShowPerksToPick();
                break;
            case RiftConfig.STEP.PLAY:
                wasInStage = true;
                // The fight transition title is shown each time ProcessStep lands on PLAY,
                // including after a round that did not end the stage.
                transitionTitlesRiftUI.ShowFightTransition(null);
                otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("place your cards and fight")
                    .Translate();
                stageInRiftUI.BounceActionText();
                stageInRiftUI.RefreshStageInfos();
                opponentInRiftUI.gameObject.SetActive(true);
                // When an opponent perk is pending, the panel refresh is left to
                // ShowOpponentPerkPicked, which calls RefreshOpponentInfos for some perk kinds
                // after its animation.
                if (RiftMng.Instance.CurrentRift.LastOpponentPerk == null)
                {
                    opponentInRiftUI.RefreshOpponentInfos();
                }


                middleInfosInRiftUI.ShowMiddleZone(false);
                middleInfosInRiftUI.RefreshWinrates(true);

                // The opponent hand is brought in first. The pending opponent perk is shown 0.5 s
                // after ShowOpponent invokes its callback, and that callback fires as soon as the
                // opponent cards are scheduled to enter.
                ShowOpponent(() =>
                {
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        ShowOpponentPerkPicked();
                    });
                });
                break;
            case RiftConfig.STEP.MAP:
                // Perks may still be on the board when the run jumps to the map, so they are sent
                // out through the portals and cleared 1.5 s later.
                HidePerksInPortals();

                dialogs = new List<CharacterDialogue>();

                riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.WIN);

                opponentInRiftUI.gameObject.SetActive(false);
                otherInfosInRiftUI.RefreshPlayerInfos(stageInRiftUI.IsSmall);
                // The 1.25 s delay lets exit animations finish before the stage objects are
                // destroyed and the map is shown.
                LeanTween.delayedCall(1.25f, () =>
                {
                    if (wasInStage)
                    {
                        if (RiftMng.Instance.CurrentRift != null && RiftMng.Instance.CurrentRift.FirstMapPath.Rewards != null)
                        {
                            SoundMng.Instance.PlaySFX("rift_reward");

                            if (RiftMng.Instance.CurrentRift.FirstMapPath.Rewards.Count > 0)
                            {
                                // Rewards are shown when there are at least two, or when the
                                // single reward's type is not "theriftxp" (compared in lower
                                // case). A lone reward of that type only plays the sound.
                                if (RiftMng.Instance.CurrentRift.FirstMapPath.Rewards.Count >= 2 || !RiftMng.Instance.CurrentRift.FirstMapPath.Rewards[0].Type.ToLower().Equals("theriftxp"))
                                {
                                    LightRewardsView.Instance.ShowRewards(RiftMng.Instance.CurrentRift.FirstMapPath.Rewards);
                                }
                            }
                        }
                        if(RiftMng.Instance.CurrentRift != null && RiftMng.Instance.CurrentRift.FirstMapPath.DoneAchievementID != 0)
                        {
                            // The achievement ID is added only once, so repeated map steps do not
                            // queue duplicate objective notifications.
                            if(!RiftObjectivesView.Instance.NotificationObjectivesIDs.Contains(RiftMng.Instance.CurrentRift.FirstMapPath.DoneAchievementID))
                            {
                                RiftObjectivesView.Instance.NotificationObjectivesIDs.Add(RiftMng.Instance.CurrentRift.FirstMapPath.DoneAchievementID);
                            }
                        }
                    }
                    // Destroys every opponent card, pick card and perk view, so the next stage
                    // starts with empty layouts and ShowOpponent will instantiate a fresh opponent
                    // hand.
                    ClearOpponentCards();
                    ClearCardsToPick();
                    ClearPerksToPick();
                    wasInStage = false;
                    riftMapUI.ShowMap();
                });
                break;
            case RiftConfig.STEP.GAMEOVER:
                // Game over is not an in-stage step, so a later MAP step will not grant rewards
                // from it.
                wasInStage = false;

                opponentInRiftUI.gameObject.SetActive(false);
                riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.WIN);

                resultInRiftUI.ShowGameOver();
                resultInRiftUI.RefreshGameOverInfos();
                break;

            case RiftConfig.STEP.REST:
                wasInStage = true;

                opponentInRiftUI.gameObject.SetActive(false);
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("You have been healed of {0}{1}{2} HP",
                    new List<object> { "<color=#00FFED>", RiftMng.Instance.CurrentRift.RestHeal, "</color>" })
                    .Translate();
                stageInRiftUI.BounceActionText();
                fightBtnText.GetComponent<Translatable>()
                    .T_Start("Rest")
                    .Translate();
                // REST, SHIELD and TRAINING only wait for the player to press the button, and
                // OnFightButton then ends the step on the RiftMng side.
                fightBtnText.GetComponentInParent<Button>().interactable = true;
                break;
            case RiftConfig.STEP.SHIELD:
                wasInStage = true;

                opponentInRiftUI.gameObject.SetActive(false);
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("You got {0}{1}{2} shield points",
                    new List<object> { "<color=#00FFED>", RiftMng.Instance.CurrentRift.GeneratedShields, "</color>" })
                    .Translate();
                stageInRiftUI.BounceActionText();
                fightBtnText.GetComponent<Translatable>()
                    .T_Start("Ready")
                    .Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = true;
                break;
            case RiftConfig.STEP.TRAINING:
                wasInStage = true;

                opponentInRiftUI.gameObject.SetActive(false);
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("Your characters got {0}{1}{2} power",
                    new List<object> { "<color=#00FFED>", RiftMng.Instance.CurrentRift.AddedPower, "</color>" })
                    .Translate();
                stageInRiftUI.BounceActionText();
                fightBtnText.GetComponent<Translatable>()
                    .T_Start("Ready")
                    .Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = true;
                break;
            case RiftConfig.STEP.PICK_OCULUS:
                wasInStage = true;
                otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
                opponentInRiftUI.gameObject.SetActive(false);
                middleInfosInRiftUI.HideMiddleZone();
                stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>()
                    .T_Start("Pick an Oculus or skip")
                    .Translate();
                stageInRiftUI.BounceActionText();
                ShowCardsToPick();
                break;
        }
    }

    /// <summary>
    /// Asynchronously replaces dialogs with the rift's dialog list. This happens only when the
    /// dialogs setting index is above zero; otherwise the current list is kept as is.
    /// </summary>
    void LoadDialogs()
    {
        if(SettingsMng.Instance.CurrentCharacterDialogsIndex > 0)
        {
            FightDialogsHandler.GetDialogsForTheRift(d =>
            {
                dialogs = d;
            });
        }
    }
    /// <summary>
    /// Plays the first dialog in the queue whose ID is not in
    /// BattleMng.Instance.AlreadyPlayedDialogs. Dialogs already played are dropped along the way,
    /// and the played dialog is removed too. Example: with queue [A(played), B, C], A and B are
    /// removed, B is played, and C stays. An empty queue does nothing.
    /// </summary>
    void PlayNextDialog()
    {
        while(dialogs.Count > 0)
        {
            if (BattleMng.Instance.AlreadyPlayedDialogs.Contains(dialogs[0].ID))
            {
                dialogs.RemoveAt(0);
            }
            else
            {
                RiftFXsUI.Instance.PlayDialog(dialogs[0]);
                dialogs.RemoveAt(0);
                break;
            }
        }
    }
    /// <summary>
    /// Plays the prismatic entry effect. The text pops from scale 0 with an ease-out-back over 0.2
    /// s and is held for 0.5 s. After a second 0.2 s tween it is hidden together with the
    /// particles.
    /// </summary>
    void ShowEnterPrismaticMode()
    {
        SoundMng.Instance.PlaySFX("rift_prismatic_mode");
        prismaticModeText.transform.localScale = Vector3.zero;
        prismaticModeText.SetActive(true);
        prismaticModeParticles.SetActive(true);
        PlayerInRiftUI.BounceLife();
        LeanTween.scale(prismaticModeText, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            LeanTween.delayedCall(0.5f, () =>
            {
                LeanTween.scale(prismaticModeText, Vector3.one, 0.2f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                {
                    prismaticModeText.SetActive(false);
                    prismaticModeParticles.SetActive(false);
                });
            });
        });
    }
    /// <summary>
    /// Replaces the pick cards with CurrentRift.Picks, waiting for earlier content to leave first.
    /// Opponent cards add 0.33 s and perks add 1.5 s to the wait, so with both on screen the new
    /// picks arrive after 1.83 s. With neither, they arrive at once.
    /// </summary>
    void ShowCardsToPick()
    {
        ClearCardsToPick();

        float delay = 0f;
        // activeInHierarchy tells whether the layout is currently shown. An inactive layout adds
        // no wait and is not animated out.
        if (opponentCardsLayout.gameObject.activeInHierarchy)
        {
            foreach(Transform child in opponentCardsLayout)
            {
                child.GetComponent<RiftCardPrefab>().OnExitArena();
            }
            LeanTween.delayedCall(0.33f, () =>
            {
                opponentCardsLayout.gameObject.SetActive(false);
            });
            delay += 0.33f;
        }

        if (pickPerksLayout.gameObject.activeInHierarchy)
        {
            foreach (Transform child in pickPerksLayout)
            {
                child.GetComponent<RiftPerkPrefab>().OnExitArena();
            }
            LeanTween.delayedCall(1.5f, () =>
            {
                pickPerksLayout.gameObject.SetActive(false);
                ClearPerksToPick();
            });
            delay += 1.5f;
        }

        LeanTween.delayedCall(delay, () =>
        {
            fightBtnText.GetComponent<Translatable>()
                .T_Start("Skip")
                .Translate();
            fightBtnText.GetComponentInParent<Button>().interactable = true;

            pickCardsLayout.gameObject.SetActive(true);
            foreach (RiftCard card in RiftMng.Instance.CurrentRift.Picks)
            {
                var cardGo = Instantiate(riftCardPrefab, pickCardsLayout, false);
                cardGo.GetComponent<RiftCardPrefab>().SetCard(card);
                cardGo.GetComponent<RiftCardPrefab>().OnEnterArenaByPortal();

                // Cards with faction ID 7 show their bonus indicator; all other cards hide it.
                if (card.FactionID == 7)
                {
                    cardGo.GetComponent<RiftCardPrefab>().ShowBonus();
                }
                else
                {
                    cardGo.GetComponent<RiftCardPrefab>().HideBonus();
                }
            }
        });
    }
    /// <summary>
    /// Same staging as ShowCardsToPick, but for perks. The fight button is locked right away rather
    /// than after the delay, because a perk must be chosen and there is no skip.
    /// </summary>
    void ShowPerksToPick()
    {
        ClearPerksToPick();

        float delay = 0f;
        if (opponentCardsLayout.gameObject.activeInHierarchy)
        {
            foreach (Transform child in opponentCardsLayout)
            {
                child.GetComponent<RiftCardPrefab>().OnExitArena();
            }
            LeanTween.delayedCall(0.33f, () =>
            {
                opponentCardsLayout.gameObject.SetActive(false);
            });
            delay += 0.33f;
        }

        if (pickCardsLayout.gameObject.activeInHierarchy)
        {
            foreach (Transform child in pickCardsLayout)
            {
                // Pick cards leave through the portal without the flag that the pick animations
                // pass as true.
                child.GetComponent<RiftCardPrefab>().OnExitArenaByPortal(false);
            }
            LeanTween.delayedCall(1.5f, () =>
            {
                pickCardsLayout.gameObject.SetActive(false);
                ClearCardsToPick();
            });
            delay += 1.5f;
        }

        fightBtnText.GetComponent<Translatable>()
            .T_Start("Locked")
            .Translate();
        fightBtnText.GetComponentInParent<Button>().interactable = false;

        LeanTween.delayedCall(delay, () =>
        {
            pickPerksLayout.gameObject.SetActive(true);
            foreach (RiftPerk perk in RiftMng.Instance.CurrentRift.Perks)
            {
                var perkGo = Instantiate(riftPerkPrefab, pickPerksLayout, false);
                perkGo.GetComponent<RiftPerkPrefab>().SetPerk(perk);
                perkGo.GetComponent<RiftPerkPrefab>().OnEnterArena();
            }
        });
    }
    /// <summary>
    /// Sends every perk view out and, 1.5 s later, hides the layout and destroys the views. It does
    /// nothing if the perk layout is not shown.
    /// </summary>
    void HidePerksInPortals()
    {
        if (pickPerksLayout.gameObject.activeInHierarchy)
        {
            foreach (Transform child in pickPerksLayout)
            {
                child.GetComponent<RiftPerkPrefab>().OnExitArena();
            }
            LeanTween.delayedCall(1.5f, () =>
            {
                pickPerksLayout.gameObject.SetActive(false);
                ClearPerksToPick();
            });
        }
    }
    /// <summary>
    /// Clears the pick cards and perks (up to 1.5 s each, so up to 3 s), then arms the Fight button
    /// and shows the opponent hand. The callback runs once the cards have been told to enter, which
    /// is before any 0.5 s card swap has finished.
    /// </summary>
    void ShowOpponent(UnityAction onOpponentShown)
    {
        float delay = 0f;
        if (pickCardsLayout.gameObject.activeInHierarchy)
        {
            foreach (Transform child in pickCardsLayout)
            {
                child.GetComponent<RiftCardPrefab>().OnExitArenaByPortal(false);
            }
            LeanTween.delayedCall(1.5f, () =>
            {
                pickCardsLayout.gameObject.SetActive(false);
                ClearCardsToPick();
            });
            delay += 1.5f;
        }

        if (pickPerksLayout.gameObject.activeInHierarchy)
        {
            foreach (Transform child in pickPerksLayout)
            {
                child.GetComponent<RiftPerkPrefab>().OnExitArena();
            }
            LeanTween.delayedCall(1.5f, () =>
            {
                pickPerksLayout.gameObject.SetActive(false);
                ClearPerksToPick();
            });
            delay += 1.5f;
        }

        LeanTween.delayedCall(delay, () =>
        {
            fightBtnText.GetComponent<Translatable>()
                .T_Start("Fight")
                .Translate();
            fightBtnText.GetComponentInParent<Button>().interactable = true;

            opponentCardsLayout.gameObject.SetActive(true);

            // Opponent views are built only when the layout is empty, so between rounds of the
            // same stage the existing views are reused and updated below.
            if (opponentCardsLayout.childCount <= 0)
            {
                foreach (RiftCard card in RiftMng.Instance.CurrentRift.OpponentHand.Cards)
                {
                    // In a sandstorm the opponent cards use the hidden-card prefab. The card data
                    // is still set on it.
                    GameObject prefab = RiftMng.Instance.CurrentRift.Stage.GetWeather() == RiftConfig.WEATHER.SANDSTORM ? riftHiddenCardPrefab : riftCardPrefab;
                    Instantiate(prefab, opponentCardsLayout, false).GetComponent<RiftCardPrefab>().SetCard(card);
                }
            }

            foreach (Transform child in opponentCardsLayout)
            {
                var rCP = child.GetComponent<RiftCardPrefab>();
                // Compares the shown character with the hand's card at the same position. Example:
                // the view at position 2 shows character 10 but the hand now has 14 there, so
                // after 0.5 s the view is set to the new card and re-enters through the portal.
                // Unchanged cards simply re-enter.
                if (rCP.CurrentCharacterID != RiftMng.Instance.CurrentRift.OpponentHand.GetCardAtPosition(rCP.Card.Position).CharacterID)
                {
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        rCP.SetCard(RiftMng.Instance.CurrentRift.OpponentHand.GetCardAtPosition(rCP.Card.Position));
                        rCP.OnEnterArenaByPortal();
                    });
                }
                else
                {
                    rCP.OnEnterArena();
                }
            }

            if(onOpponentShown!=null) onOpponentShown();
        });
    }

    /// <summary>
    /// Builds one view per card in the player's hand, marked InPlayerHand so OnCardClicked treats
    /// it as a swap or pick target.
    /// </summary>
    void ShowPlayerCards()
    {
        ClearPlayerCards();
        foreach (RiftCard card in RiftMng.Instance.CurrentRift.PlayerHand.Cards)
        {
            var cardGo = Instantiate(riftCardPrefab, playerCardsLayout, false);
            cardGo.GetComponent<RiftCardPrefab>().InPlayerHand = true;
            cardGo.GetComponent<RiftCardPrefab>().SetCard(card);
            cardGo.GetComponent<RiftCardPrefab>().OnEnterArena();
        }
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame, so the children are still listed while this
    /// loop runs. The ClearOpponentCards, ClearCardsToPick and ClearPerksToPick methods below
    /// behave the same way.
    /// </summary>
    void ClearPlayerCards()
    {
        foreach (Transform child in playerCardsLayout)
        {
            Destroy(child.gameObject);
        }
    }
    void ClearOpponentCards()
    {
        foreach (Transform child in opponentCardsLayout)
        {
            Destroy(child.gameObject);
        }
    }
    /// <summary>
    /// Looks up a card view by the card's in-rift ID, checking the player hand before the opponent
    /// hand, and returns null when neither has it. The search covers playerCardsLayout only, so
    /// player cards parented to the circle layout are not found.
    /// </summary>
    public RiftCardPrefab GetCardByInRiftID(int inRiftID)
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            if (prefab.Card.ID == inRiftID)
            {
                return prefab;
            }
        }
        foreach (RiftCardPrefab prefab in opponentCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            if (prefab.Card.ID == inRiftID)
            {
                return prefab;
            }
        }
        return null;
    }
    void ClearCardsToPick()
    {
        foreach (Transform child in pickCardsLayout)
        {
            Destroy(child.gameObject);
        }
    }
    void ClearPerksToPick()
    {
        foreach (Transform child in pickPerksLayout)
        {
            Destroy(child.gameObject);
        }
    }


    // === LEVEL BUTTONS ===
    public void OnFightButton()
    {
        switch (RiftMng.Instance.CurrentRift.Step)
        {
            case RiftConfig.STEP.PICK_LEADER:
                // In the tutorial rift, skipping is refused until riftTutorialUI allows it. The
                // button then stays as it was.
                if(riftTutorialUI.IsTutorialRift() && !riftTutorialUI.CanSkip())
                {
                    break;
                }
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                // Any pending swap selection is dropped and the glows removed before skipping, so
                // no half-finished selection outlives the step.
                if (switchCardPrefab != null)
                {
                    switchCardPrefab.OnDeselect();
                    switchCardPrefab = null;
                }
                UnglowAllCards();
                RiftMng.Instance.SkipPickRiftLeader(() =>
                {
                    ProcessStep();
                });
                break;
            case RiftConfig.STEP.PICK:
                if (riftTutorialUI.IsTutorialRift() && !riftTutorialUI.CanSkip())
                {
                    break;
                }
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                if (switchCardPrefab != null)
                {
                    switchCardPrefab.OnDeselect();
                    switchCardPrefab = null;
                }
                UnglowAllCards();
                RiftMng.Instance.SkipPickRiftCard(() =>
                {
                    ProcessStep();
                });
                break;
            case RiftConfig.STEP.PLAY:
                if(!riftTutorialUI.CanDoAction(RiftConfig.TUTORIAL_ACTION.FIGHT))
                {
                    break;
                }
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                if (switchCardPrefab != null)
                {
                    switchCardPrefab.OnDeselect();
                    switchCardPrefab = null;
                    UnglowAllCards();
                }
                // The callback receives one bool per board position (true when the player wins
                // that matchup) and the damage total. It decides whether the round ended the stage
                // by checking the lives after the round.
                RiftMng.Instance.PlayRiftRound((List<bool> results,int damages) =>
                {
                    stageInRiftUI.PickPerkTitleText.GetComponent<Translatable>().T_Start("Watch the fight").Translate();
                    stageInRiftUI.BounceActionText();

                    bool isKO = false;
                    // A KO is either side dropping to zero lives or below. It switches
                    // AnimateVersus to the collapsing animation instead of the card-by-card one.
                    if (RiftMng.Instance.CurrentRift.OpponentLives <= 0 || RiftMng.Instance.CurrentRift.PlayerLives <= 0)
                    {
                        isKO = true;
                    }

                    StartVersus(results,damages,isKO);                    
                });
                break;
            case RiftConfig.STEP.GAMEOVER:
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                // At game over the button is only disabled; no request is sent from here.
                break;

            case RiftConfig.STEP.REST:
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                RiftMng.Instance.EndRiftRest(() =>
                {
                    ProcessStep();
                });
                break;
            case RiftConfig.STEP.SHIELD:
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                RiftMng.Instance.EndRiftShield(() =>
                {
                    ProcessStep();
                });
                break;
            case RiftConfig.STEP.TRAINING:
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                RiftMng.Instance.EndRiftTraining(() =>
                {
                    // Training changes the players' card power, so the hand is refreshed first,
                    // and the step is advanced 0.5 s later to let that refresh show.
                    RefreshPlayerCards();
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        ProcessStep();
                    });
                });
                break;
            case RiftConfig.STEP.PICK_OCULUS:
                if (riftTutorialUI.IsTutorialRift() && !riftTutorialUI.CanSkip())
                {
                    break;
                }
                fightBtnText.GetComponent<Translatable>().T_Start("Wait...").Translate();
                fightBtnText.GetComponentInParent<Button>().interactable = false;
                if (switchCardPrefab != null)
                {
                    switchCardPrefab.OnDeselect();
                    switchCardPrefab = null;
                }
                UnglowAllCards();
                RiftMng.Instance.SkipPickRiftOculus(() =>
                {
                    ProcessStep();
                });
                break;
        }
    }

    /// <summary>
    /// Handles a click on any card view. The branches are checked in order. First comes choosing a
    /// pickable card while no swap is pending; then applying that picked card to a glowing hand
    /// card; then applying a selected perk to a glowing card; last, starting, cancelling or
    /// completing a swap between two hand cards. Only the first matching branch runs.
    /// </summary>
    public void OnCardClicked(RiftCardPrefab cardPrefab)
    {
        if (cardPrefab.Card.Pickable && switchCardPrefab == null)
        {
            if (cardPrefab.Card.IsLeader)
            {
                // A leader can be chosen only in the PICK_LEADER step and only when the tutorial
                // allows the LEADER action. Oculus and plain cards have their own step checks
                // below.
                if (RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.PICK_LEADER || !riftTutorialUI.CanDoAction(RiftConfig.TUTORIAL_ACTION.LEADER))
                {
                    return;
                }
                // Clicking the already selected card cancels the selection and removes the glows.
                // Clicking another card moves the selection to it.
                if (pickedCardPrefab == cardPrefab)
                {
                    pickedCardPrefab.OnDeselect();
                    pickedCardPrefab = null;
                    UnglowAllCards();

                    riftTutorialUI.ShowDrawArrow();
                }
                else
                {
                    if (pickedCardPrefab != null)
                    {
                        pickedCardPrefab.OnDeselect();
                    }
                    pickedCardPrefab = cardPrefab;
                    pickedCardPrefab.OnSelect();
                    riftTutorialUI.ShowSwitchArrow1();
                    SoundMng.Instance.PlaySFX("rift_card_click");

                    // If the hand already holds a leader, only leader cards glow, so the new
                    // leader can only replace one. Otherwise every hand card glows as a valid
                    // target.
                    if (RiftMng.Instance.CurrentRift.PlayerHand.Cards.FirstOrDefault(c => c.IsLeader) != null)
                    {
                        GlowLeaderCards();
                    }
                    else
                    {
                        GlowReplaceableCards();
                    }
                }
            }
            else if (cardPrefab.Card.IsOculus)
            {
                if (RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.PICK_OCULUS)
                {
                    return;
                }
                if (pickedCardPrefab == cardPrefab)
                {
                    pickedCardPrefab.OnDeselect();
                    pickedCardPrefab = null;
                    UnglowAllCards();

                    riftTutorialUI.ShowDrawArrow();
                }
                else
                {
                    if (pickedCardPrefab != null)
                    {
                        pickedCardPrefab.OnDeselect();
                    }
                    pickedCardPrefab = cardPrefab;
                    pickedCardPrefab.OnSelect();
                    riftTutorialUI.ShowSwitchArrow1();
                    SoundMng.Instance.PlaySFX("rift_card_click");

                    // Same rule as for leaders: an existing oculus in the hand limits the targets
                    // to oculus cards.
                    if (RiftMng.Instance.CurrentRift.PlayerHand.Cards.FirstOrDefault(c => c.IsOculus) != null)
                    {
                        GlowOculusCards();
                    }
                    else
                    {
                        GlowReplaceableCards();
                    }
                }
            }
            else
            {
                if (RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.PICK || !riftTutorialUI.CanDoAction(RiftConfig.TUTORIAL_ACTION.DRAW))
                {
                    return;
                }
                if (pickedCardPrefab == cardPrefab)
                {
                    pickedCardPrefab.OnDeselect();
                    pickedCardPrefab = null;
                    UnglowAllCards();

                    riftTutorialUI.ShowDrawArrow();
                }
                else
                {
                    if (pickedCardPrefab != null)
                    {
                        pickedCardPrefab.OnDeselect();
                    }
                    pickedCardPrefab = cardPrefab;
                    pickedCardPrefab.OnSelect();
                    riftTutorialUI.ShowSwitchArrow1();
                    SoundMng.Instance.PlaySFX("rift_card_click");
                    GlowReplaceableCards();
                }
            }
        }
        else if (pickedCardPrefab != null && cardPrefab.IsGlowing)
        {
            if (isDrawingCard)
            {
                return;
            }

            UnglowAllCards();
            isDrawingCard = true;

            if (pickedCardPrefab.Card.IsLeader)
            {
                SoundMng.Instance.PlaySFX("rift_card_pick_leader");
                // The selection is copied because pickedCardPrefab is set to null right after the
                // request is sent, before the success callback runs.
                var pickedCardPrefabTemp = pickedCardPrefab;
                RiftMng.Instance.PickRiftLeader(pickedCardPrefab.Card.Position, cardPrefab.Card.Position, () =>
                {
                    // The picked view flies onto the target's spot while the target leaves through
                    // the portal. After 0.35 s the target view comes back in and the hand refresh
                    // writes the new card into it.
                    pickedCardPrefabTemp.MoveTo(cardPrefab.transform.position, -4f);
                    cardPrefab.OnExitArenaByPortal(true);
                    LeanTween.delayedCall(0.35f, () =>
                    {
                        cardPrefab.OnInstantEnterArena();
                        RefreshPlayerCards();
                        riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.LEADER);
                        ProcessStep();
                        isDrawingCard = false;
                    });
                });
            }
            else if (pickedCardPrefab.Card.IsOculus)
            {
                SoundMng.Instance.PlaySFX("rift_card_pick_leader");
                var pickedCardPrefabTemp = pickedCardPrefab;
                RiftMng.Instance.PickRiftOculus(pickedCardPrefab.Card.Position, cardPrefab.Card.Position, () =>
                {
                    pickedCardPrefabTemp.MoveTo(cardPrefab.transform.position, -4f);
                    cardPrefab.OnExitArenaByPortal(true);
                    LeanTween.delayedCall(0.35f, () =>
                    {
                        cardPrefab.OnInstantEnterArena();
                        RefreshPlayerCards();
                        ProcessStep();
                        isDrawingCard = false;
                    });
                });
            }
            else 
            {
                SoundMng.Instance.PlaySFX("rift_card_pick");
                var pickedCardPrefabTemp = pickedCardPrefab;
                RiftMng.Instance.PickRiftCard(pickedCardPrefab.Card.Position, cardPrefab.Card.Position, () =>
                {
                    pickedCardPrefabTemp.MoveTo(cardPrefab.transform.position, -4f);
                    cardPrefab.OnExitArenaByPortal(true);
                    LeanTween.delayedCall(0.35f, () =>
                    {
                        cardPrefab.OnInstantEnterArena();
                        RefreshPlayerCards();
                        riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.DRAW);
                        ProcessStep();
                        isDrawingCard = false;
                    });
                });
            }
            // Cleared at once, whether or not the request later succeeds, so the next click starts
            // a new selection.
            pickedCardPrefab = null;
        }
        else if (pickedPerkPrefab != null && cardPrefab.IsGlowing)
        {
            if (isPickingPerk)
            {
                return;
            }
            UnglowAllCards();
            pickedPerkPrefab.PlayPerkSound();
            isPickingPerk = true;
            // Applies the selected perk to the clicked card's position. On failure the perk views
            // are deselected and the lock is released, but the board is not refreshed.
            RiftMng.Instance.PickRiftPerk(pickedPerkPrefab.Perk.Position, cardPrefab.Card.Position, () =>
            {
                // The true argument is passed through to RefreshPlayerCards as delayLeaderPower.
                RefreshPlayerCards(true);
                playerInRiftUI.RefreshPlayerInfos();
                riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.PERK);
                ProcessStep();
                isPickingPerk = false;

            }, () =>
            {
                foreach (Transform child in pickPerksLayout.transform)
                {
                    child.GetComponent<RiftPerkPrefab>().OnDeselect();
                }
                isPickingPerk = false;
            });
            pickedPerkPrefab = null;
        }
        else if(!areCardsFighting && riftTutorialUI.CanDoAction(RiftConfig.TUTORIAL_ACTION.SWITCH))
        {
            if (switchCardPrefab == null)
            {
                // The first click must be on a hand card without NoSwitch. GlowSwitchableCards
                // then lights every other switchable card as a valid second choice.
                if (cardPrefab.InPlayerHand && !cardPrefab.NoSwitch)
                {
                    switchCardPrefab = cardPrefab;
                    switchCardPrefab.OnSelect();
                    riftTutorialUI.ShowSwitchArrow2();
                    SoundMng.Instance.PlaySFX("rift_card_click");

                    GlowSwitchableCards();
                }
            }
            else
            {
                if (switchCardPrefab == cardPrefab)
                {
                    switchCardPrefab.OnDeselect();
                    riftTutorialUI.ShowSwitchArrow1();
                    switchCardPrefab = null;
                    UnglowAllCards();
                }
                else
                {
                    // The glow check limits the second click to cards lit by GlowSwitchableCards.
                    if (cardPrefab.InPlayerHand && cardPrefab.IsGlowing)
                    {
                        SoundMng.Instance.PlaySFX("rift_card_switch");
                        var switchCardPrefabTemp = switchCardPrefab;
                        RiftMng.Instance.SwitchCards(switchCardPrefab.Card.Position, cardPrefab.Card.Position, () =>
                        {
                            // The two views swap places with different depth offsets (-8 and -4)
                            // so that they stay apart visually while crossing. After 0.25 s the
                            // hand refresh writes the swapped cards, and the winrates and info
                            // panel are updated for the new order.
                            switchCardPrefabTemp.MoveTo(cardPrefab.transform.position, -8f);
                            cardPrefab.MoveTo(switchCardPrefabTemp.transform.position, -4f);
                            LeanTween.delayedCall(0.25f, () =>
                            {
                                RefreshPlayerCards();

                                cardPrefab.OnInstantEnterArena();
                                switchCardPrefabTemp.OnInstantEnterArena();
                                switchCardPrefabTemp = null;

                                middleInfosInRiftUI.RefreshWinrates(false);
                                otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
                                riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.SWITCH);
                            });
                        });
                        // The selection is cleared synchronously after the request is sent, so the
                        // callback works only through switchCardPrefabTemp.
                        switchCardPrefab.OnDeselect();
                        switchCardPrefab = null;
                        UnglowAllCards();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles a click on a perk, but only in the PERKS step and only when no perk request is
    /// pending. A targetable perk is selected and valid cards glow, so OnCardClicked can apply it.
    /// Any other perk is sent straight away with -1 as the target position.
    /// </summary>
    public void OnPerkClicked(RiftPerkPrefab perkPrefab)
    {
        if (isPickingPerk)
        {
            return;
        }

        if (RiftMng.Instance.CurrentRift.Step == RiftConfig.STEP.PERKS)
        {
            if(!riftTutorialUI.CanDoAction(RiftConfig.TUTORIAL_ACTION.PERK))
            {
                return;
            }
            if (perkPrefab.Perk.Targetable)
            {
                // A second click on the selected perk cancels it and removes the card glows.
                if (pickedPerkPrefab == perkPrefab)
                {
                    pickedPerkPrefab.OnDeselect();
                    riftTutorialUI.ShowPerkArrow();
                    pickedPerkPrefab = null;
                    UnglowAllCards();

                }
                else
                {
                    if (pickedPerkPrefab != null)
                    {
                        pickedPerkPrefab.OnDeselect();
                        // A pending card swap is dropped here, together with the old perk
                        // selection, so the two kinds of selection cannot coexist.
                        if (switchCardPrefab != null)
                        {
                            switchCardPrefab.OnDeselect();
                            switchCardPrefab = null;
                        }
                        UnglowAllCards();
                    }
                    pickedPerkPrefab = perkPrefab;
                    pickedPerkPrefab.OnSelect();
                    riftTutorialUI.ShowSwitchArrow2();
                    SoundMng.Instance.PlaySFX("rift_card_click");

                    // Perk ID 2 lights only cards below their MaxLevel. Every other targetable
                    // perk lights the whole hand.
                    if (pickedPerkPrefab.Perk.ID == 2)
                    {
                        GlowEvolvableCards();
                    }
                    else
                    {
                        GlowBoostableCards();
                    }
                }
            }
            else
            {
                if (switchCardPrefab != null)
                {
                    switchCardPrefab.OnDeselect();
                    switchCardPrefab = null;

                }
                UnglowAllCards();

                perkPrefab.PlayPerkSound();
                isPickingPerk = true;
                RiftMng.Instance.PickRiftPerk(perkPrefab.Perk.Position, -1, () =>
                {
                    // Perk ID 7 also plays the hit on the opponent panel with the perk's Value.
                    if(perkPrefab.Perk.ID == 7)
                    {
                        opponentInRiftUI.HitOpponent(perkPrefab.Perk.Value, true);
                    }
                    RefreshPlayerCards(true);
                    playerInRiftUI.RefreshPlayerInfos();
                    riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.PERK);
                    ProcessStep();
                    isPickingPerk = false;

                }, () =>
                {
                    foreach (Transform child in pickPerksLayout.transform)
                    {
                        child.GetComponent<RiftPerkPrefab>().OnDeselect();
                    }
                    isPickingPerk = false;
                });
                pickedPerkPrefab = null;
            }
        }

    }

    /// <summary>
    /// Updates only the hand positions listed in PlayerHand.LastCardsUpdate, for positions 0 to 6,
    /// and refreshes the terrain modifier on all seven. It relies on a card view existing at each
    /// position, in whichever layout is currently active.
    /// </summary>
    public void RefreshPlayerCards(bool delayLeaderPower=false)
    {
        for (int i = 0; i < 7; i++)
        {
            if (RiftMng.Instance.CurrentRift.PlayerHand.LastCardsUpdate.ContainsKey(i))
            {
                // The second argument is passed as false; delayLeaderPower is forwarded as the
                // third.
                GetPlayerCardByPosition(i).SetCard(RiftMng.Instance.CurrentRift.PlayerHand.LastCardsUpdate[i],false, delayLeaderPower);
            }
            GetPlayerCardByPosition(i).ShowTerrainModifier();
        }
    }
    /// <summary>
    /// Moves the player cards into the circle layout in position order and rotates each around the
    /// z axis. The step of 51.42857° matches 360/7, so seven cards are spread evenly. Example:
    /// position 0 gets 102.8°, position 1 gets 154.23°, and position 6 gets 411.37°, which is
    /// 51.37° after a full turn.
    /// </summary>
    public void SetPlayerCardsInCircle()
    {
        arePlayerCardsInCircle = true;
        List<RiftCardPrefab> prefabs = new List<RiftCardPrefab>();
        foreach (Transform child in playerCardsLayout)
        {
            prefabs.Add(child.GetComponent<RiftCardPrefab>());
        }

        // On met les cartes en rond
        int i = 0;
        foreach (RiftCardPrefab card in prefabs.OrderBy(p => p.Card.Position))
        {
            card.transform.SetParent(playerCardsCircleLayout);
            card.transform.localRotation = Quaternion.Euler(0f, 0f, 102.8f + 51.42857f * i);
            i++;
        }
    }
    /// <summary>
    /// Undoes SetPlayerCardsInCircle. Reparenting in position order makes the sibling order in
    /// playerCardsLayout follow Card.Position, and the rotation is reset.
    /// </summary>
    public void SetPlayerCardsBackToNormal()
    {
        arePlayerCardsInCircle = false;
        List<RiftCardPrefab> prefabs = new List<RiftCardPrefab>();
        foreach (Transform child in playerCardsCircleLayout)
        {
            prefabs.Add(child.GetComponent<RiftCardPrefab>());
        }

        foreach (RiftCardPrefab card in prefabs.OrderBy(p => p.Card.Position))
        {
            card.transform.SetParent(playerCardsLayout);
            card.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
    }
    /// <summary>
    /// Opponent version of RefreshPlayerCards. It applies OpponentHand.LastCardsUpdate for
    /// positions 0 to 6 and refreshes every terrain modifier.
    /// </summary>
    public void RefreshOpponentCards()
    {
        for (int i = 0; i < 7; i++)
        {
            if (RiftMng.Instance.CurrentRift.OpponentHand.LastCardsUpdate.ContainsKey(i))
            {
                GetOpponentCardByPosition(i).SetCard(RiftMng.Instance.CurrentRift.OpponentHand.LastCardsUpdate[i]);
            }
            GetOpponentCardByPosition(i).ShowTerrainModifier();
        }
    }
    /// <summary>
    /// Searches the circle layout or the normal layout depending on arePlayerCardsInCircle, and
    /// returns null when no view has that position.
    /// </summary>
    public RiftCardPrefab GetPlayerCardByPosition(int pos)
    {
        foreach (RiftCardPrefab prefab in (arePlayerCardsInCircle) ? playerCardsCircleLayout.GetComponentsInChildren<RiftCardPrefab>() : playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            if (prefab.Card.Position == pos)
            {
                return prefab;
            }
        }
        return null;
    }
    public RiftCardPrefab[] GetPlayerCards()
    {
        return (arePlayerCardsInCircle) ? playerCardsCircleLayout.GetComponentsInChildren<RiftCardPrefab>() : playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>();
    }
    public RiftCardPrefab GetOpponentCardByPosition(int pos)
    {
        foreach (RiftCardPrefab prefab in opponentCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            if (prefab.Card.Position == pos)
            {
                return prefab;
            }
        }
        return null;
    }
    public RiftCardPrefab[] GetOpponentCards()
    {
        return opponentCardsLayout.GetComponentsInChildren<RiftCardPrefab>();
    }

    /// <summary>
    /// Marks the fight as running and starts the fight animation coroutine with the round results.
    /// </summary>
    void StartVersus(List<bool> results, int damages, bool isKO)
    {
        areCardsFighting = true;

        Coroutines.SecureStart(AnimateVersus(results, damages, isKO), ref animateVersusCr);
    }
    /// <summary>
    /// Animates one round, then shows the damage total and advances the step. On a KO, the camera
    /// zooms and all cards are hit in a random interleaved order. Otherwise each of the seven
    /// positions reveals its win or loss in random order. In both cases the ShowTotalDamages
    /// callback refreshes the board, releases areCardsFighting and calls ProcessStep 0.5 s later.
    /// </summary>
    IEnumerator AnimateVersus(List<bool> results, int damages, bool isKO)
    {
        yield return new WaitForSeconds(0.25f);
        if (isKO)
        {
            if (middleInfosInRiftUI.HasPerfect(results))
            {
                SoundMng.Instance.PlaySFX("rift_fight_last_perfect");
            }
            else
            {
                SoundMng.Instance.PlaySFX("rift_fight_last");
            }
            // Position 3 is left out of both shuffles because it is animated first, on its own.
            // Each list holds the six remaining positions.
            var randomizedPlayer = new List<int>() { 0, 1, 2, 4, 5, 6 }
            .OrderBy(a => Random.Range(0f, 100f))
            .ToList();
            var randomizedOpponent = new List<int>() { 0, 1, 2, 4, 5, 6 }
            .OrderBy(a => Random.Range(0f, 100f))
            .ToList();

            // CameraScaling2D stays disabled while the field of view is lowered by 12 and later
            // raised by 12. It is re-enabled only after the field of view is restored.
            mainCamera.GetComponent<CameraScaling2D>().enabled = false;
            middleInfosInRiftUI.HideMiddleZone();
            LeanTween.value(mainCamera.gameObject, value =>
            {
                mainCamera.fieldOfView = value;
            }, mainCamera.fieldOfView, mainCamera.fieldOfView - 12f, 0.1f);
            yield return new WaitForSeconds(0.25f);
            GetPlayerCardByPosition(3).VersusKOAnim();
            GetOpponentCardByPosition(3).VersusKOAnim();
            yield return new WaitForSeconds(0.1f);
            riftArenaUI.GetComponent<ShakeThis>().Shake(0.25f, 2f);
            SoundMng.Instance.RepeatSFXTimed("rift_hit_card_*", 0.2f, 10);

            fightKoBorderImg.SetActive(true);
            koFightParticles.gameObject.SetActive(true);
            // Twelve hits alternate between player and opponent. Even i uses the player list and
            // odd i the opponent list at index floor(i / 2). Example: i = 4 hits
            // randomizedPlayer[2], and i = 11 hits randomizedOpponent[5], so each side's six cards
            // are hit once.
            for (int i = 0; i < 12; i++)
            {
                if (i > 0)
                {
                    yield return new WaitForSeconds(Random.Range(0.02f, 0.15f));
                }
                int index = Mathf.FloorToInt(i / 2f);
                if (i % 2 == 0)
                {
                    GetPlayerCardByPosition(randomizedPlayer[index]).VersusKOAnim();
                }
                else
                {
                    GetOpponentCardByPosition(randomizedOpponent[index]).VersusKOAnim();
                }
            }
            yield return new WaitForSeconds(1.25f);
            // Emission stops, but existing particles are left to fade. The particle object is
            // deactivated 0.7 s after the border is hidden.
            koFightParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            LeanTween.value(mainCamera.gameObject, value =>
            {
                mainCamera.fieldOfView = value;
            }, mainCamera.fieldOfView, mainCamera.fieldOfView + 12f, 0.1f);
            yield return new WaitForSeconds(0.1f);
            mainCamera.GetComponent<CameraScaling2D>().enabled = true;
            yield return new WaitForSeconds(0.2f);
            fightKoBorderImg.SetActive(false);
            LeanTween.delayedCall(0.7f, () =>
            {
                koFightParticles.gameObject.SetActive(false);
            });
        }
        else
        {
            // Shuffles the seven positions so that the matchups are revealed in random order, with
            // 0 to 0.15 s between them.
            var randomized = new List<int>() { 0, 1, 2, 3, 4, 5, 6 }
            .OrderBy(a => Random.Range(0f, 100f))
            .ToList();
            int index = 0;
            for (int i = 0; i < 7; i++)
            {
                if (i > 0)
                {
                    yield return new WaitForSeconds(Random.Range(0f, 0.15f));
                }
                // results is indexed by position. true means the player won that matchup, so the
                // player's card plays the win animation and the opponent's card plays the loss.
                if (results[randomized[i]])
                {
                    GetPlayerCardByPosition(randomized[i]).VersusWonAnim();
                    GetOpponentCardByPosition(randomized[i]).VersusLostAnim();
                }
                else
                {
                    GetPlayerCardByPosition(randomized[i]).VersusLostAnim();
                    GetOpponentCardByPosition(randomized[i]).VersusWonAnim();
                }
                // Each delayed call reads the shared counter index when it runs rather than when
                // it was scheduled. Because the calls are scheduled in increasing time with the
                // same 0.25 s delay, they run in order, and index walks 0 to 6 over the same
                // shuffled positions.
                LeanTween.delayedCall(0.25f, () =>
                {
                    middleInfosInRiftUI.ShowResult(results[randomized[index]], randomized[index]);
                    SoundMng.Instance.PlaySFX("rift_hit_card_*");

                    // The last reveal gets a stronger shake when the round is won overall and that
                    // final matchup is a player win. Every other reveal gets the small shake.
                    if(middleInfosInRiftUI.HasWonRound(results) && index >= 6 && results[randomized[index]])
                    {
                        riftArenaUI.GetComponent<ShakeThis>().Shake(1f, 0.5f);
                    }
                    else
                    {
                        riftArenaUI.GetComponent<ShakeThis>().Shake(0.15f, 0.2f);
                    }
                    index++;
                });
            }
            yield return new WaitForSeconds(0.5f);
        }

        middleInfosInRiftUI.ShowTotalDamages(results, damages, isKO, () =>
        {
            playerInRiftUI.RefreshPlayerInfos();
            riftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.FIGHT);
            areCardsFighting = false;
            RefreshPlayerCards();
            RefreshOpponentCards();
            LeanTween.delayedCall(0.5f, () =>
            {
                ProcessStep();
            });
        });
    }
    /// <summary>
    /// Asks RiftMng to forfeit the run. On success it hides the map and lets ProcessStep show
    /// whatever step the run is now in.
    /// </summary>
    public void ForfeitRift()
    {
        RiftMng.Instance.ForfeitCurrentRift(()=>
        {
            riftMapUI.gameObject.SetActive(false);
            ProcessStep();
        });
    }

    public void RefreshOtherInfos()
    {
        otherInfosInRiftUI.Refresh(stageInRiftUI.IsSmall);
    }
    /// <summary>
    /// Shifts the camera sideways by adding addToPos to its local x. Repeated calls add up.
    /// </summary>
    public void MoveCameraOf(float addToPos)
    {
        mainCamera.transform.localPosition = new Vector3(addToPos + mainCamera.transform.localPosition.x, mainCamera.transform.localPosition.y, mainCamera.transform.localPosition.z);
    }
    public bool IsInfosPanelSmall()
    {
        return stageInRiftUI.IsSmall;
    }

    /// <summary>
    /// Shows the perk the opponent picked. The perk view appears in front, is held for 2 s, then
    /// flies toward what it affects while shrinking to zero over 0.5 s. When the tween completes,
    /// the view is destroyed, the matching panel is refreshed, and LastOpponentPerk is set to null
    /// so the perk is not shown again.
    /// </summary>
    public void ShowOpponentPerkPicked()
    {
        if(RiftMng.Instance.CurrentRift.LastOpponentPerk == null)
        {
            return;
        }

        // On spawn le bail
        GameObject rPP = Instantiate(riftPerkPrefab, opponentPerkFeedbackLayout, false);
        rPP.GetComponent<RiftPerkPrefab>().SetPerk(RiftMng.Instance.CurrentRift.LastOpponentPerk, true);
        rPP.transform.localPosition = new Vector3(0f, 0f, -1.5f);

        rPP.GetComponent<RiftPerkPrefab>().OnEnterArena();
        
        // On le fait bouger et on applique l'effet
        LeanTween.delayedCall(2f, () =>
        {
            rPP.GetComponent<RiftPerkPrefab>().PlayPerkSound();
            Vector3 finalPosition = new Vector3(0f, 0f, 20f);
            // refreshType selects the follow-up after the tween. 1 means the perk applied to
            // opponent card positions, 2 is perk ID 7 on the player's life, 3 is ID 6 or 8 on the
            // opponent's life, and 4 is ID 9 on the opponent's shield. 0 means the perk flies to
            // (0, 0, 20) and nothing is refreshed.
            int refreshType = 0;
            if (RiftMng.Instance.CurrentRift.LastOpponentPerk.PositionsApplied.Count > 0)
            {
                // Only the first applied position sets the flight target. RefreshOpponentCards
                // later updates every changed card.
                finalPosition = opponentCardsLayout.GetChild(RiftMng.Instance.CurrentRift.LastOpponentPerk.PositionsApplied[0]).position;
                refreshType = 1;
            }
            else if(RiftMng.Instance.CurrentRift.LastOpponentPerk.ID == 7)
            {
                refreshType = 2;
                finalPosition = playerInRiftUI.GetLifeBarWorldPos();
            }
            else if (RiftMng.Instance.CurrentRift.LastOpponentPerk.ID == 6 || RiftMng.Instance.CurrentRift.LastOpponentPerk.ID == 8)
            {
                refreshType = 3;
                finalPosition = opponentInRiftUI.GetLifeBarWorldPos();
            }
            else if (RiftMng.Instance.CurrentRift.LastOpponentPerk.ID == 9)
            {
                refreshType = 4;
                finalPosition = opponentInRiftUI.GetShieldTextWorldPos();
            }
            LeanTween.move(rPP.gameObject, finalPosition, 0.4f);
            LeanTween.scale(rPP.gameObject, Vector3.zero, 0.5f).setOnComplete(() =>
            {
                Destroy(rPP);

                switch (refreshType)
                {
                    case 1:
                        RefreshOpponentCards();
                        break;
                    case 2:
                        if(RiftMng.Instance.CurrentRift.LastOpponentPerk.ID == 7)
                        {
                            playerInRiftUI.HitPlayer(RiftMng.Instance.CurrentRift.LastOpponentPerk.Value, true);
                        }
                        break;
                    case 3:
                        // Shows the perk's Value as a "+" text at the opponent life bar, then
                        // redraws the opponent panel. Case 4 does the same at the shield text.
                        RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+"+ RiftMng.Instance.CurrentRift.LastOpponentPerk.Value.ToString(), false, RiftFXsUI.TEXT_COLOR.INCREASE, opponentInRiftUI.GetLifeBarWorldPos(), 1f, 1f, false);
                        opponentInRiftUI.RefreshOpponentInfos();
                        break;
                    case 4:
                        RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+" + RiftMng.Instance.CurrentRift.LastOpponentPerk.Value, false, RiftFXsUI.TEXT_COLOR.INCREASE, opponentInRiftUI.GetShieldTextWorldPos(), 1f, 1f, false);
                        opponentInRiftUI.RefreshOpponentInfos();
                        break;
                }

                RiftMng.Instance.CurrentRift.LastOpponentPerk = null;
            });
        });
    }

    /// <summary>
    /// Only playerCardsLayout is searched, so this glow helper and the others below affect the hand
    /// only while it is not in circle layout.
    /// </summary>
    void UnglowAllCards()
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            prefab.HideGlowCardVFX();
        }
    }
    void GlowSwitchableCards()
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            // Every switchable card except the selected one glows, so selecting the same position
            // twice is not offered as a swap.
            if (!prefab.NoSwitch && prefab.Card.Position != switchCardPrefab.Card.Position)
            {
                prefab.ShowGlowCardVFX(Color.green);
            }
            else
            {
                prefab.HideGlowCardVFX();
            }
        }
    }
    void GlowEvolvableCards()
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            // Cards already at MaxLevel are unlit, so the level-based perk cannot target them.
            if (prefab.Card.Level < prefab.Card.MaxLevel)
            {
                prefab.ShowGlowCardVFX(Color.green);
            }
            else
            {
                prefab.HideGlowCardVFX();
            }
        }
    }
    void GlowBoostableCards()
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            prefab.ShowGlowCardVFX(Color.green);
        }
    }
    void GlowReplaceableCards()
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            prefab.ShowGlowCardVFX(Color.green);
        }
    }
    void GlowLeaderCards()
    {
        // Cards that are not leaders are left as they were, not unlit. The caller has cleared the
        // glows before selecting.
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            if (prefab.Card.IsLeader)
            {
                prefab.ShowGlowCardVFX(Color.green);
            }
        }
    }
    void GlowOculusCards()
    {
        foreach (RiftCardPrefab prefab in playerCardsLayout.GetComponentsInChildren<RiftCardPrefab>())
        {
            if (prefab.Card.IsOculus)
            {
                prefab.ShowGlowCardVFX(Color.green);
            }
        }
    }

    /// <summary>
    /// Shows a scrolling banner message. Tweens still running on the group or background are
    /// cancelled first, so a new message restarts the animation cleanly. The background opens
    /// vertically over 0.1 s, the text scrolls for 15 s, and then the background closes and the
    /// group is hidden.
    /// </summary>
    public void ShowPlayerFoundPathMessage(string msg)
    {
        LeanTween.cancel(playerFoundPathGroup);
        LeanTween.cancel(playerFoundPathBg.gameObject);
        float textWidth = playerFoundPathBg.rectTransform.rect.width;

        playerFoundPathBg.transform.localScale = new Vector3(1f, 0f, 1f);
        playerFoundPathGroup.SetActive(true);
        LeanTween.scaleY(playerFoundPathBg.gameObject, 1f, 0.1f);

        playerFoundPathText.text = msg;
        // The text's margins are offset by 500 plus half the background width on each side, and
        // the tween moves them from one extreme to the other. Example: with a width of 200, the
        // left margin goes from -600 to 600 while the right margin goes from 600 to -600.
        float leftMargin = -500f - (textWidth / 2f);
        float rightMargin = 500f + (textWidth / 2f);
        playerFoundPathText.margin = new Vector4(leftMargin, 0f, rightMargin, 0f);

        LeanTween.value(playerFoundPathGroup, value =>
        {
            playerFoundPathText.margin = new Vector4(value, 0f, -value, 0f);
        }, leftMargin, rightMargin, 15f).setOnComplete(() =>
        {
            LeanTween.scaleY(playerFoundPathBg.gameObject, 0f, 0.1f).setOnComplete(() =>
            {
                playerFoundPathGroup.SetActive(false);
            });
        });
    }

    /// <summary>
    /// Opens the exit confirmation popup. Leaving the rift is handled by that view.
    /// </summary>
    public void OnBackToHome()
    {
        ExitRiftPopupView.Instance.Show();
    }
}

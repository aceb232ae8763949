/*
 * Runs a five-reel slot machine popup. It loads bet steps from the server, sends a spin request
 * with the chosen bet, and replays the returned list of spins as reel scrolls, nudges, wild and
 * win highlights, tiered big-win counters, and a bonus mode with its own backgrounds and stuck
 * stars. A round is a chain of callbacks: OnSpin calls the server, then OnStartSpin starts five
 * ribbon coroutines. The fifth reel's callback runs AnimateNudges, AnimateWilds and
 * ShowWinningSymbols in turn, and OnEndSpin then either replays the next queued spin or settles
 * the balance and unlocks the buttons. Shared fields carry state along that chain: star and
 * scatter flags, per-reel nudge multipliers, bonus counters, the auto-spin flag and session
 * totals. Show's server callback fills the bet list that the bet and spin handlers index into.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;


// The "VIEW" means the Popup which is displayed to the user
public class SlotMachinePopupView : MonoBehaviour
{
    /// <summary>
    /// Thresholds as multiples of the bet: a round paying at least 10× the bet opens the big-win
    /// display, which escalates to mega past 20× and to super mega past 40×. BIG_WIN_MULTIPLIER is
    /// also used as the 10 bonus spins granted in PingSpecials, and MEGA_WIN_MULTIPLIER as the
    /// first reel's 20 filler steps in OnStartSpin, so changing either value changes those too.
    /// </summary>
    private const int BIG_WIN_MULTIPLIER = 10;
    private const int MEGA_WIN_MULTIPLIER = 20;
    private const int SUPER_MEGA_WIN_MULTIPLIER = 40;
    
    [SerializeField] private Button backBtn;

    /// <summary>
    /// Each mode has a plain, a Halloween and a Christmas variant. After ShowClassicBg or
    /// ShowBonusBg runs, at most one of the six is active, and OnEndSpin infers the current mode
    /// from which one that is.
    /// </summary>
    [SerializeField] private GameObject classicBg;
    [SerializeField] private GameObject bonusBg;
    
    [SerializeField] private GameObject halloweenBg;
    [SerializeField] private GameObject bonusHalloweenBg;

    [SerializeField] private GameObject christmasBg;
    [SerializeField] private GameObject bonusChristmasBg;

    [SerializeField] private Button spinBtn;

    [SerializeField] private TextMeshProUGUI betText;
    [SerializeField] private TextMeshProUGUI vallenoText;
    [SerializeField] private Button previousBetBtn;
    [SerializeField] private Button nextBetBtn;
    /// <summary>
    /// The emission of its child particle system is on while auto-spin runs and off otherwise.
    /// </summary>
    [SerializeField] private GameObject autoSpinParticles;

    /// <summary>
    /// Besides showing the counter, bonusSpinsGroup.activeSelf is read as the bonus-mode flag.
    /// While it is set, bets are not counted as spent, filler symbol 12 becomes 1, stars on reels 1
    /// and 5 add spins, and three scatters do not reset the bonus count.
    /// </summary>
    [Header("Bonus Spins")]
    [SerializeField] private GameObject bonusSpinsGroup;
    [SerializeField] private TextMeshProUGUI bonusSpinsLeftText;

    /// <summary>
    /// One group per tier (big, mega, super mega). ShowBigWin shows one group at a time and
    /// animates that group's label and amount.
    /// </summary>
    [Header("Special Wins")]
    [SerializeField] private GameObject bigWinGroup;
    [SerializeField] private TextMeshProUGUI bigWinLabelText;
    [SerializeField] private TextMeshProUGUI bigWinAmountText;
    [SerializeField] private GameObject megaWinGroup;
    [SerializeField] private TextMeshProUGUI megaWinLabelText;
    [SerializeField] private TextMeshProUGUI megaWinAmountText;
    [SerializeField] private GameObject superMegaWinGroup;
    [SerializeField] private TextMeshProUGUI superMegaWinLabelText;
    [SerializeField] private TextMeshProUGUI superMegaWinAmountText;

    /// <summary>
    /// Each ribbon is a column of SlotInMachinePrefab children. It scrolls by moving its local Y
    /// and recycling its last child to the first sibling index. Reels 1 and 5 are side reels, which
    /// rest at -75 and restart at 75; reels 2 to 4 rest at 0 and restart at 150.
    /// </summary>
    [Header("SlotRibbons")]
    [SerializeField] private Transform firstRibbon;
    [SerializeField] private Transform secondRibbon;
    [SerializeField] private Transform thirdRibbon;
    [SerializeField] private Transform fourthRibbon;
    [SerializeField] private Transform fifthRibbon;

    /// <summary>
    /// Stuck stars are copies of star slots from reels 1 and 5. CheckStuckStars spawns them under
    /// stuckSlotsParent, and they are kept only as a left-and-right pair.
    /// </summary>
    [Header("StuckSlots")]
    [SerializeField] private Transform stuckSlotsParent;
    [SerializeField] private GameObject stuckSlotPrefab;
    private GameObject stuckStarLeft;
    private GameObject stuckStarRight;

    /// <summary>
    /// The mask height is tweened between 0 and 10000 to close and reopen the view around mode
    /// switches.
    /// </summary>
    [Header("EyeMask Effect")]
    [SerializeField] private GameObject eyeMaskGroup;
    [SerializeField] private RectTransform eyeMaskRect;

    /// <summary>
    /// The multiplier shown in bonus mode. ShowBonusMultiplier resets it to x1, and each nudge
    /// landing or nudge step raises it by one.
    /// </summary>
    [Header("Bonus")]
    [SerializeField] private GameObject bonusMultiplierGroup;
    [SerializeField] private TextMeshProUGUI bonusMultiplierText;

    /// <summary>
    /// Running totals for this view. Nothing in this class resets them, so they accumulate across
    /// Show calls.
    /// </summary>
    [Header("Session infos")]
    [SerializeField] private TextMeshProUGUI sessionSpinsCountText;
    [SerializeField] private TextMeshProUGUI sessionVallenoSpentCountText;
    [SerializeField] private TextMeshProUGUI sessionVallenoWonCountText;

    [SerializeField] private TextMeshProUGUI uniqueRewardBonusCountText;
    [SerializeField] private GameObject uniqueRewardBtn;

    /// <summary>
    /// Bet steps from the server, read by index. On the first open this is null until Show's
    /// callback runs. currentBetIndex keeps its value across Show calls and is clamped again by
    /// RefreshBet.
    /// </summary>
    private List<int> bets;
    private int currentBetIndex;

    public static SlotMachinePopupView Instance; // Singleton

    /// <summary>
    /// When true, the end of each round starts another spin instead of unlocking the buttons.
    /// </summary>
    private bool isAutoSpin;

    /// <summary>
    /// A shuffle bag of nudge IDs consumed by GetAvailableNudge; currentNudge holds the last ID
    /// drawn.
    /// </summary>
    private int currentNudge = 0;
    private List<int> availablesNudges = new List<int>();

    // Animation vars
    private bool hasFirstStar = false;
    /// <summary>
    /// These star and scatter flags are set by PingSpecials as the reels stop. Only OnSpin's
    /// success callback resets them, not OnStartSpin, so they carry over across the bonus spins
    /// replayed from one server reply.
    /// </summary>
    private bool hasSecondStar = false;
    private bool hasFirstScatter = false;
    private bool hasSecondScatter = false;
    private bool hasThirdScatter = false;

    // Bonus game
    private int bonusSpinsLeft = 0;

    /// <summary>
    /// Display-only: no amount in this class is multiplied by it, because payouts come from the
    /// server's spins.
    /// </summary>
    private int bonusMultiplier = 0;

    /// <summary>
    /// Keys 2, 3 and 4 map a centre reel to its nudge multiplier for the current spin, where 0
    /// means no nudge. OnStartSpin rebuilds it, FinishAnimateRibbon writes it and AnimateNudges
    /// reads it.
    /// </summary>
    private Dictionary<int, int> reelNudgeMove;

    /// <summary>
    /// The spent total grows by the bet on non-bonus spins in OnStartSpin. The won total grows by
    /// each round's won amount in OnEndSpin.
    /// </summary>
    private int sessionSpinsCount = 0;
    private long sessionVallenoSpentCount = 0;
    private long sessionVallenoWonCount = 0;

    /// <summary>
    /// A candidate line for one symbol ID that starts in reel 1, with a flag for each reel the line
    /// reaches. ShowWinningSymbols fills the flags reel by reel.
    /// </summary>
    private class WinningSymbol
    {
        #region Properties/Fields

        private int id;
        private bool inFirstReel;
        private bool inSecondReel;
        private bool inThirdReel;
        private bool inFourthReel;
        private bool inFifthReel;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public bool InFirstReel
        {
            get { return inFirstReel; }
            set { inFirstReel = value; }
        }

        public bool InSecondReel
        {
            get { return inSecondReel; }
            set { inSecondReel = value; }
        }

        public bool InThirdReel
        {
            get { return inThirdReel; }
            set { inThirdReel = value; }
        }

        public bool InFourthReel
        {
            get { return inFourthReel; }
            set { inFourthReel = value; }
        }

        public bool InFifthReel
        {
            get { return inFifthReel; }
            set { inFifthReel = value; }
        }

        /// <summary>
        /// A line counts as a win once it reaches reels 1, 2 and 3. Reels 4 and 5 only widen which
        /// reels get highlighted.
        /// </summary>
        public bool HasConnected()
        {
            return inFirstReel && inSecondReel && inThirdReel;
        }

        #endregion
    }

    #region CONSTRUCTORS

    /// <summary>
    /// Assigns the singleton when the component object is constructed, so Instance refers to the
    /// most recently constructed SlotMachinePopupView.
    /// </summary>
    public SlotMachinePopupView()
    {
        Instance = this;
    }

    #endregion

    /// <summary>
    /// Resets the visuals, then waits for the server's bet list before AnimateOpen opens the mask
    /// and clamps the bet. On the first open, bets stays null until that callback arrives.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);

        ShowClassicBg();

        RefreshSessionInfos();
        RefreshUniqueReward();

        vallenoText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.Valleno) + " Valleno";
        spinBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Spin");

        var emission = autoSpinParticles.GetComponentInChildren<ParticleSystem>().emission;
        emission.enabled = false;

        // Eye mask preset for animation
        eyeMaskGroup.SetActive(true);
        // Height 0 is the start value that ShowEyeMaskOpenEffect tweens up from.
        eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, 0);

        // Get server data
        SlotMachineHandler.GetSlotMachineData((List<int> b) =>
        {
            bets = b;

            AnimateOpen();
        });
    }

    /// <summary>
    /// Forcing OnAutoSpin(true) clears the auto-spin flag, so the end of a round still in progress
    /// unlocks the buttons instead of spinning again.
    /// </summary>
    public void Hide()
    {
        SoundMng.Instance.StopMusic();

        OnAutoSpin(true);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays the bonus end music when leaving the plain bonus background, and starts the main loop
    /// 7 seconds later. The Halloween and Christmas bonus backgrounds are not checked here, so
    /// leaving one of them starts the loop at once.
    /// </summary>
    private void ShowClassicBg()
    {
        if (bonusBg.activeSelf)
        {
            SoundMng.Instance.PlayMusic("music_slotmachine_bonus_endloop", false);
            LeanTween.delayedCall(7f, () => {
                SoundMng.Instance.PlayMusic("music_slotmachine_loop_1");
            });
        }
        else
        {
            SoundMng.Instance.PlayMusic("music_slotmachine_loop_1");
        }

        // Halloween and Christmas each replace the plain background. If both checks return true,
        // none of the three is shown.
        classicBg.SetActive(!DaytimeMng.Instance.IsHalloween() && !DaytimeMng.Instance.IsChristmas());
        halloweenBg.SetActive(DaytimeMng.Instance.IsHalloween() && !DaytimeMng.Instance.IsChristmas());
        christmasBg.SetActive(!DaytimeMng.Instance.IsHalloween() && DaytimeMng.Instance.IsChristmas());
        bonusBg.SetActive(false);
        bonusHalloweenBg.SetActive(false);
        bonusChristmasBg.SetActive(false);

        HideBonusMultiplier();
    }

    /// <summary>
    /// The bonus-mode counterpart of ShowClassicBg; it also resets the bonus multiplier display to
    /// x1.
    /// </summary>
    private void ShowBonusBg()
    {
        SoundMng.Instance.PlayMusic("music_slotmachine_bonus_loop_1");

        classicBg.SetActive(false);
        halloweenBg.SetActive(false);
        christmasBg.SetActive(false);
        bonusBg.SetActive(!DaytimeMng.Instance.IsHalloween() && !DaytimeMng.Instance.IsChristmas());
        bonusHalloweenBg.SetActive(DaytimeMng.Instance.IsHalloween() && !DaytimeMng.Instance.IsChristmas());
        bonusChristmasBg.SetActive(!DaytimeMng.Instance.IsHalloween() && DaytimeMng.Instance.IsChristmas());

        ShowBonusMultiplier();
    }

    private void AnimateOpen()
    {
        ShowEyeMaskOpenEffect(null);

        RefreshBet();
    }

    /// <summary>
    /// Toggles auto-spin, and always stops it when forceStop is true. Starting fires a spin only if
    /// the spin button is interactable. If auto-spin is turned on mid-round, the button is already
    /// locked and that round's OnEndSpin starts the next spin. Stopping leaves the button's
    /// interactable state to whatever ends the current round.
    /// </summary>
    public void OnAutoSpin(bool forceStop = false)
    {
        if (isAutoSpin || forceStop)
        {
            isAutoSpin = false;

            spinBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Spin");

            var emission = autoSpinParticles.GetComponentInChildren<ParticleSystem>().emission;
            emission.enabled = false;
        }
        else
        {
            isAutoSpin = true;

            // Launch the first spin
            if (spinBtn.interactable)
                OnSpin();

            spinBtn.interactable = false;
            spinBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Auto");

            var emission = autoSpinParticles.GetComponentInChildren<ParticleSystem>().emission;
            emission.enabled = true;
        }
    }

    /// <summary>
    /// vallenoAfterSpin is taken from the balance before the request and shown as soon as the
    /// request succeeds. Example: a balance of 1000 and a bet of 100 shows 900 until OnEndSpin
    /// tweens to the player's actual Valleno.
    /// </summary>
    public void OnSpin()
    {
        // Reel start spin SFX
        SoundMng.Instance.PlaySFX("slotmachine_reel_start_*");

        var vallenoAfterSpin = PlayerMng.Instance.Player.Valleno - bets[currentBetIndex];

        // Server request
        SlotMachineHandler.SpinSlotMachine(bets[currentBetIndex],
            (List<SlotSpin> spins, int totalWon, List<Reward> rewards) => {
                // Animate UI
                GenericFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + TextUtils.GetCleanNumber(bets[currentBetIndex]) + " Valleno", false, GenericFXsUI.TEXT_COLOR.HIT_LIFE, vallenoText.transform.position, 1f, 1.25f);
                LeanTween.cancel(vallenoText.gameObject);
                vallenoText.transform.localScale = Vector3.one;

                LeanTween.scale(vallenoText.gameObject, Vector2.one * 0.9f, 0.2f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutQuad);
                vallenoText.text = TextUtils.GetCleanNumber(vallenoAfterSpin) + " Valleno";

                spinBtn.interactable = false;
                backBtn.interactable = false;

                // The only place these flags are reset, so each server reply starts with clean
                // star and scatter state.
                hasFirstStar = false;
                hasSecondStar = false;
                hasFirstScatter = false;
                hasSecondScatter = false;
                hasThirdScatter = false;

                OnStartSpin(spins, vallenoAfterSpin, rewards);
            },
            () => {
                if (isAutoSpin)
                {
                    isAutoSpin = false;

                    spinBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Spin");

                    var emission = autoSpinParticles.GetComponentInChildren<ParticleSystem>().emission;
                    emission.enabled = false;

                    spinBtn.interactable = true;
                    backBtn.interactable = true;
                }
            }
        );
    }

    /// <summary>
    /// Plays the first spin in the list. The same list goes to OnEndSpin with its first entry
    /// removed, and OnEndSpin calls back here while entries remain, so one server reply drives a
    /// whole bonus sequence.
    /// </summary>
    private void OnStartSpin(List<SlotSpin> spins, long vallenoAfterSpin, List<Reward> rewards)
    {
        sessionSpinsCount++;
        // Spins made while the bonus group is shown are not added to the spent total.
        if (!bonusSpinsGroup.activeSelf)
            sessionVallenoSpentCount += bets[currentBetIndex];
        RefreshSessionInfos();

        // SPIN

        // Animate the four other slots ribbons
        //  its important to first animate ribbons until they are all moving 
        //  before animating connections between symbols and wins
        
        SoundMng.Instance.PlayAmbience("ambience_slotmachine_reel_loop", false);

        // Every centre reel starts the spin with no nudge. FinishAnimateRibbon fills in a
        // multiplier only for reels that land with one.
        reelNudgeMove = new Dictionary<int, int>() {
            { 2, 0 },
            { 3, 0 },
            { 4, 0 }
        };

        // Three IDs are drawn every spin, even when no reel nudges, so the bag refills after a few
        // spins either way.
        var nudgeIDReel2 = GetAvailableNudge();
        var nudgeIDReel3 = GetAvailableNudge();
        // The reels below get 20, 28, 36, 44 and 52 filler steps. With equal real slot counts they
        // therefore stop left to right, reel 5 last. Only reel 5's callback continues the round,
        // and PingSpecials depends on earlier reels having set their flags first.
        var nudgeIDReel4 = GetAvailableNudge();
        
        // First reel
        Coroutines.FreeStart(AnimateRibbon(firstRibbon, 1, spins[0].SlotsByReel[1], true, MEGA_WIN_MULTIPLIER, 0, null));

        // Second reel
        Coroutines.FreeStart(AnimateRibbon(secondRibbon, 2, spins[0].SlotsByReel[2], false, 28, nudgeIDReel2, null));

        // Third reel
        Coroutines.FreeStart(AnimateRibbon(thirdRibbon, 3, spins[0].SlotsByReel[3], false, 36, nudgeIDReel3, null));

        // Fourth reel
        Coroutines.FreeStart(AnimateRibbon(fourthRibbon, 4, spins[0].SlotsByReel[4], false, 44, nudgeIDReel4, null));
        
        // Fifth reel
        Coroutines.FreeStart(AnimateRibbon(fifthRibbon, 5, spins[0].SlotsByReel[5], true, 52, 0, () =>
        {
            // Stops the reel loop sound once the last reel has stopped.
            SoundMng.Instance.StopAmbience();

            // Nudges, then wilds, then the win display run strictly one after another through
            // nested callbacks.
            Coroutines.FreeStart(AnimateNudges(spins[0], nudgeIDReel2, nudgeIDReel3, nudgeIDReel4, () => {

                Coroutines.FreeStart(AnimateWilds(() =>
                {
                    Coroutines.FreeStart(ShowWinningSymbols(spins[0], () =>
                    {
                        // Read before RemoveAt, because the entry leaves the shared list on the
                        // next line.
                        var vallenoWon = spins[0].Valleno;

                        spins.RemoveAt(0);

                        // Animation finished
                        if (spins == null || spins.Count < 1)
                        {
                            // Item rewards are shown only after the last spin of the reply, and
                            // OnEndSpin waits until they are dismissed.
                            if (rewards != null && rewards.Count > 0)
                            {
                                RewardsView.Instance.ShowRewards(rewards, () =>
                                {
                                    OnEndSpin(spins, vallenoAfterSpin, vallenoWon, rewards);
                                });
                            }
                            else
                            {
                                OnEndSpin(spins, vallenoAfterSpin, vallenoWon, rewards);
                            }
                        }
                        else
                        {
                            OnEndSpin(spins, vallenoAfterSpin, vallenoWon, rewards);
                        }
                    }));
                }));
            }));
        }));
    }

    /// <summary>
    /// An empty list means the reply has been fully replayed. The counter then tweens to the
    /// player's real Valleno and the last win is added to the session total. If a bonus background
    /// is up, the view closes, returns to classic mode, removes stuck stars and reopens. Otherwise
    /// the win is counted up on screen and the next spin starts after the bonus transition or a 1
    /// second pause.
    /// </summary>
    private void OnEndSpin(List<SlotSpin> spins, long vallenoAfterSpin, long vallenoWon, List<Reward> rewards)
    {
        SoundMng.Instance.PlaySFX("slotmachine_cash_*");

        if (spins == null || spins.Count < 1)
        {
            // Pulse the counter only when the displayed value is about to change.
            if (vallenoAfterSpin != PlayerMng.Instance.Player.Valleno)
            {
                LeanTween.cancel(vallenoText.gameObject);
                vallenoText.transform.localScale = Vector3.one;
                LeanTween.scale(vallenoText.gameObject, Vector2.one * 1.25f, 0.33f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutQuad);
            }

            TweenUtils.TweenLong(
                vallenoAfterSpin,
                PlayerMng.Instance.Player.Valleno,
                0.5f,
                (value) => {
                    vallenoText.text = TextUtils.GetCleanNumber(value) + " Valleno";
                },
                () =>
                {
                    sessionVallenoWonCount += vallenoWon;
                    RefreshSessionInfos();

                    // If we are on Bonus mode, go back to Classic mode
                    if (DaytimeMng.Instance.IsChristmas() ? !christmasBg.activeSelf
                        : DaytimeMng.Instance.IsHalloween() ? !halloweenBg.activeSelf
                        : !classicBg.activeSelf)
                    {
                        ShowEyeMaskCloseEffect(() =>
                        {
                            vallenoText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.Valleno) + " Valleno";
                            RefreshBet();
                            RefreshSessionInfos();

                            ShowClassicBg();

                            if (stuckStarLeft != null)
                            {
                                GameObject.Destroy(stuckStarLeft);
                                stuckStarLeft = null;
                            }

                            if (stuckStarRight != null)
                            {
                                GameObject.Destroy(stuckStarRight);
                                stuckStarRight = null;
                            }

                            bonusSpinsGroup.SetActive(false);

                            // With auto-spin on, the next spin starts only after the mask has
                            // fully reopened.
                            if (isAutoSpin)
                            {
                                ShowEyeMaskOpenEffect(() =>
                                {
                                    OnSpin();
                                });
                            }
                            else
                            {
                                ShowEyeMaskOpenEffect(null);

                                spinBtn.interactable = true;
                                backBtn.interactable = true;
                            }
                        });
                    }
                    else
                    {
                        vallenoText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.Valleno) + " Valleno";
                        RefreshBet();
                        RefreshSessionInfos();

                        if (isAutoSpin)
                        {
                            OnSpin();
                        }
                        else
                        {
                            spinBtn.interactable = true;
                            backBtn.interactable = true;
                        }
                    }
                }
            );
        }
        else
        {
            // Animate Valleno won
            if (vallenoWon > 0)
            {
                // Restarts the pulse from scale 1 so that overlapping pulses do not stack.
                LeanTween.cancel(vallenoText.gameObject);
                vallenoText.transform.localScale = Vector3.one;
                LeanTween.scale(vallenoText.gameObject, Vector2.one * 1.25f, 0.33f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutQuad);

                // Animate the incrementing counter
                TweenUtils.TweenLong(
                    vallenoAfterSpin,
                    vallenoAfterSpin + vallenoWon,
                    0.5f,
                    (value) => {
                        vallenoText.text = TextUtils.GetCleanNumber(value) + " Valleno";
                    },
                    () =>
                    {
                        // This changes the captured parameter, which the delayed OnStartSpin calls
                        // below also capture. Both waits outlast this 0.5 s tween: 1.5 s through
                        // the bonus transition, 1 s otherwise. The next spin therefore starts from
                        // the updated balance.
                        vallenoAfterSpin += vallenoWon;
                        sessionVallenoWonCount += vallenoWon;
                        RefreshSessionInfos();
                    }
                );
            }

            // The first extra spin after a trigger switches to bonus mode behind the mask before
            // play continues.
            if (DaytimeMng.Instance.IsChristmas() ? !bonusChristmasBg.activeSelf
                    : DaytimeMng.Instance.IsHalloween() ? !bonusHalloweenBg.activeSelf
                    : !bonusBg.activeSelf)
            {
                ShowEyeMaskCloseEffect(() =>
                {
                    // Stuck stars are taken from reels 1 and 5 as they stand after the triggering
                    // spin.
                    CheckStuckStars();

                    ShowBonusBg();

                    bonusSpinsGroup.SetActive(true);

                    ShowEyeMaskOpenEffect(() =>
                    {
                        // bonusSpinsLeft only feeds this label. How many spins are replayed is set
                        // by the length of the server's list.
                        bonusSpinsLeft--;
                        bonusSpinsLeftText.text = T._("BONUS SPINS LEFT : ") + bonusSpinsLeft;
                        RefreshSessionInfos();

                        LeanTween.delayedCall(0.5f, () =>
                        {
                            OnStartSpin(spins, vallenoAfterSpin, rewards);
                        });
                    });
                });
            }
            else
            {
                bonusSpinsLeft--;
                bonusSpinsLeftText.text = T._("BONUS SPINS LEFT : ") + bonusSpinsLeft;
                RefreshSessionInfos();

                CheckStuckStars();

                LeanTween.delayedCall(1f, () =>
                {
                    OnStartSpin(spins, vallenoAfterSpin, rewards);
                });
            }
        }
    }

    /// <summary>
    /// Lowers the bet index until the bet is affordable, but never below 0 and never upward.
    /// Example: with bets [100, 500, 1000], a balance of 600 and index 2, the index drops to 1
    /// (500). With a balance of 50 it stops at 0 and 100 is shown in red. Assumes bets is
    /// non-empty.
    /// </summary>
    private void RefreshBet()
    {
        // If current bet is too high
        if (bets[currentBetIndex] > PlayerMng.Instance.Player.Valleno)
        {
            while (currentBetIndex > 0 && bets[currentBetIndex] > PlayerMng.Instance.Player.Valleno)
            {
                currentBetIndex--;
            }
        }

        betText.text = TextUtils.GetCleanNumber(bets[currentBetIndex]);
        // Red marks the one case the loop above cannot fix: even the lowest bet is above the
        // balance.
        betText.color = bets[currentBetIndex] > PlayerMng.Instance.Player.Valleno
            ? Color.red : Color.white;

        // The arrows follow the list bounds only. Affordability is enforced by the clamp when the
        // index changes.
        previousBetBtn.interactable = currentBetIndex > 0;
        nextBetBtn.interactable = currentBetIndex < bets.Count - 1;
    }

    public void OnPreviousBet()
    {
        if (currentBetIndex > 0)
        {
            // Play SFX
            SoundMng.Instance.PlaySFX("slotmachine_bet_minus");

            currentBetIndex--;
            RefreshBet();
        }
    }

    /// <summary>
    /// Because RefreshBet clamps downward, an unaffordable next step is undone at once. Example:
    /// with bets [100, 500], a balance of 300 and index 0, the index goes to 1 and back to 0, and
    /// only the SFX plays.
    /// </summary>
    public void OnNextBet()
    {
        if (currentBetIndex+1 < bets.Count)
        {
            // Play SFX
            SoundMng.Instance.PlaySFX("slotmachine_bet_plus");
            
            currentBetIndex++;
            RefreshBet();
        }
    }

    /// <summary>
    /// Plays the spin-up and the blurred filler phase for one reel, then hands the real symbols to
    /// FinishAnimateRibbon. The callback is not called here; it is passed on.
    /// </summary>
    private IEnumerator AnimateRibbon(Transform ribbon, int reelNumber, List<SlotInMachine> slots, bool isSide, int fakeSlotsCount, int nudge, System.Action callback)
    {
        // A reel holding a symbol with ID 13 takes the nudge path in FinishAnimateRibbon and draws
        // its fillers from a narrower range in InsertSlot.
        var isNudgeReel = ((List<SlotInMachine>)slots).FirstOrDefault(s => s.ID == 13) != null;

        var slotsArray = ribbon.GetComponentsInChildren<SlotInMachinePrefab>().ToList();

        // A ribbon left low by an earlier run is put back at its top start position before the
        // bump.
        if (ribbon.localPosition.y <= -300)
        {
            ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
            InsertSlot(ribbon.GetChild(ribbon.childCount - 1), null, isSide, 0, isNudgeReel, 0);
        }

        // Small upward bump of 50 over 0.25 s before the reel starts falling.
        LeanTween.moveLocalY(ribbon.gameObject, ribbon.transform.localPosition.y + 50, 0.25f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.25f);

        // Nudge loop
        for (int i = 0; i < fakeSlotsCount; i++)
        {
            // Each step slides the ribbon 150 units down in 0.04 s, then snaps it back while the
            // last child becomes a random filler at the top, which gives endless scrolling. Only
            // the first step eases in.
            if (i == 0)
            {
                LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, 0.04f).setEase(LeanTweenType.easeInQuad);
            }
            else
            {
                LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, 0.04f);
            }

            yield return new WaitForSeconds(0.04f);

            ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
            InsertSlot(ribbon.GetChild(ribbon.childCount - 1), null, isSide, 0, isNudgeReel, 0);
        }

        // Runs the landing as its own coroutine. The callback fires when that coroutine finishes,
        // not when this one ends.
        Coroutines.FreeStart(FinishAnimateRibbon(ribbon, reelNumber, slots, isSide, isNudgeReel, nudge, callback));
    }

    /// <summary>
    /// Lands the real symbols and slows down as it goes: the step time starts at 0.075 s and grows
    /// by 0.025 s per step. It then bounces the column, pings special symbols and calls back about
    /// 0.5 s after the last landing.
    /// </summary>
    private IEnumerator FinishAnimateRibbon(Transform ribbon, int reelNumber, List<SlotInMachine> slots, bool isSide, bool isNudgeReel, int nudge, System.Action callback)
    {
        var slotDelay = 0.075f;

        // Nudge path. The reel stops with only part of its symbols visible, and AnimateNudges
        // later slides the rest in, one step per multiplier level above 1.
        if (isNudgeReel && slots[0].Multiplier > 1)
        {
            // Animate Nudge slots
            //  Ex : x4, the occuped space begins 4 slots from the end 

            reelNudgeMove[reelNumber] = slots[0].Multiplier;

            // Random fillers (IDs 1 to 10) pad the column to 5 before the real symbols arrive.
            // Example: 5 slots with multiplier 4 gives 5 − (5 − 3) = 3 fillers, then 2 real slots,
            // slots[4] and slots[3].
            for (int i = 0; i < 5 - (slots.Count - (slots[0].Multiplier - 1)); i++)
            {
                LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, slotDelay);
                yield return new WaitForSeconds(slotDelay);

                ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
                InsertSlot(ribbon.GetChild(ribbon.childCount - 1), new SlotInMachine(UnityEngine.Random.Range(1, 11)), isSide, 0, isNudgeReel, nudge);

                slotDelay += 0.025f;
            }

            // Real slots
            for (int i = 0; i < slots.Count - (slots[0].Multiplier - 1); i++)
            {
                LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, slotDelay);
                yield return new WaitForSeconds(slotDelay);

                ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
                InsertSlot(ribbon.GetChild(ribbon.childCount - 1), slots[slots.Count - 1 - i], isSide, slots.Count - 1 - i, isNudgeReel, nudge);

                slotDelay += 0.025f;
            }

            // End of the column on the position (multiplier - 2) / Ex : x4 = 2
            LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, slotDelay);
            yield return new WaitForSeconds(slotDelay);

            ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
            // Lands slots[m − 2], for example slots[2] when m is 4. AnimateNudges then inserts
            // slots[1], slots[0] and one random filler.
            InsertSlot(ribbon.GetChild(ribbon.childCount - 1), slots[slots[0].Multiplier - 2], isSide, slots[0].Multiplier - 2, isNudgeReel, nudge);

            // Reel stop SFX random
            SoundMng.Instance.PlaySFX("slotmachine_reel_stop_*");

            // Columns effect
            LeanTween.moveLocalY(ribbon.gameObject, ribbon.transform.localPosition.y - 30, 0.2f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
            {
                LeanTween.moveLocalY(ribbon.gameObject, ribbon.transform.localPosition.y + 30, 0.2f).setEase(LeanTweenType.easeOutQuad);
            });

            // A landed nudge reel steps the bonus multiplier once, and every later nudge step
            // steps it again.
            IncrementBonusMultiplier();

            yield return new WaitForSeconds(0.2f);

            PingSpecials(ribbon, reelNumber);

            yield return new WaitForSeconds(0.3f);

            if (callback != null)
                callback();
        }
        else
        {
            // Standard path: lands the slots from last to first, then one random filler on top.
            for (int i = 0; i < slots.Count; i++)
            {
                LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, slotDelay);
                yield return new WaitForSeconds(slotDelay);

                ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
                InsertSlot(ribbon.GetChild(ribbon.childCount - 1), slots[slots.Count - 1 - i], isSide, slots.Count - 1 - i, isNudgeReel, nudge);

                slotDelay += 0.025f;
            }

            LeanTween.moveLocalY(ribbon.gameObject, isSide ? -75 : 0, slotDelay);
            yield return new WaitForSeconds(slotDelay);
            
            ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);
            InsertSlot(ribbon.GetChild(ribbon.childCount - 1), null, isSide, 0, isNudgeReel, 0);

            // Reel stop SFX random
            SoundMng.Instance.PlaySFX("slotmachine_reel_stop_*");
            
            // Columns effect
            LeanTween.moveLocalY(ribbon.gameObject, ribbon.transform.localPosition.y - 30, 0.2f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
            {
                LeanTween.moveLocalY(ribbon.gameObject, ribbon.transform.localPosition.y + 30, 0.2f).setEase(LeanTweenType.easeOutQuad);
            });

            // A reel holding ID 13 whose multiplier is 1 or less still steps the bonus multiplier
            // once.
            if (isNudgeReel)
                IncrementBonusMultiplier();
            
            yield return new WaitForSeconds(0.2f);
            
            PingSpecials(ribbon, reelNumber);

            yield return new WaitForSeconds(0.3f);

            // Returns to the top start position for the next AnimateRibbon. On the nudge path,
            // AnimateNudges leaves reels 2 to 4 at 150 after its last step.
            ribbon.localPosition = new Vector2(ribbon.localPosition.x, isSide ? 75 : 150);

            if (callback != null)
                callback();
        }
    }

    /// <summary>
    /// Reuses the given child as the next top symbol. A null slot becomes a random filler flagged
    /// as new, while a real slot keeps its list position and the reel's nudge ID.
    /// </summary>
    private void InsertSlot(Transform slotPrefab, SlotInMachine slot, bool isSide, int position, bool isNudgeReel, int nudge)
    {
        // Randomize sign animation (x2 or x3 will not be displayed on sides)
        var randomSign = UnityEngine.Random.Range(1, isSide || isNudgeReel ? 12 : 13);
        var isNewSign = false;
        if (randomSign == 11 && !isSide)
            randomSign = 1;

        // No bonus when in bonus mode, replace it by a bumped carrot (classic)
        if (randomSign == 12 && bonusSpinsGroup.activeSelf)
            randomSign = 1;

        if (slot == null)
        {
            isNewSign = true;
            slot = new SlotInMachine(randomSign);
        }

        slotPrefab.GetComponent<SlotInMachinePrefab>().SetSlot(slot, position, nudge, isNewSign);
        slotPrefab.SetAsFirstSibling();
    }

    /// <summary>
    /// Goes through reels 1 to 5 in child order and waits 0.2 s after each slot whose CheckWild
    /// returns true, so wild effects play one at a time.
    /// </summary>
    private IEnumerator AnimateWilds(System.Action callback)
    {
        // Wilds animation
        foreach (var tmp in firstRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
            if (tmp.CheckWild())
                yield return new WaitForSeconds(0.2f);

        foreach (var tmp in secondRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
            if (tmp.CheckWild())
                yield return new WaitForSeconds(0.2f);

        foreach (var tmp in thirdRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
            if (tmp.CheckWild())
                yield return new WaitForSeconds(0.2f);

        foreach (var tmp in fourthRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
            if (tmp.CheckWild())
                yield return new WaitForSeconds(0.2f);

        foreach (var tmp in fifthRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
            if (tmp.CheckWild())
                yield return new WaitForSeconds(0.2f);

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Rebuilds the winning lines from the spin's symbol lists only to decide what to highlight.
    /// The amount paid is the server's spin.Valleno. Calls back immediately when no line connects.
    /// </summary>
    private IEnumerator ShowWinningSymbols(SlotSpin spin, System.Action callback)
    {
        List<WinningSymbol> winningSymbols = new List<WinningSymbol>();
        // One candidate per non-star symbol in reel 1; a symbol appearing twice there produces two
        // candidates.
        foreach (var slot in spin.SlotsByReel[1])
        {
            if (!slot.Type.Equals("star"))
            {
                var winningSymbol = new WinningSymbol();
                winningSymbol.ID = slot.ID;
                winningSymbol.InFirstReel = true;
                winningSymbol.InSecondReel = false;
                winningSymbol.InThirdReel = false;
                winningSymbol.InFourthReel = false;
                winningSymbol.InFifthReel = false;
                winningSymbols.Add(winningSymbol);
            }
        }

        foreach (var slot in spin.SlotsByReel[2])
        {
            // Wild
            if (slot.Type.Equals("wild"))
            {
                // A wild in reel 2 extends every candidate, since each one starts in reel 1.
                foreach (var tmp in winningSymbols)
                    tmp.InSecondReel = true;
            }
            else
            {
                foreach (var winningSymbol in winningSymbols)
                {
                    if (slot.ID == winningSymbol.ID)
                    {
                        winningSymbol.InSecondReel = true;
                    }
                }
            }
        }

        foreach (var slot in spin.SlotsByReel[3])
        {
            // Wild
            if (slot.Type.Equals("wild"))
            {
                // From reel 3 on, a reel counts only if the previous reel did, so a line has to be
                // unbroken from reel 1. Example: ID 5 in reels 1, 2, 3 and 5 flags reels 1 to 3,
                // and reel 5 copies reel 4's false flag.
                foreach (var tmp in winningSymbols)
                    tmp.InThirdReel = tmp.InSecondReel;
            }
            else
            {
                foreach (var winningSymbol in winningSymbols)
                {
                    if (slot.ID == winningSymbol.ID)
                    {
                        winningSymbol.InThirdReel = winningSymbol.InSecondReel;
                    }
                }
            }
        }

        foreach (var slot in spin.SlotsByReel[4])
        {
            // Wild
            if (slot.Type.Equals("wild"))
            {
                foreach (var tmp in winningSymbols)
                    tmp.InFourthReel = tmp.InThirdReel;
            }
            else
            {
                foreach (var winningSymbol in winningSymbols)
                {
                    if (slot.ID == winningSymbol.ID)
                    {
                        winningSymbol.InFourthReel = winningSymbol.InThirdReel;
                    }
                }
            }
        }

        foreach (var slot in spin.SlotsByReel[5])
        {
            // Wild
            if (slot.Type.Equals("wild"))
            {
                foreach (var tmp in winningSymbols)
                    tmp.InFifthReel = tmp.InFourthReel;
            }
            else
            {
                foreach (var winningSymbol in winningSymbols)
                {
                    if (slot.ID == winningSymbol.ID)
                    {
                        winningSymbol.InFifthReel = winningSymbol.InFourthReel;
                    }
                }
            }
        }

        var hasWinningSymbol = false;
        foreach (var winningSymbol in winningSymbols)
        {
            if (winningSymbol.HasConnected())
            {
                hasWinningSymbol = true;

                // In each flagged reel, every child slot whose ID matches or that is wild gets the
                // win animation.
                if (winningSymbol.InFirstReel)
                {
                    var parent = firstRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>();
                    foreach (var child in parent)
                        if (child.Slot.ID == winningSymbol.ID || child.Slot.Type.Equals("wild"))
                            child.ShowWinningAnim();
                }
                if (winningSymbol.InSecondReel)
                {
                    var parent = secondRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>();
                    foreach (var child in parent)
                        if (child.Slot.ID == winningSymbol.ID || child.Slot.Type.Equals("wild"))
                            child.ShowWinningAnim();
                }
                if (winningSymbol.InThirdReel)
                {
                    var parent = thirdRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>();
                    foreach (var child in parent)
                        if (child.Slot.ID == winningSymbol.ID || child.Slot.Type.Equals("wild"))
                            child.ShowWinningAnim();
                }
                if (winningSymbol.InFourthReel)
                {
                    var parent = fourthRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>();
                    foreach (var child in parent)
                        if (child.Slot.ID == winningSymbol.ID || child.Slot.Type.Equals("wild"))
                            child.ShowWinningAnim();
                }
                if (winningSymbol.InFifthReel)
                {
                    var parent = fifthRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>();
                    foreach (var child in parent)
                        if (child.Slot.ID == winningSymbol.ID || child.Slot.Type.Equals("wild"))
                            child.ShowWinningAnim();
                }
            }
        }

        if (hasWinningSymbol)
        {
            // Winning symbol connection SFX
            SoundMng.Instance.PlaySFX("slotmachine_winningline_*");

            yield return new WaitForSeconds(0.25f);

            // Big win ?
            if (spin.Valleno >= bets[currentBetIndex] * BIG_WIN_MULTIPLIER)
            {
                // Example with a bet of 100: a spin paying 1000 or more opens the tiered display,
                // while less shows a floating amount and waits 1 s.
                ShowBigWin(0, bets[currentBetIndex], 0, spin.Valleno, () =>
                {
                    if (callback != null)
                        callback();
                });
            }
            else
            {
                GenericFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+" + TextUtils.GetCleanNumber(spin.Valleno) + " Valleno", true, GenericFXsUI.TEXT_COLOR.INCREASE, Vector2.zero, 2f, 2f);

                yield return new WaitForSeconds(1f);

                if (callback != null)
                    callback();
            }
        }
        else
        {
            if (callback != null)
                callback();
        }
    }

    /// <summary>
    /// Shows tier showType and counts from baseAmount to this tier's cap, then chains the next tier
    /// or fades out and calls cb. Example with bet 100 and amount 5000: big counts 0 → 2000, mega
    /// 2000 → 4000, super mega 4000 → 5000. Each count takes 2.25 s.
    /// </summary>
    private void ShowBigWin(int showType, int bet, long baseAmount, long amount, System.Action cb)
    {
        bigWinGroup.SetActive(showType == 0);
        megaWinGroup.SetActive(showType == 1);
        superMegaWinGroup.SetActive(showType == 2);

        var targetAmount = amount;
        var showNextWinAnim = false;
        TextMeshProUGUI targetLabel = null;
        TextMeshProUGUI targetText = null;
        switch (showType)
        {
            case 0:
                SoundMng.Instance.PlaySFX("slotmachine_bigwin_*");
                targetLabel = bigWinLabelText;
                targetText = bigWinAmountText;
                // Caps this tier's count at 20× the bet, and chains the next tier from that cap.
                if (targetAmount > bet * MEGA_WIN_MULTIPLIER)
                {
                    targetAmount = bet * MEGA_WIN_MULTIPLIER;
                    showNextWinAnim = true;
                }
                break;
            case 1:
                SoundMng.Instance.PlaySFX("slotmachine_megawin_*");
                targetLabel = megaWinLabelText;
                targetText = megaWinAmountText;
                if (targetAmount > bet * SUPER_MEGA_WIN_MULTIPLIER)
                {
                    targetAmount = bet * SUPER_MEGA_WIN_MULTIPLIER;
                    showNextWinAnim = true;
                }
                break;
            case 2:
                SoundMng.Instance.PlaySFX("slotmachine_supermegawin_*");
                targetLabel = superMegaWinLabelText;
                targetText = superMegaWinAmountText;
                break;
        }

        // Reset alpha and scale
        targetLabel.alpha = 1;
        // Undoes the previous tier's fade and scale-up. The label grows in from zero.
        targetLabel.transform.localScale = Vector3.zero;
        targetText.alpha = 1;
        targetText.transform.localScale = Vector3.one;

        // Animate
        LeanTween.scale(targetLabel.gameObject, Vector3.one * 1.2f, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
            LeanTween.scale(targetLabel.gameObject, Vector3.one * 1f, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(()=> {
                targetLabel.GetComponent<BounceThis>().enabled = true;
            });
        });
        // Starts counting at baseAmount, so a chained tier carries on from where the last one
        // stopped.
        LeanTween.value(gameObject, (value) =>
        {
            targetText.text = TextUtils.GetCleanNumber((long)value) + " Valleno";
        }, baseAmount, targetAmount, 2.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(()=> {

            targetText.text = TextUtils.GetCleanNumber(targetAmount) + " Valleno";

            if (showNextWinAnim)
            {
                targetLabel.GetComponent<BounceThis>().enabled = false;

                ShowBigWin(showType+1, bet, targetAmount, amount, cb);
            }
            else
            {
                // Saved so the amount text can go back to its place after being moved to the
                // centre at the end.
                var textPos = targetText.transform.localPosition;

                // Outro timeline: at 0.5 s the label shrinks and the amount moves to the centre,
                // at 1.5 s the amount blows up and fades, and at 2 s everything is restored, the
                // groups are hidden and cb runs.
                LeanTween.delayedCall(gameObject, 0.5f, () => {
                    targetLabel.GetComponent<BounceThis>().enabled = false;

                    LeanTween.scale(targetLabel.gameObject, Vector3.zero, 0.5f);
                    LeanTween.moveLocal(targetText.gameObject, Vector3.zero, 0.2f).setDelay(0.1f);
                });

                LeanTween.delayedCall(gameObject, 1.5f, () => {
                    LeanTween.scale(targetText.gameObject, Vector3.one * 10, 0.5f);
                    TweenUtils.AlphaText(targetText, 0, 0.5f);
                });

                LeanTween.delayedCall(gameObject, 2, () => {
                    targetText.transform.localPosition = textPos;
                    bigWinGroup.SetActive(false);
                    megaWinGroup.SetActive(false);
                    superMegaWinGroup.SetActive(false);
                    if (cb != null)
                        cb();
                });
            }
        });
    }

    public void OnInfos()
    {
        GenericToolTipView.Instance.ShowFAQ(196);
    }

    /// <summary>
    /// Shrinks the mask height from 10000 to 0 in 0.5 s, then deactivates the group and calls back.
    /// Callers pair it with ShowEyeMaskOpenEffect around mode switches.
    /// </summary>
    private void ShowEyeMaskCloseEffect(System.Action cb)
    {
        eyeMaskGroup.SetActive(true);
        eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, 10000);
        LeanTween.value(gameObject, (value) => {
            eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, value);
        }, 10000f, 0f, 0.5f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() => {
            eyeMaskGroup.SetActive(false);
            if (cb != null)
                cb();
        });
    }

    /// <summary>
    /// Grows the mask height from 0 to 10000 in 0.5 s, then deactivates the group and calls back.
    /// </summary>
    private void ShowEyeMaskOpenEffect(System.Action cb)
    {
        eyeMaskGroup.SetActive(true);
        eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, 0);
        LeanTween.value(gameObject, (value) => {
            eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, value);
        }, 0f, 10000f, 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(() => {
            eyeMaskGroup.SetActive(false);
            if (cb != null)
                cb();
        });
    }

    /// <summary>
    /// Shuffle bag: no ID repeats until every ID in the current bag has been drawn, and an empty
    /// bag is refilled and reshuffled.
    /// </summary>
    private int GetAvailableNudge()
    {
        if (availablesNudges.Count <= 0)
        {
            var tmp = new List<int>() {
                0,
                1,
                2,
                3,
                4,
                5,
                6,
                7,
                8,
                9,
                10,
                11,
                12,
                13,
                14,
                17,
                18,
                19,
                20,
                21,
                22,
                23,
                24
            };

            // The holiday IDs are added on refill, so a date change takes effect at the next
            // refill.
            if (DaytimeMng.Instance.IsHalloween())
                tmp.Add(15);

            if (DaytimeMng.Instance.IsChristmas())
                tmp.Add(16);

            // Randomize list
            System.Random rnd = new System.Random();
            // Shuffles by sorting on random keys.
            tmp = tmp.OrderBy(n => rnd.Next()).ToList();

            availablesNudges = tmp;
        }

        currentNudge = availablesNudges.First();
        // Remove nudge from available list, cannot be picked before all others are loaded
        availablesNudges.RemoveAt(0);

        return currentNudge;
    }

    /// <summary>
    /// Plays effects on special symbols in a reel that has just stopped, and updates the star,
    /// scatter and bonus-spin state.
    /// </summary>
    private void PingSpecials(Transform reel, int reelNumber)
    {
        var slots = reel.transform.GetComponentsInChildren<SlotInMachinePrefab>();

        // Check for first/second star
        //  not falling from upper reels (2 and 3)
        if (reelNumber == 1 || (reelNumber == 5 && hasFirstStar))
        {
            // Only the first star in the reel is pinged. Reel 5 is checked only if reel 1 had a
            // star, which needs reel 1 to have stopped first.
            foreach (var tmp in slots)
            {
                if (tmp.Slot.Type.Equals("star"))
                {
                    tmp.ShowSpecialFX();

                    if (reelNumber == 1)
                        hasFirstStar = true;
                    else
                        hasSecondStar = true;

                    break;
                }
            }
        }
        else if (reelNumber == 2 || (reelNumber == 3 && hasFirstScatter) || (reelNumber == 4 && hasFirstScatter && hasSecondScatter))
        {
            // Scatters chain the same way: reel 3 needs reel 2's scatter, and reel 4 needs
            // scatters on reels 2 and 3.
            foreach (var tmp in slots)
            {
                if (tmp.Slot.Type.Equals("scatter"))
                {
                    tmp.ShowSpecialFX();

                    if (reelNumber == 2)
                        hasFirstScatter = true;
                    else if (reelNumber == 3)
                        hasSecondScatter = true;
                    else
                        hasThirdScatter = true;

                    break;
                }
            }
        }

        if (bonusSpinsGroup.activeSelf)
        {
            if (reelNumber == 1 || reelNumber == 5)
            {
                // In bonus mode, each star on reel 1 or 5 adds a spin to the label unless that
                // side already has a stuck star. There is no break, so two stars add two.
                foreach (var slot in slots)
                {
                    if (slot.Slot.Type.Equals("star"))
                    {
                        if ((reelNumber == 1 && stuckStarLeft == null)
                        || (reelNumber == 5 && stuckStarRight == null))
                        {
                            SoundMng.Instance.PlaySFX("rift_perk_hp_up");
                            GenericFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+1 Spin", true, GenericFXsUI.TEXT_COLOR.INCREASE, slot.transform.position, 1f, 1f);
                            bonusSpinsLeft++;
                            bonusSpinsLeftText.text = T._("BONUS SPINS LEFT : ") + bonusSpinsLeft;
                        }
                    }
                }
            }
        }

        // Check for third scatter (not using stuck !)
        if (!bonusSpinsGroup.activeSelf && hasFirstScatter && hasSecondScatter && hasThirdScatter)
        {
            // 10 spins if stars landed on both reels 1 and 5, otherwise 8. Bonus mode itself is
            // entered by OnEndSpin when spins remain in the reply.
            bonusSpinsLeft = (hasFirstStar && hasSecondStar) ? BIG_WIN_MULTIPLIER : 8;
            bonusSpinsLeftText.text = T._("BONUS SPINS LEFT : ") + bonusSpinsLeft;
        }
    }

    /// <summary>
    /// Replaces the left and right stuck stars with copies of the first star found at child index 1
    /// to 3 of reels 1 and 5. The copies are placed at the star's world position and sized 150×140.
    /// </summary>
    public void CheckStuckStars()
    {
        var tmp = 0;

        if (stuckStarLeft != null)
        {
            GameObject.Destroy(stuckStarLeft);
            stuckStarLeft = null;
        }
        foreach (var child in firstRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>())
        {
            // tmp is the child index, so a star at index 0 or at index 4 and above never sticks.
            if (child.Slot.ID == 11 && tmp > 0 && tmp < 4)
            {
                var star = GameObject.Instantiate(stuckSlotPrefab, stuckSlotsParent, false);
                star.transform.position = child.transform.position;
                star.GetComponent<RectTransform>().sizeDelta = new Vector2(150, 140);
                star.GetComponent<SlotInMachinePrefab>().SetSlot(child.Slot, 1);
                stuckStarLeft = star;
                break;
            }
            tmp++;
        }

        tmp = 0;
        if (stuckStarRight != null)
        {
            GameObject.Destroy(stuckStarRight);
            stuckStarRight = null;
        }
        foreach (var child in fifthRibbon.transform.GetComponentsInChildren<SlotInMachinePrefab>())
        {
            if (child.Slot.ID == 11 && tmp > 0 && tmp < 4)
            {
                var star = GameObject.Instantiate(stuckSlotPrefab, stuckSlotsParent, false);
                star.transform.position = child.transform.position;
                star.GetComponent<RectTransform>().sizeDelta = new Vector2(150, 140);
                star.GetComponent<SlotInMachinePrefab>().SetSlot(child.Slot, 1);
                stuckStarRight = star;
                break;
            }
            tmp++;
        }

        // Stuck stars exist only as a pair, so a lone side is removed.
        if (stuckStarLeft != null && stuckStarRight == null)
        {
            GameObject.Destroy(stuckStarLeft);
            stuckStarLeft = null;
        }
        if (stuckStarRight != null && stuckStarLeft == null)
        {
            GameObject.Destroy(stuckStarRight);
            stuckStarRight = null;
        }
    }

    /// <summary>
    /// For reels 2, 3 and 4 in turn, slides in the symbols held back by FinishAnimateRibbon. Each
    /// step shows the next multiplier on every slot of the reel, steps the bonus multiplier and
    /// inserts one slot. Example with m = 3: step 1 shows x2 and inserts slots[0], step 2 shows x3
    /// and inserts a random filler.
    /// </summary>
    private IEnumerator AnimateNudges(SlotSpin spin, int nudgeIDReel2, int nudgeIDReel3, int nudgeIDReel4, System.Action cb)
    {
        var displayedMultiplier = 1;
        var toMove = 0;

        // Reel 2
        if (reelNudgeMove[2] != 0)
        {
            toMove = reelNudgeMove[2] - 1;

            if (toMove > 0)
            {
                // m − 1 steps, each lasting about 0.3 s, followed by a 0.2 s pause before the next
                // reel.
                for (int i = 0; i < Mathf.Abs(reelNudgeMove[2]) - 1; i++)
                {
                    LeanTween.moveLocalY(secondRibbon.gameObject, (0), 0.1f).setEase(LeanTweenType.easeInOutQuad);
                    displayedMultiplier++;
                    foreach (var tmp in secondRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
                        tmp.ShowMultiplier(displayedMultiplier);

                    // Reel stop SFX random
                    SoundMng.Instance.PlaySFX("slotmachine_reel_stop_*");

                    IncrementBonusMultiplier();

                    yield return new WaitForSeconds(0.1f);

                    secondRibbon.localPosition = new Vector2(secondRibbon.localPosition.x, 150);
                    // toMove counts down from m − 1. It inserts slots[toMove − 2] while toMove is
                    // above 1, then one random filler.
                    InsertSlot(secondRibbon.GetChild(secondRibbon.childCount - 1), (toMove > 1) ? spin.SlotsByReel[2][toMove - 2] : null, false, toMove - 2, true, nudgeIDReel2);
                    toMove--;

                    yield return new WaitForSeconds(0.2f);
                }
            }

            yield return new WaitForSeconds(0.2f);
        }

        // The displayed multiplier starts again at 1 for each reel.
        displayedMultiplier = 1;

        // Reel 3
        if (reelNudgeMove[3] != 0)
        {
            toMove = reelNudgeMove[3] - 1;

            if (toMove > 0)
            {
                for (int i = 0; i < Mathf.Abs(reelNudgeMove[3]) - 1; i++)
                {
                    LeanTween.moveLocalY(thirdRibbon.gameObject, (0), 0.1f).setEase(LeanTweenType.easeInOutQuad);
                    displayedMultiplier++;
                    foreach (var tmp in thirdRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
                        tmp.ShowMultiplier(displayedMultiplier);

                    // Reel stop SFX random
                    SoundMng.Instance.PlaySFX("slotmachine_reel_stop_*");

                    IncrementBonusMultiplier();

                    yield return new WaitForSeconds(0.1f);

                    thirdRibbon.localPosition = new Vector2(thirdRibbon.localPosition.x, 150);
                    InsertSlot(thirdRibbon.GetChild(thirdRibbon.childCount - 1), (toMove > 1) ? spin.SlotsByReel[3][toMove - 2] : null, false, toMove - 2, true, nudgeIDReel3);
                    toMove--;

                    yield return new WaitForSeconds(0.2f);
                }
            }

            yield return new WaitForSeconds(0.2f);
        }

        displayedMultiplier = 1;

        // Reel 4
        if (reelNudgeMove[4] != 0)
        {
            toMove = reelNudgeMove[4] - 1;

            if (toMove > 0)
            {
                for (int i = 0; i < Mathf.Abs(reelNudgeMove[4]) - 1; i++)
                {
                    LeanTween.moveLocalY(fourthRibbon.gameObject, (0), 0.1f).setEase(LeanTweenType.easeInOutQuad);
                    displayedMultiplier++;
                    foreach (var tmp in fourthRibbon.GetComponentsInChildren<SlotInMachinePrefab>())
                        tmp.ShowMultiplier(displayedMultiplier);

                    // Reel stop SFX random
                    SoundMng.Instance.PlaySFX("slotmachine_reel_stop_*");
                    
                    IncrementBonusMultiplier();

                    yield return new WaitForSeconds(0.1f);

                    fourthRibbon.localPosition = new Vector2(fourthRibbon.localPosition.x, 150);
                    InsertSlot(fourthRibbon.GetChild(fourthRibbon.childCount - 1), (toMove > 1) ? spin.SlotsByReel[4][toMove - 2] : null, false, toMove - 2, true, nudgeIDReel4);
                    toMove--;

                    yield return new WaitForSeconds(0.2f);
                }
            }

            yield return new WaitForSeconds(0.2f);
        }

        if (cb != null)
            cb();
    }

    /// <summary>
    /// Entering bonus mode always starts the display at x1.
    /// </summary>
    private void ShowBonusMultiplier()
    {
        bonusMultiplier = 1;
        bonusMultiplierGroup.SetActive(true);
        bonusMultiplierText.text = "<size=24>x</size>" + bonusMultiplier;
    }

    /// <summary>
    /// Pulses the text to 1.4× and back over 0.2 s.
    /// </summary>
    private void IncrementBonusMultiplier()
    {
        bonusMultiplier++;
        bonusMultiplierText.text = "<size=24>x</size>" + bonusMultiplier;
        LeanTween.scale(bonusMultiplierText.gameObject, Vector3.one * 1.4f, 0.1f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() => {
            LeanTween.scale(bonusMultiplierText.gameObject, Vector3.one * 1.0f, 0.1f).setEase(LeanTweenType.easeInOutQuad);
        });
    }

    private void HideBonusMultiplier()
    {
        bonusMultiplierGroup.SetActive(false);
    }

    private void RefreshSessionInfos()
    {
        sessionSpinsCountText.text = T._("Spins") + " : <color=white>" + TextUtils.GetCleanNumber(sessionSpinsCount) + "</color>";
        sessionVallenoSpentCountText.text = T._("Valleno spent") + " : <color=white>" + TextUtils.GetCleanNumber(sessionVallenoSpentCount) + "</color>";
        sessionVallenoWonCountText.text = T._("Valleno won") + " : <color=white>" + TextUtils.GetCleanNumber(sessionVallenoWonCount) + "</color>";
    }

    /// <summary>
    /// Shows the unique-reward button only while HomeScene reports a non-empty reward list, and
    /// pops a notice when the button disappears.
    /// </summary>
    public void RefreshUniqueReward()
    {
        var prevState = uniqueRewardBtn.activeSelf;
        uniqueRewardBtn.SetActive(HomeScene.Instance != null && HomeScene.Instance.CurrentSlotUniqueReward != null && HomeScene.Instance.CurrentSlotUniqueReward.Count > 0);
        // activeInHierarchy is false while the popup itself is inactive, so the progress text is
        // updated only while it can be seen.
        if (uniqueRewardBtn.activeInHierarchy)
        {
            uniqueRewardBonusCountText.text = HomeScene.Instance.NbBonusAccumulatedForUniqueReward + "/" + HomeScene.Instance.NbBonusToWinUniqueReward + " " + T._("Bonus");
        }

        // The notice appears only on a change from shown to hidden, not when the button was
        // already hidden.
        if (prevState && !uniqueRewardBtn.activeSelf)
        {
            GenericFXsUI.Instance.SpawnFadingTextFromUICameraPosition(T._("Someone won the unique reward"), false, GenericFXsUI.TEXT_COLOR.HIT_LIFE, SlotMachinePopupView.Instance.transform.localPosition, 3f, 1f);
        }
    }

    /// <summary>
    /// Lists the reward entries, joined with ", ", under a message built from HomeScene's needed
    /// and accumulated bonus counts. Does nothing when there is no reward.
    /// </summary>
    public void OnUniqueReward()
    {
        if (HomeScene.Instance != null && HomeScene.Instance.CurrentSlotUniqueReward != null && HomeScene.Instance.CurrentSlotUniqueReward.Count > 0)
        {
            var buf = "";
            foreach (var tmp in HomeScene.Instance.CurrentSlotUniqueReward)
            {
                // IsNullOrEmpty here is the WebSocketSharp string extension, which keeps a
                // separator from being placed before the first entry.
                if (!buf.IsNullOrEmpty())
                {
                    buf += ", ";
                }
                buf += tmp;
            }
            // {0} is the number of bonus triggers needed and {1} the current progress.
            GenericPopupView.Instance.Show(T._("Unique reward available!"), T._("Trigger the bonus mode {0} times to win the unique reward (current progression : {1}/{0} bonus) :", HomeScene.Instance.NbBonusToWinUniqueReward, HomeScene.Instance.NbBonusAccumulatedForUniqueReward) + "\n" + buf);
        }
    }
}

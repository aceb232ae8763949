/*
 * Shows one game mode as a card in a list, and handles the buttons on that card. SetMode takes a
 * BattleRule and a PlayView and pops the card in with a scale tween staggered by list index. It
 * fills the logo, art and two info lines by branching on the mode ID, and greys out the art when
 * the player's level is below the mode's minimum. RefreshDailyBox reads `mode`, so it must run
 * after SetMode; it shows the mode's daily box from BattleRulesMng as a gauge, counter, reward or
 * countdown. For tourney cards, SetMode subscribes RefreshTourneyTimer to a TourneyMng event and
 * OnDestroy removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModePrefab : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField]
    private Image logoImg = null;
    [SerializeField]
    private Image characterImg = null;
    [SerializeField]
    private Image backgroundImg = null;
    [SerializeField]
    private TextMeshProUGUI infos1Text = null;
    [SerializeField]
    private TextMeshProUGUI infos2Text = null;
    [SerializeField]
    private GameObject efcBanNotification = null;
    [SerializeField]
    private GameObject infoBtn = null;
    [SerializeField]
    private Material grayScaleMat = null;
    [Header("Notification")]
    [SerializeField]
    private GameObject notificationImg = null;
    [Header("Player infos")]
    [SerializeField]
    private Image efcRankImg = null;
    [SerializeField]
    private TextMeshProUGUI modeInfos = null;
    [Header("DailyBox")]
    [SerializeField]
    private GameObject dbButtonGroup = null;
    [SerializeField]
    private Image dbGauge = null;
    [SerializeField]
    private TextMeshProUGUI dbAdvancement = null;
    [SerializeField]
    private GameObject dbRewardShine = null;
    [SerializeField]
    private Image dbRewardImg = null;
    [SerializeField]
    private TextMeshProUGUI dbNextCountdown = null;
    [SerializeField]
    private Sprite[] efcSprites = null;

    // Private members
    private BattleRule mode = null;
    private PlayView playView = null;
    private DailyBox dailyBox = null;

    // Getters / Setters
    public GameObject DBButtonGroup { get { return dbButtonGroup; } }
    public BattleRule Mode { get { return mode; } }
    public DailyBox DailyBox { get { return dailyBox; } }

    /// <summary>
    /// OnEnable this instance.
    /// </summary>
    protected void OnEnable()
    {
        // Stops any running tween and collapses the card to zero scale, so the card stays
        // invisible until SetMode's tween grows it back to full size.
        LeanTween.cancel(gameObject);
        transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// OnDisable this instance.
    /// </summary>
    protected void OnDisable()
    {
    }

    /// <summary>
    /// OnDestroy this instance.
    /// </summary>
    protected void OnDestroy()
    {
        // Mirrors the subscription made in SetMode. Removing a handler that was never added is a
        // no-op in C#, so tourney cards that were locked by level are also covered here.
        if (mode != null && mode.ID == ModesConfig.TOURNEY)
            TourneyMng.Instance.OnTournamentPeriodDecreased -= RefreshTourneyTimer;
    }

    /// <summary>
    /// Sets the mode.
    /// </summary>
    /// <param name="m">M.</param>
    /// <param name="pv">Pv.</param>
    public void SetMode(BattleRule m, PlayView pv, int index)
    {
        // Each card waits 0.1 s per index before scaling up; for example, index 3 starts at 0.3 s
        // and reaches full size at about 0.63 s.
        LeanTween.scale(gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f * index);
        mode = m;
        playView = pv;
        infoBtn.SetActive(mode.ID == ModesConfig.TUTORIAL);
        logoImg.sprite = BattleRulesMng.Instance.GetBattleRuleLogo(mode.ID);
        if (notificationImg != null)
            notificationImg.SetActive(mode.ID == ModesConfig.COLISEUM);
        if (characterImg != null)
            characterImg.sprite = BattleRulesMng.Instance.GetBattleRuleCharacter(mode.ID);
        if (backgroundImg != null)
            backgroundImg.sprite = BattleRulesMng.Instance.GetBattleRuleBackground(mode.ID);
        // Clears the mode info line and hides the ban notice first, so mode branches that never
        // set them leave them blank and hidden.
        modeInfos.GetComponent<Translatable>().X_Start("").Translate();
        efcBanNotification.SetActive(false);
        if (mode.ID == ModesConfig.FREE_FIGHT)
        {
            infos2Text.GetComponent<Translatable>().T_Start("Free PvP").Translate();
        }
        else if (mode.ID == ModesConfig.TRAINING)
        {
            infos2Text.GetComponent<Translatable>().T_Start("Free PvE").Translate();
        }
        else if (mode.ID == ModesConfig.EFC)
        {
            // Player data counts as stale once the last full refresh is more than 600 s old; for
            // example, a refresh at 300 with the clock at 1000 is older than 400, so the player is
            // reloaded. Only then is the ban notice set, inside the callback; otherwise the cached
            // HasEFCVotes is used at once.
            if (PlayerMng.Instance.LastPlayerFullRefreshTimestamp < AcuteUtils.Timestamp - 600) PlayerMng.Instance.LoadPlayer(gameObject, () => { efcBanNotification.SetActive(PlayerMng.Instance.HasEFCVotes); }, true);
            else efcBanNotification.SetActive(PlayerMng.Instance.HasEFCVotes);
            infos2Text.GetComponent<Translatable>().T_Start("PvP").Translate();
            // With player data, the league name comes from PlayerData.League. Without it, a player
            // who meets the level requirement is shown league 0's name. In both cases the rank
            // sprite is indexed by the player's own EFCleague.
            if (mode.PlayerData != null)
            {
                efcRankImg.gameObject.SetActive(true);
                efcRankImg.sprite = efcSprites[PlayerMng.Instance.Player.EFCleague];
                modeInfos.GetComponent<Translatable>().X_Start("<size=28>" + ModesConfig.GetEFCLeagueName(mode.PlayerData.League) + "</size>").Translate();
            }
            else if (mode.MinLevel <= PlayerMng.Instance.Player.LevelNumber)
            {
                efcRankImg.gameObject.SetActive(true);
                efcRankImg.sprite = efcSprites[PlayerMng.Instance.Player.EFCleague];
                modeInfos.GetComponent<Translatable>().X_Start("<size=28>" + ModesConfig.GetEFCLeagueName(0) + "</size>").Translate();
            }
        }
        else if (mode.ID == ModesConfig.TEAM_DRAFT)
        {
            infos2Text.GetComponent<Translatable>().T_Start("2v2 ELO Format").Translate();
        }
        else if (mode.ID == ModesConfig.SURVIVOR)
        {
            infos2Text.GetComponent<Translatable>().T_Start("T3 PvP").Translate();
            if (mode.PlayerData != null)
            {
                // A score of 0 or less shows nothing; for example, a score of 4 shows "4" followed
                // by a smaller translated "Wins".
                if (mode.PlayerData.Score > 0)
                    modeInfos.GetComponent<Translatable>().X_Start(mode.PlayerData.Score.ToString() + " <size=28> ").T_Add("Wins").X_Add("</size>").Translate();
                else
                    modeInfos.GetComponent<Translatable>().X_Start("").Translate();
            }
        }
        else if (mode.ID == ModesConfig.EVENTS)
        {
            infos2Text.GetComponent<Translatable>().T_Start("Custom PvP").Translate();
            if (mode.PlayerData != null)
            {
                if (mode.PlayerData.NbEvents > 0)
                    modeInfos.GetComponent<Translatable>().X_Start(mode.PlayerData.NbEvents.ToString() + "<size=28> ").T_Add("active events").X_Add("</size>").Translate();
                else
                    modeInfos.GetComponent<Translatable>().X_Start("").Translate();
            }
        }
        else if (mode.ID == ModesConfig.TUTORIAL)
        {
            infos2Text.GetComponent<Translatable>().T_Start("Tutorial").Translate();
        }
        else if (mode.ID == ModesConfig.TOURNEY)
        {
            infos2Text.GetComponent<Translatable>().T_Start("PvP").Translate();
            // The tourney timer only runs for players at or above the minimum level. The handler
            // is added after the first refresh, so the text updates each time TourneyMng raises
            // its period event.
            if (mode.MinLevel <= PlayerMng.Instance.Player.LevelNumber)
            {
                RefreshTourneyTimer();
                TourneyMng.Instance.OnTournamentPeriodDecreased += RefreshTourneyTimer;
            }
        }
        else if (mode.ID == ModesConfig.COLISEUM)
        {
            infos2Text.GetComponent<Translatable>().T_Start("Custom").Translate();
        }
        else if (mode.ID == ModesConfig.RIFT)
        {
            // Rift sets the text directly through T._ instead of going through the Translatable
            // component.
            infos2Text.text = T._("Alternative Gameplay");
        }
        // Builds the level requirement line; for example, a MinLevel of 5 gives the translated
        // "Level" followed by " 5+".
        infos1Text.GetComponent<Translatable>().T_Start("Level").X_Add(" " + mode.MinLevel.ToString() + "+").Translate();
        // Locked modes get the grayscale material and a red level line. The else branch resets
        // these, because the material and colour would otherwise stay as they were.
        if (mode.MinLevel > PlayerMng.Instance.Player.LevelNumber)
        {
            logoImg.material = grayScaleMat;
            if (characterImg != null)
                characterImg.material = grayScaleMat;
            if (backgroundImg != null)
                backgroundImg.material = grayScaleMat;
            infos1Text.color = Color.red;
        }
        else
        {
            logoImg.material = null;
            if (characterImg != null)
                characterImg.material = null;
            if (backgroundImg != null)
                backgroundImg.material = null;
            infos1Text.color = Color.white;
        }
        // Runs after the level line, so slot machine and workshop cards show no level requirement,
        // only their own caption.
        if (mode.ID == ModesConfig.SLOT_MACHINE)
        {
            infos1Text.text = "";
            infos2Text.text = T._("Bet some Valleno and try your luck");
        }
        else if (mode.ID == ModesConfig.WORKSHOP)
        {
            infos1Text.text = "";
            infos2Text.text = T._("Get some fresh skins");
        }
	}

    /// <summary>
    /// Refreshs the timer for Tourney Mode.
    /// </summary>
    private void RefreshTourneyTimer()
    {
        // A running tournament shows a yellow, bouncing "ends in" countdown. Otherwise the text is
        // white, does not bounce, and counts down to the next period.
        if (TourneyMng.Instance.IsTourneyRunning())
        {
            modeInfos.color = Color.yellow;
            modeInfos.GetComponent<Translatable>().T_Start("Ongoing tournament").X_Add("\n<size=24>").T_Add("Ends in").X_Add(" " + TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetCurrentTournamentPeriodInSecondsFromNow())).Translate();
            modeInfos.GetComponent<BounceThis>().enabled = true;
        }
        else
        {
            modeInfos.color = Color.white;
            modeInfos.GetComponent<Translatable>().T_Start("Next tourney in").X_Add("\n" + TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetNextTournamentPeriodInSecondsFromNow())).Translate();
            modeInfos.GetComponent<BounceThis>().enabled = false;
        }
    }

    /// <summary>
    /// Refreshs the DailyBox.
    /// </summary>
    public void RefreshDailyBox()
    {
        // The same gate as OnClick: every mode except tutorial and training waits for five
        // tutorials. An early return leaves dbButtonGroup exactly as it was.
        if ((mode.ID != ModesConfig.TUTORIAL && mode.ID != ModesConfig.TRAINING) && !BattleRulesMng.Instance.HasDoneFiveTutorials())
            return;
        if (mode.MinLevel > PlayerMng.Instance.Player.LevelNumber)
            return;
        // Turns the button back on, because OnDailyBox disables it while a box is being opened.
        dbButtonGroup.GetComponent<Button>().interactable = true;
        dailyBox = BattleRulesMng.Instance.GetDailyBoxForMode(mode.ID);
        if (dailyBox != null)
        {
            dbButtonGroup.SetActive(true);
            // IsOpen means the box was already opened: the gauge is emptied and only the countdown
            // to NextIn is shown.
            if (dailyBox.IsOpen)
            {
                dbGauge.fillAmount = 0f;
                dbAdvancement.gameObject.SetActive(false);
                dbRewardShine.SetActive(false);
                dbRewardImg.gameObject.SetActive(false);
                dbNextCountdown.gameObject.SetActive(true);
                dbNextCountdown.text = TextUtils.GetTimerTextFromSecondsLeft(dailyBox.NextIn, false, 16);
            }
            else
            {
                // Enough fights played: a full gauge with the shine and the reward image marks the
                // box as ready to open.
                if (dailyBox.NbFights >= dailyBox.TotalFights)
                {
                    dbGauge.fillAmount = 1f;
                    dbAdvancement.gameObject.SetActive(false);
                    dbRewardShine.SetActive(true);
                    dbRewardImg.gameObject.SetActive(true);
                    dbNextCountdown.gameObject.SetActive(false);
                }
                else
                {
                    // Partial progress; for example, 3 of 5 fights gives a fill of 0.6 and the
                    // text "3" followed by a smaller "/5".
                    dbGauge.fillAmount = ((float)dailyBox.NbFights / (float)dailyBox.TotalFights);
                    dbAdvancement.gameObject.SetActive(true);
                    dbAdvancement.text = dailyBox.NbFights.ToString() + "<size=32>/" + dailyBox.TotalFights + "</size>";
                    dbRewardShine.SetActive(false);
                    dbRewardImg.gameObject.SetActive(false);
                    dbNextCountdown.gameObject.SetActive(false);
                }
            }
        }
        else
            dbButtonGroup.SetActive(false);
    }

    /// <summary>
    /// OnClick this instance (when this mode's button is clicked).
    /// </summary>
    public void OnClick()
    {
        // The order of checks matters. Slot machine and workshop open their views before the
        // tutorial and level gates, so they are never blocked. Events goes to the PlayView, and
        // every other mode enters its first room.
        if (mode.ID == ModesConfig.SLOT_MACHINE)
            SlotMachinePopupView.Instance.Show();
        else if (mode.ID == ModesConfig.WORKSHOP)
            CauldronView.Instance.Show();
        else if ((mode.ID != ModesConfig.TUTORIAL && mode.ID != ModesConfig.TRAINING) && !BattleRulesMng.Instance.HasDoneFiveTutorials())
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Finish the base five tutorials first"));
        else if (mode.MinLevel > PlayerMng.Instance.Player.LevelNumber)
            GenericPopupView.Instance.Show(T._("Wait!"), T._("This mode is locked until you reach level {0}!", mode.MinLevel));
        else if (mode.ID == ModesConfig.EVENTS)
            playView.OnEvents();
        else
            HomeScene.Instance.OnRoom(mode.Rooms[0]);
    }

    /// <summary>
    /// OnClick this instance (when the DailyBox button is clicked).
    /// </summary>
    public void OnDailyBox()
    {
        // dailyBox stays null until RefreshDailyBox finds a box for this mode, so clicks before
        // that do nothing.
        if (dailyBox == null)
            return;
        if (dailyBox.IsOpen)
            GenericPopupView.Instance.Show(T._("Next Daily Box"), T._("You already opened this Daily Box today! New Daily Box available in {0}", TextUtils.GetTimerTextFromSecondsLeft(dailyBox.NextIn, true)));
        else if (dailyBox.NbFights < dailyBox.TotalFights)
            GenericPopupView.Instance.Show(T._("Play to unlock"), T._("You have to play {0} more fights to unlock this Daily Box!", dailyBox.TotalFights - dailyBox.NbFights));
        else
        {
            // Disables the button so repeated clicks cannot open the box twice. The lambda passed
            // to OpenDailyBox turns it back on when it is called.
            dbButtonGroup.GetComponent<Button>().interactable = false;
            BattleRulesMng.Instance.OpenDailyBox(dailyBox.ID, BattleRulesMng.Instance.OnDailyBoxesTimerRefresh, () => dbButtonGroup.GetComponent<Button>().interactable = true);
        }
    }

    /// <summary>
    /// OnClick this instance (the "i" button near tutorial mode).
    /// </summary>
    public void OnMoreInfos()
    {
        GenericToolTipView.Instance.ShowFAQ(77);
    }

}

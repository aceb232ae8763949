/*
 * Drives the home screen: on entry it picks the music, fills the player, currency and notification
 * widgets from shared managers, and starts asynchronous loads whose callbacks later fill the news
 * banner, advent icon and objective. It then plays one intro sequence that slides the bars, XP bar
 * and menu buttons into place. In the post-animation step it reloads the player and compares the
 * stored old level, XP and grade with the new ones to pick a level-up, XP gain or grade-up effect
 * before syncing them. The public On* methods are button callbacks that hand off to the home
 * scene, popups or web pages, and the Refresh* methods update single badges and can be called from
 * outside.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View of the home scene.
/// </summary>
public class HomeView : View
{
    #region Serialized Properties
    /// <summary>
    /// Popup shown by OnNews and hidden by OnCloseNews; its content comes from banners instantiated
    /// under newsLayout.
    /// </summary>
    [Header("Animations")]
    [SerializeField]
    MotionPopup newMotionPopup;

    [Header("Top Bar")]
    [SerializeField]
    RectTransform topBarRT;

    [Header("Player infos")]
    [SerializeField]
    TextMeshProUGUI playerName;
    [SerializeField]
    TextMeshProUGUI playerRank;
    [SerializeField]
    TextMeshProUGUI playerLevel;
    [SerializeField]
    TextMeshProUGUI playerValleno;
    [SerializeField]
    TextMeshProUGUI playerCredits;
    [SerializeField]
    TextMeshProUGUI playerXP;
    [SerializeField]
    AvatarPrefab playerAvatarPrefab;
    [SerializeField]
    Image playerXpBarImg,
        playerCertificationImg;
    [SerializeField]
    RectTransform xpBarRT;
    /// <summary>
    /// Start and end anchored positions for the intro: the XP bar tweens from the folded position
    /// to the unfolded one.
    /// </summary>
    [SerializeField]
    Vector2 xpBarAnchoredPosFolded,
        xpBarAnchoredPosUnfolded;
    [SerializeField]
    GameObject messagesBtn;
    [SerializeField]
    Image avatarShineImg;

    [Header("Xp bar sprites")]
    [SerializeField]
    Sprite normalXpBarSprite;
    [SerializeField]
    Sprite ultraXpBarSprite;
    [SerializeField]
    Material ultraXpBarMat;

    [Header("Notifications Icons")]
    [SerializeField]
    GameObject[] bmIcons;
    /// <summary>
    /// Each array is a group of badges toggled together: missions icons follow unclaimed season
    /// rewards, promo icons follow the shop's promo gauge result, and nb icons follow the
    /// ShowNewBloods client parameter.
    /// </summary>
    [SerializeField]
    GameObject[] missionsIcons,
        promoIcons,
        nbIcons;
    /// <summary>
    /// messagesNotificationsText is driven by SetMessagesNotifications, which caps the shown count
    /// at 9+.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI messagesNotificationsText,
        playNotificationsText;
    [SerializeField]
    GameObject adventCalendarNotif;
    [SerializeField]
    GameObject slotNotif;
    [SerializeField]
    GameObject avatarNotif;
    [SerializeField]
    GameObject workshopNotif;

    [Header("Latest News zone")]
    [SerializeField]
    RectTransform latestNewsGroup;
    [SerializeField]
    Image newsImg;
    [SerializeField]
    TextMeshProUGUI latestNewsTitleText,
        latestNewsContentText;

    [Header("News Popup")]
    [SerializeField]
    GameObject newsGroup;
    [SerializeField]
    Transform newsLayout;
    [SerializeField]
    GameObject newsBannerPrefab;

    [Header("Discord Popup")]
    [SerializeField]
    GameObject discordGroup;
    [SerializeField]
    TextMeshProUGUI discordText;

    [Header("Menu Buttons")]
    [SerializeField]
    GameObject shopBtn;
    [SerializeField]
    RectTransform missionsRT,
        shopRT;

    [Header("Bottom bar")]
    [SerializeField]
    RectTransform bottomBarRT;
    [SerializeField]
    RectTransform playButtonRT;

    [Header("Middle part")]
    [SerializeField]
    RectTransform[] buttonsRTs = new RectTransform[] { };

    [Header("Other")]
    [SerializeField]
    GameObject adventCalendarGroup;
    [SerializeField]
    Image adventCalendarImg;
    [SerializeField]
    Sprite adventCalendarChristmasSprite,
        adventCalenderSummerSprite;
    [SerializeField]
    GameObject
        adventCalendarChristmasParticles,
        adventCalendarSummerParticles;

    [Header("Daytime")]
    [SerializeField]
    GameObject popupGT;
    [SerializeField]
    GameObject dayGT;
    [SerializeField]
    TextMeshProUGUI gtDayText;
    [SerializeField]
    GameObject nightGT;
    [SerializeField]
    TextMeshProUGUI gtNightText;

    [Header("Objectives")]
    [SerializeField]
    ObjectivePrefab objectiveDisplayed;
    [SerializeField]
    GameObject highlightObjective;

    /// <summary>
    /// Keeps the notification sound to one play per run of nonzero unread counts; a count of zero
    /// resets it so the next arrival plays it again.
    /// </summary>
    private bool hasPlayedNotificationSound = false;

    [Header("Poll")]
    [SerializeField]
    GameObject pollBtn;
    [SerializeField]
    GameObject pollNotification;

    [Header("Cr event")]
    [SerializeField]
    GameObject crEventBtn;

    [Header("Craft")]
    [SerializeField]
    GameObject craftButton;
    /// <summary>
    /// Enabled only while the current cauldron craft has finished, in step with workshopNotif.
    /// </summary>
    [SerializeField]
    BounceThis craftBounce;

    #endregion

    #region Getters/Setters
    /// <summary>
    /// Read-only accessors for serialized widgets; with no setters, outside code can change the
    /// widgets' contents but cannot swap the references.
    /// </summary>
    public TextMeshProUGUI PlayerName
    {
        get { return playerName; }
    }
    public TextMeshProUGUI PlayerLevel
    {
        get { return playerLevel; }
    }
    public TextMeshProUGUI PlayerValleno
    {
        get { return playerValleno; }
    }
    public TextMeshProUGUI PlayerCredits
    {
        get { return playerCredits; }
    }
    public TextMeshProUGUI PlayerXP
    {
        get { return playerXP; }
    }
    public AvatarPrefab PlayerAvatarPrefab
    {
        get { return playerAvatarPrefab; }
    }
    public GameObject MessagesBtn
    {
        get { return messagesBtn; }
    }
    public TextMeshProUGUI LatestNewsContentText
    {
        get { return latestNewsContentText; }
    }
    public GameObject ShopBtn
    {
        get { return shopBtn; }
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Runs the setup that does not wait for the intro animation: the yearly recap check, music,
    /// synchronous widget refreshes, then asynchronous loads whose callbacks finish filling the
    /// screen later.
    /// </summary>
    protected override IEnumerator PreInitialize()
    {
        // During recap time the recap view is shown when the saved flag is missing or false;
        // outside recap time an existing flag is reset to false, so the next recap period shows it
        // again.
        if (GameMng.Instance.ClientParameters.IsYearlyRecapTime)
        {
            if (!SaveHandler.HasValue("YEARLY_RECAP_SHOWN") || !SaveHandler.GetValue<bool>("YEARLY_RECAP_SHOWN", null))
            {
                YearlyRecapView.Instance.ShowCall();
            }
        }
        else if(SaveHandler.HasValue("YEARLY_RECAP_SHOWN"))
        {
            SaveHandler.SetValue("YEARLY_RECAP_SHOWN", false);
        }

        // The first visit in a session plays music_home and marks the sound manager; later visits
        // play music_home_loop.
        if (!SoundMng.Instance.HasPlayedWelcomeMusic)
        {
            SoundMng.Instance.PlayMusic("music_home", true, false, false, 1f);
            SoundMng.Instance.HasPlayedWelcomeMusic = true;
        } else
        {
            SoundMng.Instance.PlayMusic("music_home_loop", true, true, false, 1f);
        }
        HomeScene.Instance.ShowHomeBackground();

        if (this == null || gameObject == null || !gameObject.activeInHierarchy)
        {
            yield return null;
        }

        CardsDB.Instance.LoadCardBoosts();

        RefreshPlayerInfos();
        RefreshPlayerMoney();
        RefreshNotificationsIcons();
        RefreshSlotNotification();
        // The recipe refresh is asynchronous, so RefreshCraftBounce runs in its callback and reads
        // HasCurrentCraftFinished only after the recipe is current.
        CauldronView.Instance.RefreshCurrentRecipe(delegate { RefreshCraftBounce(); });

        pollBtn.SetActive(GameMng.Instance.ClientParameters.HasPoll);
        crEventBtn.SetActive(GameMng.Instance.ClientParameters.HasCollectorEvent);
        // The poll badge stays on until OnPoll sets HasDonePoll.
        pollNotification.SetActive(!GameMng.Instance.ClientParameters.HasDonePoll);
        RefreshAvatarNotification();

        // Moves the news group off-screen at x=5000, keeping its y, so it stays hidden until the
        // picture loads and the slide-in runs.
        latestNewsGroup.anchoredPosition = new Vector2(5000, latestNewsGroup.anchoredPosition.y);
        NewsMng.Instance.LoadNews(gameObject, delegate
        {
            // Only the first news item feeds the latest-news zone.
            latestNewsTitleText.text = NewsMng.Instance.News[0].Title;
            latestNewsContentText.text = NewsMng.Instance.News[0].Body;

            ImageAPI.LoadImage(gameObject, NewsMng.Instance.NewsPictURL, newsImg, delegate
            {
                // The image callback can arrive after the view is destroyed; Unity's overloaded
                // null check on the destroyed RectTransform then skips the tweens.
                if (latestNewsGroup != null)
                {
                    // The picture is reset to (500, 502) and slides to x=-598 after a 0.5s delay
                    // while the group slides from 5000 to -500 over 1s; the UI tutorial waits for
                    // the group's slide to complete.
                    newsImg.rectTransform.anchoredPosition = new Vector2(500, 502);
                    TweenUtils.MoveAnchoredX(newsImg.rectTransform, -598, 1f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f);
                    TweenUtils.MoveAnchoredX(latestNewsGroup, -500, 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(delegate
                    {
                        TutorialView.Instance.ShowUITutorial(this);
                    });
                }
            }, false);
        });

        NotificationsMng.Instance.LoadUnreadMessages();
        NotificationsMng.Instance.LoadUnreadNotifications();

        // The craft button appears only when WorkshopEndTime is positive; zero or a negative value
        // hides it.
        craftButton.SetActive(GameMng.Instance.ClientParameters.WorkshopEndTime > 0);

        adventCalendarGroup.SetActive(GameMng.Instance.ClientParameters.AdventCalendar);
        ImageAPI.LoadImage(
            gameObject, 
            GameMng.Instance.ClientParameters.AdventCalendarIconURL,
            adventCalendarImg
        );

        // RefreshObjective is passed as the completion callback, so the objective widget updates
        // once the list arrives.
        MissionsProgressMng.Instance.LoadObjectives(gameObject, RefreshObjective);
    }

    /// <summary>
    /// Shows only Objectives[0]; an empty list hides the widget rather than leaving stale content
    /// on screen.
    /// </summary>
    public void RefreshObjective()
    {
        if (MissionsProgressMng.Instance.Objectives.Count > 0)
        {
            objectiveDisplayed.gameObject.SetActive(true);
            objectiveDisplayed.SetObjective(MissionsProgressMng.Instance.Objectives[0]);
        } else
        {
            objectiveDisplayed.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds a single DOTween sequence for the whole intro, plays it and yields until it
    /// completes.
    /// </summary>
    protected override IEnumerator PlayOnEnableAnimations()
    {
        // Start y for the top bar: its current y plus its own height plus the avatar image height,
        // so both start out of view. With y=0, a bar height of 120 and an avatar height of 200, it
        // starts at 320 and tweens back to 0.
        float topOnScreenPos = topBarRT.anchoredPosition.y + topBarRT.rect.height + playerAvatarPrefab.AvatarImg.rectTransform.rect.height;
        Tweener anim1 = TweenUtils.MoveAnchorY(topBarRT, topOnScreenPos, topBarRT.anchoredPosition.y, animationSpeed, DG.Tweening.Ease.OutQuad);
        Tweener anim2 = TweenUtils.MoveAnchorYByHeight(bottomBarRT, animationSpeed);
        Tweener anim3 = TweenUtils.Scale(playButtonRT, Vector3.zero, Vector3.one, animationSpeed, DG.Tweening.Ease.OutBounce);
        Tweener anim4 = TweenUtils.MoveAnchor(xpBarRT, xpBarAnchoredPosFolded, xpBarAnchoredPosUnfolded, animationSpeed);
        Tweener anim5 = TweenUtils.Scale(playerLevel.transform, Vector3.zero, Vector3.one, animationSpeed);

        Tweener[] buttonsAnims = new Tweener[buttonsRTs.Length];
        for (int i = 0; i < buttonsAnims.Length; i++)
        {
            // Each button starts one parent width left of its laid-out x: at x=40 in a 1080-wide
            // parent it starts at -1040 and slides back to 40 in half the animation time.
            float width = buttonsRTs[i].parent.GetComponent<RectTransform>().rect.width;
            float offscreenPos = buttonsRTs[i].anchoredPosition.x - width;
            buttonsAnims[i] = TweenUtils.MoveAnchorX(buttonsRTs[i], offscreenPos, buttonsRTs[i].anchoredPosition.x, animationSpeed * 0.5f);
        }

        // Top and bottom bars play together, then the play button scale, XP bar unfold and level
        // scale together, then the first button. Each later button is joined to a 0.01s interval
        // appended at the sequence end, so it starts when the previous slide ends and the buttons
        // arrive one after another.
        Sequence introAnim = DOTween.Sequence();
        introAnim.Append(anim1).Join(anim2);
        introAnim.Append(anim3).Join(anim4).Join(anim5);
        introAnim.Append(buttonsAnims[0]);
        for (int i = 1; i < buttonsAnims.Length; i++)
        {
            introAnim.AppendInterval(0.01f);
            introAnim.Join(buttonsAnims[i]);
        }

        introAnim.Play();

        // Holds this coroutine until every tween in the sequence, including each button slide, has
        // finished.
        yield return introAnim.WaitForCompletion();
    }

    /// <summary>
    /// Starts the player reload that drives the level and XP effects, then asks the shop about a
    /// promo gauge: the shop is highlighted for a promo or when ShowNewBloods is set, and the promo
    /// icons mirror the promo result.
    /// </summary>
    protected override IEnumerator PostInitializeWithAnimationsDone()
    {
        RefreshPlayerInfosPostAnimation();

        ShopMng.Instance.HasPromoGauge(gameObject, (promo) => 
        {
            if (promo || GameMng.Instance.ClientParameters.ShowNewBloods)
            {
                HighlightShop();
            }
            foreach (GameObject go in promoIcons)
            {
                go.SetActive(promo);
            }
        });

        // The objective keeps pulsing and stays highlighted on each visit until onboarding records
        // the objectives as done.
        if (!OnboardingMng.Instance.Onboarding.AreObjectivesDone)
        {
            HighlightObjectives();
        }

        yield return null;
    }
    #endregion

    /// <summary>
    /// Cancels the LeanTween slides on the news group and XP bar, then clears every DOTween tween,
    /// not only this view's. This also stops the endless highlight loops, which would otherwise
    /// keep running.
    /// </summary>
    protected void OnDisable()
    {
        LeanTween.cancel(latestNewsGroup);
        LeanTween.cancel(xpBarRT);
        DOTween.Clear();
    }

    #region Methods
    /// <summary>
    /// Fills the top bar from the stored old level and XP rather than the current ones, so the
    /// post-animation step can animate from these values to the new ones.
    /// </summary>
    private void RefreshPlayerInfos()
    {
        ImageAPI.LoadImage(
            gameObject, 
            PlayerMng.Instance.Player.PictureURL,
            playerAvatarPrefab.AvatarImg
        );

        playerName.text = PlayerMng.Instance.Player.Name;
        playerRank.text = PlayerMng.Instance.Player.Grade;

        // The sprite is loaded from Resources by the certification level's string form; if no
        // asset matches, Resources.Load returns null and the image gets no sprite.
        playerCertificationImg.sprite = Resources.Load<Sprite>("Certifications/" + PlayerMng.Instance.Player.CertificationLevel.ToString());

        playerLevel.text = (PlayerMng.Instance.Player.OldLevel >= 1000) ? TextUtils.ApplyHauserGlow(TextUtils.ToDisplayedLevel(PlayerMng.Instance.Player.OldLevel)) : TextUtils.ToDisplayedLevel(PlayerMng.Instance.Player.OldLevel);
        // Ratio of old XP to its maximum: 300 of 1200 gives 0.25. The float cast keeps the
        // division fractional.
        playerXpBarImg.fillAmount = PlayerMng.Instance.Player.OldXP / (float)PlayerMng.Instance.Player.OldXPMax;
        playerXpBarImg.sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarSprite : normalXpBarSprite;
        playerXpBarImg.material = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarMat : null;
    }

    /// <summary>
    /// Reloads the player and picks one effect. A higher level number plays the level-up chain;
    /// otherwise points gained within the level play the XP animation; otherwise the old values are
    /// synced directly. Each path reaches SyncXpAndLevel.
    /// </summary>
    private void RefreshPlayerInfosPostAnimation()
    {
        PlayerMng.Instance.LoadPlayer(gameObject, delegate
        {
            // The load can finish after the view is gone, or without a player, and then nothing is
            // updated.
            if (gameObject == null || PlayerMng.Instance.Player == null) { return; }
            if (PlayerMng.Instance.Player.OldLevel < PlayerMng.Instance.Player.LevelNumber)
            {
                ShowLevelUpAnim();
            } else
            {
                if (PlayerMng.Instance.Player.OldXP < PlayerMng.Instance.Player.CurrentLevelPoints)
                {
                    ShowXPAnim();
                } else
                {
                    PlayerMng.Instance.Player.SyncXpAndLevel();
                }
            }

            RefreshPlayerMoney();

            // The flag is cleared on the player object right after the effect starts, so a later
            // pass over the same object does not replay it.
            if (PlayerMng.Instance.Player.ShowUrbanniversaryPopup)
            {
                ShowUrbanniversary();
                PlayerMng.Instance.Player.ShowUrbanniversaryPopup = false;
            }
            // Grade is checked separately from the level path, so a level-up and a grade-up effect
            // can both start.
            if (!PlayerMng.Instance.Player.OldGrade.Equals(PlayerMng.Instance.Player.Grade))
            {
                ShowGradeUpAnim();
            }

            SettingsMng.Instance.CheckShowRatingPopup();
        }, false);
    }

    /// <summary>
    /// First cancels pending tweens on the bar, label and shine so they cannot clash with this
    /// chain. Then it fills the bar in 0.33s, shrinks the label and plays the shared level-up
    /// effect. Its callback restyles the bar for the new level, sweeps the shine from x=-300 to
    /// 300, empties the bar, pops the label to 1.5x and back, and fills to the new ratio before
    /// showing the level popup.
    /// </summary>
    private void ShowLevelUpAnim()
    {
        Debug.Log("Level up anim !");
        LeanTween.cancel(playerXpBarImg.gameObject);
        LeanTween.cancel(playerLevel.gameObject);
        LeanTween.cancel(avatarShineImg.rectTransform);

        TweenUtils.FillImg(playerXpBarImg, 1f, 0.33f).setOnComplete(delegate
        {
            LeanTween.scale(playerLevel.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(delegate
            {
                GenericFXsUI.Instance.ShowLevelUpAnim(PlayerMng.Instance.Player.OldLevel, PlayerMng.Instance.Player.LevelNumber, delegate
                {
                    playerLevel.text = (PlayerMng.Instance.Player.LevelNumber >= 1000) ? TextUtils.ApplyHauserGlow(PlayerMng.Instance.Player.DisplayedLevel) : PlayerMng.Instance.Player.DisplayedLevel;
                    playerXpBarImg.sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarSprite : normalXpBarSprite;
                    playerXpBarImg.material = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarMat : null;
                    avatarShineImg.rectTransform.anchoredPosition = new Vector3(-300, 0);
                    TweenUtils.MoveAnchoredX(avatarShineImg.rectTransform, 300, 0.5f);
                    playerXpBarImg.fillAmount = 0f;
                    LeanTween.scale(playerLevel.gameObject, Vector3.one * 1.5f, 0.25f).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate
                    {
                        LeanTween.scale(playerLevel.gameObject, Vector3.one, 0.1f);
                    });
                    TweenUtils.FillImg(playerXpBarImg, PlayerMng.Instance.Player.CurrentLevelPoints / (float)PlayerMng.Instance.Player.NextLevelPoints, 0.33f).setOnComplete(delegate
                    {
                        PopupsMng.Instance.ShowLevelPopup(true);
                    });
                    // Synced inside the effect callback while the bar fill and the level popup are
                    // still pending.
                    PlayerMng.Instance.Player.SyncXpAndLevel();
                });
            });
        });
    }

    private void ShowUrbanniversary()
    {
        Debug.Log("Urbanniversary anim !");
        GenericFXsUI.Instance.ShowUrbanniversaryAnim(null);
    }

    private void ShowGradeUpAnim()
    {
        Debug.Log("Grade up anim !");
        GenericFXsUI.Instance.ShowGradeUpAnim(PlayerMng.Instance.Player.OldGrade, PlayerMng.Instance.Player.Grade, delegate
        {
            PlayerMng.Instance.Player.SyncGrade();
        });
    }

    /// <summary>
    /// Shows the gain as floating text (old 300 and current 450 shows +150). It then tweens the bar
    /// to current over next (450/1200 = 0.375) and syncs the old values, so the next visit starts
    /// from here.
    /// </summary>
    private void ShowXPAnim()
    {
        Debug.Log("xp anim !");
        playerLevel.text = (PlayerMng.Instance.Player.LevelNumber >= 1000) ? TextUtils.ApplyHauserGlow(PlayerMng.Instance.Player.DisplayedLevel) : PlayerMng.Instance.Player.DisplayedLevel;

        GenericFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+" + (PlayerMng.Instance.Player.CurrentLevelPoints - PlayerMng.Instance.Player.OldXP), false, GenericFXsUI.TEXT_COLOR.DECREASE, playerXpBarImg.transform.position, 1.5f, 1f, false);

        float fillAmount = PlayerMng.Instance.Player.CurrentLevelPoints / (float)PlayerMng.Instance.Player.NextLevelPoints;

        TweenUtils.FillImg(playerXpBarImg, fillAmount, 0.25f);

        PlayerMng.Instance.Player.SyncXpAndLevel();
    }

    private void HighlightMission()
    {
        // SetLoops(-1) with Yoyo repeats the punch until the tween is killed, as the DOTween.Clear
        // in OnDisable does; the shop and objective highlights below work the same way.
        missionsRT.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.7f, 1, 1).SetLoops(-1, LoopType.Yoyo);
    }

    private void HighlightShop()
    {
        shopRT.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.7f, 1, 1).SetLoops(-1, LoopType.Yoyo);
    }

    private void HighlightObjectives()
    {
        objectiveDisplayed.transform.DOPunchPosition(new Vector3(10, 0, 0), 0.7f, 1, 1).SetLoops(-1, LoopType.Yoyo);
        highlightObjective.SetActive(true);
    }
    private void RefreshPlayerMoney()
    {
        playerValleno.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.Valleno);
        playerCredits.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.Credits);
        playerXP.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.XPReserve.CurrentXP);
        // A full XP reserve wraps the amount in a TextMeshPro rich-text color tag to show it in
        // red.
        if (PlayerMng.Instance.Player.XPReserve.IsFull) playerXP.text = "<color=\"red\">" + playerXP.text + "</color>";
    }

    /// <summary>
    /// Check the notifications and activate icons.
    /// </summary>
    public void RefreshNotificationsIcons()
    {
        foreach(GameObject go in bmIcons)
        {
            go.SetActive(MissionsProgressMng.Instance.IsBMRunning);
        }
        // Season info arrives asynchronously; a null season player leaves the missions icons in
        // their previous state.
        MissionsHandler.LoadSeasonInfos(delegate(MissionSeason season, SeasonPlayer seasonPlayer) {
            if (seasonPlayer == null) return;
            
            foreach (GameObject go in missionsIcons)
            {
                go.SetActive(seasonPlayer.HasUnclaimedRewards);
            }
        });
        
        foreach(GameObject go in nbIcons)
        {
            go.SetActive(GameMng.Instance.ClientParameters.ShowNewBloods);
        }

        RefreshAdventCalendarNotification();
   }

    public void RefreshAdventCalendarNotification()
    {
        adventCalendarNotif.SetActive(PlayerMng.Instance.HasAdventUnclaimedRewards);
    }

    public void RefreshCraftBounce()
    {
        craftBounce.enabled = CauldronView.Instance.HasCurrentCraftFinished;
        workshopNotif.SetActive(CauldronView.Instance.HasCurrentCraftFinished);
    }

        /// <summary>
        /// Button callback when player wants to play.
        /// </summary>
        public void OnPlay()
    {
        SoundMng.Instance.PlaySFX("button_play");

        HomeScene.Instance.OnPlay();
    }

    /// <summary>
    /// Button callback when player wants to browse its collection.
    /// </summary>
    public void OnCollection()
    {
        
        HomeScene.Instance.OnCollection();
    }

    /// <summary>
    /// Button callback when player wants to browse the market.
    /// </summary>
    public void OnMarket()
    {
        HomeScene.Instance.OnMarket();
    }

    /// <summary>
    /// Button callback when player wants to see its missions progression.
    /// </summary>
    public void OnMissions()
    {
        HomeScene.Instance.OnMissions();
    }

    /// <summary>
    /// Button callback to access the community view.
    /// </summary>
    public void OnCommunity()
    {
        HomeScene.Instance.OnCommunity();
    }
    
    /// <summary>
    /// Button callback when playr wants to browse the shop.
    /// </summary>
    public void OnShop()
    {
        // Appends LinkURL.GetWebLoginParams() to the page address, the same pattern OnFAQ, OnPoll
        // and OnCollectorEvent use.
        LinkURL.OpenURL("https://www.cardgame.example/shop/"+LinkURL.GetWebLoginParams(), false);
    }
    
    /// <summary>
    /// Button callback when player wants to access settings.
    /// </summary>
    public void OnOptions()
    {
        PopupsMng.Instance.ShowSettings();
    }

    /// <summary>
    /// Button callback to open the game rules page.
    /// </summary>
    public void OnFAQ()
    {
        LinkURL.OpenURL("https://www.cardgame.example/game/rules/" + LinkURL.GetWebLoginParams(), false);

        // Marks the rules page as visited for onboarding as soon as it is opened.
        OnboardingMng.Instance.FAQVisited = true;
    }

    /// <summary>
    /// Callback when clicking on the players info. Shows the profile view.
    /// </summary>
    public void OnProfile()
    {
        PopupsMng.Instance.ShowProfile(PlayerMng.Instance.Player);
    }

    /// <summary>
    /// Callback when clicking on latest news. Shows the news view.
    /// </summary>
    public void OnNews()
    {
        // Shows the popup first, then reloads news. The callback clears the old banners before
        // creating one per item, so repeated opens do not stack duplicates.
        newMotionPopup.Show();

        NewsMng.Instance.LoadNews(gameObject, delegate {
            ClearNews();
            
            foreach (News n in NewsMng.Instance.News)
            {
                Instantiate(newsBannerPrefab, newsLayout, false).GetComponent<NewsBannerPrefab>().SetNews(n);
            }
        });
    }

    /// <summary>
    /// Works as a toggle: an open popup is hidden and the method returns. Otherwise it activates
    /// the day or night panel, sets that panel's bonus description from the ghostown clan, cancels
    /// any earlier scale tween on the panel's parent and pops it from zero to full scale in 0.33s.
    /// </summary>
    public void ShowGTPopup()
    {
        if (popupGT.activeSelf)
        {
            HideGTPopup();
            return;
        }
        popupGT.SetActive(true);
        dayGT.SetActive(DaytimeMng.Instance.IsDay());
        nightGT.SetActive(!DaytimeMng.Instance.IsDay());

        if (DaytimeMng.Instance.IsDay())
        {
            gtDayText.text = ClansMng.Instance.GetClan("ghostown").Bonus.LongDescription;
            LeanTween.cancel(gtDayText.transform.parent.gameObject);
            gtDayText.transform.parent.localScale = Vector3.zero;
            LeanTween.scale(gtDayText.transform.parent.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
        } else
        {
            gtNightText.text = ClansMng.Instance.GetClan("ghostown").NightBonus.LongDescription;
            LeanTween.cancel(gtNightText.transform.parent.gameObject);
            gtNightText.transform.parent.localScale = Vector3.zero;
            LeanTween.scale(gtNightText.transform.parent.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
        }
    }

    public void HideGTPopup()
    {
        dayGT.SetActive(false);
        nightGT.SetActive(false);
        popupGT.SetActive(false);
    }
    /// <summary>
    /// Unity defers Destroy to the end of the frame, so destroying children while iterating
    /// newsLayout does not skip any of them.
    /// </summary>
    private void ClearNews()
    {
        foreach(Transform t in newsLayout)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Callback when clicking the close button of the news popup.
    /// </summary>
    public void OnCloseNews()
    {
        newMotionPopup.Hide();
    }

    /// <summary>
    /// Callback when clicking on the discord button. Shows the discord popup.
    /// </summary>
    public void OnDiscord()
    {
        // The welcome text goes to T_Start with the player's name for the {0} slot, then Translate
        // sets the popup text.
        discordGroup.SetActive(true);
        discordText.GetComponent<Translatable>()
            .T_Start(
                "Welcome to <size=32>CLINT CITY</size> {0}!\n\nTo learn all the tricks of the game, there are two main rooms:\n- <size=32>THE DOJO</size> with all the classic combat techniques\n- <size=32>THE SOLO RIFT MODE</size>, to play quietly and explore the city\n\n\nBut to truly dive into this vast universe, there is a place filled with passionate players ready to help you.\n\nIt is there that you will discover all the secrets of Clint City, so join the <size=32>URBAN RIVALS</size> community!",
                PlayerMng.Instance.Player.Name
            )
            .Translate();
    }

    /// <summary>
    /// Callback when clicking the close button of the discord popup.
    /// </summary>
    public void OnCloseDiscord()
    {
        discordGroup.SetActive(false);
    }

    /// <summary>
    /// Callback when clicking the link to the discord.
    /// </summary>
    public void OnDiscordLink()
    {
        LinkURL.OpenURL("https://discord.com/invite/INVITE_CODE", true);
    }

    /// <summary>
    /// Counts above 9 show as 9+: 12 shows 9+ and 5 shows 5. Zero or a negative count hides the
    /// badge.
    /// </summary>
    public void SetMessagesNotifications(int nb)
    {
        if (nb > 0)
        {
            messagesNotificationsText.gameObject.SetActive(true);
            messagesNotificationsText.text = (nb > 9) ? "9+" : nb.ToString();
            if(!hasPlayedNotificationSound)
            {
                SoundMng.Instance.PlaySFX("game_notification");
                hasPlayedNotificationSound = true;
            }
        }
        else
        {
            messagesNotificationsText.gameObject.SetActive(false);
            hasPlayedNotificationSound = false;
        }
    }

    public void OnAdventCalendar()
    {
        RewardsCalendarView.Instance.Show();
    }

    public void OnTouchMetro()
    {
    }

    public void OnSlotMachine()
    {
        SlotMachinePopupView.Instance.Show();
    }

    public void OnCauldron()
    {
        CauldronView.Instance.Show();
    }

    #region Tooltips callbacks
    public void OnValleno()
    {
        VallenoToolTipView.Instance.Show();
    }
    public void OnCredits()
    {
        CreditsToolTipView.Instance.Show();
    }
    public void OnXPCurrency()
    {
        XPToolTipView.Instance.Show();
    }
    #endregion

    public void RefreshSlotNotification()
    {
        // Guarded against a missing scene instance or reward list; the badge shows only when the
        // list is non-empty.
        slotNotif.SetActive(HomeScene.Instance != null && HomeScene.Instance.CurrentSlotUniqueReward != null && HomeScene.Instance.CurrentSlotUniqueReward.Count > 0);
    }

    public void RefreshAvatarNotification()
    {
        // With no player loaded, the badge is left unchanged. Otherwise it shows for an
        // unconfirmed account, an unset password, or during yearly recap time.
        if (PlayerMng.Instance.Player != null)
            avatarNotif.SetActive(!PlayerMng.Instance.Player.IsConfirmed || !PlayerMng.Instance.Player.IsPasswordSet || GameMng.Instance.ClientParameters.IsYearlyRecapTime);
    }

    public void OnPoll()
    {
        // Marked done before the page opens, so the badge stays off here and on later visits
        // through the HasDonePoll check in PreInitialize.
        GameMng.Instance.ClientParameters.HasDonePoll = true;
        pollNotification.SetActive(false);
        LinkURL.OpenURL("https://www.cardgame.example/community/poll/"+LinkURL.GetWebLoginParams(), false);
    }

    public void OnCollectorEvent()
    {
        LinkURL.OpenURL("https://www.cardgame.example/community/collector-event/"+LinkURL.GetWebLoginParams(), false);
    }

    public void OnXPBar()
    {
        BattlePointsToolTipView.Instance.Show();
    }

    #endregion

}

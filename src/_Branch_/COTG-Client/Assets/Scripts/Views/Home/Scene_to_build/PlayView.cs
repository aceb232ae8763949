/*
 * Builds the play screen, with one card per game mode, a looping horizontal news ticker, a
 * day/night bonus popup and scroll navigation for the mode list. PreInitialize starts the music
 * and the background image and news loading, then loads rooms and then player data, and
 * DisplayRooms builds the mode cards from the result. DisplayRooms registers RefreshDailyBoxes as
 * the daily-box timer callback; OnDisable unregisters it and destroys the cards, so each enable
 * rebuilds the list. The three ticker texts are positioned once news arrives, after which Update
 * slides them left and wraps each one that leaves the canvas back behind the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Display rooms.
/// </summary>
public class PlayView : View
{
    [Header("Top group")]
    [SerializeField]
    private RectTransform titleBackgroundRT;
    [SerializeField]
    private RectTransform titleRT;

    [Header("Daily Boxes Text")]
    [SerializeField]
    private TextMeshProUGUI dailyBoxesText;
    

    [Header("Prefabs")]
    [SerializeField]
    private GameObject riftModePrefab;
    [SerializeField]
    private GameObject modePrefab;
    

    [Header("Modes layouts")]
    [SerializeField]
    private ScrollRect modesScroll;
    [SerializeField]
    private Transform modesLayout;
    public Transform ModesLayout { get { return modesLayout; } }


    [Header("Notification")]
    [SerializeField]
    private GameObject notificationImg;


    [Header("Background")]
    [SerializeField]
    private Image backgroundImg;


    [Header("Navigation")]
    [SerializeField]
    private GameObject leftNavigation;
    [SerializeField]
    private GameObject rightNavigation;


    [Header("Text scroll")]
    [SerializeField]
    private Canvas textCanvas;
    [SerializeField]
    private TextMeshProUGUI textScroll1;
    [SerializeField]
    private TextMeshProUGUI textScroll2;
    [SerializeField]
    private TextMeshProUGUI textScroll3;
    /// <summary>
    /// Gates the ticker movement in Update and is checked before loading news in PreInitialize;
    /// once set it is not cleared here, so later re-inits keep the running ticker instead of
    /// reloading.
    /// </summary>
    bool areLiveNewsLoaded = false;
    /// <summary>
    /// Sum of the three ticker text widths; each text jumps right by this amount when it scrolls
    /// off the left side.
    /// </summary>
    float totalTextLength;
    float canvasWidth;
    RectTransform textScroll1Rect;
    RectTransform textScroll2Rect;
    RectTransform textScroll3Rect;


    [Header("Daytime")]
    [SerializeField]
    private GameObject popupGT;
    [SerializeField]
    private GameObject dayGT;
    [SerializeField]
    private TextMeshProUGUI gtDayText;
    [SerializeField]
    private GameObject nightGT;
    [SerializeField]
    private TextMeshProUGUI gtNightText;


    //Action executed when the modes are loaded. It should only be invoked once.
    private Action onModesLoaded;
    /// <summary>
    /// DisplayRooms invokes and then clears this, so an assigned callback runs at most once.
    /// </summary>
    public Action OnModesLoaded { set { onModesLoaded = value; } }


    [Header("Layout")]
    [SerializeField]
    private GameObject loader;
  

    [Header("Advent calendar")]
    [SerializeField]
    private GameObject adventCalendarNotif;
    [SerializeField]
    private GameObject adventCalendarGroup;    
    [SerializeField]
    private Image adventCalendarImg;
    [SerializeField]
    private Sprite adventCalendarChristmasSprite;
    [SerializeField]
    private Sprite adventCalenderSummerSprite;
    [SerializeField]
    private GameObject adventCalendarChristmasParticles;
    [SerializeField]
    private GameObject adventCalendarSummerParticles;
    /// <summary>
    /// Preinitialize view.
    /// </summary>
    protected override IEnumerator PreInitialize()
    {
        //Init background
        HomeScene.Instance.ShowPlayBackground();

        SoundMng.Instance.PlayMusic("music_home_loop", true,true,false, 1);
        // Placeholder label until RefreshDailyBoxes can count opened boxes.
        dailyBoxesText.GetComponent<Translatable>().T_Start("Loading...").Translate();
        #region Background and live news
        if (backgroundImg != null)
        {
            // An empty background URL means news has not been loaded yet, so the image is loaded
            // from the news callback; otherwise it loads at once.
            if (string.IsNullOrEmpty(NewsMng.Instance.MobileBackground1URL))
                NewsMng.Instance.LoadNews(gameObject, () =>
                {
                    ImageAPI.LoadImage(gameObject, NewsMng.Instance.MobileBackground1URL, backgroundImg);
                });
            else
                ImageAPI.LoadImage(gameObject, NewsMng.Instance.MobileBackground1URL, backgroundImg);
        }
        if(textCanvas != null && textScroll1 != null && textScroll2 != null && textScroll3 != null && !areLiveNewsLoaded)
        {
            // Parks the texts far to the right so nothing shows in the ticker until the news text
            // is in place.
            textScroll1.transform.localPosition = new Vector3(10000, textScroll1.transform.localPosition.y, textScroll1.transform.localPosition.z);
            textScroll2.transform.localPosition = new Vector3(10000, textScroll2.transform.localPosition.y, textScroll2.transform.localPosition.z);
            textScroll3.transform.localPosition = new Vector3(10000, textScroll3.transform.localPosition.y, textScroll3.transform.localPosition.z);
            NewsMng.Instance.LoadLiveNews(gameObject, () =>
            {
                if(NewsMng.Instance.LiveNews.Count > 0)
                {
                    // With one news item all three slots show item 0; with two, slot 3 repeats
                    // item 0. Newlines become spaces to keep each item on one line. With no items
                    // the texts keep their current content.
                    textScroll1.text = TextUtils.GenerateLinksWithTag(NewsMng.Instance.LiveNews[0]).Replace("\n", " ");
                    if (NewsMng.Instance.LiveNews.Count > 1)
                        textScroll2.text = TextUtils.GenerateLinksWithTag(NewsMng.Instance.LiveNews[1]).Replace("\n", " ");
                    else
                        textScroll2.text = TextUtils.GenerateLinksWithTag(NewsMng.Instance.LiveNews[0]).Replace("\n", " ");
                    if (NewsMng.Instance.LiveNews.Count > 2)
                        textScroll3.text = TextUtils.GenerateLinksWithTag(NewsMng.Instance.LiveNews[2]).Replace("\n", " ");
                    else
                        textScroll3.text = TextUtils.GenerateLinksWithTag(NewsMng.Instance.LiveNews[0]).Replace("\n", " ");
                }

                // Widths are read one second after the text was set, not in the same frame.
                LeanTween.delayedCall(1.0f, () =>
                {                    
                    canvasWidth = textCanvas.GetComponent<RectTransform>().rect.width;
                    // Text 1 starts with its left edge on the canvas's right edge, and texts 2 and
                    // 3 follow end to end. Example: canvas 1000, widths 400, 600, 500 give centers
                    // 700, 1200 and 1750.
                    textScroll1.transform.localPosition = new Vector2((canvasWidth / 2) + textScroll1.GetComponent<RectTransform>().rect.width / 2, textScroll1.transform.localPosition.y);
                    textScroll2.transform.localPosition = new Vector2(
                        textScroll1.transform.localPosition.x + textScroll1.GetComponent<RectTransform>().rect.width / 2 + textScroll2.GetComponent<RectTransform>().rect.width / 2,
                        textScroll2.transform.localPosition.y);
                    textScroll3.transform.localPosition = new Vector2(
                        textScroll2.transform.localPosition.x + textScroll2.GetComponent<RectTransform>().rect.width / 2 + textScroll3.GetComponent<RectTransform>().rect.width / 2,
                        textScroll3.transform.localPosition.y);
                    totalTextLength = textScroll1.GetComponent<RectTransform>().rect.width + textScroll2.GetComponent<RectTransform>().rect.width + textScroll3.GetComponent<RectTransform>().rect.width;
                    areLiveNewsLoaded = true;
                });
            });
        }
        #endregion
        // The loader stays visible until DisplayRooms hides it, after both loads have finished in
        // sequence.
        loader.SetActive(true);
        BattleRulesMng.Instance.LoadRooms(() =>
        {
            BattleRulesMng.Instance.LoadPlayerData(() =>
            {
                DisplayRooms();
            });
        });

        #region Advent calendar
        if(adventCalendarGroup != null)
        {
            // Visibility follows the client parameter flag; the icon is loaded either way.
            adventCalendarGroup.SetActive(GameMng.Instance.ClientParameters.AdventCalendar);
            ImageAPI.LoadImage(gameObject,
                GameMng.Instance.ClientParameters.AdventCalendarIconURL,
                adventCalendarImg);
        }
        RefreshAdventCalendarNotification();
        #endregion

        // Yields one frame only; the loads above finish later through their callbacks.
        yield return null;
    }

    /// <summary>
    /// Play OnEnable animations.
    /// </summary>
    protected override IEnumerator PlayOnEnableAnimations()
    {

        // The title background is optional: if present it slides vertically in parallel with the
        // title's horizontal slide, otherwise only the title slides. The coroutine waits until the
        // sequence completes.
        Tweener moveDown = null;
        if (titleBackgroundRT != null)
        {
            moveDown = TweenUtils.MoveAnchorYByHeight(titleBackgroundRT, animationSpeed, true, Ease.OutQuad);
        }
        Tweener moveIn = TweenUtils.MoveAnchorXByWidth(titleRT, animationSpeed, true, Ease.OutQuad);

        Sequence sequence = DOTween.Sequence();
        if (moveDown != null)
        {
            sequence.Append(moveDown).Join(moveIn);
        }
        else
        {
            sequence.Append(moveIn);
        }
        sequence.Play();
        yield return sequence.WaitForCompletion();
    }

    public void Update()
    {        
        if (textScroll1 != null && textScroll2 != null && textScroll3 != null && areLiveNewsLoaded)
        {
            // Rect references are cached lazily on the first scrolling frame.
            if(textScroll1Rect == null)
            {
                textScroll1Rect = textScroll1.GetComponent<RectTransform>();
            }
            if (textScroll2Rect == null)
            {
                textScroll2Rect = textScroll2.GetComponent<RectTransform>();
            }
            if (textScroll3Rect == null)
            {
                textScroll3Rect = textScroll3.GetComponent<RectTransform>();
            }
            // A text wraps once its right edge passes the canvas's left edge. Using the earlier
            // example, text 1 wraps at x = -700 and jumps by 1500 to 800; text 3 is then at 350
            // with its right edge at 600, exactly where text 1's left edge now sits.
            if (textScroll1.transform.localPosition.x <= -(canvasWidth / 2 + textScroll1Rect.rect.width / 2))
            {
                textScroll1.transform.localPosition += new Vector3(totalTextLength, 0);
            }
            if (textScroll2.transform.localPosition.x <= -(canvasWidth / 2 + textScroll2Rect.rect.width / 2))
            {
                textScroll2.transform.localPosition += new Vector3(totalTextLength, 0);
            }
            if (textScroll3.transform.localPosition.x <= -(canvasWidth / 2 + textScroll3Rect.rect.width / 2))
            {
                textScroll3.transform.localPosition += new Vector3(totalTextLength, 0);
            }
            // All texts move left at 200 units per second, scaled by frame time so speed does not
            // depend on frame rate.
            textScroll1.transform.localPosition -= new Vector3(200 * Time.deltaTime, 0, 0);
            textScroll2.transform.localPosition -= new Vector3(200 * Time.deltaTime, 0, 0);
            textScroll3.transform.localPosition -= new Vector3(200 * Time.deltaTime, 0, 0);
        }
    }

    protected void OnDisable()
    {
        // Unregisters the timer callback so it no longer updates this disabled view, and removes
        // the cards so the next DisplayRooms does not duplicate them.
        BattleRulesMng.Instance.OnDailyBoxesTimerRefresh = null;
        ClearRooms();
    }

    /// <summary>
    /// Click on back button.
    /// </summary>
    public void OnBack()
    {
        // Clearing the ID keeps DisplayRooms from opening a room automatically on the next visit.
        MatchmakingMng.Instance.LastBattleRuleID = 0;
        HomeScene.Instance.OnHome(false);
    }

    /// <summary>
    /// Click on rift button.
    /// </summary>
    public void OnRift()
    {
        HomeScene.Instance.OnRift();
    }

    /// <summary>
    /// Click on events button.
    /// </summary>
    public void OnEvents()
    {
        HomeScene.Instance.OnEventRooms();
    }
    
    /// <summary>
    /// Display rooms.
    /// </summary>
    private void DisplayRooms()
    {
        // This runs from an async callback, so the view may already be destroyed (Unity's
        // overloaded null check) or inactive; then nothing is built and the loader is left as it
        // is.
        if (this == null || 
            gameObject == null || 
            !gameObject.activeInHierarchy)
        {
            return;
        }
        loader.SetActive(false);

        // When a last battle rule is remembered, its first room is opened. The ID is reset in both
        // branches, so this happens only once.
        if(MatchmakingMng.Instance.LastBattleRuleID > 0)
        {
            BattleRule br = BattleRulesMng.Instance.GetBattleRule(MatchmakingMng.Instance.LastBattleRuleID);
            if(br != null && br.Rooms.Count > 0)
            {
                HomeScene.Instance.OnRoom(br.Rooms[0]);
                MatchmakingMng.Instance.LastBattleRuleID = 0;
            }
            else
            {
                MatchmakingMng.Instance.LastBattleRuleID = 0;
            }
        }

        
        if(onModesLoaded != null)
        {
            onModesLoaded();
        }
        onModesLoaded = null;
        TutorialView.Instance.ShowUITutorial(this);
        int num = 0;
        // If a coliseum rule exists it takes the fixed rift slot and the notification is shown;
        // otherwise the rift rule takes that slot.
        bool hasColiseum = BattleRulesMng.Instance.GetBattleRule(ModesConfig.COLISEUM) != null;

        if (notificationImg != null)
        {
            notificationImg.SetActive(hasColiseum);
        }

        // The rule matching the fixed slot goes into riftModePrefab with index 0; every other rule
        // gets a new card in modesLayout with the running index. The counter also advances for the
        // fixed slot, so card indices skip that position. A rift rule that gets its own card, such
        // as when coliseum holds the fixed slot, is moved to the front of the layout.
        foreach (var item in BattleRulesMng.Instance.BattleRules)
        {
            if(riftModePrefab != null && (hasColiseum ? item.ID == ModesConfig.COLISEUM : item.ID == ModesConfig.RIFT))
            {
                riftModePrefab.GetComponent<ModePrefab>().SetMode(item, this, 0);
            }
            else
            {
                GameObject go = Instantiate(modePrefab, modesLayout);
                go.GetComponent<ModePrefab>().SetMode(item, this, num);
                if (item.ID == ModesConfig.RIFT)
                {
                    go.transform.SetAsFirstSibling();
                }
            }
            num++;
        }
        // Registered for the timer and run once, so the count shows immediately.
        BattleRulesMng.Instance.OnDailyBoxesTimerRefresh = RefreshDailyBoxes;
        RefreshDailyBoxes();
    }

    /// <summary>
    /// Refreshes the modes' daily boxes and how many are opened today (every second while a box counts down).
    /// </summary>
    private void RefreshDailyBoxes()
    {
        int nbOpened = 0;
        // Only ModePrefab components under modesLayout are refreshed and counted; the label reads
        // "Daily Boxes n/total" using the configured box count.
        foreach (ModePrefab item in modesLayout.GetComponentsInChildren<ModePrefab>())
        {
            item.RefreshDailyBox();
            if (item.DailyBox != null && item.DailyBox.IsOpen) nbOpened++;
        }
        dailyBoxesText.GetComponent<Translatable>().T_Start("Daily Boxes").X_Add(" " + nbOpened + "/" + ModesConfig.NB_DAILY_BOXES).Translate();
    }

    /// <summary>
    /// Destroy existing rooms.
    /// </summary>
    private void ClearRooms()
    {
        foreach (Transform item in modesLayout)
        {
            // Children marked with DontClearInLayout stay in the layout across rebuilds.
            if(item.GetComponent<DontClearInLayout>() == null)
            {
                Destroy(item.gameObject);
            }
        }
    }


    #region Scroll Methods

    public void ShowGTPopup()
    {
        // Works as a toggle: calling it while the popup is open hides it instead.
        if (popupGT.activeSelf)
        {
            HideGTPopup();
            return;
        }
        popupGT.SetActive(true);
        dayGT.SetActive(DaytimeMng.Instance.IsDay());
        nightGT.SetActive(!DaytimeMng.Instance.IsDay());
        // Shows the day or night panel and the matching ghostown clan bonus text, then pops the
        // panel from scale 0 to 1 over 0.33 s. Earlier tweens are cancelled first so a reopen
        // restarts the pop-in.
        if (DaytimeMng.Instance.IsDay())
        {
            gtDayText.text = ClansMng.Instance.GetClan("ghostown").Bonus.LongDescription;

            LeanTween.cancel(gtDayText.transform.parent.gameObject);
            gtDayText.transform.parent.localScale = Vector3.zero;
            LeanTween.scale(gtDayText.transform.parent.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
        }
        else
        {
            gtNightText.text = ClansMng.Instance.GetClan("ghostown").NightBonus.LongDescription;
            
            LeanTween.cancel(gtNightText.transform.parent.gameObject);
            gtNightText.transform.parent.localScale = Vector3.zero;
            LeanTween.scale(gtNightText.transform.parent.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
        }
    }

    public void HideGTPopup()
    {
        // Both day and night panels are hidden together with the popup, so the next open starts
        // from a known state.
        dayGT.SetActive(false);
        nightGT.SetActive(false);
        popupGT.SetActive(false);
    }

    /// <summary>
    /// Scroll to the start
    /// </summary>
    public void OnPVE()
    {
        ScrollTo(0f);
    }
    /// <summary>
    /// Scroll towards the right
    /// </summary>
    public void OnPVP()
    {
        // 0.6 is a normalized position, sixty percent of the way across the scroll range.
        ScrollTo(0.6f);
    }

    /// <summary>
    /// Scroll to the end
    /// </summary>
    public void OnOther()
    {
        ScrollTo(1);
    }

    /// <summary>
    /// Tweens the normalized horizontal position (0 is the left end, 1 the right end) from its
    /// current value to the target over 0.15 s. Targets from the arrow buttons are passed on
    /// without clamping.
    /// </summary>
    private void ScrollTo(float to)
    {
        LeanTween.value(gameObject, value =>
        {
            modesScroll.horizontalNormalizedPosition = value;
        }, modesScroll.horizontalNormalizedPosition, to, 0.15f);
    }

    /// <summary>
    /// When the modes scroll is scrolled.
    /// </summary>
    public void OnScroll()
    {
        // With an empty layout both arrows are hidden. Otherwise each arrow shows unless the
        // scroll is within 5% of its end, such as the left arrow hidden at 0.03 and shown at 0.1.
        if (modesLayout.childCount < 1)
        {
            leftNavigation.SetActive(false);
            rightNavigation.SetActive(false);
            return;
        }
        if (leftNavigation != null)
        {
            leftNavigation.SetActive(modesScroll.horizontalNormalizedPosition > 0.05f);
        }

        if (rightNavigation != null)
        {
            rightNavigation.SetActive(modesScroll.horizontalNormalizedPosition < 0.95f);
        }
    }

    public void OnLeftNavigtion()
    {
        // Each arrow click moves a fifth of the full scroll range.
        ScrollTo(modesScroll.horizontalNormalizedPosition - 0.2f);
    }

    public void OnRightNavigtion()
    {
        ScrollTo(modesScroll.horizontalNormalizedPosition + 0.2f);
    }
    #endregion

    public void RefreshAdventCalendarNotification()
    {
        if (adventCalendarNotif != null)
        {
            // The notification dot follows the player's unclaimed advent rewards flag; this is
            // called from PreInitialize and is public so it can be refreshed from elsewhere.
            adventCalendarNotif.SetActive(PlayerMng.Instance.HasAdventUnclaimedRewards);
        }
    }
}

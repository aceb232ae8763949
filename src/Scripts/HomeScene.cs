/*
 * Runs the home menu as a set of full-screen views, one shown at a time and tracked by the
 * currentView name. Most On methods ignore a request for the view already shown. Otherwise they
 * run a screen transition whose callback hides the current view through HideViews, records the new
 * name and enables the new view, and then they log a view_ui analytics event. OnEnable shows
 * pending login rewards, picks the first view from the last battle rule, requests fresh data and
 * starts a ten-second poll of the slot machine's unique reward, whose results are exposed through
 * the read-only properties. A separate group of methods chooses which of six background objects is
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HomeScene : MonoBehaviour
{
    [Header("Views")]
    [SerializeField]
    HomeView homeView;
    public HomeView HomeView { get { return homeView; } }
    [SerializeField]
    PlayView playView;
    public PlayView PlayView { get { return playView; } }
    [SerializeField]
    PlayView webGLPlayView;
    [SerializeField]
    RoomView roomView;
    public RoomView RoomView { get { return roomView; } }
    [SerializeField]
    EventsView eventRoomsView;
    public EventsView EventRoomsView { get { return eventRoomsView; } }
    [SerializeField]
    RiftView riftView;
    public RiftView RiftView { get { return riftView; } }
    [SerializeField]
    CollectionView collectionView;
    public CollectionView CollectionView { get { return collectionView; } }
    [SerializeField]
    ShopView shopView;
    public ShopView ShopView { get { return shopView; } }
    [SerializeField]
    MissionsView missionsView;
    public MissionsView MissionsView { get { return missionsView; } }
    [SerializeField]
    MarketView marketView;
    public MarketView MarketView { get { return marketView; } }
    [SerializeField]
    CommunityView communityView;
    public CommunityView CommunityView { get { return communityView; } }

    [Header("Backgrounds Masks")]
    [SerializeField]
    GameObject soloBgMask;
    public GameObject SoloBgMask { get { return soloBgMask; } }
    [SerializeField]
    GameObject multiplayerBgMask;
    public GameObject MultiplayerBgMask { get { return multiplayerBgMask; } }

    [Header("Backgrounds")]
    [SerializeField]
    GameObject homeBackground;
    [SerializeField]
    GameObject playBackground;
    [SerializeField]
    GameObject riftBackground;
    [SerializeField]
    GameObject missionsBackground;
    [SerializeField]
    GameObject shopBackground;
    [SerializeField]
    GameObject bricksBackground;

    /// <summary>
    /// Static handle through which other code reaches the scene. It is set in the constructor, so
    /// it holds whichever instance was built last.
    /// </summary>
    public static HomeScene Instance;
    /// <summary>
    /// Name of the view now shown, which HideViews switches on. It starts empty, so the first
    /// HideViews call hides nothing.
    /// </summary>
    string currentView = "";

    public List<string> CurrentSlotUniqueReward { get { return currentSlotUniqueReward; } }
    public int NbBonusToWinUniqueReward { get { return nbBonusToWinUniqueReward; } }
    public int NbBonusAccumulatedForUniqueReward { get { return nbBonusAccumulatedForUniqueReward; } }
    /// <summary>
    /// Slot reward state, written only by the CheckSlotUniqueReward callback. The list stays null
    /// and the counts stay zero until the first callback arrives.
    /// </summary>
    List<string> currentSlotUniqueReward = null;
    int nbBonusToWinUniqueReward = 0;
    int nbBonusAccumulatedForUniqueReward = 0;
    Coroutine checkSlotUniqueRewardCr = null;

    public HomeScene()
    {
        Instance = this;
    }

    protected void OnEnable()
    {
        // Login rewards are shown once: the field is set to null after use, so a later enable
        // skips this block. An empty list is cleared without opening the popup.
        if (PlayerMng.Instance.LoginRewards != null)
        {
            var rewards = new List<Reward>();
            foreach (var data in (PlayerMng.Instance.LoginRewards as List<object>))
            {
                rewards.Add(new Reward(new Data(data)));
            }
            if (rewards.Count > 0)
                LightRewardsView.Instance.ShowRewards(rewards);
            PlayerMng.Instance.LoginRewards = null;
        }

        SoundMng.Instance.HasPlayedWelcomeMusic = false;
        // The last battle rule picks the starting view. A value of -99 opens the Rift and resets
        // the rule to 0, so the next enable goes Home. A positive value returns to Play, and
        // anything else opens Home without a transition.
        if (MatchmakingMng.Instance.LastBattleRuleID == -99)
        {
            MatchmakingMng.Instance.LastBattleRuleID = 0;
            OnRift();
        }
        else if (MatchmakingMng.Instance.LastBattleRuleID > 0)
            OnPlay();
        else
            OnHome(true);

        // These refresh requests run on every enable, after the starting view has been chosen.
        CardsDB.Instance.GetLastCardsDataFromServer(null);
        TeamBattleMng.Instance.GetTeamBattleStatus();
        StatusHandler.GetStatusNow();
        MissionsProgressMng.Instance.LoadMissionsProgress();
        Coroutines.SecureStart(CheckSlotUniqueReward(), ref checkSlotUniqueRewardCr);
    }

    protected void OnDisable()
    {
        // Any running transition is cancelled and the slot poll is stopped whenever the scene is
        // disabled.
        TransitionView.Instance.CancelTransition();
        Coroutines.SecureStop(ref checkSlotUniqueRewardCr);
    }

    public void OnHome(bool ignoreTransition = false)
    {
        if (currentView.Equals("HomeView")) return;

        // OnEnable uses the immediate path at start-up. In both paths the order is hide old, set
        // name, show new, because HideViews reads currentView to know which view to turn off.
        if (ignoreTransition)
        {
            HideViews();
            currentView = "HomeView";
            homeView.gameObject.SetActive(true);
        }
        else
        {
            TransitionView.Instance.ShowTransition(() =>
            {
                HideViews();
                currentView = "HomeView";
                homeView.gameObject.SetActive(true);
            });
        }
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnPlay()
    {
        if (currentView.Equals("PlayView")) return;

        // Play and Rift use the stylized transition tied to this scene's object instead of the
        // plain one.
        TransitionView.Instance.ShowStylizedTransition(this.gameObject, () =>
        {
            HideViews();
            currentView = "PlayView";
            playView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnRoom(Room room)
    {
        // Room and event views are opened through Init: currentView is not changed and HideViews
        // is not called here.
        roomView.Init(room);
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "RoomView");
    }

    public void OnEventRooms()
    {
        eventRoomsView.Init();
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", "EventRoomsView");
    }

    public void OnRift()
    {
        if (currentView.Equals("RiftView")) return;

        TransitionView.Instance.ShowStylizedTransition(this.gameObject, () =>
        {
            HideViews();
            currentView = "RiftView";
            riftView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnCollection()
    {
        if (currentView.Equals("CollectionView")) return;

        TransitionView.Instance.ShowTransition(() =>
        {
            HideViews();
            currentView = "CollectionView";
            collectionView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnMarket()
    {
        if (currentView.Equals("MarketView")) return;

        TransitionView.Instance.ShowTransition(() =>
        {
            HideViews();
            currentView = "MarketView";
            marketView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnCommunity()
    {
        if (currentView.Equals("CommunityView")) return;

        TransitionView.Instance.ShowTransition(() =>
        {
            HideViews();
            currentView = "CommunityView";
            communityView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnShop()
    {
        if (currentView.Equals("ShopView")) return;

        TransitionView.Instance.ShowTransition(() =>
        {
            HideViews();
            currentView = "ShopView";
            shopView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    public void OnMissions()
    {
        if (currentView.Equals("MissionsView")) return;

        TransitionView.Instance.ShowTransition(() =>
        {
            HideViews();
            currentView = "MissionsView";
            missionsView.gameObject.SetActive(true);
        });
        FirebaseMng.Instance.LogEvent("view_ui", "ui_name", currentView);
    }

    void HideViews()
    {
        // Only the view named by currentView is turned off. Views must be switched through these
        // methods so that the name and the active view stay in step. An empty or unknown name
        // hides nothing.
        switch (currentView)
        {
            case "HomeView": homeView.gameObject.SetActive(false); break;
            case "PlayView": playView.gameObject.SetActive(false); break;
            case "RoomView": roomView.gameObject.SetActive(false); break;
            case "EventRoomsView": eventRoomsView.gameObject.SetActive(false); break;
            case "RiftView": riftView.gameObject.SetActive(false); break;
            case "CollectionView": collectionView.gameObject.SetActive(false); break;
            case "ShopView": shopView.gameObject.SetActive(false); break;
            case "MissionsView": missionsView.gameObject.SetActive(false); break;
            case "MarketView": marketView.gameObject.SetActive(false); break;
            case "CommunityView": communityView.gameObject.SetActive(false); break;
        }
    }

#region Overlay BD

    /// <summary>
    /// Each background method turns one of the six backgrounds on and the other five off, so at
    /// most one is active afterwards. HideBackground turns all six off.
    /// </summary>
    public void ShowHomeBackground()
    {
        homeBackground.SetActive(true);
        playBackground.SetActive(false);
        riftBackground.SetActive(false);
        missionsBackground.SetActive(false);
        shopBackground.SetActive(false);
        bricksBackground.SetActive(false);
    }

    public void ShowPlayBackground()
    {
        homeBackground.SetActive(false);
        playBackground.SetActive(true);
        riftBackground.SetActive(false);
        missionsBackground.SetActive(false);
        shopBackground.SetActive(false);
        bricksBackground.SetActive(false);
    }

    public void ShowRiftBackground()
    {
        homeBackground.SetActive(false);
        playBackground.SetActive(false);
        riftBackground.SetActive(true);
        missionsBackground.SetActive(false);
        shopBackground.SetActive(false);
        bricksBackground.SetActive(false);
    }

    public void ShowMissionsBackground()
    {
        homeBackground.SetActive(false);
        playBackground.SetActive(false);
        riftBackground.SetActive(false);
        missionsBackground.SetActive(true);
        shopBackground.SetActive(false);
        bricksBackground.SetActive(false);
    }

    public void ShowShopBackground()
    {
        homeBackground.SetActive(false);
        playBackground.SetActive(false);
        riftBackground.SetActive(false);
        missionsBackground.SetActive(false);
        shopBackground.SetActive(true);
        bricksBackground.SetActive(false);
    }

    public void ShowBricksBackground()
    {
        homeBackground.SetActive(false);
        playBackground.SetActive(false);
        riftBackground.SetActive(false);
        missionsBackground.SetActive(false);
        shopBackground.SetActive(false);
        bricksBackground.SetActive(true);
    }

    public void HideBackground()
    {
        homeBackground.SetActive(false);
        playBackground.SetActive(false);
        riftBackground.SetActive(false);
        missionsBackground.SetActive(false);
        shopBackground.SetActive(false);
        bricksBackground.SetActive(false);
    }
#endregion

    IEnumerator CheckSlotUniqueReward()
    {
        // Polls while the scene object is active, using scaled time, so the ten-second wait
        // stretches or stalls with Time.timeScale. A request goes out every ten seconds whether or
        // not the earlier callback has come back.
        while (gameObject.activeSelf)
        {
            SlotMachineHandler.GetUniqueReward((List<string> uR, int nbBonusToWin, int nbBonusAccumulated) =>
            {
                currentSlotUniqueReward = uR;
                nbBonusToWinUniqueReward = nbBonusToWin;
                nbBonusAccumulatedForUniqueReward = nbBonusAccumulated;
                // Only views that are currently active are told to refresh. The home view is also
                // checked for null first.
                if (homeView != null && homeView.gameObject.activeSelf)
                    homeView.RefreshSlotNotification();
                if (SlotMachinePopupView.Instance.gameObject.activeSelf)
                    SlotMachinePopupView.Instance.RefreshUniqueReward();
            });
            yield return new WaitForSeconds(10);
        }
    }
}

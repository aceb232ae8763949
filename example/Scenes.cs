using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>What each scene holds (scene files are not here): its root objects. Managers are active;
/// views start inactive, as in the scenes, unless they show themselves through a popup (Runtime.StartsHidden).</summary>
public static class Scenes
{
    static readonly Type[] bootManagers =
    {
        typeof(CoroutinesMng), typeof(SettingsMng), typeof(TranslationMng), typeof(SoundMng), typeof(ScenesMng),
        typeof(ServerMng), typeof(SocketMng), typeof(PlayerMng), typeof(GameMng), typeof(ClansDB), typeof(ClansMng),
        typeof(CardsDB), typeof(OnboardingMng), typeof(MatchmakingMng), typeof(BattleRulesMng), typeof(BattleMng),
        typeof(NotificationsMng), typeof(FirebaseMng), typeof(DaytimeMng), typeof(NewsMng), typeof(ClubChatMng),
        typeof(KeyboardMng), typeof(ParallaxMng), typeof(CommonAssetsMng), typeof(MissionsProgressMng),
        typeof(CustomCurvesMng), typeof(TeamBattleMng), typeof(TourneyMng), typeof(RiftMng), typeof(RiftWeathersMng),
        typeof(ShopMng), typeof(SecureWebMng), typeof(PopupsMng),
    };

    static readonly Type[] bootViews =
    {
        typeof(IntroView), typeof(GenericPopupView), typeof(TransitionView), typeof(FirstLoadingView),
        typeof(SettingsButtonsView), typeof(SettingsView), typeof(TutorialView), typeof(InfoCardView),
        typeof(OtherProfileView), typeof(AvatarPopupView), typeof(BugReportView), typeof(PhoneNumberInputView),
        typeof(TWOFACodeInputView), typeof(AdsPrivacyPolicyView), typeof(AdvancedNotificationsView),
        typeof(AutoDeckPopupView), typeof(BattlePointsToolTipView), typeof(CreditsToolTipView),
        typeof(VallenoToolTipView), typeof(XPToolTipView), typeof(ClanPopupView), typeof(ClintCityMapView),
        typeof(ClubChatView), typeof(DebugView), typeof(DeckInMatchmakingView), typeof(GenericFXsUI),
        typeof(GenericScrollableSelectorPopup), typeof(GenericSelectorPopup), typeof(GenericToolTipView),
        typeof(LightRewardsView), typeof(MarketPopupView), typeof(MatchmakingView), typeof(NewBloodsView),
        typeof(ProgressedMissionsView), typeof(RewardsCalendarView), typeof(RewardsView), typeof(SalesPopupView),
        typeof(SeasonLevelPopupView), typeof(SlotMachinePopupView), typeof(SkillPopupView), typeof(CauldronView),
        typeof(TeamBattleDeckBuilderView), typeof(TeamBattleForfeitView), typeof(TeamBattleFoundView),
        typeof(TeamBattleInviteView), typeof(TeamBattleMatchmakingView), typeof(TeamBattlePicksAndBansView),
        typeof(TeamBattleResultView), typeof(TrainingLoadingView), typeof(WelcomeBackPopupView), typeof(YearlyRecapView),
    };

    public static void Register()
    {
        SceneManager.RegisterScene("Boot", () =>
        {
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraUI)) { tag = "MainCamera" };
            UnityEngine.Object.DontDestroyOnLoad(camera);
            foreach (var type in bootManagers) UnityEngine.Object.DontDestroyOnLoad(Root(type));
            foreach (var type in bootViews) UnityEngine.Object.DontDestroyOnLoad(Root(type));
            Root(typeof(GameStart));
        });
        SceneManager.RegisterScene("Login", () => Root(typeof(LoginScene)));
        SceneManager.RegisterScene("Home", HomeWithPopupViews);
        SceneManager.RegisterScene("Fight", () =>
        {
            Root(typeof(BattleScene));
            Root(typeof(BattleLogUI));
            Root(typeof(FightFXsUI));
        });
        SceneManager.RegisterScene("Rift", () =>
        {
            Root(typeof(RiftScene));
            Root(typeof(RiftEnvironmentsMng));
            Root(typeof(RiftFXsUI));
            Root(typeof(RiftObjectivesView));
            Root(typeof(ExitRiftPopupView));
        });
    }

    /// <summary>Home, whose room and events views are the groups their own MotionPopups show and hide (their OnEnable loads
    /// the room or the events, their OnDisable clears them): inactive until shown; the players' loader too.</summary>
    static void HomeWithPopupViews()
    {
        var go = new GameObject(nameof(HomeScene));
        go.SetActive(false);
        var home = go.AddComponent<HomeScene>();
        foreach (MonoBehaviour view in new MonoBehaviour[] { home.RoomView, home.EventRoomsView })
        {
            var popup = view.GetType().GetField("motionPopup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            typeof(MotionPopup).GetField("popupGroup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(popup, view.gameObject);
            view.gameObject.SetActive(false);
        }
        ((GameObject)typeof(RoomView).GetField("playerListLoader", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(home.RoomView)).SetActive(false); // shown while loading
        go.SetActive(true);
    }

    static GameObject Root(Type type)
    {
        var go = new GameObject(type.Name);
        go.SetActive(!Runtime.StartsHidden(type));
        go.AddComponent(type);
        return go;
    }
}

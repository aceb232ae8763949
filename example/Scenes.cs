using System;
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
        typeof(TeamBattleResultView), typeof(TrainingLoadingView), typeof(WelcomeBackPopupView), typeof(YearlyRecapView), typeof(RiftObjectivesView),
    };

    public static void Register()
    {
        SceneManager.RegisterScene("Boot", () =>
        {
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraUI)) { tag = "MainCamera" };
            UnityEngine.Object.DontDestroyOnLoad(camera);
            foreach (var type in bootManagers) UnityEngine.Object.DontDestroyOnLoad(Root(type));
            foreach (var type in bootViews) UnityEngine.Object.DontDestroyOnLoad(Root(type));
            AdvancedNotificationsView.Instance.gameObject.SetActive(true); AdvancedNotificationsView.Instance.GetComponentInChildren<AdvancedNotificationUI>().gameObject.SetActive(false); // the toasts' overlay is on, its toast hidden until one comes
            { var chat = ClubChatView.Instance; var scroll = new GameObject("Scroll", typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect)); scroll.transform.SetParent(chat.transform, false); var viewport = new GameObject("Viewport", typeof(RectTransform)); viewport.transform.SetParent(scroll.transform, false); ((Transform)typeof(ClubChatView).GetField("chatLayout", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(chat)).SetParent(viewport.transform, false); } // the club chat's messages sit in a scroll view
            OtherProfileView.Instance.gameObject.AddComponent<UnityEngine.UI.Image>(); // the follow button's image: the follow text's parent (the view, here)
            ProgressionScenery.Fill();
            Root(typeof(GameStart));
        });
        SceneManager.sceneLoaded += (s, m) => { if (s.name == "Home") MarketShopScenery.Home(); };
        SceneManager.RegisterScene("Login", () => Root(typeof(LoginScene)));
        SceneManager.RegisterScene("Home", () => { RiftContent.Scene(typeof(HomeScene)); CollectionLinks.Link(HomeScene.Instance.gameObject); });
        SceneManager.RegisterScene("Fight", () =>
        {
            Root(typeof(BattleScene));
            Root(typeof(BattleLogUI));
            Root(typeof(FightFXsUI));
        });
        SceneManager.RegisterScene("Rift", () => RiftContent.Scene(typeof(RiftScene), typeof(RiftEnvironmentsMng), typeof(RiftFXsUI), typeof(ExitRiftPopupView)));
    }

    static GameObject Root(Type type)
    {
        var go = new GameObject(type.Name);
        go.SetActive(!Runtime.StartsHidden(type));
        go.AddComponent(type);
        return go;
    }
}

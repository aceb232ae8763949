using System;
using System.Linq;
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
            InputScenery.Boot();
            TeamResultScenery(TeamBattleResultView.Instance);
            Root(typeof(GameStart));
        });
        SceneManager.sceneLoaded += (s, m) => { if (s.name == "Home") MarketShopScenery.Home(); };
        SceneManager.RegisterScene("Login", () => InputScenery.Login(Root(typeof(LoginScene))));
        SceneManager.RegisterScene("Home", () => { RiftContent.Scene(typeof(HomeScene)); CollectionLinks.Link(HomeScene.Instance.gameObject); InputScenery.Home(); });
        SceneManager.RegisterScene("Fight", () =>
        {
            Root(typeof(FightFXsUI));
            Root(typeof(BattleLogUI));
            FightScene(Root(typeof(BattleScene), false).GetComponent<BattleScene>());
        });
        SceneManager.RegisterScene("Rift", () => RiftContent.Scene(typeof(RiftScene), typeof(RiftEnvironmentsMng), typeof(RiftFXsUI), typeof(ExitRiftPopupView)));
    }

    static GameObject Root(Type type, bool active = true)
    {
        var go = new GameObject(type.Name);
        go.SetActive(active && !Runtime.StartsHidden(type));
        go.AddComponent(type);
        return go;
    }

    const System.Reflection.BindingFlags Hidden = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

    // The fight scene has 4 card slots a side and their 4 tips (placeholder arrays have 2): two more of each before it starts.
    static void FightScene(BattleScene scene)
    {
        foreach (var name in new[] { "playerCards", "opponentCards", "battleTips" })
        {
            var field = typeof(BattleScene).GetField(name, Hidden);
            var slots = (Component[])field.GetValue(scene);
            var four = Array.CreateInstance(field.FieldType.GetElementType(), 4);
            slots.Concat(slots.Select(c => UnityEngine.Object.Instantiate(c, c.transform.parent))).ToArray().CopyTo(four, 0);
            field.SetValue(scene, four);
        }
        // The HUDs' emote bubbles lie deeper than placeholders are filled: a bubble made from there, as the scene has it.
        var bubble = typeof(EmotesUI).GetField("emotePrefab", Hidden);
        foreach (var emotes in scene.GetComponentsInChildren<EmotesUI>(true))
        {
            var go = new GameObject("emotePrefab");
            go.transform.SetParent(((EmotePrefab)bubble.GetValue(emotes)).transform.parent, false);
            bubble.SetValue(emotes, go.AddComponent<EmotePrefab>());
            ((Transform)typeof(EmotesUI).GetField("emotesLayout", Hidden).GetValue(emotes)).gameObject.SetActive(false); // the emotes open on a click
        }
        // The arena shakes on hits (a ShakeThis above the arena layout); a reward's prefab has its 7 backgrounds.
        scene.ArenaLayout.gameObject.AddComponent<ShakeThis>();
        scene.SmallResultUI.gameObject.SetActive(false); // a team battle's small result, shown once a fight is over
        foreach (var box in new[] { "infoBoxUI", "pillzBoxUI" }) ((Component)typeof(CardInBattleZoomedUI).GetField(box, Hidden).GetValue(scene.CardInBattleZoomedUI)).gameObject.SetActive(false); // a zoomed card's boxes, shown on a zoom
        var reward = ((GameObject)typeof(ResultUI).GetField("rewardResultPrefab", Hidden).GetValue(scene.ResultUI)).GetComponent<RewardResultPrefab>();
        typeof(RewardResultPrefab).GetField("bgSprites", Hidden).SetValue(reward, Enumerable.Range(0, 7).Select(i => Sprite.Create(null, default, default)).ToArray());
        InScrollView((Transform)typeof(ResultUI).GetField("rewardsLayout", Hidden).GetValue(scene.ResultUI));
        scene.gameObject.SetActive(true);
    }

    // The rewards lie in a scroll view: ScrollRect > viewport > rewards layout.
    static void InScrollView(Transform rewards)
    {
        var scroll = new GameObject("rewardsScroll", typeof(UnityEngine.UI.ScrollRect));
        scroll.transform.SetParent(rewards.parent, false);
        var viewport = new GameObject("viewport");
        viewport.transform.SetParent(scroll.transform, false);
        rewards.SetParent(viewport.transform, false);
    }

    // The team result shakes (a ShakeThis in it), its xp gauge lies on its bar, the score bounces, the rewards scroll.
    static void TeamResultScenery(TeamBattleResultView view)
    {
        view.gameObject.AddComponent<ShakeThis>();
        ((UnityEngine.UI.Image)typeof(TeamBattleResultView).GetField("xpGauge", Hidden).GetValue(view)).transform.parent.gameObject.AddComponent<UnityEngine.UI.Image>();
        ((Component)typeof(TeamBattleResultView).GetField("scoreText", Hidden).GetValue(view)).gameObject.AddComponent<BounceEffect>();
        InScrollView((Transform)typeof(TeamBattleResultView).GetField("rewardsLayout", Hidden).GetValue(view));
    }
}

using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>What the scenes hold inside the views of progression (scene content the placeholders can't guess): each
/// mission's progress bar image sits in a bar of its own, the rewards views' tile of a non-card reward is a prefab holding
/// a RewardPrefab with its 7 reward materials (xp, valleno...),
/// the progressed-mission banner starts hidden (it slides in when a mission progresses), the slot machine's bonus and
/// big-win groups start hidden, and its five reels hold their slots (side reels 5, middle reels 6), each slot prefab
/// with its symbol and nudge sprites.</summary>
public static class ProgressionScenery
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic;

    public static void Fill()
    {
        var banner = (MissionInListPrefab)typeof(ProgressedMissionsView).GetField("missionDisplayed", Fields).GetValue(ProgressedMissionsView.Instance);
        banner.gameObject.SetActive(false);
        ProgressedMissionsView.Instance.gameObject.SetActive(true); // an overlay, always on: its banner slides in
        InBar(banner);
        InBar(((GameObject)typeof(ProgressedMissionsView).GetField("objectivePrefab", Fields).GetValue(ProgressedMissionsView.Instance)).GetComponent<ObjectivePrefab>());
        var prefabs = new GameObject("prefabs"); // prefabs, not objects of the scene
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);
        foreach (var rewards in new Component[] { RewardsView.Instance, LightRewardsView.Instance })
        {
            var tile = new GameObject("rewardPrefab");
            tile.transform.SetParent(prefabs.transform, false);
            typeof(RewardPrefab).GetField("rewardMaterials", Fields).SetValue(tile.AddComponent<RewardPrefab>(), new Material[7].Select(m => new Material((Shader)null)).ToArray());
            rewards.GetType().GetField("rewardPrefab", Fields).SetValue(rewards, tile);
        }
        SceneManager.sceneLoaded -= OnHome;
        SceneManager.sceneLoaded += OnHome;

        var slotMachine = SlotMachinePopupView.Instance;
        foreach (var group in new[] { "bonusSpinsGroup", "bigWinGroup", "megaWinGroup", "superMegaWinGroup", "bonusMultiplierGroup" })
            ((GameObject)typeof(SlotMachinePopupView).GetField(group, Fields).GetValue(slotMachine)).SetActive(false);
        foreach (var reel in new[] { "firstRibbon", "secondRibbon", "thirdRibbon", "fourthRibbon", "fifthRibbon" })
        {
            var ribbon = (Transform)typeof(SlotMachinePopupView).GetField(reel, Fields).GetValue(slotMachine);
            int slots = reel == "firstRibbon" || reel == "fifthRibbon" ? 5 : 6;
            for (int i = 0; i < slots; i++)
            {
                var slot = new GameObject("Slot" + i);
                slot.transform.SetParent(ribbon, false);
                WithSprites(slot.AddComponent<SlotInMachinePrefab>());
            }
        }
        WithSprites(((GameObject)typeof(SlotMachinePopupView).GetField("stuckSlotPrefab", Fields).GetValue(slotMachine)).GetComponent<SlotInMachinePrefab>());
    }

    // Home: the missions list's prefab and the objective shown on Home have their progress bar in a bar of its own; so has the
    // prefab of the missions a fight progressed, in the fight's result.
    static void OnHome(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Fight" && BattleScene.Instance != null)
            InBar(((GameObject)typeof(ResultUI).GetField("missionInListPrefab", Fields).GetValue(BattleScene.Instance.ResultUI)).GetComponent<MissionInListPrefab>());
        if (scene.name != "Home" || HomeScene.Instance == null) return;
        InBar(((GameObject)typeof(MissionsView).GetField("missionInListPrefab", Fields).GetValue(HomeScene.Instance.MissionsView)).GetComponent<MissionInListPrefab>());
        InBar((ObjectivePrefab)typeof(HomeView).GetField("objectiveDisplayed", Fields).GetValue(HomeScene.Instance.HomeView));
    }

    // A mission's progress bar image sits in its bar (the code hides the bar, the image's parent, once the mission is done).
    static void InBar(Component mission)
    {
        var image = (Component)mission.GetType().GetField("progressBarImg", Fields).GetValue(mission);
        var bar = new GameObject("ProgressBar");
        bar.transform.SetParent(mission.transform, false);
        image.transform.SetParent(bar.transform, false);
    }

    // 14 symbols (0 the wild's affinity ... 11 star, 12 bonus, 13 nudge), their blurred forms, 25 nudge strips.
    static void WithSprites(SlotInMachinePrefab slot)
    {
        typeof(SlotInMachinePrefab).GetField("iconsSprites", Fields).SetValue(slot, Sprites(14));
        typeof(SlotInMachinePrefab).GetField("blurredIconsSprites", Fields).SetValue(slot, Sprites(14));
        typeof(SlotInMachinePrefab).GetField("nudgesSprites", Fields).SetValue(slot, Sprites(25));
    }

    static Sprite[] Sprites(int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        return sprites;
    }
}

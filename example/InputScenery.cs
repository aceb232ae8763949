/*
 * Wires scene content to the player's input by reading private fields through reflection and
 * attaching listeners, buttons and helper objects. Boot works on singletons that must already
 * exist: PopupsMng's settings view, ClubChatView, TeamBattleDeckBuilderView and CauldronView. Home
 * works on HomeScene.Instance, and Login adds a MetroLogin object under the given scene root. Each
 * method looks fields up by hard-coded name, so renaming one of those fields breaks the call at
 * that point.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>What the scenes wire to the player's input (scene content the placeholders can't guess): the settings'
/// toggles, modals and volume sliders (0 to 100) call their handlers (the free pillz toggle in its own row), the search fields search, Escape opens or closes the settings, the texts
/// that hold links take clicks on them (TextLinkClick), the Login scene's metro passes, Home shows the game time and
/// its buttons react to the pointer; popups (and a room's player list loader) the scenes keep hidden until shown start hidden.</summary>
public static class InputScenery
{
    /// <summary>
    /// Matches instance fields that are not public on the object's runtime type; a private field
    /// declared in a base class is not found this way.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// If no field has that name, GetField returns null and GetValue throws, which stops the rest
    /// of the wiring in the calling method.
    /// </summary>
    static object Field(object owner, string name) => owner.GetType().GetField(name, Fields).GetValue(owner);

    public static void Boot()
    {
        // The settings view is a private field of the PopupsMng singleton, so Boot needs
        // PopupsMng.Instance to be set.
        var view = (SettingsView)Field(PopupsMng.Instance, "settingsView");
        // Each pair gives a SettingsView field and the view's handler name. CreateDelegate binds
        // the handler by name and throws if its signature does not fit: toggles and sliders need
        // no parameters, while modals and dropdowns need one int.
        foreach (var (field, handler) in new[] {
            ("enableKOToggle", "OnEnableKOChanged"), ("enableAdvancedNotificationsToggle", "OnEnableAdvancedNotificationsChanged"),
            ("freePillzToggle", "OnFreePillzToggleChanged"), ("characterDialogsToggle", "OnCharacterDialogsToggleChanged"),
            ("scrollableCollectionToggle", "OnScrollableCollectionToggleChanged"), ("fullscreenToggle", "OnFullscreeenModeChanged"),
            ("hdCharactersToggle", "OnHDCharactersChanged"), ("vsyncSettingToggle", "OnVsyncToggleChanged"),
            ("debugViewSettingToggle", "OnDebugViewToggleChanged"), ("fightWeatherSettingToggle", "OnFightWeatherToggleChanged"),
            ("chatNotificationSoundSettingToggle", "OnChatNotificationSoundToggleChanged"),
            ("languagesModal", "OnLanguagesChanged"), ("resolutionsModal", "OnResolutionChanged"), ("fpsModal", "OnFPSChanged"),
            ("postProcessQualityModal", "OnPostProcessQualityChanged"), ("antiAliasingModal", "OnAntiAliasingChanged"),
            ("shadowsQualityModal", "OnShadowsQualityChanged"), ("riftMusicModal", "OnRiftMusicChanged"), ("displayDropdown", "OnDisplayChanged"),
            ("soundVolumeSlider", "OnSoundVolumeSliderChanged"), ("ambienceVolumeSlider", "OnAmbienceVolumeSliderChanged"), ("musicVolumeSlider", "OnMusicVolumeSliderChanged") })
        {
            // The switch uses the field's runtime value, so a value of none of these types, or
            // null, is skipped without error.
            switch (Field(view, field))
            {
                case AcuteToggle toggle: // the toggle is a button
                    // The added Button sends clicks to OnToggle, and the handler is attached
                    // separately to the toggle's private onToggleChanged event.
                    toggle.gameObject.AddComponent<Button>().onClick.AddListener(toggle.OnToggle);
                    ((UnityEvent)Field(toggle, "onToggleChanged")).AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), view, handler));
                    break;
                case ModalUI modal: modal.OnValueChanged.AddListener((UnityAction<int>)Delegate.CreateDelegate(typeof(UnityAction<int>), view, handler)); break;
                case TMP_Dropdown dropdown: dropdown.onValueChanged.AddListener((UnityAction<int>)Delegate.CreateDelegate(typeof(UnityAction<int>), view, handler)); break;
                // The range becomes minValue to 100 with whole numbers, so dragging to 42.6 sets
                // 43. The handler takes no argument and must read the slider value itself.
                case Slider slider:
                    slider.maxValue = 100;
                    slider.wholeNumbers = true;
                    var changed = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), view, handler);
                    slider.onValueChanged.AddListener(v => changed());
                    break;
            }
        }
        // With the toggle moved into its own row, hiding the row hides the toggle as well.
        var freePillzRow = new GameObject("freePillzRow"); // the free pillz setting's row, which the settings hide in a fight
        freePillzRow.transform.SetParent(view.transform, false);
        ((Component)Field(view, "freePillzToggle")).transform.SetParent(freePillzRow.transform, false);
        // The object is created inactive, so the key is set before KeyboardAction's Awake and
        // OnEnable run when it is activated. DontDestroyOnLoad keeps the shortcut across scene
        // loads.
        var escape = new GameObject("Escape shortcut");
        escape.SetActive(false);
        var action = escape.AddComponent<KeyboardAction>();
        typeof(KeyboardAction).GetField("key", Fields).SetValue(action, KeyCode.Escape);
        action.Actions.AddListener(view.OnOpenByKeyboard);
        escape.SetActive(true);
        UnityEngine.Object.DontDestroyOnLoad(escape);

        // Adding TextLinkClick to each bubble prefab's message text gives every bubble made from
        // that prefab one too.
        foreach (var bubble in new[] { "playerChatBubblePrefab", "otherChatBubblePrefab", "systemChatBubblePrefab" })
            Links((TMP_Text)Field(((GameObject)Field(ClubChatView.Instance, bubble)).GetComponent<ChatBubbleUI>(), "messageText"));
        ((Transform)Field(ClubChatView.Instance, "emotesLayout")).gameObject.SetActive(false);
        var builder = TeamBattleDeckBuilderView.Instance;
        builder.TeamBattleFiltersUI.SearchInputField.onValueChanged.AddListener(builder.OnSearchByText);
        ((TMP_InputField)Field(CauldronView.Instance, "searchField")).onValueChanged.AddListener(CauldronView.Instance.OnSearchByName);
    }

    public static void Login(GameObject scene) => new GameObject("metro", typeof(MetroLogin)).transform.SetParent(scene.transform, false);

    public static void Home()
    {
        var home = HomeScene.Instance;
        foreach (var message in new[] { "playerMessagePrefab", "otherMessagePrefab" })
            Links((TMP_Text)Field(((GameObject)Field(home.CommunityView, message)).GetComponent<MessagePrefab>(), "contentText"));
        Links((TMP_Text)Field(home.CommunityView, "notificationContent"));
        Links((TMP_Text)Field(home.HomeView, "latestNewsContentText"));
        home.CollectionView.FiltersUI.SearchInputField.onValueChanged.AddListener(home.CollectionView.OnSearchByText);
        var market = home.MarketView.FiltersUI;
        market.SearchInputField.onValueChanged.AddListener(home.MarketView.OnSearchByText);
        ((TMP_InputField)Field(market, "minVallenoInputField")).onEndEdit.AddListener(market.OnMinVallenoChanged);
        ((TMP_InputField)Field(market, "maxVallenoInputField")).onEndEdit.AddListener(market.OnMaxVallenoChanged);
        ((GameObject)Field(home.HomeView, "popupGT")).SetActive(false);
        ((GameObject)Field(home.RoomView, "playerListLoader")).SetActive(false);
        // The text is moved into the group first, so hiding the group hides the text with it.
        var discord = (GameObject)Field(home.HomeView, "discordGroup");
        ((Component)Field(home.HomeView, "discordText")).transform.SetParent(discord.transform, false);
        discord.SetActive(false);
        new GameObject("gameTimeDisplay", typeof(GameTimeDisplay)).transform.SetParent(home.HomeView.transform, false);
        // The Image and the child text exist before HomeButton is added; on an active object
        // AddComponent runs Awake at once, so HomeButton's Awake already finds both.
        var button = new GameObject("homeButton", typeof(Image));
        button.transform.SetParent(home.HomeView.transform, false);
        new GameObject("text", typeof(TextMeshProUGUI)).transform.SetParent(button.transform, false);
        button.AddComponent<HomeButton>();
    }

    /// <summary>
    /// Program.Link finds clickable texts only through this component, so a text without it cannot
    /// take a link command.
    /// </summary>
    static void Links(TMP_Text text) => text.gameObject.AddComponent<TextLinkClick>();
}

/*
 * Settings panel that mirrors the values held by SettingsMng. Show plays the pop-up animation and
 * calls Refresh, which hides warnings, sets the context buttons from the current scene and battle
 * or rift state, and fills every toggle, slider and option list from the stored values. Each On...
 * handler is wired to one control and writes the new value straight back into SettingsMng, mostly
 * as 1 or 0 for toggles. A few handlers also rebuild a dependent control or another view. The rest
 * open web pages, pop-ups or other views, and several hide the panel afterward.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsView : MonoBehaviour
{
    /// <summary>
    /// Set from the constructor, so it points at the most recently constructed instance; other code
    /// reaches the panel through it.
    /// </summary>
    public static SettingsView Instance;

    [Header("Animations")]
    [SerializeField] private MotionPopup motionPopup;

    [Header("General")]
    [SerializeField] private GameObject[] generalSettings;
    [SerializeField] private ModalUI languagesModal;
    [SerializeField] private TextMeshProUGUI missionsProgressBtnText;
    [SerializeField] private AcuteToggle enableKOToggle;
    [SerializeField] private AcuteToggle enableAdvancedNotificationsToggle;
    [SerializeField] private AcuteToggle freePillzToggle;
    [SerializeField] private AcuteToggle characterDialogsToggle;
    [SerializeField] private GameObject forfeitButton;
    [SerializeField] private AcuteToggle scrollableCollectionToggle;

    [Header("The Rift")]
    [SerializeField] private GameObject forfeitRiftButton;

    [Header("Graphics")]
    [SerializeField] private LayoutGroup graphicsSettings;
    [SerializeField] private TMP_Dropdown displayDropdown;
    [SerializeField] private AcuteToggle fullscreenToggle;
    [SerializeField] private ModalUI resolutionsModal;
    [SerializeField] private ModalUI fpsModal;
    [SerializeField] private AcuteToggle hdCharactersToggle;
    [SerializeField] private AcuteToggle vsyncSettingToggle;
    [SerializeField] private ModalUI postProcessQualityModal;
    [SerializeField] private ModalUI antiAliasingModal;
    [SerializeField] private ModalUI shadowsQualityModal;
    [SerializeField] private TextMeshProUGUI versionText;
    [SerializeField] private AcuteToggle debugViewSettingToggle;
    [SerializeField] private AcuteToggle fightWeatherSettingToggle;

    [Header("Audio")]
    [SerializeField] private GameObject[] audioSettings;
    [SerializeField] private Slider soundVolumeSlider;
    [SerializeField] private TextMeshProUGUI soundVolumePercentTxt;
    [SerializeField] private Slider ambienceVolumeSlider;
    [SerializeField] private TextMeshProUGUI ambienceVolumePercentTxt;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private TextMeshProUGUI musicVolumePercentTxt;
    [SerializeField] private AcuteToggle chatNotificationSoundSettingToggle;
    [SerializeField] private ModalUI riftMusicModal;

    [Header("Bug Report")]
    [SerializeField] private GameObject reportBugBtn;

    [Header("Misc")]
    [SerializeField] private LayoutGroup miscSettings;

    [Header("Warning")]
    [SerializeField] private GameObject[] warningSettings;

    public SettingsView()
    {
        Instance = this;
    }

    public void Show()
    {
        motionPopup.Show();

        Refresh();
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    /// <summary>
    /// Runs on every Show, so the panel reflects the current settings and context rather than what
    /// was shown the last time.
    /// </summary>
    private void Refresh()
    {
        foreach (GameObject warnings in warningSettings)
        {
            warnings.SetActive(false);
        }

        // The fight forfeit button needs a battle scene and a current battle whose ID is not 0.
        forfeitButton.SetActive(BattleScene.Instance != null && BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.ID != 0);
        // The rift forfeit button needs a rift scene and a run whose step is neither GAMEOVER nor
        // NO_RUN. This is the same test OnForfeitRift makes before asking to confirm.
        forfeitRiftButton.SetActive(RiftScene.Instance != null && RiftMng.Instance.CurrentRift != null && RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.GAMEOVER && RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.NO_RUN);
        // The whole free-pillz row, reached through the toggle's parent, is hidden whenever a
        // battle scene exists.
        freePillzToggle.transform.parent.gameObject.SetActive(BattleScene.Instance == null);

        versionText.text = T._("Version") + " " + GameConfig.GAME_VERSION;

        // Forces the first vertical layout in the children to recompute now, after the lines above
        // changed which rows are active.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInChildren<VerticalLayoutGroup>().GetComponent<RectTransform>());

        reportBugBtn.SetActive(GameMng.Instance.ClientParameters != null && GameMng.Instance.ClientParameters.CanReportBugs);

        RefreshGeneral();
        // RefreshMisc runs after the rift test above and sets forfeitRiftButton again from
        // RiftScene.Instance alone, so the button's final state is decided there.
        RefreshMisc();
        RefreshGraphics();
        RefreshAudio();
    }

    private void RefreshGeneral()
    {
        RefreshLanguagesDropdown();
        enableKOToggle.IsOn = SettingsMng.Instance.CurrentEnableKOAnimations;
        enableAdvancedNotificationsToggle.IsOn = SettingsMng.Instance.CurrentEnableAdvancedNotifications;
        // Settings stored as indexes read as on for any value above 0. Their handlers write them
        // back as 1 or 0.
        freePillzToggle.IsOn = SettingsMng.Instance.CurrentFreePillzIndex > 0;
        characterDialogsToggle.IsOn = SettingsMng.Instance.CurrentCharacterDialogsIndex > 0;
        scrollableCollectionToggle.IsOn = SettingsMng.Instance.CurrentScrollableCollectionIndex > 0;

        RefreshMissionsProgressButton();
    }

    private void RefreshLanguagesDropdown()
    {
        // The options are cleared and added again on every refresh, then the stored language index
        // selects one without a range check.
        languagesModal.ClearOptions();
        languagesModal.AddOptions(GameConfig.LANGUAGES_SETTINGS_DISPLAYED);
        languagesModal.CurrentIndex = SettingsMng.Instance.CurrentLanguageIndex;
    }

    public void OnLanguagesChanged(int index)
    {
        SettingsMng.Instance.CurrentLanguageIndex = index;
    }

    public void OnEnableKOChanged()
    {
        SettingsMng.Instance.CurrentEnableKOAnimations = enableKOToggle.IsOn;
    }

    public void OnEnableAdvancedNotificationsChanged()
    {
        SettingsMng.Instance.CurrentEnableAdvancedNotifications = enableAdvancedNotificationsToggle.IsOn;
    }

    public void OnFreePillzToggleChanged()
    {
        SettingsMng.Instance.CurrentFreePillzIndex = freePillzToggle.IsOn ? 1 : 0;
    }

    public void OnCharacterDialogsToggleChanged()
    {
        SettingsMng.Instance.CurrentCharacterDialogsIndex = characterDialogsToggle.IsOn ? 1 : 0;
    }

    public void OnScrollableCollectionToggleChanged()
    {
        SettingsMng.Instance.CurrentScrollableCollectionIndex = scrollableCollectionToggle.IsOn ? 1 : 0;

        // Only runs when the home scene exists and its collection view is active and enabled;
        // otherwise only the stored index changes.
        if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
        {
            // Refresh collection grid positions
            HomeScene.Instance.OnHome(false);
        }
    }

    private void RefreshMissionsProgressButton()
    {
        // Indexes outside 0 to 2 match no case and leave the label text as it was.
        switch (SettingsMng.Instance.CurrentMissionsProgressIndex)
        {
            case 0:
                missionsProgressBtnText.text = T._("All");
                break;
            case 1:
                missionsProgressBtnText.text = T._("Finished");
                break;
            case 2:
                missionsProgressBtnText.text = T._("None");
                break;
        }
    }

    public void OnMissionProgress()
    {
        // Cycles through the three modes: 0 becomes 1, 1 becomes 2, and 2 or any higher value
        // wraps to 0.
        SettingsMng.Instance.CurrentMissionsProgressIndex = SettingsMng.Instance.CurrentMissionsProgressIndex >= 2 ? 0 : SettingsMng.Instance.CurrentMissionsProgressIndex + 1;

        RefreshMissionsProgressButton();
    }

    public void OnForfeitFight()
    {
        // The panel closes right after the forfeit request. The button is visible only when
        // Refresh found a battle with a non-zero ID.
        BattleMng.Instance.Forfeit();
        Hide();
    }

    private void RefreshMisc()
    {
        forfeitRiftButton.SetActive(RiftScene.Instance != null);

        LayoutRebuilder.ForceRebuildLayoutImmediate(miscSettings.GetComponent<RectTransform>());
    }

    private void RefreshGraphics()
    {
        hdCharactersToggle.IsOn = SettingsMng.Instance.CurrentHDCharactersIndex > 0;
        fullscreenToggle.IsOn = SettingsMng.Instance.CurrentFullscreenMode;
        vsyncSettingToggle.IsOn = SettingsMng.Instance.CurrentVsyncIndex > 0;

        RefreshDisplayDropdown();
        RefreshResolutionDropdown();
        RefreshFPSDropdown();
        RefreshPostProcessQualityDropdown();
        RefreshAntiAliasingDropdown();
        RefreshShadowsQualityDropdown();

        debugViewSettingToggle.IsOn = SettingsMng.Instance.CurrentDebugViewIndex > 0;
        fightWeatherSettingToggle.IsOn = SettingsMng.Instance.CurrentFightWeatherIndex > 0;

        // Rebuilt after the graphics rows are filled, so their layout is settled before the panel
        // is seen.
        LayoutRebuilder.ForceRebuildLayoutImmediate(graphicsSettings.GetComponent<RectTransform>());
    }

    private void RefreshAudio()
    {
        soundVolumeSlider.value = SettingsMng.Instance.CurrentSoundVolumePercent;
        ambienceVolumeSlider.value = SettingsMng.Instance.CurrentAmbienceVolumePercent;
        musicVolumeSlider.value = SettingsMng.Instance.CurrentMusicVolumePercent;

        soundVolumePercentTxt.text = SettingsMng.Instance.CurrentSoundVolumePercent.ToString() + "%";
        musicVolumePercentTxt.text = SettingsMng.Instance.CurrentMusicVolumePercent.ToString() + "%";
        ambienceVolumePercentTxt.text = SettingsMng.Instance.CurrentAmbienceVolumePercent.ToString() + "%";

        chatNotificationSoundSettingToggle.IsOn = SettingsMng.Instance.CurrentChatNotifications;

        RefreshRiftMusicDropdown();
    }

    public void OnDeleteAccount()
    {
        // A logged-in player is required. Without one, an error pop-up appears and no page opens;
        // with one, the web page gets the login parameters appended.
        if (PlayerMng.Instance.Player == null)
        {
            GenericPopupView.Instance.Show(T._("Error"), T._("You're not logged in."));
            return;
        }

        LinkURL.OpenURL("https://www.game.example/" + LinkURL.GetWebLoginParams() + "#contact-form", false);
    }

    public void OnForfeitRift()
    {
        // Only an active run asks for confirmation, and the forfeit and hide happen inside the
        // confirm callback. Any other state just closes the panel.
        if (RiftScene.Instance != null && RiftMng.Instance.CurrentRift != null && RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.GAMEOVER && RiftMng.Instance.CurrentRift.Step != RiftConfig.STEP.NO_RUN)
        {
            GenericPopupView.Instance.Show(T._("Forfeit current rift"), T._("Are you sure you want to forfeit your current run? You will be able to spend your rewards but you won't be able to progress any further in this run"), () =>
            {
                RiftScene.Instance.ForfeitRift();
                Hide();
            });
        }
        else
        {
            Hide();
        }
    }

    public void OnBackToHome()
    {
        ScenesMng.Instance.ShowHome();

        Hide();
    }

    /// <summary>
    /// Each of the five saved tutorial keys that exists is removed. When the matching home view is
    /// active and enabled, its UI tutorial is shown at once. Several keys can be handled in one
    /// call, and the panel hides at the end in every case.
    /// </summary>
    public void OnShowTips()
    {
        if (SaveHandler.HasValue("TUTORIAL_UI_SHOPVIEW"))
        {
            SaveHandler.RemoveValue("TUTORIAL_UI_SHOPVIEW");

            if (HomeScene.Instance != null && HomeScene.Instance.ShopView.isActiveAndEnabled)
                TutorialView.Instance.ShowUITutorial(HomeScene.Instance.ShopView);
        }

        if (SaveHandler.HasValue("TUTORIAL_UI_PLAYVIEW"))
        {
            SaveHandler.RemoveValue("TUTORIAL_UI_PLAYVIEW");

            if (HomeScene.Instance != null && HomeScene.Instance.PlayView.isActiveAndEnabled)
                TutorialView.Instance.ShowUITutorial(HomeScene.Instance.PlayView);
        }

        if (SaveHandler.HasValue("TUTORIAL_UI_HOMEVIEW"))
        {
            SaveHandler.RemoveValue("TUTORIAL_UI_HOMEVIEW");

            if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
                TutorialView.Instance.ShowUITutorial(HomeScene.Instance.HomeView);
        }

        if (SaveHandler.HasValue("TUTORIAL_UI_COLLECTIONVIEW"))
        {
            SaveHandler.RemoveValue("TUTORIAL_UI_COLLECTIONVIEW");

            if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
                TutorialView.Instance.ShowUITutorial(HomeScene.Instance.CollectionView);
        }

        if (SaveHandler.HasValue("TUTORIAL_UI_MARKETVIEW"))
        {
            SaveHandler.RemoveValue("TUTORIAL_UI_MARKETVIEW");

            if (HomeScene.Instance != null && HomeScene.Instance.MarketView.isActiveAndEnabled)
                TutorialView.Instance.ShowUITutorial(HomeScene.Instance.MarketView);
        }

        Hide();
    }

    public void OnHDCharactersChanged()
    {
        SettingsMng.Instance.CurrentHDCharactersIndex = hdCharactersToggle.IsOn ? 1 : 0;

        // After the new index is stored, asset bundle loading is tried again through
        // AssetBundlesHandler.
        AssetBundlesHandler.TryLoadingAssetBundles(null, false);
    }

    public void OnVsyncToggleChanged()
    {
        SettingsMng.Instance.CurrentVsyncIndex = vsyncSettingToggle.IsOn ? 1 : 0;
    }

    public void OnFullscreeenModeChanged()
    {
        SettingsMng.Instance.CurrentFullscreenMode = fullscreenToggle.IsOn;
    }

    private void RefreshDisplayDropdown()
    {
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        int i = 0;
        // Adds one option per connected display, named from GameConfig.DISPLAY_INFOS by the same
        // index. That array needs at least as many entries as Display.displays, or the lookup
        // throws.
        foreach (Display display in Display.displays)
        {
            options.Add(new TMP_Dropdown.OptionData(GameConfig.DISPLAY_INFOS[i].name));
            i++;
        }

        displayDropdown.ClearOptions();
        displayDropdown.AddOptions(options);

        displayDropdown.value = SettingsMng.Instance.CurrentDisplayIndex;
    }

    public void OnDisplayChanged(int index)
    {
        SettingsMng.Instance.CurrentDisplayIndex = index;

        // The resolution choices are read from SettingsMng after the display index changes, so the
        // list is rebuilt straight away.
        RefreshResolutionDropdown();
    }

    private void RefreshResolutionDropdown()
    {
        int i = 0;
        int currentResolutionIndex = 0;

        // Finds the stored resolution in the supported list. If it is absent, the index stays 0;
        // if it appears more than once, the last match wins.
        foreach (string resolution in SettingsMng.Instance.GetSupportedResolutions())
        {
            if (resolution.Equals(SettingsMng.Instance.CurrentResolution))
            {
                currentResolutionIndex = i;
            }

            i++;
        }

        resolutionsModal.ClearOptions();
        // GetSupportedResolutions is called again here and in OnResolutionChanged. The index a
        // handler receives maps to the right entry only while that list keeps the same order.
        resolutionsModal.AddOptions(SettingsMng.Instance.GetSupportedResolutions());

        resolutionsModal.CurrentIndex = currentResolutionIndex;
    }

    public void OnResolutionChanged(int index)
    {
        SettingsMng.Instance.CurrentResolution = SettingsMng.Instance.GetSupportedResolutions()[index];
    }

    private void RefreshFPSDropdown()
    {
        List<string> fpsOptions = new List<string>();

        int i = 0;
        int currentFPSIndex = 0;
        // Uses the same search as for resolutions. A stored FPS that is missing from SUPPORTED_FPS
        // selects index 0, so for example a stored 75 with no such entry shows the first option.
        foreach (int fps in GameConfig.SUPPORTED_FPS)
        {
            fpsOptions.Add(fps.ToString());

            if (fps == SettingsMng.Instance.CurrentFPS)
            {
                currentFPSIndex = i;
            }

            i++;
        }

        fpsModal.ClearOptions();
        fpsModal.AddOptions(fpsOptions);

        fpsModal.CurrentIndex = currentFPSIndex;
    }

    public void OnFPSChanged(int index)
    {
        // The index maps straight back into SUPPORTED_FPS because the options were built from that
        // array in order.
        SettingsMng.Instance.CurrentFPS = GameConfig.SUPPORTED_FPS[index];
    }

    private void RefreshPostProcessQualityDropdown()
    {
        postProcessQualityModal.ClearOptions();
        // These option lists come from fixed GameConfig arrays, and the stored index is used as
        // the selected position without a range check.
        postProcessQualityModal.AddOptions(GameConfig.POST_PROCESS_QUALITY_SETTINGS_DISPLAYED);

        postProcessQualityModal.CurrentIndex = SettingsMng.Instance.CurrentPostProcessQualityIndex;
    }

    public void OnPostProcessQualityChanged(int index)
    {
        SettingsMng.Instance.CurrentPostProcessQualityIndex = index;
    }

    private void RefreshAntiAliasingDropdown()
    {
        antiAliasingModal.ClearOptions();
        antiAliasingModal.AddOptions(GameConfig.ANTI_ALIASING_SETTINGS_DISPLAYED);

        antiAliasingModal.CurrentIndex = SettingsMng.Instance.CurrentAntiAliasingIndex;
    }

    public void OnAntiAliasingChanged(int index)
    {
        SettingsMng.Instance.CurrentAntiAliasingIndex = index;
    }

    private void RefreshShadowsQualityDropdown()
    {
        shadowsQualityModal.ClearOptions();
        shadowsQualityModal.AddOptions(GameConfig.SHADOWS_QUALITY_SETTINGS_DISPLAYED);

        shadowsQualityModal.CurrentIndex = SettingsMng.Instance.CurrentShadowsQualityIndex;
    }

    public void OnShadowsQualityChanged(int index)
    {
        SettingsMng.Instance.CurrentShadowsQualityIndex = index;
    }

    public void OnDebugViewToggleChanged()
    {
        SettingsMng.Instance.CurrentDebugViewIndex = debugViewSettingToggle.IsOn ? 1 : 0;
    }

    public void OnFightWeatherToggleChanged()
    {
        SettingsMng.Instance.CurrentFightWeatherIndex = fightWeatherSettingToggle.IsOn ? 1 : 0;
    }

    public void OnSoundVolumeSliderChanged()
    {
        // The cast truncates, so a slider value of 57.9 is stored as 57 and the label shows 57%.
        SettingsMng.Instance.CurrentSoundVolumePercent = (int)soundVolumeSlider.value;

        soundVolumePercentTxt.text = SettingsMng.Instance.CurrentSoundVolumePercent.ToString() + "%";
    }

    public void OnAmbienceVolumeSliderChanged()
    {
        SettingsMng.Instance.CurrentAmbienceVolumePercent = (int)ambienceVolumeSlider.value;

        ambienceVolumePercentTxt.text = SettingsMng.Instance.CurrentAmbienceVolumePercent.ToString() + "%";
    }

    public void OnMusicVolumeSliderChanged()
    {
        SettingsMng.Instance.CurrentMusicVolumePercent = (int)musicVolumeSlider.value;

        musicVolumePercentTxt.text = SettingsMng.Instance.CurrentMusicVolumePercent.ToString() + "%";
    }

    private void RefreshRiftMusicDropdown()
    {
        riftMusicModal.ClearOptions();
        riftMusicModal.AddOptions(GameConfig.RIFT_MUSIC_SETTINGS_DISPLAYED);

        riftMusicModal.CurrentIndex = SettingsMng.Instance.CurrentRiftMusicIndex;
    }

    public void OnRiftMusicChanged(int index)
    {
        SettingsMng.Instance.CurrentRiftMusicIndex = index;
    }

    public void OnChatNotificationSoundToggleChanged()
    {
        SettingsMng.Instance.CurrentChatNotifications = chatNotificationSoundSettingToggle.IsOn;
    }

    public void OnTimelineClick()
    {
        LinkURL.OpenURL("https://www.game.example/game/timeline/" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnOpenByKeyboard()
    {
        // Toggles between Show and Hide, depending on whether the panel's own GameObject is
        // active.
        if (this.gameObject.activeSelf)
            Hide();
        else
            Show();
    }

    public void OnCloseGame()
    {
        // The app quits only from the confirm callback of the pop-up, and a log line is written
        // just before.
        GenericPopupView.Instance.Show(T._("Close the game?"), T._("Do you really want to close the Game?"), () =>
        {
            Debug.Log("Closing app...");
			Application.Quit();
        });
    }

    public void OnReport()
    {
        BugReportView.Instance.Show();
    }

    public void OnSupport()
    {
        LinkURL.OpenURL("https://www.game.example/game/rules/" + LinkURL.GetWebLoginParams() + "#contact-form", false);
    }

    public void OnPrivacyPolicy()
    {
        LinkURL.OpenURL("https://www.game.example/privacy_policy.php" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnUseConditions()
    {
        LinkURL.OpenURL("https://www.game.example/cgv.php" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnThanks()
    {
        LinkURL.OpenURL("https://www.studio.example/" + LinkURL.GetWebLoginParams(), false);
    }
}

/*
 * Holds the player's settings in private fields, loads them lazily from SaveHandler on the first
 * property access, and writes each one back under its own key when a property setter receives a
 * new value. Setters for settings with an immediate effect then call a matching Apply method. That
 * method pushes the value into Unity's QualitySettings, Screen or Application, into scene
 * components found with FindObjectsOfType, or into the SoundMng and DebugView singletons.
 * ApplySettingsAtStart pushes the window-level settings, and ApplySettingsToScene reapplies
 * language, rendering and audio settings to the loaded scene. Resolutions travel as "WIDTHxHEIGHT"
 * strings and are checked against GameConfig's resolution list and display sizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeautifyEffect;
using UnityEngine;
using UnityEngine.Rendering;

public class SettingsMng : MonoBehaviour
{
    /// <summary>
    /// Assigned by the constructor, so it refers to the most recently constructed SettingsMng.
    /// </summary>
    public static SettingsMng Instance;
    
    public static int WAIT_BETWEEN_RATING_POPUPS_FIRST_TIME = 604800;
    public static int WAIT_BETWEEN_RATING_POPUPS_NEXT_TIME = 15552000;
    public static int WAIT_TIME_ELAPSED_POPUP = 300;
    public static bool HAS_OPENED_PACK = false;

    /// <summary>
    /// Backing fields for the public properties below. They hold meaningful values only after
    /// LoadSettings has run, which is why every accessor checks settingsLoaded first.
    /// </summary>
    private int currentLanguageIndex;
    private int currentMissionsProgressIndex;
    private int currentHDCharactersIndex;
    private int currentDisplayIndex;
    private int currentVsyncIndex;
    private int currentFPS;
    private bool currentFullscreenMode;
    /// <summary>
    /// Stored as "WIDTHxHEIGHT", for example "1920x1080". ApplyResolution and ApplyDisplay split it
    /// on 'x', and it is compared by string equality with the entries returned by
    /// GetSupportedResolutions.
    /// </summary>
    private string currentResolution;
    private int currentPostProcessQualityIndex;
    private int currentAntiAliasingIndex;
    private int currentShadowsQualityIndex;
    private int currentDebugViewIndex;
    private int currentFightWeatherIndex;
    private int currentSoundVolumePercent;
    private int currentAmbienceVolumePercent;
    private int currentMusicVolumePercent;
    private bool currentChatNotifications;
    private int currentRiftMusicIndex;
    private int currentSubwaySoundIndex;
    private int currentFreePillzIndex;
    private int currentCharacterDialogsIndex;
    private int currentScrollableCollectionIndex;
    private bool currentEnableKOAnimations;
    private bool currentEnableAdvancedNotifications;
    private bool currentEnableMenuAnimations;
    /// <summary>
    /// Written by the rating popup callbacks with AcuteUtils.Timestamp; it is 0 when nothing has
    /// been saved yet.
    /// </summary>
    private long lastShowRatingPopupTimestamp;
    /// <summary>
    /// Rating popup progress: 0 by default, 1 after the first decline, and 2 after accepting or
    /// after a later decline; see ShowRatingPopup.
    /// </summary>
    private int showRatingPopupStep;
        
    /// <summary>
    /// Every property below follows one pattern. It loads lazily and ignores a value equal to the
    /// current one, so nothing is saved or reapplied. Otherwise it stores the value in the field,
    /// persists it under its SaveHandler key and, for some settings, calls the matching Apply
    /// method.
    /// </summary>
    public int CurrentLanguageIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentLanguageIndex;
        }
        set
        {
            // Loading before the comparison matters. Without it, the new value would be compared
            // with the field's default, and a later lazy load would overwrite the value just set
            // with the saved one.
            if (!settingsLoaded)
                LoadSettings();
            if (currentLanguageIndex == value)
                return;
            currentLanguageIndex = value;
            SaveHandler.SetValue("CURRENT_LANGUAGE_INDEX", value);
            // ApplyLanguage reads the locale from TranslationMng rather than from this index, so
            // the translation manager's current locale decides what is sent to the server and
            // shown.
            ApplyLanguage();
        }
    }
    public int CurrentMissionsProgressIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentMissionsProgressIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentMissionsProgressIndex == value)
                return;
            currentMissionsProgressIndex = value;
            SaveHandler.SetValue("CURRENT_MISSIONS_PROGRESS_INDEX", value);
        }
    }
    public int CurrentHDCharactersIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentHDCharactersIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentHDCharactersIndex == value)
                return;
            currentHDCharactersIndex = value;
            SaveHandler.SetValue("CURRENT_HD_CHARACTERS_INDEX", value);
        }
    }
    public int CurrentDisplayIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentDisplayIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentDisplayIndex == value)
                return;
            currentDisplayIndex = value;
            SaveHandler.SetValue("CURRENT_DISPLAY_INDEX", value);
            // The display switch runs as a coroutine because ApplyDisplay waits for the window
            // move to finish before restoring fullscreen and the resolution.
            Coroutines.FreeStart(ApplyDisplay());
        }
    }
    public int CurrentVsyncIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentVsyncIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentVsyncIndex == value)
                return;
            currentVsyncIndex = value;
            SaveHandler.SetValue("CURRENT_VSYNC_INDEX", value);
            ApplyVsync();
        }
    }
    public int CurrentFPS
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentFPS;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentFPS == value)
                return;
            currentFPS = value;
            SaveHandler.SetValue("CURRENT_FPS", value);
            // While vsync is active, Unity ignores Application.targetFrameRate on most platforms,
            // so this value mainly matters with CurrentVsyncIndex at 0.
            ApplyFPS();
        }
    }
    public bool CurrentFullscreenMode
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentFullscreenMode;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentFullscreenMode == value)
                return;
            currentFullscreenMode = value;
            SaveHandler.SetValue("CURRENT_FULLSCREEN_MODE", value);
            // Fullscreen mode and resolution both feed one Screen.SetResolution call, so this
            // setter and the resolution setter each reapply both together.
            ApplyResolution();
        }
    }
    public string CurrentResolution
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentResolution;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentResolution == value)
                return;
            currentResolution = value;
            SaveHandler.SetValue("CURRENT_RESOLUTION", value);
            ApplyResolution();
        }
    }
    public int CurrentPostProcessQualityIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentPostProcessQualityIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentPostProcessQualityIndex == value)
                return;
            currentPostProcessQualityIndex = value;
            SaveHandler.SetValue("CURRENT_POST_PROCESS_QUALITY_INDEX", value);
            ApplyPostProcessQuality();
        }
    }
    public int CurrentAntiAliasingIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentAntiAliasingIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentAntiAliasingIndex == value)
                return;
            currentAntiAliasingIndex = value;
            SaveHandler.SetValue("CURRENT_ANTI_ALIASING_INDEX", value);
            ApplyAntiAliasing();
        }
    }
    public int CurrentShadowsQualityIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentShadowsQualityIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentShadowsQualityIndex == value)
                return;
            currentShadowsQualityIndex = value;
            SaveHandler.SetValue("CURRENT_SHADOWS_QUALITY_INDEX", value);
            ApplyShadowsQuality();
        }
    }
    public int CurrentDebugViewIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentDebugViewIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentDebugViewIndex == value)
                return;
            currentDebugViewIndex = value;
            SaveHandler.SetValue("CURRENT_DEBUG_VIEW_INDEX", value);
            ApplyDebugView();
        }
    }
    public int CurrentFightWeatherIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentFightWeatherIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentFightWeatherIndex == value)
                return;
            currentFightWeatherIndex = value;
            SaveHandler.SetValue("CURRENT_FIGHT_WEATHER_SHOW_INDEX", value);
            ApplyFightWeather();
        }
    }
    public int CurrentSoundVolumePercent
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentSoundVolumePercent;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentSoundVolumePercent == value)
                return;
            currentSoundVolumePercent = value;
            SaveHandler.SetValue("CURRENT_SOUND_VOLUME_PERCENT", value);
            ApplySoundVolume();
        }
    }
    public int CurrentAmbienceVolumePercent
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentAmbienceVolumePercent;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentAmbienceVolumePercent == value)
                return;
            currentAmbienceVolumePercent = value;
            SaveHandler.SetValue("CURRENT_AMBIENCE_VOLUME_PERCENT", value);
            ApplyAmbienceVolume();
        }
    }
    public int CurrentMusicVolumePercent
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentMusicVolumePercent;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentMusicVolumePercent == value)
                return;
            currentMusicVolumePercent = value;
            SaveHandler.SetValue("CURRENT_MUSIC_VOLUME_PERCENT", value);
            ApplyMusicVolume();
        }
    }
    public bool CurrentChatNotifications
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentChatNotifications;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentChatNotifications == value)
                return;
            currentChatNotifications = value;
            SaveHandler.SetValue("CURRENT_CHAT_NOTIFICATIONS", value);
        }
    }
    public int CurrentRiftMusicIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentRiftMusicIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentRiftMusicIndex == value)
                return;
            currentRiftMusicIndex = value;
            SaveHandler.SetValue("CURRENT_RIFT_MUSIC_INDEX", value);
        }
    }
    public int CurrentSubwaySoundIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentSubwaySoundIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentSubwaySoundIndex == value)
                return;
            currentSubwaySoundIndex = value;
            SaveHandler.SetValue("CURRENT_SUBWAY_SOUND_INDEX", value);
        }
    }
    public int CurrentFreePillzIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentFreePillzIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentFreePillzIndex == value)
                return;
            currentFreePillzIndex = value;
            SaveHandler.SetValue("CURRENT_FREE_PILLZ_INDEX", value);
        }
    }
    public int CurrentCharacterDialogsIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentCharacterDialogsIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentCharacterDialogsIndex == value)
                return;
            currentCharacterDialogsIndex = value;
            SaveHandler.SetValue("CURRENT_CHARACTER_DIALOGS_INDEX", value);
        }
    }
    public int CurrentScrollableCollectionIndex
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentScrollableCollectionIndex;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentScrollableCollectionIndex == value)
                return;
            currentScrollableCollectionIndex = value;
            SaveHandler.SetValue("CURRENT_SCROLLABLE_COLLECTION_INDEX", value);
        }
    }
    public bool CurrentEnableKOAnimations
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentEnableKOAnimations;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentEnableKOAnimations == value)
                return;
            currentEnableKOAnimations = value;
            SaveHandler.SetValue("CURRENT_KO_ANIMATIONS", value);
        }
    }
    public bool CurrentEnableAdvancedNotifications
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentEnableAdvancedNotifications;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentEnableAdvancedNotifications == value)
                return;
            currentEnableAdvancedNotifications = value;
            SaveHandler.SetValue("CURRENT_ADVANCED_NOTIFICATIONS", value);
        }
    }
    public bool CurrentEnableMenuAnimations
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return currentEnableMenuAnimations;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (currentEnableMenuAnimations == value)
                return;
            currentEnableMenuAnimations = value;
            SaveHandler.SetValue("CURRENT_MENU_ANIMATIONS", value);
        }
    }
    
    public long LastShowRatingPopupTimestamp
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return lastShowRatingPopupTimestamp;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (lastShowRatingPopupTimestamp == value)
                return;
            lastShowRatingPopupTimestamp = value;
            SaveHandler.SetValue("LAST_SHOW_RATING_POPUP_TIMESTAMP", value);
        }
    }
    public int ShowRatingPopupStep
    {
        get
        {
            if (!settingsLoaded)
                LoadSettings();
            return showRatingPopupStep;
        }
        set
        {
            if (!settingsLoaded)
                LoadSettings();
            if (showRatingPopupStep == value)
                return;
            showRatingPopupStep = value;
            SaveHandler.SetValue("SHOW_RATING_POPUP_STEP", value);
        }
    }

    /// <summary>
    /// Locale last reported to the server by ApplyLanguage. It lets a repeated language application
    /// skip the API call when the locale has not changed.
    /// </summary>
    private string sentLocale = "";
    
    public SettingsMng()
    {
        Instance = this;
    }
    
    /// <summary>
    /// Applies only the window-level settings: display placement, vsync and frame rate. The
    /// resolution is applied inside the display coroutine rather than directly here, and
    /// scene-dependent settings are left to ApplySettingsToScene.
    /// </summary>
    public void ApplySettingsAtStart()
    {
        if (!settingsLoaded)
            LoadSettings();
        
        Coroutines.FreeStart(ApplyDisplay());
        ApplyVsync();
        ApplyFPS();
    }

// Load game settings //
    public void ApplySettingsToScene()
    {
        if (!settingsLoaded)
            LoadSettings();

        // Reapplies the settings whose targets live in the loaded scene: Translatable, Beautify
        // and anti-aliasing components, DebugView and SoundMng. It therefore has to run after the
        // scene's objects exist. Display, resolution, frame rate and fight weather are not touched
        // here.
        ApplyLanguage();
        ApplyVsync();
        ApplyPostProcessQuality();
        ApplyAntiAliasing();
        ApplyShadowsQuality();
        ApplyDebugView();
        ApplySoundVolume();
        ApplyAmbienceVolume();
        ApplyMusicVolume();
    }

    /// <summary>
    /// Set only at the end of LoadSettings, so if loading throws partway through, the flag stays
    /// false and the next property access tries again.
    /// </summary>
    private bool settingsLoaded = false;
    
    /// <summary>
    /// Reads every key and falls back to a default when the key is missing. Order matters here:
    /// currentDisplayIndex and currentFullscreenMode must be set before the resolution fallback,
    /// because GetSupportedResolutions and the Last/First choice read them.
    /// </summary>
    void LoadSettings()
    {
        if (SaveHandler.HasValue("CURRENT_DISPLAY_INDEX"))
            currentDisplayIndex = SaveHandler.GetValue<int>("CURRENT_DISPLAY_INDEX");
        else
            currentDisplayIndex = 0;
        
        if (SaveHandler.HasValue("CURRENT_FULLSCREEN_MODE"))
            currentFullscreenMode = SaveHandler.GetValue<bool>("CURRENT_FULLSCREEN_MODE");
        else
            currentFullscreenMode = true;
        
        if (SaveHandler.HasValue("CURRENT_RESOLUTION"))
            currentResolution = SaveHandler.GetValue<string>("CURRENT_RESOLUTION");
        else
        {
            // With no saved resolution, start from the chosen display's native size, e.g.
            // "2560x1440". Display.displays is indexed by the loaded display index, which must
            // exist on this machine.
            currentResolution = Display.displays[currentDisplayIndex].systemWidth + "x" + Display.displays[currentDisplayIndex].systemHeight;
            // If the native size is not listed, fall back to the last supported entry in
            // fullscreen or the first in windowed mode. The list keeps the order of
            // GameConfig.AVAILABLE_RESOLUTIONS, and an empty list makes Last or First throw
            // InvalidOperationException.
            if (!GetSupportedResolutions().Contains(currentResolution))
                currentResolution = currentFullscreenMode ? GetSupportedResolutions().Last() : GetSupportedResolutions().First();
        }
        
        if (SaveHandler.HasValue("CURRENT_VSYNC_INDEX"))
            currentVsyncIndex = SaveHandler.GetValue<int>("CURRENT_VSYNC_INDEX");
        else
            currentVsyncIndex = 1;
        
        if (SaveHandler.HasValue("CURRENT_FPS"))
            currentFPS = SaveHandler.GetValue<int>("CURRENT_FPS");
        else
            currentFPS = 60;
        
        if (SaveHandler.HasValue("CURRENT_LANGUAGE_INDEX"))
        {
            currentLanguageIndex = SaveHandler.GetValue<int>("CURRENT_LANGUAGE_INDEX");
            // Indexes outside 0..12 are replaced with the OS locale index from TranslationMng. The
            // replacement is kept in memory only and is not written back here.
            if (currentLanguageIndex > 12 || currentLanguageIndex < 0)
                currentLanguageIndex = TranslationMng.Instance.GetOSLocaleIndex();
        }
        else
            currentLanguageIndex = TranslationMng.Instance.GetOSLocaleIndex();

        if (SaveHandler.HasValue("CURRENT_MISSIONS_PROGRESS_INDEX"))
            currentMissionsProgressIndex = SaveHandler.GetValue<int>("CURRENT_MISSIONS_PROGRESS_INDEX");
        else
            currentMissionsProgressIndex = 0;
        
        if (SaveHandler.HasValue("CURRENT_HD_CHARACTERS_INDEX"))
            currentHDCharactersIndex = SaveHandler.GetValue<int>("CURRENT_HD_CHARACTERS_INDEX");
        else
            currentHDCharactersIndex = 1;
        
        if (SaveHandler.HasValue("CURRENT_POST_PROCESS_QUALITY_INDEX"))
            currentPostProcessQualityIndex = SaveHandler.GetValue<int>("CURRENT_POST_PROCESS_QUALITY_INDEX");
        else
            currentPostProcessQualityIndex = 2;
        
        // The default of 3 selects 4x MSAA in ApplyAntiAliasing.
        if (SaveHandler.HasValue("CURRENT_ANTI_ALIASING_INDEX"))
            currentAntiAliasingIndex = SaveHandler.GetValue<int>("CURRENT_ANTI_ALIASING_INDEX");
        else
            currentAntiAliasingIndex = 3;
        
        if (SaveHandler.HasValue("CURRENT_SHADOWS_QUALITY_INDEX"))
            currentShadowsQualityIndex = SaveHandler.GetValue<int>("CURRENT_SHADOWS_QUALITY_INDEX");
        else
            currentShadowsQualityIndex = 2;
        
        if (SaveHandler.HasValue("CURRENT_DEBUG_VIEW_INDEX"))
            currentDebugViewIndex = SaveHandler.GetValue<int>("CURRENT_DEBUG_VIEW_INDEX");
        else
            currentDebugViewIndex = 0;
        
        if (SaveHandler.HasValue("CURRENT_FIGHT_WEATHER_SHOW_INDEX"))
            currentFightWeatherIndex = SaveHandler.GetValue<int>("CURRENT_FIGHT_WEATHER_SHOW_INDEX");
        else
            currentFightWeatherIndex = 1;
        
        // Volumes are whole percentages; the defaults 70, 30 and 50 become 0.7, 0.3 and 0.5 in the
        // Apply methods.
        if (SaveHandler.HasValue("CURRENT_SOUND_VOLUME_PERCENT"))
            currentSoundVolumePercent = SaveHandler.GetValue<int>("CURRENT_SOUND_VOLUME_PERCENT");
        else
            currentSoundVolumePercent = 70;
        
        if (SaveHandler.HasValue("CURRENT_AMBIENCE_VOLUME_PERCENT"))
            currentAmbienceVolumePercent = SaveHandler.GetValue<int>("CURRENT_AMBIENCE_VOLUME_PERCENT");
        else
            currentAmbienceVolumePercent = 30;
        
        if (SaveHandler.HasValue("CURRENT_MUSIC_VOLUME_PERCENT"))
            currentMusicVolumePercent = SaveHandler.GetValue<int>("CURRENT_MUSIC_VOLUME_PERCENT");
        else
            currentMusicVolumePercent = 50;
        
        if (SaveHandler.HasValue("CURRENT_RIFT_MUSIC_INDEX"))
            currentRiftMusicIndex = SaveHandler.GetValue<int>("CURRENT_RIFT_MUSIC_INDEX");
        else
            currentRiftMusicIndex = 0;

        if (SaveHandler.HasValue("CURRENT_CHAT_NOTIFICATIONS"))
            currentChatNotifications = SaveHandler.GetValue<bool>("CURRENT_CHAT_NOTIFICATIONS");
        else
            currentChatNotifications = true;
        
        if (SaveHandler.HasValue("CURRENT_SUBWAY_SOUND_INDEX"))
            currentSubwaySoundIndex = SaveHandler.GetValue<int>("CURRENT_SUBWAY_SOUND_INDEX");
        else
            currentSubwaySoundIndex = 1;
        
        if (SaveHandler.HasValue("CURRENT_FREE_PILLZ_INDEX"))
            currentFreePillzIndex = SaveHandler.GetValue<int>("CURRENT_FREE_PILLZ_INDEX");
        else
            currentFreePillzIndex = 0;
        
        if (SaveHandler.HasValue("CURRENT_CHARACTER_DIALOGS_INDEX"))
            currentCharacterDialogsIndex = SaveHandler.GetValue<int>("CURRENT_CHARACTER_DIALOGS_INDEX");
        else
            currentCharacterDialogsIndex = 1;
        
        if (SaveHandler.HasValue("CURRENT_SCROLLABLE_COLLECTION_INDEX"))
            currentScrollableCollectionIndex = SaveHandler.GetValue<int>("CURRENT_SCROLLABLE_COLLECTION_INDEX");
        else
            currentScrollableCollectionIndex = 0;
        
        if (SaveHandler.HasValue("CURRENT_KO_ANIMATIONS"))
            currentEnableKOAnimations = SaveHandler.GetValue<bool>("CURRENT_KO_ANIMATIONS");
        else
            currentEnableKOAnimations = true;
        
        if (SaveHandler.HasValue("CURRENT_ADVANCED_NOTIFICATIONS"))
            currentEnableAdvancedNotifications = SaveHandler.GetValue<bool>("CURRENT_ADVANCED_NOTIFICATIONS");
        else
            currentEnableAdvancedNotifications = true;
        
        if (SaveHandler.HasValue("CURRENT_MENU_ANIMATIONS"))
            currentEnableMenuAnimations = SaveHandler.GetValue<bool>("CURRENT_MENU_ANIMATIONS");
        else
            currentEnableMenuAnimations = true;
        
        if (SaveHandler.HasValue("LAST_SHOW_RATING_POPUP_TIMESTAMP"))
            lastShowRatingPopupTimestamp = SaveHandler.GetValue<long>("LAST_SHOW_RATING_POPUP_TIMESTAMP");
        else
            lastShowRatingPopupTimestamp = 0;
        
        if (SaveHandler.HasValue("SHOW_RATING_POPUP_STEP"))
            showRatingPopupStep = SaveHandler.GetValue<int>("SHOW_RATING_POPUP_STEP");
        else
            showRatingPopupStep = 0;
        settingsLoaded = true;
    }
    
// Settings functions //
    IEnumerator ApplyDisplay()
    {
        string[] resolution = currentResolution.Split('x');
        // Shrinks a stored resolution that is larger than the target display in either dimension.
        // For example, "2560x1440" on a 1920x1080 display becomes "1920x1080" if that size is
        // listed, otherwise the same Last/First fallback used in LoadSettings.
        if (Convert.ToInt32(resolution[0]) > GameConfig.DISPLAY_INFOS[currentDisplayIndex].width || Convert.ToInt32(resolution[1]) > GameConfig.DISPLAY_INFOS[currentDisplayIndex].height)
        {
            currentResolution = GameConfig.DISPLAY_INFOS[currentDisplayIndex].width + "x" + GameConfig.DISPLAY_INFOS[currentDisplayIndex].height;
            if (!GetSupportedResolutions().Contains(currentResolution))
                currentResolution = currentFullscreenMode ? GetSupportedResolutions().Last() : GetSupportedResolutions().First();
            ApplyResolution();
        }

        // Leave fullscreen before moving the window to another display; fullscreen is restored
        // after the move.
        if (currentFullscreenMode)
            Screen.fullScreen = false;
        
        DisplayInfo displayInfo = GameConfig.DISPLAY_INFOS[currentDisplayIndex];
        // Moves the main window to the top-left corner of the chosen display. Yielding the
        // returned AsyncOperation waits until the move has completed.
        yield return Screen.MoveMainWindowTo(in displayInfo, new Vector2Int(0, 0));
        
        if (currentFullscreenMode)
            Screen.fullScreen = true;
        // The resolution is reapplied last, so it is set on the new display after the fullscreen
        // state has been restored.
        ApplyResolution();
    }

    void ApplyLanguage()
    {
        // Tells the server about the locale only when it differs from the last one sent, so
        // repeated calls cost one API request per change of locale.
        if (!sentLocale.Equals(TranslationMng.Instance.GetCurrentLocale()))
        {
            string service = "general.setLocale";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("locale", TranslationMng.Instance.GetCurrentLocale());
            API.DoSingleApiCall(new APICall(service, parameters));
            sentLocale = TranslationMng.Instance.GetCurrentLocale();
        }

        // Retranslates every Translatable in the scene. FindObjectsOfType without the
        // includeInactive flag skips inactive objects, so those are not retranslated here.
        Translatable[] language_translatable_objects = FindObjectsOfType<Translatable>();
        foreach (Translatable translatable_object in language_translatable_objects)
            translatable_object.Translate();
    }

    void ApplyVsync()
    {
        // The index is used directly as vSyncCount: 0 turns vsync off, 1 waits for every vertical
        // blank, and 2 waits for every second one.
        QualitySettings.vSyncCount = currentVsyncIndex;
    }

    void ApplyFPS()
    {
        Application.targetFrameRate = currentFPS;
    }
    
    void ApplyResolution()
    {
        string[] resolution = currentResolution.Split('x');
        // Parses the stored string, so "1280x720" becomes SetResolution(1280, 720, fullscreen). A
        // string without an 'x' or with non-numeric parts throws.
        Screen.SetResolution(Convert.ToInt32(resolution[0]), Convert.ToInt32(resolution[1]), currentFullscreenMode);
    }
    
    void ApplyPostProcessQuality()
    {
        // Passing true includes inactive Beautify components, so they already carry the chosen
        // quality when they are enabled later.
        Beautify[] postProcessing = FindObjectsOfType<Beautify>(true);
        foreach (Beautify post_processing in postProcessing)
        {
            // Indexes 0..3 map to off, Basic, BestPerformance and BestQuality. Any other index
            // leaves each component as it is.
            switch (currentPostProcessQualityIndex)
            {
                case 0: //off
                    post_processing.enabled = false;
                    break;
                case 1: //basic
                    post_processing.enabled = true;
                    post_processing.quality = BEAUTIFY_QUALITY.Basic;
                    break;
                case 2: //performance
                    post_processing.enabled = true;
                    post_processing.quality = BEAUTIFY_QUALITY.BestPerformance;
                    break;
                case 3: //high
                    post_processing.enabled = true;
                    post_processing.quality = BEAUTIFY_QUALITY.BestQuality;
                    break;
            }
        }
    }

    void ApplyAntiAliasing()
    {
        // Index 3 is the only one that sets 4x MSAA; indexes 0, 1 and 2 set
        // QualitySettings.antiAliasing to 0.
        switch (currentAntiAliasingIndex)
        {
            case 0: // off
                QualitySettings.antiAliasing = 0;
                break;
            case 1: // TEM
                QualitySettings.antiAliasing = 0;
                break;
            case 2: // Auto
                QualitySettings.antiAliasing = 0;
                break;
            case 3: // MSAA
                QualitySettings.antiAliasing = 4;
                break;
        }
        
        // TemporalReprojection, VelocityBuffer and FrustumJitter are switched together and are
        // enabled only when the index is 2, so indexes 0 and 1 end in the same state. Unlike the
        // Beautify search, only active objects are found.
        TemporalReprojection[] temporalAA = FindObjectsOfType<TemporalReprojection>();
        foreach (TemporalReprojection temporal_AA in temporalAA)
        {
            switch (currentAntiAliasingIndex)
            {
                case 0: // off
                    temporal_AA.enabled = false;
                    break;
                case 1: // TEM
                    temporal_AA.enabled = false;
                    break;
                case 2: // Auto
                    temporal_AA.enabled = true;
                    break;
                case 3: // MSAA
                    temporal_AA.enabled = false;
                    break;
            }
        }

        VelocityBuffer[] velocityBuffers = FindObjectsOfType<VelocityBuffer>();
        foreach (VelocityBuffer velocityBuffer in velocityBuffers)
        {
            switch (currentAntiAliasingIndex)
            {
                case 0: // off
                    velocityBuffer.enabled = false;
                    break;
                case 1: // TEM
                    velocityBuffer.enabled = false;
                    break;
                case 2: // Auto
                    velocityBuffer.enabled = true;
                    break;
                case 3: // MSAA
                    velocityBuffer.enabled = false;
                    break;
            }
        }
        
        FrustumJitter[] frustumJitters = FindObjectsOfType<FrustumJitter>();
        foreach (FrustumJitter frustumJitter in frustumJitters)
        {
            switch (currentAntiAliasingIndex)
            {
                case 0: // off
                    frustumJitter.enabled = false;
                    break;
                case 1: // TEM
                    frustumJitter.enabled = false;
                    break;
                case 2: // Auto
                    frustumJitter.enabled = true;
                    break;
                case 3: // MSAA
                    frustumJitter.enabled = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Index 0 disables shadows, and indexes 1..4 enable all shadows at Low, Medium, High and
    /// VeryHigh resolution. Other indexes change nothing.
    /// </summary>
    void ApplyShadowsQuality()
    {
        switch (currentShadowsQualityIndex)
        {
            case 0: // off
                QualitySettings.shadows = ShadowQuality.Disable;
                break;
            case 1: // very low
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowResolution = ShadowResolution.Low;
                break;
            case 2: // low
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowResolution = ShadowResolution.Medium;
                break;
            case 3: // medium
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowResolution = ShadowResolution.High;
                break;
            case 4: // high
                QualitySettings.shadows = ShadowQuality.All;
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                break;
        }
    }

    void ApplyDebugView()
    {
        if (DebugView.Instance == null)
            return;

        // Any index above 0 shows the debug view. When no DebugView instance exists, the setting
        // is only stored.
        DebugView.Instance.gameObject.SetActive(currentDebugViewIndex > 0);
    }
    
    void ApplyFightWeather()
    {
        // Weather is toggled only while a BattleScene instance exists. ApplySettingsToScene does
        // not call this method, so within this class it runs only from the property setter.
        if (BattleScene.Instance != null)
        {
            if (currentFightWeatherIndex > 0)
                InitBattleHandler.ShowWeather();
            else
                InitBattleHandler.HideWeather();
        }
    }

    void ApplySoundVolume()
    {
        if (SoundMng.Instance == null)
            return;
        // Converts the percentage to a fraction, e.g. 70 becomes 0.7. Dividing by 100f rather than
        // 100 avoids integer division, which would give 0.
        SoundMng.Instance.SetSFXVolume(currentSoundVolumePercent / 100f);
    }

    void ApplyAmbienceVolume()
    {
        if (SoundMng.Instance == null)
            return;
        // One ambience percentage drives both the ambience and the weather volume.
        SoundMng.Instance.SetAmbienceVolume(currentAmbienceVolumePercent / 100f);
        SoundMng.Instance.SetWeatherVolume(currentAmbienceVolumePercent / 100f);
    }

    void ApplyMusicVolume()
    {
        if (SoundMng.Instance == null)
            return;
        SoundMng.Instance.SetMusicVolume(currentMusicVolumePercent / 100f);
    }
    
    /// <summary>
    /// Keeps the GameConfig.AVAILABLE_RESOLUTIONS entries that fit the current display in both
    /// width and height, in their original order. On a 1920x1080 display, "1280x720" and
    /// "1920x1080" stay while "2560x1440" is dropped. Each call builds a new list, and the list may
    /// be empty.
    /// </summary>
    public List<string> GetSupportedResolutions()
    {
        // Get screen current size
        int width_current = GameConfig.DISPLAY_INFOS[currentDisplayIndex].width;
        int height_current = GameConfig.DISPLAY_INFOS[currentDisplayIndex].height;
        
        // Add resolutions below current screen size
        List<string> supportedResolutions = new List<string>();
        foreach (string availableResolution in GameConfig.AVAILABLE_RESOLUTIONS)
        {
            string[] resolution = availableResolution.Split('x');
            if (Convert.ToInt32(resolution[0]) <= width_current && Convert.ToInt32(resolution[1]) <= height_current)
                supportedResolutions.Add(availableResolution);
        }

        return supportedResolutions;
    }

    public void CheckShowRatingPopup()
    {
    }

    /// <summary>
    /// Shows a two-button prompt. Its callbacks record the time and advance ShowRatingPopupStep
    /// through the property setters, so both values are saved immediately.
    /// </summary>
    void ShowRatingPopup()
    {
        GenericPopupView.Instance.Show(
            T._("Do you like Urban Rivals?"),
            T._("Please take a moment to leave a review on the store!"),
            () =>
            {
                // First callback: opens the store and sets the step to 2.
                ServerMng.Instance.RedirectToStore();
                LastShowRatingPopupTimestamp = AcuteUtils.Timestamp;
                ShowRatingPopupStep = 2;
            },
            () =>
            {
                LastShowRatingPopupTimestamp = AcuteUtils.Timestamp;
                // Second callback: a decline at step 0 moves it to 1, and a decline at any other
                // step moves it to 2.
                if (ShowRatingPopupStep == 0)
                    ShowRatingPopupStep = 1;
                else
                    ShowRatingPopupStep = 2;
            });
    }
}

/*
 * Global settings data: supported frame rates, resolution strings, and the text shown for each
 * option list, paired with enums for the same options.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameConfig {
	/// <summary>
	/// Builds a new list on every read from Screen.GetDisplayLayout, so the result reflects the
	/// current displays and a caller's changes never reach other callers.
	/// </summary>
	public static List<DisplayInfo> DISPLAY_INFOS { get {
			List<DisplayInfo> m_DisplayInfos = new List<DisplayInfo>();
			Screen.GetDisplayLayout(m_DisplayInfos);
			return m_DisplayInfos;
		 } }

	public static string GAME_VERSION = "1.47.1";
	public static List<int> SUPPORTED_FPS = new List<int>() { 30, 60, 90, 120, 144, 165, 240, 360 };
	public static List<string> AVAILABLE_RESOLUTIONS = new List<string>() { "800x600", "1024x768", "1280x720", "1280x800", "1280x1024", "1360x768", "1366x768", "1368x912", "1440x900", "1536x864", "1600x900", "1680x1050", "1707x960", "1920x1080", "1920x1200","2048x1152", "2560x1440","3440x1440", "3840x2160" };
	/// <summary>
	/// Each _DISPLAYED list has the same count and order as its enum below, e.g. index 4 here and
	/// SUPPORTED_LANGUAGES.GERMAN are both German; keep both in step when editing either.
	/// </summary>
	public static List<string> LANGUAGES_SETTINGS_DISPLAYED = new List<string>() { "English", "Français", "Español", "Português", "Deutsch", "Italiano", "日本語", "한국어", "Nederlands", "Polski", "Русский", "简体中文", "繁體中文" };
	public static List<string> POST_PROCESS_QUALITY_SETTINGS_DISPLAYED = new List<string>() { "None", "Low", "Medium", "High" };
	public static List<string> ANTI_ALIASING_SETTINGS_DISPLAYED = new List<string>() { "None", "FXAA (WIP)", "TAA", "MSAA" };
	public static List<string> SHADOWS_QUALITY_SETTINGS_DISPLAYED = new List<string>() { "Off", "Low", "Medium", "High", "Ultra" };
	public static List<string> RIFT_MUSIC_SETTINGS_DISPLAYED = new List<string>() { "Atmospheric", "Always" };

	public enum ANTI_ALIASING_SETTINGS { NONE, FXAA, TAA, MSAA };

	public enum POST_PROCESS_QUALITY_SETTINGS { NONE, LOW, MEDIUM, HIGH };

	public enum RIFT_MUSIC_SETTINGS { ATMOSPHERIC, ALWAYS };

	/// <summary>
	/// NONE here pairs with the displayed "Off".
	/// </summary>
	public enum SHADOWS_QUALITY_SETTINGS { NONE, LOW, MEDIUM, HIGH, ULTRA };

	public enum SUPPORTED_LANGUAGES { ENGLISH, FRENCH, SPANISH, PORTUGUESE, GERMAN, ITALIAN, JAPANESE, KOREAN, DUTCH, POLISH, RUSSIAN, SIMPLIFIED_CHINESE, TRADITIONAL_CHINESE };
}

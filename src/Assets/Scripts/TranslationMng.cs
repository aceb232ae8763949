/*
 * Turns base texts into the text of the language chosen in the settings, using .po resources read
 * on the first lookup. GetTranslation parses one file into a dictionary keyed by the upper-cased
 * msgid. LoadTranslations fills one dictionary per language. GetTranslatedText picks a dictionary
 * through SettingsMng's language index and falls back to the base text. The remaining methods map
 * that same index, or the OS language, to locale strings and indices.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;

/// <summary>
/// Singleton holding the PO files, and returning the translation for a specific language, if supported.
/// </summary>
public class TranslationMng : MonoBehaviour {

    // Singleton
    public static TranslationMng Instance;

    // Has our translations been loaded from our .po files ?
    private bool areTranslationsLoaded = false;

    // Every supported languages with their .po files, stored in our Resources folder
    private Dictionary<string, string> englishTranslation;
    /// <summary>
    /// Each of these stays null until LoadTranslations runs; after that, a language with no .po
    /// resource holds an empty dictionary rather than null.
    /// </summary>
    private Dictionary<string, string> frenchTranslation;
    private Dictionary<string, string> deutschTranslation;
    private Dictionary<string, string> spanishTranslation;
    private Dictionary<string, string> italianTranslation;
    private Dictionary<string, string> portugueseTranslation;
    private Dictionary<string, string> japaneseTranslation;
    private Dictionary<string, string> koreanTranslation;
    private Dictionary<string, string> dutchTranslation;
    private Dictionary<string, string> polishTranslation;
    private Dictionary<string, string> russianTranslation;
    private Dictionary<string, string> simplifiedChineseTranslation;
    private Dictionary<string, string> traditionalChineseTranslation;

    // For parsing .po
    private bool isParsingID;
    /// <summary>
    /// GetTranslation resets both flags at its start and keeps at most one of them true, so a bare
    /// quoted continuation line extends either the msgid or the msgstr being read.
    /// </summary>
    private bool isParsingStr;

    /// <summary>
    /// Constructor
    /// </summary>
    public TranslationMng() {
        // Instance is set to whichever object was constructed last, and nothing in this class
        // clears it.
        Instance = this;
    }

    /// <summary>
    /// Loads all translations for all supported languages.
    /// </summary>
    private void LoadTranslations() {

        // English
        englishTranslation = GetTranslation("en");

        // French
        frenchTranslation = GetTranslation("fr");

        // German
        deutschTranslation = GetTranslation("de");

        // Spanish
        spanishTranslation = GetTranslation("es");

        // Italian
        italianTranslation = GetTranslation("it");

        // Portuguese (Brazil)
        portugueseTranslation = GetTranslation("pt");

        // Japanese
        japaneseTranslation = GetTranslation("ja");

        // Korean
        koreanTranslation = GetTranslation("ko");

        // Dutch
        dutchTranslation = GetTranslation("nl");

        // Polish
        polishTranslation = GetTranslation("pl");

        // Russian
        russianTranslation = GetTranslation("ru");

        // Chinese (Simplified)
        simplifiedChineseTranslation = GetTranslation("zh-Hans");

        // Chinese (Traditional)
        traditionalChineseTranslation = GetTranslation("zh-Hant");

        // Set only after all thirteen dictionaries are assigned; GetTranslatedText checks it so
        // the files are parsed once.
        areTranslationsLoaded = true;
    }

    /// <summary>
    /// Gets every translation for a specific language, using the Resources folder.
    /// </summary>
    /// <returns>A dictionnary containing the base text associated to the translated text.</returns>
    /// <param name="locale">Locale of the language, should be of the form en, etc.</param>
    private Dictionary<string, string> GetTranslation(string locale) {

        // The path is built from the locale, so "fr" reads "Languages/fr/UrbanRivals.po" from
        // Resources.
        TextAsset translationAsset = Resources.Load<TextAsset>("Languages/" + locale + "/UrbanRivals.po");
        Dictionary<string, string> translation = new Dictionary<string, string>();

        // A missing file gives an empty dictionary, so every lookup for that language returns the
        // base text.
        if (translationAsset == null) {
            return translation;
        }

        // For parsing .po
        StringReader reader = new StringReader(translationAsset.text);
        // id and str collect the current entry; an entry is stored only once both are non-null.
        string id = null;
        string str = null;
        isParsingID = false;
        isParsingStr = false;

        var currentLine = "";
        while ((currentLine = reader.ReadLine()) != null) {
            if (currentLine.StartsWith("msgid \"")) {
                // Skipping the 7 characters of the msgid prefix and dropping the closing quote
                // turns a msgid line for Play into "PLAY". Escaped newlines are replaced before
                // ToUpper, which would otherwise turn them into an unmatched backslash-N.
                id = currentLine.Substring(7, currentLine.Length - 8).Replace("\\n", "\n").ToUpper().Replace("\\\"", "\"");
                isParsingID = true;
                isParsingStr = false;
            }
            else if (currentLine.StartsWith("msgstr \"")) {
                // The msgstr prefix is 8 characters long; the value is not upper-cased, so the
                // translation keeps its own casing.
                str = currentLine.Substring(8, currentLine.Length - 9).Replace("\\\"", "\"").Replace("\\n", "\n");
                isParsingID = false;
                isParsingStr = true;
            }
            else if (currentLine.StartsWith("\"")) {
                // A continuation line loses its first and last quote and is appended to whichever
                // part was last started, so msgid "" followed by "Hello " and "world" gives the
                // key "HELLO WORLD".
                if (isParsingID) {
                    id += currentLine.Substring(1, currentLine.Length - 2).Replace("\\n", "\n").ToUpper().Replace("\\\"", "\"");
                }
                else if (isParsingStr) {
                    str += currentLine.Substring(1, currentLine.Length - 2).Replace("\\\"", "\"").Replace("\\n", "\n");
                }
            }
            else {
                // Any other line, such as a blank or # comment line, closes the entry only when
                // both parts were seen; for a duplicate msgid the first entry is kept.
                if (id != null && str != null) {
                    if (!translation.ContainsKey(id)) {
                        translation.Add(id, str);
                    }
                    id = null;
                    str = null;
                    isParsingID = false;
                    isParsingStr = false;
                }
            }
        }

        // Still got translation, for the last entry
        if (id != null && str != null) {
            if (!translation.ContainsKey(id)) {
                translation.Add(id, str);
            }
            id = null;
            str = null;
            isParsingID = false;
            isParsingStr = false;
        }

        // The last entry has no blank line after it, so it is committed after the loop, just
        // above.
        reader.Close();

        return translation;
    }

    /// <summary>
    /// Returns the translation for the base text, if available.
    /// </summary>
    /// <returns>The translated text.</returns>
    /// <param name="baseText">Base text for which we want the translation.</param>
    public string GetTranslatedText(string baseText) {

        // Null or empty text is returned as is and does not trigger loading.
        if (string.IsNullOrEmpty(baseText)) {
            return baseText;
        }

        if (!areTranslationsLoaded) {
            LoadTranslations();
        }

        // Stays null if the settings index matches none of the cases below, which makes the method
        // return baseText unchanged.
        Dictionary<string, string> trans = null;

        // Checking for the translation to use
        switch ((GameConfig.SUPPORTED_LANGUAGES)SettingsMng.Instance.CurrentLanguageIndex) {
            case GameConfig.SUPPORTED_LANGUAGES.ENGLISH:
                trans = englishTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.FRENCH:
                trans = frenchTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.GERMAN:
                trans = deutschTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.SPANISH:
                trans = spanishTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.ITALIAN:
                trans = italianTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.PORTUGUESE:
                trans = portugueseTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.JAPANESE:
                trans = japaneseTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.KOREAN:
                trans = koreanTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.DUTCH:
                trans = dutchTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.POLISH:
                trans = polishTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.RUSSIAN:
                trans = russianTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.SIMPLIFIED_CHINESE:
                trans = simplifiedChineseTranslation;
                break;
            case GameConfig.SUPPORTED_LANGUAGES.TRADITIONAL_CHINESE:
                trans = traditionalChineseTranslation;
                break;
        }

        // Keys were upper-cased when parsed, so lookup ignores case: "Play" and "PLAY" both find
        // "PLAY". An empty msgstr, meaning an untranslated entry, falls through to the base text.
        if (trans != null && trans.ContainsKey(baseText.ToUpper())) {
            if (trans[baseText.ToUpper()].Length > 0) {
                return trans[baseText.ToUpper()];
            }
        }

        return baseText;
    }

    /// <summary>
    /// Gets the locale of the current language in the settings.
    /// </summary>
    /// <returns>The current locale of the selected language.</returns>
    public string GetCurrentLocale() {

        // Uses the same index-to-language mapping as GetTranslatedText; an index matching no case
        // falls to "en" below.
        switch ((GameConfig.SUPPORTED_LANGUAGES)SettingsMng.Instance.CurrentLanguageIndex) {
            case GameConfig.SUPPORTED_LANGUAGES.ENGLISH:
                return "en";
            case GameConfig.SUPPORTED_LANGUAGES.FRENCH:
                return "fr";
            case GameConfig.SUPPORTED_LANGUAGES.GERMAN:
                return "de";
            case GameConfig.SUPPORTED_LANGUAGES.SPANISH:
                return "es";
            case GameConfig.SUPPORTED_LANGUAGES.ITALIAN:
                return "it";
            case GameConfig.SUPPORTED_LANGUAGES.PORTUGUESE:
                return "pt";
            case GameConfig.SUPPORTED_LANGUAGES.JAPANESE:
                return "ja";
            case GameConfig.SUPPORTED_LANGUAGES.KOREAN:
                return "ko";
            case GameConfig.SUPPORTED_LANGUAGES.DUTCH:
                return "nl";
            case GameConfig.SUPPORTED_LANGUAGES.POLISH:
                return "pl";
            case GameConfig.SUPPORTED_LANGUAGES.RUSSIAN:
                return "ru";
            case GameConfig.SUPPORTED_LANGUAGES.SIMPLIFIED_CHINESE:
                return "zh-Hans";
            case GameConfig.SUPPORTED_LANGUAGES.TRADITIONAL_CHINESE:
                return "zh-Hant";
        }

        return "en";
    }

    /// <summary>
    /// Gets the acceptable locale for requests.
    /// </summary>
    /// <returns>The current locale header.</returns>
    public string GetCurrentLocaleHeader() {
        // Index 0 gives "en" alone; any other index gives the current locale followed by English,
        // for example "fr,en".
        return (SettingsMng.Instance.CurrentLanguageIndex == 0) ? "en" : GetCurrentLocale() + ",en";
    }

    /// <summary>
    /// Gets the index of our settings according to the OS language.
    /// </summary>
    /// <returns>The Unity language deducted index.</returns>
    public int GetOSLocaleIndex() {
        // The returned numbers do not follow the order of the cases: Spanish is 2, Portuguese 3,
        // German 4 and Italian 5.
        switch (Application.systemLanguage) {
            case SystemLanguage.English:
                return 0;
            case SystemLanguage.French:
                return 1;
            case SystemLanguage.German:
                return 4;
            case SystemLanguage.Spanish:
                return 2;
            case SystemLanguage.Italian:
                return 5;
            case SystemLanguage.Portuguese:
                return 3;
            case SystemLanguage.Japanese:
                return 6;
            case SystemLanguage.Korean:
                return 7;
            case SystemLanguage.Dutch:
                return 8;
            case SystemLanguage.Polish:
                return 9;
            case SystemLanguage.Russian:
                return 10;
            case SystemLanguage.ChineseSimplified:
                return 11;
            case SystemLanguage.ChineseTraditional:
                return 12;
        }

        // Any OS language not listed above gets 0, the same index as English.
        return 0;
    }
}

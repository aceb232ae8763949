// The game's translation helper: T._("English text", args...) gives the text in the player's language
// (looked up by TranslationMng in the .po files) with {0}, {1}... replaced by the arguments.
// T._TAG("English text") only marks a text for the translators: it is returned as it is and translated
// later, where it is shown (T._ or a Translatable).
using System.Text.RegularExpressions;

public static class T
{
    public static string _(string text, params object[] args)
    {
        string translated = (TranslationMng.Instance != null && SettingsMng.Instance != null) ? TranslationMng.Instance.GetTranslatedText(text) : text;
        if (string.IsNullOrEmpty(translated) || args == null || args.Length == 0)
        {
            return translated;
        }

        return Regex.Replace(translated, @"\{(\d+)\}", m =>
        {
            int index = int.Parse(m.Groups[1].Value);
            return index < args.Length ? (args[index] == null ? "" : args[index].ToString()) : m.Value;
        });
    }

    public static string _TAG(string text)
    {
        return text;
    }
}

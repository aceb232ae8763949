// Stand-in for the game's server: the state of settings-misc (area 11): each player's locale, the bug reports
// received and the FAQ questions (seeded from seed/settings.json on first use).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class ServerPlayer
    {
        public string Locale = "en"; // set by general.setLocale
    }

    public class BugReport
    {
        public int PlayerId;
        public string Text;
    }

    public partial class ServerState
    {
        public List<BugReport> BugReports = new List<BugReport>();
        JsonObject settingsSeed;
        JsonObject SettingsSeed => settingsSeed ??= AreaSeed("settings");
        public List<string> Locales => SettingsSeed["locales"].AsArray().Select(l => (string)l).ToList();
        public JsonObject FaqQuestion(int id) => SettingsSeed["faq"].AsArray().Select(q => q.AsObject()).FirstOrDefault(q => (int)q["id"] == id);
    }
}

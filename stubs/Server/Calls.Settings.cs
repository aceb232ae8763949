// Stand-in for the game's server: the calls of settings-misc (area 11): language, bug report, FAQ.
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        partial void RegisterSettingsCalls()
        {
            NoToken.Add("general.setLocale"); // the game sends it from its start, before logging in
            Calls["general.setLocale"] = c =>
            {
                string locale = c.Str("locale");
                if (!c.State.Locales.Contains(locale)) throw new ServerError(20, "Unknown locale " + locale);
                if (c.Player != null) c.Player.Locale = locale;
                return new JsonObject();
            };
            Calls["general.reportBug"] = c =>
            {
                string text = c.Str("reportText").Trim();
                if (text == "") throw new ServerError(21, "The bug report is empty");
                c.State.BugReports.Add(new BugReport { PlayerId = c.Player.Id, Text = text });
                return new JsonObject();
            };
            Calls["general.faq"] = c =>
            {
                var q = c.State.FaqQuestion(c.Int("id")) ?? throw new ServerError(22, "Unknown FAQ question");
                return new JsonObject { ["FAQQuestion"] = q.DeepClone() };
            };
        }
    }
}

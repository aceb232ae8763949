using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The rules under the jobs, through the game's own code: reading server answers, the JSON that API.cs
// exchanges, the version check of the start, translations' formatting, the local save and OAuth's tokens.
public class RulesTests
{
    [Fact]
    public void ServerAnswerFillsObjectFields()
    {
        var answer = (Dictionary<string, object>)Json.Deserialize("{\"id\": 7, \"errorCode\": 1042, \"message\": \"Not enough valleno\"}");
        var error = new Error(new Data(answer));
        Assert.Equal(7, error.ID);
        Assert.Equal(1042, error.ErrorCode);
        Assert.Equal("Not enough valleno", error.Message);
    }

    [Fact]
    public void JsonKeepsWhatApiSendsAndReads()
    {
        var request = new List<object> { new Dictionary<string, object> { { "call", "market.sell" },
            { "params", new Dictionary<string, object> { { "price", 1500 }, { "ratio", 0.5 }, { "name", "L'\"Ancien\"\n" }, { "public", true }, { "to", null } } } } };
        var back = (List<object>)Json.Deserialize(Json.Serialize(request));
        var p = (Dictionary<string, object>)((Dictionary<string, object>)back[0])["params"];
        Assert.Equal(1500L, p["price"]);
        Assert.Equal(0.5, p["ratio"]);
        Assert.Equal("L'\"Ancien\"\n", p["name"]);
        Assert.Equal(true, p["public"]);
        Assert.Null(p["to"]);
        Assert.True(Json.IsJson("{\"a\": [1, 2]}"));
        Assert.False(Json.IsJson("<html>502 Bad Gateway</html>"));
    }

    [Fact]
    public void VersionCheckComparesEachPart()
    {
        var server = new ServerMng();
        string[] parts = GameConfig.GAME_VERSION.Split('.');
        int major = int.Parse(parts[0]), minor = int.Parse(parts[1]);
        Assert.True(server.IsLatestOrBetterVersion(GameConfig.GAME_VERSION));
        Assert.True(server.IsLatestOrBetterVersion(major + "." + (minor - 1) + ".9"));
        Assert.False(server.IsLatestOrBetterVersion(major + "." + (minor + 1)));
        Assert.False(server.IsLatestOrBetterVersion((major + 1) + ".0.0"));
    }

    [Fact]
    public void TranslationFormatsArguments()
    {
        Assert.Equal("3 / 8 cards", T._("{0} / {1} cards", 3, 8));
        Assert.Equal("Level {0}", T._("Level {0}"));
    }

    [Fact]
    public void SaveKeepsValuesOnDisk()
    {
        Runtime.Reset();
        Game.ResetStatics();
        new GameObject("Coroutines").AddComponent<CoroutinesMng>();
        var path = Path.Combine(Application.persistentDataPath, "save.ur");
        File.Delete(path);
        SaveHandler.SetValue("RULES_TEST", "kept");
        Assert.True(Runtime.RunUntil(() => File.Exists(path) && File.ReadAllText(path).Contains("RULES_TEST"), 5f));
        var saved = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(path));
        Assert.Equal("kept", saved["RULES_TEST"]);
        Assert.Equal("kept", SaveHandler.GetValue<string>("RULES_TEST"));
    }

    [Fact]
    public void OAuthHeaderCarriesTheAccessToken()
    {
        Runtime.Reset();
        Game.ResetStatics();
        new GameObject("Coroutines").AddComponent<CoroutinesMng>();
        var oauth = new OAuth("key", "secret");
        oauth.AddAccessToken("tok123", "sec456");
        Assert.Equal("tok123", oauth.OAuthToken);
        Assert.Contains("oauth_token=\"tok123\"", oauth.BuildOAuthParams());
        Assert.Equal("tok123", SaveHandler.GetValue<string>("ACCESS_TOKEN"));
        oauth.RemoveTokens();
        Assert.DoesNotContain("oauth_token=", oauth.BuildOAuthParams());
    }
}

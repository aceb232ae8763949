using Xunit;

// The rules under the jobs, through the game's own code: the version check of the start.
public class RulesTests
{
    [Fact]
    public void VersionCheckComparesEachPart()
    {
        var server = new ServerMng();
        string[] parts = GameConfig.GAME_VERSION.Split('.');
        // Assumes GAME_VERSION has at least two numeric parts separated by dots.
        int major = int.Parse(parts[0]), minor = int.Parse(parts[1]);
        Assert.True(server.IsLatestOrBetterVersion(GameConfig.GAME_VERSION));
        // An older minor version passes even with a larger third part, so the parts are compared
        // one by one as numbers. With 2.5, "2.4.9" passes.
        Assert.True(server.IsLatestOrBetterVersion(major + "." + (minor - 1) + ".9"));
        Assert.False(server.IsLatestOrBetterVersion(major + "." + (minor + 1)));
        Assert.False(server.IsLatestOrBetterVersion((major + 1) + ".0.0"));
    }
}

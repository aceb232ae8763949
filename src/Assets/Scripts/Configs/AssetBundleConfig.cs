// Character pictures come in one asset bundle per year of release, from STARTING_YEAR to END_YEAR (this year).
using System;

public class AssetBundleConfig
{
    public const int STARTING_YEAR = 2006;
    public static readonly int END_YEAR = DateTime.UtcNow.Year;

    public static string GetCurrentPlatformAssetFolder()
    {
        return "StandaloneWindows";
    }
}

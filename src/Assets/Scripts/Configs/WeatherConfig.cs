/*
 * Turns a weather kind into a display name and a rule description. The description has the
 * weather's numeric value filled in. Both methods switch on the enum and pass their text, and any
 * argument array, to T._. Values that match no case return a fixed string that is not passed
 * through T._.
 */
using UnityEngine;

public class WeatherConfig
{
    /// <summary>
    /// The members start at 1, so default(WEATHER), which is 0, matches no case and both methods
    /// return their fallback.
    /// </summary>
    public enum WEATHER
    {
        SUN = 1,
        RAIN = 2,
        WIND = 3,
        STORM = 4,
        MAGNETIC_STORM = 5,
        AURORA_BOREALIS = 6,
        BLIZZARD = 7,
        RADIOACTIVE = 8,
        FOG = 9,
        ASH_CLOUD = 10,
        CYCLONE = 11,
        TORNADO = 12,
        FULL_MOON = 13,
        SANDSTORM = 14,
    }

    public static string GetWeatherName(WEATHER weather)
    {
        // Every member has a case here. The case order differs from the enum order, which makes no
        // difference in a switch.
        switch (weather)
        {
            case WEATHER.SUN:
                return T._("Sun");
            case WEATHER.RAIN:
                return T._("Rain");
            case WEATHER.WIND:
                return T._("Wind");
            case WEATHER.STORM:
                return T._("Storm");
            case WEATHER.MAGNETIC_STORM:
                return T._("Magnetic storm");
            case WEATHER.AURORA_BOREALIS:
                return T._("Aurora borealis");
            case WEATHER.BLIZZARD:
                return T._("Blizzard");
            case WEATHER.RADIOACTIVE:
                return T._("Radioactive cloud");
            case WEATHER.FOG:
                return T._("Fog");
            case WEATHER.ASH_CLOUD:
                return T._("Ash cloud");
            case WEATHER.TORNADO:
                return T._("Tornado");
            case WEATHER.FULL_MOON:
                return T._("Full moon");
            case WEATHER.CYCLONE:
                return T._("Cyclone");
            case WEATHER.SANDSTORM:
                return T._("Sandstorm");
        }

        // This is reached only for 0 or an out-of-range value cast to WEATHER.
        return "Unknown";
    }

    /// <summary>
    /// What value means depends on the weather. RAIN, AURORA_BOREALIS and RADIOACTIVE apply
    /// Mathf.Abs because their wording already says "loses" or "reduced". For example, RAIN with -3
    /// shows 3. SUN, BLIZZARD, FULL_MOON and SANDSTORM ignore value.
    /// </summary>
    public static string GetWeatherDescription(WEATHER weather, int value)
    {
        switch (weather)
        {
            case WEATHER.SUN:
                return T._("No modifiers");
            case WEATHER.RAIN:
                return T._("At the end of each round, both players loses {0} pillz, minimum 0", new object[] { Mathf.Abs(value) });
            case WEATHER.WIND:
                // Without Mathf.Abs, a negative value here keeps its sign in the text.
                return T._("Each player have to bet at least {0} pillz each round (free pillz included)", new object[] { value });
            case WEATHER.STORM:
                return T._("Killshot gives {0} lives to the player who triggered it", new object[] { value });
            case WEATHER.MAGNETIC_STORM:
                return T._("At the end of each round, both players gains {0} free pillz", new object[] { value });
            case WEATHER.AURORA_BOREALIS:
                return T._("Fury cost reduced by {0} pillz for the duration of the fight", new object[] { Mathf.Abs(value) });
            case WEATHER.BLIZZARD:
                return T._("Fury is disabled for the duration of the fight");
            case WEATHER.RADIOACTIVE:
                return T._("Each round, both players loses {0} lives, minimum 0", new object[] { Mathf.Abs(value) });
            case WEATHER.FOG:
                return T._("The {0} most middle cards of the opponent are hidden for both players", new object[] { value });
            case WEATHER.ASH_CLOUD:
                return T._("Fight ends at round {0}", new object[] { value });
            case WEATHER.TORNADO:
                return T._("At the start of round {0}, for both players, a random card from the hand is swapped with another random card of the deck", new object[] { value });
            case WEATHER.FULL_MOON:
                return T._("Both players can play a previously played card of their hand again");
            case WEATHER.CYCLONE:
                return T._("Swaps {0} most right cards with your opponents most right cards", new object[] { value });
            case WEATHER.SANDSTORM:
                return T._("Coming soon?");
        }

        // This fallback differs from the one in GetWeatherName.
        return "Unknown weather";
    }
}

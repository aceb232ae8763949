/*
 * Builds a table of rift weather entries in Awake, one per RiftConfig.WEATHER value, each pairing
 * that type with an Inspector-assigned icon, a short alert string and a longer visibility
 * description. GetWeather looks up the entry for a RiftStage's weather. The first entry added,
 * HIDDEN, is what GetWeather returns when nothing matches. The table exists only after Awake has
 * run, so lookups must come after that point in the object's lifecycle.
 */
using UnityEngine;

using System.Collections.Generic;

public class RiftWeathersMng : MonoBehaviour
{
    /// <summary>
    /// Each sprite is passed to exactly one entry in Awake, so an unassigned slot leaves that
    /// weather with a null icon.
    /// </summary>
    [Header("Weather icons")]
    [SerializeField] private Sprite sunnySprite;
    [SerializeField] private Sprite windSprite;
    [SerializeField] private Sprite foggySprite;
    [SerializeField] private Sprite blizzardSprite;
    [SerializeField] private Sprite rainySprite;
    [SerializeField] private Sprite stormSprite;
    [SerializeField] private Sprite sandstormSprite;
    [SerializeField] private Sprite magneticStormSprite;
    [SerializeField] private Sprite auroraBorealisSprite;
    [SerializeField] private Sprite ashCloudsSprite;
    [SerializeField] private Sprite radioactivitySprite;
    [SerializeField] private Sprite unknownSprite;

    /// <summary>
    /// Null until Awake fills it and never changed afterwards; GetWeather reads it without a null
    /// check.
    /// </summary>
    private List<RiftWeather> riftWeathers;

    public static RiftWeathersMng Instance;

    /// <summary>
    /// Assigning the static here points Instance at the most recently constructed manager.
    /// </summary>
    public RiftWeathersMng()
    {
        Instance = this;
    }

    private void Awake()
    {
        riftWeathers = new List<RiftWeather>();

        // This entry must stay first, because GetWeather falls back to index 0 when no type
        // matches.
        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.HIDDEN, unknownSprite, T._TAG("{0}ALERT{1} Unknown weather"), "???"));

        // Alert strings keep {0} and {1} around the heading, and some add {2} for a number
        // supplied when the string is formatted. Note that the UNKNOWN type is shown with the
        // sunny icon and clear-weather text.
        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.UNKNOWN, sunnySprite, T._TAG("Sunny day, starry night, chill here"),
            T._TAG("{0}CLEAR WEATHER{1}<br>Nice visibility, you can clearly see up to 5 stations")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.WIND, windSprite, T._TAG("{0}WIND ALERT{1} {2}% Winrates"),
            T._TAG("{0}WIND{1}<br>Good visibility, you can see up to 4 stations, with some informations hidden")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.FOG, foggySprite, T._TAG("{0}FOG ALERT{1} Smaller cards pool on pick"),
            T._TAG("{0}FOGGY{1}<br>Bad visibility, you can see up to 2 stations with lot of missing informations")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.BLIZZARD, blizzardSprite, T._TAG("{0}BLIZZARD ALERT{1} -{2} HP to everyone each fight"),
            T._TAG("{0}BLIZZARD{1}<br>Extremely bad visibility, you can only see the nearest station(s), without any information")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.RAIN, rainySprite, T._TAG("{0}RAIN ALERT{1} Well, it's just rain"),
            T._TAG("{0}RAINY{1}<br>Okay visibility, you can see up to 3 stations with a lot of missing informations")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.STORM, stormSprite, T._TAG("{0}THUNDERSTORM ALERT{1} +{2}% bonus damages inflicted"),
            T._TAG("{0}STORM{1}<br>Bad visibility, you can see up to 2 stations with lot of missing informations")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.SANDSTORM, sandstormSprite, T._TAG("{0}SANDSTORM ALERT{1} You can't see your opponent"),
            T._TAG("{0}STORM{1}<br>Extremely bad visibility, you can only see the nearest station(s), without any information")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.MAGNETIC_STORM, magneticStormSprite, T._TAG("{0}MAGNETIC STORM ALERT{1} -{2} shield to everyone each fight"),
            T._TAG("{0}MAGNETIC STORM{1}<br>Okay visibility, you can see up to 3 stations with a lot of missing informations")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.ASH_CLOUDS, ashCloudsSprite, T._TAG("{0}ASH CLOUDS ALERT{1} -{2} max health to everyone each fight"),
            T._TAG("{0}ASH CLOUDS{1}<br>Extremely bad visibility, you can only see the nearest station(s), without any information")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.AURORA_BOREALIS, auroraBorealisSprite, T._TAG("{0}AURORA BOREALIS ALERT{1} +{2} power perks to a random character each fight"),
            T._TAG("{0}AURORA BOREALIS{1}<br>Nice visibility, you can clearly see up to 5 stations")));

        riftWeathers.Add(new RiftWeather(RiftConfig.WEATHER.RADIOACTIVITY, radioactivitySprite, T._TAG("{0}RADIOACTIVITY ALERT{1} -{2} evolution perks to a random character each fight"),
            T._TAG("{0}RADIOACTIVITY{1}<br>Good visibility, you can see up to 4 stations, with some informations hidden")));
    }

    /// <summary>
    /// Linear scan comparing each entry's WeatherType with stage.GetWeather(). The first match
    /// wins, so if a type were added twice the later entry would never be returned.
    /// </summary>
    public RiftWeather GetWeather(RiftStage stage)
    {
        foreach (var weather in riftWeathers)
        {
            if (weather.WeatherType == stage.GetWeather())
            {
                return weather;
            }
        }

        // If no type matches, for example a weather value with no entry in Awake, the HIDDEN entry
        // is returned rather than null.
        return riftWeathers[0];
    }
}

using UnityEngine;

/// <summary>
/// RiftWeather : Contains the class that handles the weather for the player during the Rift levels
/// </summary>
public class RiftWeather
{
    /// <summary>What weather type this is</summary>
    private RiftConfig.WEATHER weatherType;
    /// <summary>Icon to be shown on the UI</summary>
    private Sprite weatherIcon;
    /// <summary>Description of the UI</summary>
    private string weatherDescription;
    /// <summary>Description of the visibility level due to this weather</summary>
    private string weatherVisibilityDescription;

    public RiftConfig.WEATHER WeatherType { get { return weatherType; } }
    public Sprite WeatherIcon { get { return weatherIcon; } }
    public string WeatherDescription { get { return weatherDescription; } }
    public string WeatherVisibilityDescription { get { return weatherVisibilityDescription; } }

    // Weather Constructor
    public RiftWeather(RiftConfig.WEATHER wT, Sprite wI, string wD, string wVD)
    {
        // Fields are set only here and exposed read-only, so a weather never changes afterwards.
        // The icon and strings are kept as given, null included.
        weatherType = wT;
        weatherIcon = wI;
        weatherDescription = wD;
        weatherVisibilityDescription = wVD;
    }

}

/// <summary>
/// Server-fed battle weather: a numeric weather ID exposed as a WeatherConfig.WEATHER value, plus
/// an integer Value.
/// </summary>
public class BattleWeather : ServerObject
{
    //GENERATED DATA
    protected int id;
    protected int value;
    #region Properties
    public WeatherConfig.WEATHER ID
    {
        get { return (WeatherConfig.WEATHER)id;  }
    }

    public int Value
    {
        get { return value; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public BattleWeather(Data data)
    {
        SetData(data);
    }
}

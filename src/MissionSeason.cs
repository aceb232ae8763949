/// <summary>
/// Read-only record of a mission season: its title, description, banner URL and end timestamp. It
/// is loaded through ServerObject's SetData and adds no per-key handling of its own.
/// </summary>
public class MissionSeason : ServerObject
{
    private string title;
    private string description;
    private string banner;
    private int endTimestamp;

    public string Title
    {
        get
        {
            return title;
        }
    }
    public string Description
    {
        get
        {
            return description;
        }
    }
    public string BannerURL
    {
        get
        {
            return banner;
        }
    }
    public int EndTimestamp
    {
        get
        {
            return endTimestamp;
        }
    }

    public MissionSeason(Data data)
    {
        SetData(data);
    }
}

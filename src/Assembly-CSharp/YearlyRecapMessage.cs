/// <summary>
/// Holds one recap message's id, title and text, filled either from server data through the
/// inherited SetData or directly by the three-argument constructor.
/// </summary>
public class YearlyRecapMessage : ServerObject
{
    #region Variables
    protected int id;
    protected string title;
    protected string text;
    #endregion

    #region Accessors
    public int ID { get { return id; } }
    public string Title { get { return title; } }
    public string Text { get { return text; } }
    #endregion

    public YearlyRecapMessage(Data data)
    {
        SetData(data);
    }

    public YearlyRecapMessage(int id, string title, string text)
    {
        this.id = id;
        this.title = title;
        this.text = text;
    }
}

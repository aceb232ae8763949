/// <summary>
/// Read-only holder for one FAQ entry's id, title and answer; the constructor passes the server
/// Data to the inherited SetData, and this class exposes only getters.
/// </summary>
public class FAQQuestion : ServerObject
{
    private int id;
    private string title;
    private string answer;

    public int ID
    {
        get { return id; }
    }

    public string Title
    {
        get { return title; }
    }

    public string Answer
    {
        get { return answer; }
    }

    public FAQQuestion(Data data)
    {
        SetData(data);
    }
}

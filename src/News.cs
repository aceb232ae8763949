/*
 * Holds one news item and, once it is loaded, may switch on the client's new-bloods display.
 */
using UnityEngine.Events;

public class News : ServerObject
{
    private long id;
    private string title;
    private string body;
    private int date;
    private string banner;
    private long forumSubjectID;
    private bool isNB;

    public long ID { get { return id; } }
    public string Title { get { return title; } }
    /// <summary>
    /// Body is passed through TextUtils.GenerateLinksWithTag on every read; the stored text is not
    /// changed.
    /// </summary>
    public string Body { get { return TextUtils.GenerateLinksWithTag(body); } }
    public int Date { get { return date; } }
    public string Banner { get { return banner; } }
    public long ForumSubjectID { get { return forumSubjectID; } }
    public bool IsNB { get { return isNB; } }

    public News(Data data)
    {
        SetData(data);
        CheckNb();
    }

    private void CheckNb()
    {
        // Runs after SetData so that isNB and date are loaded. ShowNewBloods is set only when the
        // item is flagged and fewer than 219600 timestamp units have passed since date. This
        // method never clears the flag.
        if (isNB && AcuteUtils.Timestamp - date < 219600L)
            GameMng.Instance.ClientParameters.ShowNewBloods = true;
    }

    
}

// Keeps the game's news (home "latest news" block and news popup) and the live news lines, loaded from the server.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewsMng : MonoBehaviour
{
    public static NewsMng Instance;

    private List<News> news = new List<News>();
    private List<string> liveNews = new List<string>();
    private string mobileBackground1URL;

    public List<News> News
    {
        get { return news; }
    }

    /// <summary>Picture of the latest news.</summary>
    public string NewsPictURL
    {
        // Gives an empty string until news have loaded. The first entry, in the order the server
        // sent it, counts as the latest.
        get { return news.Count > 0 ? news[0].Banner : ""; }
    }

    public string MobileBackground1URL
    {
        get { return mobileBackground1URL; }
    }

    public List<string> LiveNews
    {
        get { return liveNews; }
    }

    public NewsMng()
    {
        Instance = this;
    }

    public void LoadNews(GameObject caller, Action cb)
    {
        API.DoSingleApiCall(new APICall("news.get", new Dictionary<string, object>(), (data, errors) =>
        {
            // On an error the lists keep their previous content and cb is never called, so a
            // caller waiting on it gets no callback.
            if (errors != null && errors.HasErrors())
            {
                Debug.Log(errors.Errors[0].Message);
                return;
            }

            // The list is cleared before it is refilled, so a reload replaces the news instead of
            // adding to them. A response without "News" leaves the list empty.
            news.Clear();
            if (data.Exist("News"))
            {
                foreach (object n in data.Get("News") as List<object>)
                {
                    news.Add(new News(new Data(n)));
                }
            }
            mobileBackground1URL = data.Get<string>("mobileBackground1URL");

            // The caller is only checked for null: cb runs only when both the caller and cb were
            // given.
            if (caller != null && cb != null)
                cb();
        }, null));
    }

    public void LoadLiveNews(GameObject caller, Action cb)
    {
        API.DoSingleApiCall(new APICall("news.live", new Dictionary<string, object>(), (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                Debug.Log(errors.Errors[0].Message);
                return;
            }

            // As with the news, a reload replaces the lines, and a missing "LiveNews" key leaves
            // none.
            liveNews.Clear();
            if (data.Exist("LiveNews"))
            {
                foreach (object n in data.Get("LiveNews") as List<object>)
                {
                    // Each entry is kept as its ToString text.
                    liveNews.Add(n.ToString());
                }
            }

            if (caller != null && cb != null)
                cb();
        }, null));
    }
}

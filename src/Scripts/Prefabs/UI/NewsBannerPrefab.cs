/*
 * Shows a news item: its title, its body converted from HTML, its timestamp formatted in the
 * current culture, and its banner image loaded through ImageAPI. Clicking it opens the item's
 * forum subject.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsBannerPrefab : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI newsTitleText = null;
    [SerializeField]
    private TextMeshProUGUI newsContentText = null;
    [SerializeField]
    private Image newsBannerImg = null;
    [SerializeField]
    private TextMeshProUGUI newsDateText = null;

    private News news;

    public void SetNews(News n)
    {
        news = n;
        Refresh();
    }

    private void Refresh()
    {
        newsTitleText.text = news.Title;
        newsContentText.text = TextUtils.HTMLToString(news.Body);
        newsDateText.text = AcuteUtils.GetDateTimeFromTimestamp(news.Date).ToString(CultureInfo.CurrentCulture);
        ImageAPI.LoadImage(gameObject, news.Banner, newsBannerImg);
    }

    public void OnClick()
    {
        // The link carries the web login parameters and the news item's forum subject ID, and asks
        // for that subject's last page.
        LinkURL.OpenURL("https://www.game-forum.example/community/forum/" + LinkURL.GetWebLoginParams() + "&mode=viewsubject&id_subject=" + news.ForumSubjectID.ToString() + "&subject_page=last", false);
    }
}

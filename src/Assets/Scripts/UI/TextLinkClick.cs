/*
 * Handles clicks on TextMeshPro links in this object's text. The clicked link's ID is split on
 * colons and dispatched by its prefix. Card and player links open in-game views by parsed index or
 * id. Forum, spot post and URL links open the browser, with LinkURL.GetWebLoginParams added for
 * the game's own pages.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TextLinkClick : MonoBehaviour, IPointerClickHandler
{
    #region Private vars
    protected TextMeshProUGUI text;
    #endregion

    #region Monobehavior Functions
    public void Start()
    {
        // Cached here because OnPointerClick reads it for both hit testing and link lookup.
        text = GetComponent<TextMeshProUGUI>();
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        // The hit test uses CameraUI.Instance; -1 means no link lies under the pointer.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, CameraUI.Instance);
        if (linkIndex != -1)
        { // was a link clicked?
            TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
            // The prefixes are matched with Contains, not as true prefixes, so the first branch
            // whose text appears anywhere in the ID wins.
            if (linkInfo.GetLinkID().Contains("card:"))
            {
                string[] split = linkInfo.GetLinkID().Split(":");
                // For "card:12", split[1] is "12", which indexes CollectionCards[12]; a
                // non-numeric part makes int.Parse throw.
                InfoCardView.Instance.ShowCardInfos(CardsDB.Instance.CollectionCards[int.Parse(split[1])]);
            }
            else if (linkInfo.GetLinkID().Contains("player:"))
            {
                string[] split = linkInfo.GetLinkID().Split(":");
                // The expected form is player:id:name, for example "player:7:Ann", which gives
                // Player(7, "Ann").
                OtherProfileView.Instance.ShowPlayerProfile(new Player(int.Parse(split[1]), split[2]));
            }
            else if (linkInfo.GetLinkID().Contains("forummessage:"))
            {
                string[] split = linkInfo.GetLinkID().Split(":");
                // Field 1 is the message id, used both as a parameter and as the page anchor;
                // field 2 is the subject id.
                Application.OpenURL("https://www.game-portal.example/community/forum/" + LinkURL.GetWebLoginParams() + "&mode=viewsubject&id_subject=" + split[2] + "&subject_page=0&id_message=" + split[1] + "#" + split[1]);
            }
            else if (linkInfo.GetLinkID().Contains("forumsubject:"))
            {
                string[] split = linkInfo.GetLinkID().Split(":");
                Application.OpenURL("https://www.game-portal.example/community/forum/" + LinkURL.GetWebLoginParams() + "&mode=viewsubject&id_subject=" + split[1]);
            }
            else if (linkInfo.GetLinkID().Contains("spotpost:"))
            {
                string[] split = linkInfo.GetLinkID().Split(":");
                Application.OpenURL("https://www.game-portal.example/player/" + LinkURL.GetWebLoginParams() + "&id_spot_post=" + split[1]);
            }
            else if (linkInfo.GetLinkID().Contains("URL:"))
            {
                // Splitting into at most two parts keeps any colons inside the address together in
                // split[1].
                string[] split = linkInfo.GetLinkID().Split(':', 2);
                // Only addresses that contain the checked site name get the login parameters
                // appended; all others open unchanged.
                if (split[1].Contains("game-portal"))
                {
                    Application.OpenURL(linkInfo.GetLinkID().Replace("URL:", "") + LinkURL.GetWebLoginParams());
                }
                else
                {
                    Application.OpenURL(linkInfo.GetLinkID().Replace("URL:", ""));
                }
            }
        }
    }
    #endregion
}

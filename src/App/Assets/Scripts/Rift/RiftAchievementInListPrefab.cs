/*
 * Renders one rift achievement row and, on click, opens its unlock display once. SetAchievement
 * stores the achievement and done flag, toggles the optional notification marker and calls
 * Refresh. Refresh fills the sprite, a title with a 1/1 or 0/1 progress suffix, the description
 * and the completed mark. OnClick acts only while the notification marker exists and is active,
 * then hides it, so later clicks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RiftAchievementInListPrefab : MonoBehaviour
{
    [SerializeField]
    Image achievementImg;

    [SerializeField]
    TextMeshProUGUI achievementTitleText;

    [SerializeField]
    TextMeshProUGUI achievementDescriptionText;

    [SerializeField]
    Image completedImg;

    [SerializeField]
    Image notificationImg;

    [SerializeField]
    Sprite[] raritiesImgs;

    RiftAchievement achievement;
    bool isDone;

    public void SetAchievement(RiftAchievement a, bool done, bool notification)
    {
        achievement = a;
        isDone = done;
        if (notificationImg != null)
        {
            notificationImg.gameObject.SetActive(notification);
        }
        Refresh();
    }

    void Refresh()
    {
        // Rarity indexes raritiesImgs directly, so it must lie within the array's range.
        achievementImg.sprite = raritiesImgs[achievement.Rarity];
        achievementTitleText.text = T._("Explore the path") + " \"" + achievement.Title + ((isDone) ? "\" : 1/1" : "\" : 0/1");
        achievementDescriptionText.text = achievement.Description;
        completedImg.gameObject.SetActive(isDone);
    }

    public void OnClick()
    {
        if (notificationImg != null)
        {
            if (notificationImg.gameObject.activeSelf)
            {
                bool replay = false;

                // Each link of the chain is null-checked. replay stays false unless the current
                // rift's first map path completed this same achievement, in which case it takes
                // that path's DiscoveredByPlayer value.
                if (RiftMng.Instance != null && RiftMng.Instance.CurrentRift != null && RiftMng.Instance.CurrentRift.FirstMapPath != null)
                {
                    if (RiftMng.Instance.CurrentRift.FirstMapPath.DoneAchievementID == achievement.ID)
                    {
                        replay = RiftMng.Instance.CurrentRift.FirstMapPath.DiscoveredByPlayer;
                    }
                }

                RiftObjectivesView.Instance.ShowAchievementUnlocked(achievement, replay);
            }
            notificationImg.gameObject.SetActive(false);
        }
    }
}

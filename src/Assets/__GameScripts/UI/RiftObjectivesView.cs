/*
 * Popup listing every rift achievement as an objective card and showing a separate panel when one
 * is unlocked. ShowObjectives rebuilds the list from RiftMng. It marks each achievement as
 * unlocked if its ID is in the rift player's unlocked list, and as notified if its ID is in
 * NotificationObjectivesIDs. The notification IDs are cleared after each build, so each highlight
 * appears on one opening only.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;

public class RiftObjectivesView : MonoBehaviour
{
    public static RiftObjectivesView Instance = default;
    public RiftObjectivesView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private Transform objectivesLayout = default;
    [SerializeField]
    private GameObject riftObjectiveInListPrefab = default;

    [SerializeField]
    private MotionPopup achievementUnlockedGroup = default;
    [SerializeField]
    private TextMeshProUGUI achievementUnlockedText = default;
    [SerializeField]
    private RiftAchievementInListPrefab achievementCard = default;

    /// <summary>
    /// Filled by other code and consumed by ShowObjectives, which empties it after use.
    /// </summary>
    [HideInInspector]
    public List<int> NotificationObjectivesIDs = new List<int>();

    public void Show()
    {
        motionPopup.Show();

        ShowObjectives();
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    private void ShowObjectives()
    {
        ClearObjectives();
        // The cards follow the order of RiftMng's achievement list.
        foreach(var ac in RiftMng.Instance.Achievements)
        {
            Instantiate(riftObjectiveInListPrefab, objectivesLayout, false).GetComponent<RiftAchievementInListPrefab>()
                .SetAchievement(ac, RiftMng.Instance.RiftPlayer.UnlockedAchievementsIDs.Contains(ac.ID),NotificationObjectivesIDs.Contains(ac.ID));
        }

        // Cleared after the cards are built, so an ID added later shows its highlight on the next
        // opening.
        NotificationObjectivesIDs.Clear();
    }

    private void ClearObjectives()
    {
        foreach (Transform child in objectivesLayout)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The extra paragraph is appended only when discovered is true, below a blank line.
    /// </summary>
    public void ShowAchievementUnlocked(RiftAchievement ac, bool discovered)
    {
        achievementUnlockedGroup.Show();
        achievementUnlockedText.text = T._($"Congratulations! You finished this path for the first time!");
        if (discovered)
            achievementUnlockedText.text += "\n\n" + T._($"Also, you're the first to finish this path, your name will be associated with this path for the current season, every player will be able to see that you discovered it first!");

        // The panel's card is always drawn as unlocked and without the notification highlight.
        achievementCard.SetAchievement(ac, true, false);
    }

    public void HideAchievementUnlocked()
    {
        achievementUnlockedGroup.Hide();
    }
}

/*
 * Queues AdvancedNotification values and hands them one at a time, first in first out, to a single
 * AdvancedNotificationUI. Adding a notification skips an equal one already waiting, and it shows
 * the next one at once only when the UI object is inactive; otherwise entries wait until
 * ShowNextAdvancedNotification is called again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

public class AdvancedNotificationsView : MonoBehaviour
{

    public static AdvancedNotificationsView Instance;
    [SerializeField] AdvancedNotificationUI advancedNotificationUI;

    protected List<AdvancedNotification> advancedNotificationsToShow = new List<AdvancedNotification>();

    public AdvancedNotificationsView()
    {
        Instance = this;
    }

    public void ShowNextAdvancedNotification()
    {
        if (advancedNotificationsToShow.Count < 1)
            return;

        AdvancedNotification advancedNotification = advancedNotificationsToShow.First();
        advancedNotificationsToShow.RemoveAt(0);

        advancedNotificationUI.ShowAdvancedNotification(advancedNotification);
    }

    public void AddNewAdvancedNotification(AdvancedNotification aN)
    {
        // Struct equality compares both type and text, so the same type with different text is
        // queued separately.
        if (!advancedNotificationsToShow.Contains(aN))
            advancedNotificationsToShow.Add(aN);

        if (!advancedNotificationUI.gameObject.activeInHierarchy)
            ShowNextAdvancedNotification();
    }
}

/*
 * Shows a popup that lists event rooms with an opening animation. OnEnable cancels running tweens
 * and grows baseGroup from zero. After 0.33 s it unfolds eventsGroup horizontally. Meanwhile it
 * clears the list and adds one row per room returned by EventsHandler.LoadEventRooms. OnBack plays
 * the animation in reverse and hides the popup, and the other buttons open web pages.
 */
using UnityEngine;

public class EventsView : MonoBehaviour
{
    [SerializeField]
    MotionPopup motionPopup;

    [Header("Groups")]
    [SerializeField]
    GameObject baseGroup;
    [SerializeField]
    GameObject eventsGroup;

    [Header("Prefab")]
    [SerializeField]
    GameObject eventInListPrefab;

    [Header("Layout")]
    [SerializeField]
    Transform eventListLayout;

    [Header("Loader")]
    [SerializeField]
    GameObject loader;

    public void Init()
    {
        motionPopup.Show();
    }

    protected void OnEnable()
    {
        SoundMng.Instance.PlayMusic("music_rooms", true, true, false, 1f);

        // Cancelling first keeps a still-running close animation from OnBack from competing with
        // the opening one.
        LeanTween.cancel(baseGroup);
        LeanTween.cancel(eventsGroup);

        baseGroup.transform.localScale = new Vector3(0f, 0f, 0f);
        LeanTween.scale(baseGroup, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);

        // Only X starts at zero, so the panel stretches sideways, and the 0.33 s delay starts it
        // once the base has finished growing.
        eventsGroup.transform.localScale = new Vector3(0f, 1f, 1f);
        LeanTween.scaleX(eventsGroup, 1f, 0.33f).setEase(LeanTweenType.easeOutBack).setDelay(.33f);

        ClearEvents();

        loader.SetActive(true);
        EventsHandler.LoadEventRooms(eventRooms =>
        {
            loader.SetActive(false);

            for (int i = 0; i < eventRooms.Count; i++)
            {
                // Each row also receives its position i in the returned list.
                Instantiate(eventInListPrefab, eventListLayout, false).GetComponent<EventInListPrefab>().SetEventRoom(eventRooms[i], i);
            }
        });
    }

    private void ClearEvents()
    {
        foreach (Transform t in eventListLayout)
        {
            Destroy(t.gameObject);
        }
    }

    protected void OnDisable()
    {
        SoundMng.Instance.StopMusic(true);
    }

    public void OnBack()
    {
        LeanTween.cancel(baseGroup);
        LeanTween.cancel(eventsGroup);

        // Closing reverses the order: the events panel collapses in 0.1 s, then the base shrinks
        // after that same delay.
        LeanTween.scaleX(eventsGroup, 0f, .1f);

        LeanTween.scale(baseGroup, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(.1f);
        motionPopup.Hide(null);
    }

    public void OnRunningEvents()
    {
        LinkURL.OpenURL("https://www.cardgame.example/events/list.php" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnCreateEvent()
    {
        LinkURL.OpenURL("https://www.cardgame.example/events/admin/" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnMoreRoomInfos()
    {
        LinkURL.OpenURL("https://www.cardgame.example/game/gamemodes/" + LinkURL.GetWebLoginParams() + "&gamemode=events", false);
    }
}

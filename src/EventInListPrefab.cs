/*
 * Shows one event room in a list with an animated entrance, and opens that room when entered.
 * SetEventRoom shrinks the background to nothing, then Refresh tweens it back in after a delay
 * based on the row's index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventInListPrefab : MonoBehaviour {

	[Header("Elements")]
	[SerializeField] private TextMeshProUGUI eventName = null;
	[SerializeField] private TextMeshProUGUI eventDescription = null;
	[SerializeField] private TextMeshProUGUI eventEndTime = null;
	[SerializeField] private Image eventAvatarImg = null;
	[SerializeField] private Image bgImg = null;

	private Room room;

	public void SetEventRoom(Room r, int indexInList)
	{
		room = r;

		// Scaled to zero first so the tween below grows it from nothing.
		bgImg.transform.localScale = Vector3.zero;

		Refresh(indexInList);
	}

	private void Refresh(int indexInList)
	{
		ImageAPI.LoadImage(this.gameObject, room.PictureURL, eventAvatarImg);
		
		// Rows appear one after another: index 3 starts 0.3 s later and each grows over 0.25 s.
		LeanTween.scale(bgImg.gameObject, Vector3.one, .25f).setEase(LeanTweenType.easeOutBack)
				.setDelay(0.1f * indexInList);

		eventName.text = room.Name;
		eventDescription.text = room.Description;
	}

	public void OnEnter()
	{
		// The event list is closed before the room opens.
		HomeScene.Instance.EventRoomsView.OnBack();
		HomeScene.Instance.OnRoom(room);
	}
}

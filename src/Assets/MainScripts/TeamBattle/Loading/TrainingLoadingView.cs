/*
 * Shows and hides a popup loading view: Show activates the object and grows the popup from zero to
 * full scale in 0.1s, while Hide shrinks it over 0.05s and then deactivates the object.
 */
using UnityEngine;

public class TrainingLoadingView : MonoBehaviour
{
	public static TrainingLoadingView Instance;
	[SerializeField] private GameObject popup;

	public TrainingLoadingView()
	{
		Instance = this;
	}

	public void Show()
	{
		gameObject.SetActive(true);

		popup.transform.localScale = Vector3.zero;
		LeanTween.scale(popup.gameObject, Vector3.one, 0.1f).setEase(LeanTweenType.easeInOutQuad);
	}

	public void Hide()
	{
		LeanTween.scale(popup.gameObject, Vector3.zero, 0.05f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
		{
			gameObject.SetActive(false);
		});
	}
}

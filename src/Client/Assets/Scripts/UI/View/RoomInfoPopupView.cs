/*
 * Popup that fills in a title and content text and then activates itself; OnBack deactivates it.
 */
using UnityEngine;
using TMPro;

public class RoomInfoPopupView : View
{
	[SerializeField] TextMeshProUGUI titleTxt = default;
	[SerializeField] TextMeshProUGUI contentTxt = default;


	public void Show(string title, string content)
	{
		titleTxt.text = title;
		contentTxt.text = content;
		gameObject.SetActive(true);
	}

	public void OnBack()
	{
		gameObject.SetActive(false);
	}
}

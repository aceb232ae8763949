/*
 * Shows and hides the settings and chat buttons. Show enables them after a one-second delay. The
 * chat button opens the club chat only when another component has set ClubChatAvailable; otherwise
 * it shows an error popup.
 */
using UnityEngine;


public class SettingsButtonsView : MonoBehaviour 
{
	public static SettingsButtonsView Instance = null;

	public bool ClubChatAvailable 
	{
		get { return clubChatAvailable; }
		set { clubChatAvailable = value; }
	}

	/// <summary>
	/// Defaults to false, so the chat button shows the error popup until someone sets it.
	/// </summary>
	bool clubChatAvailable;

	[SerializeField] GameObject optionsButtons = default;
	

	public SettingsButtonsView()
	{
		Instance = this;
	}

	public void Show()
	{
		LeanTween.delayedCall(1f, () =>
		{
			optionsButtons.SetActive(true);
			gameObject.SetActive(true);
		});
	}

	public void Hide()
	{
		optionsButtons.SetActive(false);
		gameObject.SetActive(false);
	}

	public void OnSettings()
	{
		PopupsMng.Instance.ShowSettings();
	}

	public void OnChat()
	{
		if(clubChatAvailable)
		{
			ClubChatView.Instance.Show();
		}
		else
		{
			GenericPopupView.Instance.Show(T._("Error"), T._("Club chat unavailable, did you join a club?"));
		}
	}
}

/*
 * Holds the popup views assigned in the inspector and exposes them through the static Instance, so
 * other managers can open a popup without holding their own references. Most methods pass their
 * arguments on to the matching view's Show. The new season and modal popups are instead handed
 * back to the caller to drive directly, as PlayerMng does for season popups.
 */
using System;
using UnityEngine;

public class PopupsMng : MonoBehaviour 
{
	/// <summary>
	/// Assigned in the constructor, so it refers to the most recently constructed component.
	/// </summary>
	public static PopupsMng Instance;
	
	[Header("Popups Views")]
	[SerializeField] private ProfileView profileView;
	[SerializeField] private LevelPopupView levelView;
	[SerializeField] private SettingsView settingsView;
	[SerializeField] private DeleteAccountPopupView deleteAccountPopupView;
	[SerializeField] private NewMessagePopupView newMessagePopupView;
	[SerializeField] private FormatInfosPopupView formatInfosPopupView;
	[SerializeField] private RoomInfoPopupView roomInfoPopupView;
	[SerializeField] private ModalPopup modalPopupView;
	[SerializeField] private NewSeasonPopupView newSeasonPopupView;

	public ProfileView ProfileView
	{
		get { return profileView; }
	}

	public PopupsMng()
	{
		Instance = this;
	}	

	public void ShowProfile(Player p)
	{
		profileView.ShowPlayerProfile(p);
	}

	public void ShowSettings()
	{
		settingsView.Show();
	}
	
	public void ShowDeleteAccount(Action<string, bool> yes, Action no)
	{
		deleteAccountPopupView.Show(yes, no);
	}

	public void ShowNewMessage(Action onSent = null, string playerName = null)
	{
		newMessagePopupView.Show(onSent, playerName);
	}

	public void ShowFormatInfos(DeckFormat deckFormat)
	{
		formatInfosPopupView.Show(deckFormat);
	}

	public void ShowRoomDescription(string title, string content)
	{
		roomInfoPopupView.Show(title, content);
	}

	public NewSeasonPopupView GetNewSeasonPopupView()
	{
		return newSeasonPopupView;
	}

	public ModalPopup GetModalPopup()
	{
		return modalPopupView;
	}

	public void ShowLevelPopup(bool isLevelUpAnim)
	{
		levelView.Show(isLevelUpAnim);
	}
}

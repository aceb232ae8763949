/*
 * Shows one conversation row: the other player's avatar, subject, name and creation date, with a
 * background sprite for read or unread. SetConversation stores the conversation and the click
 * callback, then draws the row. A tap calls the callback and then switches the background to the
 * read sprite. Delete asks for confirmation and destroys the row once the delete request's
 * callback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConversationPrefab : MonoBehaviour
{
	[Header("Elements")]
	[SerializeField]
	private Image avatarImg = null;
	[SerializeField]
	private Image conversationBgImg = null;
	[SerializeField]
	private TextMeshProUGUI messageTitleText = null;
	[SerializeField]
	private TextMeshProUGUI senderNameText = null;
	[SerializeField]
	private TextMeshProUGUI dateText = null;
	[SerializeField]
	private TextMeshProUGUI hourText = null;

	[Header("Sprites")]
	[SerializeField]
	private Sprite readConversationSprite = null;
	[SerializeField]
	private Sprite unreadConversationSprite = null;

	private Action<ConversationPrefab> onClick;
	private Conversation conversation;
	public Conversation Conversation { get { return conversation; } }


	public void SetConversation (Conversation c, Action<ConversationPrefab> onClickOnConversation)
	{
		onClick = onClickOnConversation;
		conversation = c;

		Refresh ();
	}


	private void Refresh ()
	{
		ImageAPI.LoadImage (gameObject, conversation.OtherPlayer.PictureURL, avatarImg, null, true);

		conversationBgImg.sprite = conversation.IsRead ? readConversationSprite : unreadConversationSprite;
		messageTitleText.text = conversation.Subject;
		senderNameText.text = conversation.OtherPlayer.Name;

		// DateCreation is read as Unix seconds. ToLocalTime treats the offset-free DateTime as
		// UTC, and the local result feeds both the long date and the 24-hour HH:mm text.
		DateTime dt = DateTimeOffset.FromUnixTimeSeconds ((long)conversation.DateCreation).DateTime;
		dateText.text = dt.ToLocalTime ().ToString ("dddd, dd MMMM yyyy");
		hourText.text = dt.ToLocalTime ().ToString ("HH:mm");
	}


	public void OnClick ()
	{
		if (onClick != null)
			onClick (this);
		// Only the sprite changes here; conversation.IsRead is left as it is, so a later Refresh
		// draws from the stored flag.
		conversationBgImg.sprite = readConversationSprite;
	}


	public void OnDelete ()
	{
		GenericPopupView.Instance.Show (T._ ("Delete conversation"), T._ ("Do you really want to delete your conversation with {0}?", conversation.OtherPlayer.Name), () =>
		{
			// The delete call takes a list, so the single conversation ID is wrapped in one.
			List<long> ids = new List<long> ();
			ids.Add (conversation.ConversationID);

			CommunityHandler.DeleteConversations (ids, () =>
			{
				Destroy (gameObject);
			});
		}, null);
	}

}

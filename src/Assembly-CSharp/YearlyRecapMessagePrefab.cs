/*
 * Renders one recap chat message. SetMessage picks the sender name and alignment from the message
 * ID and stores the message, then Refresh shows the title and the text, hiding each one when it is
 * empty. Refresh relies on SetMessage having stored a message first.
 */
using UnityEngine;
using TMPro;

public class YearlyRecapMessagePrefab : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI senderText = null;
	[SerializeField] private TextMeshProUGUI titleText = null;
	[SerializeField] private TextMeshProUGUI messageText = null;

	private YearlyRecapMessage message = null;

	public void SetMessage(YearlyRecapMessage message)
	{
		// A negative ID marks the player's own message, shown with the player's name and
		// right-aligned; other messages use the fixed sender name and are left-aligned.
		senderText.text = message.ID < 0 ? PlayerMng.Instance.Player.Name : "Kate";
		senderText.alignment = message.ID < 0 ? TextAlignmentOptions.TopRight : TextAlignmentOptions.TopLeft;
		this.message = message;
		Refresh();
	}

	public void Refresh()
	{
		if (!string.IsNullOrEmpty(message.Title))
		{
			titleText.gameObject.SetActive(true);
			titleText.text = message.Title;
		}
		else
		{
			titleText.gameObject.SetActive(false);
		}

		if (!string.IsNullOrEmpty(message.Text))
		{
			messageText.gameObject.SetActive(true);
			messageText.text = TextUtils.GenerateLinksWithTag(message.Text);
		}
		else
		{
			messageText.gameObject.SetActive(false);
		}
	}
}

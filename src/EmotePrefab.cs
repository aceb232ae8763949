/*
 * Draws one emote, either as a sprite or, for the level emote, as a badge with the sender's level.
 * SetEmote stores both values and redraws at once; the two images are switched so only one is
 * visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EmotePrefab : MonoBehaviour
{
	[SerializeField] private Image emoteImg = null;
	[SerializeField] private Image levelEmoteImg = null;
	[SerializeField] private TextMeshProUGUI levelText = null;

	private EmotesConfig.EMOTE emote;

	private int senderLevel;

    public Image EmoteImg {  get { return emoteImg; } }

    public void SetEmote(EmotesConfig.EMOTE e, int sL)
	{
		emote = e;
		senderLevel = sL;

		Refresh();
	}

	private void Refresh()
	{
		// The level emote replaces its picture with the sender's level number, so a level 37
		// sender shows "37".
		if (emote == EmotesConfig.EMOTE.LEVEL)
		{
			emoteImg.gameObject.SetActive(false);
			levelEmoteImg.gameObject.SetActive(true);

			levelText.text = senderLevel.ToString();
		}
		else
		{
			emoteImg.gameObject.SetActive(true);
			levelEmoteImg.gameObject.SetActive(false);

			emoteImg.sprite = EmotesConfig.GetEmoteSprite(emote);
		}
	}
}

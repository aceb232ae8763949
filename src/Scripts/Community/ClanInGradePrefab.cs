/*
 * Shows one clan's icon and its owned/total character count, and switches between a full view and
 * a reduced one. The full view has the background and the count. The reduced view is scaled to 75%
 * and slightly transparent. SetClan stores the clan and draws it at once. Refresh rereads the
 * counts, so it can be called again later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanInGradePrefab : MonoBehaviour
{
	[SerializeField]
	private Image clanIconBg = null;
	[SerializeField]
	private Image clanIcon = null;
	[SerializeField]
	private TextMeshProUGUI clanCompletionText = null;

	private Clan clan;
	public Clan Clan { get { return clan; } }


	public void SetClan (Clan c)
	{
		clan = c;
		Refresh ();
	}


	public void Refresh ()
	{
		clanIcon.sprite = ClansMng.Instance.GetClanFullSprite (clan, false);
		// With 12 distinct owned out of 40, the text reads 12 followed by a smaller, tinted /40.
		clanCompletionText.text = clan.NbOwnedDistinct.ToString () + "<color=#999999FF><size=64>/" + clan.TotalCharacters.ToString () + "</size></color>";
	}


	public void SetBig ()
	{
		clanIconBg.gameObject.SetActive (true);
		clanIcon.transform.localScale = Vector3.one;
		clanIcon.color = Color.white;

		clanCompletionText.gameObject.SetActive (true);
	}


	public void SetSmall ()
	{
		clanIconBg.gameObject.SetActive (false);
		clanIcon.transform.localScale = Vector3.one * 0.75f;
		clanIcon.color = new Color (1f, 1f, 1f, 0.8f);

		clanCompletionText.gameObject.SetActive (false);
	}


	public void OnClick ()
	{
		PopupsMng.Instance.ProfileView.NearestClanTransform = transform;
	}
}

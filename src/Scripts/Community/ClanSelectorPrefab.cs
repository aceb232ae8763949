/*
 * Renders a selectable clan tile whose caption depends on a compatibility count, and passes taps
 * to a callback from the owner. SetClan stores the clan, callback, selection flag, count and
 * graying choice, then redraws. SetSelected changes only the selection and redraws. A long touch
 * opens the clan popup, but only for clans with a non-zero ID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanSelectorPrefab : MonoBehaviour
{
	[Header("Elements")]
	[SerializeField]
	private GameObject selectedBorder = null;
	[SerializeField]
	private Image clanIcon = null;
	[SerializeField]
	private TextMeshProUGUI clanCounterText = null;
	[SerializeField]
	private Material grayMat = null;

	[Header("Team Draft Elements")]
	[SerializeField]
	private GameObject bannedIcon = null;

	private Action<Clan> onSelected;
	private Clan clan;
	public Clan Clan { get { return clan; } }

	private bool isCurrentlySelected;
	private int compatibleCharacters;
	public int CompatibleCharacters { get { return compatibleCharacters; } }

	private bool dontGray = false;


	public void SetClan (Clan c, Action<Clan> onClanSelected, bool isSelected = false, int compatible = 0, bool dontGray = false)
	{
		clan = c;
		onSelected = onClanSelected;
		isCurrentlySelected = isSelected;
		compatibleCharacters = compatible;
		this.dontGray = dontGray;

		Refresh ();
	}

	public void SetTeamDraftInfos (bool banned)
	{
		bannedIcon.SetActive (banned);
	}

	public void SetSelected (bool isSelected)
	{
		isCurrentlySelected = isSelected;
		Refresh ();
	}

	private void Refresh ()
	{
		// Reset first, so a tile reused for another clan does not keep the gray material from an
		// earlier Refresh.
		clanIcon.material = null;

		selectedBorder.SetActive (isCurrentlySelected);
		clanIcon.sprite = ClansMng.Instance.GetClanFullSpriteLow (clan, false);

		// A positive count shows x3, for example. A negative count, or a clan with no characters,
		// shows the clan name. Otherwise the caption is owned/total, such as 5/20, and the icon is
		// grayed when none are owned unless dontGray is set.
		if (compatibleCharacters > 0)
			clanCounterText.text = "x" + compatibleCharacters.ToString ();
		else if (compatibleCharacters < 0 || clan.TotalCharacters <= 0)
			clanCounterText.text = clan.Name;
		else
		{
			clanCounterText.text = clan.NbOwnedDistinct.ToString () + "/" + clan.TotalCharacters.ToString ();
			if (!dontGray)
				clanIcon.material = clan.NbOwnedDistinct > 0 ? null : grayMat;
		}
	}


	public void OnClick ()
	{
		if (onSelected != null)
			onSelected (clan);
	}


	public void OnLongTouch ()
	{
		if (clan.ID != 0)
			ClanPopupView.Instance.ShowClan (ClansMng.Instance.GetClan (clan.ID), false);
	}
}

/*
 * Shows a clan tile like the plain selector, plus the clan's name, bonus description and a row of
 * synergy icons. A background follows the selection state. SetClan and SetSelected both end in
 * Refresh, which rebuilds every text from the clan each time. A long touch looks the clan up again
 * by its ID and opens its popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanSelectorWithInfosPrefab : MonoBehaviour
{
	[Header("Elements")]
	[SerializeField]
	private GameObject selectedBorder = null;
	[SerializeField]
	private Image clanIcon = null;
	[SerializeField]
	private TextMeshProUGUI clanCounterText = null;
	
	[Header("Infos")]
	[SerializeField]
	private GameObject selectedBg = null;
	[SerializeField]
	private TextMeshProUGUI nameText = null;
	[SerializeField]
	private TextMeshProUGUI bonusText = null;
	[SerializeField]
	private TextMeshProUGUI synergyText = null;

	private Action<Clan> onSelected;
	private Clan clan;
	public Clan Clan { get { return clan; } }

	private bool isCurrentlySelected;
	private int compatibleCharacters;
	public int CompatibleCharacters { get { return compatibleCharacters; } }


	public void SetClan (Clan c, Action<Clan> onClanSelected, bool isSelected = false, int compatible = 0)
	{
		clan = c;
		onSelected = onClanSelected;
		isCurrentlySelected = isSelected;
		compatibleCharacters = compatible;

		Refresh ();
	}
	
	public void SetSelected (bool isSelected)
	{
		isCurrentlySelected = isSelected;
		Refresh ();
	}

	private void Refresh ()
	{
		selectedBorder.SetActive (isCurrentlySelected);
		selectedBg.SetActive (isCurrentlySelected);
		clanIcon.sprite = ClansMng.Instance.GetClanSpriteLow (clan, false);

		// Same caption rule as the plain selector: x and the count when positive, the name when
		// the count is negative or the clan has no characters, otherwise owned/total. No gray
		// material is applied here.
		if (compatibleCharacters > 0)
			clanCounterText.text = "x" + compatibleCharacters.ToString ();
		else if (compatibleCharacters < 0 || clan.TotalCharacters <= 0)
			clanCounterText.text = clan.Name;
		else
			clanCounterText.text = clan.NbOwnedDistinct.ToString () + "/" + clan.TotalCharacters.ToString ();

		nameText.text = clan.Name;

		bonusText.text = T._ ("Bonus") + " : <color=\"white\">" + clan.Bonus.Description + "</color>";

		// Each ID in BestPlayedWith becomes an inline TextMeshPro sprite tag named by that number.
		// The tags follow a translated header and a size tag opened on a new line. An empty list
		// shows a translated no-synergy text instead.
		if (clan.Strategy.BestPlayedWith.Count > 0)
		{
			synergyText.text = T._ ("synergize well with") + "\n<size=48>";
			foreach (int i in clan.Strategy.BestPlayedWith)
				synergyText.text += "<sprite name=\"" + i.ToString () + "\">";
		}
		else
			synergyText.text = T._ ("no synergy");
	}


	public void OnClick ()
	{
		if (onSelected != null)
			onSelected (clan);
	}


	public void OnLongTouch ()
	{
		ClanPopupView.Instance.ShowClan (ClansMng.Instance.GetClan (clan.ID), false);
	}
}

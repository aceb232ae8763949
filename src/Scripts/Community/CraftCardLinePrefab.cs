/*
 * Draws one line of a crafting list for a single collection card. The line shows the card's state
 * icon, the copies left, its level stars, and power and damage from its current evolution. SetCard
 * does all the drawing at once and keeps the card for the click callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CraftCardLinePrefab : MonoBehaviour
{
	[SerializeField]
	private Image stateImg = null;
	[SerializeField]
	private TextMeshProUGUI ownedCountText = null;
	[SerializeField]
	private Transform starLayout = null;
	[SerializeField]
	private TextMeshProUGUI powerText = null;
	[SerializeField]
	private TextMeshProUGUI damagesText = null;

	private CardInCollection card;
	private Action<CardInCollection> onClick;

	public void SetCard (CardInCollection c, int ownedLeft, Action<CardInCollection> click)
	{
		card = c;
		onClick = click;

		stateImg.sprite = CommonAssetsMng.Instance.GetStateIcon (c.Card.Rarity, c.State, c.Card.IsMeteora, c.Card.IsLeader, c.Card.IsOculus, c.Card.IsNoel, c.Card.IsMiss);

		ownedCountText.text = "x" + TextUtils.GetCleanNumber (ownedLeft);

		// Stars are numbered from 1 in child order. They are filled up to the card's level, unlit
		// up to its maximum level, and hidden beyond that. Example: level 2, max 4 and five
		// children give two filled, two unlit and one hidden.
		int starIndex = 1;
		foreach (Transform starImg in starLayout)
		{
			if (c.Level >= starIndex)
			{
				starImg.gameObject.SetActive (true);
				starImg.GetComponent<Image> ().sprite = CommonAssetsMng.Instance.GetStarSprite (c.Card.Rarity, c.State);
			}
			else if (c.Card.LevelMax >= starIndex)
			{
				starImg.gameObject.SetActive (true);
				starImg.GetComponent<Image> ().sprite = CommonAssetsMng.Instance.GetStarOffSprite ();
			}
			else
				starImg.gameObject.SetActive (false);
			starIndex++;
		}

		powerText.text = c.GetEvo().Power.ToString ();
		damagesText.text = c.GetEvo().Damages.ToString ();
	}

	public void OnClick ()
	{
		if (onClick != null)
			onClick (card);
	}
}

/*
 * Manages one crafting slot that either waits for a card copy or shows a chosen one with its name,
 * state icon and level stars. SetBaseInfos sets the slot ID and the state list, which decides
 * whether a required-state icon appears. WipeCard and SetCard switch between the empty and filled
 * groups. IsValid is true exactly when a card is set, and a click passes the slot ID to the
 * cauldron view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CraftSlotPrefab : MonoBehaviour
{
	[SerializeField]
	private GameObject noCardGroup = null;
	[SerializeField]
	private TextMeshProUGUI noCardText = null;
	[SerializeField]
	private GameObject cardGroup = null;
	[SerializeField]
	private TextMeshProUGUI nameText = null;
	[SerializeField]
	private Image stateImg = null;
	[SerializeField]
	private Transform starLayout = null;
	[SerializeField]
	private Image validImg = null;
	[SerializeField]
	private Sprite validSprite = null;
	[SerializeField]
	private Sprite invalidSprite = null;
	[SerializeField]
	private Sprite validWebGLSprite = null;
	[SerializeField]
	private Sprite invalidWebGLSprite = null;
	[SerializeField]
	private Image minStateImg = null;

	private CardInCollection card;
	public CardInCollection Card { get { return card; } }

	private int slotID;

	private List<string> stateList;
	public bool IsValid { get { return card != null; } }


	public void SetBaseInfos (Card baseCard, int id, List<string> sL)
	{
		slotID = id;
		stateList = sL;

		// A null list, an empty list, or a list with one blank entry counts as no state
		// requirement. Then the icon is hidden and the empty-slot text keeps a 16 left margin.
		// Otherwise the first state's icon is shown and the left margin widens to 96 to make room
		// for it.
		if (stateList == null || stateList.Count <= 0 || (stateList.Count == 1 && string.IsNullOrEmpty(stateList[0])))
		{
            noCardText.margin = new Vector4(16, 0, 16, 0);
			minStateImg.gameObject.SetActive(false);
		}
		else
		{
            noCardText.margin = new Vector4(96, 0, 16, 0);
            minStateImg.gameObject.SetActive(true);
			minStateImg.sprite = CommonAssetsMng.Instance.GetStateIcon(baseCard.Rarity, stateList[0], baseCard.IsMeteora, baseCard.IsLeader, baseCard.IsOculus, baseCard.IsNoel, baseCard.IsMiss);
		}
	}

	public void WipeCard (string cardName)
	{
		card = null;
		validImg.sprite = invalidSprite;
		noCardGroup.SetActive (true);
		cardGroup.SetActive (false);
		// Clearing the card makes IsValid false, and the invalid sprite is shown next to the
		// prompt naming the card.
		noCardText.text = T._ ("Select your {0} copy", cardName);
	}

	public void SetCard (CardInCollection c)
	{
		card = c;

		// c must not be null, because the lines below read card.Card; the check only picks the
		// sprite.
		validImg.sprite = card != null ? validSprite : invalidSprite;

		noCardGroup.SetActive (false);
		cardGroup.SetActive (true);

		nameText.text = card.Card.Name;
		stateImg.sprite = CommonAssetsMng.Instance.GetStateIcon (c.Card.Rarity, c.State, c.Card.IsMeteora, c.Card.IsLeader, c.Card.IsOculus, c.Card.IsNoel, c.Card.IsMiss);

		// Same star rule as the craft list line: filled up to Level, unlit up to LevelMax, hidden
		// after.
		int starIndex = 1;
		foreach (Transform starImg in starLayout) {
			if (c.Level >= starIndex) {
				starImg.gameObject.SetActive(true);
				starImg.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarSprite(c.Card.Rarity, c.State);
			}
			else if (c.Card.LevelMax >= starIndex) {
				starImg.gameObject.SetActive(true);
				starImg.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
			}
			else
				starImg.gameObject.SetActive(false);
			starIndex++;
		}
	}

	public void OnClick()
	{
			CauldronView.Instance.OnClickOnSlot(slotID);
	}
}

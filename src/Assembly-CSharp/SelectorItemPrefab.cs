/*
 * A selectable list row that shows an optional icon, a label and a selection marker, and sends its
 * stored index to the callback given in Refresh when OnClick fires.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectorItemPrefab : MonoBehaviour
{
	[SerializeField] private Image iconImg = null;
	[SerializeField] private TextMeshProUGUI labelText = null;
	[SerializeField] private GameObject selectedGroup = null;

	private int index = 0;
	private Action<int> onClick = null;

	public void Refresh(int id, Action<int> oC, Sprite icon, string label, bool selected)
	{
		index = id;
		onClick = oC;

		if (icon == null)
		{
			// Without an icon, the label's left margin drops from 64 to 0 and the text takes the
			// icon's space.
			labelText.margin  = new Vector4(0, 0, 0, 0);
			iconImg.gameObject.SetActive(false);
		}
		else
		{
			labelText.margin = new Vector4(64, 0, 0, 0);
			iconImg.gameObject.SetActive(true);
			iconImg.sprite = icon;
		}

		labelText.text = label;
		selectedGroup.SetActive(selected);
	}

	public void OnClick()
	{
		if (onClick != null) onClick(index);
	}
}

/*
 * Holds one shop credit offer. SetProduct stores the product and its offer index, then calls
 * Refresh. OnBuy is the purchase handler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CreditsOfferInShopPrefab : MonoBehaviour
{
	[SerializeField]
	private Image offerImg = null;
	[SerializeField]
	private TextMeshProUGUI creditsText = null;
	[SerializeField]
	private TextMeshProUGUI priceText = null;

	[SerializeField]
	private Sprite[] offerSprites = null;

	[SerializeField]
	private TextMeshProUGUI mostPopularText = null;

	private AcuteProduct product;
	private int offerIndex;

	public void SetProduct (AcuteProduct p, int oI)
	{
		product = p;
		offerIndex = oI;
		Refresh ();
	}


	private void Refresh ()
	{
	}


	public void OnBuy ()
	{
	}
}

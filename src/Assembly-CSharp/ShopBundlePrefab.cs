/*
 * Shows one shop bundle. SetBundle stores the bundle and an optional product, then Refresh loads
 * the picture, grays out the image and button once the bundle is purchased, writes a price only
 * when no product is given, and starts a countdown coroutine that updates every second. OnBuy
 * shows a popup with the bundle's description and its content list.
 */
using System.Collections;
using WebSocketSharp;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopBundlePrefab : MonoBehaviour
{
	[SerializeField] private Image bundleImg = null;
	[SerializeField] private TextMeshProUGUI bundlePrice = null;
	[SerializeField] private TextMeshProUGUI bundleTimer = null;
	[SerializeField] private Image buyButtonImg = null;
	[SerializeField] private TextMeshProUGUI buyButtonText = null;
	[SerializeField] private Material grayMat = null;

	private ShopBundle shopBundle = null;
	private AcuteProduct bundleProduct = null;

	private Coroutine timeLeftCr = null;

	public void SetBundle(ShopBundle bundle, AcuteProduct aP)
	{
		shopBundle = bundle;
		bundleProduct = aP;
		Refresh();
	}

	private void Refresh()
	{
		ImageAPI.LoadImage(gameObject, shopBundle.PictureURL, bundleImg);
		bundleImg.material = shopBundle.IsPurchased ? grayMat : null;
		buyButtonImg.material = shopBundle.IsPurchased ? grayMat : null;
		buyButtonText.text = shopBundle.IsPurchased ? T._("Purchased") : T._("Buy");
		if (bundleProduct == null)
		{
			// The price is shown in the shop manager's Steam currency only when no product was
			// given; otherwise the price text is left as it was.
			bundlePrice.text = shopBundle.Price + " " + ShopMng.Instance.SteamCurrency;
		}
		// The coroutine handle is passed by ref and kept in timeLeftCr.
		Coroutines.SecureStart(TimeLeft(), ref timeLeftCr);
	}

	public void OnFAQ()
	{
		GenericToolTipView.Instance.ShowFAQ(198);
	}

	public void OnBuy()
	{
		// Joins the entries with ", ", for example ["A","B"] becomes "A, B"; the separator goes in
		// only after text has accumulated.
		string dataListText = "";
		foreach (string data in shopBundle.DescriptionData)
		{
			if (!dataListText.IsNullOrEmpty())
			{
				dataListText += ", ";
			}
			dataListText += data;
		}

		if (shopBundle.IsPurchased)
		{
			// The purchased case shows only a title and text, with no action passed.
			GenericPopupView.Instance.Show(
				T._("Purchased bundle"),
				(!string.IsNullOrEmpty(shopBundle.Description) ? (shopBundle.Description + "\n\n") : "") + "<b>" + T._("Content") + ":</b>\n" + dataListText);
		}
		else
		{
			GenericPopupView.Instance.Show(
				T._("Purchase bundle"),
				(!string.IsNullOrEmpty(shopBundle.Description) ? (shopBundle.Description + "\n\n") : "") + "<b>" + T._("Content") + ":</b>\n" + dataListText,
				() =>
				{
				},
				null);
		}
	}

	private IEnumerator TimeLeft()
	{
		// The loop ends once the component is destroyed or its object is deactivated.
		while (this != null && gameObject != null && gameObject.activeSelf)
		{
			if (shopBundle.EndTimestamp < AcuteUtils.Timestamp)
			{
				// Unity defers Destroy to the end of the frame, so the text below is still set and
				// the loop check then fails on the next pass.
				Destroy(gameObject);
			}

			bundleTimer.text = "<color=white>" + T._("Ends in") + "</color> " + TextUtils.GetTimerTextFromTimestamp(shopBundle.EndTimestamp, true, -1, true);
			yield return new WaitForSeconds(1f);
		}
	}
}

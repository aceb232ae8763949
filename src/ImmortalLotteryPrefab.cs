/*
 * Shows a lottery: its banner, one clickable line per card in the prize pool, the player's
 * participation status and a countdown to the draw. Refresh rebuilds all of this from the stored
 * lottery and restarts the countdown coroutine, which updates the timer each second and hides the
 * panel once the draw time has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ImmortalLotteryPrefab : MonoBehaviour
{
	[SerializeField] private Image bannerImg = null;

	[SerializeField] private Transform textButtonLayout = null;
	[SerializeField] private GameObject textButtonPrefab = null;

	[SerializeField] private TextMeshProUGUI lotteryTimer = null;

	[SerializeField] private TextMeshProUGUI okStatusText = null;
	[SerializeField] private TextMeshProUGUI noStatusText = null;

	[SerializeField] private TextMeshProUGUI creditsSpentText = null;


	private ImmortalLottery immortalLottery;

	private Coroutine timeLeftCr;

    public void SetImmortalLottery(ImmortalLottery lottery)
    {
        immortalLottery = lottery;

        Refresh();
    }

	public void Refresh()
    {
		ImageAPI.LoadImage(this.gameObject, immortalLottery.Banner, bannerImg);

		// Old lines are destroyed so a refresh does not duplicate them.
		foreach (Transform t in textButtonLayout)
			Destroy(t.gameObject);

		// Each pool key is a card index into the collection; its value lists the serials on offer
		// for that card.
		foreach (KeyValuePair<int, List<ImmortalCardData>> kVP in immortalLottery.Pool)
        {
			TextMeshProUGUI textButton = GameObject.Instantiate(textButtonPrefab, textButtonLayout, false).GetComponent<TextMeshProUGUI>();

			textButton.text = CardsDB.Instance.CollectionCards[kVP.Key].Name + "<font=\"KOMIKAX_\" material=\"KOMIKAX_Maskable\"> ";
			foreach (ImmortalCardData data in kVP.Value)
				textButton.text += "#<color=#FFD000>" + data.Serial + "</color><size=32>/" + data.TotalAvailable + "</size> ";

			textButton.text += "</font>";

			// The listener captures this entry, so each line opens the info for its own card at
			// that card's minimum level.
			textButton.GetComponent<Button>().onClick.AddListener(delegate 
			{ 
				InfoCardView.Instance.ShowCardInfos(CardsDB.Instance.CollectionCards[kVP.Key], "#infos", CardsDB.Instance.CollectionCards[kVP.Key].LevelMin, "i");
			});
		}

		// Any credits spent count as participation; zero shows how to join.
		if (immortalLottery.NBSpentCredits > 0)
        {
			okStatusText.gameObject.SetActive(true);
			noStatusText.gameObject.SetActive(false);

			okStatusText.text = T._("Participation validated");
			creditsSpentText.text = T._("(currently: {0} credits spent!)", immortalLottery.NBSpentCredits);
		}
        else
        {
			okStatusText.gameObject.SetActive(false);
			noStatusText.gameObject.SetActive(true);

			noStatusText.text = T._("You have to spend some credits in the Shop (by buying packs for example) in order to participate.");
		}

		Coroutines.SecureStart(TimeLeft(), ref timeLeftCr);
	}

	private IEnumerator TimeLeft()
	{
		// Runs while the panel is active; once it hides itself after the draw time, the loop ends
		// after the current wait.
		while (this != null && gameObject != null && gameObject.activeSelf)
		{
			if (immortalLottery.EndTimestamp < AcuteUtils.Timestamp)
            {
				this.gameObject.SetActive(false);
			}

			lotteryTimer.text = "<color=white>" + T._("Drawing in") + "</color> " + TextUtils.GetTimerTextFromTimestamp(immortalLottery.EndTimestamp, true);

			yield return new WaitForSeconds(1f);
		}
	}

	public void OnFAQ()
	{
		GenericToolTipView.Instance.ShowFAQ((int)FAQList.FAQ_ID.IMMORTAL_LOTTERY);
	}
}

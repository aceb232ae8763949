/*
 * Shows one market card, creating the 3D card only when its slot first becomes visible and hiding
 * it again when it is not. SetCard loads the card's data and only then subscribes to the
 * visibility checker, whose callbacks spawn, show or hide the card. A card that is not owned shows
 * the played effect.
 */
using UnityEngine;

public class MarketCardHandlerPrefab : MonoBehaviour 
{
	[SerializeField] private GameObject cardPrefab = null;

	[SerializeField] private VisibilityChecker visibilityChecker = null;

    
	private CardInMarket cardInMarket;

	private CardPrefab spawnedCard;


    public VisibilityChecker VisibilityChecker { get { return visibilityChecker; } }

    public CardInMarket CardInMarket { get { return cardInMarket; } }
    public CardPrefab SpawnedCard { get { return spawnedCard; } }


    public void SetCard(CardInMarket c)
    {
        // A null card clears the slot: callbacks are removed and any spawned card is hidden, but
        // kept.
        if (c == null)
        {
            cardInMarket = null;
            visibilityChecker.RemoveCallbacks(OnVisible, OnInvisible);
            
            if (spawnedCard != null)
                spawnedCard.gameObject.SetActive(false);

            return;
        }

        // Callbacks are removed before the load so the slot cannot spawn during the load; they are
        // set again once the data is ready.
        visibilityChecker.RemoveCallbacks(OnVisible, OnInvisible);
        cardInMarket = c;

        cardInMarket.LoadCardData(() =>
        {
            // A card spawned earlier is reused and filled with the new data instead of being
            // created again.
            if (spawnedCard != null)
            {
                spawnedCard.SetCard(cardInMarket, this.cardInMarket.Level, cardInMarket.State);
                spawnedCard.Refresh();

                if (cardInMarket.CollectionData.TotalOwned <= 0)
                    spawnedCard.ForcePlayedEffect();
            }

            visibilityChecker.SetCallbacks(OnVisible, OnInvisible);
        });
    }

	private void OnVisible()
	{
		if (spawnedCard == null)
        {
			SpawnCard();
		}
        else
        {
			spawnedCard.gameObject.SetActive(true);
		}
	}

	private void OnInvisible()
	{
		if (spawnedCard != null)
		{
			spawnedCard.gameObject.SetActive(false);
		}
	}

	private void SpawnCard()
	{
		// Placed first among the siblings and scaled by 40.
		spawnedCard = GameObject.Instantiate(cardPrefab, this.transform, false).GetComponent<CardPrefab>();
		spawnedCard.transform.SetAsFirstSibling();
		spawnedCard.transform.localScale = new Vector3(40, 40, 40);
		
		// Passing true includes inactive children, so the whole card renders on the collection
		// layer.
		foreach (Transform t in spawnedCard.gameObject.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = LayerMask.NameToLayer("Collection");
		}

		spawnedCard.SetCard(cardInMarket, this.cardInMarket.Level, cardInMarket.State);
		spawnedCard.OnClickCb = OnClick;

        if (cardInMarket.CollectionData.TotalOwned <= 0)
            spawnedCard.ForcePlayedEffect();
    }

	/// <summary>
	/// Needs a spawned card. This check counts copies owned at the card's level and state, while
	/// spawning counts all copies owned.
	/// </summary>
	public void RefreshCard()
    {
        spawnedCard.Refresh();

        if (cardInMarket.CollectionData.GetOwnedForLevel(cardInMarket.Level, cardInMarket.State) <= 0)
            spawnedCard.ForcePlayedEffect();
        else
            spawnedCard.CancelPlayedEffect();
    }

	private void OnClick(CardPrefab cP)
	{
		InfoCardView.Instance.ShowCardInfos(cardInMarket, "#market", cardInMarket.Level, cardInMarket.State);
	}
}

/*
 * Manages one cauldron slot whose CardPrefab is created only when the slot is seen. Each frame,
 * Update checks two SpriteRenderer markers, spawns the card on first visibility, and after that
 * only toggles it active or inactive. SetCard destroys any previous spawned card and stores new
 * data; the next visible frame then spawns a fresh one. Clicks on the spawned card go to
 * CauldronView, and long clicks open InfoCardView for the stored card.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class CauldronCardHandlerPrefab : MonoBehaviour
{
	[SerializeField] private SpriteRenderer topVisibilitySprite = null;
	[SerializeField] private SpriteRenderer bottomVisibilitySprite = null;
	[SerializeField] private GameObject cardPrefab = null;

    private CardInCollection cardInCollection = null;
	public CardInCollection CardInCollection { get { return cardInCollection; } }
	private CardPrefab spawnedCard = null;
	public CardPrefab SpawnedCard { get { return spawnedCard; } }

	/// <summary>
	/// Delay before the pop-in tween. SetCard keeps the given timer only when the slot is visible
	/// at that moment, so slots that scroll into view later pop in at once.
	/// </summary>
	private float cardSpawnTimer = 0;

	private bool isCraftable = false;
	private static Vector3 referenceScale = new Vector3( 40, 40, 40 );
	private static Vector3 bigReferenceScale = new Vector3( 50, 50, 50 );

	private bool showBig = false;

	protected void Update()
	{
		if ( cardInCollection != null )
		{
			if ( topVisibilitySprite.isVisible || bottomVisibilitySprite.isVisible )
			{
				if ( spawnedCard == null ) {
					SpawnCard();
				}
				else {
					spawnedCard.gameObject.SetActive( true );
				}
			}
			else 
			{
				if ( spawnedCard != null ) {
					spawnedCard.gameObject.SetActive( false );
				}
			}
		}
	}
    
	public void SetCard( CardInCollection c, float spawnTimer, bool craftable, bool big = false )
	{
		cardInCollection = c;
		isCraftable = craftable;
		showBig = big;

		// Clearing spawnedCard makes Update respawn the card with the new data.
		if ( spawnedCard != null ) {
			Destroy( spawnedCard.gameObject );
		}
		spawnedCard = null;

		if ( topVisibilitySprite.isVisible || bottomVisibilitySprite.isVisible ) {
			cardSpawnTimer = spawnTimer;
		}
		else {
			cardSpawnTimer = 0;
		}

        // If the card has not been spawned yet, RefreshCard returns early; SpawnCard later calls
        // SetCard with the loaded data.
        cardInCollection.Card.LoadCardData( () => {
            RefreshCard();
        } );
	}

    public void SetCard( CardInDeck c, float spawnTimer, bool craftable, bool big = false ) {
        SetCard( new CardInCollection( c, c.Level, c.State ), spawnTimer, craftable, big );
    }
	
    /// <summary>
    /// Needs a prior SetCard, because it rebuilds cardInCollection from the current card and state
    /// with the new level.
    /// </summary>
    public void SetLevel( int level ) {
	    cardInCollection = new CardInCollection(cardInCollection.Card, level, cardInCollection.State);

        if ( spawnedCard != null ) {
		    spawnedCard.SetCard(cardInCollection.Card, cardInCollection.Level, cardInCollection.State, craftCard: true);
        }
    }

	private void SpawnCard()
	{
		if ( spawnedCard == null )
		{
			spawnedCard = Instantiate( cardPrefab, transform, false ).GetComponent<CardPrefab>();
			spawnedCard.transform.SetAsFirstSibling();
			spawnedCard.transform.localScale = Vector3.zero;
			// The card grows from zero to a scale of 40, or 50 when big, over 0.2 seconds after
			// cardSpawnTimer.
			LeanTween.scale( spawnedCard.gameObject, ( showBig ) ? bigReferenceScale : referenceScale, 0.2f ).setDelay( cardSpawnTimer );

			// set the card's layers as "Cauldron" to prevent it from being hovered by the normal camera's raycast 
			foreach ( Transform t in spawnedCard.gameObject.GetComponentsInChildren<Transform>( true ) ) {
				t.gameObject.layer = LayerMask.NameToLayer( "Cauldron" );
            }

            // Cards that are not craftable get the played effect right away.
            if ( !isCraftable ) {
                spawnedCard.ForcePlayedEffect();
            }
          
            spawnedCard.OnClickCb = OnClick;
            spawnedCard.OnLongClickCb = OnLongClick;
		}

		spawnedCard.SetCard( cardInCollection.Card, cardInCollection.Level, cardInCollection.State, craftCard: true );
	}

    public void RefreshCard() {
        if ( spawnedCard == null ) {
            return;
        }

        spawnedCard.Refresh();
    }

    private void OnClick( CardPrefab cP )
    {
        // Clicks are dropped unless the cauldron view exists and is active.
        if ( CauldronView.Instance != null && CauldronView.Instance.isActiveAndEnabled )
            CauldronView.Instance.OnClickOnCard( cP );
    }

    private void OnLongClick( CardPrefab cP ) {
        OnLongClick();
    }

    public void OnLongClick() {
        InfoCardView.Instance.ShowCardInfos( cardInCollection.Card, "#owned", cardInCollection.Level, cardInCollection.State, false);
    }

	/// <summary>
	/// Shrinks the card to zero and then deactivates the whole slot; with no spawned card it
	/// deactivates at once.
	/// </summary>
	public void HideAnimated()
	{
		if ( spawnedCard != null ) {
			LeanTween.scale( spawnedCard.gameObject, Vector3.zero, 0.2f ).setOnComplete( () => {
                // The null checks use Unity's destroyed-object test, because the slot may be
                // destroyed before the tween completes.
                if ( this != null && gameObject != null ) {
				    gameObject.SetActive( false );
                }
			} );
		}
		else {
			gameObject.SetActive( false );
		}
	}

}

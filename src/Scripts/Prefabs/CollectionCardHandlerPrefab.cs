/*
 * Wraps a spawned 3D card for the collection grid and the deck builder. SetCard records the card
 * and shows a boost icon while the boost is still running. It then waits for the card data to load
 * before spawning and refreshing the card model. The card's click, long-click and
 * during-long-click callbacks route back here. During deck editing, a long press adds or removes a
 * copy from the selected deck. Scale tweens between a reference scale and a 5% larger selected
 * scale to show whether the card is in the deck.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Serialization;

public class CollectionCardHandlerPrefab : MonoBehaviour
{
	[SerializeField]
	private GameObject cardPrefab = null;
	[SerializeField]
	private GameObject boostIcon = null;
	[SerializeField]
	private MeshRenderer shineEffectRenderer;

	/// <summary>
	/// Base scale of the spawned card. selectedScale is 5% larger, 36.75 on each axis.
	/// </summary>
	private static Vector3 referenceScale = new Vector3 (35f, 35f, 35f);
	private static Vector3 selectedScale = referenceScale * 1.05f;

	private CardInCollection cardInCollection;
	public CardInCollection CardInCollection { get { return cardInCollection; } }

	private CardPrefab spawnedCard;
	public CardPrefab SpawnedCard { get { return spawnedCard; } }

	private bool isSelected;
	private bool isTeamBattleCard;


	public void SetCard (CardInCollection c, bool teamBattleCard = false)
	{
		isTeamBattleCard = teamBattleCard;

		cardInCollection = c;
		// The boost icon shows only when the card has a boost entry whose end timestamp is still
		// after the current timestamp.
		boostIcon.SetActive (CardsDB.Instance.CardsBoosts.ContainsKey (cardInCollection.Card.ID) && CardsDB.Instance.CardsBoosts[cardInCollection.Card.ID].EndTimestamp > AcuteUtils.Timestamp);

		// Spawning waits for the data-load callback, so spawnedCard stays null until then. Until
		// it exists, RefreshCard and UpdateCollectionCardState return early.
		cardInCollection.Card.LoadCardData (() => {
			SpawnCard ();
			RefreshCard ();
		});
	}

	public void SetCard (CardInDeck c, bool teamBattleCard = false)
	{
		// A deck card is wrapped in a new collection entry that carries its level and state, with
		// 0 as the last argument.
		SetCard (new CardInCollection (c, c.Level, c.State, 0), teamBattleCard);
	}

	private void SpawnCard ()
	{
		// The model is created once per handler and reused on later SetCard calls. Only on that
		// first call are its layer, callbacks and scale set up and the shine renderer moved under
		// it.
		if (spawnedCard == null)
		{
			spawnedCard = GameObject.Instantiate (cardPrefab, transform, false).GetComponent<CardPrefab> ();
			spawnedCard.transform.SetAsFirstSibling ();
			spawnedCard.transform.localScale = referenceScale;

			// Every child, inactive ones included, goes onto the Collection layer.
			foreach (Transform t in spawnedCard.gameObject.GetComponentsInChildren<Transform> (true))
				t.gameObject.layer = LayerMask.NameToLayer ("Collection");

			spawnedCard.OnClickCb = OnClick;
			spawnedCard.OnLongClickCb = OnLongClick;
			spawnedCard.DuringLongClickCb = DuringLongClick;

			// Parenting the shine renderer to the card makes it follow the card's scale changes.
			shineEffectRenderer.transform.SetParent(spawnedCard.transform);
		}

		spawnedCard.SetCard (cardInCollection.Card, cardInCollection.Level, cardInCollection.State, false, false);
		spawnedCard.SetSerial (cardInCollection.Serial);
		// Outside team battle, a card with no owned copies at this level and state gets the played
		// effect; otherwise that effect is cancelled.
		if (!isTeamBattleCard && cardInCollection.Card.CollectionData.GetOwnedForLevel (cardInCollection.Level, cardInCollection.State) <= 0)
			spawnedCard.ForcePlayedEffect ();
		else
			spawnedCard.CancelPlayedEffect ();
	}

	public void RefreshCard ()
	{
		if (spawnedCard == null)
			return;

		spawnedCard.Refresh ();

		if (!isTeamBattleCard && cardInCollection.Card.CollectionData.GetOwnedForLevel(cardInCollection.Level, cardInCollection.State) <= 0)
			spawnedCard.ForcePlayedEffect();
		else
			spawnedCard.CancelPlayedEffect();

		// In team battle, the selection follows whether the team deck builder already has the card
		// in its deck. Otherwise it follows the selected deck only while a deck is being edited,
		// and is off elsewhere.
		if (isTeamBattleCard)
			EnableSelectedInDeckEffect(TeamBattleDeckBuilderView.Instance.IsCardAlreadyInDeck(cardInCollection.Card));
		else if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck() && cardInCollection != null)
		{
			EnableSelectedInDeckEffect(HomeScene.Instance.CollectionView.DeckbuilderUI.IsCardContainedInSelectedDeck(cardInCollection));
		}
		else
			EnableSelectedInDeckEffect(false);
	}

	public void UpdateCollectionCardState ()
	{
		if (spawnedCard == null)
			return;

		if (!isTeamBattleCard && cardInCollection.Card.CollectionData.GetOwnedForLevel(cardInCollection.Level, cardInCollection.State) <= 0)
			spawnedCard.ForcePlayedEffect ();
		else
			spawnedCard.CancelPlayedEffect ();

		if (isTeamBattleCard)
			EnableSelectedInDeckEffect (TeamBattleDeckBuilderView.Instance.IsCardAlreadyInDeck (cardInCollection.Card));
		else if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck() && cardInCollection != null)
		{
			EnableSelectedInDeckEffect(HomeScene.Instance.CollectionView.DeckbuilderUI.IsCardContainedInSelectedDeck(cardInCollection));
		}
		else
			EnableSelectedInDeckEffect(false);
	}

	public void UpdateCollectionCardStateInTeamBattle (bool inDeck)
	{
		EnableSelectedInDeckEffect(inDeck);
	}

	private void EnableSelectedInDeckEffect (bool selected)
	{
		// isSelected is kept so the click handlers can restore the right resting scale.
		isSelected = selected;

		spawnedCard.EnableSelectedInDeckEffect (selected);

		Transform t = spawnedCard.GetComponent<Transform> ();

		if (selected)
			TweenUtils.Scale(t, t.localScale, selectedScale, 0.3f, Ease.OutQuad);
		else
		{
			// Deselecting tweens only when the card is not already at its reference scale, for
			// example after selection or long-press growth.
			if (t.localScale != referenceScale)
			{
				TweenUtils.Scale(t, t.localScale, referenceScale, 0.3f, Ease.OutQuad);
			}
		}
	}

	private void OnClick (CardPrefab cP) {
		if (isTeamBattleCard) {
			TeamBattleDeckBuilderView.Instance.OnClickOnCard (cardInCollection.Card);
		}
		else {
			InfoCardView.Instance.ShowCardInfos(cardInCollection.Card, "#owned", cardInCollection.Level, cardInCollection.State);

			InfoCardView.Instance.SetCardSerial (cardInCollection.Serial);
		}

		shineEffectRenderer.gameObject.SetActive(false);
		// Resets any growth left by DuringLongClick to the resting scale for the current
		// selection.
		cP.transform.localScale = isSelected ? selectedScale : referenceScale;
	}

	private void OnLongClick(CardPrefab cP)
	{
		if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck() && cardInCollection != null)
		{
			// If the deck has not reached its limit for this ID, level, state and owned count, a
			// copy is added and the shine plays. Otherwise the long press removes a copy from the
			// selected deck.
			if (!HomeScene.Instance.CollectionView.DeckbuilderUI.HasMaxCardInSelectedDeck(cardInCollection.Card.ID, cardInCollection.Level, cardInCollection.State, cardInCollection.Card.CollectionData.GetOwnedForLevel(cardInCollection.Level, cardInCollection.State)))
			{
				HomeScene.Instance.CollectionView.DeckbuilderUI.AddCardToSelectedDeck(cardInCollection.Card, cardInCollection.Level, cardInCollection.State);
				PlayShineEffect();
			}
			else
			{
				HomeScene.Instance.CollectionView.DeckbuilderUI.RemoveCardFromSelectedDeck(cardInCollection);
				shineEffectRenderer.gameObject.SetActive(false);
			}

			// Re-evaluates the played and in-deck effects after the deck change, which also
			// updates isSelected before the scale is reset below.
			UpdateCollectionCardState();
			cP.transform.localScale = isSelected ? selectedScale : referenceScale;
		}
		else
			OnClick(cP);
	}

	private void DuringLongClick(CardPrefab cP, float duration)
	{
		if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck() && cardInCollection != null)
		{
			// Material slot 1 holds the shine, and its alpha follows duration directly.
			Material effectMaterial = shineEffectRenderer.materials[1];
			shineEffectRenderer.gameObject.SetActive(true);
			effectMaterial.color = new Color(1f, 1f, 1f, duration);
			// The card grows by duration/20. At duration 0.5, the resting 35 becomes 35 × 1.025 =
			// 35.875, or 36.75 × 1.025 when selected.
			cP.transform.localScale = (isSelected ? selectedScale : referenceScale) * (1f + (duration / 20f));
		}
	}

	public void PlayShineEffect()
	{
		Material mat = shineEffectRenderer.materials[1];
		shineEffectRenderer.gameObject.SetActive(true);

		// Two tweens drive the same material. The first fades alpha from 0 to 0.5 over 0.15 s. The
		// second starts after 0.1 s, fades from 0.5 to 0 over 0.15 s and hides the renderer when
		// done. The two overlap between 0.1 s and 0.15 s.
		LeanTween.value(shineEffectRenderer.gameObject, (float value) => {
			mat.color = new Color(1f, 1f, 1f, value);
		}, 0f, 0.5f, 0.15f);

		LeanTween.value(shineEffectRenderer.gameObject, (float value) => {
			mat.color = new Color(1f, 1f, 1f, value);
		}, 0.5f, 0f, 0.15f).setDelay(0.1f).setOnComplete(() =>
		{
			shineEffectRenderer.gameObject.SetActive(false);
		});
	}
}

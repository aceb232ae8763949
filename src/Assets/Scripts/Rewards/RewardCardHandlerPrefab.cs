/*
 * Reveals a reward card with an animation. SetCard stores the card and loads its data; the
 * callback sets the clan sprite and, in light mode, reveals the card at once without the new-card
 * check. ShowCard may first show a new-card display, then plays a reveal sound chosen by rarity
 * and state and flashes and enlarges the clan sprite. It instantiates the card prefab on the
 * Rewards layer at zero scale, and after 0.25 s scales it up, moves it forward and back and spins
 * it one full turn. HideCard destroys that instance and clears the card, so ShowCard must have run
 * first.
 */
using System;
using UnityEngine;

public class RewardCardHandlerPrefab : MonoBehaviour
{
    [Header("Card prefab")]
    [SerializeField]
    GameObject cardPrefab;

    [SerializeField]
    SpriteRenderer clanSprite;

    [Header("Hints")]
    [SerializeField]
    GameObject prismaticHint;
    [SerializeField]
    GameObject immortalHint;

    CardPrefab instantiatedCardPrefab;
    CardInReward card;
    public CardInReward Card { get { return card; } }

    public void SetCard(CardInReward c, bool isLight = false)
	{
		card = c;
        card.LoadCardData(delegate () {
            clanSprite.sprite = ClansMng.Instance.GetClanSprite(card.Clan, false);
            if (isLight)
			{
				ShowCard(isLight);
			}
		});
	}

	public void ShowCard(bool skipNew = false)
	{
		// skipNew bypasses the IsNewCard check. When the view is active and in auto mode, the next
		// open is triggered right away.
		if ((!skipNew && RewardsView.Instance.IsNewCard(card))) {
			RewardsView.Instance.ShowNewCard(card);
			if (RewardsView.Instance != null && RewardsView.Instance.gameObject.activeSelf && RewardsView.Instance.Auto)
			{
				RewardsView.Instance.OnAutoOpen();
			}
		}

        // Rarity is checked before state, so a COLLECTOR card always plays one of the reveal_cr
        // sounds. State "i" plays two sounds together.
        if(card.Rarity == RarityConfig.RARITIES.COLLECTOR)
        {
            if (card.State.Equals("p"))
                SoundMng.Instance.PlaySFX("reveal_cr_p", 1f);
            else
                SoundMng.Instance.PlaySFX("reveal_cr", 1f);
            
        }else if (card.State.Equals("rp"))
        {
            SoundMng.Instance.PlaySFX("reveal_mt", 1f);
        }else if (card.State.Equals("p"))
		{
			SoundMng.Instance.PlaySFX("reveal_card_prismatic", 1f);
		} else if (card.State.Equals("s"))
        {
			SoundMng.Instance.PlaySFX("reveal_savage", 1f);
		} else if (card.State.Equals("i"))
		{
            SoundMng.Instance.PlaySFX("reveal_immortal_epic", 1f);
            SoundMng.Instance.PlaySFX("reveal_card_prismatic", 1f);
        }
        else
		{
			SoundMng.Instance.PlaySFX("reveal_card", 1f);
		}

        TweenUtils.LerpSpriteRendererColor(clanSprite, new Color(1, 1, 1, 1), 0.25f);

        LeanTween.scale(clanSprite.gameObject, Vector3.one * 4, 0.25f);

        GameObject instantiated = Instantiate(cardPrefab, this.transform, false);
			

		instantiatedCardPrefab = instantiated.GetComponent<CardPrefab>();

		// Hover levitation stays off during the reveal and is turned back on only when the return
		// move along Z completes.
		instantiatedCardPrefab.GetComponent<LevitateOnHover>().enabled = false;

		// Passing true includes inactive children, so every descendant, and the root itself, moves
		// to the Rewards layer.
		Transform[] children = instantiatedCardPrefab.gameObject.GetComponentsInChildren<Transform>(true);

		int childCount = children.Length;

		for (int i = 0; i < childCount; i++)
		{
			children[i].gameObject.layer = LayerMask.NameToLayer("Rewards");
		}

		// Starting at zero scale lets the delayed tween grow the card from nothing to full size.
		instantiatedCardPrefab.transform.localScale = Vector3.zero;

		instantiatedCardPrefab.SetCard(card, 0, "", false, false);

		if (card.State.Equals("p") || card.State.Equals("s"))
		{
			prismaticHint.SetActive(true);
		}
		else if (card.State.Equals("i"))
		{
			immortalHint.SetActive(true);
		}

		LeanTween.delayedCall(0.25f, delegate ()
		{

			TweenUtils.LerpSpriteRendererColor(clanSprite, new Color(1, 1, 1, 0), 0.25f);

			LeanTween.scale(instantiatedCardPrefab.gameObject, Vector3.one, 0.33f);

			LeanTween.moveLocalZ(instantiatedCardPrefab.gameObject, -15, 0.33f).setEase(LeanTweenType.easeInOutQuad).setOnComplete (delegate () {
				LeanTween.moveLocalZ(instantiatedCardPrefab.gameObject, 0, 0.33f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(delegate ()
				{
					instantiatedCardPrefab.GetComponent<LevitateOnHover>().enabled = true;
				});	
			});

			// Three 0.22 s steps of 120° each make one full turn in 0.66 s, the same time as the
			// two 0.33 s Z moves.
			LeanTween.rotateLocal(instantiatedCardPrefab.gameObject, new Vector3(0, 120, 0), 0.22f).setOnComplete(delegate () {
				LeanTween.rotateLocal(instantiatedCardPrefab.gameObject, new Vector3(0, 240, 0), 0.22f).setOnComplete(delegate () {
					LeanTween.rotateLocal(instantiatedCardPrefab.gameObject, new Vector3(0, 360, 0), 0.22f);
				});
			});
		});
	}

	public void HideCard()
	{
		GameObject.Destroy(instantiatedCardPrefab.gameObject);
		card = null;
	}

	public long GetCardValue()
	{
		// The price is looked up for the card's current state, so a card must be set and not yet
		// hidden.
		return card.MarketData.GetPriceForState(card.State);
	}

}

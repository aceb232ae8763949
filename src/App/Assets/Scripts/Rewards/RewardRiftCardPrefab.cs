/*
 * Displays a reward card on a 3D card shape. SetCard stores the card and asks it to load its data.
 * Only when that load calls back does it run the four refresh methods, because each one reads
 * loaded card fields. RefreshShape swaps faction materials into slots 1 and 3 of the shape's
 * renderer, RefreshInfos fills the name, power and five star sprites, and RefreshRarity picks one
 * sprite from the rarities array. RefreshPicture loads a character texture asynchronously and
 * writes it into material slot 2. All four methods read the shared card field, so SetCard has to
 * run first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardRiftCardPrefab : MonoBehaviour
{
    [Header("Cards infos")]
    [SerializeField]
    TextMeshPro nameText;

    [SerializeField]
    SpriteRenderer raritySprite;

    [SerializeField]
    TextMeshPro powerText;

    [SerializeField]
    List<SpriteRenderer> stars;

    [SerializeField]
    Sprite starOff;

    [SerializeField]
    Sprite starOn;

    [Header("Cards shape")]
    [SerializeField]
    GameObject cardShape;

    [Header("Cards factions")]
    [SerializeField]
    Material guardianMat;

    [SerializeField]
    Material urbanMat;

    [SerializeField]
    Material activistMat;

    [SerializeField]
    Material psychoMat;

    [SerializeField]
    Material supernaturalMat;

    [SerializeField]
    Material technophileMat;

    [SerializeField]
    Material leaderMat;

    [Header("Cards factions backgrounds")]
    [SerializeField]
    Material guardianBackgroundMat;

    [SerializeField]
    Material urbanBackgroundMat;

    [SerializeField]
    Material activistBackgroundMat;

    [SerializeField]
    Material psychoBackgroundMat;

    [SerializeField]
    Material supernaturalBackgroundMat;

    [SerializeField]
    Material technophileBackgroundMat;

    [SerializeField]
    Material leaderBackgroundMat;

    [Header("Card rarities")]
    [SerializeField]
    Sprite[] rarities;

    CardInReward card;
    public CardInReward Card { get { return card; } }

    public void SetCard(CardInReward c)
	{
		card = c;
        card.LoadCardData(delegate () {
            RefreshShape();
            RefreshInfos();
            RefreshRarity();
            RefreshPicture();
        });
    }

	public void RefreshInfos()
	{
		nameText.text = card.Name;

		powerText.text = card.GetEvo().Power.ToString();

		// Stars are 1-based here: star i is lit when Level >= i and shown only when LevelMax >= i.
		// A card at level 2 with LevelMax 3 shows two lit stars and one unlit, and hides stars 4
		// and 5. The stars list needs at least five entries.
		for (int i = 1; i <= 5; i++)
		{
			stars[i - 1].sprite = (card.Level >= i) ? starOn : starOff;

			stars[i - 1].gameObject.SetActive((card.LevelMax >= i));
		}
	}

	public void RefreshRarity()
	{
        // The leader check runs first, so a leader card gets sprite 5 whatever its rarity or
        // IsOculus flag.
        if (card.IsLeader) {
            raritySprite.sprite = rarities[5];
            return; }

        // A LEGENDARY card with IsOculus falls through to the switch and keeps the legendary
        // sprite 4.
        if (card.IsOculus && card.Rarity != RarityConfig.RARITIES.LEGENDARY)
        {
            raritySprite.sprite = rarities[6];
            return; }

        // A rarity not listed below leaves the previous sprite in place.
        switch (card.Rarity)
        {
            case RarityConfig.RARITIES.COMMON:
                raritySprite.sprite = rarities[0];
                break;
            case RarityConfig.RARITIES.UNCOMMON:
                raritySprite.sprite = rarities[1];
                break;
            case RarityConfig.RARITIES.RARE:
                raritySprite.sprite = rarities[2];
                break;
            case RarityConfig.RARITIES.COLLECTOR:
                raritySprite.sprite = rarities[3];
                break;
            case RarityConfig.RARITIES.LEGENDARY:
                raritySprite.sprite = rarities[4];
                break;
        }
	}

	public void RefreshShape()
	{
		// Renderer.materials returns a copy of the array, so the edits below only take effect
		// through the assignment back at the end.
		Material[] materials = cardShape.GetComponent<Renderer>().materials;

		// FactionID is cast to the faction enum. NONE uses the leader materials, and any unlisted
		// value leaves both slots unchanged.
		switch ((RiftConfig.FACTION)card.FactionID)
		{
			case RiftConfig.FACTION.NONE:
				materials[1] = leaderMat;
				materials[3] = leaderBackgroundMat;
				break;
			case RiftConfig.FACTION.GUARDIAN:
				materials[1] = guardianMat;
				materials[3] = guardianBackgroundMat;
				break;
			case RiftConfig.FACTION.URBAN:
				materials[1] = urbanMat;
				materials[3] = urbanBackgroundMat;
				break;
			case RiftConfig.FACTION.ACTIVIST:
				materials[1] = activistMat;
				materials[3] = activistBackgroundMat;
				break;
			case RiftConfig.FACTION.PSYCHO:
				materials[1] = psychoMat;
				materials[3] = psychoBackgroundMat;
				break;
			case RiftConfig.FACTION.SUPERNATURAL:
				materials[1] = supernaturalMat;
				materials[3] = supernaturalBackgroundMat;
				break;
			case RiftConfig.FACTION.TECHNOPHILE:
				materials[1] = technophileMat;
				materials[3] = technophileBackgroundMat;
				break;
			default:
				break;

		}

		cardShape.GetComponent<Renderer>().materials = materials;
	}

	public void RefreshPicture()
	{
		// The URL is built from the card, its level and whether its state is "i" or "rp".
		TextureAPI.LoadTexture(gameObject, GameMng.Instance.ClientParameters.GetSetCharacterURL(card, card.Level, card.State.Equals("i"), card.State.Equals("rp")), delegate (Texture texture) {
			// The load can finish after this object has been destroyed. Unity's overloaded
			// equality then makes this == null true, and the texture is dropped.
			if (this != null)
			{
				SetTexture(texture);
			}
		});
	}

	private void SetTexture(Texture texture)
	{
		// State "i" writes into the _Character_Texture property; any other state writes into
		// _TextureFaction. Both go on material slot 2.
		if (card.State.Equals("i"))
		{
			cardShape.GetComponent<Renderer>().materials[2].SetTexture("_Character_Texture", texture);
			return;
		}
		else
		{
			cardShape.GetComponent<Renderer>().materials[2].SetTexture("_TextureFaction", texture);
		}
	}

}

/*
 * Renders one Card as a UI card face: SetCard stores the card and, in the callback it hands to
 * Card.LoadCardData, picks the level and state to show, then calls Refresh. Refresh fills the
 * name, ability, clan bonus, power and damage texts from the card's evo at that level. It then
 * picks a sprite set from the state code and the card's flags and rarity, and finishes with
 * RefreshStars and RefreshPictures. Refresh and its helpers read card, displayedLevel and
 * displayedState, so they assume SetCard has already run. Click, long-click and during-long-click
 * input is passed to callbacks that the owner sets through write-only properties.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class CardUIPrefab : MonoBehaviour {
	[Header( "Card Components" )]
	[SerializeField]
	private Image backgroundImg;
	[SerializeField]
	private Image characterBgImg;
	[SerializeField]
	private Image foregroundImg;
	[SerializeField]
	private Image characterImg;
	[SerializeField]
	private Image clanImg;
	[SerializeField]
	private TextMeshProUGUI nameText;
	[SerializeField]
	private TextMeshProUGUI powerText;
	[SerializeField]
	private TextMeshProUGUI damagesText;
	[SerializeField]
	private TextMeshProUGUI abilityText;
    [SerializeField]
	private TextMeshProUGUI bonusText;

	// Card Components Sprites
	[Header( "Normal Rarity Materials" )]
	public Sprite regularBackSprite;
	/// <summary>
	/// Non-prismatic fronts for the three regular rarities. In Refresh all three share
	/// regularBackSprite for the background and character background.
	/// </summary>
	public Sprite commonFrontSprite, uncommonFrontSprite, rareFrontSprite;

	[Header( "Normal Prismatic Rarity Materials" )]
	public Sprite regularPrismaticBackSprite;
	/// <summary>
	/// Used only when the state is "p". The three fronts share regularPrismaticBackSprite.
	/// </summary>
	public Sprite commonPrismaticFrontSprite, uncommonPrismaticFrontSprite, rarePrismaticFrontSprite;

	[Header( "Leader, Oculus & Legendary Materials" )]
	public Sprite leaderFrontSprite;
	public Sprite oculusFrontSprite;
	public Sprite legendaryFrontSprite;
	/// <summary>
	/// These prismatic variants and those on the back line are read only in the default branch of
	/// Refresh, and only when the state is "p".
	/// </summary>
	public Sprite leaderPrismaticFrontSprite, oculusPrismaticFrontSprite, legendaryPrismaticFrontSprite;

	public Sprite leaderBackSprite;
	public Sprite oculusBackSprite;
	public Sprite legendaryBackSprite;
	public Sprite leaderPrismaticBackSprite, oculusPrismaticBackSprite, legendaryPrismaticBackSprite;

	[Header( "Cr Materials" )]
	public Sprite crBackSprite;
	public Sprite crFrontSprite;
	public Sprite crPrismaticBackSprite;
	public Sprite crPrismaticFrontSprite;

	[Header( "Meteora Material" )]
	public Sprite meteoraFrontSprite;
	public Sprite meteoraFrontPrismaticSprite; 
	public Sprite meteoraBackSprite;

	[Header( "Meteora M1 Materials" )]
	public Sprite meteoraM1BackSprite;
	public Sprite meteoraM1FrontSprite;

	[Header( "Knight blaze M1 Materials" )]
	public Sprite knightBlazeM1BackSprite;
	public Sprite knightBlazeM1FrontSprite;

	[Header( "Void M1 Materials" )]
	public Sprite voidM1BackSprite;
	public Sprite voidM1FrontSprite;

	[Header( "M1 Materials" )]
	public Sprite m1BackSprite;
	public Sprite m1FrontSprite;

	[Header( "M2 Materials" )]
	public Sprite m2BackSprite;
	public Sprite m2FrontSprite;

	[Header( "M3 Materials" )]
	public Sprite m3BackSprite;
	public Sprite m3FrontSprite;

	[Header( "Cold Materials" )]
	public Sprite coldBackSprite;
	/// <summary>
	/// The cold, glam and arcade sets have their own character-background sprite. Every other set
	/// reuses its back sprite for characterBgImg.
	/// </summary>
	public Sprite coldCharacterBgSprite;
	public Sprite coldFrontSprite;

	[Header( "Glam Materials" )]
	public Sprite glamBackSprite;
	public Sprite glamCharacterBgSprite;
	public Sprite glamFrontSprite;

	[Header( "Arcade Materials" )]
	public Sprite arcadeBackSprite;
	public Sprite arcadeCharacterBgSprite;
	public Sprite arcadeFrontSprite;

	[Header( "Rampage Materials" )]
	public Sprite rampageBackSprite;
	public Sprite rampageFrontSprite;

	[Header( "Immortal Materials" )]
	public Sprite immortalBackSprite;
	public Sprite immortalFrontSprite;

	[Header( "Savage Materials" )]
	public Sprite savageBackSprite;
	/// <summary>
	/// Savage back variants are chosen by card kind in the "s" branch. All non-collector savage
	/// cards share savageFrontSprite.
	/// </summary>
	public Sprite savageBackLDSprite;
	public Sprite savageBackLeaderSprite;
	public Sprite savageBackMeteoraSprite;
	public Sprite savageBackOculusSprite;
	public Sprite savageFrontSprite;

	[Header("Savage Collector Materials")]
	public Sprite savageCrBackSprite;
	public Sprite savageCrFrontSprite;

	[Header( "Stars" )]
	[SerializeField]
	private Transform starLayout;
	/// <summary>
	/// RefreshStars walks the direct children of this transform in order, one star per possible
	/// level.
	/// </summary>
	public Transform StarLayout { get { return starLayout; } }

	protected Action<CardUIPrefab> onClickCb;
	/// <summary>
	/// Write-only. OnClick invokes this and only logs when it is unset.
	/// </summary>
	public Action<CardUIPrefab> OnClickCb { set { onClickCb = value; } }

	protected Action<CardUIPrefab> onLongClickCb;
	/// <summary>
	/// When unset, OnLongClick falls back to the normal click path.
	/// </summary>
	public Action<CardUIPrefab> OnLongClickCb { set { onLongClickCb = value; } }

	protected Action<CardUIPrefab, float> duringLongClickCb;
	public Action<CardUIPrefab, float> DuringLongClickCb { set { duringLongClickCb = value; } }

	protected Card card;
	public Card Card { get { return card; } }

	/// <summary>
	/// Level and state currently shown. They can differ from the card's own data when SetCard is
	/// given an explicit level.
	/// </summary>
	int displayedLevel;
	public int DisplayedLevel { get { return displayedLevel; } }
	string displayedState;
	public string DisplayedState { get { return displayedState; } }

	/// <summary>
	/// Becomes true only inside the LoadCardData callback, so it stays false until card data has
	/// arrived.
	/// </summary>
	private bool isLoaded = false;
	public bool IsLoaded { get { return isLoaded; } }

	private bool isInfoCard = false;

	/// <summary>
	/// Only the card assignment runs right away; everything else waits for the LoadCardData
	/// callback. An explicit level above zero wins and is shown with the given state. Otherwise the
	/// first matching card subtype supplies both level and state, and the state argument is
	/// ignored. For example, SetCard(c, 3, "p") shows level 3 with the "p" sprites whatever c is,
	/// while SetCard(deckCard) shows the deck card's own level and state.
	/// </summary>
	public void SetCard( Card c, int level = 0, string state = "", bool infoCard = false )
	{
		card = c;
        card.LoadCardData( () => {
            isLoaded = true;
            isInfoCard = infoCard;

		    if ( level > 0 ) {
                displayedLevel = level;
                displayedState = state;
            } else if ( card is CardInBattle ) {
                displayedLevel = (( CardInBattle )card).Level;
                displayedState = (( CardInBattle )card).State;
            } else if ( card is CardInMarket ) {
                displayedLevel = (( CardInMarket )card).Level;
                displayedState = (( CardInMarket )card).State;
            } else if ( card is CardInReward ) {
                displayedLevel = (( CardInReward )card).Level;
                displayedState = (( CardInReward)card).State;
            } else if ( card is CardInDeck ) {
                displayedLevel = (( CardInDeck )card).Level;
                displayedState = (( CardInDeck )card).State;
            } else {
                // A plain Card falls back to its minimum level. It keeps the state argument, and
                // the default argument matches no case, so it lands in the default sprite branch.
                displayedLevel = card.LevelMin;
                displayedState = state;
            }
            
            Refresh();
        } );
	}

	/// <summary>
	/// The ability, power and damage text all come from the evo at displayedLevel, while the bonus
	/// text comes from the clan's current bonus.
	/// </summary>
	public void Refresh() {
		nameText.text = card.Name;
        abilityText.text = card.GetEvo( displayedLevel ).GetCurrentAbility().Description;
        bonusText.text = card.Clan.GetCurrentBonus().Description;
        powerText.text = card.GetEvo( displayedLevel ).Power.ToString();
		damagesText.text = card.GetEvo( displayedLevel ).Damages.ToString();

        // Each branch assigns the foreground, background and character-background sprites
        // together. States not listed here, including "p", go to default.
        switch ( displayedState ) 
        {
            // The first matching check wins, in this order: meteora, leader, non-legendary oculus,
            // Noel, Miss, legendary, then generic m1. For example, a legendary Oculus card skips
            // the void set and gets the arcade set, unless it is also Noel or Miss.
            case "m1":
				if ( card.IsMeteora ) {
					foregroundImg.sprite = meteoraM1FrontSprite;
					backgroundImg.sprite = meteoraM1BackSprite;
					characterBgImg.sprite = meteoraM1BackSprite;
				}
				else if ( card.IsLeader ) {
					foregroundImg.sprite = knightBlazeM1FrontSprite;
					backgroundImg.sprite = knightBlazeM1BackSprite;
					characterBgImg.sprite = knightBlazeM1BackSprite;
				}
				else if ( card.IsOculus && card.Rarity != RarityConfig.RARITIES.LEGENDARY ) {
					foregroundImg.sprite = voidM1FrontSprite;
					backgroundImg.sprite = voidM1BackSprite;
					characterBgImg.sprite = voidM1BackSprite;
				}
				else if ( card.IsNoel ) {
					foregroundImg.sprite = coldFrontSprite;
					backgroundImg.sprite = coldBackSprite;
					characterBgImg.sprite = coldCharacterBgSprite;
				}
				else if ( card.IsMiss ) {
					foregroundImg.sprite = glamFrontSprite;
					backgroundImg.sprite = glamBackSprite;
					characterBgImg.sprite = glamCharacterBgSprite;
				}
				else if ( card.Rarity == RarityConfig.RARITIES.LEGENDARY ) {
					foregroundImg.sprite = arcadeFrontSprite;
					backgroundImg.sprite = arcadeBackSprite;
					characterBgImg.sprite = arcadeCharacterBgSprite;
				}
				else
				{
					foregroundImg.sprite = m1FrontSprite;
					backgroundImg.sprite = m1BackSprite;
					characterBgImg.sprite = m1BackSprite;
				}
				break;
            case "m2":
                foregroundImg.sprite = m2FrontSprite;
				backgroundImg.sprite = m2BackSprite;
				characterBgImg.sprite = m2BackSprite;
                break;
            case "m3":
                foregroundImg.sprite = m3FrontSprite;
				backgroundImg.sprite = m3BackSprite;
				characterBgImg.sprite = m3BackSprite;
                break;
			case "i":
                foregroundImg.sprite = immortalFrontSprite;
				backgroundImg.sprite = immortalBackSprite;
				characterBgImg.sprite = immortalBackSprite;
                break;
			case "rp":
                foregroundImg.sprite = rampageFrontSprite;
				backgroundImg.sprite = rampageBackSprite;
				characterBgImg.sprite = rampageBackSprite;
                break;
			// A COLLECTOR card takes the savage collector set regardless of its other flags.
			// Otherwise the front is fixed and the back is chosen by leader, then legendary, then
			// meteora, then oculus.
			case "s":
				if ( card.Rarity == RarityConfig.RARITIES.COLLECTOR ) {
					foregroundImg.sprite = savageCrFrontSprite;
					backgroundImg.sprite = savageCrBackSprite;
					characterBgImg.sprite = savageCrBackSprite;
				}
				else {
					foregroundImg.sprite = savageFrontSprite;
					if ( card.IsLeader ) {
						backgroundImg.sprite = savageBackLeaderSprite;
						characterBgImg.sprite = savageBackLeaderSprite;
					}
					else if ( card.Rarity == RarityConfig.RARITIES.LEGENDARY ) {
						backgroundImg.sprite = savageBackLDSprite;
						characterBgImg.sprite = savageBackLDSprite;
					}
					else if ( card.IsMeteora ) {
						backgroundImg.sprite = savageBackMeteoraSprite;
						characterBgImg.sprite = savageBackMeteoraSprite;
					}
					else if ( card.IsOculus ) {
						backgroundImg.sprite = savageBackOculusSprite;
						characterBgImg.sprite = savageBackOculusSprite;
					}
					else {
						backgroundImg.sprite = savageBackSprite;
						characterBgImg.sprite = savageBackSprite;
					}
				}
                break;
			// Every state without its own case lands here; only "p" selects the prismatic
			// variants.
			default: 
			{
				if ( card.IsLeader ) {
					if ( displayedState.Equals( "p" ) ) {
						foregroundImg.sprite = leaderPrismaticFrontSprite;
						backgroundImg.sprite = leaderPrismaticBackSprite;
						characterBgImg.sprite = leaderPrismaticBackSprite;
					}
					else {
						foregroundImg.sprite = leaderFrontSprite;
						backgroundImg.sprite = leaderBackSprite;
						characterBgImg.sprite = leaderBackSprite;
					}
				}
				else {
					// Legendary oculus cards are excluded here and fall through to the rarity
					// switch's LEGENDARY case.
					if ( card.IsOculus && card.Rarity != RarityConfig.RARITIES.LEGENDARY ) {
						if ( displayedState.Equals( "p" ) ) {
							foregroundImg.sprite = oculusPrismaticFrontSprite;
							backgroundImg.sprite = oculusPrismaticBackSprite;
							characterBgImg.sprite = oculusPrismaticBackSprite;
						}
						else {
							foregroundImg.sprite = oculusFrontSprite;
							backgroundImg.sprite = oculusBackSprite;
							characterBgImg.sprite = oculusBackSprite;
						}
					}
					else {
						// A rarity with no case leaves the three images holding whatever sprites
						// they had before.
						switch ( card.Rarity ) 
						{
							case RarityConfig.RARITIES.COMMON:
								if ( displayedState.Equals( "p" ) ) {
									foregroundImg.sprite = commonPrismaticFrontSprite;
									backgroundImg.sprite = regularPrismaticBackSprite;
									characterBgImg.sprite = regularPrismaticBackSprite;
								}
								else {
									foregroundImg.sprite = commonFrontSprite;
									backgroundImg.sprite = regularBackSprite;
									characterBgImg.sprite = regularBackSprite;
								}
								break;
							case RarityConfig.RARITIES.UNCOMMON:
								if ( displayedState.Equals( "p" ) ) {
									foregroundImg.sprite = uncommonPrismaticFrontSprite;
									backgroundImg.sprite = regularPrismaticBackSprite;
									characterBgImg.sprite = regularPrismaticBackSprite;
								}
								else {
									foregroundImg.sprite = uncommonFrontSprite;
									backgroundImg.sprite = regularBackSprite;
									characterBgImg.sprite = regularBackSprite;
								}
								break;
							case RarityConfig.RARITIES.RARE:
								if ( displayedState.Equals( "p" ) ) {
									foregroundImg.sprite = rarePrismaticFrontSprite;
									backgroundImg.sprite = regularPrismaticBackSprite;
									characterBgImg.sprite = regularPrismaticBackSprite;
								}
								else {
									foregroundImg.sprite = rareFrontSprite;
									backgroundImg.sprite = regularBackSprite;
									characterBgImg.sprite = regularBackSprite;
								}
								break;
							case RarityConfig.RARITIES.COLLECTOR:
                                if ( displayedState.Equals( "p" ) ) {
									foregroundImg.sprite = crPrismaticFrontSprite;
									backgroundImg.sprite = crPrismaticBackSprite;
									characterBgImg.sprite = crPrismaticBackSprite;
								}
								else {
									foregroundImg.sprite = crFrontSprite;
									backgroundImg.sprite = crBackSprite;
									characterBgImg.sprite = crBackSprite;
								}
								break;
							case RarityConfig.RARITIES.LEGENDARY:
                                if ( displayedState.Equals( "p" ) ) {
									foregroundImg.sprite = legendaryPrismaticFrontSprite;
									backgroundImg.sprite = legendaryPrismaticBackSprite;
									characterBgImg.sprite = legendaryPrismaticBackSprite;
								}
								else {
									foregroundImg.sprite = legendaryFrontSprite;
									backgroundImg.sprite = legendaryBackSprite;
									characterBgImg.sprite = legendaryBackSprite;
								}
								break;
						}
					}
				}

				// This runs after the choices above and overwrites them, so meteora takes
				// priority. For example, a meteora leader in state "p" ends up with
				// meteoraFrontPrismaticSprite, not the leader prismatic set. The back is
				// meteoraBackSprite whatever the state.
				if ( card.IsMeteora ) {
                    if ( displayedState.Equals( "p" ) ) {
						foregroundImg.sprite = meteoraFrontPrismaticSprite;
						backgroundImg.sprite = meteoraBackSprite;
						characterBgImg.sprite = meteoraBackSprite;
					}
					else {
						foregroundImg.sprite = meteoraFrontSprite;
						backgroundImg.sprite = meteoraBackSprite;
						characterBgImg.sprite = meteoraBackSprite;
					}
				}
				break;
			}
        }

		RefreshStars();
		RefreshPictures();
	}
	
	/// <summary>
	/// Child i (counting from 1) is lit with the rarity/state star when displayedLevel is at least
	/// i. It shows the off sprite when i is still within LevelMax, and is hidden otherwise. For
	/// example, level 2, LevelMax 4 and five children give 2 lit stars, 2 off stars and 1 hidden.
	/// The child count caps how many levels can be shown.
	/// </summary>
	public void RefreshStars()
	{
		int i = 1;
        foreach ( Transform t in starLayout ) {
            if ( displayedLevel >= i )
            {
                t.gameObject.SetActive( true );
                t.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarSprite( card.Rarity, displayedState );
            }
            else if ( card.LevelMax >= i ) {
                t.gameObject.SetActive( true );
                t.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
            }
            else {
                t.gameObject.SetActive( false );
            }

            i++;
        }
	}

    public void RefreshPictures() {
        GameObject g = gameObject;
        // The URL builder gets two flags, one for state "i" and one for state "rp", alongside the
        // card and level.
        string url = GameMng.Instance.ClientParameters.GetSetCharacterURL( card, displayedLevel, displayedState.Equals( "i" ), displayedState.Equals( "rp" ) );
        // TimestampAvailable is treated as seconds since the Unix epoch; only the resulting year
        // is passed on.
        DateTime availableDate = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
        availableDate = availableDate.AddSeconds( card.TimestampAvailable );
        // TimestampLastUpdate is passed as-is, and the loaded picture goes into characterImg.
        SpriteAPI.LoadCharacterPictureSprite( g, url, availableDate.Year, card.TimestampLastUpdate, characterImg );

        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow( card.Clan );
    }

	public void OnClick()
    { 
        Debug.Log( "Clicked on card" );
        if ( onClickCb != null )
            onClickCb( this );
    }
	
	/// <summary>
	/// When no long-click handler is set, a long press behaves like a click, so it still reaches
	/// onClickCb.
	/// </summary>
	public void OnLongClick()
    {
        Debug.Log( "Long clicked on card" );
        if ( onLongClickCb != null )
            onLongClickCb( this );
        else
            OnClick();

    }

    /// <summary>
    /// Passes the hold duration straight through. Unlike OnLongClick, it has no fallback.
    /// </summary>
    public void DuringLongClick( float duration ) {
        if ( duringLongClickCb != null )
            duringLongClickCb( this, duration );
    }

}

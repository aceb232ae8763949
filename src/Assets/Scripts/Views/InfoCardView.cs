/*
 * Shows one card in a popup: a 3D card view, its name and texts, and side panels for infos, owned
 * copies, evolving or devolving, selling and market offers. ShowCardInfos opens it, loads the card
 * data, then calls SetCard to pick the level and state and spawn the 3D card. It then fills the
 * base texts and sends the user to a panel through the redirect key. Panels swap through the
 * ShowPanel coroutine, which tracks currentPanelShown and a single slide tween ID. The evolve and
 * sell panels keep their own level, state and copy counters. After each arrow press or server
 * callback, their refresh methods rebuild stars, costs and button states from the card's
 * collection data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoCardView : MonoBehaviour
{
	/// <summary>
	/// Assigned in the constructor, not in Awake, so it holds whichever InfoCardView was
	/// constructed last.
	/// </summary>
	public static InfoCardView Instance;

	/// <summary>
	/// One-shot callback. ShowOwned runs it 0.1 s after the owned list is built, then clears it. It
	/// can only be set through the write-only OnOwnedCardsLoaded property.
	/// </summary>
	Action onOwnedCardsLoaded;
	public Transform OwnedCardsLayout { get { return ownedCardsLayout; } }

	public Action OnOwnedCardsLoaded { set { onOwnedCardsLoaded = value; } }

	[SerializeField]
	MotionPopup motionPopup;

	[Header("Camera")][SerializeField]
	Camera infoCardCamera;

	[Header("HD Tip")][SerializeField]
	GameObject hdTipGroup;

	[Header("Character")][SerializeField]
	CardPrefab cardPrefab;

	[SerializeField]
	RiftCardPrefab riftCardPrefab;

	[SerializeField]
	GameObject cardStormFX;

	[SerializeField]
	GameObject cardCanEvolveFX;

	[SerializeField]
	GameObject cardEvolveFX;

	[Header("Base Infos")][SerializeField]
	GameObject baseInfosGroup;

	[SerializeField]
	TextMeshProUGUI nameText;

	[SerializeField]
	TextMeshProUGUI abilityText;

	[SerializeField]
	TextMeshProUGUI bonusText;

	[SerializeField]
	TextMeshProUGUI artistNameText;

	[Header("Current Boost")]
	[SerializeField]
	GameObject boostGroup;

	[SerializeField]
	TextMeshProUGUI boostTypeText;

	[SerializeField]
	TextMeshProUGUI boostMultiplierText;

	[SerializeField]
	TextMeshProUGUI boostModeListText;

	[SerializeField]
	TextMeshProUGUI boostEndTimerText;

	[Header("Infos panel")][SerializeField]
	GameObject infosGroup;

	[SerializeField]
	GameObject factionGroup;

	[SerializeField]
	Image factionIconImg;

	[SerializeField]
	TextMeshProUGUI bioText;

	[SerializeField]
	TextMeshProUGUI factionBioText;

	[SerializeField]
	GameObject clanGroup;

	[SerializeField]
	Image clanIconImg;

	[SerializeField]
	TextMeshProUGUI clanNameText;

	[SerializeField]
	TextMeshProUGUI clanBioText;

	[Header("Owned panel")]
	[SerializeField]
	GameObject ownedGroup;

	[SerializeField]
	TextMeshProUGUI copiesCountText;

	[SerializeField]
	Transform ownedCardsLayout;

	[SerializeField]
	GameObject ownedCardPrefab;

	[Header("Evolve panel")]
	[SerializeField]
	GameObject evolveGroup;

	[SerializeField]
	Transform beforeEvoStarLayout;

	[SerializeField]
	Transform afterEvoStarLayout;

	[SerializeField]
	TextMeshProUGUI copiesEvoText;

	[SerializeField]
	GameObject evoCostGroup;

	[SerializeField]
	TextMeshProUGUI evoFreeText;

	[SerializeField]
	TextMeshProUGUI xpCostEvoText;

	[SerializeField]
	TextMeshProUGUI vallenoCostEvoText;

	[SerializeField]
	Button evolveButton;

	[SerializeField]
	Button devolveButton;

	[SerializeField]
	Button swapEvolveButton;

	/// <summary>
	/// Evolve panel selection: the level and state whose copies would evolve. copiesToEvolve is
	/// reset to 1 on every level change or successful evolve.
	/// </summary>
	int copiesToEvolve = 1;
	int evolveLevel = 1;
	string evolveState = "";

	[Header("Sell panel")]
	[SerializeField]
	GameObject sellGroup;

	[SerializeField]
	Transform sellStarLayout;

	[SerializeField]
	TextMeshProUGUI copiesSellText;

	[SerializeField]
	TextMeshProUGUI sellTypeText;

	[SerializeField]
	TMP_InputField sellToInput;

	[SerializeField]
	TextMeshProUGUI sellPriceText;

	[SerializeField]
	TMP_InputField sellPriceInput;

	[SerializeField]
	TextMeshProUGUI sellTotalPriceText;

	[SerializeField]
	Button sellButton;

	/// <summary>
	/// Sell panel selection, kept separately from the evolve one. copiesToSell is held between 1
	/// and the number owned at sellLevel/sellState.
	/// </summary>
	int copiesToSell = 1;
	int sellLevel = 1;
	string sellState = "";

	int copiesToSacrifice = 1;
	int sacrificeLevel = 1;
	string sacrificeState = "";

	[Header("Market panel")]
	[SerializeField]
	GameObject marketGroup;

	[SerializeField]
	Transform marketOffersLayout;

	[SerializeField]
	GameObject offerInInfosPrefab;

	[SerializeField]
	GameObject marketLoader;

	[SerializeField]
	GameObject moreOffersBtn;

	[Header("Currencies")]
	[SerializeField]
	TextMeshProUGUI vallenoText;

	[SerializeField]
	GameObject vallenoIcon;

	[SerializeField]
	Sprite vallenoSprite;

	[SerializeField]
	TextMeshProUGUI xpText;

	[Header("Bar buttons")]
	[SerializeField]
	TextMeshProUGUI infosBtnText;

	[SerializeField]
	TextMeshProUGUI ownedBtnText;

	[SerializeField]
	TextMeshProUGUI marketBtnText;

	[Header("Stars sprites")]
	[SerializeField]
	Sprite starOn;

	[SerializeField]
	Sprite starOff;

	[SerializeField]
	Sprite starOnPrismatic;

	[Header("New Character")]
	[SerializeField]
	TextMeshProUGUI newCharacterText;

	[Header("Lore infos")]
	[SerializeField]
	Button loreInfosButton;

	[SerializeField]
	GameObject loreInfosGroup;

	[SerializeField]
	GameObject loreRightPanel;

	[SerializeField]
	Image loreBgImg;

	[SerializeField]
	TextMeshProUGUI loreCardName;

	[SerializeField]
	TextMeshProUGUI loreCardOwnedCount;

	[SerializeField]
	Transform loreOwnedCountLayout;

	[SerializeField]
	GameObject loreOwnedCountPrefab;

	[SerializeField]
	Transform loreCardsLayout;

	[SerializeField]
	GameObject loreCardUIPrefab;

	[SerializeField]
	GameObject loreClassifiedText;

	[SerializeField]
	TextMeshProUGUI loreRelationTitle;

	[SerializeField]
	TextMeshProUGUI loreRelationName;

	[SerializeField]
	Transform loreStarsLayout;

	/// <summary>
	/// The card on display. currentLevel and currentState are written by SetCard, RefreshEvolve and
	/// the lore arrows, and are passed to onHide when the popup closes.
	/// </summary>
	Card card;
	int currentLevel;
	string currentState;
	/// <summary>
	/// Sell mode: 0 is public, 1 is to a named target, 2 is the bank. The type arrows cycle it
	/// through 0..2 with wrap-around.
	/// </summary>
	int sellType;
	bool isRiftMode = false;
	/// <summary>
	/// Key understood by GetPanelByName, or "none" when no side panel is shown. ShowPanel does
	/// nothing when asked for the key already stored here.
	/// </summary>
	string currentPanelShown = "none";
	/// <summary>
	/// LeanTween uniqueId of the panel slide in progress, or -1 when none. It is cancelled before
	/// another slide starts, so two slides never fight over a panel.
	/// </summary>
	int panelAnimTweenID = -1;
	/// <summary>
	/// Devolve mode of the evolve panel. Only OnSwapEvolve turns it on, and RefreshEvolve forces it
	/// off for any state other than "i".
	/// </summary>
	bool isDevolve;

	Action<Card, int, string> onHide;
	CardBoost currentCardBoost;

	/// <summary>
	/// Coroutine handles, passed by ref to Coroutines.SecureStart and SecureStop.
	/// </summary>
	Coroutine boosterTimerCr;
	Coroutine showPanelCr;
	Coroutine checkRefreshBankValueCr;

	public InfoCardView()
	{
		Instance = this;
	}

	/// <summary>
	/// Stops the boost timer and hides every side panel. Resetting currentPanelShown to "none"
	/// makes the next ShowPanel slide a panel in, instead of skipping it as already shown.
	/// </summary>
	void OnDisable()
	{
		Coroutines.SecureStop(ref boosterTimerCr);

		currentPanelShown = "none";
		infosGroup.SetActive(false);
		ownedGroup.SetActive(false);
		evolveGroup.SetActive(false);
		sellGroup.SetActive(false);
		marketGroup.SetActive(false);
	}

	/// <summary>
	/// Plays the currency gain after a sale: coin sprites fly from the sell button to the valleno
	/// icon, the icon bounces, and the counter counts up from oldValleno to newValleno.
	/// </summary>
	public void ShowVallenoIncreaseAnimation(long oldValleno, long newValleno)
	{
		// Ten sprites launched 0.05 s apart, from 0 s to 0.45 s. Each starts at a random point
		// within 0.5 units of the sell button and aims near the icon.
		for (int i = 0; i < 10; i++)
		{
			LeanTween.delayedCall(i * 0.05f, () =>
			{
				GenericFXsUI.Instance.SpawnImageFromCameraPosition(infoCardCamera, vallenoSprite, sellButton.transform.position + UnityEngine.Random.insideUnitSphere * 0.5f, vallenoIcon.transform.position + UnityEngine.Random.insideUnitSphere * 0.1f, 0.75f, 1f, () =>
				{
					SoundMng.Instance.PlaySFX("card_sell");
				});
			});

			// For i = 0, 3, 6 and 9 the counter and icon bounce with particles at 0.7 + i*0.05 s:
			// 0.7, 0.85, 1.0 and 1.15 s, as the sprites arrive.
			if (i % 3 == 0)
			{
				LeanTween.delayedCall(0.7f + i * 0.05f, () =>
				{
					GenericFXsUI.Instance.BounceGameObject(vallenoText.gameObject, Vector3.one, 1.01f, 0.15f);
					GenericFXsUI.Instance.BounceGameObject(vallenoIcon.gameObject, Vector3.one, 1.15f, 0.15f);
					GenericFXsUI.Instance.SpawnParticlesFromCameraPosition(infoCardCamera, vallenoIcon.transform.position);
				});
			}
		}

		// The count-up starts at 0.75 s and lasts 0.5 s. The completion callback writes newValleno
		// exactly, so the last tweened value can't leave a rounded number on screen.
		LeanTween.delayedCall(0.75f, () =>
		{
			TweenUtils.TweenLong(oldValleno, newValleno, 0.5f, (value) =>
			{
				vallenoText.text = TextUtils.GetCleanNumber(value);
			}, () =>
			{
				vallenoText.text = TextUtils.GetCleanNumber(newValleno);
			});
		});
	}

	/// <summary>
	/// Entry point. The tabs, base panel and popup are set up at once, but everything that needs
	/// the card's data waits for LoadCardData. level 0 means pick the level automatically (see
	/// SetCard). callbackOnClose becomes onHide only once the data has loaded.
	/// </summary>
	public void ShowCardInfos(Card c, string redirect = "", int level = 0, string state = "", bool riftMode = false, Action<Card, int, string> callbackOnClose = null)
	{
		// The HD tip shows only while the HD characters setting index is 0 or below.
		hdTipGroup.SetActive(SettingsMng.Instance.CurrentHDCharactersIndex <= 0);

		// Reveal sound chosen by rarity first, then by state. States other than "rp" and "i" on
		// non-collector cards play nothing.
		if (c.Rarity == RarityConfig.RARITIES.COLLECTOR)
		{
			if (state.Equals("p"))
			{
				SoundMng.Instance.PlaySFX("reveal_cr_p");
			}
			else
			{
				SoundMng.Instance.PlaySFX("reveal_cr");
			}
		}
		else if (state.Equals("rp"))
		{
			SoundMng.Instance.PlaySFX("reveal_mt");
		}
		else if (state.Equals("i"))
		{
			SoundMng.Instance.PlaySFX("reveal_immortal_epic");
		}

		// While the team battle deck builder is open, only the infos tab is available: the
		// redirect is forced to "#infos" and the owned and market tabs are hidden.
		if (TeamBattleDeckBuilderView.Instance.gameObject.activeSelf)
		{
			redirect = "#infos";
			ownedBtnText.gameObject.SetActive(false);
			marketBtnText.gameObject.SetActive(false);
		}
		else
		{
			ownedBtnText.gameObject.SetActive(true);
			// The owned tab can only be pressed when at least one copy of the card is owned.
			ownedBtnText.GetComponent<Button>().interactable = c.CollectionData.TotalOwned > 0;
			marketBtnText.gameObject.SetActive(true);
		}

		ShowBaseInfosPanel();
		motionPopup.Show();
		isRiftMode = riftMode;

		c.LoadCardData(() =>
		{
			SetCard(c, level, state);

			// Compares the requested level, not the one SetCard resolved. With the default 0, the
			// hint shows whenever LevelMax is above 0.
			if (level < card.LevelMax)
			{
				// Cancelling tweens on the FX object first stops an earlier open's pending calls
				// from hiding or showing it mid-sequence. The hint is visible from 1 s to 3 s.
				LeanTween.cancel(cardCanEvolveFX);
				cardCanEvolveFX.SetActive(false);

				LeanTween.delayedCall(cardCanEvolveFX, 1f, () =>
				{
					cardCanEvolveFX.SetActive(true);
					LeanTween.delayedCall(cardCanEvolveFX, 2f, () =>
					{
						cardCanEvolveFX.SetActive(false);
					});
				});
			}

			ShowBaseInfos();

			// "#new" also plays the new-card effect. "#owned" falls back to infos when nothing is
			// owned. An empty or unknown key shows infos.
			switch (redirect)
			{
				case "#new":
				{
					ShowNewCardAnimation();
					ShowInfos();
				}
				break;
				case "#infos":
				{
					ShowInfos();
				}
				break;
				case "#owned":
				{
					if (c.CollectionData.TotalOwned > 0)
					{
						ShowOwned();
					}
					else
					{
						ShowInfos();
					}
				}
				break;
				case "#market":
				{
					ShowMarket();
				}
				break;
				default:
				{
					ShowInfos();
				}
				break;
			}

			// Reassigned on every open, so a callback from an earlier open is never called for
			// this one.
			if (callbackOnClose != null)
			{
				onHide = callbackOnClose;
			}
			else
			{
				onHide = null;
			}
		});

		// The boost lookup by card ID runs right away, outside the load callback, so the boost
		// strip can appear before the card data arrives.
		if (CardsDB.Instance.CardsBoosts.ContainsKey(c.ID))
		{
			ShowCurrentBoost(CardsDB.Instance.CardsBoosts[c.ID]);
		}
		else
		{
			boostGroup.SetActive(false);
		}
	}

	public void SetCardSerial(int serial)
	{
		cardPrefab.SetSerial(serial);
	}

	/// <summary>
	/// Builds the mode list with white separators. For battle rules ["A","B"] the text reads "IN A
	/// | B", with "IN" and "|" in white. Then it restarts the countdown.
	/// </summary>
	public void ShowCurrentBoost(CardBoost cB)
	{
		currentCardBoost = cB;
		boostGroup.SetActive(true);
		boostTypeText.text = cB.BoostType.Equals("valleno") ? T._("Valleno boost!") : T._("XP Boost!");
		boostMultiplierText.text = "<size=32>x</size>" + cB.Multiplier.ToString();

		boostModeListText.text = "<color=white>" + T._("IN") + "</color> ";
		bool first = true;
		foreach (string battleRule in cB.Battlerules)
		{
			if (!first)
			{
				boostModeListText.text += " <color=white>|</color> ";
			}
			boostModeListText.text += battleRule;
			first = false;
		}

		Coroutines.SecureStart(BoosterTimer(), ref boosterTimerCr);
	}

	/// <summary>
	/// Refreshes the countdown every second while the boost strip, the boost and this object are
	/// all active. Once EndTimestamp is past, it hides the strip, which ends the loop at the next
	/// check.
	/// </summary>
	IEnumerator BoosterTimer()
	{
		while (boostGroup.activeSelf && currentCardBoost != null && gameObject.activeSelf)
		{
			// Update Timer
			if (currentCardBoost.EndTimestamp >= AcuteUtils.Timestamp)
			{
				boostEndTimerText.text = "<color=white>" + T._("Ends in") + "</color> " + TextUtils.GetTimerTextFromTimestamp((int)currentCardBoost.EndTimestamp, false);
			}
			else
			{
				boostGroup.SetActive(false);
			}

			// Sleep
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Flips between the rift card and the normal card at the same level and state. ShowBaseInfos
	/// rebuilds the ability and bonus texts for the new mode.
	/// </summary>
	public void OnRiftSwitch()
	{
		isRiftMode = !isRiftMode;
		SetCard(card, currentLevel, currentState);
		ShowBaseInfos();
	}

	/// <summary>
	/// Slides the 3D card back to z -10, then slides the current panel out. "none" has no panel, so
	/// currentPanelShown keeps the old key until OnDisable resets it. After the popup closes,
	/// onHide receives the card with its last shown level and state.
	/// </summary>
	public void Hide()
	{
		DespawnCard();

		Coroutines.SecureStart(ShowPanel("none"), ref showPanelCr);

		motionPopup.Hide(() =>
		{
			newCharacterText.gameObject.SetActive(false);

			if (onHide != null)
			{
				onHide(card, currentLevel, currentState);
			}
		});

		// If the lore overlay is open, its background fades to transparent and its panel slides
		// off to x 3000 before it is deactivated after 0.25 s.
		if (loreInfosGroup.activeSelf)
		{
			LeanTween.color(loreBgImg.rectTransform, new Color(1f, 1f, 1f, 0f), 0.25f);
			TweenUtils.MoveAnchoredX(loreRightPanel.GetComponent<RectTransform>(), 3000f, 0.25f).setEase(LeanTweenType.easeInQuint);

			LeanTween.delayedCall(0.25f, () =>
			{
				loreInfosGroup.SetActive(false);
			});
		}
	}

	/// <summary>
	/// Chooses which evolution to show. A positive level is used as given, with its state.
	/// Otherwise the highest owned state and its highest owned level are used: if the collection
	/// reports "p" and level 4, the card shows at level 4 in "p". An unowned card falls back to
	/// state "" at LevelMin.
	/// </summary>
	public void SetCard(Card c, int level = 0, string state = "")
	{
		card = c;

		if (level > 0)
		{
			currentLevel = level;
			currentState = state;
		}
		else if (card.CollectionData.TotalOwned > 0) // Use the highest owned
		{
			currentState = card.CollectionData.GetHighestStateOwned();
			currentLevel = card.CollectionData.GetHighestOwnedForState(currentState);
		}
		else
		{
			currentState = "";
			currentLevel = card.LevelMin;
		}

		// Rift mode shows a RiftCard built from the same card, level and state, with the faction
		// block instead of the clan block.
		if (isRiftMode) // RIFT
		{
			ShowBaseInfos();

			cardPrefab.gameObject.SetActive(false);
			riftCardPrefab.SetCard(new RiftCard(card, currentLevel, currentState), true, false);
			SpawnCard(riftCardPrefab.gameObject);
			factionGroup.SetActive(true);
			clanGroup.SetActive(false);
		}
		else
		{
			riftCardPrefab.gameObject.SetActive(false);
			cardPrefab.SetCard(card, currentLevel, currentState, true, false);
			// Has to follow cardPrefab.SetCard, because RefreshMissingEffect reads
			// cardPrefab.Card.
			RefreshMissingEffect();

			cardPrefab.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false,false);
			SpawnCard(cardPrefab.gameObject);
			factionGroup.SetActive(false);
			clanGroup.SetActive(true);
			// The ability text depends on the level, so it is set here rather than in
			// ShowBaseInfos, which only handles the bonus text outside rift mode.
			abilityText.text = card.GetEvo(currentLevel).GetCurrentAbility().LongDescription;
		}

		RefreshLoreStars();
		// The lore button bounces only while the card is shown at its maximum level.
		loreInfosButton.GetComponent<BounceThis>().enabled = (currentLevel == card.LevelMax);
	}

	/// <summary>
	/// Puts the "played" look on the normal card when the player owns no copy at
	/// currentLevel/currentState, and removes it otherwise. Rift cards are left untouched.
	/// </summary>
	public void RefreshMissingEffect()
	{
		if(!isRiftMode)
		{
			if (cardPrefab.Card.CollectionData.GetOwnedForLevel(currentLevel, currentState) > 0)
			{
				cardPrefab.CancelPlayedEffect();
			}
			else
			{
				cardPrefab.ForcePlayedEffect();
			}
		}
	}

	/// <summary>
	/// Runs the intro for the 3D card: it is placed at z -10 facing away, flies in, then turns to
	/// face the camera. Hover motion is off during the intro and back on once it ends.
	/// </summary>
	void SpawnCard(GameObject cardObject)
	{
		if (cardObject.GetComponent<LevitateOnHover>() != null)
		{
			cardObject.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, false);
			cardObject.GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, true);
		}

		// The parent is snapped to z -10 and the card turned 180° on Y, so each spawn starts from
		// the same pose, even in the middle of an earlier intro.
		cardObject.transform.parent.localPosition = new Vector3(cardObject.transform.parent.localPosition.x, cardObject.transform.parent.localPosition.y, -10f);
		cardObject.transform.localRotation = Quaternion.Euler(0, 180, 0);

		// Cancels tweens and delayed calls still pending on the parent and the card. Without this,
		// an earlier intro's callbacks would keep firing during this one.
		LeanTween.cancel(cardObject.transform.parent.gameObject);
		LeanTween.cancel(cardObject);

		cardObject.SetActive(true);

		// The target depth scales with screen shape: at 16:9 (aspect ≈1.778) z = 19.35 − 11.56 ≈
		// 7.79, and at 4:3 (≈1.333) z ≈ 10.68. The storm FX shows from arrival until 0.9 s after
		// the card finishes turning.
		LeanTween.moveLocalZ(cardObject.transform.parent.gameObject, 19.35f - 6.5f * infoCardCamera.aspect, 0.2f).setOnComplete(() =>
		{
			cardStormFX.SetActive(true);

			LeanTween.delayedCall(cardObject.transform.parent.gameObject, 0.1f, () =>
			{
				LeanTween.rotateLocal(cardObject, Vector3.zero, 0.25f).setOnComplete(() =>
				{
					if (cardObject.GetComponent<LevitateOnHover>() != null)
					{
						cardObject.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, false);
						cardObject.GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, true);
					}

					LeanTween.delayedCall(cardObject.transform.parent.gameObject, 0.9f, () =>
					{
						cardStormFX.SetActive(false);
					});
				});
			});
		});
	}

	/// <summary>
	/// Picks the card object from isRiftMode, so it has to run before that flag changes. Cancelling
	/// the parent's tweens also drops SpawnCard's pending delayed calls.
	/// </summary>
	void DespawnCard()
	{
		GameObject cardObject = isRiftMode ? riftCardPrefab.gameObject : cardPrefab.gameObject;
		LeanTween.cancel(cardObject.transform.parent.gameObject);	
		LeanTween.moveLocalZ(cardObject.transform.parent.gameObject, -10f, 0.25f);
	}

	/// <summary>
	/// Rift mode writes the faction's first two bonuses into the ability and bonus texts.
	/// PrismaticIntensity is used whenever currentState is non-empty. A faction with fewer than two
	/// bonuses shows "No Faction Bonus" in both texts. Each line reads "&lt;count&gt; cards :
	/// &lt;sign&gt;&lt;intensity&gt;&lt;separator&gt;&lt;affect&gt; &lt;positions&gt;".
	/// </summary>
	void ShowBaseInfos()
	{
		if (isRiftMode)
		{
			RiftFaction faction = RiftMng.Instance.GetFaction(card.FactionID);

			if (faction.Bonuses.Count < 2)
			{
				abilityText.GetComponent<Translatable>().T_Start("No Faction Bonus").Translate();
				bonusText.GetComponent<Translatable>().T_Start("No Faction Bonus").Translate();
			}
			else
			{
				abilityText.GetComponent<Translatable>()
				           .X_Start(faction.Bonuses[0].Count.ToString()).X_Add(" ").T_Add("cards").X_Add(" : ")
				           .X_Add(RiftConfig.GetBonusPlusMinusSymbol(faction.Bonuses[0].Bonus.Affects))
				           .X_Add(string.IsNullOrEmpty(currentState) ? faction.Bonuses[0].Bonus.Intensity.ToString() : faction.Bonuses[0].Bonus.PrismaticIntensity.ToString())
				           .X_Add(RiftConfig.GetBonusSeparator(faction.Bonuses[0].Bonus.Affects))
				           .X_Add(RiftConfig.GetBonusAffectDescription(faction.Bonuses[0].Bonus.Affects))
				           .X_Add(" ")
				           .X_Add(RiftConfig.GetBonusAffectsPositionsDescription(faction.Bonuses[0].Bonus.AffectsPositions)).Translate();

				bonusText.GetComponent<Translatable>()
				         .X_Start(faction.Bonuses[1].Count.ToString()).X_Add(" ").T_Add("cards").X_Add(" : ")
				         .X_Add(RiftConfig.GetBonusPlusMinusSymbol(faction.Bonuses[1].Bonus.Affects))
				         .X_Add(string.IsNullOrEmpty(currentState) ? faction.Bonuses[1].Bonus.Intensity.ToString() : faction.Bonuses[1].Bonus.PrismaticIntensity.ToString())
				         .X_Add(RiftConfig.GetBonusSeparator(faction.Bonuses[1].Bonus.Affects))
				         .X_Add(RiftConfig.GetBonusAffectDescription(faction.Bonuses[1].Bonus.Affects))
				         .X_Add(" ")
				         .X_Add(RiftConfig.GetBonusAffectsPositionsDescription(faction.Bonuses[1].Bonus.AffectsPositions)).Translate();
			}
		}
		else
		{
			// Outside rift mode only the bonus text comes from the clan; SetCard has already
			// filled the ability text.
			bonusText.text = card.Clan.GetCurrentBonus().LongDescription;
		}

		nameText.text = card.Name;
		artistNameText.GetComponent<Translatable>().X_Start("<size=80%>").T_Add("Art by").X_Add(" </size><color=#F2A502>{0}</color>", card.Artist.Name).Translate();
	}

	void ShowNewCardAnimation()
	{
		// The sound name is built from the faction ID, e.g. faction 3 gives
		// "rift_factionjingle_3_*".
		SoundMng.Instance.PlaySFX("rift_factionjingle_" + card.FactionID.ToString() + "_*");
		GenericFXsUI.Instance.SpawnFadingTextFromUICameraPosition("NEW", true, GenericFXsUI.TEXT_COLOR.INCREASE, Vector3.zero, 2.0f, 4.0f);
	}

	/// <summary>
	/// Highlights the infos tab (white, the others grey at 0.6) and slides in the infos panel.
	/// Fills the faction logo from the Resources path "Factions/&lt;faction name&gt;/Logo", then
	/// the bios and the clan data.
	/// </summary>
	void ShowInfos()
	{
		RefreshCurrencies();

		infosBtnText.color = new Color(1f, 1f, 1f);
		ownedBtnText.color = new Color(0.6f, 0.6f, 0.6f);
		marketBtnText.color = new Color(0.6f, 0.6f, 0.6f);

		Coroutines.SecureStart(ShowPanel("infos"), ref showPanelCr);

		factionIconImg.sprite = Resources.Load<Sprite>("Factions/" + RiftConfig.GetFactionName((RiftConfig.FACTION)card.FactionID) + "/Logo");
		bioText.text = card.Biography;
		factionBioText.text = RiftMng.Instance.GetFaction(card.FactionID).Description;

		clanIconImg.sprite = ClansMng.Instance.GetClanSpriteLow(card.Clan);
		clanNameText.text = card.Clan.Name;
		clanBioText.text = card.Clan.Biography;
	}

	/// <summary>
	/// Reads card to set the owned tab's state, so it has to run after SetCard. The XP text shows
	/// "current/max", with max in a smaller size, and turns red once the reserve is full.
	/// </summary>
	public void RefreshCurrencies()
	{
		vallenoText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.Valleno);
		xpText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.XPReserve.CurrentXP) + "<size=24>/" + TextUtils.GetCleanNumber(PlayerMng.Instance.Player.XPReserve.MaxXP) + "</size>";

		if (PlayerMng.Instance.Player.XPReserve.IsFull)
		{
			xpText.text = "<color=\"red\">" + xpText.text + "</color>";
		}

		ownedBtnText.GetComponent<Button>().interactable = card.CollectionData.TotalOwned > 0;
	}

	/// <summary>
	/// Rebuilds the owned list with one line for each state and level that has at least one copy.
	/// States follow RarityConfig.STATES order, and levels run from LevelMax down to LevelMin
	/// within each state. The line that matches the shown level and state is marked as selected.
	/// </summary>
	void ShowOwned()
	{
		infosBtnText.color = new Color(0.6f, 0.6f, 0.6f);
		ownedBtnText.color = new Color(1f, 1f, 1f);
		marketBtnText.color = new Color(0.6f, 0.6f, 0.6f);

		Coroutines.SecureStart(ShowPanel("owned"), ref showPanelCr);

		RefreshCurrencies();
		ClearOwned();

		copiesCountText.GetComponent<Translatable>().T_Start("Copies").X_Add(" <size=32>x</size>{0}", TextUtils.GetCleanNumber(card.CollectionData.TotalOwned)).Translate();

		foreach (string state in RarityConfig.STATES)
		{
			for (int level = card.LevelMax; level >= card.LevelMin; level--)
			{
				if (card.CollectionData.GetOwnedForLevel(level, state) > 0)
				{
					GameObject ownedCard = Instantiate(ownedCardPrefab, ownedCardsLayout, false);
					ownedCard.GetComponent<OwnedCardLinePrefab>().SetCard(card, level, state);

					if (currentLevel == level && currentState.Equals(state))
					{
						ownedCard.GetComponent<OwnedCardLinePrefab>().ShowSelected();
					}
				}
			}
		}

		// Open card if needed
		LeanTween.delayedCall(0.1f, () =>
		{
			if (onOwnedCardsLoaded != null)
			{
				onOwnedCardsLoaded();
			}
			onOwnedCardsLoaded = null;
		});
	}

	/// <summary>
	/// Opens the evolve panel on a given level and state and starts with one copy.
	/// </summary>
	public void OnEvolvePanel(int level, string state)
	{
		evolveLevel = level;
		evolveState = state;
		copiesToEvolve = 1;
		ShowEvolve();
	}

	/// <summary>
	/// The level arrows stay within LevelMin..LevelMax and reset the copy count, since the owned
	/// amount differs from level to level.
	/// </summary>
	public void OnPreviousEvolve()
	{
		if (evolveLevel > card.LevelMin)
		{
			evolveLevel--;
			copiesToEvolve = 1;
			RefreshEvolve();
		}
	}

	public void OnNextEvolve()
	{
		if (evolveLevel < card.LevelMax)
		{
			evolveLevel++;
			copiesToEvolve = 1;
			RefreshEvolve();
		}
	}

	/// <summary>
	/// Capped at the number owned for the selected level and state. Passing true skips rebuilding
	/// the 3D card because only the count changed.
	/// </summary>
	public void AddCardToEvolve()
	{
		if (copiesToEvolve < card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState))
		{
			copiesToEvolve++;
			RefreshEvolve(true);
		}
	}

	public void RemoveCardToEvolve()
	{
		if (copiesToEvolve > 1)
		{
			copiesToEvolve--;
			RefreshEvolve(true);
		}
	}

	/// <summary>
	/// Keeps the owned tab highlighted while the evolve panel is open.
	/// </summary>
	void ShowEvolve()
	{
		infosBtnText.color = new Color(0.6f, 0.6f, 0.6f);
		ownedBtnText.color = new Color(1f, 1f, 1f);
		marketBtnText.color = new Color(0.6f, 0.6f, 0.6f);

		Coroutines.SecureStart(ShowPanel("evolve"), ref showPanelCr);

		RefreshEvolve();
	}

	/// <summary>
	/// Redraws the evolve panel from evolveLevel, evolveState, copiesToEvolve and isDevolve. It
	/// also writes the selection back to currentLevel and currentState, so closing the popup
	/// reports what was shown.
	/// </summary>
	void RefreshEvolve(bool skipCardRefresh = false)
	{
		if(!evolveState.Equals("i"))
		{
			isDevolve = false;
		}

		if (!skipCardRefresh)
		{
			if(isRiftMode)
			{
				riftCardPrefab.SetCard(new RiftCard(card, evolveLevel, evolveState), true, false);
			}
			else
			{
				cardPrefab.SetCard(card, evolveLevel, evolveState, true, false);
			}
		}
		RefreshCurrencies();

		// Star row rule: star i is lit when i ≤ level (the prismatic sprite for state "p"), off
		// when i ≤ LevelMax, and hidden beyond that. At level 2 with LevelMax 4 and five stars:
		// lit, lit, off, off, hidden.
		int i = 1;
		foreach (Transform transi in beforeEvoStarLayout)
		{
			if (evolveLevel >= i)
			{
				transi.gameObject.SetActive(true);

				if (evolveState == "p")
				{
					transi.GetComponent<Image>().sprite = starOnPrismatic;
				}
				else
				{
					transi.GetComponent<Image>().sprite = starOn;
				}
			}
			else if (card.LevelMax >= i)
			{
				transi.gameObject.SetActive(true);
				transi.GetComponent<Image>().sprite = starOff;
			}
			else
			{
				transi.gameObject.SetActive(false);
			}
			i++;
		}

		i = 1;
		// Target level: one up when evolving, one down when devolving, held at the bounds. At
		// level 3 of 5 evolving gives 4; at 5 it stays 5.
		int evoLevel = isDevolve ? (evolveLevel > card.LevelMin ? evolveLevel - 1 : evolveLevel) : (evolveLevel < card.LevelMax ? evolveLevel + 1 : evolveLevel);
		foreach (Transform transi in afterEvoStarLayout)
		{
			if (evoLevel >= i)
			{
				transi.gameObject.SetActive(true);

				if (evolveState == "p")
				{
					transi.GetComponent<Image>().sprite = starOnPrismatic;
				}
				else
				{
					transi.GetComponent<Image>().sprite = starOn;
				}
			}
			else if (card.LevelMax >= i)
			{
				transi.gameObject.SetActive(true);
				transi.GetComponent<Image>().sprite = starOff;
			}
			else
			{
				transi.gameObject.SetActive(false);
			}
			i++;
		}

		// At the bound for the current direction there is nothing to do, so the panel shows "Level
		// max" or "Level min" with zero costs.
		if ((isDevolve && evolveLevel <= card.LevelMin) || (!isDevolve && evolveLevel >= card.LevelMax))
		{
			copiesEvoText.text = isDevolve ? "<size=32>Level min</size>" : "<size=32>Level max</size>";
			xpCostEvoText.text = "0";
			vallenoCostEvoText.text = "0";
		}
		else if (card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) < 1)
		{
			copiesEvoText.text = "0";
			xpCostEvoText.text = "0";
			vallenoCostEvoText.text = "0";
		}
		else
		{
			copiesEvoText.text = copiesToEvolve.ToString() + "<size=32>/" + card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState).ToString() + "</size>";

			if(evolveState.Equals("i"))
			{
				evoCostGroup.SetActive(false);
				evoFreeText.gameObject.SetActive(true);
			}
			else
			{
				evoCostGroup.SetActive(true);
				evoFreeText.gameObject.SetActive(false);

				// Cost is the EvoCostTable entry for the target level times the copies. XP is
				// taken from the reserve up to its current amount, and the shortfall is charged at
				// VallenoFor100CharacterXP per 100 XP. Table value 200 with 2 copies is 400 XP.
				// With 150 XP in reserve, 250 is short, and at a rate of 40 that costs 100
				// valleno.
				int xpCost = GameMng.Instance.ClientParameters.EvoCostTable[(evolveLevel + 1)] * copiesToEvolve;
				int currentXP = xpCost > PlayerMng.Instance.Player.XPReserve.CurrentXP ? PlayerMng.Instance.Player.XPReserve.CurrentXP : xpCost;
				int vallenoCost = Mathf.RoundToInt((xpCost - currentXP) * GameMng.Instance.ClientParameters.VallenoFor100CharacterXP / 100);

				xpCostEvoText.text = TextUtils.GetCleanNumber(currentXP);
				vallenoCostEvoText.text = TextUtils.GetCleanNumber(vallenoCost);
			}
		}

		// Only one of the evolve and devolve buttons shows. Each can be pressed only with a copy
		// owned and room to move in its direction.
		evolveButton.gameObject.SetActive(!isDevolve);
		devolveButton.gameObject.SetActive(isDevolve);

		swapEvolveButton.gameObject.SetActive(evolveState.Equals("i"));

		evolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel < card.LevelMax;
		devolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel > card.LevelMin;

		currentLevel = evolveLevel;
		currentState = evolveState;
	}

	/// <summary>
	/// Toggles between evolve and devolve; the swap button only shows for state "i".
	/// </summary>
	public void OnSwapEvolve()
	{
		isDevolve = !isDevolve;
		RefreshEvolve(true);
	}

	/// <summary>
	/// Works out the same cost as RefreshEvolve. When valleno is needed and the state is not "i",
	/// the player must confirm first. The button stays disabled while the request runs. On success,
	/// evolveLevel moves up to follow the evolved copies, and the FX, panel and collection views
	/// refresh. On failure, the button is re-enabled by the usual rule.
	/// </summary>
	public void OnEvolve()
	{
		int xpCost = GameMng.Instance.ClientParameters.EvoCostTable[(evolveLevel + 1)] * copiesToEvolve;
		int currentXP = xpCost > PlayerMng.Instance.Player.XPReserve.CurrentXP ? PlayerMng.Instance.Player.XPReserve.CurrentXP : xpCost;
		int vallenoCost = Mathf.RoundToInt((xpCost - currentXP) * GameMng.Instance.ClientParameters.VallenoFor100CharacterXP / 100);

		if (vallenoCost > 0 && !evolveState.Equals("i"))
		{
			GenericPopupView.Instance.Show(T._("Caution"), T._("Evolving will cost {0} valleno, continue?", vallenoCost), () =>
			{
				evolveButton.interactable = false;
				CollectionHandler.EvolveCard(card, evolveLevel, evolveState, copiesToEvolve, () =>
				{
					evolveLevel++;

					if (evolveLevel == card.LevelMax)
					{
						if(evolveState.Equals("i"))
						{
							SoundMng.Instance.PlaySFX("jingle_vs_immortal");
						}
						else
						{
							SoundMng.Instance.PlaySFX("card_evolve_max");
						}
					}
					else
					{
						SoundMng.Instance.PlaySFX("card_evolve");
					}

					// Turning the FX object off and on again restarts it from the start, even
					// while it is still playing. Its 2 s hide call is tied to that object, so the
					// cancel above drops the previous one.
					LeanTween.cancel(cardEvolveFX);
					cardEvolveFX.SetActive(false);
					cardEvolveFX.SetActive(true);
					LeanTween.delayedCall(cardEvolveFX, 2f, () =>
					{
						cardEvolveFX.SetActive(false);
					});

					copiesToEvolve = 1;
					RefreshEvolve();

					cardStormFX.SetActive(true);
					// Tied to the card's parent, so a later SpawnCard or DespawnCard cancel also
					// removes this hide call.
					LeanTween.delayedCall(cardPrefab.transform.parent.gameObject, 1f, () =>
					{
						cardStormFX.SetActive(false);
					});

					if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
					{
						HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);

						if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
						{
							HomeScene.Instance.CollectionView.DeckbuilderUI.RefreshDisplayedCards();
						}
					}

					evolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel < card.LevelMax;
				},
				() =>
				{
					evolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel < card.LevelMax;
				});
			});
		}
		else
		{
			evolveButton.interactable = false;
			CollectionHandler.EvolveCard(card, evolveLevel, evolveState, copiesToEvolve, () =>
			{
				evolveLevel++;

				if (evolveLevel == card.LevelMax)
				{
					SoundMng.Instance.PlaySFX("card_evolve_max");
				}
				else
				{
					SoundMng.Instance.PlaySFX("card_evolve");
				}

				LeanTween.cancel(cardEvolveFX);
				cardEvolveFX.SetActive(false);
				cardEvolveFX.SetActive(true);
				LeanTween.delayedCall(cardEvolveFX, 2f, () =>
				{
					cardEvolveFX.SetActive(false);
				});

				copiesToEvolve = 1;
				RefreshEvolve();

				cardStormFX.SetActive(true);
				LeanTween.delayedCall(cardPrefab.transform.parent.gameObject, 1f, () =>
				{
					cardStormFX.SetActive(false);
				});

				if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
				{
					HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);

					if (HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
					{
						HomeScene.Instance.CollectionView.DeckbuilderUI.RefreshDisplayedCards();
					}
				}

				evolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel < card.LevelMax;
			},
			() =>
			{
				evolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel < card.LevelMax;
			});
		}
	}

	/// <summary>
	/// Devolving asks for no confirmation and shows no cost. On success, evolveLevel moves down to
	/// follow the copies, and reaching LevelMin plays the same sound as reaching the maximum on
	/// evolve.
	/// </summary>
	public void OnDevolve()
	{
		devolveButton.interactable = false;

		CollectionHandler.DevolveCard(card, evolveLevel, evolveState, copiesToEvolve, () =>
		{
			evolveLevel--;

			if (evolveLevel == card.LevelMin)
			{
				SoundMng.Instance.PlaySFX("card_evolve_max");
			}
			else
			{
				SoundMng.Instance.PlaySFX("card_evolve");
			}

			LeanTween.cancel(cardEvolveFX);
			cardEvolveFX.SetActive(false);
			cardEvolveFX.SetActive(true);
			LeanTween.delayedCall(cardEvolveFX, 2f, () =>
			{
				cardEvolveFX.SetActive(false);
			});

			copiesToEvolve = 1;
			RefreshEvolve();

			cardStormFX.SetActive(true);
			LeanTween.delayedCall(cardPrefab.transform.parent.gameObject, 1f, () =>
			{
				cardStormFX.SetActive(false);
			});

			if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
			{
				HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
			}

			devolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel > card.LevelMin;
		},
		() =>
		{
			devolveButton.interactable = card.CollectionData.GetOwnedForLevel(evolveLevel, evolveState) > 0 && evolveLevel > card.LevelMin;
		});
	}

	/// <summary>
	/// Clears the highlight on every owned line, then marks the chosen one.
	/// </summary>
	public void RefreshSelectedOwned(OwnedCardLinePrefab selected)
	{
		foreach (OwnedCardLinePrefab ocl in ownedCardsLayout.GetComponentsInChildren<OwnedCardLinePrefab>())
		{
			ocl.HideSelected();
		}
		selected.ShowSelected();
	}

	/// <summary>
	/// Unity's Destroy only takes effect at the end of the frame, so the old lines still exist as
	/// children until then.
	/// </summary>
	void ClearOwned()
	{
		foreach (Transform child in ownedCardsLayout)
		{
			Destroy(child.gameObject);
		}
	}

	public void OnSellPanel(int level, string state)
	{
		sellLevel = level;
		sellState = state;
		copiesToSell = 1;
		ShowSell();
	}

	public void OnPreviousSell()
	{
		if (sellLevel > card.LevelMin)
		{
			sellLevel--;
			copiesToSell = 1;
			RefreshSell();
		}
	}

	public void OnNextSell()
	{
		if (sellLevel < card.LevelMax)
		{
			sellLevel++;
			copiesToSell = 1;
			RefreshSell();
		}
	}

	/// <summary>
	/// Steps back through the sell types with wrap-around: 0 → 2 → 1 → 0.
	/// </summary>
	public void OnPreviousSellType()
	{
		if (sellType > 0)
		{
			sellType--;
		}
		else
		{
			sellType = 2;
		}

		RefreshSell(true);
	}

	/// <summary>
	/// Steps forward with wrap-around: 0 → 1 → 2 → 0.
	/// </summary>
	public void OnNextSellType()
	{
		if (sellType < 2)
		{
			sellType++;
		}
		else
		{
			sellType = 0;
		}

		RefreshSell(true);
	}

	public void AddCardToSell()
	{
		if (copiesToSell < card.CollectionData.GetOwnedForLevel(sellLevel, sellState))
		{
			copiesToSell++;
			RefreshSell(true);
		}
	}

	public void RemoveCardToSell()
	{
		if (copiesToSell > 1)
		{
			copiesToSell--;
			RefreshSell(true);
		}
	}

	/// <summary>
	/// Sets the next bank price refresh time before ShowPanel starts CheckRefreshBankValue. The
	/// price field is prefilled with the market price for the state when it is positive, otherwise
	/// with the bank price.
	/// </summary>
	public void ShowSell()
	{
		infosBtnText.color = new Color(0.6f, 0.6f, 0.6f);
		ownedBtnText.color = new Color(1f, 1f, 1f);
		marketBtnText.color = new Color(0.6f, 0.6f, 0.6f);

		GameMng.Instance.ClientParameters.CalculateNextBankValueRefresh();

		Coroutines.SecureStart(ShowPanel("sell"), ref showPanelCr);
		sellPriceInput.text = card.MarketData.GetPriceForState(sellState) > 0 ? card.MarketData.GetPriceForState(sellState).ToString() : card.BankData.GetPriceForState(sellState).ToString();

		RefreshBankValue();
	}

	/// <summary>
	/// Asks CardsDB for the bank price and redraws the whole sell panel, card included, once it
	/// arrives.
	/// </summary>
	public void RefreshBankValue()
	{
		CardsDB.Instance.CardBankPrice(card, () =>
		{
			RefreshSell();
		});
	}

	/// <summary>
	/// skipCardRefresh keeps the 3D card as it is, and skipCurrencyRefresh keeps the currency texts
	/// as they are.
	/// </summary>
	public void RefreshSell(bool skipCardRefresh = false, bool skipCurrencyRefresh = false)
	{
		if (!skipCardRefresh)
		{
			if(isRiftMode)
			{
				riftCardPrefab.SetCard(new RiftCard(card, sellLevel, sellState), true, false);
			}
			else
			{
				cardPrefab.SetCard(card, sellLevel, sellState, true, false);
			}
		}

		if (!skipCurrencyRefresh)
		{
			RefreshCurrencies();
		}

		// Same star rule as the evolve rows, using sellLevel and sellState.
		int i = 1;
		foreach (Transform transi in sellStarLayout)
		{
			if (sellLevel >= i)
			{
				transi.gameObject.SetActive(true);

				if (sellState == "p")
				{
					transi.GetComponent<Image>().sprite = starOnPrismatic;
				}
				else
				{
					transi.GetComponent<Image>().sprite = starOn;
				}
			}
			else if (card.LevelMax >= i)
			{
				transi.gameObject.SetActive(true);
				transi.GetComponent<Image>().sprite = starOff;
			}
			else
			{
				transi.gameObject.SetActive(false);
			}
			i++;
		}

		switch (sellType)
		{
			case 0:
			{
				sellTypeText.text = T._("Public");
			}
			break;
			case 1:
			{
				sellTypeText.text = "";
			}
			break;
			case 2:
			{
				sellTypeText.text = T._("To Kate");
			}
			break;
		}

		// The recipient field shows only for the targeted sell type (1), whose label is left
		// empty.
		sellToInput.gameObject.SetActive(sellType == 1);

		// With no copy at this level and state, every figure shows 0 and the price field is
		// hidden.
		if (card.CollectionData.GetOwnedForLevel(sellLevel, sellState) < 1)
		{
			copiesSellText.text = "0";
			sellPriceText.text = "0";
			sellTotalPriceText.text = "0";
			sellPriceInput.gameObject.SetActive(false);
		}
		else
		{
			copiesSellText.text = copiesToSell.ToString() + "<size=32>/" + card.CollectionData.GetOwnedForLevel(sellLevel, sellState).ToString() + "</size>";

			if (sellType == 2) // BANK
			{
				sellPriceText.gameObject.SetActive(true);
				sellPriceText.text = card.BankData.GetPriceForState(sellState).ToString();
			}
			else
			{
				sellPriceText.gameObject.SetActive(true);
			}

			// The price field is hidden for bank sales, which always use the bank price.
			sellPriceInput.gameObject.SetActive(sellType != 2 && sellType != 3);

			int priceValue = 0;
			// TryParse leaves 0 for empty or non-numeric text, so the total shows 0. A price of
			// "120" with 3 copies gives a total of 360.
			int.TryParse(sellPriceInput.text, out priceValue);

			switch (sellType)
			{
				case 0://PUBLIC
				case 1://PRIVATE
				{
					sellTotalPriceText.gameObject.SetActive(true);
					sellTotalPriceText.text = (priceValue * copiesToSell).ToString();
				}
				break;
				case 2://BANK
				{
					sellTotalPriceText.gameObject.SetActive(true);
					sellTotalPriceText.text = (card.BankData.GetPriceForState(sellState) * copiesToSell).ToString();
				}
				break;
			}
		}

		// Bank sales need only an owned copy. Public and targeted sales also require a rarity
		// other than LEGENDARY.
		sellButton.interactable = sellType == 2 ? card.CollectionData.GetOwnedForLevel(sellLevel, sellState) > 0 : (card.Rarity != RarityConfig.RARITIES.LEGENDARY && card.CollectionData.GetOwnedForLevel(sellLevel, sellState) > 0);
	}

	/// <summary>
	/// Each sell type asks for confirmation before calling the market handler. On success, the copy
	/// count resets, the sell panel refreshes without rebuilding the 3D card, a clone of the card
	/// flies away, and an open collection view refreshes this card.
	/// </summary>
	public void OnSell()
	{
		switch (sellType)
		{
			case 0:
			{
				// State "i" uses ImmortalCertificates and "rp" uses RampageCertificates. Copies in
				// these states are sold one at a time with a certificate for this card. With no
				// matching certificate the method returns without any message.
				if(sellState.Equals("i") || sellState.Equals("rp"))
				{
					if(PlayerMng.Instance.Player.ImmortalCertificates == null)
					{
						return;
					}

					Dictionary<string, Sprite> options = new Dictionary<string, Sprite>();
					List<int> availableSerials = new List<int>();
					foreach (CardCertificate cert in sellState.Equals("i") ? PlayerMng.Instance.Player.ImmortalCertificates : PlayerMng.Instance.Player.RampageCertificates)
					{
						if(cert.CharacterID == card.ID)
						{
							options.Add(T._("Sell card with Certificate #{0}", cert.Serial), null);
							availableSerials.Add(cert.Serial);
						}
					}

					if (options.Count < 1)
					{
						return;
					}

					// The selector's index maps into availableSerials, since both were filled in
					// the same loop order. The sale uses a quantity of 1 with the chosen serial.
					GenericSelectorPopup.Instance.ShowOptions(options, 0, (certificatePos) =>
					{
						int sellSerial = availableSerials[certificatePos];
						GenericPopupView.Instance.Show(T._("Sell to public"), sellState.Equals("i") ? T._("Are you really sure you want to sell your {0} Immortal Legacy Edition #{1} at level {2} for {3} in the public market?", card.Name, sellSerial, sellLevel, sellPriceInput.text) : T._("Are you really sure you want to sell your {0} Rampage Edition #{1} at level {2} for {3} in the public market?", card.Name, sellSerial, sellLevel, sellPriceInput.text), () =>
						{
							MarketHandler.SellCard(card, sellLevel, sellState, 1, Convert.ToInt32(sellPriceInput.text), () =>
							{
								copiesToSell = 1;
								RefreshSell(true);
								AnimateCardAway();
								if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
								{
									HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
								}
							}, sellSerial);
						});
					});
				}
				else
				{
					GenericPopupView.Instance.Show(T._("Sell to public"), T._("Put x{0} {1} level {2} for {3} per card in the public market?", copiesToSell, card.Name, sellLevel, sellPriceInput.text), () =>
					{
						MarketHandler.SellCard(card, sellLevel, sellState, copiesToSell, Convert.ToInt32(sellPriceInput.text), () =>
						{
							copiesToSell = 1;
							RefreshSell(true);
							AnimateCardAway();
							if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
							{
								HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
							}
						});
					});
				}
			}
			break;
			// Same flow as the public sale, but it sells to the name typed in sellToInput.
			case 1:
			{
				if (sellState.Equals("i") || sellState.Equals("rp"))
				{
					if (PlayerMng.Instance.Player.ImmortalCertificates == null)
					{
						return;
					}

					Dictionary<string, Sprite> options = new Dictionary<string, Sprite>();
					List<int> availableSerials = new List<int>();
					foreach (CardCertificate cert in sellState.Equals("i") ? PlayerMng.Instance.Player.ImmortalCertificates : PlayerMng.Instance.Player.RampageCertificates)
					{
						if (cert.CharacterID == card.ID)
						{
							options.Add(T._("Sell card with Certificate #{0}", cert.Serial), null);
							availableSerials.Add(cert.Serial);
						}
					}

					if (options.Count < 1)
					{
						return;
					}

					GenericSelectorPopup.Instance.ShowOptions(options, 0, (certificatePos) =>
					{
						int sellSerial = availableSerials[certificatePos];
						GenericPopupView.Instance.Show(T._("Sell to public"), sellState.Equals("i") ? T._("Are you really sure you want to sell your {0} Immortal Legacy Edition #{1} at level {2} for {3} to {4}?", card.Name, sellSerial, sellLevel, sellPriceInput.text, sellToInput.text) : T._("Are you really sure you want to sell your {0} Rampage Edition #{1} at level {2} for {3} to {4}?", card.Name, sellSerial, sellLevel, sellPriceInput.text, sellToInput.text), () =>
						{
							MarketHandler.SellCardToTarget(card, sellLevel, sellState, 1, Convert.ToInt32(sellPriceInput.text), sellToInput.text, () =>
							{
								copiesToSell = 1;
								RefreshSell(true);
								AnimateCardAway();
								if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
								{
									HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
								}
							}, sellSerial);
						});
					});
				}
				else
				{
					GenericPopupView.Instance.Show(T._("Sell to {0}", sellToInput.text), T._("Sell x{0} {1} level {2} for {3} per card to {4}?", copiesToSell, card.Name, sellLevel, sellPriceInput.text, sellToInput.text), () =>
					{
						MarketHandler.SellCardToTarget(card, sellLevel, sellState, copiesToSell, Convert.ToInt32(sellPriceInput.text), sellToInput.text, () =>
						{
							copiesToSell = 1;
							RefreshSell(true);
							AnimateCardAway();
							if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
							{
								HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
							}
						});
					});
				}
			}
			break;
			// Bank sales refuse "i" and "rp" copies with an error popup. Other states are priced
			// from BankData for the state.
			case 2:
			{
				if (sellState.Equals("i") || sellState.Equals("rp"))
				{
					GenericPopupView.Instance.Show(T._("Error"), sellState.Equals("i") ? T._("You can't sell Immortal Legacy Edition cards to {0}", "Kate") : T._("You can't sell Rampage Edition cards to {0}", "Kate"));
				}
				else
				{
					GenericPopupView.Instance.Show(T._("Sell to kate"), T._("Sell x{0} {1} level {2} for {3} to Kate?", copiesToSell, card.Name, sellLevel, card.BankData.GetPriceForState(sellState)), () =>
					{
						MarketHandler.SellCardToBank(card, sellLevel, sellState, copiesToSell, () =>
						{
							copiesToSell = 1;
							// Also skips the currency refresh, so the valleno text is not
							// rewritten here.
							RefreshSell(true, true);
							AnimateCardAway();
							if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
							{
								HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
							}
						});
					});
				}
			}
			break;
		}
	}

	/// <summary>
	/// The "more offers" button shows only when no BattleScene instance exists. The loader stays up
	/// until MarketHandler returns.
	/// </summary>
	void ShowMarket()
	{
		infosBtnText.color = new Color(0.6f, 0.6f, 0.6f);
		ownedBtnText.color = new Color(0.6f, 0.6f, 0.6f);
		marketBtnText.color = new Color(1f, 1f, 1f);

		moreOffersBtn.SetActive(BattleScene.Instance == null);

		Coroutines.SecureStart(ShowPanel("market"), ref showPanelCr);

		RefreshCurrencies();
		ClearMarket();
		marketLoader.SetActive(true);

		MarketHandler.LoadOffers(card, (offers) =>
		{
			marketLoader.SetActive(false);
			// Cleared again before filling, so anything added to the layout while the request was
			// pending is removed first.
			ClearMarket();
			foreach (MarketOffer offer in offers)
			{
				Instantiate(offerInInfosPrefab, marketOffersLayout, false).GetComponent<OfferInInfosPrefab>().SetOffer(offer);
			}
		});
	}

	void ClearMarket()
	{
		foreach (Transform child in marketOffersLayout)
		{
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// The tab handlers clear the list panels being left, so lists are rebuilt fresh the next time
	/// they open.
	/// </summary>
	public void OnInfos()
	{
		ClearMarket();
		ClearOwned();
		ShowInfos();
	}

	public void OnOwned()
	{
		ClearMarket();
		ShowOwned();
	}

	public void OnMarket()
	{
		ClearOwned();
		ShowMarket();
	}

	/// <summary>
	/// Slides the current panel out to x -200 over 0.2 s and deactivates it. With no current panel
	/// it waits one frame instead. The new panel is placed at x -200 and slid to 553 over 0.2 s.
	/// The bank price polling runs only while "sell" is the requested panel.
	/// </summary>
	IEnumerator ShowPanel(string panelName)
	{
		if (panelName.Equals(currentPanelShown))
		{
			yield break;
		}

		// Cancelling any slide still running keeps two tweens from moving the same panel.
		if (panelAnimTweenID != -1)
		{
			LeanTween.cancel(panelAnimTweenID);
			panelAnimTweenID = -1;
		}

		GameObject previousPanel = GetPanelByName(currentPanelShown);
		if (previousPanel != null)
		{
			panelAnimTweenID = LeanTween.moveLocalX(previousPanel, -200f, 0.2f).uniqueId;
			yield return new WaitForSeconds(0.2f);
			previousPanel.SetActive(false);
		}
		else
		{
			yield return null;
		}

		if (panelAnimTweenID != -1)
		{
			LeanTween.cancel(panelAnimTweenID);
			panelAnimTweenID = -1;
		}

		GameObject newPanel = GetPanelByName(panelName);
		// For "none" or an unknown key nothing slides in, and currentPanelShown is left unchanged.
		if (newPanel != null)
		{
			currentPanelShown = panelName;
			newPanel.transform.localPosition = new Vector3(-200f, newPanel.transform.localPosition.y, newPanel.transform.localPosition.z);
			newPanel.SetActive(true);
			panelAnimTweenID = LeanTween.moveLocalX(newPanel, 553f, 0.2f).uniqueId;
		}

		if (panelName.Equals("sell"))
		{
			Coroutines.SecureStart(CheckRefreshBankValue(), ref checkRefreshBankValueCr);
		}
		else
		{
			Coroutines.SecureStop(ref checkRefreshBankValueCr);
		}
	}

	/// <summary>
	/// Maps a panel key to its group; "none" and unknown keys give null.
	/// </summary>
	GameObject GetPanelByName(string panelName)
	{
		switch (panelName)
		{
			case "infos":
			{
				return infosGroup;
			}
			case "owned":
			{
				return ownedGroup;
			}
			case "evolve":
			{
				return evolveGroup;
			}
			case "sell":
			{
				return sellGroup;
			}
			case "market":
			{
				return marketGroup;
			}
		}

		return null;
	}

	/// <summary>
	/// Plays the sold-card effect with a temporary clone at the scene root, leaving the real card
	/// in place. The clone loses LevitateOnHover so hover code can't move it. Its rotation and
	/// position come from cardPrefab's transform, raised 0.5. It shrinks to zero in 0.45 s and is
	/// destroyed when its 0.5 s move to world x -30 ends.
	/// </summary>
	public void AnimateCardAway()
	{
		SoundMng.Instance.PlaySFX("card_sell");

		GameObject fakeCard;
		if(isRiftMode)
		{
			fakeCard = Instantiate(riftCardPrefab.gameObject, null, false);
		}
		else
		{
			fakeCard = Instantiate(cardPrefab.gameObject, null, false);
		}
		Destroy(fakeCard.GetComponent<LevitateOnHover>());
		fakeCard.transform.rotation = cardPrefab.transform.rotation;

		fakeCard.transform.position = new Vector3(cardPrefab.transform.position.x, cardPrefab.transform.position.y + 0.5f, cardPrefab.transform.position.z);
		LeanTween.scale(fakeCard, Vector3.zero, 0.45f);
		LeanTween.moveX(fakeCard, -30f, 0.5f).setOnComplete(() =>
		{
			Destroy(fakeCard);
		});
	}

	public void OnClickName()
	{
		ShowLoreInfosPanel();
	}

	/// <summary>
	/// Opens the characters list page on the game website, with the web login parameters appended.
	/// </summary>
	public void OnClickFaction()
	{
		LinkURL.OpenURL(ServerConfig.WEBSITE_URL + "/game/characters/list.php" + LinkURL.GetWebLoginParams());
	}

	public void OnXPCurrency()
	{
		XPToolTipView.Instance.Show();
	}

	public void OnVallenoCurrency()
	{
		VallenoToolTipView.Instance.Show();
	}

	public void OnLoreInfos()
	{
		ShowLoreInfosPanel();
	}


	/// <summary>
	/// Checks once a second, while the object is active and the sell panel is shown, whether the
	/// bank price refresh time has come. When it has, it fetches the bank price again.
	/// </summary>
	IEnumerator CheckRefreshBankValue()
	{
		while (gameObject.activeSelf && currentPanelShown.Equals("sell"))
		{
			if (GameMng.Instance.ClientParameters.IsNowTimeToRefreshBankValues())
			{
				RefreshBankValue();
			}

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Opens the sales popup for this card, then closes this one.
	/// </summary>
	public void OnOffersBtn()
	{
		SalesPopupView.Instance.Show(card);
		Hide();
	}

	/// <summary>
	/// Brings back the base texts. If the lore overlay is open, it fades and slides out to x 3000
	/// over 0.25 s before being deactivated; otherwise it is turned off at once.
	/// </summary>
	public void ShowBaseInfosPanel()
	{
		baseInfosGroup.SetActive(true);

		if (loreInfosGroup.activeSelf)
		{
			LeanTween.color(loreBgImg.rectTransform, new Color(1f, 1f, 1f, 0f), 0.25f);
			TweenUtils.MoveAnchoredX(loreRightPanel.GetComponent<RectTransform>(), 3000f, 0.25f).setEase(LeanTweenType.easeInQuint);

			LeanTween.delayedCall(0.25f, () =>
			{
				loreInfosGroup.SetActive(false);
			});
		}
		else
		{
			loreInfosGroup.SetActive(false);
		}
	}

	/// <summary>
	/// Fades the lore background from transparent to white in 0.25 s. The right panel is snapped to
	/// x 3000 and slides in to 400 over 0.5 s. The base texts are hidden after 0.25 s, once the
	/// overlay covers them.
	/// </summary>
	public void ShowLoreInfosPanel()
	{
		loreInfosGroup.SetActive(true);

		loreBgImg.color = new Color(1f, 1f, 1f, 0f);
		LeanTween.color(loreBgImg.rectTransform, Color.white, 0.25f);

		TweenUtils.MoveAnchoredX(loreRightPanel.GetComponent<RectTransform>(), 3000f, 0f);
		TweenUtils.MoveAnchoredX(loreRightPanel.GetComponent<RectTransform>(), 400f, 0.5f).setEase(LeanTweenType.easeOutQuint);

		LeanTween.delayedCall(0.25f, () =>
		{
			baseInfosGroup.SetActive(false);
		});

		RefreshLoreInfos();
	}

	/// <summary>
	/// Fills the lore overlay. The first count chip is always the base state "". The other states
	/// follow in reverse STATES order: "p" always gets a chip, even at zero, and the rest only when
	/// owned. Each relation gets its own card.
	/// </summary>
	void RefreshLoreInfos()
	{
		loreCardName.text = card.Name;
		loreCardOwnedCount.text = "<size=36>x</size>" + TextUtils.GetCleanNumber(card.CollectionData.TotalOwned);

		foreach (Transform child in loreOwnedCountLayout)
		{
			Destroy(child.gameObject);
		}

		GameObject normalOwnedObj = Instantiate(loreOwnedCountPrefab, loreOwnedCountLayout, false);
		normalOwnedObj.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetRarityIcon(card.IsLeader, card.IsOculus, card.Rarity);
		normalOwnedObj.GetComponentInChildren<TextMeshProUGUI>().text = "<size=24>x</size>" + card.CollectionData.GetOwnedForState("");

		List<string> ds = new List<string>(RarityConfig.STATES);
		ds.Reverse();
		foreach (string state in ds)
		{
			if(!state.Equals(""))
			{
				int quantity = card.CollectionData.GetOwnedForState(state);
				if(state.Equals("p") || quantity > 0)
				{
					GameObject yrOwnedObj = Instantiate(loreOwnedCountPrefab, loreOwnedCountLayout, false);
					yrOwnedObj.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStateIcon(card.Rarity, state, card.IsMeteora, card.IsLeader, card.IsOculus, card.IsNoel, card.IsMiss);
					yrOwnedObj.GetComponentInChildren<TextMeshProUGUI>().text = "<size=24>x</size>" + TextUtils.GetMoneyNumber(card.CollectionData.GetOwnedForState(state));
				}
			}
		}

		foreach (Transform child in loreCardsLayout)
		{
			// Tweens are cancelled before Destroy, so no LeanTween keeps pointing at a destroyed
			// object.
			LeanTween.cancel(child.gameObject);
			Destroy(child.gameObject);
		}

		if (card.Relations != null && card.Relations.Count > 0)
		{
			loreClassifiedText.SetActive(false);
			foreach (CardRelation relation in card.Relations)
			{
				GameObject cardUIObj = Instantiate(loreCardUIPrefab, loreCardsLayout, false);
				cardUIObj.GetComponent<CardUIPrefab>().SetCard(relation.Card, 0, "", false);
				// Relation cards get a runtime Button wired to CardUIPrefab.OnClick, with
				// OnRelationClick as their callback.
				cardUIObj.AddComponent<Button>().onClick.AddListener(cardUIObj.GetComponent<CardUIPrefab>().OnClick);
				cardUIObj.GetComponent<CardUIPrefab>().OnClickCb = OnRelationClick;
				cardUIObj.transform.localScale = Vector3.one * 1.6f;
			}

			// Destroy is deferred to the end of the frame, so the old relation cards are still the
			// first children now. Waiting 0.05 s lets GetChild(0) find the first new relation.
			LeanTween.delayedCall(0.05f, () =>
			{
				OnRelationClick(loreCardsLayout.GetChild(0).GetComponent<CardUIPrefab>());
			});
		}
		else
		{
			loreClassifiedText.SetActive(true);
			loreRelationTitle.text = "";
			loreRelationName.text = "";
		}
	}

	/// <summary>
	/// Shrinks every relation card back to 1.6 and grows the clicked one to 1.7. The title comes
	/// from the matching relation; with several matches the last one is used.
	/// </summary>
	void OnRelationClick(CardUIPrefab cardUI)
	{
		foreach (Transform child in loreCardsLayout)
		{
			LeanTween.cancel(child.gameObject);
			LeanTween.scale(child.gameObject, Vector3.one * 1.6f, 0.2f).setEase(LeanTweenType.easeOutBack);
		}

		LeanTween.cancel(cardUI.gameObject);
		LeanTween.scale(cardUI.gameObject, Vector3.one * 1.7f, 0.2f).setEase(LeanTweenType.easeOutBack);

		string title = "";

		foreach (CardRelation relation in card.Relations)
		{
			if(relation.Card.ID == cardUI.Card.ID)
			{
				title = relation.GetRelationString();
			}
		}

		loreRelationTitle.text = title+" : ";
		loreRelationName.text = cardUI.Card.Name;
	}

	/// <summary>
	/// Shows the next level, wrapping from LevelMax back to LevelMin (with levels 1..5, 5 goes to
	/// 1). The state is kept, and SetCard spawns the card again.
	/// </summary>
	public void OnNextLoreEvo()
	{
		if (currentLevel >= card.LevelMax)
		{
			currentLevel = card.LevelMin;
		}
		else
		{
			currentLevel++;
		}

		SetCard(card, currentLevel, currentState);
	}

	/// <summary>
	/// Shows the previous level, wrapping from LevelMin to LevelMax.
	/// </summary>
	public void OnPreviousLoreEvo()
	{
		if (currentLevel <= card.LevelMin)
		{
			currentLevel = card.LevelMax;
		}
		else
		{
			currentLevel--;
		}

		SetCard(card, currentLevel, currentState);
	}

	/// <summary>
	/// Children that carry a LayoutElement are skipped and don't advance the star count. The others
	/// follow the on, off or hidden rule, with sprite and material chosen by rarity and
	/// currentState.
	/// </summary>
	public void RefreshLoreStars()
	{
		int i = 1;
		foreach (Transform stars in loreStarsLayout)
		{
			if (stars.GetComponent<LayoutElement>() != null)
				continue;

			if (currentLevel >= i)
			{
				stars.gameObject.SetActive(true);
				stars.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarSprite(card.Rarity, currentState);
				stars.GetComponent<Image>().material = CommonAssetsMng.Instance.GetStarMaterial(currentState);
			}
			else if (card.LevelMax >= i)
			{
				stars.gameObject.SetActive(true);
				stars.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
				stars.GetComponent<Image>().material = CommonAssetsMng.Instance.GetStarMaterial("");
			}
			else
			{
				stars.gameObject.SetActive(false);
			}
			i++;
		}
	}
}

/*
 * Sets up a battle scene when a fight starts. Process fills both sides' panels and cards, then
 * picks the arena sound, background and weather. It then waits on timers: at 2 s it runs the
 * start-of-fight ability checks, and at 2.5 s it starts the first round or the result. Every
 * method reads the battle from BattleMng.Instance.CurrentBattle and writes to the
 * BattleScene.Instance singleton. The class's own state is only the handle of the random-music
 * coroutine, which StartMusicSpawn and StopMusicSpawn drive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InitBattleHandler
{
	/// <summary>
	/// Handle of the running MusicSpawn coroutine. It is passed by ref to the Coroutines helpers so
	/// that start and stop act on the same instance.
	/// </summary>
	static Coroutine musicSpawnCr = null;

	/// <summary>
	/// InitCards must run before CheckOnInitAbilities is scheduled, because that check reads each
	/// card's CardInBattle. Both delayed calls are timed from this call, not from the end of the
	/// card animations.
	/// </summary>
	public static void Process()
	{
		InitPlayers();
		InitCards();
		InitArena();

		// Get dialogs for this fight
		if (BattleMng.Instance.CurrentBattle.BattleRuleID != ModesConfig.TUTORIAL)
		{
			// Dialogs are only requested outside the tutorial and when the dialog setting index is
			// above zero. BattleScene.Dialogs is assigned inside the callback, not on this line.
			if (SettingsMng.Instance.CurrentCharacterDialogsIndex > 0)
			{
				FightDialogsHandler.GetDialogsForBattle((dialogs) =>
				{
					BattleScene.Instance.Dialogs = dialogs;
				});
			}
		}

		// The ability check is scheduled half a second before the round start below, so its
		// effects begin before OnNewRound.
		LeanTween.delayedCall(2f, () =>
		{
			CheckOnInitAbilities();
		});

		// The scene is captured now so the delayed callback can tell whether BattleScene.Instance
		// was replaced in the meantime.
		BattleScene scene = BattleScene.Instance;
		LeanTween.delayedCall(2.5f, () =>
		{
			if (BattleScene.Instance != scene || BattleMng.Instance.CurrentBattle != null && scene.CurrentBattleID != BattleMng.Instance.CurrentBattle.ID) return; // another battle or scene came meanwhile (a team battle's watch swap): its own scene starts its round
			// A null battle, or any status other than PLAYING, sends the scene to OnResult instead
			// of a new round.
			if (BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.PLAYING)
			{
				BattleScene.Instance.OnNewRound();
			}
			else
			{
				BattleScene.Instance.OnResult();
			}
		});
	}

	/// <summary>
	/// Ambience depends on the mode. EFC picks by league 0 to 6, and a league outside that range
	/// plays nothing because the switch has no default. Coliseum uses one fixed track, and other
	/// modes except TOURNEY pick by battle ID, so TOURNEY gets no ambience here. Background,
	/// weather and lights are then set for every mode.
	/// </summary>
	static void InitArena()
	{
		if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.EFC)
		{
			switch (PlayerMng.Instance.Player.EFCleague)
			{
				case 0:
					SoundMng.Instance.PlayAmbience("fight_ambience_dark_corner");
					break;
				case 1:
					SoundMng.Instance.PlayAmbience("fight_ambience_dark_corner");
					break;
				case 2:
					SoundMng.Instance.PlayAmbience("fight_ambience_chocomuscle_ring");
					break;
				case 3:
					SoundMng.Instance.PlayAmbience("fight_ambience_danger_zone");
					break;
				case 4:
					SoundMng.Instance.PlayAmbience("fight_ambience_efc_tower");
					break;
				case 5:
					SoundMng.Instance.PlayAmbience("fight_ambience_polit_arena");
					break;
				case 6:
					SoundMng.Instance.PlayAmbience("fight_ambience_z_palace");
					break;
			}
		}
		else if (BattleMng.Instance.CurrentBattle.BattleRuleID == ModesConfig.COLISEUM)
		{
			SoundMng.Instance.PlayAmbience("rift_ambient_raptors");
		}
		else if (BattleMng.Instance.CurrentBattle.BattleRuleID != ModesConfig.TOURNEY)
		{
			// The battle ID modulo 24 picks the track, so the same ID always gets the same
			// ambience. For example, ID 50 gives 50 % 24 = 2, which is bangers. A negative ID
			// gives a negative remainder in C#, such as -1, and falls to the default branch.
			switch (BattleMng.Instance.CurrentBattle.ID % 24)
			{
				case 0:
					SoundMng.Instance.PlayAmbience("rift_ambient_allstars");
					break;
				case 1:
					SoundMng.Instance.PlayAmbience("rift_ambient_allstars");
					break;
				case 2:
					SoundMng.Instance.PlayAmbience("rift_ambient_bangers");
					break;
				case 3:
					SoundMng.Instance.PlayAmbience("rift_ambient_bangers");
					break;
				case 4:
					SoundMng.Instance.PlayAmbience("rift_ambient_bangers");
					break;
				case 5:
					SoundMng.Instance.PlayAmbience("rift_ambient_default");
					break;
				case 6:
					SoundMng.Instance.PlayAmbience("rift_ambient_dominion");
					break;
				case 7:
					SoundMng.Instance.PlayAmbience("rift_ambient_dominion");
					break;
				case 8:
					SoundMng.Instance.PlayAmbience("rift_ambient_freaks");
					break;
				case 9:
					SoundMng.Instance.PlayAmbience("rift_ambient_frozn");
					break;
				case 10:
					SoundMng.Instance.PlayAmbience("rift_ambient_frozn");
					break;
				case 11:
					SoundMng.Instance.PlayAmbience("rift_ambient_gheist");
					break;
				case 12:
					SoundMng.Instance.PlayAmbience("rift_ambient_gheist");
					break;
				case 13:
					SoundMng.Instance.PlayAmbience("rift_ambient_ghostown");
					break;
				case 14:
					SoundMng.Instance.PlayAmbience("rift_ambient_ghostown");
					break;
				case 15:
					SoundMng.Instance.PlayAmbience("rift_ambient_default");
					break;
				case 16:
					SoundMng.Instance.PlayAmbience("rift_ambient_piranas");
					break;
				case 17:
					SoundMng.Instance.PlayAmbience("rift_ambient_piranas");
					break;
				case 18:
					SoundMng.Instance.PlayAmbience("rift_ambient_raptors");
					break;
				case 19:
					SoundMng.Instance.PlayAmbience("rift_ambient_raptors");
					break;
				case 20:
					SoundMng.Instance.PlayAmbience("rift_ambient_vortex");
					break;
				case 21:
					SoundMng.Instance.PlayAmbience("rift_ambient_vortex");
					break;
				case 22:
					SoundMng.Instance.PlayAmbience("rift_ambient_bangers");
					break;
				case 23:
					SoundMng.Instance.PlayAmbience("fight_ambience_dark_corner");
					break;
				default:
					SoundMng.Instance.PlayAmbience("fight_ambience_dark_corner");
					break;
			}
		}

		// Clan arena
		BattleScene.Instance.Background.sprite = ClansMng.Instance.GetClanBackground(ClansMng.Instance.GetClan(BattleMng.Instance.CurrentBattle.ClanBgID));

		// Weather
		ShowWeather();

		// This runs for every mode after the background and weather are set.
		FightFXsUI.Instance.ArenaLightsOff(true);
	}

	/// <summary>
	/// Public so weather can be shown again mid-battle. It first hides all weather objects, so at
	/// most one stays active. The FX object depends on the weather setting, but the button, icon
	/// and sound do not.
	/// </summary>
	public static void ShowWeather()
	{
		HideWeather();

		if (BattleMng.Instance.CurrentBattle.BattleWeather != null)
		{
			// Weather FX
			if (SettingsMng.Instance.CurrentFightWeatherIndex > 0)
			{
				if (BattleMng.Instance.CurrentBattle.BattleWeather.ID != WeatherConfig.WEATHER.SUN)
				{
					// Weathers is indexed by the enum value minus 2, so the array's first slot
					// matches the enum value 2. SUN never activates an object.
					BattleScene.Instance.Weathers[(int)BattleMng.Instance.CurrentBattle.BattleWeather.ID - 2].SetActive(true);
				}
			}

			// UI
			BattleScene.Instance.WeatherButton.SetActive(true);
			BattleScene.Instance.WeatherIcon.sprite = CommonAssetsMng.Instance.GetWeatherIcon(BattleMng.Instance.CurrentBattle.BattleWeather.ID);

			// SFX
			switch (BattleMng.Instance.CurrentBattle.BattleWeather.ID)
			{
				// RAIN and STORM share one sound. SUN and any weather not listed here play no
				// weather sound.
				case WeatherConfig.WEATHER.RAIN:
				case WeatherConfig.WEATHER.STORM:
					SoundMng.Instance.PlayWeather("weather_rain");
					break;
				case WeatherConfig.WEATHER.MAGNETIC_STORM:
					SoundMng.Instance.PlayWeather("weather_magneticstorm");
					break;
				case WeatherConfig.WEATHER.BLIZZARD:
					SoundMng.Instance.PlayWeather("weather_blizzard");
					break;
				case WeatherConfig.WEATHER.RADIOACTIVE:
					SoundMng.Instance.PlayWeather("weather_radioactivecloud");
					break;
				case WeatherConfig.WEATHER.TORNADO:
					SoundMng.Instance.PlayWeather("weather_tornado");
					break;
				case WeatherConfig.WEATHER.FULL_MOON:
					SoundMng.Instance.PlayWeather("weather_fullmoon");
					break;
				case WeatherConfig.WEATHER.CYCLONE:
					SoundMng.Instance.PlayWeather("weather_cyclone");
					break;
			}

			// Returning here keeps the weather button visible; only a null weather reaches the
			// hide below.
			return;
		}

		// No Weather
		BattleScene.Instance.WeatherButton.SetActive(false);
	}

	/// <summary>
	/// Deactivates every weather object in the scene, whatever is currently shown.
	/// </summary>
	public static void HideWeather()
	{
		foreach (GameObject weather in BattleScene.Instance.Weathers)
		{
			weather.SetActive(false);
		}
	}

	static void InitPlayers()
	{
		// The side flags are set before Refresh and AnimateEntry are called on either panel.
		BattleScene.Instance.PlayerInBattleUI.IsPlayer = true;
		BattleScene.Instance.OpponentInBattleUI.IsPlayer = false;

		BattleScene.Instance.PlayerInBattleUI.Refresh();
		BattleScene.Instance.PlayerInBattleUI.AnimateEntry();

		BattleScene.Instance.OpponentInBattleUI.Refresh();
		BattleScene.Instance.OpponentInBattleUI.AnimateEntry();

		// Check Team buff for Player
		if (BattleMng.Instance.CurrentBattle.Player.TeamBattleEffects != null)
		{
			// Only effects whose ToPlayerID is this side's own ID count. An INCREASE effect
			// subtracts its Quantity and any other action adds it. For example, INCREASE life 10
			// plus another action on life 4 gives lifeMod = -10 + 4 = -6. LIFE_AND_PILLZ counts
			// toward both totals.
			int lifeMod = 0;
			int pillzMod = 0;

			foreach (TeamBattleAbilityData tbaD in BattleMng.Instance.CurrentBattle.Player.TeamBattleEffects)
			{
				if (tbaD.ToPlayerID == BattleMng.Instance.CurrentBattle.Player.ID)
				{
					bool isIncreasing = tbaD.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.INCREASE;

					if (tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE || tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
					{
						lifeMod += isIncreasing ? -1 * tbaD.Quantity : tbaD.Quantity;
					}

					if (tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ || tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
					{
						pillzMod += isIncreasing ? -1 * tbaD.Quantity : tbaD.Quantity;
					}
				}
			}

			// The totals are applied once, after the loop. They are still applied when they are
			// zero.
			BattleScene.Instance.PlayerInBattleUI.AddLife(lifeMod);
			BattleScene.Instance.PlayerInBattleUI.AddPillz(pillzMod);
		}

		// Check Team buff for Opponent
		if (BattleMng.Instance.CurrentBattle.Opponent.TeamBattleEffects != null)
		{
			// Same sum as for the player, using the opponent's effects and ID.
			int lifeMod = 0;
			int pillzMod = 0;

			foreach (TeamBattleAbilityData tbaD in BattleMng.Instance.CurrentBattle.Opponent.TeamBattleEffects)
			{
				if (tbaD.ToPlayerID == BattleMng.Instance.CurrentBattle.Opponent.ID)
				{
					bool isIncreasing = tbaD.AttributeAction == AbilitiesConfig.ATTRIBUTE_ACTION.INCREASE;

					if (tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE || tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
					{
						lifeMod += isIncreasing ? -1 * tbaD.Quantity : tbaD.Quantity;
					}

					if (tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.PILLZ || tbaD.AttributeAffected == AbilitiesConfig.ATTRIBUTE_AFFECTED.LIFE_AND_PILLZ)
					{
						pillzMod += isIncreasing ? -1 * tbaD.Quantity : tbaD.Quantity;
					}
				}
			}

			BattleScene.Instance.OpponentInBattleUI.AddLife(lifeMod);
			BattleScene.Instance.OpponentInBattleUI.AddPillz(pillzMod);
		}

		// TeamMate UI
		if (BattleMng.Instance.CurrentBattle.IsTeamBattle && TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.TeamBattle != null)
		{
			// If the battle's player is the local player, the panel shows the teammate. Otherwise
			// it shows the local player. The second argument is the opponent team's spectator for
			// this opponent.
			BattleScene.Instance.TeamMateInBattleUI.Show(BattleMng.Instance.CurrentBattle.Player.ID == PlayerMng.Instance.Player.ID ? TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetTeamMateInTeamBattle() : TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle(), TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeamSpectator(BattleMng.Instance.CurrentBattle.Opponent.ID));
		}
		else
		{
			// The panel is hidden in non-team battles or when the team data is missing.
			BattleScene.Instance.TeamMateInBattleUI.Hide();
		}
	}

	static void InitCards()
	{
		int cardIndex = 0;

		bool usesCyclone = BattleMng.Instance.CurrentBattle.BattleWeather != null && BattleMng.Instance.CurrentBattle.BattleWeather.ID == WeatherConfig.WEATHER.CYCLONE;
		// With no weather this count is 4. It only matters under CYCLONE, where it caps how many
		// cards swap sides.
		int dynamizedCount = 4 - (BattleMng.Instance.CurrentBattle.BattleWeather != null ? BattleMng.Instance.CurrentBattle.BattleWeather.Value : 0);

		foreach (CardPrefab cP in BattleScene.Instance.PlayerCards)
		{
			// Under CYCLONE, slots 0 through dynamizedCount inclusive show the other side's card
			// and are flagged with HasChangedID. For example, a weather Value of 2 gives 4 - 2 =
			// 2, so slots 0, 1 and 2 swap and the rest keep their own cards.
			if (usesCyclone && dynamizedCount >= cardIndex)
			{
				cP.SetCard(BattleMng.Instance.CurrentBattle.Opponent.CharacterList[cardIndex]);
				cP.Card.HasChangedID = true;
			}
			else
			{
				cP.SetCard(BattleMng.Instance.CurrentBattle.Player.CharacterList[cardIndex]);
			}

			// Every card on both sides reports clicks to the same scene handler.
			cP.OnClickCb = BattleScene.Instance.OnCardClicked;

			// Check for randoms
			if (AbilityFeedbackHandler.HasRandomAbilities(BattleMng.Instance.CurrentBattle.Player))
			{
				// When the side has random abilities, every card shows its base ability for now.
				// CheckOnInitAbilities later switches them with ForceFightAbility.
				cP.ForceBaseAbility();
			}

			// Animate
			AnimateCardInit(cP, false, cardIndex * 0.1f);

			// This counter both indexes the character lists and adds a 0.1 s stagger per card.
			// Each CharacterList must therefore hold at least as many entries as there are card
			// slots.
			cardIndex++;
		}

		// Reset for the opponent row, which uses the mirrored cyclone swap.
		cardIndex = 0;
		foreach (CardPrefab cP in BattleScene.Instance.OpponentCards)
		{
			if (usesCyclone && dynamizedCount >= cardIndex)
			{
				cP.SetCard(BattleMng.Instance.CurrentBattle.Player.CharacterList[cardIndex]);
				cP.Card.HasChangedID = true;
			}
			else
			{
				cP.SetCard(BattleMng.Instance.CurrentBattle.Opponent.CharacterList[cardIndex]);
			}

			cP.OnClickCb = BattleScene.Instance.OnCardClicked;

			// Check for randoms
			if (AbilityFeedbackHandler.HasRandomAbilities(BattleMng.Instance.CurrentBattle.Opponent))
			{
				cP.ForceBaseAbility();
			}

			// Animate
			AnimateCardInit(cP, true, cardIndex * 0.1f);

			cardIndex++;
		}
	}

	/// <summary>
	/// The card starts 300 units above (opponent) or below (player) its slot, with hover movement
	/// and rotation turned off during the slide. It starts at 0.5 s for the player or 0.9 s for the
	/// opponent, plus the stagger. For example, opponent slot 2 starts at 0.9 + 0.2 = 1.1 s, its
	/// sound plays 0.25 s later, and immortality info shows 1 s after the start.
	/// </summary>
	static void AnimateCardInit(CardPrefab cP, bool isOpponent, float delay)
	{
		cP.transform.localPosition = new Vector3(0f, isOpponent ? 300f : -300f, 0f);
		cP.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(false, true);
		cP.GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(false, true);

		LeanTween.delayedCall((isOpponent ? 0.9f : 0.5f) + delay, () =>
		{
			LeanTween.delayedCall(0.25f, () =>
			{
				SoundMng.Instance.PlaySFX("card_appear_arena_*");
			});

			// A small random tilt of up to 5 degrees plays once there and back, 0.2 s after the
			// slide begins.
			LeanTween.rotateLocal(cP.gameObject, new Vector3(0f, 0f, Random.Range(-5f, 5f)), 0.2f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong(1).setDelay(0.2f);
			LeanTween.moveLocal(cP.gameObject, Vector3.zero, 0.6f).setEase(CustomCurvesMng.Instance.CardSlide).setOnComplete(() =>
			{
				cP.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, true);
				cP.GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, true);
				// Position is set exactly to zero at the end, and hover is turned back on only
				// after the slide finishes.
				cP.transform.localPosition = Vector3.zero;
			});

			LeanTween.delayedCall(1f, () =>
			{
				// Show Immortality
				cP.ShowImmortalInfos();
			});
		});
	}

	/// <summary>
	/// First, a "leader" clan card has its ability blocked when its side holds more than one card
	/// of that clan. Then, for each side with random abilities, the first random card it finds
	/// reveals its fight ability with a bounce and a shake. That is followed by every other card on
	/// the same side.
	/// </summary>
	public static void CheckOnInitAbilities()
	{
		// Check Clan Leader
		foreach (CardPrefab cP in BattleScene.Instance.PlayerCards)
		{
			if (cP.Card.Clan != null && cP.Card.Clan.GetCodename().Equals("leader") && BattleMng.Instance.CurrentBattle.Player.HowManyOfClan(cP.Card.Clan) > 1)
			{
				FightFXsUI.Instance.BounceClanIcon(cP, 2f, 1.5f);
				cP.BlockAbility();
			}
		}

		foreach (CardPrefab cP in BattleScene.Instance.OpponentCards)
		{
			if (cP.Card.Clan != null && cP.Card.Clan.GetCodename().Equals("leader") && BattleMng.Instance.CurrentBattle.Opponent.HowManyOfClan(cP.Card.Clan) > 1)
			{
				FightFXsUI.Instance.BounceClanIcon(cP, 2f, 1.5f);
				cP.BlockAbility();
			}
		}

		// Randoms
		if (AbilityFeedbackHandler.HasRandomAbilities(BattleMng.Instance.CurrentBattle.Player))
		{
			foreach (CardPrefab cP in BattleScene.Instance.PlayerCards)
			{
				// The first card with RANDOM_ABILITIES starts the reveal. The break below stops
				// the search, so the sequence plays once per side even with several such cards.
				if (cP.CardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.RANDOM_ABILITIES)
				{
					cP.ForceFightAbility();
					LeanTween.moveLocalZ(cP.gameObject, -10f, 0.2f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
					{
						LeanTween.moveLocalZ(cP.gameObject, 0f, 0.1f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
						{
							BattleScene.Instance.ArenaLayout.GetComponentInParent<ShakeThis>().Shake(0.1f, 0.2f);

							// This runs after the trigger card rises for 0.2 s and drops for 0.1
							// s. Each non-random card then rises, plays the hazard effect,
							// switches to its fight ability 0.25 s later and drops back.
							foreach (CardPrefab cP2 in BattleScene.Instance.PlayerCards)
							{
								if (cP2.CardInBattle.Ability.AbilityData.SpecialAction != AbilitiesConfig.SPECIAL_ACTION.RANDOM_ABILITIES)
								{
									LeanTween.moveLocalZ(cP2.gameObject, -10f, 0.2f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
									{
										cP2.PlayHazardEffect();
										LeanTween.delayedCall(0.25f, () =>
										{
											cP2.ForceFightAbility();
											LeanTween.moveLocalZ(cP2.gameObject, 0f, 0.2f).setEase(LeanTweenType.easeInOutQuad);
										});
									});
								}
							}
						});
					});

					break;
				}
			}
		}

		// Same reveal for the opponent's cards.
		if (AbilityFeedbackHandler.HasRandomAbilities(BattleMng.Instance.CurrentBattle.Opponent))
		{
			foreach (CardPrefab cP in BattleScene.Instance.OpponentCards)
			{
				if (cP.CardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.RANDOM_ABILITIES)
				{
					cP.ForceFightAbility();
					LeanTween.moveLocalZ(cP.gameObject, -10f, 0.2f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
					{
						LeanTween.moveLocalZ(cP.gameObject, 0f, 0.1f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
						{
							BattleScene.Instance.ArenaLayout.GetComponentInParent<ShakeThis>().Shake(0.1f, 0.2f);

							foreach (CardPrefab cP2 in BattleScene.Instance.OpponentCards)
							{
								if (cP2.CardInBattle.Ability.AbilityData.SpecialAction != AbilitiesConfig.SPECIAL_ACTION.RANDOM_ABILITIES)
								{
									LeanTween.moveLocalZ(cP2.gameObject, -10f, 0.2f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
									{
										cP2.PlayHazardEffect();
										LeanTween.delayedCall(0.25f, () =>
										{
											cP2.ForceFightAbility();
											LeanTween.moveLocalZ(cP2.gameObject, 0f, 0.2f).setEase(LeanTweenType.easeInOutQuad);
										});
									});
								}
							}
						});
					});

					break;
				}
			}
		}
	}

	/// <summary>
	/// Starts the looping random music through the shared handle.
	/// </summary>
	public static void StartMusicSpawn()
	{
		Coroutines.SecureStart(MusicSpawn(), ref musicSpawnCr);
	}

	/// <summary>
	/// Stops the loop through the same handle.
	/// </summary>
	public static void StopMusicSpawn()
	{
		Coroutines.SecureStop(ref musicSpawnCr);
	}

	/// <summary>
	/// Each cycle waits a random 1 to 6 s, plays a random track, stops it 3 s before its end and
	/// pauses 5 s. For example, a 120 s track is stopped after 117 s, and a track of 3 s or less
	/// after 0 s. The loop ends when the scene is gone or disabled, but that is checked only at the
	/// start of each cycle.
	/// </summary>
	static System.Collections.IEnumerator MusicSpawn()
	{
		while (BattleScene.Instance != null && BattleScene.Instance.isActiveAndEnabled)
		{
			yield return new WaitForSeconds(Random.Range(1f, 6f));

			SoundMng.Instance.PlayMusic("rift_music_random_*", true, true);

			// The length is read right after PlayMusic.
			yield return new WaitForSeconds(SoundMng.Instance.GetMusicLength() > 3f ? SoundMng.Instance.GetMusicLength() - 3f : 0f);

			SoundMng.Instance.StopMusic(true);

			yield return new WaitForSeconds(5f);
		}
	}
}

/*
 * Maps rarity codes and card state codes to the rarity enum, display names and UI colours for
 * cards. STATES lists state codes from highest ("i") to lowest (""). GetStatesWithMin trims that
 * list from the low end. The colour helpers let the leader and oculus flags override the plain
 * rarity colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class RarityConfig : MonoBehaviour {
	public enum RARITIES {
		COMMON,
		UNCOMMON,
		RARE,
		COLLECTOR,
		LEGENDARY
	}

	/// <summary>
	/// Removal by value keeps this order in the lists GetStatesWithMin returns.
	/// </summary>
	public static List<string> STATES = new List<string>() { "i", "rp", "m3", "m2", "m1", "s", "p", "" };

	/// <summary>
	/// Works on a copy, so STATES itself is never changed. For example, "s" removes "" and "p",
	/// leaving i, rp, m3, m2, m1, s. "", "i", "rp" and any unknown code all return the full list.
	/// </summary>
	public static List<string> GetStatesWithMin(string minState) {
		List<string> states = new List<string>(STATES);
		switch (minState) {
			case "": return states ;
			case "p": 
				states.Remove("");
				return states ;
			case "s": 
				states.Remove("");
				states.Remove("p");
				return states ;
			case "m1": 
				states.Remove("");
				states.Remove("p");
				states.Remove("s");
				return states ;
			case "m2": 
				states.Remove("");
				states.Remove("p");
				states.Remove("s");
				states.Remove("m1");
				return states ;
			case "m3": 
				states.Remove("");
				states.Remove("p");
				states.Remove("s");
				states.Remove("m1");
				states.Remove("m2");
				return states ;
			default: return states ;
		}
	}

	public static string GetStateName(RARITIES rarity, string state, bool meteora, bool leader, bool oculus, bool noel, bool miss) {
		switch (state) {
			case "i" : return "Immortal legacy edition";
			case "rp" : return "Rampage";
			case "m3" : return "Wonder spectrum";
			case "m2" : return "Frost platinum";
			// Flags are checked in order and the first true one wins. For LEGENDARY, oculus is
			// skipped, so such a card gets "Arcade" unless noel or miss is set.
			case "m1" : 
				if (meteora) return "Andromeda";
				if (leader) return "KnightBlaze";
				if (oculus && rarity != RARITIES.LEGENDARY) return "Void";
				if (noel) return "Cold";
				if (miss) return "Glam";
				if (rarity == RARITIES.LEGENDARY) return "Arcade";
				return "Sapphire deep blue";
			case "p" : return rarity != RARITIES.COLLECTOR ? T._("Prismatic") : "Golden aura";
			case "s" : return rarity != RARITIES.COLLECTOR ? "Savage" : "Golden savage";
			default : return T._("Normal");
		}
	}

	/// <summary>
	/// Any unrecognised code, null included, falls back to COMMON.
	/// </summary>
	public static RARITIES ToRarity(string r) {
		switch (r) {
			case "c" : return RARITIES.COMMON ;
			case "u" : return RARITIES.UNCOMMON ;
			case "r" : return RARITIES.RARE ;
			case "cr" : return RARITIES.COLLECTOR ;
			case "l" : return RARITIES.LEGENDARY ;
			default : return RARITIES.COMMON ;
		}
	}

	/// <summary>
	/// Leader takes precedence over oculus, and both take precedence over rarity.
	/// </summary>
	public static Color GetRarityColorIncludeLeaderOculus(Card c) {
		if (c.IsLeader) return GetLeaderColor();
		if (c.IsOculus) return GetOculusColor();
		return GetRarityColor(c.Rarity);
	}

	public static Color GetRarityColor(RARITIES rarity) {
		switch (rarity) {
			case RARITIES.COMMON : return new Color(0.33f, 0.27f, 0.17f);
			case RARITIES.UNCOMMON : return new Color(0.29f, 0.32f, 0.36f);
			case RARITIES.RARE : return new Color(1.0f, 0.58f, 0.03f);
			case RARITIES.COLLECTOR : return new Color(0.94f, 0.88f, 0.19f);
			case RARITIES.LEGENDARY : return new Color(0.47f, 0.09f, 0.85f);
			// Only reached for values outside the five named rarities; it gives a colour with all
			// components zero.
			default : return new Color();
		}
	}

	public static Color GetLeaderColor() {
		return new Color(0.78f, 0.04f, 0.0f);
	}

	public static Color GetOculusColor() {
		return new Color(0.075f, 0.05f, 0.05f);
	}
}

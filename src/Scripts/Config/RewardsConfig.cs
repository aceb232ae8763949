/*
 * String constants identifying reward types, such as credits, XP kinds, emotes and card tiers.
 */
using UnityEngine;

public class RewardsConfig : MonoBehaviour {
	public const string TYPE_VALLENO = "valleno";
	public const string TYPE_CREDITS = "credits";
	public const string TYPE_CARD = "card";
	public const string TYPE_COMMON = "common";
	/// <summary>
	/// Value is "unco", not "uncommon"; strings must match exactly.
	/// </summary>
	public const string TYPE_UNCOMMON = "unco";
	public const string TYPE_RARE = "rare";
	public const string TYPE_LEADER = "leader";
	public const string TYPE_OCULUS = "oculus";
	public const string TYPE_COLLECTOR = "collector";
	public const string TYPE_MYTHIC = "mythic";
	public const string TYPE_LEGENDARY = "legendary";
	public const string TYPE_PLAYER_XP = "player_xp";
	public const string TYPE_CHARACTER_XP = "character_xp";
	public const string TYPE_RESERVE_XP = "reserve_xp";
	public const string TYPE_EMOTE = "emote";
	/// <summary>
	/// Each prismatic value is "prisma_" plus its base value, e.g. "unco" pairs with "prisma_unco".
	/// No prismatic form is defined for legendary, valleno, credits, XP or emote.
	/// </summary>
	public const string TYPE_PRISMATIC_MYTHIC = "prisma_mythic";
	public const string TYPE_PRISMATIC_COLLECTOR = "prisma_collector";
	public const string TYPE_PRISMATIC_OCULUS = "prisma_oculus";
	public const string TYPE_PRISMATIC_LEADER = "prisma_leader";
	public const string TYPE_PRISMATIC_RARE = "prisma_rare";
	public const string TYPE_PRISMATIC_UNCOMMON = "prisma_unco";
	public const string TYPE_PRISMATIC_COMMON = "prisma_common";
	public const string TYPE_PRISMATIC_CARD = "prisma_card";
}

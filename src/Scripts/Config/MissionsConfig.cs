/*
 * Mission-group ids, each picked once at type initialization from two values by
 * ServerConfig.IsDevBuild(), plus the ACTION enum.
 */
using UnityEngine;

public class MissionsConfig : MonoBehaviour {
	/// <summary>
	/// E.g. CLASSIC_DAILY is 10014 when IsDevBuild() is true and 64 otherwise, and the choice does
	/// not change afterwards.
	/// </summary>
	public static int CLASSIC_DAILY = ServerConfig.IsDevBuild() ? 10014 : 64;
	public static int CLASSIC_WEEKLY = ServerConfig.IsDevBuild() ? 1 : 65;
	public static int CLASSIC_PERMANENT = ServerConfig.IsDevBuild() ? 2 : 66;
	public static int SEASONAL_SHORT = ServerConfig.IsDevBuild() ? 12 : 67;
	public static int SEASONAL_AVERAGE = ServerConfig.IsDevBuild() ? 10 : 68;
	public static int SEASONAL_LONG = ServerConfig.IsDevBuild() ? 11 : 69;

	public enum ACTION {
		NONE,
		DAILY_BOX,
		BUY_MARKET,
		FINISH_MISSION,
		EVOLVE_CARD,
		PLAY_TUTORIAL,
		BUY_PACK,
		FIGHT_TRAINING,
		FIGHT_TOURNEY,
		FIGHT_EFC,
		FIGHT_SURVIVOR,
		FIGHT_DEATHMATCH,
		FIGHT_TERMINUS,
		FIGHT_RIFT,
		SELL_KATE
	}
}

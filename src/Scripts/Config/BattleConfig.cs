/// <summary>
/// Converts battle status between the enum and lowercase text in both directions. Text matching is
/// exact and case-sensitive. Any other text, or null, gives UNKNOWN, which converts back to
/// "unknown", so all five values round-trip.
/// </summary>
public class BattleConfig {
	public enum GAMESTATUS { UNKNOWN, TIMEOUT, PLAYING, LEFT, DONE };

	public static BattleConfig.GAMESTATUS GetGameStatusFromString(string gameStatus) {
		switch (gameStatus) {
			case "timeout": return GAMESTATUS.TIMEOUT ;
			case "playing": return GAMESTATUS.PLAYING ;
			case "left": return GAMESTATUS.LEFT ;
			case "done": return GAMESTATUS.DONE ;
			default: return GAMESTATUS.UNKNOWN ;
		}
	}

	public static string GetStringFromGameStatus(BattleConfig.GAMESTATUS gameStatus) {
		switch (gameStatus) {
			case GAMESTATUS.TIMEOUT: return "timeout";
			case GAMESTATUS.PLAYING: return "playing";
			case GAMESTATUS.LEFT: return "left";
			case GAMESTATUS.DONE: return "done";
			default: return "unknown";
		}
	}
}

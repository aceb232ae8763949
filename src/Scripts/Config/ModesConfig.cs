/// <summary>
/// Mode ids, daily-box ids and a league count, with lookups from an id to a display name, an EFC
/// league name or a long description.
/// </summary>
public class ModesConfig {
	/// <summary>
	/// These ids are fixed at type initialization from ServerConfig.IsDevBuild(); the first six
	/// give the same value either way, and the last three differ.
	/// </summary>
	public static int FREE_FIGHT = ServerConfig.IsDevBuild() ? 1 : 1;
	public static int TRAINING = ServerConfig.IsDevBuild() ? 2 : 2;
	public static int EFC = ServerConfig.IsDevBuild() ? 3 : 3;
	public static int SURVIVOR = ServerConfig.IsDevBuild() ? 4 : 4;
	public static int EVENTS = ServerConfig.IsDevBuild() ? 5 : 5;
	public static int TUTORIAL = ServerConfig.IsDevBuild() ? 6 : 6;
	public static int TOURNEY = ServerConfig.IsDevBuild() ? 13 : 10;
	public static int COLISEUM = ServerConfig.IsDevBuild() ? 14 : 12;
	public static int TEAM_DRAFT = ServerConfig.IsDevBuild() ? 22 : 20;

	/// <summary>
	/// These ids do not depend on the build.
	/// </summary>
	public static int RIFT = 99;
	public static int SLOT_MACHINE = 100;
	public static int WORKSHOP = 101;
	/// <summary>
	/// Matches the named leagues 1 to 6 in GetEFCLeagueName.
	/// </summary>
	public static int NB_LEAGUES = 6;

	/// <summary>
	/// Daily-box ids are a separate numbering from mode ids: DAILY_BOX_RIFT is 1 while FREE_FIGHT
	/// is also 1.
	/// </summary>
	public const int DAILY_BOX_RIFT = 1;
	public const int DAILY_BOX_FREE_FIGHT = 2;
	public const int DAILY_BOX_TOURNEY = 3;
	public const int DAILY_BOX_EFC = 4;
	public const int DAILY_BOX_SURVIVOR = 5;
	public const int DAILY_BOX_TRAINING = 6;
	public const int NB_DAILY_BOXES = 5;

	/// <summary>
	/// Checks ids in turn and returns the first match, so results follow the build. For example, 10
	/// gives "Tourney" outside dev builds but "Unknown" in a dev build, where TOURNEY is 13. Ids
	/// with no check here, such as SLOT_MACHINE or WORKSHOP, give "Unknown".
	/// </summary>
	public static string GetModeName(int modeID) {
		if (modeID == FREE_FIGHT) return "Free Fight";
		if (modeID == TRAINING) return "Training";
		if (modeID == EFC) return "EFC";
		if (modeID == SURVIVOR) return "Survivor";
		if (modeID == EVENTS) return "Events";
		// TUTORIAL is shown under the name Dojo.
		if (modeID == TUTORIAL) return "Dojo";
		if (modeID == TOURNEY) return "Tourney";
		if (modeID == COLISEUM) return "Coliseum";
		if (modeID == RIFT) return "The Rift";
		if (modeID == TEAM_DRAFT) return "Team Draft";
		return "Unknown";
	}

	public static string GetEFCLeagueName(int league) {
		// League 0 and any value outside 1 to 6, negatives included, give the "No rank" text from
		// T._. The six named leagues are returned as literal strings without going through T._.
		switch(league) {
			case 0 : return T._("No rank");
			case 1 : return "Dark corners";
			case 2 : return "Chocomuscle ring";
			case 3 : return "Danger zone";
			case 4 : return "EFC Tower";
			case 5 : return "Polit arena";
			case 6 : return "Z palace";
			default : return T._("No rank");
		}
	}

	/// <summary>
	/// Takes a long, so the int mode fields widen for comparison. Each known id returns its text
	/// passed through T._TAG. Descriptions use " / " to separate mode, type, deck rules and blurb,
	/// except RIFT, which uses paragraphs.
	/// </summary>
	public static string GetModeDescription(long id) {
		if (id == RIFT) return T._TAG("Go explore the infinite alleys of Clint City!\nEach station of this capricious metro will transport you to a different and unpredictable environment.\n\nYou will participate in 7-card battles against 7, choosing from 6 factions with their respective bonuses (Guardians, Urbans, Activists, Psychos, Supernaturals, Technophiles) and Leaders to boost your team: it's another way to play Urban Rivals without being too unfamiliar with the gameplay.\n\nYour goal, if you accept it, is to go as far as possible with what you have in your card collection, pushing back the enemies you will encounter at each station.\n\nYou can defeat them by upgrading during the fights, but don't forget to take rewards from time to time!");
		else if (id == TUTORIAL) return T._TAG("Dojo / Solo PVE / No deck required / In this tutorial mode, learn to play step by step by discovering all the game mechanics! A reward after each completed tutorial.");
		else if (id == TRAINING) return T._TAG("Training / Solo PVE / Free deck, 8+ cards / Advance your chill missions in peace against the Punchingbot AI and earn more XP to level up your characters!");
		else if (id == TOURNEY) return T._TAG("Tourney / Ranked PVP / 32* depending on the time, 8+ cards without duplicates, with a banlist / In this thrilling speedrun mode, play for an hour to amass as many points as possible. Points are earned by playing quickly, winning rounds, and having fewer stars than your opponent. The more risks you take, the more you'll win! Will you be fast enough? Ranking rewards at the end of each tournament + bi-monthly special missions.");
		else if (id == EFC) return T._TAG("EFC / Ranked PVP / 25*, 8 cards without duplicates, with a banlist / The most respected competition in Clint City. For two weeks, the best players compete in the most strategic format. The ELO points ranking is updated after every match. Will you reach the highest tier, the Z Palace, among the top 5% of players? Weekend and season-end rewards + bi-monthly special missions.");
		else if (id == SURVIVOR) return T._TAG("Survivor / Ranked PVP / Free deck, 10+ cards without duplicates / Ready to sweat? No room for error in Survivor, the mode where you need to achieve the longest winning streak possible, facing off against the best cards in the game. Losing or not playing for 12 hours resets your win counter to 0. How far can you go? Ranking rewards every day, every week, and every month + bi-monthly special missions.");
		else if (id == FREE_FIGHT) return T._TAG("Free Fight / PVP / Free deck, 8+ cards without duplicates / Beware, in Free Fight, anything goes! Face off against other players in bloody battles and win matches to advance your match and KO missions!");
		else if (id == EVENTS) return T._TAG("Event / Custom PVP / Variable format / Discover the events created by the community! Leagues, championships, narrative events... There's something for everyone, with varied rewards and formats.");
		// COLISEUM, TEAM_DRAFT, SLOT_MACHINE, WORKSHOP and any unknown id fall through to the
		// empty string.
		return "";
	}
}

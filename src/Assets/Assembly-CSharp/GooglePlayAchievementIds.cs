/// <summary>
/// Holds string constants that name achievement ids for other code to reference. Each value is
/// "ACHIEVEMENT_ID_" followed by the field name's part after "achievement_", in upper case; for
/// example, achievement_win_10_rounds holds "ACHIEVEMENT_ID_WIN_10_ROUNDS". There is no other state
/// and no logic. Because the fields are const, their values are copied into any code that uses them
/// at compile time, so changing a value requires recompiling that code.
/// </summary>
public static class GooglePlayAchievementIds
{
	public const string achievement_collectors = "ACHIEVEMENT_ID_COLLECTORS";

	public const string achievement_mazrket2 = "ACHIEVEMENT_ID_MAZRKET2";

	public const string achievement_guidl = "ACHIEVEMENT_ID_GUIDL";

	public const string achievement_win_10_rounds = "ACHIEVEMENT_ID_WIN_10_ROUNDS";

	public const string achievement_tmpdeck = "ACHIEVEMENT_ID_TMPDECK";

	public const string achievement_duelliste_confirm = "ACHIEVEMENT_ID_DUELLISTE_CONFIRM";

	public const string achievement_tmp = "ACHIEVEMENT_ID_TMP";

	public const string achievement_tv = "ACHIEVEMENT_ID_TV";

	public const string achievement_tmpt = "ACHIEVEMENT_ID_TMPT";

	public const string achievement_ami = "ACHIEVEMENT_ID_AMI";

	public const string achievement_tiwi = "ACHIEVEMENT_ID_TIWI";

	public const string achievement_20 = "ACHIEVEMENT_ID_20";

	public const string achievement_30 = "ACHIEVEMENT_ID_30";

	public const string achievement_10 = "ACHIEVEMENT_ID_10";

	public const string achievement_open_daily_box = "ACHIEVEMENT_ID_OPEN_DAILY_BOX";

	public const string achievement_market = "ACHIEVEMENT_ID_MARKET";

	public const string achievement_elo = "ACHIEVEMENT_ID_ELO";

	public const string achievement_sans_merci = "ACHIEVEMENT_ID_SANS_MERCI";
}

/// <summary>
/// Integer codes for perk kinds, numbered 1 to 9; evolution and power-up each come in a fixed and a
/// random variant.
/// </summary>
public class PerksConfig {
	public const int PERK_REWARD = 1;
	public const int PERK_EVO = 2;
	public const int PERK_EVO_RANDOM = 3;
	public const int PERK_POWER_UP = 4;
	public const int PERK_POWER_UP_RANDOM = 5;
	public const int PERK_LIVES_UP = 6;
	public const int PERK_LIVES_DOWN = 7;
	public const int PERK_MAX_LIVES_UP = 8;
	public const int PERK_SHIELD_UP = 9;
}

/// <summary>
/// String constants naming the Start, Login, Home, Fight and Rift scenes.
/// </summary>
public class ScenesConfig
{
	public const string SCENE_START = "Start";

	public const string SCENE_LOGIN = "Login";

	public const string SCENE_HOME = "Home";

	public const string SCENE_FIGHT = "Fight";

	public const string SCENE_RIFT = "Rift";
}

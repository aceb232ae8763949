/// <summary>
/// Holds only an enum of four error categories.
/// </summary>
public class ErrorsConfig {
	public enum ERRORTYPE { COMMON, OAUTH, CLIENT, MAINTENANCE };
}

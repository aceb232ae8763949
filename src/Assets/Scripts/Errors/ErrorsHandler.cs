using UnityEngine;
using UnityEngine.Networking;

public class ErrorsHandler
{
	//Receive und HTTP error from the API
	public static void HandleHTTPError(long httpErrorCode)
	{
		// Only 401 is acted on, by logging out. Other HTTP codes are ignored here.
		if (httpErrorCode == 401)
		{
			ServerMng.Instance.Logout();
		}
	}

	//Handle different actions to take depending on the API errors
	public static void HandleAPIErrors(Error error)
	{
		// API error ID 1 forces a logout, and every other ID is ignored.
		if (error.ID == 1)
		{
			ServerMng.Instance.Logout();
		}
	}
}

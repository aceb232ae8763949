using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// OAuth token parser is used to extract access_token that is returned from Steam, Facebook, Twitter, Google, etc.
/// and send it to the server for authorization.
/// </summary>
public class OAuthTokenParser : MonoBehaviour
{
	private Dictionary<string, string> parameters = new Dictionary<string,string>();

	/// <summary>
	/// Determines whether the parser contains the specified key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns><c>true</c> if the specified key contains key; otherwise, <c>false</c>.</returns>
	public bool HasKey(string key)
	{
		return parameters.ContainsKey(key);
	}

	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns>The value corresponding to the key.</returns>
	public string GetValue(string key)
	{
		return parameters[key];
	}

	/// <summary>
	/// Sets the token to parse and extract parameters from.
	/// </summary>
	/// <param name="token">The token.</param>
	public void SetTokenToParse (string token)
	{
		//Parse token
		char[] delim = {'?', '&'};
		// Splitting on both '?' and '&' makes the part before '?' a key too:
		// "cb?access_token=abc&x" gives cb="", access_token="abc", x="".
		string[] flags = token.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
		
		char[] delim2 = { '=' };
		for (int i = 0; i < flags.Length; i++)
		{
			string[] val = flags[i].Split(delim2);
			// Anything after a second '=' is dropped: "a=b=c" gives a="b".
			if (val.Length >= 2)
			{
				// Parameters are never cleared, so a key seen twice, in one token or across calls,
				// throws ArgumentException.
				parameters.Add(UnityWebRequest.UnEscapeURL(val[0]), UnityWebRequest.UnEscapeURL(val[1]));
			}
			else if (val.Length == 1)
			{
				parameters.Add(UnityWebRequest.UnEscapeURL(val[0]), "");
			}
		}
		//Parse end			
	}
}

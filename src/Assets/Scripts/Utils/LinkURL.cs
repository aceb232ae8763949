/*
 * Opens URLs and builds the login query string for web links.
 */
using UnityEngine;

public class LinkURL : MonoBehaviour
{
    public static void OpenURL(string url, bool nativeBrowser = false)
    {
        Application.OpenURL(url);
    }

    public static string GetWebLoginParams()
    {
        string paramsStr = "";

        if (PlayerMng.Instance.IsConnected)
        {
            // The parameters are added only while the player is connected; otherwise the result is
            // empty. This version starts with "?" to begin a query, while GetWebLoginParamsAppend
            // starts with "&" to extend one.
            paramsStr += "?consumer_key=" + ServerConfig.CONSUMER_KEY + "&oauth_token=" + SaveHandler.GetValue<string>("ACCESS_TOKEN", null);
        }

        return paramsStr;
    }

    public static string GetWebLoginParamsAppend()
    {
        string paramsStr = "";

        if (PlayerMng.Instance.IsConnected)
        {
            paramsStr += "&consumer_key=" + ServerConfig.CONSUMER_KEY + "&oauth_token=" + SaveHandler.GetValue<string>("ACCESS_TOKEN", null);
        }

        return paramsStr;
    }
}

/*
 * Signs requests with OAuth 1.0 HMAC-SHA1 and builds the matching oauth header parameters. One
 * dictionary of oauth_ entries is shared by every step: the token methods add or remove entries,
 * BuildOAuthParams refreshes the nonce and timestamp in it, and both signature-base builders join
 * its entries in enumeration order. Calling BuildOAuthParams before signing a request makes the
 * header and the signature use the same nonce and timestamp. The signing key joins the consumer
 * secret with the current token secret.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class ClassicOAuth
{
    string oauthConsumerKey;
    string oauthConsumerSecret;
    string oauthToken;
    string oauthTokenSecret;
    string oauthNonce;
    string oauthTimeStamp;
    const string oauthMethod = "HMAC-SHA1";
    const string oauthVersion = "1.0";
    Dictionary<string, string> urlParamsDictionary;

    public string OAuthToken { get { return oauthToken; } }

    public ClassicOAuth(string consumerKey, string consumerSecret)
    {
        this.oauthConsumerKey = consumerKey;
        this.oauthConsumerSecret = consumerSecret;
        this.oauthNonce = GetNonce();
        this.oauthTimeStamp = GetTimestamp();
        this.GenerateBaseParams();
    }

    public string GenerateRequestSignature(string url, string HTTP_Method, Dictionary<string, string> moreParams, bool doubleEncoding = false)
    {
        string pSignatureBase = GenerateSignatureBase(url, HTTP_Method, moreParams);
        return this.GenerateSignature(pSignatureBase);
    }

    public string GenerateUrbanSignature(string url, string HTTP_Method, string moreParams)
    {
        string pSignatureBase = GenerateUrbanSignatureBase(url, HTTP_Method, moreParams);
        return this.GenerateSignature(pSignatureBase);
    }

    string GetNonce()
    {
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Whole seconds since the Unix epoch. The fraction is cut at the first '.', so 1700000000.42
    /// gives "1700000000"; a comma separator is first turned into '.'.
    /// </summary>
    string GetTimestamp()
    {
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        string timeString = ts.TotalSeconds.ToString();
        timeString = timeString.Replace(',', '.');
        timeString = timeString.Substring(0, timeString.IndexOf("."));
        return timeString;
    }

    /// <summary>
    /// The realm is stored unescaped and is left out of both signature bases, but it is still
    /// written into the header by BuildOAuthParams.
    /// </summary>
    void GenerateBaseParams()
    {
        this.urlParamsDictionary = new Dictionary<string, string>(){
              { Uri.EscapeDataString("oauth_realm"),  ServerConfig.CLASSIC_API_URL},
              { Uri.EscapeDataString("oauth_consumer_key"),  Uri.EscapeDataString(this.oauthConsumerKey)},
              { Uri.EscapeDataString("oauth_nonce"),  Uri.EscapeDataString(this.oauthNonce) },
              { Uri.EscapeDataString("oauth_signature_method"),  Uri.EscapeDataString(oauthMethod) },
              { Uri.EscapeDataString("oauth_timestamp"),  Uri.EscapeDataString(this.oauthTimeStamp) },
              { Uri.EscapeDataString("oauth_version"),  Uri.EscapeDataString(oauthVersion) }
            };
    }

    /// <summary>
    /// The token is also saved through SaveHandler. The base string and header are built in
    /// enumeration order, so oauth_version is removed and re-added after the token keys to keep it
    /// after them.
    /// </summary>
    public void AddRequestToken(string t, string ts)
    {
        oauthToken = t;
        oauthTokenSecret = ts;
        SaveHandler.SetValue("REQUEST_TOKEN", oauthToken);
        SaveHandler.SetValue("REQUEST_TOKEN_SECRET", oauthTokenSecret);
        urlParamsDictionary.Remove("oauth_version");
        urlParamsDictionary["oauth_token"] = t;
        urlParamsDictionary["oauth_token_secret"] = ts;
        urlParamsDictionary["oauth_version"] = oauthVersion;
    }

    /// <summary>
    /// Same as AddRequestToken except for the SaveHandler keys the token is saved under.
    /// </summary>
    public void AddAccessToken(string t, string ts)
    {
        oauthToken = t;
        oauthTokenSecret = ts;
        SaveHandler.SetValue("ACCESS_TOKEN", oauthToken);
        SaveHandler.SetValue("ACCESS_TOKEN_SECRET", oauthTokenSecret);
        urlParamsDictionary.Remove("oauth_version");
        urlParamsDictionary["oauth_token"] = t;
        urlParamsDictionary["oauth_token_secret"] = ts;
        urlParamsDictionary["oauth_version"] = oauthVersion;
    }

    /// <summary>
    /// Tokens become empty strings rather than null, so GenerateSignature still takes its first
    /// branch and the key ends in "&amp;" with nothing after it.
    /// </summary>
    public void RemoveTokens()
    {
        oauthToken = "";
        oauthTokenSecret = "";
        urlParamsDictionary.Remove("oauth_version");
        urlParamsDictionary.Remove("oauth_token");
        urlParamsDictionary.Remove("oauth_token_secret");
        urlParamsDictionary["oauth_version"] = oauthVersion;
    }

    /// <summary>
    /// Each call replaces the nonce and timestamp, so a signature made afterwards matches this
    /// header. The output is key="value" pairs, each followed by a comma, including the last.
    /// </summary>
    public string BuildOAuthParams()
    {
        string oauthParams = "";
        this.oauthNonce = GetNonce();
        this.oauthTimeStamp = GetTimestamp();
        urlParamsDictionary[Uri.EscapeDataString("oauth_nonce")] = Uri.EscapeDataString(this.oauthNonce);
        urlParamsDictionary[Uri.EscapeDataString("oauth_timestamp")] = Uri.EscapeDataString(this.oauthTimeStamp);
        foreach (KeyValuePair<string, string> pair in urlParamsDictionary)
        {
            oauthParams += pair.Key + "=\"" + pair.Value + "\",";
        }
        return oauthParams;
    }

    /// <summary>
    /// moreParams must not be null; its pairs are joined as given, with no escaping of their own,
    /// before the whole joined string is escaped once.
    /// </summary>
    string GenerateSignatureBase(string url, string HTTP_Method, Dictionary<string, string> moreParams)
    {
        string pSignatureBase = string.Empty;
        int numberOfParams = urlParamsDictionary.Keys.Count;
        int numberOfMoreParams = moreParams.Keys.Count;
        int cont = 0;

        // cont also counts the skipped realm, so no "&" follows the last entry. With realm, a and
        // b: realm makes cont 1, a makes 2 and gets "&", b makes 3 and gets none, giving
        // "a=1&b=2".
        foreach (KeyValuePair<string, string> pair in urlParamsDictionary)
        {
            if (pair.Key.Equals("oauth_realm"))
            {
                cont++;
                continue;
            }
            pSignatureBase += pair.Key + "=" + pair.Value;

            if (++cont != numberOfParams)
            {
                pSignatureBase += "&";
            }
        }

        if (numberOfMoreParams > 0) { pSignatureBase += "&"; }
        cont = 0;

        foreach (KeyValuePair<string, string> pair in moreParams)
        {
            pSignatureBase += pair.Key + "=" + pair.Value;

            if (++cont != numberOfMoreParams)
            {
                pSignatureBase += "&";
            }
        }

        return HTTP_Method.ToUpper() + "&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(pSignatureBase);
    }

    /// <summary>
    /// The whole request body becomes the value of a single "request" parameter, escaped by
    /// AcuteUtils.EscapeDataLongString.
    /// </summary>
    string GenerateUrbanSignatureBase(string url, string HTTP_Method, string moreParams)
    {
        string pSignatureBase = string.Empty;
        string pSignatureBaseString = string.Empty;
        int numberOfParams = urlParamsDictionary.Keys.Count;
        int cont = 0;

        foreach (KeyValuePair<string, string> pair in urlParamsDictionary)
        {
            if (pair.Key.Equals("oauth_realm"))
            {
                cont++;
                continue;
            }
            pSignatureBase += pair.Key + "=" + pair.Value;
            if (++cont != numberOfParams)
            {
                pSignatureBase += "&";
            }
        }

        pSignatureBase += "&";
        pSignatureBaseString = AcuteUtils.EscapeDataLongString(moreParams);

        // The joined parameters are escaped by the same helper here instead of
        // Uri.EscapeDataString.
        return HTTP_Method.ToUpper() + "&" + Uri.EscapeDataString(url) + "&" + AcuteUtils.EscapeDataLongString(pSignatureBase + "request=" + pSignatureBaseString);
    }

    /// <summary>
    /// Key is escapedConsumerSecret&amp;escapedTokenSecret. With secret "abc" and no token secret
    /// set, the key is "abc&amp;".
    /// </summary>
    string GenerateSignature(string signatureBase)
    {
        string consumerSecret = "";
        if (oauthToken != null && oauthTokenSecret != null)
        {
            consumerSecret = Uri.EscapeDataString(oauthConsumerSecret) + "&" + Uri.EscapeDataString(oauthTokenSecret);
        }
        else
        {
            consumerSecret = Uri.EscapeDataString(oauthConsumerSecret) + "&";
        }

        HMACSHA1 hmacsha1 = new HMACSHA1(new ASCIIEncoding().GetBytes(consumerSecret));
        // The Base64 digest only has "+" percent-encoded; "/" and "=" are left as they are.
        return Convert.ToBase64String(hmacsha1.ComputeHash(new ASCIIEncoding().GetBytes(signatureBase))).Replace("+", "%2B");
    }
}

/*
 * Describes one call to the main API: the dotted name sent as 'call' and used to find its reply
 * entry, its parameters, optional success and failure callbacks, and whether the batch may be
 * OAuth-signed.
 */
using System;
using System.Collections.Generic;

public class APICall
{
    private string apiURLRaw;
    private string apiURL;
    private Dictionary<string, object> parameters;
    private Action<Data, ErrorsData> successCallback;
    private Action<string> failedCallback;
    private bool removeAPIFromURL;
    private bool useOauth;
    public bool UseOauth { get { return useOauth; } }
    public string ApiURLRaw
    {
        get
        {
            return apiURLRaw;
        }
    }

    public string ApiURL
    {
        get
        {
            if (removeAPIFromURL)
            {
                return apiURL.Replace("//api.", "//www.");
            }
            return apiURL;
        }
    }

    public Dictionary<string, object> Parameters
    {
        get
        {
            return parameters;
        }
    }

    public Action<Data, ErrorsData> SuccessCallback
    {
        get
        {
            return successCallback;
        }
    }

    public Action<string> FailedCallback
    {
        get
        {
            return failedCallback;
        }
    }

    public APICall(string api, Dictionary<string, object> parms, Action<Data, ErrorsData> success = null, Action<string> fail = null, bool noAPIInURL = false, bool useOauth = true)
    {
        this.apiURLRaw = api;
        // The dotted name maps to a PHP path: 'user.get' becomes API_URL + 'user/get.php'. Null
        // parameters become an empty dictionary.
        this.apiURL = ServerConfig.API_URL + api.Replace(".", "/") + ".php";
        this.parameters = parms == null ? (new Dictionary<string, object>()) : parms;
        this.successCallback = success;
        this.failedCallback = fail;
        this.removeAPIFromURL = noAPIInURL;
        this.useOauth = useOauth;
    }
}

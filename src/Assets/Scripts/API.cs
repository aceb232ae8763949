/*
 * Queues batches of calls to the main server API and sends them one batch at a time as a single
 * form POST, then routes each reply back to each call's callbacks. DoApiRequest and
 * DoSingleApiCall put an APIRequest into a static queue keyed by increasing IDs and start
 * processing if nothing is running. ProcessNextApiRequest takes the lowest ID and runs
 * UrbanApiCalling as a coroutine, which calls ProcessNextApiRequest again once its response
 * arrives, so the queue drains itself. The queue and the isProcessingRequests flag are the shared
 * state. The file also holds a JSON GET helper, a token-signed form POST helper and a browser
 * login opener.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Linq;

public class API
{

    #region APICALLS

    /// <summary>
    /// Do a list of API calls to the version 2 of the API
    /// </summary>
    /// <param name="request">An APIRequest object containing a list of APICalls to make</param>
    /// <returns>The ID of the request, you can cancel the API request with this ID if needed</returns>
    public static long DoApiRequest(APIRequest request)
    {
        // IDs only grow, so the sorted queue keeps arrival order. The ID is both the queue key and
        // the handle for CancelAPIRequest.
        apiRequestsQueue.Add(nextAPIRequestID, request);
        long usedID = nextAPIRequestID;
        nextAPIRequestID++;

        // While a batch is in flight the flag stays true, so a new request only waits. The running
        // coroutine starts the next one when its own response arrives.
        if (!isProcessingRequests)
            API.ProcessNextApiRequest();

        return usedID;

    }


    /// <summary>
    /// Execute a single API call to the version 2 of the API
    /// </summary>
    /// <param name="apiCall">An API call you want to make</param>
    /// <returns></returns>
    public static long DoSingleApiCall(APICall apiCall)
    {
        apiRequestsQueue.Add(nextAPIRequestID, new APIRequest().AddAPICall(apiCall));
        long usedID = nextAPIRequestID;
        nextAPIRequestID++;

        if (!isProcessingRequests)
            API.ProcessNextApiRequest();

        return usedID;
    }


    /// <summary>
    /// Cancel an API request
    /// </summary>
    /// <param name="apiRequestID">ID of the API request to cancel (returned by DoApiRequest</param>
    public static void CancelAPIRequest(long apiRequestID)
    {

        // Cancelling works only while the request is still queued. Once ProcessNextApiRequest has
        // taken it, the ID is gone and this does nothing, so its calls and callbacks still run.
        // Unknown IDs are ignored.
        if( apiRequestsQueue.ContainsKey(apiRequestID) )
        {
            apiRequestsQueue.Remove(apiRequestID);
        }
    }


    public static void ProcessNextApiRequest()
    {
        if (apiRequestsQueue.Count < 1)
        {
            isProcessingRequests = false;
            return;
        }

        isProcessingRequests = true;
        // First() on the SortedDictionary is the lowest ID, the oldest request still waiting. It
        // is removed before its coroutine starts.
        APIRequest nextRequest = apiRequestsQueue.First().Value;
        apiRequestsQueue.Remove(apiRequestsQueue.First().Key);
        Coroutines.FreeStart(UrbanApiCalling(nextRequest));
    }

    public static IEnumerator UrbanApiCalling(APIRequest apiRequest)
    {
        // Each call becomes {call: raw name, params: parameters}, and the list is serialized into
        // the single form field 'requests', e.g. [{"call":"user.get","params":{"id":5}}].
        List<object> requestList = new List<object>();
        foreach (APICall apiCall in apiRequest.ApiCalls)
        {
            Dictionary<string, object> apiJson = new Dictionary<string, object>();
            apiJson.Add("call", apiCall.ApiURLRaw);
            apiJson.Add("params", apiCall.Parameters);
            requestList.Add(apiJson);
        }

        WWWForm form = new WWWForm();
        form.AddField("requests", Json.Serialize(requestList));
        using (UnityWebRequest request = UnityWebRequest.Post(ServerConfig.API_URL, form))
        {

            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            request.SetRequestHeader("X-HTTP-Method-Override", "POST");
            // The batch is signed only when every call allows OAuth, so one call built with
            // useOauth false sends the whole batch unsigned. The signature covers the same
            // serialized list as the form field.
            if (apiRequest.ApiCalls.TrueForAll(c => c.UseOauth))
                request.SetRequestHeader("Authorization", ServerMng.Instance.GetOAuth().BuildOAuthParams() + "oauth_signature=\"" + ServerMng.Instance.GetOAuth().GenerateUrbanSignature(ServerConfig.API_URL, "POST", Json.Serialize(requestList)) + "\"");
            request.SetRequestHeader("Accept-Language", TranslationMng.Instance.GetCurrentLocaleHeader());
            request.timeout = 20; // if problem, more info : https://docs.unity3d.com/ScriptReference/Networking.UnityWebRequest-timeout.html
            
            yield return request.SendWebRequest();
            ProcessNextApiRequest();
            // Sends a first request that moves on the next request instantly without waiting the results, moving this at the end of the request will block the queue until the action is made

            if (request.result != UnityWebRequest.Result.Success)
            {
                // A transfer that did not succeed shows one popup for the whole batch. Every
                // call's FailedCallback then gets '<error>#<code>', and a callback that throws is
                // only logged.
                GenericPopupView.Instance.Show(T._("Error"), T._("Connection error, please check your internet connection and try again"));
                foreach (APICall apiCall in apiRequest.ApiCalls)
                {
                    UnityEngine.Debug.Log("Error " + request.responseCode + " on API call " + apiCall.ApiURLRaw);
                    if (apiCall.FailedCallback != null)
                    {
                        try
                        {
                            apiCall.FailedCallback(request.error + "#" + request.responseCode);
                        } catch {
                            UnityEngine.Debug.Log("Failed to execute callback of " + apiCall.ApiURLRaw);
                        }
                    }
                }
            }
            else
            {
                // Reached only on Success, so error text here is treated as an HTTP error. Failed
                // callbacks run, then the shared HTTP error handler, then the completion callback
                // and an early exit, with the using block still disposing the request.
                if (request.error != null && !request.error.Equals(""))
                {
                    foreach (APICall apiCall in apiRequest.ApiCalls)
                    {
                        UnityEngine.Debug.Log("Error " + request.responseCode + " on API call " + apiCall.ApiURLRaw);
                        if (apiCall.FailedCallback != null)
                        {
                            try
                            {
                                apiCall.FailedCallback(request.error + "#" + request.responseCode);
                            } catch {
                                UnityEngine.Debug.Log("Failed to execute callback of " + apiCall.ApiURLRaw);
                            }
                        }
                    }
                    ErrorsHandler.HandleHTTPError(request.responseCode);
                    if (apiRequest.CompletedCallback != null)
                        apiRequest.CompletedCallback();
                    yield break;
                }
                else
                {
                    string response = request.downloadHandler.text;
                    Dictionary<string, object> responceJson;

                    // Non-JSON replies are read as form-encoded pairs: 'a=1&b=2' becomes {a: '1',
                    // b: '2'}. Chunks without '=' are dropped, and 'k=x=y' keeps only 'x'.
                    if (Json.IsJson(response))
                    {
                        responceJson = Json.Deserialize(response) as Dictionary<string, object> ?? null;
                    } 
                    else
                    {
                        responceJson = new Dictionary<string, object>();
                        foreach (string chunk in response.Split('&'))
                        {
                            string[] pair = chunk.Split('=');
                            if (pair.Length > 1)
                                responceJson[pair[0]] = pair[1];
                        }
                    }
                    // A top-level 'error' goes to the shared API error handler, yet each call's
                    // callbacks below still run.
                    if (responceJson.ContainsKey("error"))
                    {
                        ErrorsHandler.HandleAPIErrors(new Error(new Data(responceJson["error"])));
                    }

                    foreach (APICall apiCall in apiRequest.ApiCalls)
                    {
                        Dictionary<string, object> responceApiJson = new Dictionary<string, object>();
                        // Batch replies are keyed by each call's raw name. When that key is
                        // missing the whole reply is used instead, and an entry that is not an
                        // object becomes an empty dictionary.
                        if (responceJson.ContainsKey(apiCall.ApiURLRaw))
                        {
                            responceApiJson = responceJson[apiCall.ApiURLRaw] as Dictionary<string, object>;
                        } 
                        else
                        {
                            responceApiJson = responceJson;
                        }

                        if (responceApiJson == null)
                        {
                            responceApiJson = new Dictionary<string, object>();
                        }
                        
                        // The success callback always gets a Data, which is empty when there is no
                        // 'data' key. It gets an ErrorsData only when an 'errors' entry is
                        // present, otherwise null. Exceptions are logged so the rest of the batch
                        // still runs.
                        if (apiCall.SuccessCallback != null)
                        {
                            Data data = null;
                            ErrorsData errors = null;

                            if (responceApiJson.ContainsKey("data"))
                            {
                                data = new Data(responceApiJson["data"] as Dictionary<string, object>);
                            } else
                            {
                                data = new Data(new Dictionary<string, object>());
                            }

                            if (responceApiJson.ContainsKey("errors"))
                            {
                                errors = new ErrorsData(responceApiJson["errors"] as List<object>);
                            }

                            try
                            {
                                apiCall.SuccessCallback(data, errors);
                            } 
                            catch
                            {
                                UnityEngine.Debug.Log("Failed to execute callback of " + apiCall.ApiURLRaw);
                            }
                            
                        }
                    }
                }
            }

            request.Dispose();
            // The completion callback runs once, after all per-call callbacks, on both the
            // failed-transfer path and the parsed path.
            if (apiRequest.CompletedCallback != null)
                apiRequest.CompletedCallback();
        }
    }

    #endregion
    // INTERNAL VARIABLES ------------------
    private static SortedDictionary<long, APIRequest> apiRequestsQueue = new SortedDictionary<long, APIRequest>();
    private static bool isProcessingRequests = false;
    private static long nextAPIRequestID = 1;
    // -------------------------------------








    #region WEB PAGES QUERY

    /// <summary>
    /// Query a web page URL and execute the callback function after
    /// </summary>
    /// <param name="url">URL to query</param>
    /// <param name="onWebPageQueried">callback function to execute, containing the web page source result as a string dictionnary (built with json file)</param>
    public static void QueryWebPage(string url, Action<Dictionary<string, object>> onWebPageQueried)
    {
        Coroutines.FreeStart(QueryingWebPage(url, onWebPageQueried));
    }

    private static IEnumerator QueryingWebPage(string url, Action<Dictionary<string, object>> onWebPageQueried)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            // On error only a log line is written and the callback never fires. On success the
            // body is parsed as JSON and cast with 'as', which gives null when the top level is
            // not an object.
            if (!String.IsNullOrEmpty(request.error))
            {
                Debug.Log("Can't connect to server, check your internet access and your firewall.\n Error code : " + request.error);
            }
            else
                if (onWebPageQueried != null)
                onWebPageQueried(Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>);
        }
    }

    #endregion

    #region CUSTOM HTTP METHODS

    /// <summary>
    /// Execute an HTTP POST query with specified headers and values
    /// </summary>
    /// <param name="url">URL to query</param>
    /// <param name="consumerKey">Consumer key</param>
    /// <param name="consumerSecret">Consumer secret</param>
    /// <param name="token">Token</param>
    /// <param name="tokenSecret">Token secret</param>
    /// <param name="parameters">HTTP headers to send</param>
    /// <param name="callback">callback function to execute, containing the HTTP response object</param>
    /// <returns></returns>
    public static IEnumerator DoWebRequestWithParameters(string url, string consumerKey, string consumerSecret, string token, string tokenSecret, Dictionary<string, string> parameters, Action<UnityWebRequest> callback)
    {
        // A coroutine the caller must start itself. With a null token nothing is sent and the
        // callback is not called.
        if (token != null)
        {
            UnityWebRequest response = WebRequestWithParameters(url, consumerKey, consumerSecret, token, tokenSecret, parameters);

            // Wait response
            yield return response.SendWebRequest();

            if (callback != null)
                callback(response);

            // The request is disposed right after the callback returns, so the callback must read
            // the response before returning.
            response.Dispose();
        }
    }

    private static UnityWebRequest WebRequestWithParameters(string url, string consumerKey, string consumerSecret, string token, string tokenSecret, Dictionary<string, string> parameters)
    {
        WWWForm form = new WWWForm();

        // The form is filled before GetHeaderWithToken adds the token entries to this same
        // dictionary, so those entries go into the signature but not into the POST body.
        foreach (string parameterName in parameters.Keys)
            form.AddField(parameterName, parameters[parameterName]);

        UnityWebRequest webRequest = UnityWebRequest.Post(url, form);
        webRequest.SetRequestHeader("Authorization", GetHeaderWithToken("POST", url, consumerKey, consumerSecret, token, tokenSecret, parameters));
        webRequest.SetRequestHeader("Accept-Language", TranslationMng.Instance.GetCurrentLocaleHeader());
        return webRequest;
    }

    private static string GetHeaderWithToken(string httpRequestType, string apiURL, string consumerKey, string consumerSecret, string token, string tokenSecret, Dictionary<string, string> parameters)
    {
        // ServerMng.Instance.Logout() is called and an empty string becomes the Authorization
        // value.
        if (token == null || token == null || tokenSecret == null)
        {
            ServerMng.Instance.Logout();
            return ("");
        }

        // Add changes the caller's dictionary and throws if these keys are already there, so one
        // parameters dictionary serves one signed request only.
        parameters.Add("oauth_token", token);
        parameters.Add("oauth_token_secret", tokenSecret);

        return ServerMng.Instance.GetOAuth().GenerateRequestSignature(apiURL, httpRequestType, parameters);
    }

    public static void OpenLoginURL(string token)
    {
        // The payload is JSON with the consumer key and token, Base64-encoded into the 'auth'
        // query parameter. Development builds open a separate fixed host, and other builds open
        // API_URL plus 'weblogin/'.
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("consumer_key", ServerConfig.CONSUMER_KEY);
        parameters.Add("token_key", token);
        string encodedparameters = TextUtils.Base64Encode(Json.Serialize(parameters));
        LinkURL.OpenURL(ServerConfig.IsDevBuild() ? "https://dev.game.example/api/private/weblogin/?auth=" + encodedparameters : ServerConfig.API_URL + "weblogin/?auth=" + encodedparameters, false);
    }

    #endregion
}

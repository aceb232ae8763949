/*
 * Sends batches of calls to the classic API one at a time, like API but with a plain
 * first-in-first-out list, no request IDs and no cancelling. DoApiRequest or DoSingleApiCall
 * append a request and start processing when idle. ProcessNextClassicAPIRequest pops the head and
 * runs UrbanClassicAPICalling, which calls it again as soon as its response arrives. Every batch
 * is signed with the classic OAuth object, and each reply's 'context' and 'items' entries become
 * the Data and ErrorsData given to each call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

public class ClassicAPI
{
    /// <summary>
    /// Index 0 is the next request to send, so requests go out in the order they were added.
    /// </summary>
    private static List<ClassicAPIRequest> ClassicAPIRequestsQueue = new List<ClassicAPIRequest>();
    private static bool isProcessingRequests = false;

    #region APICALLS

    public static void DoApiRequest(ClassicAPIRequest request)
    {

        ClassicAPIRequestsQueue.Add(request);
        // While a batch is in flight this only queues it. The running coroutine starts the next
        // one when its response comes back.
        if (!isProcessingRequests)
            ClassicAPI.ProcessNextClassicAPIRequest();
    }


    public static void DoSingleApiCall(ClassicAPICall ClassicAPICall)
    {
        ClassicAPIRequestsQueue.Add(new ClassicAPIRequest().AddAPICall(ClassicAPICall));
        if (!isProcessingRequests)
            ClassicAPI.ProcessNextClassicAPIRequest();
    }


    public static void ProcessNextClassicAPIRequest()
    {
        if (ClassicAPIRequestsQueue.Count < 1)
        {
            isProcessingRequests = false;
            return;
        }

        isProcessingRequests = true;
        ClassicAPIRequest nextRequest = ClassicAPIRequestsQueue[0];
        ClassicAPIRequestsQueue.RemoveAt(0);
        Coroutines.FreeStart(UrbanClassicAPICalling(nextRequest));
    }

    public static IEnumerator UrbanClassicAPICalling(ClassicAPIRequest classicAPIRequest)
    {
        List<object> requestList = new List<object>();
        foreach (ClassicAPICall ClassicAPICall in classicAPIRequest.ApiCalls)
        {
            Dictionary<string, object> ClassicAPIJson = new Dictionary<string, object>();
            ClassicAPIJson.Add("call", ClassicAPICall.ApiURLRaw);
            ClassicAPIJson.Add("params", ClassicAPICall.Parameters);
            requestList.Add(ClassicAPIJson);
        }

        WWWForm form = new WWWForm();
        // The batch goes in the form field 'request', the same name GenerateUrbanSignatureBase
        // puts before the escaped JSON when signing.
        form.AddField("request", Json.Serialize(requestList));
        using (UnityWebRequest request = UnityWebRequest.Post(ServerConfig.CLASSIC_API_URL, form))
        {
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            request.SetRequestHeader("X-HTTP-Method-Override", "POST");
            // Always signed, whatever the calls, and sent without an Accept-Language header.
            request.SetRequestHeader("Authorization", ServerMng.Instance.GetClassicOAuth().BuildOAuthParams() + "oauth_signature=\"" + ServerMng.Instance.GetClassicOAuth().GenerateUrbanSignature(ServerConfig.CLASSIC_API_URL, "POST", Json.Serialize(requestList)) + "\"");
            
            request.timeout = 20; // if problem, more info : https://docs.unity3d.com/ScriptReference/Networking.UnityWebRequest-timeout.html
            
            yield return request.SendWebRequest();
            ProcessNextClassicAPIRequest();
            // Sends a first request that moves on the next request instantly without waiting the results, moving this at the end of the request will block the queue until the action is made

            if (request.error != null && !request.error.Equals(""))
            {
                foreach (ClassicAPICall apiCall in classicAPIRequest.ApiCalls)
                {
                    UnityEngine.Debug.Log("Error " + request.responseCode + " on API call " + apiCall.ApiURLRaw);
                    if (apiCall.FailedCallback != null)
                    {
                        // No try/catch here: an exception ends the coroutine, so later calls'
                        // callbacks and the completion callback do not run.
                        apiCall.FailedCallback(request.error + "#" + request.responseCode);
                    }
                }
                ErrorsHandler.HandleHTTPError(request.responseCode);
                if (classicAPIRequest.CompletedCallback != null)
                    classicAPIRequest.CompletedCallback();
                yield break;
            }
            else
            {
                string response = request.downloadHandler.text;
                Dictionary<string, object> responceJson;

                // Non-JSON replies are parsed as 'key=value&...' pairs, and chunks without '=' are
                // dropped.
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
                foreach (ClassicAPICall apiCall in classicAPIRequest.ApiCalls)
                {
                    Dictionary<string, object> responceApiJson = new Dictionary<string, object>();
                    // Each call reads the entry under its raw name, or else the whole reply. An
                    // entry that is not an object becomes an empty dictionary.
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

                    if (apiCall.SuccessCallback != null)
                    {
                        Data data = null;
                        ErrorsData errors = null;

                        // The 'context' object becomes the Data, reset to empty if it is not an
                        // object. An 'error' set to true inside it yields an ErrorsData with one
                        // Error built from errorCode, internalCode and errorMsg, which default to
                        // 0, 0 and an empty string. Example: context {error: true, errorCode: 3}
                        // gives Error(3, 0, empty).
                        if (responceApiJson.ContainsKey("context"))
                        {
                            data = new Data(responceApiJson["context"] as Dictionary<string, object>);
                            if (data.GetData() == null)
                            {
                                data = new Data(new Dictionary<string, object>());
                            }
                            if (data.Exist("error") && data.Get<bool>("error"))
                            {
                                errors = new ErrorsData();

                                int errorCode = 0;
                                int internalCode = 0;
                                string errorMsg = "";

                                if (data.Exist("errorCode"))
                                    errorCode = data.Get<int>("errorCode");
                                if (data.Exist("internalCode"))
                                    internalCode = data.Get<int>("internalCode");
                                if (data.Exist("errorMsg"))
                                    errorMsg = data.Get<string>("errorMsg");
                                errors.AddError(new Error(errorCode, internalCode, errorMsg));
                            }
                        }
                        else
                        {
                            data = new Data(new Dictionary<string, object>());
                        }

                        // A top-level 'items' list is passed to Data.AddData under the key
                        // 'items'. A value that is not a list is added as null.
                        if (responceApiJson.ContainsKey("items"))
                        {
                            Dictionary<string, object> lItems = new Dictionary<string, object>();
                            lItems.Add("items", responceApiJson["items"] as List<object>);
                            data.AddData(lItems);
                        }

                        // errors stays null unless context carried error set to true. As above, an
                        // exception thrown here ends the coroutine.
                        apiCall.SuccessCallback(data, errors);
                    }
                }
            }

            request.Dispose();
            // Reached only on the success branch; the error branch ran the completion callback
            // itself before exiting.
            if (classicAPIRequest.CompletedCallback != null)
                classicAPIRequest.CompletedCallback();
        }
    }

    #endregion
}

/*
 * Groups APICalls that API sends as one POST. AddAPICall returns the same object so calls can be
 * chained, and the optional completion callback runs after the per-call callbacks.
 */
using System;
using System.Collections.Generic;

public class APIRequest
{
    private List<APICall> apiCalls = new List<APICall>();
    private Action completedCallback;

    public List<APICall> ApiCalls
    {
        get { return apiCalls; }
    }

    public Action CompletedCallback
    {
        get { return completedCallback; }
    }

    public APIRequest(Action completedCb = null)
    {
        this.completedCallback = completedCb;
    }

    public APIRequest AddAPICall(APICall apiCall)
    {
        apiCalls.Add(apiCall);
        return this;
    }
}

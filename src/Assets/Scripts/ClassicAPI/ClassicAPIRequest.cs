/*
 * Batches ClassicAPICalls for ClassicAPI. AddAPICall returns the same object for chaining, and the
 * optional completion callback runs once after the batch's per-call callbacks on both success and
 * error replies.
 */
using System;
using System.Collections.Generic;

public class ClassicAPIRequest
{
    List<ClassicAPICall> apiCalls = new List<ClassicAPICall>();
    Action completedCallback;

    public List<ClassicAPICall> ApiCalls
    {
        get { return apiCalls; }
    }

    public Action CompletedCallback
    {
        get { return completedCallback; }
    }

    public ClassicAPIRequest(Action completedCb = null)
    {
        this.completedCallback = completedCb;
    }

    public ClassicAPIRequest AddAPICall(ClassicAPICall apiCall)
    {
        apiCalls.Add(apiCall);
        return this;
    }
}

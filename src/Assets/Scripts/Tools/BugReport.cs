/*
 * Sends the given text to the server's "general.reportBug" call without a callback, so the outcome
 * is not handled here.
 */
using System.Collections.Generic;

public class BugReportHandler
{
    public static void SendBugReport(string reportText)
    {
        string apiCall = "general.reportBug";
        Dictionary<string, object> apiParam = new Dictionary<string, object>();

        apiParam.Add("reportText", reportText);

        API.DoSingleApiCall(new APICall(apiCall, apiParam));
    }
}

// The game's analytics manager: logs each event (the Firebase analytics plug-in is not part of this build).
using System.Collections.Generic;
using UnityEngine;

public class FirebaseMng : MonoBehaviour
{
    public static FirebaseMng Instance;

    public FirebaseMng()
    {
        Instance = this;
    }

    public void LogEvent(string eventName, string parameterName, string parameterValue)
    {
        Debug.Log("[Analytics] " + eventName + " " + parameterName + "=" + parameterValue);
    }

    public void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        List<string> values = new List<string>();
        foreach (KeyValuePair<string, object> p in parameters)
            values.Add(p.Key + "=" + p.Value);
        Debug.Log("[Analytics] " + eventName + " " + string.Join(" ", values));
    }
}

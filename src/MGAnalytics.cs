using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game analytics; events are written to the log.
/// </summary>
public static class MGAnalytics
{
    public static void LogEvent(string eventName, params KeyValuePair<string, object>[] parameters)
    {
        Debug.Log("Analytics " + eventName + ": " + string.Join(", ", parameters));
    }
}

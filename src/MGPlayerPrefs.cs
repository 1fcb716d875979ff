using UnityEngine;

/// <summary>
/// PlayerPrefs access of the older profile screens.
/// </summary>
public static class MGPlayerPrefs
{
    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(key);
    }
}

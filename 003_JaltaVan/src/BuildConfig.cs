/*
 * The build's settings (version, server choice, service keys), read from the BuildConfig data file
 * in Resources; a key it doesn't hold gives null. The server library finds this class by name.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BuildConfig
{
    private const string kResourceName = "BuildConfig";

    private static Dictionary<string, object> s_Data;

    public static string GetData(string lKey)
    {
        if (s_Data == null)
        {
            TextAsset lAsset = Resources.Load<TextAsset>(kResourceName);
            s_Data = (lAsset != null ? MiniJSON.Json.Deserialize(lAsset.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
        }
        object lValue;
        return s_Data.TryGetValue(lKey, out lValue) ? lValue as string : null;
    }
}

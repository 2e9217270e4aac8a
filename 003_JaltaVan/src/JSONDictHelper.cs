/*
 * Reads values out of parsed JSON (server data) without throwing: a number may arrive as a long,
 * a double or a string, and a flag as a bool, a number or a string. SafeTryGet changes the given
 * value only when the key holds something readable; a missing key is logged unless the key is
 * marked optional.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class JSONDictHelper
{
    public static bool SafeTryGet(Dictionary<string, object> lDict, string lKey, ref float lValue, bool lRequired = true)
    {
        object lObject;
        if (!TryGetObject(lDict, lKey, lRequired, out lObject))
        {
            return false;
        }
        float lResult;
        if (!TryGetFloat(lObject, out lResult))
        {
            Debug.LogWarning("[JSONDictHelper] Value for '" + lKey + "' is not a number: " + lObject);
            return false;
        }
        lValue = lResult;
        return true;
    }

    public static bool SafeTryGet(Dictionary<string, object> lDict, string lKey, ref bool lValue, bool lRequired = true)
    {
        object lObject;
        if (!TryGetObject(lDict, lKey, lRequired, out lObject))
        {
            return false;
        }
        if (lObject is bool)
        {
            lValue = (bool)lObject;
            return true;
        }
        bool lParsed;
        if (lObject is string && bool.TryParse((string)lObject, out lParsed))
        {
            lValue = lParsed;
            return true;
        }
        float lNumber;
        if (!(lObject is string) && TryGetFloat(lObject, out lNumber))
        {
            lValue = lNumber != 0f;
            return true;
        }
        Debug.LogWarning("[JSONDictHelper] Value for '" + lKey + "' is not a flag: " + lObject);
        return false;
    }

    public static float GetAsFloat(object lObject, float lDefault)
    {
        float lResult;
        return TryGetFloat(lObject, out lResult) ? lResult : lDefault;
    }

    private static bool TryGetObject(Dictionary<string, object> lDict, string lKey, bool lRequired, out object lObject)
    {
        if (lDict != null && lDict.TryGetValue(lKey, out lObject) && lObject != null)
        {
            return true;
        }
        if (lRequired)
        {
            Debug.LogWarning("[JSONDictHelper] No value for '" + lKey + "'");
        }
        lObject = null;
        return false;
    }

    private static bool TryGetFloat(object lObject, out float lResult)
    {
        if (lObject is string)
        {
            return float.TryParse((string)lObject, NumberStyles.Float, CultureInfo.InvariantCulture, out lResult);
        }
        if (lObject is long || lObject is int || lObject is double || lObject is float)
        {
            lResult = Convert.ToSingle(lObject, CultureInfo.InvariantCulture);
            return true;
        }
        lResult = 0f;
        return false;
    }
}

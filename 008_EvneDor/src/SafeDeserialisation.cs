/*
 * Extension helpers for reading deserialised JSON. One turns a possibly null list into an array.
 * The other reads a dictionary value by key and returns the type's default instead of throwing
 * when the key is absent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Provides safe deserialisation helper functions for the Serialiser bridge.
/// </summary>
public static class SafeDeserialisation
{

    /// <summary>
    /// Converts a List<T> object safely into an array, if it is null; return null.
    /// </summary>
    public static T[] SafelyToArray<T>(this List<T> self)
    {
        if (self == null)
        {
            return null;
        }

        return self.ToArray();
    }

    /// <summary>
    /// Gets the value or default.
    /// Ensures value is defined safely.
    /// </summary>
    /// <returns>The value or default.</returns>
    /// <param name="self">Self - the deserialised object used to call the extension.</param>
    /// <param name="key">the key of the value being searched.</param>
    /// <typeparam name="T">The type the instance should be cast into.</typeparam>
    public static T GetValueOrDefault<T>(this Dictionary<string, object> self, string key)
    {
        if (self.ContainsKey(key))
        {

            // JavaScript bridge support.
            if( self[ key ] is long && typeof(T) == typeof(double))
            {
                // A boxed long cannot be unboxed straight to double, so it is unboxed as long and
                // then widened; for example, 42L becomes 42.0.
                return (T)(object)((double)((long)self[ key ]));
            }

            if (typeof(T) == typeof(float) && (self[key] is double || self[key] is long))
                return (T)(object)System.Convert.ToSingle(self[key]);
               
            // Any other mismatch between the stored type and T, such as a long read as int, throws
            // InvalidCastException.
            return (T)self[key];

        }

        // For mobile debugging purposes, when Unity will not show warnings inside native library.
        if( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor )
            Debug.LogWarning( "[SelnoRel] Deserialisation warning, value not defined for '" + key + "', using default value." );

        // A missing key gives null for strings and zero for numbers.
        return default(T);
    }

    /// <summary>
    /// Gets the value, or the given default when the key is absent.
    /// </summary>
    public static T GetValueOrDefault<T>(this Dictionary<string, object> self, string key, T defaultValue)
    {
        return self.ContainsKey(key) ? GetValueOrDefault<T>(self, key) : defaultValue;
    }
}

// Stand-in for the MiniJSON library: JSON text to and from plain values (Dictionary<string, object>,
// List<object>, long, double, string, bool, null). Parsing hands on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>The value the text holds, or null when it is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument lDocument = JsonDocument.Parse(json))
                {
                    return ToValue(lDocument.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToValue(JsonElement lElement)
        {
            switch (lElement.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> lObject = new Dictionary<string, object>();
                    foreach (JsonProperty lProperty in lElement.EnumerateObject())
                    {
                        lObject[lProperty.Name] = ToValue(lProperty.Value);
                    }
                    return lObject;
                case JsonValueKind.Array:
                    List<object> lArray = new List<object>();
                    foreach (JsonElement lItem in lElement.EnumerateArray())
                    {
                        lArray.Add(ToValue(lItem));
                    }
                    return lArray;
                case JsonValueKind.String:
                    return lElement.GetString();
                case JsonValueKind.Number:
                    long lLong;
                    // An integer written with an exponent but no point, such as 1e3, or one beyond
                    // the long range, comes back as a double here; MiniJSON checks for a point
                    // only and gives a long, 0 when the text does not parse as one.
                    if (lElement.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && lElement.TryGetInt64(out lLong))
                    {
                        return lLong;
                    }
                    return lElement.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder lBuilder = new StringBuilder();
            Write(lBuilder, obj);
            return lBuilder.ToString();
        }

        static void Write(StringBuilder lBuilder, object lValue)
        {
            if (lValue == null)
            {
                lBuilder.Append("null");
            }
            else if (lValue is string || lValue is char || lValue is Enum)
            {
                lBuilder.Append(JsonSerializer.Serialize(lValue.ToString()));
            }
            else if (lValue is bool)
            {
                lBuilder.Append((bool)lValue ? "true" : "false");
            }
            else if (lValue is IDictionary)
            {
                lBuilder.Append('{');
                bool lFirst = true;
                foreach (DictionaryEntry lEntry in (IDictionary)lValue)
                {
                    if (!lFirst)
                    {
                        lBuilder.Append(',');
                    }
                    lFirst = false;
                    lBuilder.Append(JsonSerializer.Serialize(lEntry.Key.ToString())).Append(':');
                    Write(lBuilder, lEntry.Value);
                }
                lBuilder.Append('}');
            }
            else if (lValue is IEnumerable)
            {
                lBuilder.Append('[');
                bool lFirst = true;
                foreach (object lItem in (IEnumerable)lValue)
                {
                    if (!lFirst)
                    {
                        lBuilder.Append(',');
                    }
                    lFirst = false;
                    Write(lBuilder, lItem);
                }
                lBuilder.Append(']');
            }
            else if (lValue is float || lValue is double || lValue is decimal)
            {
                // A float is widened to double first, so 0.1f is written as 0.10000000149011612
                // where MiniJSON writes 0.1.
                lBuilder.Append(Convert.ToDouble(lValue).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (lValue is IConvertible)
            {
                lBuilder.Append(Convert.ToString(lValue, CultureInfo.InvariantCulture));
            }
            else
            {
                lBuilder.Append(JsonSerializer.Serialize(lValue.ToString()));
            }
        }
    }
}

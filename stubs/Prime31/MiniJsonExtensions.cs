// Stand-in for the Prime31 JSON extension methods: dictionaries to JSON text and back, through the
// MiniJSON stand-in.
using System.Collections;
using System.Collections.Generic;

public static class MiniJsonExtensions
{
    public static string toJson(this IDictionary obj)
    {
        return MiniJSON.Json.Serialize(obj);
    }

    /// <summary>The JSON object the text holds, or null when it holds none.</summary>
    public static Dictionary<string, object> dictionaryFromJson(this string json)
    {
        return MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
    }
}

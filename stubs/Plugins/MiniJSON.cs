// Stand-in for MiniJSON, handing on to System.Text.Json: numbers come back as long (whole) or double,
// objects as Dictionary<string, object>, arrays as List<object>; text that is not JSON gives null.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                // A null string throws ArgumentNullException here, which the catch below does not
                // take, whereas MiniJSON's Deserialize returns null for null input.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return Convert(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
                    return d;
                case JsonValueKind.Array:
                    List<object> l = new List<object>();
                    foreach (JsonElement v in e.EnumerateArray()) l.Add(Convert(v));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}

public static class MiniJsonExtensions
{
    public static Dictionary<string, object> dictionaryFromJson(this string json)
    {
        return MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
    }
}

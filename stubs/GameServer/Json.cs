// Stand-in for the game's server: small helpers over System.Text.Json nodes, reading fields the
// way the client writes them (numbers that may come as numeric strings, booleans as "True").
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer;

internal static class J
{
    private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };

    internal static JsonNode? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        try
        {
            return JsonNode.Parse(text, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        }
        catch (JsonException)
        {
            return null;
        }
    }

    internal static string Text(JsonNode? node) => node == null ? "null" : node.ToJsonString();

    internal static string Pretty(JsonNode? node) => node == null ? "null" : node.ToJsonString(Indented);

    internal static JsonNode? Clone(JsonNode? node) => node?.DeepClone();

    internal static JsonObject Obj(params (string Key, JsonNode? Value)[] fields)
    {
        JsonObject o = new JsonObject();
        foreach (var (key, value) in fields)
            o[key] = value;
        return o;
    }

    internal static JsonArray Arr(IEnumerable<JsonNode?> items)
    {
        JsonArray a = new JsonArray();
        foreach (JsonNode? item in items)
            a.Add(item);
        return a;
    }

    internal static string Str(JsonNode? node, string key, string fallback = "")
    {
        JsonNode? v = node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode? f) ? f : null;
        if (v is JsonValue value)
        {
            if (value.TryGetValue(out string? s))
                return s ?? fallback;
            return value.ToJsonString();
        }
        return fallback;
    }

    internal static double Num(JsonNode? node, string key, double fallback = 0)
    {
        JsonNode? v = node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode? f) ? f : null;
        return NumOf(v, fallback);
    }

    internal static double NumOf(JsonNode? v, double fallback = 0)
    {
        if (v is JsonValue value)
        {
            if (value.TryGetValue(out double d))
                return d;
            if (value.TryGetValue(out string? s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            if (value.TryGetValue(out bool b))
                return b ? 1 : 0;
        }
        return fallback;
    }

    internal static long Int(JsonNode? node, string key, long fallback = 0) => (long)Math.Floor(Num(node, key, fallback));

    internal static bool Bool(JsonNode? node, string key, bool fallback = false)
    {
        JsonNode? v = node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode? f) ? f : null;
        if (v is JsonValue value)
        {
            if (value.TryGetValue(out bool b))
                return b;
            if (value.TryGetValue(out double d))
                return d != 0;
            if (value.TryGetValue(out string? s))
                return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || s == "1";
        }
        return fallback;
    }

    /// <summary>Numbers as the client's form fields carry them ("3", "True").</summary>
    internal static bool FormBool(string? s) => string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || s == "1";

    internal static JsonArray ArrayField(JsonObject o, string key)
    {
        if (o[key] is JsonArray a)
            return a;
        JsonArray created = new JsonArray();
        o[key] = created;
        return created;
    }

    internal static JsonObject ObjectOrNew(JsonNode? node) => node as JsonObject ?? new JsonObject();

    internal static string IsoNow() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

    internal static string Iso(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

    internal static long UnixNow() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}

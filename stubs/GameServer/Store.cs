// Stand-in for the game's server: the files it keeps. Each player is a folder under
// <dataDir>/players/<playerId>/ holding one JSON file per document (profile.json, buildings.json,
// units.json …); what all players share (device ids, chat, tribes, attacks, replays …) lives in
// <dataDir>/shared/<name>.json. Everything is read from and written to disk on each request, so
// a restart gives back what was saved.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer;

internal sealed partial class Store
{
    private readonly string playersDir;
    private readonly string sharedDir;

    internal Store(string root)
    {
        playersDir = Path.Combine(root, "players");
        sharedDir = Path.Combine(root, "shared");
        Directory.CreateDirectory(playersDir);
        Directory.CreateDirectory(sharedDir);
    }

    [GeneratedRegex("^[0-9a-f]{24}$")]
    private static partial Regex IdPattern();

    [GeneratedRegex("^[A-Za-z0-9_]+$")]
    private static partial Regex NamePattern();

    /// <summary>A 24-character id (12 bytes in hex: 4 of time, 8 random), the length the client checks.</summary>
    internal static string NewId()
    {
        byte[] bytes = new byte[12];
        uint seconds = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        bytes[0] = (byte)(seconds >> 24);
        bytes[1] = (byte)(seconds >> 16);
        bytes[2] = (byte)(seconds >> 8);
        bytes[3] = (byte)seconds;
        RandomNumberGenerator.Fill(bytes.AsSpan(4));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    internal static bool IsId(string? id) => id != null && IdPattern().IsMatch(id);

    internal bool PlayerExists(string? playerId) => IsId(playerId) && File.Exists(DocPath(playerId!, "profile"));

    internal IEnumerable<string> Players()
    {
        foreach (string dir in Directory.EnumerateDirectories(playersDir))
        {
            string id = Path.GetFileName(dir);
            if (PlayerExists(id))
                yield return id;
        }
    }

    internal JsonNode? Get(string playerId, string doc) => Read(DocPath(playerId, doc));

    internal void Put(string playerId, string doc, JsonNode? node) => Write(DocPath(playerId, doc), node);

    internal void DeletePlayer(string playerId)
    {
        string dir = Path.Combine(playersDir, CheckId(playerId));
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    internal JsonNode? Shared(string name) => Read(SharedPath(name));

    internal void PutShared(string name, JsonNode? node) => Write(SharedPath(name), node);

    /// <summary>A shared object document, created empty when missing.</summary>
    internal JsonObject SharedObject(string name) => Shared(name) as JsonObject ?? new JsonObject();

    private string DocPath(string playerId, string doc) => Path.Combine(playersDir, CheckId(playerId), CheckName(doc) + ".json");

    private string SharedPath(string name) => Path.Combine(sharedDir, CheckName(name) + ".json");

    private static string CheckId(string id) => IsId(id) ? id : throw new ArgumentException("bad player id " + id);

    private static string CheckName(string name) => NamePattern().IsMatch(name) ? name : throw new ArgumentException("bad document name " + name);

    private static JsonNode? Read(string path) => File.Exists(path) ? J.Parse(File.ReadAllText(path)) : null;

    private static void Write(string path, JsonNode? node)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string temp = path + ".tmp";
        File.WriteAllText(temp, J.Pretty(node));
        File.Move(temp, path, true);
    }
}

// Stand-in for the game's server: the fixed data it serves, read once at start from the JSON files
// under Data/ (copied next to the program): the dataset tables (Data/tables/<name>.json, served as
// GET /<name>), the card system tables (Data/cardsystem/), the key values (Data/misc.json), the
// app and game parameters sent on /auth, and the new player's starting documents.
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed class GameData
{
    internal readonly Dictionary<string, JsonNode> Tables = new Dictionary<string, JsonNode>(StringComparer.Ordinal);
    internal JsonObject AppParameters = new JsonObject();
    internal JsonObject GameParameters = new JsonObject();
    internal JsonObject Misc = new JsonObject();
    /// <summary>The stand-in's own rules (Data/server.json): notoriety per star, shield after a defeat, donations per request.</summary>
    internal JsonObject Settings = new JsonObject();
    internal JsonObject NewPlayer = new JsonObject();
    internal JsonArray CardConfig = new JsonArray();
    internal JsonArray AllCards = new JsonArray();
    internal JsonArray ChestSpawns = new JsonArray();
    internal JsonObject Chests = new JsonObject();
    /// <summary>The daily card game (Data/cardsystem/card_game.json): draws a day, the cards dealt, jackpot and config.</summary>
    internal JsonObject CardGame = new JsonObject();
    internal JsonArray BuffStats = new JsonArray();
    internal JsonArray Offers = new JsonArray();

    internal static GameData Load(string dir)
    {
        GameData d = new GameData();
        foreach (string file in Directory.EnumerateFiles(Path.Combine(dir, "tables"), "*.json"))
            d.Tables[Path.GetFileNameWithoutExtension(file)] = Read(file) ?? throw new InvalidDataException("not JSON: " + file);
        d.AppParameters = (JsonObject)Read(Path.Combine(dir, "app_parameters.json"))!;
        d.GameParameters = (JsonObject)Read(Path.Combine(dir, "game_parameters.json"))!;
        d.Misc = (JsonObject)Read(Path.Combine(dir, "misc.json"))!;
        d.Settings = (JsonObject)Read(Path.Combine(dir, "server.json"))!;
        d.NewPlayer = (JsonObject)Read(Path.Combine(dir, "new_player.json"))!;
        d.CardConfig = (JsonArray)Read(Path.Combine(dir, "cardsystem", "config.json"))!;
        d.AllCards = (JsonArray)Read(Path.Combine(dir, "cardsystem", "all_cards.json"))!;
        d.ChestSpawns = (JsonArray)Read(Path.Combine(dir, "cardsystem", "chest_spawns.json"))!;
        d.Chests = (JsonObject)Read(Path.Combine(dir, "cardsystem", "chests.json"))!;
        d.CardGame = (JsonObject)Read(Path.Combine(dir, "cardsystem", "card_game.json"))!;
        d.BuffStats = (JsonArray)Read(Path.Combine(dir, "buffstats.json"))!;
        d.Offers = (JsonArray)Read(Path.Combine(dir, "offers.json"))!;
        return d;
    }

    private static JsonNode? Read(string path) => J.Parse(File.ReadAllText(path));

    /// <summary>
    /// The {"_id","value"} list the client reads on /auth from a name → value object; "{server}"
    /// in a text value becomes origin (the server's own address).
    /// </summary>
    internal static JsonArray IdValueList(JsonObject values, string origin = "")
    {
        JsonArray list = new JsonArray();
        foreach (var pair in values)
        {
            JsonNode? value = J.Clone(pair.Value);
            if (value is JsonValue text && text.TryGetValue(out string? s) && s.Contains("{server}"))
                value = s.Replace("{server}", origin);
            list.Add(J.Obj(("_id", pair.Key), ("value", value)));
        }
        return list;
    }

    /// <summary>The card definition of a name from all_cards, or null.</summary>
    internal JsonNode? Card(string name) => AllCards.FirstOrDefault(c => J.Str(c, "_id") == name);

    /// <summary>Cards needed for a level of a rarity, from the card config; -1 when there is no such level.</summary>
    internal long CardsRequired(string rarity, long level)
    {
        foreach (JsonNode? config in CardConfig)
        {
            if (J.Str(config, "rarity") != rarity || config?["requirements"] is not JsonArray levels)
                continue;
            foreach (JsonNode? l in levels)
                if (J.Int(l, "level") == level)
                    return J.Int(l, "cards");
        }
        return -1;
    }
}

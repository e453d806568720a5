// Stand-in for the game's server: the card system. The card tables come from Data/cardsystem/;
// each player's cards and battle deck are kept in the player's folder (player_cards.json,
// player_deck.json). Chests are the fixed card lists of Data/cardsystem/chests.json.
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    private Reply CardSystem(Request r)
    {
        string what = r.Arg(1);
        switch (what)
        {
            case "config": return Reply.Json(J.Clone(data.CardConfig));
            case "all_cards": return Reply.Json(J.Clone(data.AllCards));
            case "chest_spawns": return Reply.Json(J.Clone(data.ChestSpawns));
            case "gift_interval": return Reply.Json(J.Obj(("cards", J.Clone(data.CardGame["cards"])),
                ("jackpot", J.Clone(data.CardGame["jackpot"])), ("config", J.Clone(data.CardGame["config"]))));
        }
        string? pid = Player(r, r.Arg(2));
        if (pid == null)
            return Reply.Json(new JsonArray());
        JsonArray cards = store.Get(pid, "player_cards") as JsonArray ?? new JsonArray();
        JsonNode? posted = r.Data;
        switch (what)
        {
            case "player_cards":
                return Reply.Json(cards);
            case "player_deck":
                if (posted is JsonArray deck)
                    store.Put(pid, "player_deck", deck);
                return Reply.Json(store.Get(pid, "player_deck") as JsonArray ?? new JsonArray());
            case "upgrade":
                return new Reply(UpgradeCard(pid, cards, J.Str(posted, "card")) ? "true" : "false");
            case "cards_damaged":
                foreach (JsonNode? damaged in posted as JsonArray ?? new JsonArray())
                {
                    int i = IndexOf(cards, "card", J.Str(damaged, "card"));
                    if (i >= 0)
                        cards[i]!["damage"] = J.Clone(damaged?["damage"]) ?? new JsonArray();
                }
                store.Put(pid, "player_cards", cards);
                return Reply.Json(cards);
            case "card_healed":
            {
                int i = IndexOf(cards, "card", J.Str(posted, "card"));
                if (i >= 0)
                    cards[i]!["damage"] = new JsonArray();
                store.Put(pid, "player_cards", cards);
                return Reply.Json(cards);
            }
            case "chest":
            {
                string chestId = J.Str(posted, "chest_id");
                if (chestId == DailyChestId)
                    return Reply.Json(TakeDailyChest(pid) ?? J.Obj(("error", "daily chest already taken")));
                return Reply.Json(OpenChest(pid, chestId));
            }
            case "ftue":
                return Reply.Json(OpenChest(pid, "ftue"));
            case "oldPlayer":
                return Reply.Json(OpenChest(pid, "old_player"));
            case "card":
            {
                string card = J.Str(posted, "card_id");
                long amount = J.Int(posted, "amount", 1);
                if (data.Card(card) == null || amount <= 0)
                    return Reply.Json(J.Obj(("error", "no such card")));
                GiveCards(pid, new[] { (card, amount) });
                return Reply.Json(J.Obj(("chest_id", string.Empty), ("cards", J.Arr(new JsonNode?[] { J.Obj(("card", card), ("amount", amount)) }))));
            }
        }
        Console.WriteLine("unknown path: " + r.Method + " " + r.Path);
        return Reply.Empty();
    }

    /// <summary>One level up when the player holds the copies the card config asks for that level; the copies are used up.</summary>
    private bool UpgradeCard(string pid, JsonArray cards, string name)
    {
        int i = IndexOf(cards, "card", name);
        JsonNode? definition = data.Card(name);
        if (i < 0 || definition == null)
            return false;
        JsonNode card = cards[i]!;
        long level = J.Int(card, "level", 1);
        long required = data.CardsRequired(J.Str(definition, "rarity"), level + 1);
        long amount = J.Int(card, "amount");
        if (required < 0 || amount < required)
            return false;
        card["level"] = level + 1;
        card["amount"] = amount - required;
        store.Put(pid, "player_cards", cards);
        return true;
    }

    /// <summary>Gives the cards of a chest from chests.json and answers {chest_id, cards:[{card, amount}]}.</summary>
    private JsonObject OpenChest(string pid, string chestId)
    {
        if (data.Chests[chestId]?["cards"] is not JsonArray content)
            return J.Obj(("error", "no such chest"));
        List<(string, long)> given = content.Select(c => (J.Str(c, "card"), J.Int(c, "amount", 1))).ToList();
        GiveCards(pid, given);
        return J.Obj(
            ("chest_id", chestId),
            ("type", J.Clone(data.Chests[chestId]?["type"])),
            ("cards", J.Arr(given.Select(g => (JsonNode?)J.Obj(("card", g.Item1), ("amount", g.Item2))))));
    }

    /// <summary>An owned card gains the copies; a new card starts at level 1.</summary>
    private void GiveCards(string pid, IEnumerable<(string Card, long Amount)> given)
    {
        JsonArray cards = store.Get(pid, "player_cards") as JsonArray ?? new JsonArray();
        foreach (var (card, amount) in given)
        {
            int i = IndexOf(cards, "card", card);
            if (i >= 0)
                cards[i]!["amount"] = J.Int(cards[i], "amount") + amount;
            else
                cards.Add(J.Obj(("card", card), ("level", 1), ("amount", amount), ("damage", new JsonArray())));
        }
        store.Put(pid, "player_cards", cards);
    }

    /// <summary>
    /// The daily card game. GET /cards/&lt;id&gt;: {"draws": today's draws left, "days": the day of the
    /// player's run of days played}. A POST or PATCH with {left, used, jackpot} records a draw:
    /// each post is one more of today's (UTC) draws, made in this opening of the game or an
    /// earlier one; it is also logged (card_games).
    /// </summary>
    private Reply DailyCardGame(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("draws", 0), ("days", 1)));
        JsonObject profile = Profile(pid);
        string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        JsonObject game = profile["card_game"] as JsonObject ?? J.Obj(("date", string.Empty), ("used", 0), ("days", 0));
        if (J.Str(game, "date") != today)
        {
            bool yesterday = J.Str(game, "date") == DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
            game = J.Obj(("date", today), ("used", 0), ("days", yesterday ? J.Int(game, "days") + 1 : 1));
        }
        if (r.Data is JsonObject)
        {
            game["used"] = J.Int(game, "used") + 1;
            profile["card_game"] = game;
            store.Put(pid, "profile", profile);
            Log(r, "card_games");
            return Reply.Json(game);
        }
        long left = Math.Max(0, J.Int(data.CardGame, "draws", 2) - J.Int(game, "used"));
        return Reply.Json(J.Obj(("draws", left), ("days", J.Int(game, "days"))));
    }

    private const string DailyChestId = "daily";

    /// <summary>
    /// GET /dailychest/&lt;id&gt;: {"available": not yet taken today (UTC), "chest": "daily"}, and
    /// while it is taken "nextDailyChest", when the next one comes (the next UTC midnight). A POST,
    /// or POST /cardsystem/chest with the daily chest's id (the store's free chest row), takes it:
    /// the "daily" chest's cards are given and it is unavailable until the next day.
    /// </summary>
    private Reply DailyChest(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("available", false)));
        if (r.Method == "POST" && TakeDailyChest(pid) is JsonObject opened)
        {
            opened["available"] = false;
            return Reply.Json(opened);
        }
        bool available = DailyChestAvailable(pid);
        JsonObject reply = J.Obj(("available", available), ("chest", DailyChestId));
        if (!available)
            reply["nextDailyChest"] = J.Iso(DateTime.UtcNow.Date.AddDays(1));
        return Reply.Json(reply);
    }

    private bool DailyChestAvailable(string pid) =>
        J.Str(Profile(pid), "daily_chest_taken") != DateTime.UtcNow.ToString("yyyy-MM-dd");

    /// <summary>The daily chest opened and marked taken for today, or null when it was taken already.</summary>
    private JsonObject? TakeDailyChest(string pid)
    {
        if (!DailyChestAvailable(pid))
            return null;
        SetProfileField(pid, "daily_chest_taken", DateTime.UtcNow.ToString("yyyy-MM-dd"));
        return OpenChest(pid, DailyChestId);
    }
}

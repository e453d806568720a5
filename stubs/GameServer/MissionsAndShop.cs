// Stand-in for the game's server: daily missions, missions progress, offers and purchases. Daily
// missions are taken from the daily_missions table in turn and kept per player (daily_missions.json).
// A purchase receipt is never valid: this stand-in sells nothing for money.
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    private const int DailyMissionCount = 3;

    /// <summary>The rows of the daily_missions table that are handed out as daily missions (not the GENERAL chain).</summary>
    private List<JsonNode?> DailyMissionTable() =>
        (data.Tables.TryGetValue("daily_missions", out JsonNode? t) && t["daily_missions"] is JsonArray a ? a : new JsonArray())
        .Where(row => J.Str(row, "category") != "GENERAL").ToList();

    /// <summary>
    /// The player's daily missions, topped up to three. New ones are taken in table order from where
    /// the last one was taken ("next"), so a mission done with comes back only once the table has
    /// gone round; one the player holds is not handed out twice. replaceAll: the held ones make way.
    /// </summary>
    private JsonObject HeldDailyMissions(string pid, bool replaceAll)
    {
        JsonObject doc = store.Get(pid, "daily_missions") as JsonObject ?? J.Obj(("missions", new JsonArray()));
        JsonArray held = J.ArrayField(doc, "missions");
        if (replaceAll)
            held.Clear();
        List<JsonNode?> table = DailyMissionTable();
        int next = (int)J.Int(doc, "next");
        for (int tries = 0; held.Count < DailyMissionCount && tries < table.Count; tries++)
        {
            JsonNode? row = table[next % table.Count];
            next = (next + 1) % table.Count;
            if (held.Any(m => J.Str(m, "mission") == J.Str(row, "_id")))
                continue;
            JsonObject instance = (JsonObject)J.Clone(row)!;
            instance["mission"] = J.Str(row, "_id");
            instance["_id"] = Store.NewId();
            instance["progress"] = 0;
            instance["created"] = J.IsoNow();
            held.Add(instance);
        }
        doc["next"] = next;
        store.Put(pid, "daily_missions", doc);
        return doc;
    }

    /// <summary>/dailyMissions_v2/&lt;id&gt;, /dailyMissionsAfterSwap_v2/&lt;id&gt;: {"missions":[…]}.</summary>
    private Reply DailyMissions(Request r, bool afterSwap)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("missions", new JsonArray())));
        return Reply.Json(J.Obj(("missions", J.Clone(HeldDailyMissions(pid, false)["missions"]))));
    }

    /// <summary>/dailyMissionsSwap_v2/&lt;id&gt;: the held missions are replaced by others.</summary>
    private Reply SwapDailyMission(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("missions", new JsonArray())));
        return Reply.Json(J.Obj(("missions", J.Clone(HeldDailyMissions(pid, true)["missions"]))));
    }

    /// <summary>/deleteDailyMission/&lt;missionId&gt;: that mission (of the sender) is done with.</summary>
    private Reply DeleteDailyMission(Request r)
    {
        string? pid = Player(r, null);
        if (pid == null)
            return Reply.Empty();
        JsonObject doc = store.Get(pid, "daily_missions") as JsonObject ?? J.Obj(("missions", new JsonArray()));
        JsonArray held = J.ArrayField(doc, "missions");
        int i = IndexOf(held, "_id", r.Arg(1));
        if (i >= 0)
            held.RemoveAt(i);
        store.Put(pid, "daily_missions", doc);
        return Reply.Json(J.Obj(("missions", J.Clone(held))));
    }

    /// <summary>/userDailyMission/&lt;type&gt;: the sender's held missions of that type.</summary>
    private Reply UserDailyMission(Request r)
    {
        string? pid = Player(r, null);
        if (pid == null)
            return Reply.Json(J.Obj(("missions", new JsonArray())));
        JsonArray held = J.ArrayField(HeldDailyMissions(pid, false), "missions");
        return Reply.Json(J.Obj(("missions", J.Arr(held.Where(m => string.Equals(J.Str(m, "type"), r.Arg(1), StringComparison.OrdinalIgnoreCase)).Select(m => J.Clone(m))))));
    }

    /// <summary>
    /// /missions/&lt;id&gt;: the player's saved missions progress {stats, achievements, quests,
    /// seen_daily_mission}; a POST with "data" replaces it.
    /// </summary>
    private Reply Missions(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        if (r.Data is JsonObject posted)
        {
            store.Put(pid, "missions", posted);
            return Reply.Json(posted);
        }
        return Reply.Json(store.Get(pid, "missions") as JsonObject ?? new JsonObject());
    }

    /// <summary>/offers/&lt;id&gt;?bundle=: the offers of Data/offers.json that the player has not bought.</summary>
    private Reply Offers(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        HashSet<string> bought = pid == null ? new HashSet<string>() :
            (store.Get(pid, "offers_bought") as JsonArray ?? new JsonArray()).Select(o => o?.ToString() ?? string.Empty).ToHashSet();
        return Reply.Json(J.Arr(data.Offers.Where(o => !bought.Contains(J.Str(o, "_id"))).Select(o => J.Clone(o))));
    }

    /// <summary>/offer_purchased/&lt;id&gt; {offer_id}: the offer is not offered again.</summary>
    private Reply OfferPurchased(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        string offer = J.Str(r.Data, "offer_id");
        if (pid == null || offer.Length == 0)
            return Reply.Empty();
        JsonArray bought = store.Get(pid, "offers_bought") as JsonArray ?? new JsonArray();
        if (!bought.Any(b => b?.ToString() == offer))
            bought.Add(offer);
        store.Put(pid, "offers_bought", bought);
        return Reply.Empty();
    }

    /// <summary>/receipt/&lt;id&gt;: a store receipt check. No receipt is ever valid here.</summary>
    private Reply Receipt(Request r)
    {
        Log(r, "receipts");
        return Reply.Json(J.Obj(("valid", false)));
    }
}

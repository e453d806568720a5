// Stand-in for the game's server: daily missions, missions progress, offers and purchases. Daily
// missions are drawn from the daily_missions table and kept per player (daily_missions.json).
// A purchase receipt is never valid: this stand-in sells nothing for money.
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    private const int DailyMissionCount = 3;

    private JsonArray DailyMissionTable() => data.Tables.TryGetValue("daily_missions", out JsonNode? t) && t["daily_missions"] is JsonArray a ? a : new JsonArray();

    /// <summary>The player's daily missions, topped up from the table to three, none held twice.</summary>
    private JsonObject HeldDailyMissions(string pid, bool replaceAll)
    {
        JsonObject doc = store.Get(pid, "daily_missions") as JsonObject ?? J.Obj(("missions", new JsonArray()));
        JsonArray held = J.ArrayField(doc, "missions");
        HashSet<string> previous = held.Select(m => J.Str(m, "mission")).ToHashSet();
        if (replaceAll)
            held.Clear();
        List<JsonNode?> pool = DailyMissionTable()
            .Where(t => !held.Any(m => J.Str(m, "mission") == J.Str(t, "_id")) && !(replaceAll && previous.Contains(J.Str(t, "_id"))))
            .OrderBy(_ => Random.Shared.Next())
            .ToList();
        if (replaceAll && pool.Count < DailyMissionCount)
            pool.AddRange(DailyMissionTable().Where(t => previous.Contains(J.Str(t, "_id"))));
        foreach (JsonNode? mission in pool)
        {
            if (held.Count >= DailyMissionCount)
                break;
            JsonObject instance = (JsonObject)J.Clone(mission)!;
            instance["mission"] = J.Str(mission, "_id");
            instance["_id"] = Store.NewId();
            instance["progress"] = 0;
            instance["created"] = J.IsoNow();
            held.Add(instance);
        }
        store.Put(pid, "daily_missions", doc);
        return doc;
    }

    /// <summary>/dailyMissions_v2/&lt;id&gt;, /dailyMissionsAfterSwap_v2/&lt;id&gt;: {"missions":[…]}.</summary>
    private Reply DailyMissions(Request r, bool afterSwap)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("missions", new JsonArray())));
        return Reply.Json(HeldDailyMissions(pid, false));
    }

    /// <summary>/dailyMissionsSwap_v2/&lt;id&gt;: the held missions are replaced by others.</summary>
    private Reply SwapDailyMission(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("missions", new JsonArray())));
        return Reply.Json(HeldDailyMissions(pid, true));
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
        return Reply.Json(doc);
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

    /// <summary>/missions/&lt;path…&gt;: the sender's missions progress, one document per path; a POST with "data" replaces it.</summary>
    private Reply Missions(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        string key = string.Join("/", r.Seg.Skip(1).Where(s => s != pid));
        JsonObject doc = store.Get(pid, "missions") as JsonObject ?? new JsonObject();
        if (r.Data is JsonNode posted)
        {
            doc[key] = posted;
            store.Put(pid, "missions", doc);
        }
        return Reply.Json(J.Clone(doc[key]) ?? new JsonObject());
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

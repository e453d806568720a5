// Stand-in for the game's server: what each player saves and loads back. A GET of
// /<doc>/<playerId> gives the stored document (or its empty form); a POST with the form field
// "data" either replaces the document (when the data is the whole document, as the client's
// Save* methods send it) or puts one entry into its list, replacing the entry with the same key
// (as the client's single-item requests send it).
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    /// <summary>
    /// A per-player document of the form {"&lt;list&gt;":[…]}: GET gives it, a POST of the whole
    /// document replaces it, a POST of one entry replaces the entry with the same key fields.
    /// </summary>
    private Reply Doc(Request r, string doc, string pathId, string listField, params string[] keys)
    {
        string? pid = Player(r, pathId);
        if (pid == null)
            return Reply.Json(J.Obj((listField, new JsonArray())));
        JsonObject stored = store.Get(pid, doc) as JsonObject ?? J.Obj((listField, new JsonArray()));
        JsonNode? posted = r.Data;
        if (posted is JsonObject whole && whole[listField] is JsonArray)
        {
            stored = whole;
            store.Put(pid, doc, stored);
        }
        else if (posted is JsonObject item && keys.Length > 0)
        {
            Upsert(J.ArrayField(stored, listField), item, keys);
            store.Put(pid, doc, stored);
        }
        return Reply.Json(stored);
    }

    private static void Upsert(JsonArray list, JsonObject item, params string[] keys)
    {
        JsonObject copy = (JsonObject)J.Clone(item)!;
        for (int i = 0; i < list.Count; i++)
        {
            if (keys.All(k => string.Equals(J.Str(list[i], k), J.Str(item, k), StringComparison.OrdinalIgnoreCase)))
            {
                list[i] = copy;
                return;
            }
        }
        list.Add(copy);
    }

    private static int IndexOf(JsonArray list, string key, string value)
    {
        for (int i = 0; i < list.Count; i++)
            if (string.Equals(J.Str(list[i], key), value, StringComparison.OrdinalIgnoreCase))
                return i;
        return -1;
    }

    // ---------------------------------------------------------------- buildings

    /// <summary>
    /// GET /buildings/&lt;id&gt;: the player's buildings as the client saved them (BuildingData.ToJson:
    /// "building" the type's name, "type" its number, "wall_connection_id" for walls), which is
    /// what the loaders read.
    /// A POST with "data" (to /buildings or /buildings/&lt;anything&gt;) saves one building of the
    /// player named by "plrId", the building's "playerid" or "id", replacing the one with the same "_id".
    /// </summary>
    private Reply Buildings(Request r)
    {
        if (r.Data is JsonObject building)
        {
            string? owner = Player(r, J.Str(building, "playerid"));
            if (owner == null)
                return Reply.Json(J.Obj(("error", "no player")));
            if (J.Str(building, "_id").Length == 0)
                building["_id"] = Guid.NewGuid().ToString();
            building.Remove("playerid");
            JsonArray list = store.Get(owner, "buildings") as JsonArray ?? new JsonArray();
            Upsert(list, building, "_id");
            store.Put(owner, "buildings", list);
            if (J.Str(building, "building") == "MANSION")
                SetProfileField(owner, "mansionlevel", J.Int(building, "level"));
            return Reply.Json(building);
        }
        string? pid = store.PlayerExists(r.Arg(1)) ? r.Arg(1) : null;
        if (pid == null)
            return Reply.Json(new JsonArray());
        return Reply.Json(J.Clone(store.Get(pid, "buildings") as JsonArray ?? new JsonArray()));
    }

    /// <summary>/removebuilding/&lt;id&gt;, /removegiftbarrel, /removespecialgift: form "id" is the building's "_id".</summary>
    private Reply RemoveBuilding(Request r)
    {
        string buildingId = r.Field("id") ?? string.Empty;
        string? owner = Player(r, r.Arg(1));
        IEnumerable<string> owners = owner != null ? new[] { owner }.Concat(store.Players()) : store.Players();
        foreach (string pid in owners.Distinct())
        {
            if (store.Get(pid, "buildings") is not JsonArray list)
                continue;
            int i = IndexOf(list, "_id", buildingId);
            if (i < 0)
                continue;
            list.RemoveAt(i);
            store.Put(pid, "buildings", list);
            return Reply.Json(J.Obj(("removed", buildingId)));
        }
        return Reply.Json(J.Obj(("error", "no such building")));
    }

    private void SetProfileField(string pid, string key, JsonNode? value)
    {
        JsonObject profile = Profile(pid);
        profile[key] = value;
        store.Put(pid, "profile", profile);
    }

    // ---------------------------------------------------------------- units

    /// <summary>
    /// GET /units/&lt;id&gt;: {"units":[{type (number), count}]}. POST /units/&lt;id&gt; {type, count}:
    /// units trained, answered {type (name), count}. POST /units/remove/&lt;id&gt; and
    /// /units/&lt;ids&gt;/multiple {units:[{type, amount}]}: units used up.
    /// </summary>
    private Reply Units(Request r)
    {
        bool remove = r.Arg(1) == "remove" || r.Arg(2) == "multiple";
        string? pid = Player(r, remove ? r.Arg(2) : r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("units", new JsonArray())));
        JsonObject units = store.Get(pid, "units") as JsonObject ?? J.Obj(("units", new JsonArray()));
        JsonArray list = J.ArrayField(units, "units");
        JsonNode? posted = r.Data;
        if (remove && posted?["units"] is JsonArray removed)
        {
            foreach (JsonNode? u in removed)
                AddUnits(list, UnitNumber(J.Str(u, "type")), -J.Int(u, "amount", J.Int(u, "count")));
            store.Put(pid, "units", units);
            return Reply.Json(units);
        }
        if (posted is JsonObject created)
        {
            long type = UnitNumber(J.Str(created, "type"));
            long count = J.Int(created, "count", 1);
            if (type == 0 || count <= 0)
                return Reply.Json(J.Obj(("error", "bad unit"), ("message", "bad unit")));
            AddUnits(list, type, count);
            store.Put(pid, "units", units);
            return Reply.Json(J.Obj(("type", UnitName(type) ?? type.ToString(CultureInfo.InvariantCulture)), ("count", count)));
        }
        return Reply.Json(units);
    }

    private static void AddUnits(JsonArray list, long type, long delta)
    {
        int i = IndexOf(list, "type", type.ToString(CultureInfo.InvariantCulture));
        long count = (i >= 0 ? J.Int(list[i], "count") : 0) + delta;
        if (i >= 0)
            list.RemoveAt(i);
        if (count > 0)
            list.Add(J.Obj(("type", type), ("count", count)));
    }

    /// <summary>Unit numbers and names come from the unitstats table ("id" and "_unit").</summary>
    private long UnitNumber(string typeOrName)
    {
        if (long.TryParse(typeOrName, out long n))
            return n;
        foreach (JsonNode? u in data.Tables["unitstats"]["units"] as JsonArray ?? new JsonArray())
            if (J.Str(u, "_unit") == typeOrName)
                return J.Int(u, "id");
        return 0;
    }

    private string? UnitName(long number)
    {
        foreach (JsonNode? u in data.Tables["unitstats"]["units"] as JsonArray ?? new JsonArray())
            if (J.Int(u, "id") == number)
                return J.Str(u, "_unit");
        return null;
    }

    // ---------------------------------------------------------------- consumables

    /// <summary>
    /// GET /powerups/&lt;id&gt;: {"powerups":[{type, level, count}]}. POST /powerups/&lt;id&gt; {type,
    /// level, count}: a consumable unlocked at the level sent (a new one with the count sent; one
    /// already held keeps its count, as the client does on a level-up). POST /powerups/add/&lt;id&gt; and
    /// /powerups/purchased/&lt;x&gt; {type, count}: consumables gained. POST /powerups/used/&lt;id&gt;
    /// {type}: one used.
    /// </summary>
    private Reply Powerups(Request r)
    {
        string action = r.Seg.Length > 2 || r.Arg(1) is "add" or "used" or "purchased" ? r.Arg(1) : string.Empty;
        string? pid = Player(r, action.Length > 0 ? r.Arg(2) : r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("powerups", new JsonArray())));
        JsonObject doc = store.Get(pid, "powerups") as JsonObject ?? J.Obj(("powerups", new JsonArray()));
        JsonArray list = J.ArrayField(doc, "powerups");
        if (r.Data is JsonObject item && J.Str(item, "type").Length > 0)
        {
            string type = J.Str(item, "type");
            int i = IndexOf(list, "type", type);
            JsonObject entry = i >= 0 ? (JsonObject)list[i]! : J.Obj(("type", type), ("level", 1), ("count", 0));
            if (i < 0)
                list.Add(entry);
            switch (action)
            {
                case "add":
                case "purchased":
                    entry["count"] = J.Int(entry, "count") + J.Int(item, "count", 1);
                    break;
                case "used":
                    entry["count"] = Math.Max(0, J.Int(entry, "count") - 1);
                    break;
                default:
                    entry["level"] = J.Int(item, "level", J.Int(entry, "level", 1));
                    if (i < 0)
                        entry["count"] = J.Int(item, "count", J.Int(entry, "count"));
                    break;
            }
            store.Put(pid, "powerups", doc);
            return Reply.Json(entry);
        }
        return Reply.Json(doc);
    }

    /// <summary>/immunity_cooldown/&lt;id&gt;: the shield cooldowns, {"&lt;days of the pack&gt;": end}.</summary>
    private Reply ImmunityCooldown(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        JsonObject cooldowns = pid == null ? new JsonObject() : store.Get(pid, "immunity_cooldown") as JsonObject ?? new JsonObject();
        return Reply.Json(cooldowns);
    }

    // ---------------------------------------------------------------- leaders, tutorial, grids, colonies

    /// <summary>GET /leaders/&lt;id&gt;: the leader document, or null for a player who has none yet. POST: the whole document.</summary>
    private Reply Leaders(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return new Reply("null");
        if (r.Data is JsonObject leaders)
        {
            store.Put(pid, "leaders", leaders);
            return Reply.Json(leaders);
        }
        return Reply.Json(store.Get(pid, "leaders"));
    }

    /// <summary>
    /// GET /tutorialprogress/&lt;id&gt;: {"tutorial":[names done], "rewards":["n"…]}. POST with the form
    /// field "tutorial" (or "reward"): one more done; with "data": the whole document.
    /// </summary>
    private Reply TutorialProgress(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("tutorial", new JsonArray()), ("rewards", new JsonArray())));
        JsonObject doc = store.Get(pid, "tutorialprogress") as JsonObject ?? J.Obj(("tutorial", new JsonArray()), ("rewards", new JsonArray()));
        bool changed = false;
        if (r.Data is JsonObject whole && whole["tutorial"] is JsonArray)
        {
            doc = whole;
            changed = true;
        }
        foreach (var (field, list) in new[] { ("tutorial", "tutorial"), ("reward", "rewards") })
        {
            string? value = r.Form.TryGetValue(field, out string? v) ? v : null;
            JsonArray items = J.ArrayField(doc, list);
            if (!string.IsNullOrEmpty(value) && !items.Any(t => t?.ToString() == value))
            {
                items.Add(value);
                changed = true;
            }
        }
        if (changed)
            store.Put(pid, "tutorialprogress", doc);
        return Reply.Json(doc);
    }

    /// <summary>
    /// GET /grids/&lt;id&gt;: {"grids":[unlocked area names]}. POST /grids/&lt;id&gt; {grid}: an area
    /// unlocked; POST /grids/remove/&lt;id&gt; {grid}: locked again.
    /// </summary>
    private Reply Grids(Request r)
    {
        bool remove = r.Arg(1) == "remove";
        string? pid = Player(r, remove ? r.Arg(2) : r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("grids", new JsonArray())));
        JsonObject doc = store.Get(pid, "grids") as JsonObject ?? J.Obj(("grids", new JsonArray()));
        JsonArray grids = J.ArrayField(doc, "grids");
        string grid = J.Str(r.Data, "grid");
        if (grid.Length > 0)
        {
            JsonNode? existing = grids.FirstOrDefault(g => g?.ToString() == grid);
            if (remove && existing != null)
                grids.Remove(existing);
            else if (!remove && existing == null)
                grids.Add(grid);
            store.Put(pid, "grids", doc);
        }
        return Reply.Json(doc);
    }

    /// <summary>
    /// GET /colonies/&lt;playerId&gt;: {"colonies":[…]}. POST /colonies, /colonies/&lt;colonyId&gt;
    /// with form "id" (the player) and "data" (one colony): stored by its "id".
    /// </summary>
    private Reply Colonies(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("colonies", new JsonArray())));
        JsonObject doc = store.Get(pid, "colonies") as JsonObject ?? J.Obj(("colonies", new JsonArray()));
        if (r.Data is JsonObject colony)
        {
            if (J.Str(colony, "id").Length == 0 && r.Field("colonyId") is string colonyId)
                colony["id"] = colonyId;
            Upsert(J.ArrayField(doc, "colonies"), colony, "id");
            store.Put(pid, "colonies", doc);
            return Reply.Json(colony);
        }
        return Reply.Json(doc);
    }

    // ---------------------------------------------------------------- boosts and shield

    /// <summary>
    /// GET /buffs/&lt;id&gt;: the active boosts [{buffid, endtime}]. POST /buffs/add/&lt;id&gt; {buffid,
    /// endtime}: one added (or its end moved); POST /buffs/remove/&lt;id&gt; {buffid}: one removed.
    /// </summary>
    private Reply Buffs(Request r)
    {
        string action = r.Arg(1) is "add" or "remove" ? r.Arg(1) : string.Empty;
        string? pid = Player(r, action.Length > 0 ? r.Arg(2) : r.Arg(1));
        if (pid == null)
            return Reply.Json(new JsonArray());
        JsonArray buffs = store.Get(pid, "buffs") as JsonArray ?? new JsonArray();
        string buffId = J.Str(r.Data, "buffid");
        if (action.Length > 0 && buffId.Length > 0)
        {
            int i = IndexOf(buffs, "buffid", buffId);
            if (i >= 0)
                buffs.RemoveAt(i);
            if (action == "add")
                buffs.Add(J.Clone(r.Data));
            store.Put(pid, "buffs", buffs);
        }
        return Reply.Json(buffs);
    }

    /// <summary>
    /// /activate_shield/&lt;id&gt; with "days" and "offer": the shield pack of the store's SHIELD
    /// entries whose yield is that many days, refused while its cooldown runs. The client pays the
    /// pack and saves its balance itself. Answers {valid, endTime, cooldowns}.
    /// </summary>
    private Reply ActivateShield(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        long days = long.TryParse(r.Field("days"), out long d) ? d : 0;
        JsonNode? pack = (data.Tables["store"]["store"] as JsonArray ?? new JsonArray())
            .FirstOrDefault(s => J.Str(s, "category") == "SHIELD" && J.Int(s, "yield") == days);
        if (pid == null || pack == null)
            return Reply.Json(J.Obj(("valid", false)));

        JsonObject profile = Profile(pid);
        JsonObject cooldowns = store.Get(pid, "immunity_cooldown") as JsonObject ?? new JsonObject();
        string key = days.ToString(CultureInfo.InvariantCulture);
        DateTime now = DateTime.UtcNow;
        if (DateTime.TryParse(J.Str(cooldowns, key), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime cdEnd) && cdEnd > now)
            return Reply.Json(J.Obj(("valid", false), ("cooldowns", J.Clone(cooldowns))));

        long shieldEnd = Math.Max(J.UnixNow(), long.TryParse(J.Str(profile, "shield"), out long s) ? s : 0) + days * 24 * 3600;
        profile["shield"] = shieldEnd.ToString(CultureInfo.InvariantCulture);
        store.Put(pid, "profile", profile);
        cooldowns[key] = J.Iso(now.AddSeconds(J.Int(pack, "cooldown")));
        store.Put(pid, "immunity_cooldown", cooldowns);
        return Reply.Json(J.Obj(
            ("valid", true),
            ("endTime", J.Iso(DateTimeOffset.FromUnixTimeSeconds(shieldEnd).UtcDateTime)),
            ("cooldowns", J.Clone(cooldowns))));
    }

    private bool Shielded(string pid) =>
        long.TryParse(J.Str(store.Get(pid, "profile"), "shield"), out long end) && end > J.UnixNow();

    /// <summary>/shield/&lt;id&gt;: {"active": the player's shield has not ended, "shield": its end (unix seconds)}.</summary>
    private Reply Shield(Request r)
    {
        string id = r.Arg(1);
        if (!store.PlayerExists(id))
            return Reply.Json(J.Obj(("active", false)));
        return Reply.Json(J.Obj(("active", Shielded(id)), ("shield", J.Str(store.Get(id, "profile"), "shield"))));
    }
}

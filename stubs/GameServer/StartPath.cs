// Stand-in for the game's server: the start path. /auth makes (or finds) the player of a device,
// hands out a session token in the X-CS-AUTH header and sends the app and game parameters and the
// server clock; /player answers the player id and the profile and takes the profile save; /misc
// answers the key queries; /dataset and /<table> serve the dataset tables.
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    private Reply Auth(Request r)
    {
        string device = r.Field("d") ?? r.DeviceId ?? string.Empty;
        JsonObject devices = store.SharedObject("devices");
        string? pid = device.Length > 0 ? J.Str(devices, device, string.Empty) : null;
        if (!store.PlayerExists(pid))
        {
            // A device the server does not know yet keeps the id its playerId.json names, if any.
            string? backup = r.Field("bckid");
            pid = store.PlayerExists(backup) ? backup : CreatePlayer();
        }
        if (device.Length > 0)
        {
            devices[device] = pid;
            store.PutShared("devices", devices);
        }

        JsonObject profile = Profile(pid!);
        profile["_session_count"] = J.Int(profile, "_session_count") + 1;
        store.Put(pid!, "profile", profile);

        string token = Guid.NewGuid().ToString("N");
        sessions[token] = pid!;
        Reply reply = Reply.Json(J.Obj(
            ("playerId", pid),
            ("support_id", J.Str(profile, "support_id")),
            ("app_parameters", GameData.IdValueList(data.AppParameters, r.Origin)),
            ("game_parameters", GameData.IdValueList(data.GameParameters)),
            ("srvclk", J.IsoNow())));
        reply.Headers["X-CS-AUTH"] = "success=" + token;
        return reply;
    }

    /// <summary>A new player from Data/new_player.json: the profile and the other starting documents.</summary>
    private string CreatePlayer(string? id = null)
    {
        string pid = id ?? Store.NewId();
        foreach (var (doc, node) in data.NewPlayer)
        {
            JsonNode? copy = J.Clone(node);
            if (doc == "profile" && copy is JsonObject profile)
            {
                profile["playerid"] = pid;
                profile["_id"] = pid;
                profile["created"] = J.IsoNow();
                profile["support_id"] = Guid.NewGuid().ToString();
            }
            if (doc == "buildings" && copy is JsonArray buildings)
            {
                foreach (JsonNode? b in buildings)
                    if (b is JsonObject o && J.Str(o, "_id").Length == 0)
                        o["_id"] = Guid.NewGuid().ToString();
            }
            store.Put(pid, doc, copy);
        }
        Console.WriteLine("new player " + pid);
        return pid;
    }

    private JsonObject Profile(string pid) => J.ObjectOrNew(store.Get(pid, "profile"));

    /// <summary>A player's name as shown (the profile keeps it so).</summary>
    private string NameOf(string pid) => J.Str(store.Get(pid, "profile"), "name");

    private Reply PlayerPath(Request r)
    {
        if (r.Seg.Length == 1)
        {
            // The player id query: the sender's id, or a new player when the sender is unknown.
            string? me = Me(r);
            if (me == null)
            {
                me = CreatePlayer();
                if (!string.IsNullOrEmpty(r.DeviceId))
                {
                    JsonObject devices = store.SharedObject("devices");
                    devices[r.DeviceId] = me;
                    store.PutShared("devices", devices);
                }
            }
            return Reply.Json(J.Obj(("version", 1), ("playerid", me)));
        }
        if (r.Arg(2) == "invitation")
            return TribeInvitations(r);

        string? pid = Player(r, r.Arg(1));
        if (pid == null || (!r.HasData && !store.PlayerExists(r.Arg(1))))
            return Reply.Json(J.Obj(("error", "no such player")));
        JsonObject profile = Profile(pid);
        if (r.Data is JsonObject save)
        {
            // The save carries the fields the client keeps; the ones it does not send stay. The
            // name comes URL-escaped, as to /playeridentity, and is kept as shown.
            foreach (var field in save)
                profile[field.Key] = field.Key == "name" ? Unescape(J.Str(save, "name")) : J.Clone(field.Value);
            profile["playerid"] = pid;
            profile["_id"] = pid;
            store.Put(pid, "profile", profile);
        }
        return Reply.Json(profile);
    }

    private Reply Login(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("error", "no such player")));
        return Reply.Json(Profile(pid));
    }

    /// <summary>/reset/&lt;id&gt;: the player starts over under the same id.</summary>
    private Reply Reset(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        store.DeletePlayer(pid);
        CreatePlayer(pid);
        return Reply.Empty();
    }

    /// <summary>
    /// /check_name and /playeridentity {name (URL-escaped, as the client sends it)}: a name is free
    /// unless another player has it; playeridentity also sets it.
    /// </summary>
    private Reply CheckName(Request r, bool set)
    {
        string? pid = Player(r, r.Arg(1));
        string name = Unescape(J.Str(r.Data, "name"));
        bool taken = store.Players().Any(other => other != pid && NameOf(other) == name);
        bool available = name.Length > 0 && !taken;
        if (available && set && pid != null)
        {
            JsonObject profile = Profile(pid);
            profile["name"] = name;
            store.Put(pid, "profile", profile);
        }
        return Reply.Json(J.Obj(("available", available), ("name", name)));
    }

    /// <summary>The key queries: {"key":K,"value":V}, with a null value for a key the server does not hold.</summary>
    private Reply Misc(string key)
    {
        JsonNode? value = data.Misc.TryGetPropertyValue(key, out JsonNode? v) ? J.Clone(v) : null;
        return Reply.Json(J.Obj(("key", key), ("value", value)));
    }

    private Reply Dataset()
    {
        JsonObject all = new JsonObject();
        foreach (var (name, table) in data.Tables)
            all[name] = J.Clone(table);
        return Reply.Json(all);
    }
}

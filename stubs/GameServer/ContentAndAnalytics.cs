// Stand-in for the game's content host and analytics server, served by the game-server stand-in
// under /content and /analytics (the app parameters s3_bucketv_<major>_<minor> and analytics_url
// point the client here). The content catalog lists no packs: the stand-in holds no content packs
// (no art), so a pack is answered 404. The analytics server hands out a player's retention id and
// keeps the sessions and event batches the client reports; a post whose checksum does not match
// its text is refused.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    /// <summary>GET /content/&lt;platform&gt;/catalog.txt: the catalog; any pack: 404.</summary>
    private static Reply Content(Request r)
    {
        if (r.Seg.Length == 3 && r.Arg(2) == "catalog.txt")
            return new Reply(string.Empty);
        return new Reply(J.Text(J.Obj(("error", "no such content pack")))) { Status = 404 };
    }

    /// <summary>POST /analytics/retention (pid): the player's retention id. POST /analytics (data, _chk): a session or an event batch.</summary>
    private Reply Analytics(Request r)
    {
        if (r.Arg(1) == "retention")
        {
            string? pid = Player(r, r.Field("pid"));
            if (pid == null)
                return new Reply(J.Text(J.Obj(("error", "no such player")))) { Status = 404 };
            JsonObject profile = Profile(pid);
            if (J.Str(profile, "retention_id").Length == 0)
            {
                profile["retention_id"] = Guid.NewGuid().ToString("N");
                store.Put(pid, "profile", profile);
            }
            return Reply.Json(J.Obj(("rid", J.Str(profile, "retention_id"))));
        }
        string text = r.Field("data") ?? string.Empty;
        JsonNode? data = J.Parse(text);
        JsonNode? batch = data?["event"];
        if (r.Field("_chk") != Md5(text + "AnalyticData"))
            return new Reply(J.Text(J.Obj(("error", "checksum mismatch")))) { Status = 400 };
        JsonNode? report = batch ?? data?["session"];
        string? owner = Player(r, J.Str(report, "pid"));
        if (report == null || owner == null)
            return new Reply(J.Text(J.Obj(("error", "no such player")))) { Status = 400 };
        string doc = batch != null ? "analytics_events" : "analytics_sessions";
        JsonArray kept = store.Get(owner, doc) as JsonArray ?? new JsonArray();
        if (batch?["events"] is JsonArray events)
            foreach (JsonNode? e in events)
                kept.Add(J.Clone(e));
        else
            kept.Add(J.Clone(report));
        store.Put(owner, doc, kept);
        return Reply.Empty();
    }

    private static string Md5(string text)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}

// Stand-in for the game's server: reads each request (path, query, url-encoded form, the session
// header) and routes it by its first path segment. Requests are handled one at a time under one
// lock, so the player files are never written by two requests at once. An unknown path is logged
// and answered with an empty JSON object.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

/// <summary>One request as the client's WWW sends it.</summary>
internal sealed class Request
{
    internal string Method = "GET";
    internal string Path = "/";
    internal string[] Seg = Array.Empty<string>();
    internal readonly Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.Ordinal);
    internal readonly Dictionary<string, string> Form = new Dictionary<string, string>(StringComparer.Ordinal);
    internal string? Token;
    internal string? DeviceId;
    /// <summary>This server's own address as the client reached it, e.g. http://127.0.0.1:5000.</summary>
    internal string Origin = string.Empty;

    internal string Arg(int index) => index < Seg.Length ? Seg[index] : string.Empty;

    internal string? Field(string name) => Form.TryGetValue(name, out string? v) ? v : Query.TryGetValue(name, out v) ? v : null;

    internal bool HasData => Form.ContainsKey("data");

    /// <summary>The JSON the client puts in the form field "data".</summary>
    internal JsonNode? Data => J.Parse(Field("data"));
}

/// <summary>What goes back: a status, extra headers and a body.</summary>
internal sealed class Reply
{
    internal int Status = 200;
    internal string Body;
    internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

    internal Reply(string body) { Body = body; }

    internal static Reply Json(JsonNode? node) => new Reply(J.Text(node));

    internal static Reply Empty() => new Reply("{}");
}

internal sealed partial class Server
{
    private readonly GameData data;
    private readonly Store store;
    private readonly object gate = new object();
    /// <summary>Session tokens handed out on /auth (the X-CS-AUTH header) → player id.</summary>
    private readonly Dictionary<string, string> sessions = new Dictionary<string, string>(StringComparer.Ordinal);
    /// <summary>When each player last sent a request, for /playeractive.</summary>
    private readonly Dictionary<string, DateTime> lastSeen = new Dictionary<string, DateTime>(StringComparer.Ordinal);

    internal Server(GameData data, Store store)
    {
        this.data = data;
        this.store = store;
    }

    internal void Handle(HttpListenerContext context)
    {
        Reply reply;
        Request request = new Request();
        try
        {
            request = Read(context.Request);
            lock (gate)
            {
                string? me = Me(request);
                if (me != null)
                    lastSeen[me] = DateTime.UtcNow;
                reply = Route(request);
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("error on " + request.Method + " " + request.Path + ": " + e);
            reply = new Reply(J.Text(J.Obj(("error", e.Message)))) { Status = 500 };
        }
        Console.WriteLine(request.Method + " " + context.Request.Url?.PathAndQuery + " -> " + reply.Status);
        try
        {
            byte[] body = Encoding.UTF8.GetBytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json; charset=utf-8";
            foreach (var header in reply.Headers)
                context.Response.Headers[header.Key] = header.Value;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (HttpListenerException)
        {
            // The client went away.
        }
    }

    private static Request Read(HttpListenerRequest http)
    {
        Request r = new Request { Method = http.HttpMethod.ToUpperInvariant() };
        Uri url = http.Url!;
        r.Origin = url.Scheme + "://" + url.Authority;
        r.Path = url.AbsolutePath;
        r.Seg = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        ParsePairs(url.Query.TrimStart('?'), r.Query);

        string body;
        using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        if (body.Length > 0)
        {
            string contentType = http.ContentType ?? string.Empty;
            if (contentType.Contains("json", StringComparison.OrdinalIgnoreCase))
                r.Form["data"] = body;
            else
                ParsePairs(body, r.Form);
        }

        string? auth = http.Headers["X-CS-Auth"];
        if (!string.IsNullOrEmpty(auth))
            r.Token = auth.Replace("success=", string.Empty).Trim();
        string? basic = http.Headers["Authorization"];
        if (basic != null && basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                string pair = Encoding.ASCII.GetString(Convert.FromBase64String(basic.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                r.DeviceId = colon >= 0 ? pair.Substring(0, colon) : pair;
            }
            catch (FormatException)
            {
            }
        }
        return r;
    }

    /// <summary>application/x-www-form-urlencoded pairs, as WWWForm writes them.</summary>
    private static void ParsePairs(string text, Dictionary<string, string> into)
    {
        foreach (string part in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            string key = eq >= 0 ? part.Substring(0, eq) : part;
            string value = eq >= 0 ? part.Substring(eq + 1) : string.Empty;
            into[Unescape(key)] = Unescape(value);
        }
    }

    private static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    /// <summary>The player who sent the request: by session token, else by the device id of /auth.</summary>
    private string? Me(Request r)
    {
        if (r.Token != null && sessions.TryGetValue(r.Token, out string? pid) && store.PlayerExists(pid))
            return pid;
        if (!string.IsNullOrEmpty(r.DeviceId))
        {
            string? byDevice = J.Str(store.SharedObject("devices"), r.DeviceId, string.Empty);
            if (store.PlayerExists(byDevice))
                return byDevice;
        }
        return null;
    }

    /// <summary>
    /// The player a request is about: the id in the path when it names a player, else the
    /// "plrId" or "id" form field, else the sender.
    /// </summary>
    private string? Player(Request r, string? pathId)
    {
        if (store.PlayerExists(pathId))
            return pathId;
        foreach (string field in new[] { "plrId", "id" })
        {
            string? v = r.Field(field);
            if (store.PlayerExists(v))
                return v;
        }
        return Me(r);
    }

    private Reply Route(Request r)
    {
        string head = r.Arg(0);
        // GET /<table>: a dataset table (/buildings, /powerups and /cards also have player paths).
        if (r.Seg.Length == 1 && !r.HasData && data.Tables.TryGetValue(head, out JsonNode? table))
            return Reply.Json(J.Clone(table));
        switch (head)
        {
            case "ping": return new Reply(string.Empty);
            case "content": return Content(r);
            case "analytics": return Analytics(r);
            case "auth": return Auth(r);
            case "player": return PlayerPath(r);
            case "login":
            case "activate_online": return Login(r);
            case "reset": return Reset(r);
            case "check_name": return CheckName(r, false);
            case "playeridentity": return CheckName(r, true);
            case "misc": return Misc(r.Arg(1));
            case "dataset": return Dataset();
            case "buildings": return Buildings(r);
            case "removebuilding":
            case "removegiftbarrel":
            case "removespecialgift": return RemoveBuilding(r);
            case "units": return Units(r);
            case "upgrades_v2": return Doc(r, "upgrades_v2", r.Arg(1), "upgrades", "unit", "type");
            case "consumable_upgrades": return Doc(r, "consumable_upgrades", r.Arg(1), "upgrades", "type");
            case "ongoing_upgrades": return Doc(r, "ongoing_upgrades", r.Arg(1), "upgrades", "unit_type", "upgrade_type");
            case "brewing_consumables": return Doc(r, "brewing_consumables", r.Arg(1), "consumables");
            case "tokens": return Doc(r, "tokens", r.Arg(1), "tokens", "type");
            case "immunity_cooldown": return ImmunityCooldown(r);
            case "powerups": return Powerups(r);
            case "leaders": return Leaders(r);
            case "tutorialprogress": return TutorialProgress(r);
            case "grids": return Grids(r);
            case "colonies": return Colonies(r);
            case "events":
            case "skull_track": return Log(r, head);
            case "buffstats": return Reply.Json(J.Clone(data.BuffStats));
            case "buffs": return Buffs(r);
            case "activate_shield": return ActivateShield(r);
            case "shield": return Shield(r);
            case "cardsystem": return CardSystem(r);
            case "cards": return DailyCardGame(r);
            case "dailychest": return DailyChest(r);
            case "target": return Target(r);
            case "playeractive": return PlayerActive(r);
            case "underattack": return UnderAttack(r);
            case "availableloot": return AvailableLoot(r);
            case "available_glory": return AvailableGlory(r);
            case "beginattack": return BeginAttack(r);
            case "afterattack": return AfterAttack(r);
            case "notoriety": return Notoriety(r);
            case "activate_pvp": return ActivatePvp(r);
            case "attack": return Attack(r);
            case "attachreplay": return AttachReplay(r);
            case "replay": return SaveReplay(r);
            case "replaydata": return ReplayData(r);
            case "replayid": return ReplayId(r);
            case "my_league":
            case "player_league_info": return League(r);
            case "league_top_list": return LeagueTopList(r);
            case "random_league_target": return RandomLeagueTarget(r);
            case "join_league": return JoinLeague(r);
            case "brawl_result": return BrawlResult(r);
            case "collect_league_skulls": return CollectLeagueSkulls(r);
            case "players":
            case "top_player_list": return TopList(r);
            case "top_local_list": return TopLocalList(r);
            case "prev_players":
            case "next_players": return PlayersAround(r);
            case "triberank": return TribeRank(r);
            case "tribes": return Tribes(r);
            case "tribemembers": return TribeMembers(r);
            case "is_invited": return IsInvited(r);
            case "player_search": return PlayerSearch(r);
            case "gang_consumable": return GangConsumable(r);
            case "chat": return GlobalChat(r);
            case "tribechat": return TribeChat(r);
            case "get_message": return GetPrivateMessages(r);
            case "send_message": return SendPrivateMessage(r);
            case "messages": return Messages(r);
            case "count_message": return CountMessages(r);
            case "create_message": return CreateBroadcast(r);
            case "report": return Log(r, "reports");
            case "friends": return Friends(r);
            case "friendsAndTribeCount": return FriendsAndTribeCount(r);
            case "isFriendOrGang": return IsFriendOrGang(r);
            case "cangift":
            case "cangiftToFriendOrGang": return CanGift(r);
            case "gift_amounts": return GiftAmounts(r);
            case "give_gift": return GiveGift(r);
            case "gift_given_special_event": return Log(r, "special_gifts");
            case "dailyMissions_v2": return DailyMissions(r, false);
            case "dailyMissionsSwap_v2": return SwapDailyMission(r);
            case "dailyMissionsAfterSwap_v2": return DailyMissions(r, true);
            case "deleteDailyMission": return DeleteDailyMission(r);
            case "userDailyMission": return UserDailyMission(r);
            case "missions": return Missions(r);
            case "offers": return Offers(r);
            case "offer_purchased": return OfferPurchased(r);
            case "purchase_made": return Log(r, "purchases");
            case "receipt": return Receipt(r);
        }
        Console.WriteLine("unknown path: " + r.Method + " " + r.Path + (r.Form.Count > 0 ? " fields " + string.Join(",", r.Form.Keys) : string.Empty));
        return Reply.Empty();
    }

    /// <summary>Appends what the client reports (events, skull tracking, reports …) to a per-player log.</summary>
    private Reply Log(Request r, string doc)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        JsonArray log = store.Get(pid, doc) as JsonArray ?? new JsonArray();
        JsonObject entry = new JsonObject { ["path"] = r.Path, ["created"] = J.IsoNow() };
        foreach (var field in r.Form)
            entry[field.Key] = field.Key == "data" ? J.Parse(field.Value) ?? JsonValue.Create(field.Value) : JsonValue.Create(field.Value);
        log.Add(entry);
        store.Put(pid, doc, log);
        return Reply.Empty();
    }
}

// Stand-in for the game's server: friends, gifts, chat, messages and tribes. Friend lists are kept
// per player (friends.json); requests, chat lines, private messages, broadcasts, tribes and gang
// consumable requests are kept in <dataDir>/shared/. A chat line that is posted is there when the
// chat is read again.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    // ---------------------------------------------------------------- friends

    private List<string> FriendIds(string pid) =>
        (store.Get(pid, "friends") as JsonArray ?? new JsonArray()).Select(f => f?.ToString() ?? string.Empty).Where(store.PlayerExists).ToList();

    private void SetFriend(string a, string b, bool friends)
    {
        foreach (var (x, y) in new[] { (a, b), (b, a) })
        {
            List<string> list = FriendIds(x);
            list.Remove(y);
            if (friends)
                list.Add(y);
            store.Put(x, "friends", J.Arr(list.Select(id => (JsonNode?)id)));
        }
    }

    /// <summary>
    /// /friends/&lt;id&gt; (form start, limit): {"results":[friends]}. /friends/request/&lt;id&gt;: GET the
    /// open requests {"requests","accepted"}, POST {to, message} a new one.
    /// /friends/request/accept|reject/&lt;id&gt; {from}. /friends/remove/&lt;id&gt; (form friendId).
    /// /friends/addfacebook/&lt;id&gt; {ids}: the players with those Facebook ids become friends.
    /// </summary>
    private Reply Friends(Request r)
    {
        switch (r.Arg(1))
        {
            case "request": return FriendRequests(r);
            case "remove":
            {
                string? pid = Player(r, r.Arg(2));
                string other = r.Field("friendId") ?? string.Empty;
                if (pid != null && store.PlayerExists(other))
                    SetFriend(pid, other, false);
                return FriendList(pid, 0, 100);
            }
            case "addfacebook":
            {
                string? pid = Player(r, r.Arg(2));
                if (pid == null)
                    return FriendList(null, 0, 100);
                HashSet<string> ids = (r.Data?["ids"] as JsonArray ?? new JsonArray()).Select(i => i?.ToString() ?? string.Empty).Where(i => i.Length > 0).ToHashSet();
                foreach (string other in store.Players())
                    if (other != pid && ids.Contains(J.Str(store.Get(other, "profile"), "facebook_id")))
                        SetFriend(pid, other, true);
                return FriendList(pid, 0, 100);
            }
        }
        int start = int.TryParse(r.Field("start"), out int s) ? s : 0;
        int limit = int.TryParse(r.Field("limit"), out int l) && l > 0 ? l : 100;
        return FriendList(Player(r, r.Arg(1)), start, limit);
    }

    private Reply FriendList(string? pid, int start, int limit)
    {
        JsonArray results = new JsonArray();
        if (pid != null)
        {
            foreach (string friend in FriendIds(pid).Skip(Math.Max(0, start)).Take(limit))
            {
                JsonObject entry = PlayerEntry(friend);
                entry["friend_type"] = "IN_GAME";
                results.Add(entry);
            }
        }
        return Reply.Json(J.Obj(("results", results)));
    }

    private Reply FriendRequests(Request r)
    {
        JsonObject shared = store.SharedObject("friend_requests");
        JsonArray requests = J.ArrayField(shared, "requests");
        string action = r.Arg(2) is "accept" or "reject" ? r.Arg(2) : string.Empty;
        string? me = Player(r, action.Length > 0 ? r.Arg(3) : r.Arg(2));
        if (me == null)
            return Reply.Json(J.Obj(("requests", new JsonArray()), ("accepted", new JsonArray())));

        if (action.Length > 0)
        {
            string from = J.Str(r.Data, "from");
            JsonNode? request = requests.FirstOrDefault(q => J.Str(q, "from") == from && J.Str(q, "to") == me && J.Str(q, "state") == "open");
            if (request != null)
            {
                request["state"] = action == "accept" ? "accepted" : "rejected";
                if (action == "accept")
                    SetFriend(me, from, true);
                store.PutShared("friend_requests", shared);
            }
            return Reply.Empty();
        }
        if (r.Data is JsonObject ask)
        {
            string to = J.Str(ask, "to");
            if (!store.PlayerExists(to) || to == me)
                return Reply.Json(J.Obj(("error", "no such player")));
            // Already friends (a request of the other one was just accepted): the friend.
            if (FriendIds(me).Contains(to))
                return Reply.Json(PlayerEntry(to));
            JsonObject request = J.Obj(
                ("_id", Store.NewId()), ("from", me), ("to", to), ("message", J.Str(ask, "message")),
                ("name", NameOf(me)), ("tribe", J.Str(store.Get(me, "profile"), "tribe")), ("state", "open"), ("created", J.IsoNow()));
            requests.Add(request);
            store.PutShared("friend_requests", shared);
            return Reply.Json(request);
        }

        // Open requests to or from the player; requests the player sent that were accepted are
        // reported once.
        JsonArray open = J.Arr(requests.Where(q => J.Str(q, "state") == "open" && (J.Str(q, "from") == me || J.Str(q, "to") == me)).Select(q => J.Clone(q)));
        JsonArray accepted = new JsonArray();
        foreach (JsonNode? q in requests.Where(q => J.Str(q, "state") == "accepted" && J.Str(q, "from") == me && !J.Bool(q, "reported")))
        {
            accepted.Add(J.Clone(q));
            q!["reported"] = true;
        }
        if (accepted.Count > 0)
            store.PutShared("friend_requests", shared);
        return Reply.Json(J.Obj(("requests", open), ("accepted", accepted)));
    }

    private bool SameTribe(string a, string b)
    {
        string ta = J.Str(store.Get(a, "profile"), "tribe");
        return ta.Length > 0 && ta == J.Str(store.Get(b, "profile"), "tribe");
    }

    /// <summary>/friendsAndTribeCount/&lt;id&gt;: {"friends", "tribeMembers"}.</summary>
    private Reply FriendsAndTribeCount(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("friends", 0), ("tribeMembers", 0)));
        return Reply.Json(J.Obj(("friends", FriendIds(pid).Count), ("tribeMembers", store.Players().Count(o => o != pid && SameTribe(pid, o)))));
    }

    /// <summary>/isFriendOrGang/&lt;id&gt;?recipient=: {"value": 1 friend + 2 same tribe}.</summary>
    private Reply IsFriendOrGang(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        string other = r.Field("recipient") ?? string.Empty;
        if (pid == null || !store.PlayerExists(other))
            return Reply.Json(J.Obj(("value", 0)));
        int value = (FriendIds(pid).Contains(other) ? 1 : 0) + (SameTribe(pid, other) ? 2 : 0);
        return Reply.Json(J.Obj(("value", value)));
    }

    // ---------------------------------------------------------------- gifts

    private string GiftKey(string from, string to) => from + ":" + to + ":" + DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// /cangift/&lt;id&gt;?recipient=: {"available":"1"} while no gift went to that player today;
    /// /cangiftToFriendOrGang/&lt;id&gt;?recipient=: the same as a number, and only for a friend or tribe mate.
    /// </summary>
    private Reply CanGift(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        string other = r.Field("recipient") ?? string.Empty;
        bool can = pid != null && store.PlayerExists(other) && other != pid && !store.SharedObject("gifts").ContainsKey(GiftKey(pid, other));
        if (r.Arg(0) == "cangiftToFriendOrGang")
        {
            can = can && (FriendIds(pid!).Contains(other) || SameTribe(pid!, other));
            return Reply.Json(J.Obj(("available", can ? 1 : 0)));
        }
        return Reply.Json(J.Obj(("available", can ? "1" : "0")));
    }

    /// <summary>/gift_amounts/&lt;id&gt;/&lt;friend&gt;: the most gold and rum that may be given, a tenth of the giver's.</summary>
    private Reply GiftAmounts(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Json(J.Obj(("gold", 0), ("rum", 0)));
        JsonObject p = Profile(pid);
        return Reply.Json(J.Obj(("gold", J.Int(p, "gold") / 10), ("rum", J.Int(p, "rum") / 10)));
    }

    /// <summary>
    /// /give_gift/&lt;id&gt; {receiver, gold, rum, skulls, message}: a treasure chest (a GIFT_BARREL
    /// building with the amounts as "gold|rum|skulls", the giver and his message) is buried beside
    /// the receiver's mansion, for him to dig up; one gift a day to each player.
    /// </summary>
    private Reply GiveGift(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        JsonNode? gift = r.Data;
        string to = J.Str(gift, "receiver");
        JsonObject gifts = store.SharedObject("gifts");
        if (pid == null || !store.PlayerExists(to) || to == pid || gifts.ContainsKey(GiftKey(pid, to)))
            return Reply.Json(J.Obj(("error", "gift not possible")));
        JsonArray buildings = store.Get(to, "buildings") as JsonArray ?? new JsonArray();
        JsonNode? mansion = buildings.FirstOrDefault(b => J.Str(b, "building") == "MANSION")?["position"];
        buildings.Add(J.Obj(("_id", Guid.NewGuid().ToString()), ("building", "GIFT_BARREL"), ("level", 1), ("forceToGrid", false), ("hitpoints", 100),
            ("position", J.Obj(("x", J.Num(mansion, "x") + 4), ("y", J.Num(mansion, "y")), ("z", J.Num(mansion, "z")))),
            ("rotation", J.Obj(("x", 0), ("y", 0), ("z", 0), ("w", 1))),
            ("messageauthor", pid), ("messageauthorname", NameOf(pid)), ("messagetext", Uri.EscapeDataString(J.Str(gift, "message"))),
            ("giftamounts", string.Join("|", new[] { "gold", "rum", "skulls" }.Select(c => Math.Max(0, J.Int(gift, c)))))));
        store.Put(to, "buildings", buildings);
        gifts[GiftKey(pid, to)] = J.Clone(gift);
        store.PutShared("gifts", gifts);
        return Reply.Json(J.Obj(("success", true)));
    }

    // ---------------------------------------------------------------- chat and messages

    /// <summary>A chat line; "created" in seconds since 1970 (as text), as the chat reads it.</summary>
    private JsonObject ChatLine(string sender, string message) => J.Obj(
        ("_id", Store.NewId()),
        ("created", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)),
        ("sender_id", sender),
        ("sender_name", NameOf(sender)),
        ("message", message),
        ("tribe", J.Str(store.Get(sender, "profile"), "tribe")));

    /// <summary>Lines after the one named by "from", newest first, at most 50.</summary>
    private static JsonArray LinesAfter(JsonArray lines, string? from, Func<JsonNode?, bool>? filter = null)
    {
        int start = 0;
        if (!string.IsNullOrEmpty(from))
            start = IndexOf(lines, "_id", from) + 1;
        return J.Arr(lines.Skip(start).Where(l => filter == null || filter(l)).Reverse().Take(50).Select(l => J.Clone(l)));
    }

    /// <summary>GET /chat?from=&lt;lastId&gt;: the global chat lines after lastId. POST /chat/&lt;id&gt; (form message): a new line.</summary>
    private Reply GlobalChat(Request r)
    {
        JsonObject chat = store.SharedObject("chat");
        JsonArray lines = J.ArrayField(chat, "lines");
        string? message = r.Field("message");
        if (r.Seg.Length > 1 && message != null)
        {
            string? pid = Player(r, r.Arg(1));
            if (pid == null)
                return Reply.Json(J.Obj(("error", "no player")));
            JsonObject line = ChatLine(pid, message);
            lines.Add(line);
            store.PutShared("chat", chat);
            return Reply.Json(line);
        }
        return Reply.Json(LinesAfter(lines, r.Field("from")));
    }

    /// <summary>
    /// GET /tribechat/&lt;id&gt;/&lt;tribe&gt;[/donations]?from=: the tribe's lines after "from" (only
    /// donation requests with /donations). POST /tribechat/&lt;tribe&gt;/&lt;id&gt; (form message): a new line.
    /// </summary>
    private Reply TribeChat(Request r)
    {
        JsonObject chats = store.SharedObject("tribechat");
        string? message = r.Field("message");
        if (message != null)
        {
            string tribe = r.Arg(1);
            string? pid = Player(r, r.Arg(2));
            if (pid == null)
                return Reply.Json(J.Obj(("error", "no player")));
            JsonObject line = ChatLine(pid, message);
            J.ArrayField(chats, tribe).Add(line);
            store.PutShared("tribechat", chats);
            return Reply.Json(line);
        }
        JsonArray lines = chats[r.Arg(2)] as JsonArray ?? new JsonArray();
        bool donations = r.Arg(3) == "donations";
        return Reply.Json(LinesAfter(lines, r.Field("from"), donations ? l => J.Str(l, "donation").Length > 0 : null));
    }

    /// <summary>
    /// POST /get_message/&lt;x&gt; (amount, other_player, offset): the private messages between the
    /// sender and other_player, newest first; the sender has now read those sent to him.
    /// </summary>
    private Reply GetPrivateMessages(Request r)
    {
        string? me = Me(r);
        string other = r.Field("other_player") ?? string.Empty;
        int amount = int.TryParse(r.Field("amount"), out int a) && a > 0 ? a : 20;
        JsonObject shared = store.SharedObject("private_messages");
        JsonArray lines = J.ArrayField(shared, "lines");
        List<JsonNode?> between = lines.Where(l =>
            (J.Str(l, "sender_id") == me && J.Str(l, "receiver") == other) ||
            (J.Str(l, "sender_id") == other && J.Str(l, "receiver") == me)).ToList();
        int start = 0;
        string? offset = r.Field("offset");
        if (!string.IsNullOrEmpty(offset))
            start = between.FindIndex(l => J.Str(l, "_id") == offset) + 1;
        JsonArray page = J.Arr(between.Skip(start).Reverse().Take(amount).Select(l => J.Clone(l)));
        // What the receiver has read no longer counts in /count_message.
        foreach (JsonNode? l in between.Where(l => J.Str(l, "receiver") == me && !J.Bool(l, "read")))
            l!["read"] = true;
        store.PutShared("private_messages", shared);
        return Reply.Json(page);
    }

    /// <summary>POST /send_message/&lt;x&gt; (message, name, receiver): a private message.</summary>
    private Reply SendPrivateMessage(Request r)
    {
        string? me = Me(r);
        string to = r.Field("receiver") ?? string.Empty;
        if (me == null || !store.PlayerExists(to))
            return Reply.Json(J.Obj(("error", "no such player")));
        JsonObject shared = store.SharedObject("private_messages");
        JsonObject line = ChatLine(me, r.Field("message") ?? string.Empty);
        line["receiver"] = to;
        line["read"] = false;
        J.ArrayField(shared, "lines").Add(line);
        store.PutShared("private_messages", shared);
        return Reply.Json(line);
    }

    /// <summary>/count_message/&lt;id&gt;: {"count": unread private messages to the player}.</summary>
    private Reply CountMessages(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        int count = pid == null ? 0 : J.ArrayField(store.SharedObject("private_messages"), "lines").Count(l => J.Str(l, "receiver") == pid && !J.Bool(l, "read"));
        return Reply.Json(J.Obj(("count", count)));
    }

    /// <summary>/messages/&lt;id&gt;: {"message": the newest broadcast the player has not been given yet, or null}.</summary>
    private Reply Messages(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        JsonArray broadcasts = J.ArrayField(store.SharedObject("broadcasts"), "messages");
        if (pid == null || broadcasts.Count == 0)
            return Reply.Json(J.Obj(("message", null)));
        JsonNode? newest = broadcasts[broadcasts.Count - 1];
        JsonObject profile = Profile(pid);
        if (J.Str(profile, "last_broadcast") == J.Str(newest, "_id"))
            return Reply.Json(J.Obj(("message", null)));
        profile["last_broadcast"] = J.Str(newest, "_id");
        store.Put(pid, "profile", profile);
        return Reply.Json(J.Obj(("message", J.Clone(newest))));
    }

    /// <summary>/create_message/&lt;id&gt; (the development tool): a broadcast from the fields posted.</summary>
    private Reply CreateBroadcast(Request r)
    {
        JsonObject shared = store.SharedObject("broadcasts");
        JsonObject message = r.Data as JsonObject ?? new JsonObject();
        foreach (var field in r.Form.Where(f => f.Key != "data"))
            message[field.Key] = field.Value;
        message["_id"] = Store.NewId();
        message["created"] = J.IsoNow();
        J.ArrayField(shared, "messages").Add(message);
        store.PutShared("broadcasts", shared);
        return Reply.Json(message);
    }

    // ---------------------------------------------------------------- tribes

    private JsonObject TribesDoc() => store.SharedObject("tribes");

    private JsonObject? Tribe(JsonObject tribes, string id) => tribes[id] as JsonObject;

    /// <summary>A tribe as the client reads it, its members with their role and player fields.</summary>
    private JsonObject TribeView(JsonObject tribe)
    {
        JsonObject view = (JsonObject)J.Clone(tribe)!;
        JsonArray members = new JsonArray();
        long notoriety = 0;
        foreach (JsonNode? m in tribe["members"] as JsonArray ?? new JsonArray())
        {
            string id = J.Str(m, "id");
            if (!store.PlayerExists(id))
                continue;
            JsonObject entry = PlayerEntry(id);
            entry["id"] = id;
            entry["role"] = J.Str(m, "role", "MEMBER");
            notoriety += J.Int(entry, "notoriety");
            members.Add(entry);
        }
        view["members"] = members;
        view["notoriety"] = notoriety;
        // The applicants as players, their id as "id".
        view["applications"] = J.Arr((tribe["applications"] as JsonArray ?? new JsonArray())
            .Select(a => a?.ToString() ?? string.Empty).Where(store.PlayerExists)
            .Select(a => { JsonObject entry = PlayerEntry(a); entry["id"] = a; return (JsonNode?)entry; }));
        return view;
    }

    private void SetTribe(string pid, string tribe) => SetProfileField(pid, "tribe", tribe);

    /// <summary>
    /// GET /tribes: {"tribes","results"} all tribes; ?search= by name (base64), &amp;open=true only
    /// those anyone may join at once. POST /tribes {name, …}
    /// (form id): a new tribe led by that player, answered {"tribe"}. GET /tribes/&lt;id&gt;: the
    /// tribe. POST /tribes/&lt;id&gt; {action, playerid …}: requestjoin, fastjoin, acceptjoin,
    /// rejectjoin, leave, kick, promote (promoter), demote (demoter), updateinfo; answered with the
    /// tribe and its id as "tribe". /tribes/&lt;id&gt;/invite (form playerid); /tribes/&lt;player&gt;/requests:
    /// the tribes the player applied to or was invited by. A tribe's applicants come as players.
    /// </summary>
    private Reply Tribes(Request r)
    {
        JsonObject tribes = TribesDoc();
        if (r.Seg.Length == 1)
        {
            if (r.Data is JsonObject created)
            {
                string? founder = Player(r, null);
                if (founder == null)
                    return Reply.Json(J.Obj(("error", "no player")));
                string name = J.Str(created, "name");
                if (name.Length == 0 || tribes.Any(t => J.Str(t.Value, "name") == name))
                    return Reply.Json(J.Obj(("error", "name taken")));
                string id = Store.NewId();
                created["_id"] = id;
                created["leader"] = founder;
                created["created"] = J.IsoNow();
                created["members"] = J.Arr(new JsonNode?[] { J.Obj(("id", founder), ("role", "LEADER")) });
                created["applications"] = new JsonArray();
                created["invitations"] = new JsonArray();
                tribes[id] = created;
                store.PutShared("tribes", tribes);
                SetTribe(founder, id);
                return Reply.Json(J.Obj(("tribe", id)));
            }
            string search = FromBase64(r.Field("search") ?? string.Empty);
            bool open = r.Field("open") == "true";
            JsonArray list = J.Arr(tribes
                .Where(t => search.Length == 0 || J.Str(t.Value, "name").Contains(search, StringComparison.OrdinalIgnoreCase))
                .Where(t => !open || J.Bool(t.Value, "fast_join"))
                .Select(t => (JsonNode?)TribeView((JsonObject)t.Value!)));
            return Reply.Json(J.Obj(("tribes", list), ("results", J.Clone(list))));
        }

        string tribeId = r.Arg(1);
        // /tribes/<playerId>/requests: the tribes the player applied to or was invited by.
        if (r.Arg(2) == "requests" && store.PlayerExists(tribeId))
            return Reply.Json(J.Arr(tribes.Select(t => (JsonObject)t.Value!)
                .Where(t => J.ArrayField(t, "applications").Concat(J.ArrayField(t, "invitations")).Any(a => a?.ToString() == tribeId))
                .Select(t => (JsonNode?)TribeView(t))));
        JsonObject? tribe = Tribe(tribes, tribeId);
        if (tribe == null)
            return Reply.Json(J.Obj(("error", "no such tribe")));
        JsonArray members = J.ArrayField(tribe, "members");
        JsonArray applications = J.ArrayField(tribe, "applications");
        JsonArray invitations = J.ArrayField(tribe, "invitations");

        JsonNode? posted = r.Data;
        string player = J.Str(posted, "playerid", r.Field("playerid") ?? string.Empty);
        if (r.Arg(2) == "invite")
        {
            if (store.PlayerExists(player) && !invitations.Any(i => i?.ToString() == player))
                invitations.Add(player);
            store.PutShared("tribes", tribes);
            return Reply.Json(TribeView(tribe));
        }
        if (posted is JsonObject action)
        {
            switch (J.Str(action, "action"))
            {
                case "requestjoin":
                case "fastjoin":
                    if (!store.PlayerExists(player))
                        break;
                    if (J.Bool(tribe, "fast_join") || invitations.Any(i => i?.ToString() == player))
                        AddMember(tribes, tribe, player);
                    else if (!applications.Any(a => a?.ToString() == player))
                        applications.Add(player);
                    break;
                case "acceptjoin":
                    if (store.PlayerExists(player))
                        AddMember(tribes, tribe, player);
                    break;
                case "rejectjoin":
                    RemoveValue(applications, player);
                    RemoveValue(invitations, player);
                    break;
                case "leave":
                case "kick":
                    RemoveMember(tribe, player);
                    if (J.Str(store.Get(player, "profile"), "tribe") == tribeId)
                        SetTribe(player, string.Empty);
                    break;
                case "promote":
                case "demote":
                    ChangeRole(tribe, player, J.Str(action, action["promoter"] != null ? "promoter" : "demoter"), J.Str(action, "action") == "promote" ? 1 : -1);
                    break;
                case "updateinfo":
                    foreach (var field in action.Where(f => f.Key is not ("action" or "playerid" or "members" or "applications" or "invitations" or "_id" or "leader")))
                        tribe[field.Key] = J.Clone(field.Value);
                    break;
            }
            if (members.Count == 0)
                tribes.Remove(tribeId);
            store.PutShared("tribes", tribes);
            if (!tribes.ContainsKey(tribeId))
                return Reply.Json(J.Obj(("tribe", string.Empty)));
            JsonObject answer = TribeView(tribe);
            answer["tribe"] = tribeId;
            return Reply.Json(answer);
        }
        return Reply.Json(TribeView(tribe));
    }

    private static readonly string[] Roles = { "MEMBER", "VETERAN", "OFFICER", "LEADER" };

    /// <summary>
    /// A member one rank up (step 1) or down (-1), by a member of a higher rank. A member made
    /// leader takes over the tribe and the old leader becomes an officer.
    /// </summary>
    private void ChangeRole(JsonObject tribe, string player, string by, int step)
    {
        JsonArray members = J.ArrayField(tribe, "members");
        int target = IndexOf(members, "id", player);
        int actor = IndexOf(members, "id", by);
        if (target < 0 || actor < 0)
            return;
        int rank = Array.IndexOf(Roles, J.Str(members[target], "role", "MEMBER"));
        int actorRank = Array.IndexOf(Roles, J.Str(members[actor], "role", "MEMBER"));
        int next = rank + step;
        if (next < 0 || next >= Roles.Length || rank >= actorRank || next > actorRank)
            return;
        members[target]!["role"] = Roles[next];
        if (Roles[next] == "LEADER")
        {
            members[actor]!["role"] = "OFFICER";
            tribe["leader"] = player;
        }
    }

    private static void RemoveValue(JsonArray list, string value)
    {
        JsonNode? found = list.FirstOrDefault(x => x?.ToString() == value);
        if (found != null)
            list.Remove(found);
    }

    private void RemoveMember(JsonObject tribe, string player)
    {
        JsonArray members = J.ArrayField(tribe, "members");
        int i = IndexOf(members, "id", player);
        if (i >= 0)
            members.RemoveAt(i);
        if (J.Str(tribe, "leader") == player && members.Count > 0)
        {
            tribe["leader"] = J.Str(members[0], "id");
            members[0]!["role"] = "LEADER";
        }
    }

    private void AddMember(JsonObject tribes, JsonObject tribe, string player)
    {
        // A player is in one tribe at a time.
        string old = J.Str(store.Get(player, "profile"), "tribe");
        if (old.Length > 0 && Tribe(tribes, old) is JsonObject oldTribe && old != J.Str(tribe, "_id"))
        {
            RemoveMember(oldTribe, player);
            if (J.ArrayField(oldTribe, "members").Count == 0)
                tribes.Remove(old);
        }
        JsonArray members = J.ArrayField(tribe, "members");
        if (IndexOf(members, "id", player) < 0)
            members.Add(J.Obj(("id", player), ("role", "MEMBER")));
        RemoveValue(J.ArrayField(tribe, "applications"), player);
        RemoveValue(J.ArrayField(tribe, "invitations"), player);
        SetTribe(player, J.Str(tribe, "_id"));
    }

    /// <summary>/tribemembers/&lt;tribe&gt;: {"results":[members]}.</summary>
    private Reply TribeMembers(Request r)
    {
        JsonObject? tribe = Tribe(TribesDoc(), r.Arg(1));
        JsonArray results = tribe == null ? new JsonArray() : (JsonArray)J.Clone(TribeView(tribe)["members"])!;
        return Reply.Json(J.Obj(("results", results)));
    }

    /// <summary>
    /// GET /player/&lt;id&gt;/invitation: {"invitations":[ids of the tribes that invited the player]};
    /// POST (form tribeid): that tribe's invitation is declined.
    /// </summary>
    private Reply TribeInvitations(Request r)
    {
        string id = r.Arg(1);
        JsonObject tribes = TribesDoc();
        string? declined = r.Field("tribeid");
        if (declined != null && Tribe(tribes, declined) is JsonObject tribe)
        {
            RemoveValue(J.ArrayField(tribe, "invitations"), id);
            store.PutShared("tribes", tribes);
        }
        JsonArray invitations = J.Arr(tribes
            .Where(t => (t.Value?["invitations"] as JsonArray ?? new JsonArray()).Any(i => i?.ToString() == id))
            .Select(t => (JsonNode?)t.Key));
        return Reply.Json(J.Obj(("invitations", invitations)));
    }

    /// <summary>/is_invited/&lt;tribe&gt;/&lt;player&gt;: {"invited"}.</summary>
    private Reply IsInvited(Request r)
    {
        JsonObject? tribe = Tribe(TribesDoc(), r.Arg(1));
        bool invited = tribe != null && J.ArrayField(tribe, "invitations").Any(i => i?.ToString() == r.Arg(2));
        return Reply.Json(J.Obj(("invited", invited)));
    }

    /// <summary>The text the client sends base64-encoded (the search panel's names).</summary>
    private static string FromBase64(string text)
    {
        try
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
        catch (FormatException)
        {
            return text;
        }
    }

    /// <summary>/player_search/&lt;id&gt; (form name, base64): {"players":[players whose name holds the text]}.</summary>
    private Reply PlayerSearch(Request r)
    {
        string text = FromBase64(r.Field("name") ?? string.Empty);
        JsonArray players = J.Arr(store.Players()
            .Where(id => text.Length > 0 && NameOf(id).Contains(text, StringComparison.OrdinalIgnoreCase))
            .Take(50)
            .Select(id => (JsonNode?)PlayerEntry(id)));
        return Reply.Json(J.Obj(("players", players)));
    }

    /// <summary>/triberank/&lt;tribe&gt;: {"rank", "tribe"}, tribes ranked by their members' notoriety.</summary>
    private Reply TribeRank(Request r)
    {
        JsonObject tribes = TribesDoc();
        List<JsonObject> ranked = tribes.Select(t => TribeView((JsonObject)t.Value!)).OrderByDescending(t => J.Int(t, "notoriety")).ToList();
        int index = ranked.FindIndex(t => J.Str(t, "_id") == r.Arg(1));
        if (index < 0)
            return Reply.Json(J.Obj(("rank", -1)));
        return Reply.Json(J.Obj(("rank", index + 1), ("tribe", ranked[index])));
    }

    // ---------------------------------------------------------------- gang consumables

    /// <summary>
    /// /gang_consumable/request/&lt;id&gt; {tribe}: a request for consumables; /all/&lt;tribe&gt;: the
    /// tribe's requests; /id/&lt;id&gt;: one; /donate/&lt;id&gt; {sender, type}: a donation;
    /// /can_donate/&lt;id&gt;: true while the request has room. "sent": when it was asked for (seconds since 1970).
    /// </summary>
    private Reply GangConsumable(Request r)
    {
        JsonObject shared = store.SharedObject("gang_consumables");
        JsonArray requests = J.ArrayField(shared, "requests");
        long max = J.Int(data.Settings, "gang_consumable_donations_max", 5);
        JsonNode? Find(string id) => requests.FirstOrDefault(q => J.Str(q, "_id") == id);
        switch (r.Arg(1))
        {
            case "request":
            {
                string? pid = Player(r, r.Arg(2));
                if (pid == null)
                    return Reply.Json(J.Obj(("error", "no player")));
                JsonObject request = J.Obj(
                    ("_id", Store.NewId()), ("requester", pid), ("tribe", J.Str(r.Data, "tribe", J.Str(store.Get(pid, "profile"), "tribe"))),
                    ("created", J.IsoNow()), ("donations", new JsonArray()),
                    ("sent", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)));
                requests.Add(request);
                store.PutShared("gang_consumables", shared);
                // The requester's profile keeps when he asked last: the game's cooldown reads it at the start.
                SetProfileField(pid, "donation_request_time", J.Str(request, "sent"));
                // The request also shows in the tribe chat as a donation line.
                JsonObject chats = store.SharedObject("tribechat");
                JsonObject line = ChatLine(pid, string.Empty);
                line["donation"] = J.Str(request, "_id");
                J.ArrayField(chats, J.Str(request, "tribe")).Add(line);
                store.PutShared("tribechat", chats);
                return Reply.Json(request);
            }
            case "all":
                return Reply.Json(J.Arr(requests.Where(q => J.Str(q, "tribe") == r.Arg(2)).Select(q => J.Clone(q))));
            case "id":
                return Reply.Json(J.Clone(Find(r.Arg(2))) ?? new JsonObject());
            case "can_donate":
            {
                JsonNode? q = Find(r.Arg(2));
                bool can = q != null && J.ArrayField((JsonObject)q, "donations").Count < max && J.Str(q, "requester") != Me(r);
                return new Reply(can ? "true" : "false");
            }
            case "donate":
            {
                JsonNode? q = Find(r.Arg(2));
                if (q == null || J.ArrayField((JsonObject)q, "donations").Count >= max)
                    return Reply.Json(J.Obj(("error", "request full")));
                J.ArrayField((JsonObject)q, "donations").Add(J.Clone(r.Data));
                string requester = J.Str(q, "requester");
                string type = J.Str(r.Data, "type");
                if (store.PlayerExists(requester) && type.Length > 0)
                {
                    JsonObject doc = store.Get(requester, "powerups") as JsonObject ?? J.Obj(("powerups", new JsonArray()));
                    JsonArray list = J.ArrayField(doc, "powerups");
                    int i = IndexOf(list, "type", type);
                    if (i >= 0)
                        list[i]!["count"] = J.Int(list[i], "count") + 1;
                    else
                        list.Add(J.Obj(("type", type), ("level", 1), ("count", 1)));
                    store.Put(requester, "powerups", doc);
                }
                store.PutShared("gang_consumables", shared);
                return Reply.Json(J.Clone(q));
            }
        }
        Console.WriteLine("unknown path: " + r.Method + " " + r.Path);
        return Reply.Empty();
    }
}

// Stand-in for the game's server: targets, attacks, replays, leagues and top lists. Other players
// are the other player folders the server holds; attacks and replays are kept in
// <dataDir>/shared/attacks.json and replays.json.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Server
{
    private static readonly TimeSpan OnlineWindow = TimeSpan.FromMinutes(2);

    private bool Online(string pid) => lastSeen.TryGetValue(pid, out DateTime t) && DateTime.UtcNow - t < OnlineWindow;

    /// <summary>What the client shows of another player (friends, members, top lists, search).</summary>
    private JsonObject PlayerEntry(string pid)
    {
        JsonObject p = Profile(pid);
        return J.Obj(
            ("_id", pid),
            ("name", J.Str(p, "name")),
            ("tribe", J.Str(p, "tribe")),
            ("notoriety", J.Int(p, "notoriety")),
            ("lighthouse_level", J.Int(p, "lighthouse_level")),
            ("xplevel", J.Int(p, "xplevel")),
            ("mansionlevel", J.Int(p, "mansionlevel")),
            ("facebook_id", J.Str(p, "facebook_id")),
            ("online", Online(pid)));
    }

    /// <summary>Players by notoriety, highest first.</summary>
    private List<string> Ranked() => store.Players().OrderByDescending(id => J.Int(store.Get(id, "profile"), "notoriety")).ThenBy(id => id, StringComparer.Ordinal).ToList();

    // ---------------------------------------------------------------- finding a target

    /// <summary>
    /// /target/&lt;id&gt;: {"target","name"} of another player who is neither shielded nor online, picked
    /// at random; {} when there is none. The client checks /playeractive and /shield again.
    /// </summary>
    private Reply Target(Request r)
    {
        string? me = Player(r, r.Arg(1));
        List<string> candidates = store.Players().Where(id => id != me && !Shielded(id) && !Online(id)).ToList();
        if (candidates.Count == 0)
            return Reply.Empty();
        string target = candidates[Random.Shared.Next(candidates.Count)];
        return Reply.Json(J.Obj(("target", target), ("name", NameOf(target))));
    }

    private Reply PlayerActive(Request r) => Reply.Json(J.Obj(("active", store.PlayerExists(r.Arg(1)) && Online(r.Arg(1)))));

    private Reply UnderAttack(Request r)
    {
        if (store.PlayerExists(r.Arg(1)))
            SetProfileField(r.Arg(1), "under_attack", J.IsoNow());
        return Reply.Empty();
    }

    /// <summary>/availableloot?attacker=&amp;defender=: a fifth of the gold and rum the defender's buildings hold, and the notoriety a win gives.</summary>
    private Reply AvailableLoot(Request r)
    {
        string defender = r.Field("defender") ?? string.Empty;
        if (!store.PlayerExists(defender))
            return Reply.Json(J.Obj(("gold", 0), ("rum", 0), ("notoriety", 0)));
        JsonArray buildings = store.Get(defender, "buildings") as JsonArray ?? new JsonArray();
        return Reply.Json(J.Obj(("gold", buildings.Sum(b => J.Int(b, "goldamount")) / 5), ("rum", buildings.Sum(b => J.Int(b, "rumamount")) / 5), ("notoriety", NotorietyFor(3))));
    }

    private long NotorietyFor(long stars) => stars * J.Int(data.Settings, "notoriety_per_star", 10);

    /// <summary>/available_glory/&lt;attacker&gt;/&lt;defender&gt;: {"values":[loss, 1 star, 2 stars, 3 stars]}.</summary>
    private Reply AvailableGlory(Request r) =>
        Reply.Json(J.Obj(("values", J.Arr(new long[] { 0, 1, 2, 3 }.Select(s => (JsonNode?)NotorietyFor(s))))));

    /// <summary>/beginattack/&lt;id&gt; {target}: {"result":1} when the target is a player who is not shielded.</summary>
    private Reply BeginAttack(Request r)
    {
        string target = J.Str(r.Data, "target");
        bool ok = store.PlayerExists(target) && !Shielded(target);
        return Reply.Json(J.Obj(("result", ok ? 1 : 0)));
    }

    /// <summary>
    /// /afterattack/&lt;id&gt; {defender, go, rm, sh}: the loot leaves the defender, out of the buildings
    /// that hold it (as the game counts his gold and rum) and his profile; "sh" gives the defender a shield.
    /// </summary>
    private Reply AfterAttack(Request r)
    {
        JsonNode? d = r.Data;
        string defender = J.Str(d, "defender");
        if (!store.PlayerExists(defender))
            return Reply.Empty();
        JsonObject p = Profile(defender);
        p["gold"] = Math.Max(0, J.Int(p, "gold") - J.Int(d, "go"));
        p["rum"] = Math.Max(0, J.Int(p, "rum") - J.Int(d, "rm"));
        if (J.Int(d, "sh") > 0)
        {
            long hours = J.Int(data.Settings, "shield_after_defeat_hours", 12);
            p["shield"] = (J.UnixNow() + hours * 3600).ToString(CultureInfo.InvariantCulture);
        }
        store.Put(defender, "profile", p);
        JsonArray buildings = store.Get(defender, "buildings") as JsonArray ?? new JsonArray();
        foreach ((string field, long looted) in new[] { ("goldamount", J.Int(d, "go")), ("rumamount", J.Int(d, "rm")) })
        {
            long left = looted;
            foreach (JsonNode? b in buildings)
            {
                long taken = Math.Min(left, J.Int(b, field));
                if (taken <= 0)
                    continue;
                b![field] = J.Int(b, field) - taken;
                left -= taken;
            }
        }
        store.Put(defender, "buildings", buildings);
        return Reply.Empty();
    }

    /// <summary>/notoriety {attacker, defender, stars}: the attacker's notoriety grows by the stars won.</summary>
    private Reply Notoriety(Request r)
    {
        JsonNode? d = r.Data;
        string attacker = J.Str(d, "attacker");
        if (!store.PlayerExists(attacker))
            return Reply.Empty();
        long gained = NotorietyFor(J.Int(d, "stars"));
        JsonObject p = Profile(attacker);
        long total = J.Int(p, "notoriety") + gained;
        p["notoriety"] = total;
        store.Put(attacker, "profile", p);
        return Reply.Json(J.Obj(("notoriety", total), ("notoriety_gained", gained), ("skull_reward", 0)));
    }

    /// <summary>/activate_pvp/&lt;id&gt;: {"notoriety", "shield"} of the player.</summary>
    private Reply ActivatePvp(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        JsonObject p = Profile(pid);
        JsonObject reply = J.Obj(("notoriety", J.Int(p, "notoriety")));
        if (Shielded(pid))
            reply["shield"] = J.Str(p, "shield");
        return Reply.Json(reply);
    }

    // ---------------------------------------------------------------- attacks and replays

    /// <summary>
    /// POST /attack {attacker, defender, gold, rum, stars …}: the attack is logged, answered
    /// {"insertId"}. GET /attack/&lt;id&gt;: {"attacks":[attacks on the player not yet seen]};
    /// GET /attack/&lt;id&gt;/all: all of them. POST /attack/&lt;id&gt;: the player has seen them.
    /// </summary>
    private Reply Attack(Request r)
    {
        JsonObject all = store.SharedObject("attacks");
        JsonArray attacks = J.ArrayField(all, "attacks");
        if (r.Seg.Length == 1)
        {
            JsonObject attack = J.ObjectOrNew(r.Data);
            string id = Store.NewId();
            attack["_id"] = id;
            attack["created"] = J.IsoNow();
            // The battle log reads the time of the attack as unix seconds in a string.
            attack["date"] = J.UnixNow().ToString(CultureInfo.InvariantCulture);
            attack["seen"] = false;
            string attacker = J.Str(attack, "attacker");
            if (store.PlayerExists(attacker))
            {
                attack["attackername"] = NameOf(attacker);
                attack["attackerlevel"] = J.Int(store.Get(attacker, "profile"), "xplevel");
            }
            attacks.Add(attack);
            store.PutShared("attacks", all);
            return Reply.Json(J.Obj(("insertId", id)));
        }
        string pid = r.Arg(1);
        if (r.Method == "POST" && r.Arg(2) != "all")
        {
            foreach (JsonNode? a in attacks)
                if (J.Str(a, "defender") == pid)
                    a!["seen"] = true;
            store.PutShared("attacks", all);
            return Reply.Empty();
        }
        bool everything = r.Arg(2) == "all";
        JsonArray mine = J.Arr(attacks
            .Where(a => J.Str(a, "defender") == pid && (everything || !J.Bool(a, "seen")))
            .Reverse()
            .Select(a => J.Clone(a)));
        return Reply.Json(J.Obj(("attacks", mine)));
    }

    /// <summary>/attachreplay/&lt;id&gt; {attackId, replayId}: the replay of an attack.</summary>
    private Reply AttachReplay(Request r)
    {
        JsonNode? d = r.Data;
        JsonObject all = store.SharedObject("attacks");
        foreach (JsonNode? a in J.ArrayField(all, "attacks"))
            if (J.Str(a, "_id") == J.Str(d, "attackId"))
                a!["replayId"] = J.Str(d, "replayId");
        store.PutShared("attacks", all);
        return Reply.Empty();
    }

    /// <summary>/replay/&lt;id&gt; with the recording in "data": kept, answered {"insertId"}.</summary>
    private Reply SaveReplay(Request r)
    {
        JsonNode? record = r.Data;
        if (record == null)
            return Reply.Json(J.Obj(("error", "no replay")));
        string id = Store.NewId();
        JsonObject replays = store.SharedObject("replays");
        replays[id] = record;
        store.PutShared("replays", replays);
        string attackId = J.Str(record, "AttackId");
        if (attackId.Length > 0)
        {
            JsonObject all = store.SharedObject("attacks");
            foreach (JsonNode? a in J.ArrayField(all, "attacks"))
                if (J.Str(a, "_id") == attackId)
                    a!["replayId"] = id;
            store.PutShared("attacks", all);
        }
        return Reply.Json(J.Obj(("insertId", id)));
    }

    /// <summary>/replaydata/&lt;id&gt;: the recording, with its id as "_id" (the client keeps it to know which replay it holds).</summary>
    private Reply ReplayData(Request r)
    {
        if (J.Clone(store.SharedObject("replays")[r.Arg(1)]) is not JsonObject record)
            return Reply.Json(J.Obj(("error", "no such replay")));
        record["_id"] = r.Arg(1);
        return Reply.Json(record);
    }

    /// <summary>/replayid/&lt;attackId&gt;: {"replayId"} of the attack, empty when it has none.</summary>
    private Reply ReplayId(Request r)
    {
        JsonNode? attack = J.ArrayField(store.SharedObject("attacks"), "attacks").FirstOrDefault(a => J.Str(a, "_id") == r.Arg(1));
        return Reply.Json(J.Obj(("replayId", J.Str(attack, "replayId"))));
    }

    // ---------------------------------------------------------------- leagues

    /// <summary>
    /// /my_league/&lt;id&gt;, /player_league_info/&lt;id&gt;: the player's brawl league fields and the
    /// players of his group by brawl points, also as league_data, with league_info (promoted and
    /// demoted places) and league_rewards; both answer null while he is in no group.
    /// </summary>
    private Reply League(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        JsonObject p = Profile(pid);
        long league = J.Int(p, "brawl_lvl");
        long group = J.Int(p, "brawl_nr", -1);
        // A player not yet in a league group has no group or league to tell (the client joins one first).
        if (group < 0)
            return new Reply("null");
        JsonArray players = J.Arr(store.Players().Where(id => J.Int(store.Get(id, "profile"), "brawl_lvl") == league && J.Int(store.Get(id, "profile"), "brawl_nr", -1) == group)
            .OrderByDescending(id => J.Int(store.Get(id, "profile"), "brawl_pts")).ThenBy(id => id, StringComparer.Ordinal)
            .Select(id => { JsonObject e = PlayerEntry(id); e["brawl_pts"] = J.Int(store.Get(id, "profile"), "brawl_pts"); return (JsonNode?)e; }));
        JsonArray rewards = J.Arr((data.Settings["league_reward_skulls"] as JsonArray ?? new JsonArray())
            .Select((skulls, i) => (JsonNode?)J.Obj(("league_reward_position", i), ("league_reward_skulls", J.Clone(skulls)))));
        return Reply.Json(J.Obj(
            ("league_id", league),
            ("brawl_lvl", league),
            ("brawl_nr", group),
            ("brawl_pts", J.Int(p, "brawl_pts")),
            ("brawl_skull", J.Int(p, "brawl_skull")),
            ("players", players),
            ("league_data", J.Obj(("players", J.Clone(players)))),
            ("league_info", J.Obj(("brawl_promo", J.Int(data.Settings, "league_promotions")), ("brawl_demot", J.Int(data.Settings, "league_demotions")))),
            ("league_rewards", rewards)));
    }

    /// <summary>/league_top_list/&lt;league&gt;: {"players"} of that league (brawl_lvl), by brawl points, the first 20.</summary>
    private Reply LeagueTopList(Request r)
    {
        long league = long.TryParse(r.Arg(1), out long l) ? l : 0;
        JsonArray players = J.Arr(store.Players().Where(id => J.Int(store.Get(id, "profile"), "brawl_nr", -1) >= 0 && J.Int(store.Get(id, "profile"), "brawl_lvl") == league)
            .OrderByDescending(id => J.Int(store.Get(id, "profile"), "brawl_pts")).ThenBy(id => id, StringComparer.Ordinal).Take(20)
            .Select(id => { JsonObject e = PlayerEntry(id); e["brawl_pts"] = J.Int(store.Get(id, "profile"), "brawl_pts"); return (JsonNode?)e; }));
        return Reply.Json(J.Obj(("players", players)));
    }

    /// <summary>/join_league/&lt;id&gt;: the player joins the lowest league's first group; {"brawl_lvl","brawl_nr"}.</summary>
    private Reply JoinLeague(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        JsonObject p = Profile(pid);
        if (J.Int(p, "brawl_nr", -1) < 0)
        {
            p["brawl_lvl"] = 0;
            p["brawl_nr"] = 0;
            store.Put(pid, "profile", p);
        }
        return Reply.Json(J.Obj(("brawl_lvl", J.Int(p, "brawl_lvl")), ("brawl_nr", J.Int(p, "brawl_nr"))));
    }

    /// <summary>
    /// /random_league_target/&lt;group&gt;/&lt;league&gt; (brawl_nr, brawl_lvl): a player of that league group other
    /// than the sender, neither shielded nor online, as /target answers.
    /// </summary>
    private Reply RandomLeagueTarget(Request r)
    {
        string? me = Me(r);
        long group = long.TryParse(r.Arg(1), out long g) ? g : 0;
        long league = long.TryParse(r.Arg(2), out long l) ? l : 0;
        List<string> candidates = store.Players().Where(id => id != me && !Shielded(id) && !Online(id)
            && J.Int(store.Get(id, "profile"), "brawl_lvl") == league && J.Int(store.Get(id, "profile"), "brawl_nr", -1) == group).ToList();
        if (candidates.Count == 0)
            return Reply.Empty();
        string target = candidates[Random.Shared.Next(candidates.Count)];
        return Reply.Json(J.Obj(("target", target), ("name", NameOf(target))));
    }

    /// <summary>
    /// /brawl_result/&lt;id&gt; {league_id, brawl_nr, brawl_pts}: the brawl points a league match won are
    /// added to the player's (brawl_pts), when he is in that league group; {"brawl_pts"} his total.
    /// </summary>
    private Reply BrawlResult(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        JsonNode? d = r.Data;
        JsonObject p = Profile(pid);
        if (J.Int(p, "brawl_nr", -1) < 0 || J.Int(p, "brawl_lvl") != J.Int(d, "league_id") || J.Int(p, "brawl_nr", -1) != J.Int(d, "brawl_nr", -1))
            return Reply.Json(J.Obj(("brawl_pts", J.Int(p, "brawl_pts"))));
        p["brawl_pts"] = J.Int(p, "brawl_pts") + Math.Max(0, J.Int(d, "brawl_pts"));
        store.Put(pid, "profile", p);
        return Reply.Json(J.Obj(("brawl_pts", J.Int(p, "brawl_pts"))));
    }

    /// <summary>/collect_league_skulls/&lt;id&gt;: the league's skulls ("brawl_skull") move to the player's skulls.</summary>
    private Reply CollectLeagueSkulls(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        if (pid == null)
            return Reply.Empty();
        JsonObject p = Profile(pid);
        long skulls = J.Int(p, "brawl_skull");
        p["skulls"] = J.Int(p, "skulls") + skulls;
        p["brawl_skull"] = 0;
        store.Put(pid, "profile", p);
        return Reply.Json(J.Obj(("skulls", skulls)));
    }

    // ---------------------------------------------------------------- top lists

    /// <summary>
    /// /players/&lt;id&gt; and /top_player_list/&lt;id&gt; (form start, limit, getRank): {"toplist":[…], "playerrank", "playerlist":[players
    /// around the sender]}. Players are ranked by notoriety.
    /// </summary>
    private Reply TopList(Request r)
    {
        string? pid = Player(r, r.Arg(1));
        List<string> ranked = Ranked();
        int start = int.TryParse(r.Field("start"), out int s) ? Math.Max(0, s) : 0;
        int limit = int.TryParse(r.Field("limit"), out int n) && n > 0 ? n : 20;
        JsonObject reply = J.Obj(("toplist", RankRows(ranked, start, limit)));
        int own = pid == null ? -1 : ranked.IndexOf(pid);
        if (own >= 0 && r.Field("getRank") != "0")
        {
            reply["playerrank"] = own + 1;
            reply["playerlist"] = RankRows(ranked, Math.Max(0, own - 5), 11);
        }
        return Reply.Json(reply);
    }

    private JsonArray RankRows(List<string> ranked, int start, int count)
    {
        JsonArray rows = new JsonArray();
        for (int i = start; i < ranked.Count && i < start + count; i++)
        {
            JsonObject row = PlayerEntry(ranked[i]);
            row["rank"] = i + 1;
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>/top_local_list/&lt;id&gt;: the server keeps no countries, so no local list is available.</summary>
    private Reply TopLocalList(Request r) => Reply.Json(J.Obj(("available", false)));

    /// <summary>/prev_players/&lt;id&gt;/&lt;rank&gt;/&lt;list&gt;, /next_players/…: the ten players before or after a rank.</summary>
    private Reply PlayersAround(Request r)
    {
        List<string> ranked = Ranked();
        int rank = int.TryParse(r.Arg(2), out int k) ? k : 1;
        int start = r.Arg(0) == "prev_players" ? Math.Max(0, rank - 1 - 10) : Math.Max(0, rank);
        JsonArray rows = RankRows(ranked, start, 10);
        return Reply.Json(J.Obj(("players", rows), ("toplist", J.Clone(rows))));
    }
}

// Stand-in for the game's event server: an HTTP server on 127.0.0.1 that keeps crews and scores in
// memory and answers the six requests the game's event client makes from that state and the one
// current event it hosts. When an event ends the next one starts, and each player whose guild took
// part may collect one reward for it, hashed with the salt the client checks.
// Settings (environment): EVENT_PORT (8080), EVENT_SALT, EVENT_STAGE (0), EVENT_HERO (1),
// EVENT_ENEMIES (1,2,3), EVENT_SECONDS (604800, the length of an event).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

public class EventServer
{
    class Score { public string player; public string crew; public int kills; }
    class Event { public int id; public long start, end; public List<Score> scores = new List<Score>(); }

    readonly string _salt;
    readonly int _stage, _hero, _seconds;
    readonly int[] _enemies;
    readonly Dictionary<string, string> _crews = new Dictionary<string, string>();
    readonly List<Event> _ended = new List<Event>();
    readonly HashSet<string> _rewarded = new HashSet<string>();
    Event _current;
    HttpListener _listener;

    public EventServer(string salt, int stage, int hero, int[] enemies, int seconds)
    {
        _salt = salt;
        _stage = stage;
        _hero = hero;
        _enemies = enemies;
        _seconds = seconds;
        _current = NewEvent(1);
    }

    static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

    Event NewEvent(int id) { return new Event { id = id, start = Now(), end = Now() + _seconds }; }

    public void Start(int port)
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() { _listener.Close(); }

    void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = _listener.GetContext(); }
            catch (Exception) { return; }
            string body;
            lock (this) body = Answer(ctx.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray());
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "{\"response\":\"BadRequest\"}");
            ctx.Response.StatusCode = body == null ? 400 : 200;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    public static string Md5(string text)
    {
        return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }

    /// <summary>The request's path parts are the signed values, then the salt and the hash.</summary>
    bool Signed(string[] p, int from)
    {
        string[] values = p.Skip(from).Take(p.Length - from - 1).ToArray();
        return Md5(string.Join("/", values) + _salt) == p[p.Length - 1];
    }

    public string Answer(string[] p)
    {
        if (Now() >= _current.end)
        {
            _ended.Add(_current);
            _current = NewEvent(_current.id + 1);
        }
        string route = string.Join("/", p.Take(2));
        if (p.Length == 1 && p[0] == "current.json")
        {
            return Json(new Dictionary<string, object> {
                { "event_id", _current.id }, { "event_start", _current.start }, { "event_end", _current.end }, { "min_version", "1.0" },
                { "event_string", new Dictionary<string, object> { { "stage", _stage }, { "hero", _hero }, { "enemies", _enemies } } } });
        }
        if (p.Length == 1 && p[0] == "currentLB.json")
        {
            return Json(new Dictionary<string, object> { { "crew_lb", WorldBoard(_current, "score") }, { "alltime_lb", AllTimeBoard() } });
        }
        if (route == "crew/register" && p.Length == 6 && Signed(p, 2))
        {
            string name = p[3].Trim().ToUpperInvariant();
            if (name.Length == 0 || name.Length > 20) return Json(new Dictionary<string, object> { { "response", "BadName" } });
            _crews[p[2]] = name;
            return Json(new Dictionary<string, object> { { "response", "OK" } });
        }
        if (route == "crew/leaderBoard" && p.Length == 5 && Signed(p, 2))
        {
            if (!_crews.TryGetValue(p[2], out string crew)) return Json(new Dictionary<string, object> { { "response", "BadGroup" } });
            List<Dictionary<string, object>> world = WorldBoard(_current, "kills");
            List<Dictionary<string, object>> mates = CrewBoard(_current, crew);
            Score mine = _current.scores.FirstOrDefault(s => s.player == p[2]);
            return Json(new Dictionary<string, object> {
                { "group_name", crew }, { "currentEvent", _current.id },
                { "crew_rank", RankOf(world, "group_name", crew) }, { "player_rank", RankOf(mates, "player_id", p[2]) },
                { "top_score", (mine == null ? 0 : mine.kills).ToString() },
                { "world_lb", world }, { "crew_lb", mates }, { "crew_top_lb", mates.Take(10).ToList() }, { "alltime_lb", AllTimeBoard() } });
        }
        if (route == "event/addItem" && p.Length == 7 && Signed(p, 2))
        {
            if (!int.TryParse(p[3], out int eventId) || eventId != _current.id || !_crews.ContainsKey(p[2])) return Json(new Dictionary<string, object> { { "response", "BadEvent" } });
            int kills = int.Parse(p[4]);
            Score s = _current.scores.FirstOrDefault(x => x.player == p[2]);
            if (s == null) _current.scores.Add(s = new Score { player = p[2], crew = _crews[p[2]] });
            s.kills = Math.Max(s.kills, kills);
            return Json(new Dictionary<string, object> { { "response", "OK" } });
        }
        if (route == "event/get_rewards" && p.Length == 5 && Signed(p, 2))
        {
            foreach (Event e in _ended)
            {
                string key = e.id + "/" + p[2];
                if (!_crews.TryGetValue(p[2], out string crew) || _rewarded.Contains(key) || !e.scores.Any(s => s.crew == crew)) continue;
                _rewarded.Add(key);
                int worldRank = RankOf(WorldBoard(e, "kills"), "group_name", crew);
                int crewRank = Math.Max(1, RankOf(CrewBoard(e, crew), "player_id", p[2]));
                string reward = "p:" + Math.Max(1, 6 - worldRank);
                return Json(new Dictionary<string, object> { { "world_rank", worldRank }, { "crew_rank", crewRank }, { "reward", reward },
                    { "hash", Md5(worldRank.ToString() + crewRank.ToString() + reward + _salt) } });
            }
            return string.Empty;
        }
        return null;
    }

    /// <summary>Guilds ranked by the kills of their members in an event.</summary>
    List<Dictionary<string, object>> WorldBoard(Event e, string scoreKey)
    {
        return e.scores.GroupBy(s => s.crew).Select(g => new { crew = g.Key, kills = g.Sum(s => s.kills) })
            .OrderByDescending(g => g.kills).Select((g, i) => new Dictionary<string, object> { { "rank", i + 1 }, { "group_name", g.crew }, { scoreKey, g.kills } }).ToList();
    }

    List<Dictionary<string, object>> CrewBoard(Event e, string crew)
    {
        return e.scores.Where(s => s.crew == crew).OrderByDescending(s => s.kills)
            .Select((s, i) => new Dictionary<string, object> { { "rank", i + 1 }, { "player_id", s.player }, { "kills", s.kills } }).ToList();
    }

    List<Dictionary<string, object>> AllTimeBoard()
    {
        Dictionary<string, int> totals = new Dictionary<string, int>();
        foreach (Score s in _ended.Concat(new[] { _current }).SelectMany(e => e.scores))
            totals[s.crew] = (totals.TryGetValue(s.crew, out int t) ? t : 0) + s.kills;
        return totals.OrderByDescending(t => t.Value)
            .Select((t, i) => new Dictionary<string, object> { { "rank", i + 1 }, { "group_name", t.Key }, { "score", t.Value } }).ToList();
    }

    static int RankOf(List<Dictionary<string, object>> board, string key, string value)
    {
        Dictionary<string, object> row = board.FirstOrDefault(r => (string)r[key] == value);
        return row == null ? 0 : (int)row["rank"];
    }

    static string Json(object value) { return JsonSerializer.Serialize(value); }

    public static void Main(string[] args)
    {
        string Setting(string name, string fallback) { return Environment.GetEnvironmentVariable(name) ?? fallback; }
        EventServer server = new EventServer(Setting("EVENT_SALT", "EVENT_SALT_PLACEHOLDER"), int.Parse(Setting("EVENT_STAGE", "0")),
            int.Parse(Setting("EVENT_HERO", "1")), Setting("EVENT_ENEMIES", "1,2,3").Split(',').Select(int.Parse).ToArray(),
            int.Parse(Setting("EVENT_SECONDS", "604800")));
        int port = int.Parse(Setting("EVENT_PORT", "8080"));
        server.Start(port);
        Console.WriteLine("Event server on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }
}

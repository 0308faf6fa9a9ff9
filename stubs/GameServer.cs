// Stand-in for the game's server (not rebuilt): an HTTP server on loopback for the start and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStub
{
    /// <summary>One player in memory, reset at each construction and start; replies are {code, msg, data}.</summary>
    public class GameServer
    {
        const long GrowTime = 3600, GrowWater = 6000, AccelerateDuration = 1800, WaterInterval = 5;
        const int AdTotalTimes = 3, AdRate = 2, SunGainDayTimes = 5;
        static readonly string[] AccelNames = { "fruit_mature", "fruit_accelerate" };
        static readonly int[] AccelSun = { 30, 10 }, AccelDayTimes = { 3, 5 }, AccelFree = { 1, 2 }, AccelInterval = { 60, 30 };
        static readonly long[] StartGrow = { 0, 890, 1790, 2690, 3595, 3600 };
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        class Player
        {
            public long TotalGold = 1000, UsedGold = 0, WaterPool = 20000, Start;
            public int FruitCount = 2, BegCount = 3, SunGainUsed = 0;
            public double SunCount = 100;
            public long[] BaseGrow = (long[])StartGrow.Clone(), SetAt = new long[6];
            public Dictionary<string, int> AdUses = new Dictionary<string, int>();
            public int[] AccelUsed = new int[2];
            public long?[] AccelLast = new long?[2];
            public bool PricesShown;
        }

        readonly object _lock = new object();
        HttpListener _listener;
        Player _p;
        string _token;

        public Func<DateTimeOffset> Clock { get; set; } = () => DateTimeOffset.Now;

        public GameServer() => Reset();

        long Now() => Clock().ToUnixTimeSeconds();

        void Reset()
        {
            _p = new Player { Start = Now() };
            for (int i = 0; i < 6; i++) _p.SetAt[i] = _p.Start;
        }

        /// <summary>Starts listening on a free loopback port; returns the base URL with a trailing slash.</summary>
        public string Start()
        {
            lock (_lock) Reset();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
            return url;
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        void Serve()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    string body;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    string route = ctx.Request.Url.AbsolutePath.Trim('/');
                    JsonObject reply;
                    lock (_lock) reply = Handle(route, body, ctx.Request.Headers["token"]);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOptions));
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception e) { Console.WriteLine("GameServer: " + e.Message); }
            }
        }

        static JsonObject Reply(int code, string msg, JsonNode data = null)
            => new JsonObject { ["code"] = code, ["msg"] = msg, ["data"] = data ?? new JsonObject() };

        // System.Text.Json writes whole doubles without ".0", so JsonUtility's int fields read them.
        static JsonObject Ok(JsonNode data) => Reply(0, "", data);
        static JsonObject Fail(string msg) => Reply(1, msg);

        static string Str(JsonObject b, string key)
        {
            var n = b[key];
            if (n == null) return null;
            return n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
        }

        static double Dbl(JsonObject b, string key)
            => double.TryParse(Str(b, key), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        static bool Bool(JsonObject b, string key) => Str(b, key) is string s && (s == "true" || s == "1");

        JsonObject Handle(string route, string body, string headerToken)
        {
            JsonObject b;
            try { b = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { return Reply(400, "请求格式错误"); }
            long now = Now();
            switch (route)
            {
                case "user/login":
                    _token = Guid.NewGuid().ToString("N");
                    return Ok(new JsonObject { ["token"] = _token });
                case "user/remove":
                    string token = headerToken ?? Str(b, "token");
                    if (token != null && token != _token) return Fail("登录已失效");
                    Reset();
                    _token = null;
                    return Ok(new JsonObject());
                case "game/info":
                    return Ok(new JsonObject { ["root"] = Root(now), ["config"] = Config(), ["fruits"] = Fruits(now) });
                case "game/sun/collect/info":
                case "game/sun/gain/info":
                case "game/water/collect/info":
                {
                    string kind = route.Substring(5, route.Length - 10).Replace('/', '_');
                    int used = Uses(kind);
                    int rewardType = kind == "sun_gain" ? 1 : used < AdTotalTimes ? 2 : 3;
                    return Ok(new JsonObject
                    {
                        ["ad"] = new JsonObject { ["reward_type"] = rewardType },
                        ["count"] = (long)Math.Round(Dbl(b, "count")), ["total_times"] = AdTotalTimes,
                        ["used_times"] = used, ["rate"] = AdRate,
                    });
                }
                case "game/sun/collect":
                case "game/sun/gain":
                case "game/water/collect":
                {
                    string kind = route.Substring(5).Replace('/', '_');
                    if (kind == "sun_gain")
                    {
                        if (_p.SunGainUsed >= SunGainDayTimes) return Fail("今日拦截次数已用完");
                        _p.SunGainUsed++;
                    }
                    bool isAd = Bool(b, "is_ad");
                    double amount = Dbl(b, "count") * (isAd ? AdRate : 1);
                    if (isAd) _p.AdUses[kind] = Uses(kind) + 1;
                    if (kind == "water_collect") _p.WaterPool += (long)Math.Round(amount);
                    else _p.SunCount += amount;
                    return Game(now);
                }
                case "game/fruit/gain/info":
                case "game/fruit/gainsell":
                case "game/fruit/gain":
                {
                    int i = FruitIndex(Str(b, "pos"));
                    if (i < 0) return Fail("没有这个苹果");
                    if (GrowOf(i, now) < GrowTime) return Fail("苹果还未成熟");
                    if (route == "game/fruit/gain/info")
                        return Ok(new JsonObject { ["fruit_price"] = Price(now), ["bag_count"] = _p.BegCount });
                    if (route == "game/fruit/gainsell") _p.TotalGold += Price(now);
                    else if (_p.BegCount == 0) return Fail("木筐不足");
                    else { _p.BegCount--; _p.FruitCount++; }
                    SetGrow(i, 0, now);
                    return Game(now);
                }
                case "game/fruit/accelerate/info":
                {
                    var d = new JsonObject { ["sun_count"] = _p.SunCount };
                    for (int k = 0; k < 2; k++)
                    {
                        d[AccelNames[k] + "_sun_count"] = AccelSun[k];
                        d[AccelNames[k] + "_used_times"] = _p.AccelUsed[k];
                        d[AccelNames[k] + "_day_times"] = AccelDayTimes[k];
                        d[AccelNames[k] + "_left_time"] = LeftTime(k, now);
                    }
                    return Ok(d);
                }
                case "game/fruit/accelerate":
                {
                    int k = Array.IndexOf(AccelNames, Str(b, "pos"));
                    if (k < 0) return Fail("未知的加速方式");
                    if (_p.AccelUsed[k] >= AccelDayTimes[k]) return Fail("今日次数已用完");
                    if (LeftTime(k, now) > 0) return Fail("冷却中");
                    if (_p.SunCount < AccelSun[k]) return Fail("阳光不足");
                    decimal need = 0;
                    for (int i = 0; i < 6; i++)
                    {
                        long left = GrowTime - GrowOf(i, now);
                        long add = k == 0 ? left : Math.Min(left, AccelerateDuration);
                        need += (decimal)add / GrowTime * GrowWater;
                    }
                    long water = (long)Math.Round(need, MidpointRounding.AwayFromZero);
                    if (_p.WaterPool < water) return Fail("水滴不足");
                    _p.SunCount -= AccelSun[k];
                    _p.WaterPool -= water;
                    for (int i = 0; i < 6; i++)
                        SetGrow(i, k == 0 ? GrowTime : Math.Min(GrowTime, GrowOf(i, now) + AccelerateDuration), now);
                    _p.AccelUsed[k]++;
                    _p.AccelLast[k] = now;
                    return Game(now);
                }
                case "game/market/info":
                    return Ok(Market(now));
                case "game/market/futureprice":
                    _p.PricesShown = true;
                    return Ok(Market(now));
                case "game/market/sell":
                    // The current price is the server's own; the posted fruit_price is only what the client saw.
                    _p.TotalGold += (long)_p.FruitCount * Price(now);
                    _p.BegCount += _p.FruitCount;
                    _p.FruitCount = 0;
                    return Game(now);
                case "game/wheel/info":
                {
                    var items = new JsonArray();
                    foreach (var (name, count) in new[] { ("水滴", 1000), ("阳光", 20), ("金币", 50), ("木筐", 1), ("谢谢参与", 0) })
                        items.Add(new JsonObject { ["name"] = name, ["count"] = count });
                    return Ok(new JsonObject { ["items"] = items });
                }
                default:
                    return Reply(404, "未知接口: " + route);
            }
        }

        int Uses(string kind) => _p.AdUses.TryGetValue(kind, out int n) ? n : 0;

        static int FruitIndex(string pos) => int.TryParse(pos, out int n) && n >= 1 && n <= 6 ? n - 1 : -1;

        long GrowOf(int i, long now) => Math.Clamp(_p.BaseGrow[i] + (now - _p.SetAt[i]), 0, GrowTime);

        void SetGrow(int i, long grow, long now)
        {
            _p.BaseGrow[i] = grow;
            _p.SetAt[i] = now;
        }

        long LeftTime(int k, long now)
            => _p.AccelLast[k] is long last ? Math.Max(0, AccelInterval[k] - (now - last)) : 0;

        static int HourOf(long unix) => DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime().Hour;

        /// <summary>This hour's price, the same as the market's current entry.</summary>
        static int Price(long unix) => 5 + HourOf(unix) % 4;

        JsonObject Game(long now) => Ok(new JsonObject { ["game"] = Root(now) });

        JsonObject Root(long now)
        {
            long incr = _p.Start + (long)Math.Floor((now - _p.Start) / (double)WaterInterval) * WaterInterval;
            return new JsonObject
            {
                ["total_gold"] = _p.TotalGold, ["used_gold"] = _p.UsedGold,
                ["fruit_count"] = _p.FruitCount, ["beg_count"] = _p.BegCount,
                ["fruit_price"] = Price(now), ["sun_count"] = _p.SunCount,
                ["water_pool"] = _p.WaterPool, ["sun_gain_used_times"] = _p.SunGainUsed,
                ["water_day_count"] = 0, ["water_incr_time"] = incr, ["ts"] = now,
            };
        }

        JsonArray Fruits(long now)
        {
            var a = new JsonArray();
            for (int i = 0; i < 6; i++)
                a.Add(new JsonObject { ["pos"] = (i + 1).ToString(), ["grow_time"] = GrowOf(i, now) });
            return a;
        }

        static JsonObject Config()
        {
            var stages = new JsonArray();
            for (int i = 0; i < 4; i++) stages.Add(new JsonObject { ["time"] = GrowTime / 4 });
            var c = new JsonObject
            {
                ["fruit_config"] = stages, ["fruit_grow_time"] = GrowTime, ["fruit_grow_water_count"] = GrowWater,
                ["fruit_accelerate_duration"] = AccelerateDuration,
                ["water_consume_interval"] = 5, ["fruit_water_consume_speed"] = 20, ["grass_water_consume_speed"] = 10,
                ["water_day_capacity"] = 100000, ["water_drop_max"] = 3, ["water_drop_capacity"] = 5000,
                ["water_product_interval"] = WaterInterval, ["water_product_speed"] = 1000,
                ["sun_gain_day_times"] = SunGainDayTimes, ["sun_fall_interval"] = 10, ["sun_fall_duration"] = 6,
                ["sun_value"] = 5, ["sun_heap_max"] = 20,
            };
            for (int k = 0; k < 2; k++)
            {
                c[AccelNames[k] + "_sun_count"] = AccelSun[k];
                c[AccelNames[k] + "_day_times"] = AccelDayTimes[k];
                c[AccelNames[k] + "_day_free_times"] = AccelFree[k];
                c[AccelNames[k] + "_interval"] = AccelInterval[k];
            }
            return c;
        }

        /// <summary>12 hourly prices from 7 hours back to 4 ahead; later hours show "?" until futureprice.</summary>
        JsonObject Market(long now)
        {
            var items = new JsonArray();
            int max = 0;
            for (int h = -7; h <= 4; h++)
            {
                long t = now + h * 3600L;
                int price = Price(t);
                max = Math.Max(max, price);
                string shown = h > 0 && !_p.PricesShown ? "?" : price.ToString();
                items.Add(new JsonObject { ["price"] = shown, ["time"] = HourOf(t) });
            }
            return new JsonObject
            {
                ["gold"] = _p.TotalGold - _p.UsedGold, ["fruit_count"] = _p.FruitCount, ["fruit_price"] = Price(now),
                ["price_title"] = "最近12小时苹果价格", ["price_items"] = items, ["max_avg_price"] = max, ["ts"] = now,
            };
        }
    }
}

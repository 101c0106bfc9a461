// The stand-in for the game server: a small ASP.NET Core program on a loopback port.
// The game reaches it through HTTP_PROXY=http://127.0.0.1:PORT, so requests arrive in
// absolute form (http://game.example/...) and Kestrel routes them by their path.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    /// <summary>What the server answers; tests change it in-process, a person through /_stub/set.</summary>
    public class Settings
    {
        /// <summary>normal | maintenance503 | maintenance_html | error500 (every /api/ request)
        /// | forbidden403 | notfound404 | badrequest400 (api/user_login.json only) | menus403 (api/app_menus.json only).</summary>
        public string Mode = "normal";
        /// <summary>latest | updated (optional update) | force_updated (forced update).</summary>
        public string AppVersionStatus = "latest";
        /// <summary>Milliseconds every answer waits, as on a slow network.</summary>
        public int DelayMs = 0;
        /// <summary>Whether app_menus.json lists menus.</summary>
        public bool MenusEnabled = true;
        /// <summary>Whether a won player battle meets a raid boss.</summary>
        public bool RaidEncounterDue = false;
        /// <summary>Whether points are on sale (mst_billing_statuses.json and start.json status).</summary>
        public bool SellingEnabled = true;
        /// <summary>The billing path (e.g. "mng_charge_points/start.json") whose answers carry a wrong auth_hash_code.</summary>
        public string SpoiledAuthHash;

        public void Reset()
        {
            Mode = "normal";
            AppVersionStatus = "latest";
            DelayMs = 0;
            MenusEnabled = true;
            RaidEncounterDue = false;
            SellingEnabled = true;
            SpoiledAuthHash = null;
        }
    }

    public class User
    {
        public string Code;
        public string Pass;
        public string Name;
        public int Level = 1;
        /// <summary>The code that takes this account over to another device (shown on My Page).</summary>
        public string ReauthorizeCode;
        /// <summary>Point purchases: each uuid start.json issued, with its state (started, canceled, or the order charged).</summary>
        public Dictionary<string, string> ChargeUuids = new Dictionary<string, string>();
        /// <summary>The points granted by the purchases charged.</summary>
        public int Points;
    }

    /// <summary>The game's own encodings: Utils.StringUtil's Triple-DES and BaseAPI.ConvSHA1.</summary>
    public static class Crypto
    {
        public const string UserHashKey = "XXXXXXXX" + "ZZZZZZZZ" + "WWWWWWWW";
        public const string Separator = "_|_";

        static TripleDES Create(string key)
        {
            TripleDES des = TripleDES.Create();
            des.Key = Encoding.UTF8.GetBytes(key);
            des.IV = new byte[8];
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }

        public static string Encrypt(string text, string key = UserHashKey)
        {
            using (TripleDES des = Create(key))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                byte[] res = des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                return Convert.ToBase64String(res).Replace('+', '-').Replace('/', '_');
            }
        }

        /// <summary>The plain text, or null when the text does not decrypt.</summary>
        public static string Decrypt(string text, string key = UserHashKey)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                using (TripleDES des = Create(key))
                {
                    byte[] data = Convert.FromBase64String(text.Replace(' ', '+').Replace('-', '+').Replace('_', '/'));
                    byte[] res = des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
                    return Encoding.UTF8.GetString(res);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Lowercase hex SHA1 of the UTF-8 bytes (BaseAPI.ConvSHA1).</summary>
        public static string Sha1(string text)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>SHA1 of the values joined with "_|_" (BaseAPI.MakePostAuthParam).</summary>
        public static string AuthHash(params string[] values)
        {
            return Sha1(string.Join(Separator, values));
        }
    }

    /// <summary>The asset bundles: catalog.txt and the bundle files (one asset name a line).</summary>
    public static class Catalog
    {
        public class Bundle
        {
            public string File;
            public uint Crc;
            public int Version = 1;
            public int PreLoad;
            public string[] Assets;

            public string Name { get { return Path.GetFileNameWithoutExtension(File); } }
        }

        public static readonly List<Bundle> Bundles = new List<Bundle>
        {
            new Bundle
            {
                File = "sound.unity3d", PreLoad = 1, Assets = new[]
                {
                    "BGM001", "BGM002", "BGM003", "BGM004",
                    "temp1001", "free1001", "3006", "3015", "1024", "2005", "5013", "6003", "temp1002",
                    "se_call", "se_idling", "se_boost", "se_trumpet", "se_boss_dead", "se_boss_atk_normal", "6001",
                },
            },
            new Bundle { File = "common.unity3d", PreLoad = 1, Assets = new[] { "dialog_bg_middle", "btn_error_retry" } },
            new Bundle { File = "menubar.unity3d", Assets = new[] { "menubar", "menu_mypage", "menu_team", "menu_news" } },
        };

        public static string Text()
        {
            var sb = new StringBuilder();
            foreach (Bundle b in Bundles)
            {
                sb.Append("FILE," + b.File + "," + b.Crc + "," + b.Version + "," + b.PreLoad + "\n");
                foreach (string a in b.Assets)
                {
                    sb.Append("DATA," + b.Name + "," + a + "\n");
                }
            }
            return sb.ToString();
        }

        public static Bundle Find(string file)
        {
            return Bundles.Find(b => b.File == file);
        }
    }

    public static partial class Server
    {
        public static Settings Settings = new Settings();
        /// <summary>The port actually bound by the last Start.</summary>
        public static int Port;
        /// <summary>Users by user code; lock Lock around every use.</summary>
        public static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public static readonly object Lock = new object();
        /// <summary>Every request answered, as the log line prints it.</summary>
        public static readonly List<string> Log = new List<string>();

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>Settings to defaults and no users.</summary>
        public static void Reset()
        {
            Settings.Reset();
            lock (Lock)
            {
                Users.Clear();
                ResetTeamBattles();
            }
            lock (Log)
            {
                Log.Clear();
            }
            lock (Lock)
            {
                ReauthorizeFailures.Clear();
            }
        }

        public static WebApplication Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);

            WebApplication app = builder.Build();
            app.Use(LogRequest);
            app.Use(ApplyMode);
            MapRoutes(app);

            app.StartAsync().GetAwaiter().GetResult();
            Port = new Uri(app.Urls.First()).Port;
            Console.WriteLine("[server] listening on http://127.0.0.1:" + Port);
            return app;
        }

        static async Task LogRequest(HttpContext ctx, Func<Task> next)
        {
            try
            {
                if (Settings.DelayMs > 0)
                {
                    await Task.Delay(Settings.DelayMs);
                }
                await next();
            }
            catch (Exception e)
            {
                Console.WriteLine("[server] error: " + e);
                if (!ctx.Response.HasStarted)
                {
                    ctx.Response.StatusCode = 500;
                }
            }
            string line = "[server] " + ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString + " -> " + ctx.Response.StatusCode;
            Console.WriteLine(line);
            lock (Log)
            {
                Log.Add(line);
            }
        }

        static async Task ApplyMode(HttpContext ctx, Func<Task> next)
        {
            string path = ctx.Request.Path.Value ?? "";
            string mode = Settings.Mode;
            if (path.StartsWith("/api/"))
            {
                if (mode == "maintenance503") { ctx.Response.StatusCode = 503; await ctx.Response.WriteAsync("Service Unavailable"); return; }
                if (mode == "error500") { ctx.Response.StatusCode = 500; await ctx.Response.WriteAsync("Internal Server Error"); return; }
                if (mode == "maintenance_html") { await Html("メンテナンス中", "<p>ただいまメンテナンス中です。</p>").ExecuteAsync(ctx); return; }
            }
            if (path == "/api/user_login.json")
            {
                if (mode == "forbidden403") { ctx.Response.StatusCode = 403; return; }
                if (mode == "notfound404") { ctx.Response.StatusCode = 404; return; }
                if (mode == "badrequest400") { ctx.Response.StatusCode = 400; return; }
            }
            if (path == "/api/app_menus.json" && mode == "menus403") { ctx.Response.StatusCode = 403; return; }
            await next();
        }

        static readonly object[] Menus =
        {
            new Dictionary<string, string> { ["name"] = "マイページ", ["image_file"] = "menu_mypage", ["link"] = "http://game.example/my_pages" },
            new Dictionary<string, string> { ["name"] = "チーム", ["image_file"] = "menu_team", ["link"] = "http://game.example/teams" },
            new Dictionary<string, string> { ["name"] = "お知らせ", ["image_file"] = "menu_news", ["link"] = "showNews();" },
        };

        // Devices by their failed take-over tries; the third locks the device.
        static readonly Dictionary<string, int> ReauthorizeFailures = new Dictionary<string, int>();

        // The routes of the battles and the purchases, each in its own file.
        static partial void MapPlayerBattles(WebApplication app);
        static partial void MapRaidBattles(WebApplication app);
        static partial void MapTeamBattles(WebApplication app);
        static partial void MapBilling(WebApplication app);

        // One Map per path; add new paths here.
        static void MapRoutes(WebApplication app)
        {
            MapPlayerBattles(app);
            MapRaidBattles(app);
            MapTeamBattles(app);
            MapBilling(app);

            app.MapGet("/_stub/set", (string mode, string app_version_status, string raid_encounter) =>
            {
                if (mode != null) Settings.Mode = mode;
                if (app_version_status != null) Settings.AppVersionStatus = app_version_status;
                if (raid_encounter != null) Settings.RaidEncounterDue = raid_encounter == "1";
                return Results.Text("mode=" + Settings.Mode + " app_version_status=" + Settings.AppVersionStatus + "\n");
            });

            app.MapGet("/asset_bundles/android/catalog.txt", () => Results.Text(Catalog.Text(), "text/plain; charset=utf-8"));

            app.MapGet("/asset_bundles/android/{file}", (string file) =>
            {
                Catalog.Bundle b = Catalog.Find(file);
                if (b == null) return Results.NotFound();
                return Results.Text(string.Join("\n", b.Assets) + "\n", "application/octet-stream");
            });

            app.MapPost("/api/user_login.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = UserOf(body.GetValueOrDefault("hash_code"), true);
                if (user == null) return Results.StatusCode(403);
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["hash_code"] = Crypto.Encrypt(user.Code + Crypto.Separator + user.Pass),
                    ["next_page"] = "my_pages",
                    ["on_tutorial"] = 0,
                    ["on_battle"] = 0,
                    ["app_version_status"] = Settings.AppVersionStatus,
                });
            });

            app.MapGet("/api/app_menus.json", (string hash_code) =>
            {
                if (UserOf(hash_code, false) == null) return Results.StatusCode(403);
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["app_menus"] = Settings.MenusEnabled ? Menus : new object[0],
                });
            });

            app.MapPost("/api/user_regists.json", async (HttpRequest req) =>
            {
                JsonElement body = JsonDocument.Parse(await new StreamReader(req.Body).ReadToEndAsync()).RootElement;
                JsonElement info = body.GetProperty("user_info");
                string[] fields = { "name", "os_div", "device_hash", "bike_type", "gender" };
                string[] values = fields.Select(f => info.GetProperty(f).GetString()).ToArray();
                if (body.GetProperty("auth_hash_code").GetString() != Crypto.AuthHash(values)) return Results.StatusCode(403);
                if (string.IsNullOrEmpty(values[0]))
                {
                    return Json(new Dictionary<string, object> { ["server_time"] = Now(), ["return_code"] = 1 });
                }
                User user;
                lock (Lock)
                {
                    string code = (3001 + Users.Count).ToString();
                    user = new User { Code = code, Pass = Guid.NewGuid().ToString("N").Substring(0, 12), Name = values[0], ReauthorizeCode = "R" + code };
                    Users[code] = user;
                }
                Console.WriteLine("[server] registered user " + user.Code + " " + user.Name);
                return AccountAnswer(user);
            });

            app.MapPost("/api/user_reauthorizes.json", async (HttpRequest req) =>
            {
                JsonElement body = JsonDocument.Parse(await new StreamReader(req.Body).ReadToEndAsync()).RootElement;
                JsonElement info = body.GetProperty("user_info");
                string[] fields = { "user_code", "reauthorize_code", "os_div", "device_hash" };
                string[] values = fields.Select(f => info.GetProperty(f).GetString()).ToArray();
                if (body.GetProperty("auth_hash_code").GetString() != Crypto.AuthHash(values)) return Results.StatusCode(403);
                lock (Lock)
                {
                    string device = values[3];
                    if (ReauthorizeFailures.GetValueOrDefault(device) >= 3) return Results.StatusCode(423);
                    if (!Users.TryGetValue(values[0], out User user) || user.ReauthorizeCode != values[1])
                    {
                        ReauthorizeFailures[device] = ReauthorizeFailures.GetValueOrDefault(device) + 1;
                        return Results.StatusCode(ReauthorizeFailures[device] >= 3 ? 423 : 404);
                    }
                    return AccountAnswer(user);
                }
            });

            app.MapGet("/teams", (string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Forbidden();
                return Html("Team", "<h1>Team</h1>\n<p>user_code: " + WebUtility.HtmlEncode(user.Code) + "</p>");
            });

            app.MapGet("/top_pages", () => Html("Top",
                "<h1>Top</h1>\n" +
                "<p><a href=\"uniwebview://user_regist?name=NAME&bike_type=1&gender=1\">はじめる (user_regist)</a></p>\n" +
                "<p><a href=\"uniwebview://user_reauthorize?user_code=1001&reauthorize_code=CODE\">引き継ぎ (user_reauthorize)</a></p>"));

            app.MapGet("/my_pages", (string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Forbidden();
                string h = WebUtility.HtmlEncode(hash_code);
                return Html("My Page",
                    "<h1>My Page</h1>\n" +
                    "<p>user_code: " + WebUtility.HtmlEncode(user.Code) + "</p>\n" +
                    "<p>name: " + WebUtility.HtmlEncode(user.Name) + "</p>\n" +
                    "<p>level: " + user.Level + "</p>\n" +
                    "<p>reauthorize_code: " + WebUtility.HtmlEncode(user.ReauthorizeCode) + "</p>\n" +
                    "<ul>\n" +
                    "<li><a href=\"uniwebview://player_battle?user_code=2002&revenge_id=0\">player_battle</a></li>\n" +
                    RaidLinks(user) +
                    "<li><a href=\"uniwebview://team_battle?hst_team_battle_id=1\">team_battle</a></li>\n" +
                    "<li><a href=\"uniwebview://open_store\">open_store</a></li>\n" +
                    "<li><a href=\"uniwebview://app_reload\">app_reload</a></li>\n" +
                    "<li><a href=\"http://game.example/player_battles?hash_code=" + h + "\">player_battles</a></li>\n" +
                    "</ul>");
            });
        }

        // ---- helpers for routes ----

        // The answer of a registration or take-over: the user hash and its auth hash, as UserAccountModel checks.
        static IResult AccountAnswer(User user)
        {
            string hash = Crypto.Encrypt(user.Code + Crypto.Separator + user.Pass);
            return Json(new Dictionary<string, object>
            {
                ["server_time"] = Now(),
                ["return_code"] = 0,
                ["auth_hash_code"] = Crypto.Sha1(hash),
                ["hash_code"] = hash,
            });
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>code, pass, time of a user hash (code_|_pass_|_time), or null.</summary>
        public static string[] SplitHash(string hashCode)
        {
            string text = Crypto.Decrypt(hashCode);
            if (text == null) return null;
            string[] parts = text.Split(Crypto.Separator);
            if (parts.Length < 2) return null;
            return parts;
        }

        /// <summary>The user the hash names; null when it does not decrypt, names no user,
        /// or has the wrong password. With create, an unknown code becomes a new user.</summary>
        public static User UserOf(string hashCode, bool create)
        {
            string[] parts = SplitHash(hashCode);
            if (parts == null) return null;
            string code = parts[0];
            string pass = parts[1];
            if (code == "" || code == "-1" || pass == "") return null;
            lock (Lock)
            {
                if (Users.TryGetValue(code, out User user))
                {
                    return user.Pass == pass ? user : null;
                }
                if (!create) return null;
                user = new User { Code = code, Pass = pass, Name = "Player" + code, ReauthorizeCode = "R" + code };
                Users[code] = user;
                Console.WriteLine("[server] new user " + code);
                return user;
            }
        }

        /// <summary>A JSON body of string fields (values Uri-escaped by the game), unescaped.
        /// Read as text: the game's Content-Type ("charaset") defeats model binding.</summary>
        public static async Task<Dictionary<string, string>> ReadJsonBody(HttpRequest req)
        {
            var result = new Dictionary<string, string>();
            string text;
            using (var reader = new StreamReader(req.Body, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync();
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        string v = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                        result[Uri.UnescapeDataString(p.Name)] = Uri.UnescapeDataString(v);
                    }
                }
            }
            catch (JsonException)
            {
                Console.WriteLine("[server] body is not JSON: " + text);
            }
            return result;
        }

        public static IResult Json(object value)
        {
            return Results.Text(JsonSerializer.Serialize(value, JsonOptions), "application/json; charset=utf-8");
        }

        public static IResult Html(string title, string body)
        {
            string html = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head>\n<body>\n" + body + "\n</body></html>\n";
            return Results.Text(html, "text/html; charset=utf-8");
        }

        public static IResult Forbidden()
        {
            string html = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Forbidden</title></head><body><p>403 Forbidden</p></body></html>\n";
            return Results.Text(html, "text/html; charset=utf-8", statusCode: 403);
        }
    }
}

// The team battles (GvE) of the server stand-in: joining, the state the game polls, moves and attacks,
// the boss's attacks, items, hoots, withdrawing, knock-outs, resuming and the result page, computed from a
// small battle kept in memory per hst_team_battle_id (the server holds battle 1; tests may add others).
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    public class TeamMember
    {
        public string Code;
        public string Name;
        public int X;
        public int Y;
        public int Hp = 100;
        public int MaxHp = 100;
        public int Act = 3;
        public int MaxAct = 3;
        /// <summary>1 team leader (or the boss), 0 flag, 2 member.</summary>
        public int PostId = 2;
        public int IsEsc;
        public string Img;
    }

    /// <summary>An item a user holds: a recovery item (hp_/act_) or an outsider's attack item (atk_).</summary>
    public class TeamItem
    {
        public int Id;
        public int MstItemId;
        public string Name;
        public string Type;
        public int Value;
        public int Count;
    }

    public class TeamBattle
    {
        public const int EntryX = 28;
        public string Id;
        public long Start;
        public long End;
        /// <summary>Insiders (not the flag) alive at once; later joiners wait as outsiders.</summary>
        public int MaxInsiders = 3;
        public int InPollMs = 2000;
        public int OsPollMs = 3000;
        public int BoostAct = 3;
        public int NormalInterval = 20;
        public int SpecialInterval = 45;
        public int SpecialEffect = 1;
        public long NextNormal;
        public long NextSpecial;
        /// <summary>When the boss fell (0 while it stands); the battle is finishing for 2 s, then over.</summary>
        public long BossBeatenAt;
        /// <summary>Resume answers "send again" (resume_success -1) this many times, as a busy server.</summary>
        public int Busy;
        /// <summary>The entry is closed (register answers -2).</summary>
        public bool EntryClosed;
        /// <summary>Milliseconds the answer of an item use comes late (the item is used at once), as on a slow network.</summary>
        public int ItemAnswerDelayMs;
        public readonly Dictionary<string, TeamMember> Atks = new Dictionary<string, TeamMember>();
        public readonly Dictionary<string, TeamMember> Defs = new Dictionary<string, TeamMember>();
        public readonly List<TeamMember> OsAtks = new List<TeamMember>();
        public readonly HashSet<string> Escaped = new HashSet<string>();
        public readonly Dictionary<string, long> StunnedUntil = new Dictionary<string, long>();
        /// <summary>The attack side's feeds: no, notice id, values.</summary>
        public readonly List<object[]> Feeds = new List<object[]>();
        public readonly List<string> Hoots = new List<string>();
        public readonly HashSet<string> Tokens = new HashSet<string>();

        public TeamBattle(string id, long now)
        {
            Id = id;
            Start = now - 5;
            End = Start + 300;
            NextNormal = now + NormalInterval;
            NextSpecial = now + SpecialInterval;
            Atks["atk_f"] = new TeamMember { Code = "atk_f", Name = "旗", X = 2, Y = 9, Hp = 500, MaxHp = 500, PostId = 0, Img = "/images/gve/flag.png" };
            Atks["2001"] = Member("2001", "総長", 1, EntryX, 7);
            Atks["2002"] = Member("2002", "特攻隊長", 2, EntryX, 11);
            Defs["boss1"] = new TeamMember { Code = "boss1", Name = "鬼瓦総長", X = 40, Y = 9, Hp = 1000, MaxHp = 1000, PostId = 1, Img = "/images/gve/boss1.png" };
            Defs["def_e1"] = new TeamMember { Code = "def_e1", Name = "舎弟A", X = 38, Y = 5, PostId = 2, Img = "gve_enemy_01" };
            Defs["def_e2"] = new TeamMember { Code = "def_e2", Name = "舎弟B", X = 38, Y = 13, PostId = 2, Img = "gve_enemy_01" };
        }

        public static TeamMember Member(string code, string name, int postId, int x, int y)
        {
            return new TeamMember { Code = code, Name = name, PostId = postId, X = x, Y = y, Img = "/images/gve/avatars/" + code + ".png" };
        }

        public TeamMember Boss { get { return Defs["boss1"]; } }

        public bool IsFighter(TeamMember m)
        {
            return m.PostId != 0 && m.IsEsc == 0 && m.Hp > 0;
        }

        public TeamMember Insider(string code)
        {
            return Atks.TryGetValue(code, out TeamMember m) && m.IsEsc == 0 ? m : null;
        }

        public TeamMember Outsider(string code)
        {
            return OsAtks.Find(m => m.Code == code);
        }

        public void Feed(int id, string v1, string v2 = "", string v3 = "")
        {
            Feeds.Add(new object[] { Feeds.Count + 1, id, v1, v2, v3 });
        }

        /// <summary>What happened up to now: the boss's attacks, its fall, outsiders taking free places.</summary>
        public void Advance(long now)
        {
            long until = Math.Min(now, End);
            while (Boss.Hp > 0 && NextNormal <= until)
            {
                BossAttack(10, 0);
                NextNormal += NormalInterval;
            }
            while (Boss.Hp > 0 && NextSpecial <= until)
            {
                BossAttack(30, 50);
                NextSpecial += SpecialInterval;
            }
            if (Boss.Hp <= 0 && BossBeatenAt == 0)
            {
                BossBeatenAt = now;
                Feed(4, Boss.Name);
            }
            while (OsAtks.Count > 0 && Atks.Values.Count(IsFighter) < MaxInsiders)
            {
                TeamMember m = OsAtks[0];
                OsAtks.RemoveAt(0);
                m.X = EntryX;
                m.Y = 9;
                Atks[m.Code] = m;
                Feed(2, m.Name);
            }
        }

        private void BossAttack(int damage, int flagDamage)
        {
            foreach (TeamMember m in Atks.Values.Where(IsFighter))
            {
                m.Hp = Math.Max(0, m.Hp - damage);
            }
            Atks["atk_f"].Hp = Math.Max(0, Atks["atk_f"].Hp - flagDamage);
            Feed(3, Boss.Name, damage.ToString());
        }

        /// <summary>update.json's team_battle_end: -1 not in the battle, 0 in battle, 1 finishing, 2 over, 3 time out.</summary>
        public int EndState(string code, long now)
        {
            if (Insider(code) == null && Outsider(code) == null) return -1;
            if (BossBeatenAt > 0) return now < BossBeatenAt + 2 ? 1 : 2;
            return now >= End ? 3 : 0;
        }

        public bool IsOver(long now)
        {
            return BossBeatenAt > 0 || now >= End;
        }

        /// <summary>Moves the user toward the target (a member or a grid cell) and hits a member within reach.</summary>
        public void Move(TeamMember user, bool boost, string target, int x, int y)
        {
            int cost = boost ? BoostAct : 1;
            if (user.Act < cost || user.Hp <= 0) return;
            user.Act -= cost;
            Defs.TryGetValue(target ?? "", out TeamMember enemy);
            if (enemy != null && enemy.Hp > 0)
            {
                x = enemy.X;
                y = enemy.Y;
            }
            int step = boost ? 18 : 6;
            user.X += Math.Clamp(x - user.X, -step, step);
            user.Y += Math.Clamp(y - user.Y, -step, step);
            if (enemy != null && enemy.Hp > 0 && Math.Abs(enemy.X - user.X) <= 8 && Math.Abs(enemy.Y - user.Y) <= 8)
            {
                int damage = boost ? 60 : 20;
                enemy.Hp = Math.Max(0, enemy.Hp - damage);
                Feed(1, user.Name, enemy.Name, damage.ToString());
            }
        }
    }

    public static partial class Server
    {
        /// <summary>Team battles by id; lock Lock around every use.</summary>
        public static readonly Dictionary<string, TeamBattle> TeamBattles = new Dictionary<string, TeamBattle>();
        /// <summary>The items each user holds, by user code; lock Lock.</summary>
        public static readonly Dictionary<string, List<TeamItem>> TeamItems = new Dictionary<string, List<TeamItem>>();

        // A 1x1 white PNG: the characters', the boss's, the flag's and the items' images.
        static readonly byte[] TinyPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII=");

        static readonly object[] Notices =
        {
            new Dictionary<string, object> { ["id"] = 1, ["message"] = "%VAL1%が%VAL2%に%VAL3%のダメージ！" },
            new Dictionary<string, object> { ["id"] = 2, ["message"] = "%VAL1%が参戦した！" },
            new Dictionary<string, object> { ["id"] = 3, ["message"] = "%VAL1%の攻撃！全員に%VAL2%のダメージ" },
            new Dictionary<string, object> { ["id"] = 4, ["message"] = "%VAL1%を倒した！" },
        };

        static void ResetTeamBattles()
        {
            TeamBattles.Clear();
            TeamItems.Clear();
        }

        /// <summary>Adds a battle that starts now (battle 1 is there from the start).</summary>
        public static TeamBattle AddTeamBattle(string id)
        {
            lock (Lock)
            {
                var b = new TeamBattle(id, Now());
                TeamBattles[id] = b;
                return b;
            }
        }

        /// <summary>The battle, or null; battle 1 is made on first use. Call inside lock (Lock).</summary>
        public static TeamBattle TeamBattleOf(string id)
        {
            if (id != null && !TeamBattles.ContainsKey(id) && id == "1")
            {
                TeamBattles[id] = new TeamBattle(id, Now());
            }
            return id != null && TeamBattles.TryGetValue(id, out TeamBattle b) ? b : null;
        }

        /// <summary>What a user holds; a new user gets two recovery items and an attack item. Call inside lock (Lock).</summary>
        public static List<TeamItem> TeamItemsOf(string code)
        {
            if (!TeamItems.TryGetValue(code, out List<TeamItem> items))
            {
                items = new List<TeamItem>
                {
                    new TeamItem { Id = 1, MstItemId = 6002001, Name = "からあげ", Type = "hp_fix", Value = 50, Count = 3 },
                    new TeamItem { Id = 2, MstItemId = 6003001, Name = "エナジードリンク", Type = "act_fix", Value = 3, Count = 2 },
                    new TeamItem { Id = 11, MstItemId = 7001001, Name = "空き缶", Type = "atk_fix", Value = 30, Count = 5 },
                };
                TeamItems[code] = items;
            }
            return items;
        }

        static Dictionary<string, object> MemberJson(TeamMember m, bool outsider)
        {
            var j = new Dictionary<string, object>
            {
                ["name"] = m.Name, ["x"] = m.X, ["y"] = m.Y, ["hp"] = m.Hp, ["max_hp"] = m.MaxHp,
                ["act"] = m.Act, ["max_act"] = m.MaxAct, ["mp"] = 0, ["max_mp"] = 0,
                ["is_esc"] = m.IsEsc, ["post_id"] = m.PostId, ["img_p"] = m.Img,
            };
            if (outsider) j["user_code"] = m.Code;
            return j;
        }

        static Dictionary<string, object> BattleData(TeamBattle b)
        {
            var defs = b.Defs.ToDictionary(kv => kv.Key, kv => MemberJson(kv.Value, false));
            Dictionary<string, object> boss = defs["boss1"];
            boss["sp_effect"] = b.SpecialEffect;
            boss["no_inval"] = b.NormalInterval;
            boss["no_next"] = b.NextNormal;
            boss["sp_inval"] = b.SpecialInterval;
            boss["sp_next"] = b.NextSpecial;
            return new Dictionary<string, object>
            {
                ["st_t"] = b.Start,
                ["ed_t"] = b.End,
                ["feeds"] = new Dictionary<string, object>
                {
                    ["atk"] = b.Feeds.Skip(Math.Max(0, b.Feeds.Count - 20)).Select(f => new Dictionary<string, object>
                    {
                        ["no"] = f[0], ["id"] = f[1], ["val1"] = f[2], ["val2"] = f[3], ["val3"] = f[4],
                    }),
                    ["def"] = new object[0],
                },
                ["atks"] = b.Atks.ToDictionary(kv => kv.Key, kv => MemberJson(kv.Value, false)),
                ["defs"] = defs,
                ["os_atks"] = b.OsAtks.Select(m => MemberJson(m, true)),
                ["os_defs"] = new object[0],
            };
        }

        static Dictionary<string, object> Hoots(TeamBattle b)
        {
            return new Dictionary<string, object>
            {
                ["atk"] = b.Hoots.Select((h, i) => new Dictionary<string, object> { ["no"] = i + 1, ["message"] = h }),
                ["def"] = new object[0],
            };
        }

        // register.json and resume.json: the whole battle for the joining user.
        static Dictionary<string, object> JoinAnswer(TeamBattle b, string code, string successKey, int success, int end)
        {
            List<TeamItem> items = TeamItemsOf(code);
            Func<TeamItem, Dictionary<string, object>> itemJson = i => new Dictionary<string, object>
            {
                ["id"] = i.Id, ["mst_item_id"] = i.MstItemId, ["name"] = i.Name, ["item_path"] = "/images/gve/items/" + i.MstItemId + ".png",
                ["item_updated_at"] = 1700000000, ["effect_type"] = i.Type, ["effect_value"] = i.Value, ["item_count"] = i.Count,
                ["expired_at"] = 0, ["effect_period"] = 0, ["effect_time"] = 0,
            };
            var answer = new Dictionary<string, object>
            {
                ["server_time"] = Now(),
                ["return_code"] = 0,
                [successKey] = success,
                ["team_battle_end"] = end,
                ["user_consumption_possessions"] = items.Where(i => !i.Type.StartsWith("atk") && i.Count > 0).Select(itemJson),
                ["user_team_os_atk_possessions"] = items.Where(i => i.Type.StartsWith("atk") && i.Count > 0).Select(itemJson),
                ["mst_team_battle_notices"] = Notices,
            };
            if (success != 0 || b == null)
            {
                return answer;
            }
            answer["is_attacker"] = 1;
            answer["boost_act"] = b.BoostAct;
            answer["battle_data"] = BattleData(b);
            answer["bg_file_key"] = "gve_bg_01";
            answer["attack_team"] = new Dictionary<string, object> { ["name"] = "爆走連合", ["leader_thumb"] = "/images/gve/avatars/2001_thumb.png" };
            answer["defence_team"] = new Dictionary<string, object> { ["name"] = "鬼瓦一家", ["leader_thumb"] = "/images/gve/boss1_thumb.png" };
            answer["user_hooting_messages"] = new[] { new Dictionary<string, object> { ["message"] = "かかってこいや！" }, new Dictionary<string, object> { ["message"] = "押忍！" } };
            return answer;
        }

        // The user of the body, once its auth hash (over the body values named) is right; else null.
        static User TeamUser(Dictionary<string, string> body, params string[] fields)
        {
            string[] values = fields.Select(f => body.GetValueOrDefault(f) ?? "").ToArray();
            if (body.GetValueOrDefault("auth_hash_code") != Crypto.AuthHash(values)) return null;
            return UserOf(body.GetValueOrDefault("hash_code"), false);
        }

        static partial void MapTeamBattles(WebApplication app)
        {
            app.MapGet("/images/gve/{**path}", () => Results.Bytes(TinyPng, "image/png"));

            app.MapGet("/hst_gve_battles/result/{id}", (string id, string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Forbidden();
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(id);
                    if (b == null) return Results.NotFound();
                    long now = Now();
                    b.Advance(now);
                    string outcome = b.Boss.Hp <= 0 ? "勝利" : now >= b.End ? "時間切れ" : "抗争中";
                    string rows = string.Concat(b.Atks.Values.Where(m => m.PostId != 0).Select(m =>
                        "<li>" + System.Net.WebUtility.HtmlEncode(m.Name) + " (" + m.Code + ") HP " + m.Hp + "/" + m.MaxHp + (m.IsEsc == 1 ? " 離脱" : "") + "</li>\n"));
                    return Html("抗争結果",
                        "<h1>抗争結果</h1>\n<p>hst_team_battle_id: " + b.Id + "</p>\n<p>result: " + outcome + "</p>\n" +
                        "<p>" + b.Boss.Name + " HP " + b.Boss.Hp + "/" + b.Boss.MaxHp + "</p>\n<ul>\n" + rows + "</ul>\n" +
                        "<p><a href=\"http://game.example/my_pages?hash_code=" + System.Net.WebUtility.HtmlEncode(hash_code) + "\">マイページ</a></p>");
                }
            });

            app.MapPost("/api/gve_battles/register.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = TeamUser(body, "hash_code", "hst_team_battle_id");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    long now = Now();
                    if (b == null) return Json(JoinAnswer(null, user.Code, "registered_success", -3, -1));
                    b.Advance(now);
                    int refused = b.IsOver(now) ? -10 : b.Escaped.Contains(user.Code) ? -4
                        : b.StunnedUntil.GetValueOrDefault(user.Code) > now ? -5 : b.EntryClosed ? -2 : 0;
                    if (refused != 0) return Json(JoinAnswer(b, user.Code, "registered_success", refused, b.EndState(user.Code, now)));
                    if (b.Insider(user.Code) is not { Hp: > 0 } && b.Outsider(user.Code) == null)
                    {
                        var m = TeamBattle.Member(user.Code, user.Name, 2, TeamBattle.EntryX, 9);
                        if (b.Atks.Values.Count(b.IsFighter) < b.MaxInsiders)
                        {
                            b.Atks[user.Code] = m;
                        }
                        else
                        {
                            b.OsAtks.Add(m);
                        }
                        b.StunnedUntil.Remove(user.Code);
                        b.Feed(2, user.Name);
                    }
                    return Json(JoinAnswer(b, user.Code, "registered_success", 0, b.EndState(user.Code, now)));
                }
            });

            app.MapPost("/api/gve_battles/resume.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = TeamUser(body, "hash_code", "hst_team_battle_id");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    // team_battle_end as API.D159Resume.IsEnd: -1 invalid access, 0 in battle,
                    // 1 the user is out of it (withdrawn or knocked out), 2 the battle is over.
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    long now = Now();
                    if (b == null) return Json(JoinAnswer(null, user.Code, "resume_success", -3, -1));
                    if (b.Busy > 0)
                    {
                        b.Busy--;
                        return Json(JoinAnswer(b, user.Code, "resume_success", -1, 0));
                    }
                    b.Advance(now);
                    if (b.IsOver(now)) return Json(JoinAnswer(b, user.Code, "resume_success", 0, 2));
                    if (b.Escaped.Contains(user.Code)) return Json(JoinAnswer(b, user.Code, "resume_success", -4, 1));
                    if (b.StunnedUntil.ContainsKey(user.Code)) return Json(JoinAnswer(b, user.Code, "resume_success", -5, 1));
                    if (b.EndState(user.Code, now) == -1) return Json(JoinAnswer(b, user.Code, "resume_success", -10, -1));
                    return Json(JoinAnswer(b, user.Code, "resume_success", 0, 0));
                }
            });

            app.MapPost("/api/gve_battles/update.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                using JsonDocument grid = JsonDocument.Parse(body.GetValueOrDefault("target_grid") ?? "{}");
                string x = grid.RootElement.TryGetProperty("x", out JsonElement gx) ? gx.GetString() : "";
                string y = grid.RootElement.TryGetProperty("y", out JsonElement gy) ? gy.GetString() : "";
                body["x"] = x;
                body["y"] = y;
                User user = TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker", "is_move", "target_user_code", "x", "y");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    if (b == null) return Results.NotFound();
                    long now = Now();
                    b.Advance(now);
                    TeamMember self = b.Insider(user.Code);
                    string move = body.GetValueOrDefault("is_move");
                    if (self != null && !b.IsOver(now) && (move == "1" || move == "2"))
                    {
                        b.Move(self, move == "2", body.GetValueOrDefault("target_user_code"), int.TryParse(x, out int tx) ? tx : self.X, int.TryParse(y, out int ty) ? ty : self.Y);
                        b.Advance(now);
                    }
                    int end = b.EndState(user.Code, now);
                    return Json(new Dictionary<string, object>
                    {
                        ["server_time"] = now,
                        ["return_code"] = 0,
                        ["updated_success"] = end == -1 ? -10 : 0,
                        ["team_battle_end"] = end,
                        ["battle_data"] = BattleData(b),
                        ["in_po"] = b.InPollMs,
                        ["os_po"] = b.OsPollMs,
                        ["hooting_messages"] = Hoots(b),
                    });
                }
            });

            // recover.json and throw.json: an item used once per token (a resent request is not used twice).
            app.MapPost("/api/team_battles/recover.json", (HttpRequest req) => UseItem(req, false));
            app.MapPost("/api/team_battles/throw.json", (HttpRequest req) => UseItem(req, true));

            app.MapPost("/api/team_battles/hoot.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker", "message");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    if (b == null) return Results.NotFound();
                    long now = Now();
                    b.Advance(now);
                    int end = b.EndState(user.Code, now);
                    if (end != -1)
                    {
                        b.Hoots.Add(user.Name + "「" + body["message"] + "」");
                    }
                    return Json(new Dictionary<string, object>
                    {
                        ["team_battle_end"] = end,
                        ["hooted_success"] = end == -1 ? -10 : 0,
                        ["battle_data"] = BattleData(b),
                        ["hooting_messages"] = Hoots(b),
                    });
                }
            });

            app.MapPost("/api/team_battles/escape.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    if (b == null) return Results.NotFound();
                    long now = Now();
                    b.Advance(now);
                    TeamMember self = b.Insider(user.Code) ?? b.Outsider(user.Code);
                    int success = self == null ? -10 : self.PostId == 1 ? -2 : 0;
                    if (success == 0)
                    {
                        self.IsEsc = 1;
                        b.OsAtks.Remove(self);
                        b.Escaped.Add(user.Code);
                    }
                    return Json(new Dictionary<string, object>
                    {
                        ["server_time"] = now,
                        ["return_code"] = 0,
                        ["team_battle_end"] = b.EndState(user.Code, now),
                        ["escaped_success"] = success,
                        ["is_dead"] = self != null && self.Hp <= 0 ? 1 : 0,
                    });
                }
            });

            app.MapPost("/api/gve_battles/dead.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    if (b == null) return Results.NotFound();
                    long now = Now();
                    b.Advance(now);
                    TeamMember self = b.Insider(user.Code);
                    int success = self == null ? -10 : self.Hp > 0 ? -2 : 0;
                    if (success == 0)
                    {
                        // Knocked out: stunned for a minute, in which the user cannot join again.
                        b.StunnedUntil[user.Code] = now + 60;
                    }
                    return Json(new Dictionary<string, object> { ["server_time"] = now, ["return_code"] = 0, ["dead_success"] = success });
                }
            });

            app.MapPost("/api/gve_battles/result.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                    long now = Now();
                    b?.Advance(now);
                    // result: 3 the attack side won, 4 the defence side won, 5 time out.
                    int result = b == null ? 0 : b.Boss.Hp <= 0 ? 3 : now >= b.End ? 5 : 4;
                    return Json(new Dictionary<string, object>
                    {
                        ["server_time"] = now,
                        ["return_code"] = 0,
                        ["resulted_success"] = b == null ? -10 : b.IsOver(now) ? 0 : -1,
                        ["result"] = result,
                    });
                }
            });
        }

        static async Task<IResult> UseItem(HttpRequest req, bool isThrow)
        {
            Dictionary<string, string> body = await ReadJsonBody(req);
            using JsonDocument possession = JsonDocument.Parse(body.GetValueOrDefault("user_consumption_possession") ?? "{}");
            body["possession_id"] = possession.RootElement.TryGetProperty("id", out JsonElement pid) ? pid.GetRawText() : "";
            body["use_item_count"] = possession.RootElement.TryGetProperty("use_item_count", out JsonElement pc) ? pc.GetRawText() : "";
            User user = isThrow
                ? TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker", "target_user_code", "token", "possession_id", "use_item_count")
                : TeamUser(body, "hash_code", "hst_team_battle_id", "is_attacker", "token", "possession_id", "use_item_count");
            if (user == null) return Results.StatusCode(403);
            int delay;
            IResult result;
            lock (Lock)
            {
                TeamBattle b = TeamBattleOf(body["hst_team_battle_id"]);
                if (b == null) return Results.NotFound();
                long now = Now();
                b.Advance(now);
                TeamMember self = b.Insider(user.Code) ?? b.Outsider(user.Code);
                TeamItem item = TeamItemsOf(user.Code).Find(i => i.Id.ToString() == body["possession_id"]);
                int.TryParse(body["use_item_count"], out int count);
                int success = 0;
                if (self == null || b.IsOver(now))
                {
                    success = -10;
                }
                else if (b.Tokens.Contains(user.Code + "/" + body["token"]))
                {
                    // Sent again after an answer that never arrived: already used.
                }
                else if (item == null || count < 1 || item.Count < count || item.Type.StartsWith("atk") != isThrow)
                {
                    success = -2;
                }
                else
                {
                    b.Tokens.Add(user.Code + "/" + body["token"]);
                    item.Count -= count;
                    if (isThrow)
                    {
                        if (b.Defs.TryGetValue(body.GetValueOrDefault("target_user_code") ?? "", out TeamMember target))
                        {
                            target.Hp = Math.Max(0, target.Hp - item.Value * count);
                            b.Feed(1, self.Name, target.Name, (item.Value * count).ToString());
                        }
                    }
                    else if (item.Type.StartsWith("hp"))
                    {
                        self.Hp = Math.Min(self.MaxHp, self.Hp + item.Value * count);
                    }
                    else
                    {
                        self.Act = Math.Min(self.MaxAct, self.Act + item.Value * count);
                    }
                    b.Advance(now);
                }
                var answer = new Dictionary<string, object>
                {
                    ["server_time"] = now,
                    ["return_code"] = 0,
                    [isThrow ? "threw_success" : "recovered_success"] = success,
                    ["battle_data"] = BattleData(b),
                };
                if (!isThrow)
                {
                    answer["team_battle_end"] = b.EndState(user.Code, now);
                }
                delay = b.ItemAnswerDelayMs;
                result = Json(answer);
            }
            await Task.Delay(delay);
            return result;
        }
    }
}

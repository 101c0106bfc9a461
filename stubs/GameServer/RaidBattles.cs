// The server stand-in's raid battles: a raid boss met after a won player battle (while
// Settings.RaidEncounterDue), the fight that the users who enter it share (encounter, enter, update,
// request_help, escape, init_escape) and its result page. A raid keeps the boss's hp, its time limit,
// the damage of each user who entered, whether help was asked for, and the log of the fight.
using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    public record RaidBoss(int Id, string Name, int Level, int Hp, int Atk, int Def, int Minutes);

    /// <summary>One line of a raid's log: a message of MstRaidDetails with its values.</summary>
    public record RaidDetail(int Id, int MstId, int Damage, bool Critical, string Value1, string Value2, string Value3);

    public class Raid
    {
        public int Id;
        public RaidBoss Boss;
        /// <summary>The user who met the boss; only this user may ask for help.</summary>
        public string Owner;
        public int Hp;
        public long EncounteredAt;
        public long LimitTime;
        public bool HelpRequested;
        /// <summary>The damage of each user who entered, in the order they entered.</summary>
        public readonly Dictionary<string, int> Damage = new Dictionary<string, int>();
        /// <summary>Users who escaped or were knocked out; entering again brings them back.</summary>
        public readonly HashSet<string> Left = new HashSet<string>();
        public readonly List<RaidDetail> Details = new List<RaidDetail>();

        public bool Defeated { get { return Hp <= 0; } }
        public bool TimeUp { get { return !Defeated && Server.Now() >= LimitTime; } }
    }

    public static partial class Server
    {
        public static readonly RaidBoss[] RaidBosses = { new RaidBoss(1, "暴走族総長", 10, 500, 40, 20, 30) };

        /// <summary>Raids by id; lock Lock around every use.</summary>
        public static readonly Dictionary<int, Raid> Raids = new Dictionary<int, Raid>();
        static int LastRaidId;

        /// <summary>The boss each user met and has not yet fought or left.</summary>
        public static readonly ConditionalWeakTable<User, RaidBoss> MetRaidBosses = new ConditionalWeakTable<User, RaidBoss>();

        const string HelpTarget = "1:チームのメンバー";

        // The log's messages. Odd ids below 5 (and 7, 9) show %VAL1% as the player's side; 5 and up
        // the other way round (RaidBattlesModel.ReplaceRaidBattleDetail).
        static readonly object[] MstRaidDetails =
        {
            Message(1, "%VAL1%の攻撃！%br%%VAL2%に%DAMAGE%のダメージを与えた！"),
            Message(2, "%VAL1%の攻撃！%br%%VAL2%は%DAMAGE%のダメージを受けた！"),
            Message(3, "%VAL1%の%VAL3%！%br%%VAL2%に%DAMAGE%のダメージを与えた！"),
            Message(4, "%VAL1%の攻撃を%VAL2%はギリギリかわした！"),
            Message(6, "%VAL1%の加勢！%br%%VAL2%に%DAMAGE%のダメージを与えた！"),
        };

        static Dictionary<string, object> Message(int id, string message)
        {
            return new Dictionary<string, object> { ["id"] = id, ["message"] = message };
        }

        /// <summary>The raid boss a won battle meets, as player_battle_result's mst_raid_boss; null when none is due.</summary>
        static Dictionary<string, object> MeetRaidBoss(User user)
        {
            if (!Settings.RaidEncounterDue) return null;
            RaidBoss boss = RaidBosses[0];
            MetRaidBosses.AddOrUpdate(user, boss);
            return new Dictionary<string, object> { ["level"] = boss.Level, ["name"] = boss.Name };
        }

        /// <summary>A new raid on the boss that the user met, with the user in it.</summary>
        public static Raid StartRaid(User owner, RaidBoss boss)
        {
            lock (Lock)
            {
                var raid = new Raid { Id = ++LastRaidId, Boss = boss, Owner = owner.Code, Hp = boss.Hp, EncounteredAt = Now(), LimitTime = Now() + boss.Minutes * 60 };
                raid.Damage[owner.Code] = 0;
                Raids[raid.Id] = raid;
                return raid;
            }
        }

        /// <summary>My Page's links to the running raids the user is in or is asked to help in.</summary>
        static string RaidLinks(User user)
        {
            lock (Lock)
            {
                return string.Concat(Raids.Values.Where(r => !r.Defeated && !r.TimeUp && (r.Damage.ContainsKey(user.Code) || r.HelpRequested)).Select(r =>
                    "<li><a href=\"uniwebview://raid_battle?hst_raid_battle_id=" + r.Id + "\">raid_battle " + WebUtility.HtmlEncode(r.Boss.Name) + " Lv" + r.Boss.Level + "</a></li>\n"));
            }
        }

        /// <summary>The running raid of the id that the user has entered, or null.</summary>
        static Raid RaidOf(string id, User user)
        {
            lock (Lock)
            {
                return int.TryParse(id, out int n) && Raids.TryGetValue(n, out Raid raid) && raid.Damage.ContainsKey(user.Code) ? raid : null;
            }
        }

        // The user and the body of a raid request signed with its hash_code, hst_raid_battle_id and the extra fields; null when refused.
        static async Task<(User, Dictionary<string, string>)> RaidRequest(HttpRequest req, params string[] signed)
        {
            Dictionary<string, string> body = await ReadJsonBody(req);
            string hash = body.GetValueOrDefault("hash_code");
            var values = new[] { hash, body.GetValueOrDefault("hst_raid_battle_id") }.Concat(signed.Select(k => body.GetValueOrDefault(k))).ToArray();
            User user = UserOf(hash, false);
            return (user != null && body.GetValueOrDefault("auth_hash_code") == Crypto.AuthHash(values) ? user : null, body);
        }

        static IResult RaidAnswer(string key, int code, Dictionary<string, object> more = null)
        {
            var answer = new Dictionary<string, object> { ["server_time"] = Now(), ["return_code"] = 0, [key] = code };
            foreach (var pair in more ?? new Dictionary<string, object>())
            {
                answer[pair.Key] = pair.Value;
            }
            return Json(answer);
        }

        // The raid's newest log lines first.
        static object[] RaidLog(Raid raid)
        {
            return raid.Details.AsEnumerable().Reverse().Take(20).Select(d => new Dictionary<string, object>
            {
                ["id"] = d.Id, ["mst_raid_battle_detail_id"] = d.MstId, ["damage"] = d.Damage, ["is_critical"] = d.Critical,
                ["value1"] = d.Value1, ["value2"] = d.Value2, ["value3"] = d.Value3,
            }).ToArray();
        }

        // The others who entered the raid, with their damage.
        static object[] JoinedFriends(Raid raid, User user)
        {
            return raid.Damage.Where(d => d.Key != user.Code && Users.ContainsKey(d.Key)).Select(d => new Dictionary<string, object>
            {
                ["name"] = Users[d.Key].Name, ["thumb_avatar_path"] = "/images/avatars/thumb_user" + d.Key + ".png", ["added_damage"] = d.Value,
            }).ToArray();
        }

        static Dictionary<string, object> RaidUserInfo(User user)
        {
            Fighter me = FighterOf(user);
            return UserInfo(user.Name, user.Level, me.Hp, me.Mp, me.Act, me.AgiRate, me.LuckRate, "user" + user.Code);
        }

        // The answer of encounter and enter: the raid, its boss, its log and the user's status.
        static IResult JoinAnswer(string key, Raid raid, User user)
        {
            RaidBoss boss = raid.Boss;
            lock (Lock)
            {
                return RaidAnswer(key, 0, new Dictionary<string, object>
                {
                    ["is_my_encounter"] = raid.Owner == user.Code ? 1 : 0,
                    ["help_target_kind"] = HelpTarget,
                    ["mst_raid_battle_details"] = MstRaidDetails,
                    ["hst_raid_battle"] = new Dictionary<string, object>
                    {
                        ["id"] = raid.Id, ["hp"] = raid.Hp, ["encounterd_time"] = raid.EncounteredAt, ["limit_time"] = raid.LimitTime, ["status"] = raid.HelpRequested ? 2 : 1,
                    },
                    ["hst_raid_battle_details"] = RaidLog(raid),
                    ["joined_friends"] = JoinedFriends(raid, user),
                    ["mst_raid_boss"] = new Dictionary<string, object>
                    {
                        ["level"] = boss.Level, ["hp"] = boss.Hp, ["revenge_act"] = 1, ["name"] = boss.Name, ["message"] = "ナメてんじゃねえぞ！",
                        ["bg_path"] = "/images/bgs/raid" + boss.Id + ".png", ["avatar_path"] = "/images/avatars/raid" + boss.Id + ".png", ["bike_path"] = "/images/bikes/raid" + boss.Id + ".png",
                    },
                    ["user"] = new Dictionary<string, object>
                    {
                        ["user_info"] = RaidUserInfo(user),
                        ["user_consumption_possessions"] = Possessions(FighterOf(user)),
                        ["user_skill_equipments"] = new[] { Skill(1, user.Level) },
                    },
                });
            }
        }

        // A hit of the given attack on the defence; a critical (half again) on a target at 30 % hp or less.
        static (int Damage, bool Critical) Hit(int atk, int def, int hp, int maxHp)
        {
            int damage = Math.Max(1, atk - def / 2);
            bool critical = hp * 100 <= maxHp * 30;
            return (critical ? damage * 3 / 2 : damage, critical);
        }

        // One attack of the user and the boss's answer; the battle_data of the update.
        static Dictionary<string, object> RaidAttack(Raid raid, User user, bool skill)
        {
            Fighter me = FighterOf(user);
            var info = RaidUserInfo(user);
            var mySkill = Skill(1, user.Level);
            int hp = (int)info["hp"], mp = (int)info["mp"];
            int pow = skill && mp >= (int)mySkill["skill_mp"] ? (int)mySkill["skill_pow"] : 0;
            var (damage, critical) = Hit((int)info["battle_atk"] + pow, raid.Boss.Def, raid.Hp, raid.Boss.Hp);
            damage = Math.Min(damage, raid.Hp);
            raid.Hp -= damage;
            raid.Damage[user.Code] += damage;
            me.Act = (int)info["act"] - 1;
            me.Mp = mp - (pow > 0 ? (int)mySkill["skill_mp"] : 0);
            raid.Details.Add(new RaidDetail(raid.Details.Count + 1, pow > 0 ? 3 : 1, damage, critical, user.Name, raid.Boss.Name, pow > 0 ? (string)mySkill["skill_name"] : null));
            var mine = new Dictionary<string, object> { ["damage"] = damage, ["is_critical"] = critical ? 1 : 0, ["hst_raid_battle_detail_ids"] = raid.Details.Count.ToString() };
            var boss = new Dictionary<string, object> { ["damage"] = 0, ["is_critical"] = 0, ["hst_raid_battle_detail_ids"] = "" };
            if (!raid.Defeated)
            {
                // The boss answers; the user dodges as often as its agi_rate says (in %).
                bool dodged = Random.Shared.NextDouble() * 100 < me.AgiRate;
                var (hit, bossCritical) = dodged ? (0, false) : Hit(raid.Boss.Atk, (int)info["battle_def"], hp, (int)info["max_hp"]);
                hit = Math.Min(hit, hp);
                me.Hp = hp - hit;
                raid.Details.Add(new RaidDetail(raid.Details.Count + 1, dodged ? 4 : 2, hit, bossCritical, raid.Boss.Name, user.Name, null));
                boss = new Dictionary<string, object> { ["damage"] = hit, ["is_critical"] = bossCritical ? 1 : 0, ["hst_raid_battle_detail_ids"] = raid.Details.Count.ToString() };
            }
            return new Dictionary<string, object> { ["raid"] = boss, ["user"] = mine };
        }

        // How the raid stands for the user: 1 the boss defeated, 2 the user knocked out, 3 the time up, 0 going on.
        static int RaidState(Raid raid, User user)
        {
            if (raid.Defeated) return 1;
            if (raid.TimeUp) return 3;
            return (int)RaidUserInfo(user)["hp"] <= 0 ? 2 : 0;
        }

        static partial void MapRaidBattles(WebApplication app)
        {
            app.MapGet("/api/raid_battles/encounter", (string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    // The boss has gone when the user met none (or has left it).
                    if (!MetRaidBosses.TryGetValue(user, out RaidBoss boss)) return RaidAnswer("encountered_success", -1);
                    MetRaidBosses.Remove(user);
                    return JoinAnswer("encountered_success", StartRaid(user, boss), user);
                }
            });

            app.MapGet("/api/raid_battles/init_escape", (string hash_code, string is_escape) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    MetRaidBosses.Remove(user);
                }
                return RaidAnswer("init_escaped_success", 0);
            });

            app.MapPost("/api/raid_battles/enter", async (HttpRequest req) =>
            {
                var (user, body) = await RaidRequest(req);
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    // -1 the time is up, -2 no such raid, -3 no action left, -4 the boss already defeated, -5 no hp left.
                    if (!int.TryParse(body.GetValueOrDefault("hst_raid_battle_id"), out int id) || !Raids.TryGetValue(id, out Raid raid)) return RaidAnswer("entered_success", -2);
                    if (raid.TimeUp) return RaidAnswer("entered_success", -1);
                    if (raid.Defeated) return RaidAnswer("entered_success", -4);
                    if (!raid.Damage.ContainsKey(user.Code) || raid.Left.Contains(user.Code))
                    {
                        var info = RaidUserInfo(user);
                        if ((int)info["act"] < 1) return RaidAnswer("entered_success", -3);
                        if ((int)info["hp"] < 1) return RaidAnswer("entered_success", -5);
                        raid.Damage.TryAdd(user.Code, 0);
                        raid.Left.Remove(user.Code);
                    }
                    return JoinAnswer("entered_success", raid, user);
                }
            });

            app.MapPost("/api/raid_battles/update", async (HttpRequest req) =>
            {
                var (user, body) = await RaidRequest(req, "is_attack", "user_skill_possession_id");
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    Raid raid = RaidOf(body["hst_raid_battle_id"], user);
                    if (raid == null) return RaidAnswer("updated_success", -1);
                    int state = RaidState(raid, user);
                    var none = new Dictionary<string, object> { ["damage"] = 0, ["is_critical"] = 0, ["hst_raid_battle_detail_ids"] = "" };
                    var battle = new Dictionary<string, object> { ["raid"] = none, ["user"] = none };
                    if (state == 0 && body["is_attack"] == "1")
                    {
                        if ((int)RaidUserInfo(user)["act"] < 1) return RaidAnswer("updated_success", -2);
                        battle = RaidAttack(raid, user, body["user_skill_possession_id"] != "0");
                        state = RaidState(raid, user);
                    }
                    if (state == 2)
                    {
                        raid.Left.Add(user.Code);
                    }
                    return RaidAnswer("updated_success", state, new Dictionary<string, object>
                    {
                        ["raid_boss_hp"] = raid.Hp,
                        ["battle_data"] = battle,
                        ["hst_raid_battle_details"] = RaidLog(raid),
                        ["joined_friends"] = JoinedFriends(raid, user),
                        ["user_info"] = RaidUserInfo(user),
                    });
                }
            });

            app.MapPost("/api/raid_battles/request_help", async (HttpRequest req) =>
            {
                var (user, body) = await RaidRequest(req);
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    // -1 no such raid, -2 help already asked for, -3 not the user's own boss.
                    Raid raid = RaidOf(body["hst_raid_battle_id"], user);
                    if (raid == null) return RaidAnswer("requested_success", -1);
                    if (raid.Owner != user.Code) return RaidAnswer("requested_success", -3);
                    if (raid.HelpRequested) return RaidAnswer("requested_success", -2);
                    raid.HelpRequested = true;
                    return RaidAnswer("requested_success", 0);
                }
            });

            app.MapPost("/api/raid_battles/escape", async (HttpRequest req) =>
            {
                var (user, body) = await RaidRequest(req);
                if (user == null) return Results.StatusCode(403);
                lock (Lock)
                {
                    // -1 no such raid; a raid already over answers how it ended (1 defeated, 3 time up).
                    Raid raid = RaidOf(body["hst_raid_battle_id"], user);
                    if (raid == null) return RaidAnswer("escaped_success", -1);
                    int state = RaidState(raid, user);
                    if (state == 1 || state == 3) return RaidAnswer("escaped_success", state);
                    raid.Left.Add(user.Code);
                    return RaidAnswer("escaped_success", 0);
                }
            });

            app.MapGet("/hst_raid_battles/{id}", (string id, string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Forbidden();
                lock (Lock)
                {
                    if (!int.TryParse(id, out int n) || !Raids.TryGetValue(n, out Raid raid)) return Results.Text("<p>404 Not Found</p>", "text/html; charset=utf-8", statusCode: 404);
                    string state = raid.Defeated ? "討伐成功" : raid.TimeUp ? "時間切れ" : "戦闘中";
                    return Html("Raid Result",
                        "<h1>" + WebUtility.HtmlEncode(raid.Boss.Name) + " Lv" + raid.Boss.Level + "</h1>\n" +
                        "<p>result: " + state + "</p>\n<p>hp: " + raid.Hp + " / " + raid.Boss.Hp + "</p>\n<ol>\n" +
                        string.Concat(raid.Damage.OrderByDescending(d => d.Value).Select(d =>
                            "<li>" + WebUtility.HtmlEncode(Users.TryGetValue(d.Key, out User u) ? u.Name : d.Key) + ": " + d.Value + "</li>\n")) + "</ol>");
                }
            });
        }
    }
}

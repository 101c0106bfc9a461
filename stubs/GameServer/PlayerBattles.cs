// The server stand-in's player battles: the search page, the battle info and result, the use of
// recovery items, the status page and the images the battle downloads. Each user has a fighter
// (status, exp, gold, items) kept beside it; enemies are other users or a few NPCs.
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    /// <summary>A stack of recovery items: effect_type hp_/mp_/act_ recovers effect_value each.</summary>
    public class Possession
    {
        public int Id;
        public int MstItemId;
        public string Name;
        public string EffectType;
        public int EffectValue;
        public int Count;
    }

    /// <summary>A user's battle state. Hp/Mp/Act below 0 mean full.</summary>
    public class Fighter
    {
        public int Exp;
        public int Gold;
        public int Hp = -1;
        public int Mp = -1;
        public int Act = -1;
        public double AgiRate = 1;
        public double LuckRate = 1;
        public long HpRecoveredAt;
        public long MpRecoveredAt;
        public long ActRecoveredAt;
        public List<Possession> Items = new List<Possession>
        {
            new Possession { Id = 1, MstItemId = 1, Name = "回復ドリンク", EffectType = "hp_recovery", EffectValue = 50, Count = 3 },
        };
        /// <summary>The enemy of the battle begun last, and the results received.</summary>
        public string EnemyCode;
        public int EnemyLevel;
        public readonly List<int> Results = new List<int>();
    }

    public static partial class Server
    {
        // An NPC: code, name, level, hp left (0 = full), evasion rates.
        record Npc(string Code, string Name, int Level, int Hp, double AgiRate, double LuckRate);

        static readonly Npc[] Npcs =
        {
            new Npc("2001", "チンピラ", 1, 1, 0, 0),
            new Npc("2002", "ライバル", 1, 0, 1, 1),
            new Npc("2003", "番長", 30, 0, 0, 0),
            new Npc("2004", "逃げ足のテツ", 1, 0, 100, 0),
        };

        static readonly ConditionalWeakTable<User, Fighter> Fighters = new ConditionalWeakTable<User, Fighter>();

        /// <summary>Levels are capped; exp to reach level L is 10 L (L - 1).</summary>
        public const int MaxLevel = 99;
        public const int BattleMinutes = 3;

        public static Fighter FighterOf(User user)
        {
            return Fighters.GetValue(user, u => new Fighter { HpRecoveredAt = Now(), MpRecoveredAt = Now(), ActRecoveredAt = Now(), Exp = LevelExp(u.Level) });
        }

        public static int LevelExp(int level)
        {
            return 10 * level * (level - 1);
        }

        static string Num(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // The status of a fighter of the level; the stored hp/mp/act where the fighter has them.
        static Dictionary<string, object> UserInfo(string name, int level, int hp, int mp, int act, double agiRate, double luckRate, string image)
        {
            int maxHp = 80 + 20 * level, maxMp = 20 + 5 * level, maxAct = 20;
            int atk = 20 + 5 * level, def = 10 + 3 * level, agi = 10 + 2 * level, luck = 5 + level;
            return new Dictionary<string, object>
            {
                ["name"] = name, ["level"] = level,
                ["hp"] = hp < 0 ? maxHp : Math.Min(hp, maxHp), ["max_hp"] = maxHp,
                ["mp"] = mp < 0 ? maxMp : Math.Min(mp, maxMp), ["max_mp"] = maxMp,
                ["act"] = act < 0 ? maxAct : Math.Min(act, maxAct), ["max_act"] = maxAct,
                ["total_atk"] = atk, ["total_def"] = def, ["total_agi"] = agi, ["total_luck"] = luck,
                ["battle_atk"] = atk, ["battle_def"] = def, ["battle_agi"] = agi, ["battle_luck"] = luck,
                ["avatar_path"] = "/images/avatars/" + image + ".png", ["thumb_avatar_path"] = "/images/avatars/thumb_" + image + ".png",
                ["bike_path"] = "/images/bikes/" + image + ".png", ["bg_path"] = "/images/bgs/" + image + ".png",
                ["effect_path"] = "/images/effects/" + image + ".png",
                ["agi_rate"] = agiRate, ["luck_rate"] = luckRate,
            };
        }

        static Dictionary<string, object> Skill(int id, int level)
        {
            return new Dictionary<string, object>
            {
                ["skill_name"] = "爆音アタック", ["skill_type"] = "10301", ["skill_pow"] = 10 + 2 * level, ["skill_mp"] = 10,
                ["id"] = id, ["level"] = level, ["equipped_position"] = "1", ["use_count"] = 0,
            };
        }

        // The status values of PlayerBattleInfoModel.CompareAuthHashCode, in its order.
        static IEnumerable<string> StatusAuth(Dictionary<string, object> info, Dictionary<string, object> skill)
        {
            foreach (string key in new[] { "hp", "mp", "act", "total_atk", "total_def", "total_agi", "battle_atk", "battle_def", "battle_agi" })
            {
                yield return info[key].ToString();
            }
            yield return Num((double)info["agi_rate"]);
            yield return Num((double)info["luck_rate"]);
            yield return skill["skill_mp"].ToString();
            yield return skill["skill_pow"].ToString();
        }

        // A black grayscale PNG of the size.
        static byte[] Png(int width, int height)
        {
            var raw = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Optimal, true))
            {
                z.Write(new byte[(width + 1) * height]);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            byte[] header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            foreach (var (type, data) in new[] { ("IHDR", header), ("IDAT", raw.ToArray()), ("IEND", new byte[0]) })
            {
                byte[] chunk = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                uint crc = 0xFFFFFFFF;
                foreach (byte b in chunk)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
                byte[] len = new byte[4], sum = new byte[4];
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(len, data.Length);
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(sum, ~crc);
                png.Write(len);
                png.Write(chunk);
                png.Write(sum);
            }
            return png.ToArray();
        }

        static partial void MapPlayerBattles(WebApplication app)
        {
            app.MapGet("/api/player_battle_info.json", (string hash_code, string enemy_user_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Results.StatusCode(403);
                Npc npc = Array.Find(Npcs, n => n.Code == enemy_user_code);
                User enemyUser = null;
                lock (Lock)
                {
                    if (npc == null && (enemy_user_code == user.Code || !Users.TryGetValue(enemy_user_code ?? "", out enemyUser))) return Results.NotFound();
                }
                Fighter me = FighterOf(user);
                Dictionary<string, object> enemyInfo;
                if (npc != null)
                {
                    enemyInfo = UserInfo(npc.Name, npc.Level, npc.Hp > 0 ? npc.Hp : -1, -1, -1, npc.AgiRate, npc.LuckRate, "npc" + npc.Code);
                }
                else
                {
                    Fighter other = FighterOf(enemyUser);
                    enemyInfo = UserInfo(enemyUser.Name, enemyUser.Level, -1, -1, -1, other.AgiRate, other.LuckRate, "user" + enemyUser.Code);
                }
                me.EnemyCode = enemy_user_code;
                me.EnemyLevel = (int)enemyInfo["level"];
                var myInfo = UserInfo(user.Name, user.Level, me.Hp, me.Mp, me.Act, me.AgiRate, me.LuckRate, "user" + user.Code);
                var mySkill = Skill(1, user.Level);
                var enemySkill = Skill(2, me.EnemyLevel);
                var recovery = new Dictionary<string, object>
                {
                    ["hp_recovery_unit_seconds"] = 60, ["hp_recovery_per_unit"] = 5,
                    ["mp_recovery_unit_seconds"] = 60, ["mp_recovery_per_unit"] = 2,
                    ["act_recovery_unit_seconds"] = 60, ["act_recovery_per_unit"] = 1,
                    ["hp_last_recovered_at"] = me.HpRecoveredAt, ["mp_last_recovered_at"] = me.MpRecoveredAt, ["act_last_recovered_at"] = me.ActRecoveredAt,
                };
                // damage = (atk / A - def / B) * [C, D]; a critical at hp <= E % with F + luck %, times [G, H]; Z minutes.
                double[] p = { 1, 2, 0.9, 1.1, 30, 10, 1.5, 2, 0, 0, 0, 0, BattleMinutes };
                var battleParams = new Dictionary<string, object>();
                for (int i = 0; i < p.Length; i++)
                {
                    battleParams[i == 12 ? "Z" : ((char)('A' + i)).ToString()] = p[i];
                }
                var auth = StatusAuth(myInfo, mySkill).Concat(StatusAuth(enemyInfo, enemySkill))
                    .Concat(new[] { "hp_last_recovered_at", "hp_recovery_per_unit", "hp_recovery_unit_seconds", "mp_last_recovered_at", "mp_recovery_per_unit",
                        "mp_recovery_unit_seconds", "act_last_recovered_at", "act_recovery_per_unit", "act_recovery_unit_seconds" }.Select(k => recovery[k].ToString()))
                    .Concat(p.Select(Num));
                List<Possession> items;
                lock (Lock)
                {
                    items = me.Items.Where(i => i.Count > 0).ToList();
                }
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["player_battle_info"] = new Dictionary<string, object>
                    {
                        ["auth_hash_code"] = Crypto.AuthHash(auth.ToArray()),
                        ["user"] = new Dictionary<string, object>
                        {
                            ["user_info"] = myInfo,
                            ["user_skill_equipments"] = new[] { mySkill },
                            ["user_consumption_possessions"] = items.Select(i => new Dictionary<string, object>
                            {
                                ["id"] = i.Id, ["mst_item_id"] = i.MstItemId, ["name"] = i.Name, ["item_path"] = "/images/items/" + i.MstItemId + ".png",
                                ["item_updated_at"] = 1700000000, ["effect_type"] = i.EffectType, ["effect_value"] = i.EffectValue,
                                ["item_count"] = i.Count, ["expired_at"] = 0,
                            }).ToArray(),
                        },
                        ["enemy_user"] = new Dictionary<string, object> { ["user_info"] = enemyInfo, ["user_skill_equipments"] = new[] { enemySkill } },
                        ["user_auto_recovery_times"] = recovery,
                        ["battle_params"] = battleParams,
                    },
                });
            });

            app.MapPost("/api/player_battle_result.json", async (HttpRequest req) =>
            {
                JsonElement body = JsonDocument.Parse(await new StreamReader(req.Body).ReadToEndAsync()).RootElement;
                string hash = body.GetProperty("hash_code").GetString();
                User user = UserOf(hash, false);
                if (user == null) return Results.StatusCode(403);
                JsonElement times = body.GetProperty("user_auto_recovery_times"), info = body.GetProperty("user_info"), log = body.GetProperty("battle_log");
                int result = body.GetProperty("result").GetInt32();
                var auth = new List<string>
                {
                    hash, result.ToString(), body.GetProperty("revenge_id").GetString(),
                    times.GetProperty("hp_last_recovered_at").ToString(), times.GetProperty("mp_last_recovered_at").ToString(), times.GetProperty("act_last_recovered_at").ToString(),
                    info.GetProperty("hp").ToString(), info.GetProperty("mp").ToString(), info.GetProperty("act").ToString(), log.GetProperty("total_turn").ToString(),
                };
                JsonElement skills = log.GetProperty("user").GetProperty("user_skill_equipments");
                if (skills.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement s in skills.EnumerateArray().OrderBy(s => s.GetProperty("id").GetInt32()))
                    {
                        auth.Add(s.GetProperty("id").ToString());
                        auth.Add(s.GetProperty("use_count").ToString());
                    }
                }
                if (body.GetProperty("auth_hash_code").GetString() != Crypto.AuthHash(auth.ToArray())) return Results.StatusCode(403);

                Fighter me = FighterOf(user);
                if (me.EnemyCode == null)
                {
                    // No battle of this user was begun: the result is refused.
                    return Json(new Dictionary<string, object> { ["server_time"] = Now(), ["return_code"] = 1 });
                }
                int gold = 0, exp = 0;
                var got = new List<object>();
                var levelup = new Dictionary<string, object>();
                lock (Lock)
                {
                    me.Hp = info.GetProperty("hp").GetInt32();
                    me.Mp = info.GetProperty("mp").GetInt32();
                    me.Act = info.GetProperty("act").GetInt32();
                    me.HpRecoveredAt = times.GetProperty("hp_last_recovered_at").GetInt64();
                    me.MpRecoveredAt = times.GetProperty("mp_last_recovered_at").GetInt64();
                    me.ActRecoveredAt = times.GetProperty("act_last_recovered_at").GetInt64();
                    me.Results.Add(result);
                    levelup["user_exp"] = me.Exp;
                    levelup["current_levelup_exp"] = LevelExp(user.Level);
                    levelup["next_levelup_exps"] = Enumerable.Range(user.Level + 1, Math.Max(0, Math.Min(5, MaxLevel - user.Level)))
                        .Select(l => new Dictionary<string, int> { ["exp"] = LevelExp(l) }).ToArray();
                    if (result == 1)
                    {
                        // A win: gold and exp by the enemy's level, and one recovery drink.
                        gold = 50 + 10 * me.EnemyLevel;
                        exp = 15 + 5 * me.EnemyLevel;
                        me.Gold += gold;
                        me.Exp += exp;
                        while (user.Level < MaxLevel && me.Exp >= LevelExp(user.Level + 1))
                        {
                            user.Level++;
                            me.Hp = me.Mp = me.Act = -1;
                        }
                        me.Items[0].Count++;
                        got.Add(new Dictionary<string, object> { ["item_count"] = 1, ["item_path"] = "/images/items/" + me.Items[0].MstItemId + ".png", ["name"] = me.Items[0].Name });
                    }
                }
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["levelup_info"] = levelup,
                    ["user_rewards"] = new Dictionary<string, object> { ["get_coin"] = 0, ["get_exp"] = exp, ["get_gold"] = gold, ["get_items"] = got },
                    ["tutorial_step"] = 0,
                    ["is_raid_encountered"] = 0,
                });
            });

            app.MapPost("/api/user_consumption_possessions/use.json", async (HttpRequest req) =>
            {
                JsonElement body = JsonDocument.Parse(await new StreamReader(req.Body).ReadToEndAsync()).RootElement;
                string hash = body.GetProperty("hash_code").GetString();
                User user = UserOf(hash, false);
                if (user == null) return Results.StatusCode(403);
                JsonElement info = body.GetProperty("user_info"), use = body.GetProperty("user_consumption_possession");
                string[] status = { info.GetProperty("hp").ToString(), info.GetProperty("mp").ToString(), info.GetProperty("act").ToString() };
                if (body.GetProperty("auth_hash_code").GetString() != Crypto.AuthHash(new[] { hash, body.GetProperty("token").GetString() }.Concat(status).ToArray())) return Results.StatusCode(403);
                Fighter me = FighterOf(user);
                var after = UserInfo(user.Name, user.Level, int.Parse(status[0]), int.Parse(status[1]), int.Parse(status[2]), me.AgiRate, me.LuckRate, "user" + user.Code);
                lock (Lock)
                {
                    int count = use.GetProperty("use_item_count").GetInt32();
                    Possession item = me.Items.Find(i => i.Id == use.GetProperty("id").GetInt32());
                    if (item == null || count < 1 || item.Count < count)
                    {
                        return Json(new Dictionary<string, object> { ["server_time"] = Now(), ["return_code"] = 1 });
                    }
                    item.Count -= count;
                    string stat = item.EffectType.Split('_')[0];
                    after[stat] = Math.Min((int)after["max_" + stat], (int)after[stat] + item.EffectValue * count);
                    me.Hp = (int)after["hp"];
                    me.Mp = (int)after["mp"];
                    me.Act = (int)after["act"];
                }
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["auth_hash_code"] = Crypto.AuthHash(after["hp"].ToString(), after["mp"].ToString(), after["act"].ToString()),
                    ["user_info"] = after,
                });
            });

            // The images of the battle: a blank PNG, 640x480 for the backgrounds, bikes and effects
            // (the battle cuts them to that size), 128x128 for avatars and items.
            app.MapGet("/images/{kind}/{file}", (string kind, string file) =>
                kind == "bgs" || kind == "bikes" || kind == "effects" ? Results.Bytes(Png(640, 480), "image/png") : Results.Bytes(Png(128, 128), "image/png"));

            app.MapGet("/player_battles", (string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Forbidden();
                List<(string Code, string Name, int Level)> enemies;
                lock (Lock)
                {
                    enemies = Npcs.Select(n => (n.Code, n.Name, n.Level))
                        .Concat(Users.Values.Where(u => u.Code != user.Code).Select(u => (u.Code, u.Name, u.Level))).ToList();
                }
                return Html("Player Battles", "<h1>Player Battles</h1>\n<ul>\n" + string.Concat(enemies.Select(e =>
                    "<li><a href=\"uniwebview://player_battle?user_code=" + WebUtility.UrlEncode(e.Code) + "&revenge_id=0\">" +
                    WebUtility.HtmlEncode(e.Name) + " Lv" + e.Level + "</a></li>\n")) + "</ul>");
            });

            app.MapGet("/user_status/edit", (string hash_code) =>
            {
                User user = UserOf(hash_code, false);
                if (user == null) return Forbidden();
                Fighter me = FighterOf(user);
                return Html("Status Up", "<h1>Status Up</h1>\n<p>user_code: " + WebUtility.HtmlEncode(user.Code) + "</p>\n<p>level: " + user.Level +
                    "</p>\n<p>exp: " + me.Exp + "</p>\n<p>gold: " + me.Gold + "</p>");
            });
        }
    }
}

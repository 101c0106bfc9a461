using System.Text.RegularExpressions;
using GameServer;
using Model;
using ResponceData;
using Xunit;

// Issue 4: player battles, from the search page's link to the result; the rules they rest on.
[Collection("game")]
public class PlayerBattleTests : IDisposable
{
    /// <summary>
    /// Matches My Page in the web view; the first test reads the hash_code that follows to build
    /// the search page's link.
    /// </summary>
    private const string MyPage = @"webview shown http://game\.example/my_pages\?hash_code=";
    /// <summary>
    /// Matches 02:50 to 02:59, that is, the three-minute clock has begun counting down and run for
    /// less than about ten seconds.
    /// </summary>
    private const string Counting = @"RemainingTimeText: 残り 02:5";

    public PlayerBattleTests()
    {
        Server.Reset();
    }

    public void Dispose()
    {
        Server.Reset();
    }

    // A user the server knows (as Device.WithSavedUser saves it), with its fighter.
    private static Fighter NewUser(string code)
    {
        // The password is "pass" plus the code, the same one Device.WithSavedUser stores on the
        // device, so the host can log in as this user.
        var user = new User { Code = code, Pass = "pass" + code, Name = "P" + code };
        lock (Server.Lock)
        {
            Server.Users[code] = user;
        }
        return Server.FighterOf(user);
    }

    // From My Page to a battle against the enemy, until its clock runs.
    private static GameSession Battle(string device, string enemy)
    {
        // The device must already hold a saved user, as Device.WithSavedUser makes; the user_code
        // in the link chooses the enemy, and every test here passes revenge_id 0.
        var game = new GameSession(device);
        game.WaitForScreen(MyPage);
        game.Send("link uniwebview://player_battle?user_code=" + enemy + "&revenge_id=0");
        game.WaitForScreen(Counting);
        return game;
    }

    private static List<string> Gauges(List<string> screen)
    {
        // The value after the colon is padded on each side of the slash, as in "25 /   25" and
        // "100 /  100".
        return screen.Where(l => l.Contains("CurrentValueText:")).ToList();
    }

    // Waits until the gauge (0 MP, 1 action, 2 the player's HP, 3 the enemy's HP) shows the value.
    private static List<string> WaitForGauge(GameSession game, int gauge, string value)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(20);
        List<string> screen;
        // Reads a fresh screen each round. While fewer gauges are shown, ElementAtOrDefault gives
        // null, ?. yields null, which is not true, so the loop keeps waiting instead of throwing.
        // The leading space in values such as " 40 /  100" stops "140 /  100" from matching.
        while (Gauges(screen = game.Screen()).ElementAtOrDefault(gauge)?.EndsWith(value) != true)
        {
            Assert.True(DateTime.UtcNow < end, "gauge " + gauge + " never showed " + value + ":\n" + string.Join("\n", screen));
            Thread.Sleep(200);
        }
        return screen;
    }

    private static int Remaining(List<string> screen)
    {
        // Turns "残り 02:47" into 2 * 60 + 47 = 167 seconds; a screen without that text leaves the
        // groups empty, and int.Parse throws.
        Match m = Regex.Match(string.Join("\n", screen), @"RemainingTimeText: 残り (\d+):(\d+)");
        return int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
    }

    [Fact]
    public void SearchPageLinkStartsBattleAndUnknownEnemyStaysOnPage()
    {
        NewUser("1101");
        using var game = new GameSession(Device.WithSavedUser("1101"));
        // The hash_code from My Page's URL is reused to open the search page, which must list a
        // rival at level 1.
        string hash = Regex.Match(string.Join("\n", game.WaitForScreen(MyPage)), @"hash_code=([^ ]+)").Groups[1].Value;
        game.Send("link http://game.example/player_battles?hash_code=" + hash);
        game.WaitForScreen(@"webview shown http://game\.example/player_battles.*ライバル Lv1");

        // The server does not know 9999: the refusal message must show while still in WebScene,
        // and the log later holds exactly one 404 for it.
        game.Send("link uniwebview://player_battle?user_code=9999&revenge_id=0");
        var refused = game.WaitForScreen(@"MessageText: 対戦相手がみつからなかったぜ。");
        Assert.Contains(refused, l => l.Contains("scene WebScene"));
        game.Send("tap OnClickClose");

        // With a known enemy, the battle's BGM002 must load before the clock is awaited.
        game.Send("link uniwebview://player_battle?user_code=2002&revenge_id=0");
        game.WaitFor(@"load Audio/BGM/BGM002");
        var screen = game.WaitForScreen(Counting);
        Assert.Contains(screen, l => l.EndsWith("NameLevel: P1101 （Lv1）"));
        Assert.Contains(screen, l => l.EndsWith("NameLevel: ライバル （Lv1）"));
        // MP, action, player HP and enemy HP start at their maxima, 25, 20, 100 and 100.
        // PossessionCnt 3 is the count that the item test brings down to 2.
        Assert.Equal(new[] { "25 /   25", "20 /   20", "100 /  100", "100 /  100" }, Gauges(screen).Select(l => l.Split(": ")[1].Trim()));
        Assert.Contains(screen, l => l.EndsWith("PossessionCnt: 3"));
        // Only output from the battle scene onward is searched, so errors logged before it do not
        // count.
        Assert.DoesNotContain("[error]", game.Output.Substring(game.Output.IndexOf("[scene] BattleScene")));
        Assert.Equal(1, Device.Requests(@"GET /api/player_battle_info.json\?enemy_user_code=9999.* -> 404"));
        // Each listed image, for the player, for npc2002 and for item 1, must be requested exactly
        // once, and with a time query.
        foreach (string image in new[] { "avatars/thumb_user1101", "avatars/npc2002", "bikes/npc2002", "bgs/npc2002", "effects/npc2002", "items/1" })
        {
            Assert.Equal(1, Device.Requests(@"GET /images/" + image + @"\.png\?time=\d+ -> 200"));
        }
    }

    [Fact]
    public void AttackAndSkillPlayOneTurnEachWithDodgeAndCounterattack()
    {
        Fighter fighter = NewUser("1102");
        // Set before the session starts, so the battle the host then fetches carries these rates.
        fighter.AgiRate = fighter.LuckRate = 0;
        using var game = Battle(Device.WithSavedUser("1102"), "2004");
        // After two taps, the awaited log holds one exchange: the enemy's hit on P1102 and P1102's
        // attack just dodged. The action gauge must show one action spent, 19 of 20.
        game.Send("tap OnClickEnemyAttack");
        game.Send("tap OnClickEnemyAttack");
        var screen = game.WaitForScreen(@"LogTextObject: .*逃げ足のテツ</color>の.*P1102</color>が\d+のダメージを受けた！.*P1102</color>の攻撃が.*にギリギリかわされた");
        Assert.Equal("19 /   20", Gauges(screen)[1].Split(": ")[1].Trim());
        // The player's HP only has to be below full, as the damage is not fixed here; the enemy's
        // stays at 100 because the attack was dodged.
        Assert.Matches(@"^\d+ /  100$", Gauges(screen)[2].Split(": ")[1].Trim());
        Assert.NotEqual("100 /  100", Gauges(screen)[2].Split(": ")[1].Trim());
        Assert.Equal("100 /  100", Gauges(screen)[3].Split(": ")[1].Trim());

        game.Send("wait 1");
        // After a second's wait the skill costs 10 MP (25 to 15), and a second dodge follows in
        // the log.
        game.Send("tap OnClickSkillOne");
        WaitForGauge(game, 0, " 15 /   25");
        game.WaitForScreen(@"LogTextObject: (.*ギリギリかわされた){2}");
        // The battle is still running, so no result may have been sent.
        Assert.Equal(0, Device.Requests(@"player_battle_result"));
    }

    [Fact]
    public void RecoveryItemRefillsTheGaugeAndFullStatusSendsNothing()
    {
        NewUser("1103").Hp = 40;
        using var game = Battle(Device.WithSavedUser("1103"), "2002");
        // The server's fighter starts at 40 HP, and the player gauge must show it before any item
        // is used.
        WaitForGauge(game, 2, " 40 /  100");
        game.Send("tap OnClickShowItemList");
        game.Send("tap OnClickUseItem");
        game.WaitForScreen(@"DescriptionText: 回復ドリンクを1個使用してHPを回復します。");
        game.Send("tap OnClickCancel");
        // The drink is used through the description dialog and its cancel button; it takes HP from
        // 40 to 90.
        WaitForGauge(game, 2, " 90 /  100");
        game.Send("wait 1");
        // The wait lets the use request finish; one use takes the count from 3 to 2.
        Assert.Equal(2, Server.FighterOf(Server.Users["1103"]).Items[0].Count);

        game.Send("tap OnClickShowItemList");
        game.Send("tap OnClickUseItem");
        game.WaitForScreen(@"DescriptionText: 回復ドリンク");
        game.Send("tap OnClickCancel");
        // A second drink would give 140, but HP stops at 100.
        WaitForGauge(game, 2, "100 /  100");
        game.Send("wait 1");

        game.Send("tap OnClickShowItemList");
        game.Send("tap OnClickUseItem");
        game.WaitForScreen(@"DescriptionText: 回復ドリンク");
        game.Send("tap OnClickCancel");
        // At full HP a third use is refused with a toast and sends nothing, so only two use
        // requests reach the server.
        game.WaitFor(@"^\[toast\] ステータスが全快だから回復しないぜ！");
        Assert.Equal(2, Device.Requests(@"POST /api/user_consumption_possessions/use.json -> 200"));
    }

    [Fact]
    public void EscapeAsksAndYesSendsTheEscape()
    {
        Fighter fighter = NewUser("1104");
        using var game = Battle(Device.WithSavedUser("1104"), "2002");
        game.Send("tap OnClickEscape");
        game.WaitForScreen(@"MessageText: 逃走すると、今戦ってるヤツとは再戦できないぜ");
        // OnClickOk closes the dialog and the battle goes on, since escape can be tapped again;
        // the short wait lets the dialog close first.
        game.Send("tap OnClickOk");
        game.Send("wait 0.1");
        game.Send("tap OnClickEscape");
        game.WaitForScreen(@"MessageText: 逃走すると");
        // OnClickCancel is the choice that escapes here: My Page follows, and the server records
        // result 3.
        game.Send("tap OnClickCancel");
        game.WaitForScreen(MyPage);
        // Result codes across these tests are 1 for a win, 2 for a loss, 3 for an escape and 4 for
        // a time-out.
        Assert.Equal(new[] { 3 }, fighter.Results);
    }

    [Fact]
    public void TimeRunsOutThenTheResultIsSentAndMyPageShows()
    {
        Fighter fighter = NewUser("1105");
        using var game = Battle(Device.WithSavedUser("1105"), "2002");
        // After 175 of the 180 seconds the clock must read 00:00 to 00:05, and no result may be
        // sent yet.
        game.Send("wait 175");
        game.WaitForScreen(@"RemainingTimeText: 残り 00:0[0-5]");
        Assert.Equal(0, Device.Requests(@"player_battle_result"));
        // Six more seconds pass the limit; the time-out is sent as result 4, and My Page shows.
        game.Send("wait 6");
        game.WaitForScreen(MyPage);
        Assert.Equal(new[] { 4 }, fighter.Results);
    }

    [Fact]
    public void WinShowsRewardsAndItsButtonsLeadOn()
    {
        Fighter fighter = NewUser("1106");
        using var game = Battle(Device.WithSavedUser("1106"), "2001");
        game.Send("tap OnClickEnemyAttack");
        var screen = game.WaitForScreen(@"GetStatusPointsText: ");
        // One attack beats 2001. The awaited rewards are 60 gold, 20 experience, 40 experience
        // left and one item, with status points shown on this first win.
        Assert.Contains(screen, l => l.EndsWith("GetGoldText: +60"));
        Assert.Contains(screen, l => l.EndsWith("GetExpText: +20"));
        Assert.Contains(screen, l => l.EndsWith("RemainingExpText: 40"));
        Assert.Contains(screen, l => l.EndsWith("GetItemCounts[0]: 1個"));
        game.Send("tap OnCliclStatusUp");
        // OnCliclStatusUp opens the status edit page, whose line must show level 2, exp 20 and
        // gold 60.
        game.WaitForScreen(@"webview shown http://game\.example/user_status/edit\?hash_code=.* level: 2 exp: 20 gold: 60");

        game.Send("link uniwebview://player_battle?user_code=2001&revenge_id=0");
        game.WaitForScreen(Counting);
        game.Send("tap OnClickEnemyAttack");
        // A second win leaves 40 - 20 = 20 experience to go and shows no status points; its cancel
        // button leads back to the search page.
        screen = game.WaitForScreen(@"RemainingExpText: 20");
        Assert.DoesNotContain(screen, l => l.Contains("GetStatusPointsText"));
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"webview shown http://game\.example/player_battles\?hash_code=");
        Assert.Equal(new[] { 1, 1 }, fighter.Results);
        // Two wins are recorded as 1 each, and the items rose from 3 to 5, one per win.
        Assert.Equal(5, fighter.Items[0].Count);
    }

    [Fact]
    public void LossGoesHomeAndFailedResultIsSentAgain()
    {
        Fighter fighter = NewUser("1107");
        fighter.AgiRate = fighter.LuckRate = 0;
        string device = Device.WithSavedUser("1107");
        using (var game = Battle(device, "2003"))
        {
            game.Send("tap OnClickEnemyAttack");
            // Losing to 2003 goes straight to My Page, with no reward screen and result 2.
            game.WaitForScreen(MyPage);
            Assert.DoesNotContain(game.Screen(), l => l.Contains("GetGoldText"));
            Assert.Equal(new[] { 2 }, fighter.Results);

            game.Send("link uniwebview://player_battle?user_code=2001&revenge_id=0");
            game.WaitForScreen(Counting);
            // With the fighter's EnemyCode cleared, the result send fails and the error dialog
            // shows; once it is set back, closing the dialog sends the result again and the win's
            // rewards follow.
            fighter.EnemyCode = null;
            game.Send("tap OnClickEnemyAttack");
            game.WaitForScreen(@"MessageText: 対戦結果の送信に失敗したぜ。");
            fighter.EnemyCode = "2001";
            game.Send("tap OnClickClose");
            game.WaitForScreen(@"GetGoldText: \+60");
            game.Send("tap OnClickOk");
            game.WaitForScreen(MyPage);
        }
        // Three sends are logged with 200 while only two results are kept, so the refused send
        // also answered 200 yet recorded nothing.
        Assert.Equal(3, Device.Requests(@"POST /api/player_battle_result.json -> 200"));
        Assert.Equal(new[] { 2, 1 }, fighter.Results);
    }

    [Fact]
    public void StoppedBattleComesBackAndPauseCountsTheTimeAway()
    {
        NewUser("1108");
        string device = Device.WithSavedUser("1108");
        List<string> before;
        using (var game = Battle(device, "2002"))
        {
            game.Send("tap OnClickEnemyAttack");
            // Waits until the log names the rival twice, then a second more, before taking the
            // screen that the restarted game must match.
            game.WaitForScreen(@"LogTextObject: (.*ライバル</color>(の|に)){2}");
            game.Send("wait 1");
            before = game.Screen();
        }
        // A new host process on the same device must bring the battle back from what the first run
        // saved.
        using (var again = new GameSession(device))
        {
            var after = again.WaitForScreen(@"RemainingTimeText: 残り 02:[0-5]");
            Assert.Equal(Gauges(before), Gauges(after));
            // The time away counts: the clock must be 3 to 20 seconds lower than before the quit.
            Assert.InRange(Remaining(after), Remaining(before) - 20, Remaining(before) - 3);
            // Only the first run fetched the battle; the second rebuilt it without asking the
            // server.
            Assert.Equal(1, Device.Requests(@"player_battle_info.json"));

            int paused = Remaining(again.Screen());
            // Four seconds paused; on resume the host logs in again, the third login after the two
            // starts, and the clock then reads 3 to 8 seconds less than before the pause.
            again.Send("pause");
            Thread.Sleep(4000);
            again.Send("resume");
            Assert.Equal(3, Device.Requests(@"POST /api/user_login.json -> 200", 3));
            again.Send("wait 0.2");
            Assert.InRange(Remaining(again.Screen()), paused - 8, paused - 3);
        }
    }

    // ---- the rules of PlayerBattleInfoModel, on a battle built in this process ----

    private static UserInfo Status(int level, int hp, int atk, int def, double agiRate)
    {
        // Every fighter gets max HP 100, MP 10 of 25 and action 10 of 20, so only level, HP,
        // attack, defence and agility differ.
        return new UserInfo
        {
            name = "L" + level, level = level, hp = hp, max_hp = 100, mp = 10, max_mp = 25, act = 10, max_act = 20,
            battle_atk = atk, battle_def = def, agi_rate = agiRate,
        };
    }

    // A battle begun at server time 1000 with damage = ceil(atk - def / 2), criticals at hp <= 30 % always
    // doubling, 3 minutes, recovery of 5 hp and 2 mp a minute last done at 700.
    private static PlayerBattleInfoModel Model(UserInfo player, UserInfo enemy)
    {
        // Each model gets a fresh device folder; the restore test below reads back what the last
        // model saved there.
        UnityEngine.EngineLoop.DataPath = GameSession.NewDevice();
        var model = new PlayerBattleInfoModel
        {
            CommonInfo = new CommonInfo { server_time = 1000 },
            PlayerInfo = new PlayerInfo
            {
                user_info = player, user_skill_equipments = new List<UserSkillEquipments>(),
                user_consumption_possessions = new List<UserConsumptionPossessions>
                {
                    new UserConsumptionPossessions { id = 7, mst_item_id = 1, name = "drink", effect_type = "hp_recovery", effect_value = 50, item_count = 2 },
                    new UserConsumptionPossessions { id = 8, mst_item_id = 2, name = "tea", effect_type = "mp_recovery", effect_value = 10, item_count = 1 },
                },
            },
            EnemyInfo = new EnemyInfo { user_info = enemy, user_skill_equipments = new List<UserSkillEquipments>() },
            PlayerAutoRecoveryInfo = new UserAutoRecoveryTimes
            {
                hp_recovery_unit_seconds = 60, hp_recovery_per_unit = 5, mp_recovery_unit_seconds = 60, mp_recovery_per_unit = 2,
                act_recovery_unit_seconds = 60, act_recovery_per_unit = 1, hp_last_recovered_at = 700, mp_last_recovered_at = 700, act_last_recovered_at = 700,
            },
            BattleParams = new BattleParams { A = 1, B = 2, C = 1, D = 1, E = 30, F = 100, G = 2, H = 2, Z = 3 },
        };
        model.AjustServerTime(0);
        model.StartBattle();
        return model;
    }

    [Fact]
    public void DamageEvasionAndCriticalFollowTheBattleParams()
    {
        var model = Model(Status(5, 100, 50, 20, 0), Status(5, 100, 40, 20, 0));
        // Damage is ceil(50 - 20 / 2) = 40, taking the enemy from 100 to 60.
        model.StrikeEnemy();
        Assert.Equal(60, model.EnemyStatusInfo.hp);
        Assert.False(model.IsAttackCritical());
        Assert.Contains("に40のダメージを与えた", model.CreatePlayerAttackLog());

        model.PlayerStatusInfo.hp = 25;
        // At 25 of 100 HP, 25 % is within 30 %, so the strike is critical and doubled to 80, more
        // than the 60 left; the enemy's HP stops at 0, and the player wins.
        model.StrikeEnemy();
        Assert.True(model.IsAttackCritical());
        Assert.Equal(0, model.EnemyStatusInfo.hp);
        Assert.Contains("急所に当たった", model.CreatePlayerAttackLog());
        Assert.True(model.IsPlayerWin() && model.IsFinish());

        var dodge = Model(Status(5, 100, 50, 20, 0), Status(5, 100, 40, 500, 100));
        // An agi_rate of 100 makes the enemy dodge. With it set to 0, ceil(50 - 500 / 2) is -200,
        // yet the enemy still loses 1 HP.
        dodge.StrikeEnemy();
        Assert.True(dodge.IsEnemyEvasion());
        Assert.Equal(100, dodge.EnemyStatusInfo.hp);
        Assert.Contains("ギリギリかわされた", dodge.CreatePlayerAttackLog());
        dodge.EnemyStatusInfo.agi_rate = 0;
        dodge.StrikeEnemy();
        Assert.Equal(99, dodge.EnemyStatusInfo.hp);

        // A weakened enemy hits criticals, but never on a player below level 3.
        var low = Model(Status(2, 100, 50, 20, 0), Status(5, 10, 40, 20, 0));
        // The enemy at 10 of 100 HP hits for ceil(40 - 20 / 2) = 30. The level 2 player takes the
        // plain hit, 100 to 70. The level 3 player takes it doubled to 60, 100 to 40, and a second
        // doubled hit leaves 0 and a loss.
        low.AttackPlayer();
        Assert.Equal(70, low.PlayerStatusInfo.hp);
        Assert.False(low.IsAttackCritical());
        var high = Model(Status(3, 100, 50, 20, 0), Status(5, 10, 40, 20, 0));
        high.AttackPlayer();
        Assert.Equal(40, high.PlayerStatusInfo.hp);
        Assert.Contains("急所に当たった", high.CreateEnemyAttackLog());
        high.AttackPlayer();
        Assert.Equal(0, high.PlayerStatusInfo.hp);
        Assert.True(high.IsFinish() && !high.IsPlayerWin());
    }

    [Fact]
    public void RecoveryStopsAtTheMaximum()
    {
        var model = Model(Status(5, 90, 50, 20, 0), Status(5, 100, 40, 20, 0));
        // From the last recovery at 700 to 1000 is 300 seconds, five 60-second units. HP becomes
        // 90 + 25, held at 100, and MP becomes 10 + 5 * 2 = 20.
        Assert.True(model.IsPlayerRecoveryAutomatically());
        model.PlayerRecoverAutomatically();
        Assert.Equal(100, model.PlayerStatusInfo.hp);
        Assert.Equal(20, model.PlayerStatusInfo.mp);

        // The HP drink (item 1) counts as already recovered at full HP; the MP tea (item 2) does
        // not, with MP at 20 of 25.
        Assert.True(model.IsStatusRecovered(model.FindItemInfo(1)));
        Assert.False(model.IsStatusRecovered(model.FindItemInfo(2)));
        // Using possession 8 with a reply of MP 25 sets MP to 25. The recorded recovery is 25 - 20
        // = 5, and the single tea is used up.
        model.RecoveryByConsumption(8, new ConsumpsionUseInfo { user_info = new UserInfo { hp = 100, mp = 25, act = 10 } });
        Assert.Equal(25, model.PlayerStatusInfo.mp);
        Assert.Equal(5, model.LastItemRecoveryValue);
        Assert.Equal(0, model.CalcConsumptionCount(2));
    }

    [Fact]
    public void TimeLimitEndsTheBattleAndRestoreCountsTheTimeAway()
    {
        var model = Model(Status(5, 50, 50, 20, 0), Status(5, 100, 40, 20, 0));
        // Three minutes give 180 seconds; 100 seconds later, 80 remain.
        Assert.Equal(180f, model.RemainingTime);
        model.UpdateServerTimeAtDeltaTime(100f);
        Assert.Equal(80f, model.RemainingTime, 3);
        Assert.False(model.IsFinish());

        var restored = new PlayerBattleInfoModel();
        // Restored at server time 1150, 150 seconds in, so 30 remain. HP counts 450 seconds since
        // 700, seven whole 60-second units, so 50 + 35, and no recovery is then due.
        Assert.True(restored.RestoreBattleInfoFromSaveData(1150, 0));
        Assert.Equal(30f, restored.RemainingTime);
        Assert.Equal(50 + 5 * 7, restored.PlayerStatusInfo.hp);
        Assert.False(restored.IsPlayerRecoveryAutomatically());
        // 31 more seconds pass the limit by 1; the remaining time stops at 0.
        restored.UpdateServerTimeAtDeltaTime(31f);
        Assert.True(restored.IsTimeOut() && restored.IsFinish());
        Assert.Equal(0f, restored.RemainingTime);

        // A fresh battle saved on a new device; restored at 1200, 200 seconds in, it is already
        // past 180.
        Model(Status(5, 50, 50, 20, 0), Status(5, 100, 40, 20, 0));
        var late = new PlayerBattleInfoModel();
        Assert.True(late.RestoreBattleInfoFromSaveData(1200, 0));
        Assert.True(late.IsTimeOut());
        Assert.Equal(0f, late.RemainingTime);
    }

    // ---- the sounds and the item icons of a battle, run in this process ----

    [Fact]
    public void SoundEffectsStopOnlyWhatIsAskedAndPlayAgain()
    {
        UnityEngine.EngineLoop.DataPath = GameSession.NewDevice();
        var sound = GameManager.SoundManager.Instance;
        Func<string, bool> onSource = name => sound.GetComponents<UnityEngine.AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == name);
        Action<int> frames = n =>
        {
            for (int i = 0; i < n; i++)
            {
                UnityEngine.EngineLoop.Step();
            }
        };

        // Every source is busy with a one-shot: a looped effect asked now is dropped, and can be asked again.
        for (int i = 0; i < 11; i++)
        {
            sound.PlayOneShotSE("se_test_shot");
        }
        frames(3);
        sound.PlaySE("se_test_busy", true);
        frames(3);
        Assert.False(onSource("se_test_busy"));
        // The dropped effect is not kept waiting either: 40 frames later it is still not playing,
        // and only a new request plays it.
        frames(40);
        Assert.False(sound.IsPlayingSE("se_test_busy"));
        sound.PlaySE("se_test_busy", true);
        frames(3);
        Assert.True(onSource("se_test_busy"));

        // A stop by name passes over a one-shot.
        sound.PlayOneShotSE("se_test_shot");
        frames(3);
        sound.StopSE("se_test_busy");
        Assert.False(onSource("se_test_busy"));

        // Stopping one waiting effect leaves the other, and the stopped one plays when asked again.
        sound.PlaySE("se_test_a", true);
        sound.PlaySE("se_test_b");
        // b is stopped before any frame runs, while both are still waiting, and a keeps playing.
        sound.StopSE("se_test_b");
        frames(3);
        Assert.True(onSource("se_test_a"));
        Assert.False(sound.IsPlayingSE("se_test_b"));
        sound.PlaySE("se_test_b");
        frames(3);
        Assert.True(onSource("se_test_b"));
        // Stops every effect, so none from this test keeps playing.
        sound.StopSE();
    }

    [Fact]
    public void ItemIconIsCachedAgainWhenItChanges()
    {
        string device = GameSession.NewDevice();
        UnityEngine.EngineLoop.DataPath = device;
        File.WriteAllBytes(Path.Combine(device, "icon.png"), new byte[] { 1, 2, 3 });
        var www = new UnityEngine.WWW("file://" + Path.Combine(device, "icon.png"));
        var cache = GameManager.TextureCacheManager.Instance;
        // A fresh name keeps any entry already in the cache out of this test.
        string name = "consumption_" + Guid.NewGuid().ToString("N");
        Assert.True(cache.AddConsumption(name, www, 100));
        Assert.NotNull(cache.FindConsumption(name, 100));
        // An entry is found only under the version it was added with; adding the same name with
        // 200 is accepted and is then found.
        Assert.Null(cache.FindConsumption(name, 200));
        Assert.True(cache.AddConsumption(name, www, 200));
        Assert.NotNull(cache.FindConsumption(name, 200));
    }
}

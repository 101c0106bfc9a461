/*
 * Drives the raid battle flow end to end through GameSession against the in-process GameServer,
 * then checks RaidBattlesModel alone on JSON answers built here. The server state is static and
 * shared, so every test resets it on construction and disposal, and the "game" collection keeps
 * these tests from running in parallel with others in it. The helpers register a user with a
 * fighter that never dodges and start a raid for it. They enter the raid through the page link and
 * wait for polls by counting update requests in the device log. They read gauges off the screen
 * dump and reread the saved raid from PlayerPrefs the way a restarted game would. The later tests
 * never start the game: each parses an enter answer into a fresh model on its own device folder,
 * then feeds update answers to check the damage split, the server clock, the result codes and
 * their messages.
 */
using System.Text.Json;
using GameServer;
using Model;
using Xunit;

// Issue 5: raid battles, from a won player battle's encounter or the web page's link to the raid's
// end; the rules RaidBattlesModel holds.
[Collection("game")]
public class RaidBattleTests : IDisposable
{
    private const string MyPage = @"webview shown http://game\.example/my_pages\?hash_code=";
    private const string Boss = @"NameLevel: 暴走族総長 （Lv10）";
    /// <summary>
    /// A line of the request log; counting its matches is how the tests count the fight's polls and
    /// attacks.
    /// </summary>
    private const string Update = @"POST /api/raid_battles/update -> 200";

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and Dispose
    /// runs after it.
    /// </summary>
    public RaidBattleTests()
    {
        Server.Reset();
    }

    public void Dispose()
    {
        Server.Reset();
    }

    // A user the server knows (as Device.WithSavedUser saves it) who never dodges.
    private static User NewUser(string code, int level = 1)
    {
        var user = new User { Code = code, Pass = "pass" + code, Name = "P" + code, Level = level };
        lock (Server.Lock)
        {
            Server.Users[code] = user;
        }
        // This is set after the user is stored, because FighterOf works from the registered user.
        // The fixed damage numbers asserted below depend on the player never dodging.
        Server.FighterOf(user).AgiRate = 0;
        return user;
    }

    private static Raid NewRaid(User owner)
    {
        // Every raid here uses the first boss; the gauges assume its 500 hp and the Boss pattern
        // assumes its name and level.
        return Server.StartRaid(owner, Server.RaidBosses[0]);
    }

    // Enters the raid through the web page's link and waits for its first poll (the fight takes input).
    private static void EnterByLink(GameSession game, Raid raid)
    {
        // The count is taken before the link so that the wait below needs one update more than
        // before, and not just any update already logged.
        int polls = Device.Requests(Update);
        game.Send("link uniwebview://raid_battle?hst_raid_battle_id=" + raid.Id);
        game.WaitForScreen(Boss);
        // The two-argument form is used to wait until the log holds polls + 1 updates, which shows
        // the fight screen has started polling.
        Device.Requests(Update, polls + 1);
    }

    private static GameSession Fight(string device, Raid raid)
    {
        var game = new GameSession(device);
        game.WaitForScreen(MyPage);
        EnterByLink(game, raid);
        return game;
    }

    private static string ResultPage(Raid raid, string result)
    {
        return @"webview shown http://game\.example/hst_raid_battles/" + raid.Id + @"\?hash_code=.*result: " + result;
    }

    private static string Gauge(List<string> screen, int gauge)
    {
        // Gauges are told apart only by their order among the CurrentValueText lines.
        // ElementAtOrDefault returns null when the screen has fewer gauges, so a half-built screen
        // just keeps WaitForGauge waiting.
        return screen.Where(l => l.Contains("CurrentValueText:")).ElementAtOrDefault(gauge);
    }

    // Waits until the gauge (0 MP, 1 action, 2 the player's HP, 3 the boss's HP) shows the value.
    private static List<string> WaitForGauge(GameSession game, int gauge, string value)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(20);
        List<string> screen;
        // Values are matched by their padded tail, as in "485 /  500", so the spacing in the
        // expected text must match the screen exactly.
        while (Gauge(screen = game.Screen(), gauge)?.EndsWith(value) != true)
        {
            Assert.True(DateTime.UtcNow < end, "gauge " + gauge + " never showed " + value + ":\n" + string.Join("\n", screen));
            Thread.Sleep(200);
        }
        return screen;
    }

    // The raid the device has saved (id 0 when none), read again as a restarted game would.
    private static Utils.RaidBattleSaveData SavedRaid(string device)
    {
        UnityEngine.EngineLoop.DataPath = device;
        // The decryption key is these three constants joined in this order. Changing any of them
        // makes every saved raid unreadable here.
        string key = Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY;
        // Up to 20 failed reads of about 100 ms each are retried. On the 21st failure the filter
        // no longer matches and the JsonException escapes to the test.
        for (int tries = 0; ; tries++)
        {
            try
            {
                // Reload is needed on every try, because the running game rewrites the file under
                // the device path set above.
                UnityEngine.PlayerPrefs.Reload();
                string data = UnityEngine.PlayerPrefs.GetString(typeof(Utils.RaidBattleSaveData).FullName);
                return data.Length == 0 ? new Utils.RaidBattleSaveData() : LitJson.JsonMapper.ToObject<Utils.RaidBattleSaveData>(Utils.StringUtil.Base64DecryptString(data, key));
            }
            catch (JsonException) when (tries < 20)
            {
                // The game is writing the file.
                Thread.Sleep(100);
            }
        }
    }

    // Wins a player battle and taps "next enemy": the raid boss appears.
    private static void WinAndMeetTheBoss(GameSession game)
    {
        // The opponent is user 2001. The wait for a remaining time starting "02:5" shows the
        // player battle timer has begun.
        game.Send("link uniwebview://player_battle?user_code=2001&revenge_id=0");
        game.WaitForScreen(@"RemainingTimeText: 残り 02:5");
        game.Send("tap OnClickEnemyAttack");
        game.WaitForScreen(@"GetGoldText: ");
        game.Send("tap OnClickCancel");
        // In this dialog OnClickOk leaves the boss and OnClickCancel fights it, as the three
        // rounds of the test below show.
        game.WaitForScreen(@"MessageText: 暴走族総長（Lv10）\\nが現れたぜ！カチコムか？");
    }

    [Fact]
    public void WonBattleMeetsTheBossToLeaveOrFight()
    {
        User user = NewUser("1501", 10);
        string device = Device.WithSavedUser("1501");
        using var game = new GameSession(device);
        game.WaitForScreen(MyPage);
        game.Send("link uniwebview://player_battle?user_code=2001&revenge_id=0");
        game.WaitForScreen(@"RemainingTimeText: 残り 02:5");
        game.Send("tap OnClickEnemyAttack");
        game.WaitForScreen(@"GetGoldText: ");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"webview shown http://game\.example/player_battles\?hash_code=");

        // Only after this flag do wins meet the boss. The first win above returns straight to the
        // player battle page.
        Server.Settings.RaidEncounterDue = true;
        WinAndMeetTheBoss(game);
        Assert.Contains("load Audio/BGM/BGM003", game.Output);
        game.Send("tap OnClickOk");
        game.WaitForScreen(@"webview shown http://game\.example/player_battles\?hash_code=");
        Assert.Equal(1, Device.Requests(@"GET /api/raid_battles/init_escape\?is_escape=1&hash_code=.* -> 200"));
        Assert.Equal(0, SavedRaid(device).HstRaidBattleId);

        WinAndMeetTheBoss(game);
        // The user is dropped from the met bosses between the boss appearing and the choice, so
        // the server refuses the fight and the game shows the "gone" message.
        Server.MetRaidBosses.Remove(user);
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"MessageText: 強敵はどっか行っちまったみてえだな。");
        game.Send("tap OnClickClose");
        game.WaitForScreen(@"webview shown http://game\.example/player_battles\?hash_code=");

        WinAndMeetTheBoss(game);
        game.Send("tap OnClickCancel");
        var screen = game.WaitForScreen(Boss);
        // Either 30:00 or 29:5x is accepted, to allow for a second passing before the screen is
        // read.
        Assert.Contains(screen, l => l.Contains("RemainingTimeText: 残り 30:00") || l.Contains("RemainingTimeText: 残り 29:5"));
        Assert.Contains(screen, l => l.Contains("button ReqeustHelpButton"));
        Raid raid = Server.Raids.Values.Single(r => r.Owner == "1501");
        Assert.Equal(raid.Id, SavedRaid(device).HstRaidBattleId);
        Assert.Equal(1, Device.Requests(Update, 1));
        // There are two encounter requests: the refused one and this one. The leave choice used
        // init_escape instead.
        Assert.Equal(2, Device.Requests(@"GET /api/raid_battles/encounter\?hash_code=.* -> 200"));
    }

    [Fact]
    public void RaidLinkEntersTheFightOrShowsTheResultOrTheRefusal()
    {
        User owner = NewUser("1511");
        NewUser("1512");
        Raid running = NewRaid(owner), over = NewRaid(owner);
        // One second in the past, so this raid is already over when it is linked.
        over.LimitTime = Server.Now() - 1;
        string device = Device.WithSavedUser("1512");
        using var game = new GameSession(device);
        game.WaitForScreen(MyPage);

        game.Send("link uniwebview://raid_battle?hst_raid_battle_id=999999");
        game.WaitForScreen(@"MessageText: 強敵が見つからなかったから、参戦できなかったぜ。");
        game.Send("tap OnClickClose");
        // Closing the refusal reloads My Page, which is the second my_pages request.
        Assert.Equal(2, Device.Requests(@"GET /my_pages\?hash_code=.* -> 200", 2));

        game.Send("link uniwebview://raid_battle?hst_raid_battle_id=" + over.Id);
        game.WaitForScreen(ResultPage(over, "時間切れ"));

        EnterByLink(game, running);
        var screen = game.Screen();
        // There is no help button, because user 1512 joins a raid owned by 1511.
        Assert.DoesNotContain(screen, l => l.Contains("ReqeustHelpButton"));
        // Entering alone adds the user to the raid's damage table.
        Assert.True(running.Damage.ContainsKey("1512"));
        Assert.Equal(running.Id, SavedRaid(device).HstRaidBattleId);
    }

    [Fact]
    public void FightPollsAttacksListsFriendsAndTakesItems()
    {
        User user = NewUser("1521");
        Server.FighterOf(user).Hp = 80;
        NewUser("1522");
        NewUser("1523");
        NewUser("1524");
        Raid raid = NewRaid(user);
        using var game = Fight(Device.WithSavedUser("1521"), raid);

        int polls = Device.Requests(Update);
        Thread.Sleep(4500);
        // A 4.5 second sleep allows one to three polls, which leaves room for timing jitter.
        Assert.InRange(Device.Requests(Update) - polls, 1, 3);

        // The server's request threads read Damage, so it is written under the server lock.
        lock (Server.Lock)
        {
            raid.Damage["1522"] = 40;
            raid.Damage["1523"] = 30;
            raid.Damage["1524"] = 20;
        }
        // The attack comes while the icons of the friends the poll brought are still loading.
        Device.Requests(@"GET /images/avatars/thumb_user1522", 1);
        // 25 atk on 20 def: 15 to the boss; 40 atk on 13 def: 34 back.
        game.Send("tap OnClickEnemyAttack");
        // 500 - 15 = 485 for the boss.
        WaitForGauge(game, 3, "485 /  500");
        // 80 - 34 = 46 for the player.
        var screen = WaitForGauge(game, 2, " 46 /  100");
        // 40 is the largest friend damage set above.
        Assert.Contains(screen, l => l.EndsWith("AddedDamageText: 40"));
        foreach (string friend in new[] { "1522", "1523", "1524" })
        {
            Assert.Single(screen, l => l.EndsWith("NameText: P" + friend));
            Assert.Equal(1, Device.Requests(@"GET /images/avatars/thumb_user" + friend + @"\.png\?time=\d+ -> 200"));
        }
        game.WaitForScreen(@"LogTextObject: <color=#ff3333>暴走族総長</color>の攻撃！\\n  <color=#6699ff>P1521</color>は<color=yellow>34</color>のダメージを受けた！\\n" +
            @"<color=#6699ff>P1521</color>の攻撃！\\n  <color=#ff3333>暴走族総長</color>に<color=yellow>15</color>のダメージを与えた！");

        // The skill adds its 12 power for 10 MP.
        game.Send("wait 1");
        game.Send("tap OnClickSkillOne");
        // The skill hits for 15 + 12 = 27, so 485 - 27 = 458. The boss's 34 back leaves 46 - 34 =
        // 12 hp, and MP goes 25 - 10 = 15.
        WaitForGauge(game, 3, "458 /  500");
        screen = WaitForGauge(game, 2, " 12 /  100");
        Assert.EndsWith(" 15 /   25", Gauge(screen, 0));
        Assert.Contains(screen, l => l.Contains("P1521</color>の爆音アタック！"));
        // The owner's 15 + 27 = 42 comes first, ahead of the friends in the order they were added.
        Assert.Equal(new[] { 42, 40, 30, 20 }, raid.Damage.Values);

        game.Send("wait 1");
        game.Send("tap OnClickShowItemList");
        game.Send("tap OnClickUseItem");
        game.WaitForScreen(@"DescriptionText: 回復ドリンクを1個使用してHPを回復します。");
        game.Send("tap OnClickCancel");
        // The drink raises hp from 12 to 62, and the server's count drops to 2.
        WaitForGauge(game, 2, " 62 /  100");
        Assert.Equal(2, Server.FighterOf(user).Items[0].Count);
    }

    [Fact]
    public void HelpIsAskedOnceThenTheButtonIsOff()
    {
        Raid raid = NewRaid(NewUser("1531"));
        string device = Device.WithSavedUser("1531");
        using var game = Fight(device, raid);
        game.Send("tap OnClickRequestHelp");
        // In this dialog OnClickCancel confirms the request.
        game.WaitForScreen(@"MessageText: 救援を求めると、<color=#dd0000>チームのメンバー</color>が応援に駆けつけてくれるかもしれないぜ！");
        game.Send("tap OnClickCancel");
        game.WaitFor(@"^\[toast\] チームのメンバーに救援を求めたぜ！");
        Assert.True(raid.HelpRequested);
        game.Send("tap ReqeustHelpButton");
        game.WaitFor(@"ReqeustHelpButton is not interactable");
        Assert.True(SavedRaid(device).IsReqestHelp);

        // The handler is called directly although the button is off. This sends a second request,
        // which the server refuses, and the failure toast shows.
        game.Send("tap OnClickRequestHelp");
        game.WaitForScreen(@"MessageText: 救援を求めると");
        game.Send("tap OnClickCancel");
        game.WaitFor(@"^\[toast\] 救援の募集に失敗したぜ。");
        Assert.Equal(2, Device.Requests(@"POST /api/raid_battles/request_help -> 200"));
    }

    [Fact]
    public void EscapeAsksAndYesGoesToMyPage()
    {
        Raid raid = NewRaid(NewUser("1541"));
        string device = Device.WithSavedUser("1541");
        using var game = Fight(device, raid);
        game.Send("tap OnClickEscape");
        game.WaitForScreen(@"MessageText: 一旦体制を立て直すのもありだぜ！\\nバックレるか？");
        // OnClickOk only dismisses the dialog here; the OnClickCancel below confirms the escape.
        game.Send("tap OnClickOk");
        game.Send("wait 0.1");
        game.Send("tap OnClickEscape");
        game.WaitForScreen(@"MessageText: 一旦体制を立て直す");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(MyPage);
        // The dismissed dialog sent nothing, so only one escape request is logged.
        Assert.Equal(1, Device.Requests(@"POST /api/raid_battles/escape -> 200"));
        Assert.Contains("1541", raid.Left);
        Assert.Equal(0, SavedRaid(device).HstRaidBattleId);
    }

    [Fact]
    public void DefeatAndTimeUpShowTheResultPageAndKnockoutMyPage()
    {
        User user = NewUser("1551");
        Raid won = NewRaid(user), late = NewRaid(user), lost = NewRaid(user);
        // The boss has less hp than one 15-point hit, so the result shows 10 dealt and 0 / 500
        // left.
        won.Hp = 10;
        string device = Device.WithSavedUser("1551");
        using var game = Fight(device, won);
        game.Send("tap OnClickEnemyAttack");
        game.WaitForScreen(ResultPage(won, "討伐成功 hp: 0 / 500 P1551: 10"));
        Assert.Equal(0, SavedRaid(device).HstRaidBattleId);

        EnterByLink(game, late);
        // This waits for one poll past the current count, so the expiry below happens between two
        // polls.
        int polls = Device.Requests(Update, Device.Requests(Update) + 1);
        late.LimitTime = Server.Now() - 1;
        // A poll finds the time up; an attack tapped during the time-out that follows is not sent.
        Device.Requests(Update, polls + 1);
        game.Send("tap OnClickEnemyAttack");
        game.WaitForScreen(ResultPage(late, "時間切れ"));
        // No request follows the poll that found the time up, so the tapped attack was never sent.
        Assert.Equal(polls + 1, Device.Requests(Update));

        // With 10 hp, the boss's 34-point hit knocks the player out. The game then returns to My
        // Page and the user is counted as having left.
        Server.FighterOf(user).Hp = 10;
        EnterByLink(game, lost);
        game.Send("tap OnClickEnemyAttack");
        game.WaitForScreen(MyPage);
        Assert.Contains("1551", lost.Left);
        Assert.Equal(0, SavedRaid(device).HstRaidBattleId);
    }

    [Fact]
    public void StoppedRaidGoesOnAtTheNextStartUnlessItsTimeIsUp()
    {
        Raid raid = NewRaid(NewUser("1561"));
        string device = Device.WithSavedUser("1561");
        using (var game = Fight(device, raid))
        {
            game.Send("tap OnClickEnemyAttack");
            WaitForGauge(game, 3, "485 /  500");
        }
        // The restarted game resumes the saved raid and goes straight to the boss. It sends a
        // second enter, and the boss hp still shows 485.
        using (var again = new GameSession(device))
        {
            var screen = again.WaitForScreen(Boss);
            Assert.EndsWith("485 /  500", Gauge(screen, 3));
            Assert.Equal(2, Device.Requests(@"POST /api/raid_battles/enter -> 200"));
        }
        // Once the time is past, the next start shows the result page and clears the saved raid.
        raid.LimitTime = Server.Now() - 1;
        using (var late = new GameSession(device))
        {
            late.WaitForScreen(ResultPage(raid, "時間切れ"));
        }
        Assert.Equal(0, SavedRaid(device).HstRaidBattleId);
    }

    // ---- the rules of RaidBattlesModel, on answers built here ----

    private static string Json(object value)
    {
        return JsonSerializer.Serialize(value);
    }

    // An enter answer at server time 1000: a boss of 500 hp with 480 left until 1600; the player 90/100 hp.
    private static string EnterAnswer(int isMyEncounter = 1, int status = 1, string helpTarget = "1:チームのメンバー")
    {
        // The three message templates are for the player's attack (1), a dodge (4) and a friend's
        // help (6). Detail entries refer to them by mst_raid_battle_detail_id, with %VAL1%, %VAL2%
        // and %DAMAGE% filled from each entry.
        return Json(new
        {
            server_time = 1000, return_code = 0, entered_success = 0, is_my_encounter = isMyEncounter, help_target_kind = helpTarget,
            mst_raid_battle_details = new object[]
            {
                new { id = 1, message = "%VAL1%の攻撃！%br%%VAL2%に%DAMAGE%のダメージを与えた！" },
                new { id = 4, message = "%VAL1%の攻撃を%VAL2%はギリギリかわした！" },
                new { id = 6, message = "%VAL1%の加勢！%br%%VAL2%に%DAMAGE%のダメージを与えた！" },
            },
            hst_raid_battle = new { id = 7, hp = 480, encounterd_time = 400, limit_time = 1600, status },
            hst_raid_battle_details = new object[0],
            joined_friends = new object[0],
            mst_raid_boss = new { level = 10, hp = 500, revenge_act = 1, name = "Boss", bg_path = "/bg.png", avatar_path = "/a.png", bike_path = "/b.png", message = "" },
            user = new
            {
                user_info = new { name = "Me", level = 1, hp = 90, max_hp = 100, mp = 25, max_mp = 25, act = 20, max_act = 20 },
                user_consumption_possessions = new object[0],
                user_skill_equipments = new object[0],
            },
        });
    }

    private static RaidBattlesModel Entered(int isMyEncounter = 1, int status = 1, string helpTarget = "1:チームのメンバー")
    {
        // Each model gets a fresh device folder, so saved PlayerPrefs do not carry over between
        // models.
        UnityEngine.EngineLoop.DataPath = GameSession.NewDevice();
        var model = new RaidBattlesModel();
        Assert.True(model.ParseEnterJson(EnterAnswer(isMyEncounter, status, helpTarget)));
        // A zero round trip sets the model clock to the answer's server_time, 1000.
        model.UpdateBattleTime(0);
        return model;
    }

    private static object Detail(int id, int mstId, int damage, bool critical, string value1, string value2)
    {
        return new { id, mst_raid_battle_detail_id = mstId, damage, is_critical = critical, value1, value2 };
    }

    /// <summary>
    /// updated_success carries the code under test. The details are a dodge by the player (12), a
    /// critical 30-point hit by the player (11) and 20 from a friend (10).
    /// </summary>
    private static string Updated(int code, int serverTime = 1000, object battle = null)
    {
        return Json(new
        {
            server_time = serverTime, return_code = 0, updated_success = code, raid_boss_hp = 450,
            battle_data = battle ?? new { },
            hst_raid_battle_details = new[]
            {
                Detail(12, 4, 0, false, "Boss", "Me"),
                Detail(11, 1, 30, true, "Me", "Boss"),
                Detail(10, 6, 20, false, "Friend", "Boss"),
            },
            joined_friends = new[] { new { name = "Friend", thumb_avatar_path = "/f.png", added_damage = 20 } },
            user_info = new { hp = 90, mp = 20, act = 19 },
        });
    }

    [Fact]
    public void UpdateSplitsTheDamageBothWaysAndTheLogs()
    {
        RaidBattlesModel model = Entered();
        Assert.Equal(480, model.RaidUserInfo.hp);
        Assert.Equal(500, model.RaidUserInfo.max_hp);
        // The boss's turn points at detail 12 and the player's turn at detail 11.
        Assert.True(model.ParseUpdateJson(Updated(0, 1000, new
        {
            raid = new { damage = 0, is_critical = 0, hst_raid_battle_detail_ids = "12" },
            user = new { damage = 30, is_critical = 1, hst_raid_battle_detail_ids = "11" },
        })));
        // RaidUserInfo holds the boss: its hp comes from raid_boss_hp, 480 - 30 = 450, and its
        // Damage is what the player dealt.
        Assert.Equal(450, model.RaidUserInfo.hp);
        Assert.Equal(30, model.RaidUserInfo.Damage);
        Assert.Equal(0, model.PlayerUserInfo.Damage);
        Assert.Equal(19, model.PlayerUserInfo.act);
        // The boss dealt 0 because the player dodged, so the evasion belongs to the player. The
        // critical comes from the player's is_critical = 1.
        Assert.True(model.IsPlayerEvasion() && !model.IsRaidEvasion());
        Assert.True(model.IsPlayerCritical() && !model.IsRaidCritical());
        Assert.False(model.IsBattleFinish || model.IsAlreadyFinished);

        // Only detail 10 goes to the friends' log. %br% becomes a newline and two spaces, and the
        // names take their side's color.
        Assert.Equal("<color=#6699ff>Friend</color>の加勢！\n  <color=#ff3333>Boss</color>に<color=yellow>20</color>のダメージを与えた！\n", model.CreateFriendsBattleLogs());
        Assert.Equal("<color=#6699ff>Me</color>の攻撃！\n  急所に当たった！\n\u3000<color=#ff3333>Boss</color>に<color=yellow>30</color>のダメージを与えた！\n", model.CreatePlayerAttackLog());
        Assert.Equal("<color=#ff3333>Boss</color>の攻撃を<color=#6699ff>Me</color>はギリギリかわした！\n", model.CreateRaidAttackLog());
        // A second call returns empty: the friends' log is built once per update.
        Assert.Equal("", model.CreateFriendsBattleLogs());

        // A poll carries no battle: the fight counts as already decided should it be over.
        Assert.True(model.ParseUpdateJson(Updated(1)));
        Assert.True(model.IsPlayerWin && model.IsAlreadyFinished);
    }

    [Fact]
    public void RemainingTimeRunsOnTheServerClock()
    {
        RaidBattlesModel model = Entered();
        // 1600 - 1000 = 600 seconds left.
        Assert.Equal(600f, model.CalcBattleRemainingSec());
        model.AddDeltaTimeToBattleTime(100.7f);
        // 100.7 seconds count as 100 here, which leaves 500.
        Assert.Equal(500f, model.CalcBattleRemainingSec());
        // Half the round trip of the answer is added to its server time.
        Assert.True(model.ParseUpdateJson(Updated(0, 1200)));
        model.UpdateBattleTime(4000);
        // The round trip is in milliseconds. Half of 4000 is 2 seconds, so the clock reads 1202
        // and 1600 - 1202 = 398.
        Assert.Equal(398f, model.CalcBattleRemainingSec());
        Assert.True(model.ParseUpdateJson(Updated(3, 1600)));
        // Code 3 means the time ran out: the fight is finished, and the request does not count as
        // a success.
        Assert.True(model.IsTimeOut && model.IsBattleFinish && !model.IsRequestSuccess);
    }

    [Fact]
    public void RequestCodesAndTheirMessages()
    {
        RaidBattlesModel model = Entered();
        Assert.True(model.ParseUpdateJson(Updated(2)));
        // Code 2 is a stun: the fight ends without a win.
        Assert.True(model.IsStun && model.IsBattleFinish && !model.IsPlayerWin);
        // A refused update changes nothing.
        Assert.True(model.ParseUpdateJson(Updated(-2).Replace("\"hp\":90", "\"hp\":5")));
        Assert.True(model.IsUpdateActEmpty);
        Assert.Equal(90, model.PlayerUserInfo.hp);
        Assert.Equal("行動力が足りなくて攻撃できなかったぜ。", model.GetUpdateFailureMessage());
        // The code is set directly, so the update, escape and help checks can be read off one
        // value; -1 means not found for all three.
        model.RequestSuccess = -1;
        Assert.True(model.IsUpdateDataNotFound && model.IsEscapeDataNotFound && model.IsHelpDataNotFound);
        Assert.Equal("強敵のデータ取得に失敗したぜ。", model.GetEscapeFailureMessage());

        var enter = new Dictionary<int, string>
        {
            [-1] = "制限時間を過ぎているから参戦できなかったぜ。", [-2] = "強敵が見つからなかったから、参戦できなかったぜ。",
            [-3] = "行動力が足りなくて参戦できなかったぜ。", [-4] = "制限時間を過ぎているから参戦できなかったぜ。", [-5] = "HPが足りなくて参戦できなかったぜ。",
        };
        foreach (var pair in enter)
        {
            var refused = new RaidBattlesModel();
            // A bare answer with only a refusal code still parses. The code decides which check is
            // true and which message is given, and -4 shares -1's message.
            Assert.True(refused.ParseEnterJson(Json(new { server_time = 1000, return_code = 0, entered_success = pair.Key })));
            Assert.False(refused.IsRequestSuccess || refused.IsParseFailure);
            Assert.Equal(pair.Key == -1, refused.IsEnterTimeOut);
            Assert.Equal(pair.Key == -2 || pair.Key == -4, refused.IsEnterFailure);
            Assert.Equal(pair.Value, refused.GetEnterFailureMessage());
        }

        model.RequestSuccess = -2;
        Assert.True(model.IsHelpAlready);
        Assert.Equal("既に救援を頼んでるぜ。", model.GetHelpFailureMessage());
        model.RequestSuccess = -3;
        Assert.True(model.IsHelpNotEncounter);
        Assert.Equal("自分が遭遇した強敵じゃないと救援を頼めねえぜ。", model.GetHelpFailureMessage());

        // Help is for the user's own boss, once, and only with someone to ask.
        RaidBattlesModel mine = Entered();
        Assert.True(mine.IsHelpButtonEnable());
        mine.UpdateReqestHelpStatus();
        Assert.False(mine.IsHelpButtonEnable());
        // Help needs status 1, the user's own encounter, and a help target that does not start
        // with 0.
        Assert.False(Entered(status: 2).IsHelpButtonEnable());
        Assert.False(Entered(isMyEncounter: 0).IsHelpButtonEnable());
        Assert.False(Entered(helpTarget: "0:なし").IsHelpButtonEnable());
        var nobody = new RaidBattlesModel();
        // A help target like "nobody" makes the whole enter answer fail to parse.
        Assert.False(nobody.ParseEnterJson(EnterAnswer(helpTarget: "nobody")));
        Assert.True(nobody.IsParseFailure);
    }
}

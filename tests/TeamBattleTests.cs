/*
 * Drives the game through GameSession against the shared in-process GameServer to check team
 * battles against a boss. Each test resets the server before and after it, may reshape battle 1
 * through Battle under the server lock, joins through Join, then sends taps and links and waits
 * for screen text. Results are then read from the device's request counts and the server's battle
 * state. Timing matters: poll intervals, boss attack times and answer delays are changed mid-test,
 * and the two-argument Device.Requests is used to wait until a request count is reached.
 */
using Xunit;

// Issue 6: team battles (GvE): joining from the page's link, the fight, items, hoots, withdrawing, the result
// and resuming; then the rules they rest on (refusals, end codes, the resent action, leader and outsider).
[Collection("game")]
public class TeamBattleTests : IDisposable
{
    /// <summary>
    /// Regex for the My Page web view line, with its dots and question mark escaped; it stops at
    /// hash_code= so any hash value matches.
    /// </summary>
    private const string MyPage = @"webview shown http://game\.example/my_pages\?hash_code=";

    public TeamBattleTests()
    {
        // Every test in the "game" collection shares the static server, so resetting here and in
        // Dispose keeps one test's battle and user changes from reaching the next.
        GameServer.Server.Reset();
    }

    public void Dispose()
    {
        GameServer.Server.Reset();
    }

    // Changes the server's battle (battle 1 unless named), as other players and time would.
    private static T Battle<T>(Func<GameServer.TeamBattle, T> change, string id = "1")
    {
        // The change runs under GameServer.Server.Lock, so it does not interleave with any server
        // code that takes the same lock while answering the client.
        lock (GameServer.Server.Lock)
        {
            return change(GameServer.Server.TeamBattleOf(id));
        }
    }

    private static void Battle(Action<GameServer.TeamBattle> change, string id = "1")
    {
        // Wraps the action in a function returning 0 so that the typed overload does the locking.
        Battle(b => { change(b); return 0; }, id);
    }

    // The boss holds its attacks until the end, for tests that count hit points.
    private static void Calm(GameServer.TeamBattle b)
    {
        // With both attack times at End, no boss attack falls due before the battle ends, so hit
        // points change only through the player's own actions.
        b.NextNormal = b.End;
        b.NextSpecial = b.End;
    }

    // A saved user opens My Page and taps the battle's link.
    private static GameSession Join(string userCode, string battle = "1", string device = null)
    {
        // A device passed in lets a test start the game again on the same saved state; otherwise a
        // new device holding the saved user is made.
        var game = new GameSession(device ?? Device.WithSavedUser(userCode));
        game.WaitForScreen(MyPage);
        game.Send("link uniwebview://gve_battle?hst_team_battle_id=" + battle);
        // Waiting for the boss team's name confirms that the battle scene is up before the caller
        // acts.
        game.WaitForScreen(@"TeamName: 鬼瓦一家");
        return game;
    }

    [Fact]
    public void LinkJoinsTheBattle()
    {
        using var game = Join("6001");
        var screen = game.WaitForScreen(@"NameText: Player6001");
        Assert.Contains(screen, l => l.EndsWith("TeamName: 爆走連合"));
        Assert.Contains(screen, l => l.EndsWith("NameText: 鬼瓦総長"));
        Assert.Contains(screen, l => l.EndsWith("NameText: 総長"));
        Assert.Contains(screen, l => l.EndsWith("NameText: 旗"));
        Assert.Contains(screen, l => l.EndsWith("LeaderHpText: 1000 / 1000"));
        Assert.Contains(screen, l => l.EndsWith("RemainingTimeText: 4"));
        Assert.Contains("load Audio/BGM/BGM004", game.Output);
        // The join makes exactly one successful register.json call.
        Assert.Equal(1, Device.Requests(@"POST /api/gve_battles/register.json -> 200"));
        Assert.True(Device.Requests(@"GET /images/gve/boss1.png", 1) >= 1);
        // The server now lists the user among the insiders.
        Assert.True(Battle(b => b.Insider("6001") != null));
    }

    [Fact]
    public void RefusedJoinShowsItsMessageAndStaysOnThePage()
    {
        using var game = new GameSession(Device.WithSavedUser("6002"));
        game.WaitForScreen(MyPage);
        long now = GameServer.Server.Now();
        // The changes build on one another, so each case first clears the cause set by the one
        // before it (Escaped, then StunnedUntil). EntryClosed stays set for the fourth case, so
        // the ended message there wins over the entry-closed one. The last case asks for battle 9
        // instead of 1.
        var refusals = new (Action<GameServer.TeamBattle> change, string battle, string message)[]
        {
            (b => b.Escaped.Add("6002"), "1", "一度抗争から逃亡しているため"),
            (b => { b.Escaped.Clear(); b.StunnedUntil["6002"] = now + 60; }, "1", "気絶中は参戦できません"),
            (b => { b.StunnedUntil.Clear(); b.EntryClosed = true; }, "1", "抗争参加受付時間が終了したため"),
            (b => b.Boss.Hp = 0, "1", "すでに抗争が終了しているため"),
            (b => { }, "9", "すでに抗争が終了しているため"),
        };
        foreach (var refusal in refusals)
        {
            Battle(refusal.change);
            game.Send("link uniwebview://gve_battle?hst_team_battle_id=" + refusal.battle);
            game.WaitForScreen(@"MessageText: " + refusal.message);
            game.Send("tap OnClickClose");
        }
        Assert.Contains(game.Screen(), l => l.Contains("webview shown http://game.example/my_pages"));
        // All five refusals still answered 200; the refusal travels in the answer's body, not in
        // the HTTP status.
        Assert.Equal(5, Device.Requests(@"POST /api/gve_battles/register.json -> 200"));
        // None of the refusals added the user to the battle.
        Assert.Null(Battle(b => b.Insider("6002")));
    }

    [Fact]
    public void PollsAtTheServerIntervalAndFollowsTheBoss()
    {
        Battle(Calm);
        using var game = Join("6003");
        // in_po: the next polls come every half second instead of every two seconds.
        Battle(b => b.InPollMs = 500);
        // The first wait lets a poll at the old interval carry the new in_po value. At 500 ms, the
        // next three seconds give about six polls, and the range of 3 to 8 allows for timer slack.
        Thread.Sleep(2500);
        int polls = Device.Requests(@"POST /api/gve_battles/update.json");
        Thread.Sleep(3000);
        Assert.InRange(Device.Requests(@"POST /api/gve_battles/update.json") - polls, 3, 8);
        // Makes the boss's normal attack due just after now. The ticker line and the user's hp
        // falling from 100 to 90 show that the client applied the attack from a poll answer.
        Battle(b => b.NextNormal = GameServer.Server.Now() + 1);
        game.WaitForScreen(@"Ticker\(Clone\): 鬼瓦総長の攻撃！全員に10のダメージ");
        game.WaitForScreen(@"ValueText:\s+90 /\s+100");
    }

    [Fact]
    public void BoostAttackAndTargetGoOutWithTheNextPoll()
    {
        Battle(Calm);
        using var game = Join("6004");
        // The boost takes 60 off the boss (1000 to 940) and leaves the act gauge at 0 of 3.
        game.Send("tap ButtonArray[2]");
        game.WaitForScreen(@"LeaderHpText:\s+940 / 1000");
        game.WaitForScreen(@"ValueText:\s+0 /\s+3");
        // Act refilled on the server shows up on the client only through the next poll.
        Battle(b => b.Insider("6004").Act = 3);
        game.WaitForScreen(@"ValueText:\s+3 /\s+3");
        // OnClick 5 picks a target, and the next attack costs one act (3 to 2). It hits the
        // defender def_e1, taking it to 80, while the boss stays at 940.
        game.Send("tap OnClick 5");
        game.Send("tap ButtonArray[0]");
        game.WaitForScreen(@"ValueText:\s+2 /\s+3");
        Assert.Equal(80, Battle(b => b.Defs["def_e1"].Hp));
        Assert.Equal(940, Battle(b => b.Boss.Hp));
    }

    [Fact]
    public void BoostWaitsForTheBattleToBegin()
    {
        // The battle starts 60 after now, so the whole test runs before Start.
        Battle(b => { Calm(b); b.Start = GameServer.Server.Now() + 60; });
        using var game = Join("6016");
        game.Send("tap ButtonArray[2]");
        // Before Start, the host refuses the tap because the boost button is not interactable.
        game.WaitFor(@"^\[host\] ButtonArray\[2\] is not interactable", 10);
        // The polls before the battle begins keep it off.
        const string Update = @"POST /api/gve_battles/update.json";
        // Waits for two more polls, then taps again, to check that answers received before Start
        // do not enable the button.
        Device.Requests(Update, Device.Requests(Update) + 2);
        game.Send("tap ButtonArray[2]");
        game.WaitFor(@"^\[host\] ButtonArray\[2\] is not interactable", 10);
    }

    [Fact]
    public void RecoveryItemRefillsTheGauge()
    {
        Battle(Calm);
        using var game = Join("6005");
        // One attack spends an act (3 to 2), so the drink has something to refill.
        game.Send("tap ButtonArray[0]");
        game.WaitForScreen(@"ValueText:\s+2 /\s+3");
        // The hp item on a full hp: a toast, nothing sent.
        game.Send("tap ButtonArray[1]");
        // Item 1 is the hp item. Because hp is full, confirming it with OnClickCancel only shows a
        // toast and sends no request.
        game.Send("tap OnClickUseItem 1");
        game.WaitForScreen(@"DescriptionText: からあげを1個使用してHPを回復します");
        game.Send("tap OnClickCancel");
        game.WaitFor(@"^\[toast\] ステータスが全快だから回復しないぜ！");
        game.Send("tap ButtonArray[1]");
        // Item 0 is the drink; confirming it sends recover.json and brings act back to 3.
        game.Send("tap OnClickUseItem 0");
        game.WaitForScreen(@"DescriptionText: エナジードリンクを1個使用して行動力を回復します");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"ValueText:\s+3 /\s+3");
        // Only the drink reached the server, once.
        Assert.Equal(1, Device.Requests(@"POST /api/team_battles/recover.json -> 200"));
        // One drink, item id 2, is left after the use.
        Assert.Equal(1, Battle(b => GameServer.Server.TeamItemsOf("6005").Find(i => i.Id == 2).Count));
        Assert.DoesNotContain("Cannot set the parent", game.Output);
        // The last drink was used elsewhere: the server refuses, and after its message the polling goes on.
        Battle(b => GameServer.Server.TeamItemsOf("6005").Find(i => i.Id == 2).Count = 0);
        game.Send("tap ButtonArray[0]");
        game.WaitForScreen(@"ValueText:\s+2 /\s+3");
        game.Send("tap ButtonArray[1]");
        game.Send("tap OnClickUseItem 0");
        game.WaitForScreen(@"DescriptionText: エナジードリンクを1個使用して行動力を回復します");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"MessageText: アイテムを所持していないため");
        game.Send("tap OnClickClose");
        int polls = Device.Requests(@"POST /api/gve_battles/update.json");
        // Two further polls show that the polling resumed after the error dialog closed.
        Assert.True(Device.Requests(@"POST /api/gve_battles/update.json", polls + 2) >= polls + 2);
    }

    [Fact]
    public void OutsiderThrowsAnAttackItem()
    {
        // With only two insider places, the joining user stays outside, as the outsider count text
        // shows.
        Battle(b => b.MaxInsiders = 2);
        using var game = Join("6006");
        game.WaitForScreen(@"FriendOutsiderCountText: 出番まであと1人");
        game.Send("tap ButtonArray[1]");
        // Item 2 is the can; throwing it takes 30 off the boss (1000 to 970).
        game.Send("tap OnClickUseItem 2");
        game.WaitForScreen(@"DescriptionText: 空き缶を1個使用");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"LeaderHpText:\s+970 / 1000");
        // The item button opens the attack items, which now count one less.
        game.Send("tap ButtonArray[1]");
        // Four cans are left after the throw.
        game.WaitForScreen(@"PossessionCnt: 4");
        Assert.Equal(1, Device.Requests(@"POST /api/team_battles/throw.json -> 200"));
        // The cans were used up elsewhere: the server refuses the throw, and after its message the polling goes on.
        Battle(b => GameServer.Server.TeamItemsOf("6006").Find(i => i.Type.StartsWith("atk")).Count = 0);
        game.Send("tap OnClickUseItem 2");
        game.WaitForScreen(@"DescriptionText: 空き缶を1個使用");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"MessageText: アイテムを所持していないため");
        game.Send("tap OnClickClose");
        int polls = Device.Requests(@"POST /api/gve_battles/update.json");
        Assert.True(Device.Requests(@"POST /api/gve_battles/update.json", polls + 2) >= polls + 2);
    }

    [Fact]
    public void OutsiderHootsAndTheHootAppears()
    {
        // A 500 ms outsider poll brings the hoot back quickly as a ticker line.
        Battle(b => { b.MaxInsiders = 2; b.OsPollMs = 500; });
        using var game = Join("6007");
        game.Send("tap ButtonArray[0]");
        game.Send("tap OnClickMessage 0");
        game.WaitForScreen(@"Ticker\(Clone\): Player6007「かかってこいや！」");
        Assert.Equal(1, Device.Requests(@"POST /api/team_battles/hoot.json -> 200"));
        // Out of the battle before the next poll: the server refuses the hoot, and that poll still comes and leaves.
        Battle(b => b.OsPollMs = 5000);
        int polls = Device.Requests(@"POST /api/gve_battles/update.json");
        // Waits for one poll to pass, so that the removal below lands in the five-second gap
        // before the next one.
        Device.Requests(@"POST /api/gve_battles/update.json", polls + 1);
        Battle(b => b.OsAtks.RemoveAll(m => m.Code == "6007"));
        game.Send("tap ButtonArray[0]");
        game.Send("tap OnClickMessage 0");
        // The refused hoot does not stop the next poll, whose answer takes the client back to My
        // Page; this uses a longer wait than the default.
        game.WaitForScreen(MyPage, 30);
        // Both hoots were answered 200, the refusal included.
        Assert.Equal(2, Device.Requests(@"POST /api/team_battles/hoot.json -> 200"));
    }

    [Fact]
    public void WithdrawReturnsToMyPage()
    {
        using var game = Join("6008");
        game.Send("tap OnClickEscape");
        game.WaitForScreen(@"一旦戻って体制を立て直すか");
        // The dialog's yes is its right (cancel-slot) button, as DialogController lays it out.
        game.Send("tap OnClickCancel");
        game.WaitForScreen(MyPage);
        Assert.Equal(1, Device.Requests(@"POST /api/team_battles/escape.json -> 200"));
        // The user is now in Escaped, which is what makes a later join show the escaped refusal.
        Assert.Contains("6008", Battle(b => b.Escaped.ToList()));
    }

    [Fact]
    public void KnockedOutIsStunnedThenMyPage()
    {
        using var game = Join("6009");
        // Hp set to 0 on the server reaches the client by poll. The client then calls dead.json,
        // the server records a stun, and the game goes to My Page.
        Battle(b => b.Insider("6009").Hp = 0);
        game.WaitForScreen(@"ValueText:\s+0 /\s+100");
        game.WaitForScreen(MyPage);
        Assert.Equal(1, Device.Requests(@"POST /api/gve_battles/dead.json -> 200"));
        Assert.True(Battle(b => b.StunnedUntil.ContainsKey("6009")));
    }

    [Fact]
    public void BeatenBossShowsTheResultPage()
    {
        using var game = Join("6010");
        // With 10 hp left, one attack beats the boss.
        Battle(b => b.Boss.Hp = 10);
        game.Send("tap ButtonArray[0]");
        game.WaitForScreen(@"webview shown http://game\.example/hst_gve_battles/result/1\?hash_code=.* ""抗争結果"" .*result: 勝利", 40);
        // The result page is reached through a switch to ToWebScene.
        Assert.Contains("[scene] ToWebScene", game.Output);
    }

    [Fact]
    public void RestartGoesBackIntoTheBattleAndPauseLogsInAgain()
    {
        string device = Device.WithSavedUser("6011");
        // Closing the first session right after the join leaves the battle saved on the device.
        // The second session on that device therefore goes back in through resume.json without
        // registering again.
        using (var first = Join("6011", device: device))
        {
        }
        using var game = new GameSession(device);
        game.WaitForScreen(@"TeamName: 鬼瓦一家");
        Assert.Equal(1, Device.Requests(@"POST /api/gve_battles/resume.json -> 200"));
        // With no status in the pattern, this counts register.json calls of any outcome, and there
        // is still only the first one.
        Assert.Equal(1, Device.Requests(@"POST /api/gve_battles/register.json"));
        game.Send("pause");
        game.Send("resume");
        // Three successful logins, the third one from the resume after the pause.
        Assert.Equal(3, Device.Requests(@"POST /api/user_login.json -> 200", 3));
        int polls = Device.Requests(@"POST /api/gve_battles/update.json");
        // Polling carries on after the new login.
        Assert.True(Device.Requests(@"POST /api/gve_battles/update.json", polls + 2) >= polls + 2);
    }

    // A device that stopped during battle 1 (its save) with the server's battle as a case leaves it.
    [Theory]
    [InlineData("over", @"webview shown http://game\.example/hst_gve_battles/result/1")]
    [InlineData("unknown", MyPage)]
    [InlineData("busy", @"TeamName: 鬼瓦一家")]
    public void RestartFollowsTheResumeEndCode(string state, string shown)
    {
        string device = Device.WithSavedUser("6012");
        var save = Utils.SavableSingleton<Utils.TeamBattleSaveData>.Instance;
        // Resets the save, fetches the instance again and fills it with battle 1 as a GvE battle,
        // then writes it. This way the new session finds an unfinished battle.
        save.Reset();
        save = Utils.SavableSingleton<Utils.TeamBattleSaveData>.Instance;
        save.HstTeamBattleId = "1";
        save.IsGvE = true;
        save.Save();
        // Reading the save back through TeamBattlesModel confirms that it holds GvE before the
        // game starts.
        Assert.True(new Model.TeamBattlesModel().LoadModelData().IsGvE);
        Battle(b =>
        {
            // Puts the user among the insiders. Each case then changes one thing: over sets the
            // boss hp to 0, unknown removes the user again, and busy sets Busy.
            b.Atks["6012"] = GameServer.TeamBattle.Member("6012", "Player6012", 2, 28, 9);
            if (state == "over") b.Boss.Hp = 0;
            if (state == "unknown") b.Atks.Remove("6012");
            if (state == "busy") b.Busy = 1;
        });
        using var game = new GameSession(device);
        // When busy, the first resume fails with a resend message. Closing it sends resume.json
        // again, so two resume calls succeed.
        if (state == "busy")
        {
            game.WaitForScreen(@"MessageText: サーバーとの通信に失敗したぜ。\\n再送するぜ。");
            game.Send("tap OnClickClose");
        }
        game.WaitForScreen(shown);
        Assert.Equal(state == "busy" ? 2 : 1, Device.Requests(@"POST /api/gve_battles/resume.json -> 200"));
    }

    [Fact]
    public void RecoverySavedBeforeTheStopIsSentAgainFirst()
    {
        string device = Device.WithSavedUser("6013");
        using (var first = Join("6013", device: device))
        {
            first.Send("tap ButtonArray[0]");
            first.WaitForScreen(@"ValueText:\s+2 /\s+3");
            // The server uses the item but its answer comes too late: the game stops before it.
            Battle(b => b.ItemAnswerDelayMs = 5000);
            first.Send("tap ButtonArray[1]");
            first.Send("tap OnClickUseItem 0");
            first.Send("tap OnClickCancel");
            // Waits for up to 20 s until the server has used the drink (count down to 1) before
            // quitting.
            Assert.True(SpinWait.SpinUntil(() => Battle(b => GameServer.Server.TeamItemsOf("6013").Find(i => i.Id == 2).Count) == 1, 20000));
            first.Send("quit");
        }
        Battle(b => b.ItemAnswerDelayMs = 0);
        using var game = new GameSession(device);
        game.WaitForScreen(@"TeamName: 鬼瓦一家");
        game.WaitForScreen(@"ValueText:\s+3 /\s+3");
        // The second recover.json is the saved request, sent again at restart before anything
        // else, and act shows 3 of 3.
        Assert.Equal(2, Device.Requests(@"POST /api/team_battles/recover.json", 2));
        // Sent again with its token, the item is used once; then the polling goes on.
        Assert.Equal(1, Battle(b => GameServer.Server.TeamItemsOf("6013").Find(i => i.Id == 2).Count));
        int polls = Device.Requests(@"POST /api/gve_battles/update.json");
        Assert.True(Device.Requests(@"POST /api/gve_battles/update.json", polls + 2) >= polls + 2);
    }

    [Fact]
    public void LeaderCannotWithdraw()
    {
        // User 2001 is the leader, whose escape button is not interactable.
        using var game = Join("2001");
        game.Send("tap EscapeButton");
        game.WaitFor(@"^\[host\] EscapeButton is not interactable");
        // Calling OnClickEscape directly and confirming still sends escape.json. The server
        // answers 200 but does not add the leader to Escaped, and the scene stays.
        game.Send("tap OnClickEscape");
        game.Send("tap OnClickCancel");
        Assert.Equal(1, Device.Requests(@"POST /api/team_battles/escape.json -> 200", 1));
        Assert.Contains(game.Screen(), l => l.Contains("scene TeamBattleScene"));
        Assert.Empty(Battle(b => b.Escaped.ToList()));
    }

    [Fact]
    public void OutsiderTakesAFreePlaceAndAttacks()
    {
        Battle(b => { b.MaxInsiders = 2; b.OsPollMs = 500; });
        using var game = Join("6014");
        game.WaitForScreen(@"FriendOutsiderCountText: 出番まであと1人");
        // An outsider behind comes and goes again before the free place.
        Battle(b => b.OsAtks.Add(GameServer.TeamBattle.Member("6098", "Player6098", 2, 0, 0)));
        Thread.Sleep(2000);
        Battle(b => b.OsAtks.RemoveAll(m => m.Code == "6098"));
        Thread.Sleep(2000);
        // Knocking out insider 2002 frees a place, and the user, first in line, moves in within 10
        // s.
        Battle(b => b.Atks["2002"].Hp = 0);
        Assert.True(SpinWait.SpinUntil(() => Battle(b => b.Insider("6014") != null), 10000));
        Thread.Sleep(2000);
        game.Send("tap ButtonArray[0]");
        // Now an insider, the user's attack takes 20 off the boss (1000 to 980).
        game.WaitForScreen(@"LeaderHpText:\s+980 / 1000");
    }

    [Fact]
    public void OutsiderSlotsFreedByAKickAndAPlaceTakenAreFilled()
    {
        // Four outsiders came before the user, who still shows first; the five slots are full.
        Battle(b =>
        {
            b.MaxInsiders = 2;
            b.OsPollMs = 500;
            // Adds four outsiders at EntryX, ahead of the user in the list.
            for (int i = 1; i <= 4; i++) b.OsAtks.Add(GameServer.TeamBattle.Member("610" + i, "外野" + i, 2, GameServer.TeamBattle.EntryX, 9));
        });
        using var game = Join("6017");
        // Seeing the fourth name shows that the slots are filled.
        game.WaitForScreen(@"NameText: 外野4");
        const string Update = @"POST /api/gve_battles/update.json";
        // The first is kicked: seen leaving, then gone from the list; its slot empties.
        GameServer.TeamMember kicked = Battle(b => b.OsAtks[0]);
        // Setting IsEsc first lets the client show the outsider leaving. Two polls later it is
        // removed from the list, and its name must leave the screen.
        Battle(b => kicked.IsEsc = 1);
        Device.Requests(Update, Device.Requests(Update) + 2);
        Battle(b => b.OsAtks.Remove(kicked));
        Assert.True(SpinWait.SpinUntil(() => !game.Screen().Any(l => l.EndsWith("NameText: 外野1")), 10000));
        // The second takes a place, and two more wait: they show in the two slots left free.
        Battle(b =>
        {
            // Moves the next outsider into the insiders by raising MaxInsiders to 3, then adds two
            // more outsiders. The sixth name showing means both freed slots were filled.
            GameServer.TeamMember second = b.OsAtks[0];
            b.OsAtks.RemoveAt(0);
            b.MaxInsiders = 3;
            b.Atks[second.Code] = second;
            for (int i = 5; i <= 6; i++) b.OsAtks.Add(GameServer.TeamBattle.Member("610" + i, "外野" + i, 2, GameServer.TeamBattle.EntryX, 9));
        });
        game.WaitForScreen(@"NameText: 外野6", 20);
    }

    // update.json's end codes: -1 (no longer in the battle) goes to My Page, 3 (time out) to the result page.
    [Theory]
    [InlineData(-1)]
    [InlineData(3)]
    public void UpdateEndCodeEndsTheScene(int end)
    {
        using var game = Join("6015");
        if (end == 3)
        {
            // End set two after now makes the poll answer end code 3 (time out).
            Battle(b => b.End = GameServer.Server.Now() + 2);
        }
        if (end == -1)
        {
            // Removing the user from Atks makes the poll answer -1; the early return skips the
            // result-page wait.
            Battle(b => b.Atks.Remove("6015"));
            game.WaitForScreen(MyPage);
            return;
        }
        game.WaitForScreen(@"webview shown http://game\.example/hst_gve_battles/result/1.*result: 時間切れ", 30);
    }
}

using Xunit;

// Issue 3: the links of the web page and the menu bar.
[Collection("game")]
public class WebLinkTests : IDisposable
{
    private const string MyPage = @"webview shown http://game\.example/my_pages\?hash_code=";

    public WebLinkTests()
    {
        GameServer.Server.Reset();
    }

    public void Dispose()
    {
        GameServer.Server.Reset();
    }

    [Fact]
    public void RegisterFromTopPageThenNextStartLogsIn()
    {
        // A new device has no saved user, so the game opens the top page.
        string device = GameSession.NewDevice();
        using (var game = new GameSession(device))
        {
            game.WaitForScreen(@"webview shown http://game\.example/top_pages");
            // The name comes percent-encoded in the link and must show decoded on My Page.
            game.Send("link uniwebview://user_regist?name=%E5%A4%AA%E9%83%8E&bike_type=1&gender=1");
            game.WaitFor(@"^\[scene\] RegistScene");
            game.WaitForScreen(MyPage + ".*name: 太郎");
        }
        // Registration writes the conf file under the device's external directory, and this is
        // what lets the next start log in.
        Assert.True(File.Exists(Path.Combine(device, "external", ".bakutora", ".conf")));
        using (var again = new GameSession(device))
        {
            again.WaitForScreen(MyPage + ".*name: 太郎");
        }
        Assert.Equal(1, Device.Requests(@"POST /api/user_regists.json -> 200"));
        // One registration and two logins, one after registering and one at the next start.
        Assert.Equal(2, Device.Requests(@"POST /api/user_login.json -> 200", 2));
    }

    [Fact]
    public void RegisterOverSavedUserAsksFirstAndRefusedNameStays()
    {
        using var game = new GameSession(Device.WithSavedUser("1011"));
        game.WaitForScreen(MyPage);
        game.Send("link uniwebview://user_regist?name=Jiro&bike_type=2&gender=2");
        game.WaitForScreen(@"既に下記のユーザー番号でプレイされています.*番号：1011");
        // Declining keeps the saved user and shows its number in the message.
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"サポートまでお問い合わせください.*番号： 1011");
        game.Send("tap OnClickClose");

        // An empty name is refused after the prompt; the error shows over My Page.
        game.Send("link uniwebview://user_regist?name=&bike_type=2&gender=2");
        game.WaitForScreen(@"既に下記のユーザー番号");
        game.Send("tap OnClickOk");
        game.WaitForScreen(@"ユーザー登録に失敗したぜ。");
        Assert.Contains(game.Screen(), l => l.Contains("webview shown http://game.example/my_pages"));
        game.Send("tap OnClickClose");
        // The refused registration kept the saved user.
        game.Send("wait 0.1");
        // Menu button 1 opens the teams page for 1011, showing that the saved user survived the
        // refused registration.
        game.Send("tap ButtonPrefab(Clone) 1");
        game.WaitForScreen(@"webview shown http://game\.example/teams\?hash_code=.* Team user_code: 1011");

        game.Send("link uniwebview://user_regist?name=Jiro&bike_type=2&gender=2");
        game.WaitForScreen(@"既に下記のユーザー番号");
        game.Send("tap OnClickOk");
        game.WaitFor(@"^\[scene\] RegistScene");
        game.WaitForScreen(MyPage + ".*name: Jiro");
    }

    [Fact]
    public void ReauthorizeTakesAccountOverAndRefusalsShowTheirMessage()
    {
        GameServer.Server.Users["1020"] = new GameServer.User { Code = "1020", Pass = "pw1020", Name = "Taken", ReauthorizeCode = "R1020" };
        using var game = new GameSession();
        game.WaitForScreen(@"webview shown http://game\.example/top_pages");
        // A handler that throws is logged, as a script callback's exception is, and the game goes on.
        game.Send("link uniwebview://user_reauthorize?user_code=1020");
        game.WaitFor(@"^\[error\] System\.Collections\.Generic\.KeyNotFoundException");
        game.Send("link uniwebview://user_reauthorize?user_code=1020&reauthorize_code=WRONG");
        game.WaitForScreen(@"ユーザー認証に失敗したぜ。");
        game.Send("tap OnClickClose");
        game.Send("link uniwebview://user_reauthorize?user_code=1020&reauthorize_code=R1020");
        game.WaitFor(@"^\[scene\] RegistScene");
        game.WaitForScreen(MyPage + ".*user_code: 1020");

        // A new device tries the wrong code three times. Either message may appear, since the lock
        // may come with the third try.
        using var locked = new GameSession();
        locked.WaitForScreen(@"webview shown http://game\.example/top_pages");
        for (int i = 0; i < 3; i++)
        {
            locked.Send("link uniwebview://user_reauthorize?user_code=1020&reauthorize_code=WRONG");
            locked.WaitForScreen(@"(ユーザー認証に失敗したぜ。|端末がロックされたぜ)");
            locked.Send("tap OnClickClose");
        }
        locked.Send("link uniwebview://user_reauthorize?user_code=1020&reauthorize_code=R1020");
        // Once locked, even the right code fails with the lock message.
        locked.WaitForScreen(@"引き継ぎに失敗して端末がロックされたぜ.*support@game\.example");
    }

    [Fact]
    public void BackReloadAndOutsideLinks()
    {
        using var game = new GameSession(Device.WithSavedUser("1012"));
        game.WaitForScreen(MyPage);
        game.Send("link uniwebview://open_url?url=http%3A%2F%2Fgame.example%2Fteams%3Fhash_code%3Dx");
        game.WaitForScreen(@"webview shown http://game\.example/teams\?hash_code=x");
        game.Send("link uniwebview://app_back");
        game.WaitForScreen(MyPage);
        game.Send("link uniwebview://app_reload");
        // Waits for three My Page loads (the first, the one after back, and the reload), then
        // checks that two of them came after the first.
        Assert.Equal(2, Device.Requests(@"GET /my_pages\?hash_code=.* -> 200", 3) - 1);
        game.Send("link uniwebview://app_linkblank?url=http%3A%2F%2Fsite.example%2Fsp%2F");
        game.WaitFor(@"^\[openurl\] http://site\.example/sp/$");
        // A URL written in the query as it is keeps its "://".
        game.Send("link uniwebview://app_linkblank?url=http://site.example/help/");
        game.WaitFor(@"^\[openurl\] http://site\.example/help/$");

        // A query with an empty part, a name without value and a repeated name.
        Assert.Equal("2", Utils.StringUtil.QueryParse("http://game.example/teams?page=1&&all&page=2")["page"]);
    }

    [Fact]
    public void MenuBarButtonsLoadPagesOrRunScript()
    {
        using var game = new GameSession(Device.WithSavedUser("1013"));
        // With menus on, the web view's bottom inset is non-zero, leaving room for the bar.
        game.WaitForScreen(MyPage + @".*\[insets 0,0,[1-9][0-9]*,0\]");
        var screen = game.Screen();
        Assert.Contains(screen, l => l.Contains("button ButtonPrefab(Clone) menu_mypage"));
        Assert.Contains(screen, l => l.Contains("button ButtonPrefab(Clone) menu_news"));
        game.Send("tap ButtonPrefab(Clone) 1");
        game.WaitForScreen(@"webview shown http://game\.example/teams\?hash_code=");
        game.Send("tap ButtonPrefab(Clone) 2");
        // Button 2 runs showNews in the page instead of loading a new one.
        game.WaitFor(@"^\[webview\] javascript showNews\(\);");
    }

    [Fact]
    public void WithoutMenusThePageFillsTheScreen()
    {
        // With menus off, the web view gets zero insets.
        GameServer.Server.Settings.MenusEnabled = false;
        using var game = new GameSession(Device.WithSavedUser("1014"));
        game.WaitForScreen(MyPage + @".*\[insets 0,0,0,0\]");
        UniWebViewEdgeInsets unset = null;
        // Checks that a null UniWebViewEdgeInsets compares unequal to zero insets through its ==
        // and != operators.
        Assert.True(unset == null && unset != new UniWebViewEdgeInsets(0, 0, 0, 0));
        game.Send("wait 1");
        // A second later, still no menu button has been built.
        Assert.DoesNotContain(game.Screen(), l => l.Contains("button ButtonPrefab"));
    }
}

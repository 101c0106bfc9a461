using Xunit;

// Issue 2: the game starts, logs in and shows My Page; its error paths.
[Collection("game")]
public class LaunchTests : IDisposable
{
    /// <summary>
    /// Server state is static and shared by the "game" collection, so it is reset before and after
    /// each test to keep users, modes and delays from leaking.
    /// </summary>
    public LaunchTests()
    {
        GameServer.Server.Reset();
    }

    public void Dispose()
    {
        GameServer.Server.Reset();
    }

    [Fact]
    public void SavedUserLogsInAndSeesMyPage()
    {
        using var game = new GameSession(Device.WithSavedUser("1001"));
        game.WaitFor(@"\[server\] GET /asset_bundles/android/catalog.txt|\[log\] Start PreLoad");
        game.WaitFor(@"load Audio/BGM/BGM001");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=.*""My Page"".*1001");
        Assert.Equal(1, Device.Requests(@"POST /api/user_login.json -> 200"));
        Assert.True(Device.Requests(@"GET /api/app_menus.json\?hash_code=.* -> 200") >= 1);
    }

    [Fact]
    public void UserInExternalStorageOnlyLogsIn()
    {
        // Registration also writes the user to the auth file of the external storage; PlayerPrefs may be gone.
        string device = GameSession.NewDevice();
        // DataPath is set before the account is saved, so the auth file lands in this device's
        // folder.
        UnityEngine.EngineLoop.DataPath = device;
        GameServer.Server.Users["1002"] = new GameServer.User { Code = "1002", Pass = "pw1002", Name = "Two" };
        var account = new Model.UserAccountModel();
        // The hash is the server's cipher over "code_|_pass", here "1002_|_pw1002".
        account.HashCode = GameServer.Crypto.Encrypt("1002_|_pw1002");
        account.DeviceHash = Utils.DeviceInfoUtil.Instance.DeviceHash;
        account.SaveUserAuthInfo();
        // With PlayerPrefs cleared, only the auth file can supply the user.
        UnityEngine.PlayerPrefs.DeleteAll();

        using var game = new GameSession(device);
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=.*user_code: 1002");
    }

    [Fact]
    public void FirstStartShowsTopPage()
    {
        using var game = new GameSession();
        game.WaitForScreen(@"webview shown http://game\.example/top_pages ""Top""");
        // With no saved user there is nothing to log in with, so not one login request may be
        // sent.
        Assert.Equal(0, Device.Requests(@"user_login"));
    }

    [Fact]
    public void TipsChangeEveryFiveSecondsWhileLoading()
    {
        // A 4 s server delay holds the loading screen, and waiting 5.1 s then crosses one
        // five-second tip change.
        GameServer.Server.Settings.DelayMs = 4000;
        using var game = new GameSession();
        string first = game.WaitForScreen(@"DescriptionText: ").First(l => l.Contains("DescriptionText: "));
        game.Send("wait 5.1");
        string second = game.WaitForScreen(@"DescriptionText: ").First(l => l.Contains("DescriptionText: "));
        Assert.NotEqual(first, second);
    }

    [Theory]
    [InlineData("maintenance503")]
    [InlineData("maintenance_html")]
    [InlineData("error500")]
    public void MaintenanceGoesToErrorSceneAndRetryLogsIn(string mode)
    {
        GameServer.Server.Settings.Mode = mode;
        using var game = new GameSession(Device.WithSavedUser("1003"));
        game.WaitForScreen(@"MessageText: 現在メンテナンス中だ");
        game.Send("tap OnClickClose");
        game.WaitForScreen(@"scene ErrorScene");
        Assert.Contains(game.Screen(), l => l.Contains("現在サーバーメンテナンスを"));

        GameServer.Server.Settings.Mode = "normal";
        game.Send("tap OnClickRetry");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
    }

    [Fact]
    public void BackOnErrorSceneAsksAndQuits()
    {
        GameServer.Server.Settings.Mode = "maintenance503";
        using var game = new GameSession(Device.WithSavedUser("1004"));
        game.WaitForScreen(@"MessageText: 現在メンテナンス中だ");
        game.Send("tap OnClickClose");
        game.WaitForScreen(@"scene ErrorScene");
        game.Send("back");
        var screen = game.WaitForScreen(@"アプリを終了します");
        Assert.Contains(screen, l => l.EndsWith("OkLabel: 終了"));
        game.Send("tap OnClickOk");
        game.WaitFor(@"^\[quit\]");
    }

    [Fact]
    public void NoNetworkAsksUntilTheNetworkIsBack()
    {
        using var game = new GameSession(Device.WithSavedUser("1005"), "--offline");
        game.WaitForScreen(@"ネットワークに繋がってない");
        game.Send("tap OnClickClose");
        // Closing while still offline brings the same message back; only after "network on" does
        // the close go on to log in.
        game.WaitForScreen(@"ネットワークに繋がってない");
        game.Send("network on");
        game.Send("tap OnClickClose");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
    }

    [Theory]
    [InlineData("forbidden403")]
    [InlineData("notfound404")]
    public void RefusedLoginTriesTwiceMoreThenShowsTopPage(string mode)
    {
        GameServer.Server.Settings.Mode = mode;
        using var game = new GameSession(Device.WithSavedUser("1006"));
        game.WaitForScreen(@"webview shown http://game\.example/top_pages");
        // One refused login plus two retries gives three 40x answers before the top page.
        Assert.Equal(3, Device.Requests(@"POST /api/user_login.json -> 40", 3));
    }

    [Fact]
    public void OtherLoginErrorOffersRetry()
    {
        // 400 is not among the refused codes, so a resend is offered instead of the top page.
        GameServer.Server.Settings.Mode = "badrequest400";
        using var game = new GameSession(Device.WithSavedUser("1007"));
        game.WaitForScreen(@"サーバーとの通信に失敗したぜ。\\n再送するぜ。");
        GameServer.Server.Settings.Mode = "normal";
        game.Send("tap OnClickClose");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
    }

    [Fact]
    public void OptionalUpdateOpensStoreOrGoesOn()
    {
        GameServer.Server.Settings.AppVersionStatus = "updated";
        using var game = new GameSession(Device.WithSavedUser("1008"));
        game.WaitForScreen(@"アプリのバージョンアップがあるぜ");
        game.Send("tap OnClickOk");
        game.WaitFor(@"^\[openurl\] market://details\?id=");
        game.Send("wait 0.1");
        // Coming back from the store (pause, then resume) logs in again, so the update prompt
        // shows a second time.
        game.Send("pause");
        game.Send("resume");
        Assert.Equal(2, Device.Requests(@"POST /api/user_login.json -> 200", 2));
        game.WaitForScreen(@"アプリのバージョンアップがあるぜ");
        game.Send("tap OnClickCancel");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
    }

    [Fact]
    public void VersionsDifferingInAnyNumberAreNotTheApps()
    {
        // The app is 1.0.0.
        Assert.False(Utils.VersionCheck.CheckLatestVersion("0.10.0", "0.9.10"));
    }

    [Fact]
    public void BattleSavedInAnOlderFormIsDroppedAndMyPageShows()
    {
        string device = Device.WithSavedUser("1016");
        // Saved before the cipher had a fixed IV: the first block reads back as noise.
        using var des = System.Security.Cryptography.TripleDES.Create();
        // The key is the three MCRYPT_KEY constants joined in this order.
        des.Key = System.Text.Encoding.UTF8.GetBytes(Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY);
        byte[] json = System.Text.Encoding.UTF8.GetBytes("{\"PlayerSkillUseCount\":1,\"EnemySkillUseCount\":0,\"RevengeId\":\"0\"}");
        byte[] saved = des.CreateEncryptor().TransformFinalBlock(json, 0, json.Length);
        // Stored under the type's full name in URL-safe Base64 ('+' to '-', '/' to '_'); the game
        // must drop it rather than resume the battle.
        UnityEngine.PlayerPrefs.SetString(typeof(Utils.BattleSaveData).FullName, Convert.ToBase64String(saved).Replace('+', '-').Replace('/', '_'));
        UnityEngine.PlayerPrefs.Save();

        using var game = new GameSession(device);
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
    }

    [Fact]
    public void BundleThatCannotBeDownloadedIsGivenUpAndLeftToTheNextLoad()
    {
        UnityEngine.EngineLoop.DataPath = GameSession.NewDevice();
        // HTTP_PROXY is process-wide, so its old value is kept and put back in finally.
        string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
        try
        {
            // No server answers: the bundle, the catalog reload and the retry all fail.
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:1");
            var resources = GameManager.ResourceManager.Instance;
            // ResourceManager is a shared singleton; clearing its pool keeps loads from other
            // tests out.
            resources.ClearLoadPool();
            // Seeding the last catalog lets Init go on although the catalog reload fails.
            UnityEngine.PlayerPrefs.SetString(Define.DataKey.ResouceManagerData.LastCatalog, GameServer.Catalog.Text());
            resources.Init();
            var first = resources.LoadAssetAsync<UnityEngine.AudioClip>("Audio/SE/5013");
            var waiting = resources.LoadAssetAsync<UnityEngine.AudioClip>("Audio/SE/5013");
            string givenUp = null;
            Device.Until(() =>
            {
                try
                {
                    // Once the load is given up, IsDone throws ArgumentException; its message is
                    // kept and the wait ends.
                    return first.IsDone;
                }
                catch (ArgumentException e)
                {
                    givenUp = e.Message;
                    return true;
                }
            });
            Assert.StartsWith("Retry Failed, Give up", givenUp);

            // The server is back: the load that waited downloads the bundle.
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + GameServer.Server.Port);
            Device.Until(() => waiting.IsDone);
            // The waiting load was not given up with the first one; it downloads once the proxy
            // points at the server.
            Assert.Equal("5013", waiting.GetAsset().name);
        }
        finally
        {
            Environment.SetEnvironmentVariable("HTTP_PROXY", proxy);
        }
    }

    [Fact]
    public void ForceUpdateOnlyOffersTheStore()
    {
        GameServer.Server.Settings.AppVersionStatus = "force_updated";
        using var game = new GameSession(Device.WithSavedUser("1009"));
        game.WaitForScreen(@"アプリのアップデートが必要だ");
        game.Send("tap OnClickClose");
        game.WaitFor(@"^\[openurl\] market://details\?id=");
        Assert.DoesNotContain(game.Screen(), l => l.Contains("webview shown"));
    }

    [Fact]
    public void PauseAndResumeOnWebSceneLogsInAgainAndReloads()
    {
        using var game = new GameSession(Device.WithSavedUser("1010"));
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
        game.Send("pause");
        game.WaitForScreen(@"webview hidden http://game\.example/my_pages");
        game.Send("resume");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages");
        // Resume logs in again and reloads My Page: two logins and two page loads in all.
        Assert.Equal(2, Device.Requests(@"POST /api/user_login.json -> 200", 2));
        Assert.Equal(2, Device.Requests(@"GET /my_pages\?hash_code=.* -> 200", 2));
    }
}

using System.Text.RegularExpressions;
using Xunit;

// Issue 7: point purchases: the purchase dialog, a purchase that is not paid, cancel, close and the
// resend of unfinished purchases. The store stand-in never pays; only PaidPurchaseGrantsPoints
// makes it pay, by its own call, with the game running in this process.
[Collection("game")]
public class PurchaseTests : IDisposable
{
    private const string Products = @"PriceText: ¥1200";
    private const string ApiRetry = @"MessageText: サーバーとの通信に失敗したぜ。\\n再送するぜ。";

    public PurchaseTests()
    {
        GameServer.Server.Reset();
    }

    public void Dispose()
    {
        GameServer.Server.Reset();
    }

    // My Page, then its open_store link.
    private static GameSession OpenStore(string device)
    {
        var game = new GameSession(device);
        game.WaitForScreen(@"webview shown http://game\.example/my_pages\?hash_code=");
        game.Send("link uniwebview://open_store");
        return game;
    }

    // The purchase dialog once it has loaded: the products shown and the spinner gone.
    private static List<string> WaitForProducts(GameSession game)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(30);
        List<string> screen;
        while ((screen = game.WaitForScreen(Products)).Any(l => l.Contains("SpinnerText")))
        {
            Assert.True(DateTime.UtcNow < end, "the purchase dialog kept loading");
            Thread.Sleep(200);
        }
        return screen;
    }

    private static GameServer.User User(string code)
    {
        lock (GameServer.Server.Lock)
        {
            return GameServer.Server.Users[code];
        }
    }

    // A purchase left on the device as BuyIntentModel saves one.
    private static string WithUnfinishedPurchase(string userCode, Action<Model.BuyIntentModel> save)
    {
        string device = Device.WithSavedUser(userCode);
        save(new Model.BuyIntentModel());
        return device;
    }

    [Fact]
    public void OpenStoreShowsProductsOrRefusesWhenSellingIsOff()
    {
        GameServer.Server.Settings.SellingEnabled = false;
        using var game = OpenStore(Device.WithSavedUser("7001"));
        game.WaitForScreen(@"MessageText: 販売を停止しているぜ。");
        game.Send("tap OnClickClose");
        game.WaitForScreen(@"webview shown http://game\.example/my_pages");
        Assert.DoesNotContain(game.Screen(), l => l.Contains("PriceText"));

        GameServer.Server.Settings.SellingEnabled = true;
        game.Send("link uniwebview://open_store");
        var screen = WaitForProducts(game);
        Assert.Contains(screen, l => l.StartsWith("[screen] webview hidden"));
        Assert.DoesNotContain(screen, l => l.Contains("menu_mypage"));
        Assert.Contains("[screen] TitleText: money_120\n[screen] PointText: 100マネー\n[screen] PriceText: ¥120", string.Join("\n", screen));
        Assert.Equal(2, Device.Requests(@"GET /api/mst_billing_statuses.json\?hash_code=.* -> 200"));
        // Nothing was left unfinished, so nothing was sent again.
        Assert.Equal(0, Device.Requests(@"mng_charge_points"));
    }

    [Fact]
    public void UnpaidPurchaseIsCanceledAndTheDialogStaysUsable()
    {
        using var game = OpenStore(Device.WithSavedUser("7002"));
        WaitForProducts(game);
        game.Send("tap OnClickBye 0");
        game.WaitFor(@"purchaseFailedEvent: .*response: 1$");
        Assert.Equal(1, Device.Requests(@"POST /api/mng_charge_points/cancel.json -> 200", 1));
        game.WaitFor(@"next sequence: ShowDialog");
        game.WaitFor(@"queryInventorySucceededEvent\. total purchases: 0, total skus: 3");
        WaitForProducts(game);

        game.Send("tap OnClickBye 2");
        game.WaitFor(@"purchaseProduct: money_1200");
        Assert.Equal(2, Device.Requests(@"POST /api/mng_charge_points/cancel.json -> 200", 2));
        Assert.Equal(2, Device.Requests(@"POST /api/mng_charge_points/start.json -> 200"));
        Assert.Equal(new[] { "canceled", "canceled" }, User("7002").ChargeUuids.Values);
        Assert.Equal(0, User("7002").Points);
    }

    [Fact]
    public void CloseBringsBackThePage()
    {
        using var game = OpenStore(Device.WithSavedUser("7003"));
        WaitForProducts(game);
        game.Send("tap OnCrickClose");
        // The menu bar is back, and the page makes room for it again.
        var screen = game.WaitForScreen(@"webview shown http://game\.example/my_pages.*\[insets 0,0,100,0\]$");
        Assert.Contains("[screen] button ButtonPrefab(Clone) menu_mypage", screen);
        Assert.DoesNotContain(screen, l => l.Contains("PriceText"));
        Assert.Equal(2, Device.Requests(@"GET /my_pages\?hash_code=.* -> 200", 2));
    }

    [Fact]
    public void WithoutMenuBarTheDialogOpensAndCloses()
    {
        // app_menus.json fails at login, so the page has no menu bar.
        GameServer.Server.Settings.Mode = "menus403";
        using var game = new GameSession(Device.WithSavedUser("7008"));
        game.WaitForScreen(@"MessageText: メニュー情報の取得に失敗したぜ。");
        game.Send("tap OnClickClose");
        game.Send("wait 0.1");
        game.Send("link uniwebview://open_store");
        Assert.Contains(WaitForProducts(game), l => l.StartsWith("[screen] webview hidden"));
        game.Send("tap OnCrickClose");
        var screen = game.WaitForScreen(@"webview shown http://game\.example/my_pages.*\[insets 0,0,0,0\]$");
        Assert.DoesNotContain(screen, l => l.Contains("PriceText"));
    }

    [Fact]
    public void PurchaseLeftUnfinishedIsSentAgainOnTheNextStart()
    {
        // The app is closed while the cancel of an unpaid purchase is on its way.
        string device = Device.WithSavedUser("7004");
        using (var game = OpenStore(device))
        {
            WaitForProducts(game);
            GameServer.Server.Settings.DelayMs = 2000;
            game.Send("tap OnClickBye 0");
            game.WaitFor(@"next sequence: Cancel");
            Thread.Sleep(300);
        }
        GameServer.Server.Settings.DelayMs = 0;

        // The saved purchase number wins over the cancel: its purchase data is sent, which holds nothing.
        using (var game = new GameSession(device))
        {
            game.WaitForScreen(@"MessageText: 過去に購入した、未発行のマネーを発行できなかったぜ。");
            Assert.Equal(1, Device.Requests(@"POST /api/mng_charge_points/data_signature.json -> 200"));
            Assert.Equal(1, Device.Requests(@"POST /api/mng_charge_points/cancel.json"));
        }
        UnityEngine.EngineLoop.DataPath = device;
        UnityEngine.PlayerPrefs.Reload();
        Assert.False(new Model.BuyIntentModel().HasData());
    }

    [Fact]
    public void CancelLeftUnsentIsSentAgainWithoutMessage()
    {
        string device = WithUnfinishedPurchase("7005", m => m.PurchaseCancel());
        using var game = new GameSession(device);
        Assert.Equal(1, Device.Requests(@"POST /api/mng_charge_points/cancel.json -> 200", 1));
        game.WaitFor(@"next sequence: Finish");
        Assert.Equal(2, Device.Requests(@"GET /my_pages\?hash_code=.* -> 200", 2));
        Assert.DoesNotContain(game.Screen(), l => l.Contains("MessageText"));
        Assert.Equal(0, Device.Requests(@"data_signature"));
    }

    // Behind the store's purchase check: this test's own call makes the store stand-in pay, so the game
    // runs in this process (the one such run of the test run), driven as the host drives it.
    [Fact]
    public void PaidPurchaseGrantsPointsAndOneLeftUnsentIsSentOnTheNextStart()
    {
        string device = Device.WithSavedUser("7007");
        Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + GameServer.Server.Port);
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadScene");
        UniWebView webView = null;
        Device.Until(() => (webView = UnityEngine.Object.FindObjectOfType<UniWebView>()) != null && webView.IsShown && webView.url.Contains("/my_pages"));
        webView.TapLink("uniwebview://open_store");
        // reward_status and ad_status are on, ca_status off: only the first reward button shows.
        Device.Until(() => UnityEngine.Object.FindObjectsOfType<WebController.PurchaseButtonController>().Length == 3
            && UnityEngine.Object.FindObjectsOfType<WebController.RewardButtonController>().Length > 0);
        Assert.False(webView.IsShown);
        Assert.Equal(new[] { "BtnCtrlArray[0]" }, UnityEngine.Object.FindObjectsOfType<WebController.RewardButtonController>().Select(b => b.name));

        GoogleIAB.PayNextPurchaseForTest();
        UnityEngine.Object.FindObjectOfType<WebController.PurchaseButtonListController>().OnClickBye(1);
        Device.Until(() => User("7007").Points == 550 && !Billing.IABAndroidBilling.Instance.IsProcessed);
        Assert.StartsWith("charged GPA.STANDIN-", User("7007").ChargeUuids.Values.Single());
        Assert.Equal(1, Device.Requests(@"POST /api/mng_charge_points/data_signature.json -> 200"));
        Assert.False(new Model.BuyIntentModel().HasData());

        // The same product again (so the first was consumed); the app is gone before its purchase data is sent.
        GoogleIAB.PayNextPurchaseForTest();
        UnityEngine.Object.FindObjectOfType<WebController.PurchaseButtonListController>().OnClickBye(1);
        Device.Until(() => UnityEngine.PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_Purchase_Data, "") != "");

        using var game = new GameSession(device);
        game.WaitForScreen(@"MessageText: 過去に購入した、未発行のマネーを発行したぜ！");
        Assert.Equal(1100, User("7007").Points);
        Assert.Equal(2, Device.Requests(@"POST /api/mng_charge_points/data_signature.json -> 200"));
    }

    // A wrong auth_hash_code in an answer: the retry dialog, and the flow waits for it.
    [Theory]
    [InlineData("mst_billing_statuses.json", "Init")]
    [InlineData("mng_charge_points/start.json", "ButtonPush")]
    [InlineData("mng_charge_points/cancel.json", "Cancel")]
    [InlineData("mng_charge_points/data_signature.json", "APIReqBefore")]
    public void SpoiledAuthHashAsksToRetry(string path, string waitingSequence)
    {
        GameServer.Server.Settings.SpoiledAuthHash = path;
        GameSession game;
        if (path.EndsWith("data_signature.json"))
        {
            game = new GameSession(WithUnfinishedPurchase("7006", m =>
            {
                m.SetUUID("uuid-7006");
                m.SetPurchaseData("{}");
                m.SetDataSignature("signature");
            }));
        }
        else
        {
            game = OpenStore(Device.WithSavedUser("7006"));
            if (path != "mst_billing_statuses.json")
            {
                WaitForProducts(game);
                game.Send("tap OnClickBye 0");
            }
        }
        using (game)
        {
            game.WaitForScreen(ApiRetry);
            Thread.Sleep(500);
            Assert.Equal(waitingSequence, Regex.Matches(game.Output, @"next sequence: (\w+)").Last().Groups[1].Value);
            Assert.DoesNotContain("DeleteSaveData", game.Output);

            GameServer.Server.Settings.SpoiledAuthHash = null;
            game.Send("tap OnClickClose");
            Assert.Equal(2, Device.Requests(@"/api/" + Regex.Escape(path) + @"(\?.*)? -> 200", 2));
            game.WaitFor(@"next sequence: (ShowDialog|ErrFinish)");
        }
    }
}

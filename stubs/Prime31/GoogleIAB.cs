// Stand-in for the Prime31 Google in-app-billing plug-in for Android (Google Play billing v3,
// older global-namespace layout): GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo and
// Prime31.Utils, with only the members the game calls. It never talks to Google Play. Billing is
// supported, queryInventory answers the asked products with a price derived from each id, and a
// purchase is NEVER paid: purchaseProduct raises purchaseFailedEvent (response 1, user cancelled).
// Only a test's own call to GoogleIAB.PayNextPurchaseForTest() makes the next purchase succeed.
// As on the device, every answer comes as an event on a later frame, never inside the call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;

public class GooglePurchase
{
    public string orderId { get; internal set; }
    public string productId { get; internal set; }
    public string purchaseToken { get; internal set; }
    public string developerPayload { get; internal set; }
    public string originalJson { get; internal set; }
    public string signature { get; internal set; }

    public override string ToString()
    {
        return string.Format("<GooglePurchase> productId: {0}, orderId: {1}, purchaseToken: {2}, developerPayload: {3}",
            productId, orderId, purchaseToken, developerPayload);
    }
}

public class GoogleSkuInfo
{
    public string productId { get; internal set; }
    public string title { get; internal set; }
    public string price { get; internal set; }
    public long priceAmountMicros { get; internal set; }

    public override string ToString()
    {
        return string.Format("<GoogleSkuInfo> productId: {0}, title: {1}, price: {2}, priceAmountMicros: {3}",
            productId, title, price, priceAmountMicros);
    }
}

// The plug-in's event hub. Its hidden object (made on first use, kept across scenes) raises the
// queued answers in Update, on the frame after the call that queued them.
public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    private static readonly Queue<Action> pending = new Queue<Action>();
    private static GoogleIABManager instance;

    private static void Later(Action raise)
    {
        if (instance == null)
        {
            instance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
            UnityEngine.Object.DontDestroyOnLoad(instance.gameObject);
        }
        pending.Enqueue(raise);
    }

    private void Update()
    {
        // Answers queued by the handlers themselves wait for the next frame.
        for (int n = pending.Count; n > 0; n--)
        {
            pending.Dequeue()();
        }
    }

    internal static void BillingSupported()
    {
        Later(() => billingSupportedEvent?.Invoke());
    }

    internal static void InventoryAnswered(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Later(() => queryInventorySucceededEvent?.Invoke(purchases, skus));
    }

    internal static void PurchasePaid(GooglePurchase purchase)
    {
        // The game reads the purchase data and signature from the first, then waits for the second.
        Later(() => purchaseCompleteAwaitingVerificationEvent?.Invoke(purchase.originalJson, purchase.signature));
        Later(() => purchaseSucceededEvent?.Invoke(purchase));
    }

    internal static void PurchaseFailed(string error, int response)
    {
        Later(() => purchaseFailedEvent?.Invoke(error, response));
    }

    internal static void Consumed(GooglePurchase purchase)
    {
        Later(() => consumePurchaseSucceededEvent?.Invoke(purchase));
    }

    internal static void ConsumeFailed(string error)
    {
        Later(() => consumePurchaseFailedEvent?.Invoke(error));
    }
}

public static class GoogleIAB
{
    private static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
    private static bool autoVerifySignatures;
    private static bool loggingEnabled;
    private static bool payNextPurchase;
    private static int orderCount;

    // TEST ONLY: the next purchaseProduct call is paid. Nothing else (no setting, variable, file
    // or switch) turns paying on; the game itself never calls this.
    public static void PayNextPurchaseForTest()
    {
        payNextPurchase = true;
    }

    public static void init(string publicKey)
    {
        // The licence key is the game's placeholder; it is neither checked nor used.
        Log("init");
        GoogleIABManager.BillingSupported();
    }

    public static void setAutoVerifySignatures(bool shouldVerify)
    {
        autoVerifySignatures = shouldVerify;
    }

    public static void enableLogging(bool shouldEnable)
    {
        loggingEnabled = shouldEnable;
    }

    public static void unbindService()
    {
    }

    public static void queryInventory(string[] skus)
    {
        Log("queryInventory: " + string.Join(", ", skus));
        var infos = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
        {
            // The price is the last number in the id (yen), else 100 yen.
            Match number = Regex.Match(sku, @"\d{1,9}(?!.*\d)");
            long yen = number.Success && long.Parse(number.Value) > 0 ? long.Parse(number.Value) : 100;
            infos.Add(new GoogleSkuInfo { productId = sku, title = sku + " points", price = "¥" + yen, priceAmountMicros = yen * 1000000L });
        }
        GoogleIABManager.InventoryAnswered(new List<GooglePurchase>(owned), infos);
    }

    public static void purchaseProduct(string sku, string developerPayload = "")
    {
        Log("purchaseProduct: " + sku);
        if (owned.Exists(p => p.productId == sku))
        {
            GoogleIABManager.PurchaseFailed("Unable to buy item (response: 7:Item Already Owned)", 7);
            return;
        }
        if (!payNextPurchase)
        {
            GoogleIABManager.PurchaseFailed("Purchase not paid: billing stand-in (response: 1:User Canceled)", 1);
            return;
        }
        payNextPurchase = false;
        orderCount++;
        var purchase = new GooglePurchase
        {
            orderId = "GPA.STANDIN-" + orderCount.ToString("D4"),
            productId = sku,
            purchaseToken = Guid.NewGuid().ToString("N"),
            developerPayload = developerPayload ?? string.Empty
        };
        purchase.originalJson = JsonSerializer.Serialize(new Dictionary<string, string>
        {
            { "orderId", purchase.orderId },
            { "productId", purchase.productId },
            { "purchaseToken", purchase.purchaseToken },
            { "developerPayload", purchase.developerPayload }
        });
        // Not an RSA signature from Google: a digest of the data, so it is only a non-empty string.
        purchase.signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(purchase.originalJson)));
        owned.Add(purchase);
        GoogleIABManager.PurchasePaid(purchase);
    }

    public static void consumeProduct(string sku)
    {
        Log("consumeProduct: " + sku);
        GooglePurchase purchase = owned.Find(p => p.productId == sku);
        if (purchase == null)
        {
            GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
            return;
        }
        owned.Remove(purchase);
        GoogleIABManager.Consumed(purchase);
    }

    private static void Log(string message)
    {
        if (loggingEnabled)
        {
            Debug.Log("GoogleIAB (stand-in): " + message);
        }
    }
}

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            if (obj is IEnumerable items && !(obj is string))
            {
                var parts = new List<string>();
                foreach (object item in items)
                {
                    parts.Add(item == null ? "null" : item.ToString());
                }
                Debug.Log("[" + string.Join(", ", parts) + "]");
                return;
            }
            Debug.Log(obj == null ? "null" : obj.ToString());
        }
    }
}

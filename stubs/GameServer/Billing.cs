// The server stand-in's point purchases: the sale status and the products on sale, the purchase
// number (uuid) a purchase starts with, its cancel, and the purchase data that grants the points
// (API/ChargePointAPI.cs, Model/MngChargePointModel.cs check the fields and auth hashes).
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    public static partial class Server
    {
        /// <summary>The products on sale: the store's product id, the points it grants and its price in yen.</summary>
        public static readonly (string ProductId, int Point, int Price)[] ChargePoints =
        {
            ("money_120", 100, 120),
            ("money_600", 550, 600),
            ("money_1200", 1150, 1200),
        };

        // The results of cancel.json and data_signature.json (MngChargePointModel.ChargeResult; 2: the purchase went through).
        const int InvalidData = -1, Charged = 0, AlreadyCharged = 1, PurchaseInProgress = 2;

        // The auth hash of an answer, spoiled when Settings.SpoiledAuthHash names the path.
        static string AnswerHash(string path, string hash)
        {
            return Settings.SpoiledAuthHash == path ? Crypto.Sha1(hash) : hash;
        }

        // The user of a signed request: the auth hash is the values in the order the game signs them
        // (a missing field counts as empty).
        static User SignedUser(Dictionary<string, string> body, params string[] fields)
        {
            foreach (string f in fields)
            {
                body.TryAdd(f, "");
            }
            if (body.GetValueOrDefault("auth_hash_code") != Crypto.AuthHash(fields.Select(f => body[f]).ToArray())) return null;
            return UserOf(body.GetValueOrDefault("hash_code"), false);
        }

        static IResult ResultAnswer(string path, int result)
        {
            return Json(new Dictionary<string, object>
            {
                ["server_time"] = Now(),
                ["return_code"] = 0,
                ["result"] = result,
                ["auth_hash_code"] = AnswerHash(path, Crypto.Sha1(result.ToString())),
            });
        }

        static partial void MapBilling(WebApplication app)
        {
            app.MapGet("/api/mst_billing_statuses.json", (string hash_code) =>
            {
                if (UserOf(hash_code, false) == null) return Results.StatusCode(403);
                // reward_status, status, ad_status, ca_status, mt_status, at_status, az_status, pt_status
                int[] statuses = { 1, Settings.SellingEnabled ? 1 : 0, 1, 0, 0, 0, 0, 0 };
                var signed = statuses.Select(s => s.ToString()).ToList();
                foreach (var cp in ChargePoints)
                {
                    signed.Add(cp.ProductId);
                    signed.Add(cp.Point.ToString());
                }
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["reward_status"] = statuses[0],
                    ["status"] = statuses[1],
                    ["ad_status"] = statuses[2],
                    ["ca_status"] = statuses[3],
                    ["mt_status"] = statuses[4],
                    ["at_status"] = statuses[5],
                    ["az_status"] = statuses[6],
                    ["pt_status"] = statuses[7],
                    ["mst_charge_points"] = ChargePoints.Select(cp => new Dictionary<string, object> { ["product_id"] = cp.ProductId, ["point"] = cp.Point }),
                    ["auth_hash_code"] = AnswerHash("mst_billing_statuses.json", Crypto.AuthHash(signed.ToArray())),
                });
            });

            // A purchase starts: a new purchase number (uuid) for the user, while points are on sale.
            app.MapPost("/api/mng_charge_points/start.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = SignedUser(body, "hash_code", "step");
                if (user == null || body["step"] != "1") return Results.StatusCode(403);
                int status = Settings.SellingEnabled ? 1 : 0;
                string uuid = "";
                if (status == 1)
                {
                    uuid = Guid.NewGuid().ToString();
                    lock (Lock)
                    {
                        user.ChargeUuids[uuid] = "started";
                    }
                }
                return Json(new Dictionary<string, object>
                {
                    ["server_time"] = Now(),
                    ["return_code"] = 0,
                    ["status"] = status,
                    ["uuid"] = uuid,
                    ["auth_hash_code"] = AnswerHash("mng_charge_points/start.json", Crypto.AuthHash(status.ToString(), uuid)),
                });
            });

            // The purchase was not paid: its uuid is closed, unless its points were already granted.
            app.MapPost("/api/mng_charge_points/cancel.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = SignedUser(body, "hash_code", "step", "uuid");
                if (user == null || body["step"] != "4") return Results.StatusCode(403);
                int result;
                lock (Lock)
                {
                    string state = user.ChargeUuids.GetValueOrDefault(body["uuid"]);
                    if (state == null)
                    {
                        result = InvalidData;
                    }
                    else if (state.StartsWith("charged"))
                    {
                        result = PurchaseInProgress;
                    }
                    else
                    {
                        user.ChargeUuids[body["uuid"]] = "canceled";
                        result = Charged;
                    }
                }
                return ResultAnswer("mng_charge_points/cancel.json", result);
            });

            // The store's purchase data and signature of a uuid: the product's points are granted once per order.
            app.MapPost("/api/mng_charge_points/data_signature.json", async (HttpRequest req) =>
            {
                Dictionary<string, string> body = await ReadJsonBody(req);
                User user = SignedUser(body, "hash_code", "price", "step", "uuid", "iab_data", "signature");
                if (user == null || body["step"] != "2") return Results.StatusCode(403);
                string productId = null, orderId = null;
                try
                {
                    string data = Encoding.UTF8.GetString(Convert.FromBase64String(body["iab_data"].Replace('-', '+').Replace('_', '/')));
                    using (JsonDocument doc = JsonDocument.Parse(data))
                    {
                        productId = doc.RootElement.GetProperty("productId").GetString();
                        orderId = doc.RootElement.GetProperty("orderId").GetString();
                    }
                }
                catch (Exception e) when (e is FormatException || e is JsonException || e is KeyNotFoundException)
                {
                }
                var product = ChargePoints.FirstOrDefault(cp => cp.ProductId == productId);
                int result;
                lock (Lock)
                {
                    string state = user.ChargeUuids.GetValueOrDefault(body["uuid"]);
                    if (state == null || product.ProductId == null || orderId == null || body["signature"] == "" || body["price"] != product.Price.ToString())
                    {
                        result = InvalidData;
                    }
                    else if (state.StartsWith("charged") || Users.Values.Any(u => u.ChargeUuids.ContainsValue("charged " + orderId)))
                    {
                        result = AlreadyCharged;
                    }
                    else
                    {
                        user.ChargeUuids[body["uuid"]] = "charged " + orderId;
                        user.Points += product.Point;
                        result = Charged;
                        Console.WriteLine("[server] user " + user.Code + " charged " + product.Point + " points (" + orderId + ")");
                    }
                }
                return ResultAnswer("mng_charge_points/data_signature.json", result);
            });
        }
    }
}

// Working replacement of the "cashdesk" loyalty API that the Tseh85 kiosk loyalty plugin (026) calls.
// POST AuthenticateIIKO {ClientID, ClientSecret} answers the token in the response header "Token";
// the other calls carry it in the request header "Token". GET cashdesk/client/info?ClientGUID&ShopGUID
// gives the client (the GUID on the guest's card) with his Points. POST cashdesk/purchase/check and
// cashdesk/purchase/add {TypePayment, ClientType, Price, Points, IsKiosk, Products, ClientGUID,
// ShopGUID} check that the points asked are at most the points available (the balance, and no more
// than the purchase's Price), refusing with "Недостаточно баллов, доступно: N"; add books the purchase
// and debits the points. POST cashdesk/purchase/refund {ClientGUID} gives back the points of the
// client's last purchase not yet refunded. Answers {Result: 0 (ok) or an error code, ErrorMessage}.
// Seed: shop ...b001, API client "kiosk"/"secret", client ...b101 "Ivan" with 300 points.
// GET state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("brilenor")]
    public class BrilenorService : RemoteService
    {
        public const string ShopGuid = "5e2d0000-0000-4000-8000-00000000b001", ApiClientId = "kiosk", ApiClientSecret = "secret";

        public class Client
        {
            public string ClientGUID, Name, EMail; public long Phone; public int Points;
        }

        public class Purchase
        {
            public string ClientGUID; public decimal Price; public int Points; public bool Refunded;
        }

        public List<Client> Clients { get; } = new List<Client>
        {
            new Client { ClientGUID = "5e2d0000-0000-4000-8000-00000000b101", Name = "Ivan", EMail = "ivan@example.com", Phone = 79990000001, Points = 300 },
        };
        public List<Purchase> Purchases { get; } = new List<Purchase>();
        private readonly HashSet<string> _tokens = new HashSet<string>();

        private static Response Result(int result, string error = null, object data = null)
        {
            var o = data == null ? new JObject() : JObject.FromObject(data);
            o["Result"] = result;
            o["ErrorMessage"] = error;
            return Response.Json(o.ToString());
        }

        private Client Find(string guid) => Clients.FirstOrDefault(c => string.Equals(c.ClientGUID, guid, StringComparison.OrdinalIgnoreCase));

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (path == "state") return Response.Json(new { Clients, Purchases });
            if (path == "AuthenticateIIKO")
            {
                var credentials = r.Json;
                if ((string)credentials["ClientID"] != ApiClientId || (string)credentials["ClientSecret"] != ApiClientSecret)
                    return Response.Json(new { error = "Wrong client id or secret" }, 401);
                var response = Response.Json(new { });
                response.Headers["Token"] = Issue(_tokens);
                return response;
            }
            if (!r.Headers.TryGetValue("Token", out var t) || !_tokens.Contains(t)) return Response.Json(new { error = "Unauthorized" }, 401);

            if (path == "cashdesk/client/info")
            {
                r.Query.TryGetValue("ShopGUID", out var shop);
                r.Query.TryGetValue("ClientGUID", out var guid);
                if (!string.Equals(shop, ShopGuid, StringComparison.OrdinalIgnoreCase)) return Result(2, $"Магазин {shop} не найден");
                var c = Find(guid);
                return c == null ? Result(1, $"Клиент {guid} не найден")
                    : Result(0, null, new { c.Points, TypeProductList = 0, Products = new object[0], Type = 0, c.ClientGUID, c.Name, DateOfBirth = new DateTime(1990, 1, 1), c.Phone, c.EMail, Gender = 1, GreenMode = false });
            }

            if (r.Method != "POST") return Response.NotFound(r);
            var body = r.Json;
            if (!string.Equals((string)body["ShopGUID"], ShopGuid, StringComparison.OrdinalIgnoreCase)) return Result(2, $"Магазин {(string)body["ShopGUID"]} не найден");
            var client = Find((string)body["ClientGUID"]);
            if (client == null) return Result(1, $"Клиент {(string)body["ClientGUID"]} не найден");
            switch (path)
            {
                case "cashdesk/purchase/check":
                case "cashdesk/purchase/add":
                    var points = (int?)body["Points"] ?? 0;
                    var price = (decimal?)body["Price"] ?? 0;
                    var available = Math.Min(client.Points, (int)Math.Floor(price));
                    if (points < 0 || points > available) return Result(3, $"Недостаточно баллов, доступно: {Math.Max(0, available)}");
                    if (path == "cashdesk/purchase/add")
                    {
                        client.Points -= points;
                        Purchases.Add(new Purchase { ClientGUID = client.ClientGUID, Price = price, Points = points });
                    }
                    return Result(0);

                case "cashdesk/purchase/refund":
                    var purchase = Purchases.LastOrDefault(p => p.ClientGUID == client.ClientGUID && !p.Refunded);
                    if (purchase == null) return Result(4, "Нет покупки для возврата");
                    purchase.Refunded = true;
                    client.Points += purchase.Points;
                    return Result(0);
            }
            return Response.NotFound(r);
        }
    }
}

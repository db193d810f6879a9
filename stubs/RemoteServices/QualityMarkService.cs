// Working replacement of the Quality Mark loyalty server that the Quality Mark plugin (041) calls,
// relative to its Endpoint: POST token {username, password} -> {token, expires_at}; every other call
// carries the header "Token: <token>" (missing, forged or expired: 401 {message}; a token is signed,
// so it outlives a restart). Cards are kept
// by id with number and holder; a guest's QR is "<card number>.<unix seconds>" and is read by the
// plugin itself. A card's level and percent follow what the card has spent at the asset (the sum
// of "total" of the cart lines of its operations): Base 0 %, Silver 10 % from 5000, Gold 15 % from
// 20000. GET cards, GET cards/by_number/{n}, GET discount/{cardId}?asset_id=, GET levels;
// POST operations stores a closed order once per local_id and adds its total to the card's spending
// (unknown card or asset: 404/422 {message}); POST iiko_plugin records the terminal's alive ping.
// GET state (no token) shows cards, operations and pings. To take it down and bring it back, a
// test disposes its RemoteServiceHost and starts a new one on the same port with the same service;
// a run stops the program and starts it again.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("qualitymark")]
    public class QualityMarkService : RemoteService
    {
        public const string User = "qm-user", Password = "qm-pass";
        public const int Asset = 1;

        public class Card
        {
            public int Id;
            public string Number, FullName;
            public decimal Spent;
        }

        public class Level
        {
            public string Name;
            public int Percent;
            public decimal From;
        }

        public static readonly Level[] Levels =
        {
            new Level { Name = "Base", Percent = 0, From = 0 },
            new Level { Name = "Silver", Percent = 10, From = 5000 },
            new Level { Name = "Gold", Percent = 15, From = 20000 },
        };

        public Dictionary<int, Card> Cards { get; } = new[]
        {
            new Card { Id = 1001, Number = "100100", FullName = "Ivan Petrov", Spent = 6000 },
            new Card { Id = 1002, Number = "100200", FullName = "Anna Smirnova", Spent = 0 },
            new Card { Id = 1003, Number = "100300", FullName = "Oleg Sidorov", Spent = 25000 },
        }.ToDictionary(c => c.Id);

        /// <summary>Operations by local_id (the order id), as received.</summary>
        public Dictionary<string, JObject> Operations { get; } = new Dictionary<string, JObject>();
        /// <summary>The last alive ping of each cash register.</summary>
        public Dictionary<string, JObject> Alive { get; } = new Dictionary<string, JObject>();

        /// <summary>A token is "&lt;expiry unix seconds&gt;.&lt;signature&gt;", so it stays valid across a restart.</summary>
        private static string Sign(long expires) => Sha256Hex($"{User}:{expires}:qm-secret").Substring(0, 32);

        private static bool Valid(string token)
        {
            var dot = (token ?? "").IndexOf('.');
            return dot > 0 && long.TryParse(token.Substring(0, dot), out var expires)
                && token.Substring(dot + 1) == Sign(expires) && expires > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static Level LevelOf(Card card) => Levels.Last(l => card.Spent >= l.From);

        private static Response Error(string message, int status) => Response.Json(new { message }, status);

        private static JObject CardJson(Card card) =>
            new JObject { ["id"] = card.Id, ["number"] = card.Number, ["full_name"] = card.FullName, ["percent"] = LevelOf(card).Percent };

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (r.Method == "GET" && path == "state")
                return Response.Json(new { Cards = Cards.Values.Select(CardJson), Operations = Operations.Values, Alive = Alive.Values });
            if (r.Method == "POST" && path == "token")
            {
                var login = r.Json;
                if ((string)login["username"] != User || (string)login["password"] != Password)
                    return Error("Invalid username or password", 401);
                var expires = DateTimeOffset.UtcNow.AddHours(24).ToUnixTimeSeconds();
                return Response.Json(new { token = expires + "." + Sign(expires), expires_at = expires });
            }
            if (!r.Headers.TryGetValue("Token", out var given) || !Valid(given))
                return Error("Token is missing or invalid", 401);

            var parts = path.Split('/');
            if (r.Method == "GET" && path == "cards")
                return Response.Json(new JArray(Cards.Values.Select(CardJson)));
            if (r.Method == "GET" && parts.Length == 3 && parts[0] == "cards" && parts[1] == "by_number")
            {
                var card = Cards.Values.FirstOrDefault(c => c.Number == parts[2]);
                return card == null ? Error("Card not found", 404) : Response.Json(CardJson(card));
            }
            if (r.Method == "GET" && parts.Length == 2 && parts[0] == "discount")
            {
                if (!r.Query.TryGetValue("asset_id", out var asset) || asset != Asset.ToString())
                    return Error("Unknown asset", 422);
                if (!int.TryParse(parts[1], out var id) || !Cards.TryGetValue(id, out var card))
                    return Error("Card not found", 404);
                var level = LevelOf(card);
                return Response.Json(new { id = card.Id, level = level.Name, percent = level.Percent });
            }
            if (r.Method == "GET" && path == "levels")
                return Response.Json(Levels.Select(l => new { name = l.Name, percent = l.Percent, from = l.From }));
            if (r.Method == "POST" && path == "operations")
            {
                var operation = r.Json;
                if ((int?)operation["asset_id"] != Asset)
                    return Error("Unknown asset", 422);
                if (!Cards.TryGetValue((int?)operation["card_id"] ?? 0, out var card))
                    return Error("Card not found", 404);
                var localId = (string)operation["local_id"];
                if (string.IsNullOrEmpty(localId) || operation["order"]?["cart"] is not JArray cart)
                    return Error("local_id and order.cart are required", 422);
                if (!Operations.ContainsKey(localId))
                {
                    Operations[localId] = operation;
                    card.Spent += cart.Sum(line => (decimal?)line["total"] ?? 0);
                }
                return Response.Json(new { status = "ok" });
            }
            if (r.Method == "POST" && path == "iiko_plugin")
            {
                var ping = r.Json;
                ping["received_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Alive[(string)ping["cashRegisterName"] ?? ""] = ping;
                return Response.Json(new { status = "ok" });
            }
            return Error("Not found", 404);
        }
    }
}

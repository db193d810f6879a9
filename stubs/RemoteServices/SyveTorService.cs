// Working replacement of the SyveTor "CloudValidator" loyalty API that the SyveTor plugin (027)
// calls: POST CloudValidator/{method}/{version}, JSON. one-time-salt {establishmentId} issues a salt
// (used once); every other call must carry headers SaltId and AuthorizationToken = lower-case hex
// SHA-256 of PrivateKey + salt, else 401. qr-code {qrCode, orderId, total, order} checks a guest's QR
// code in for the order: a known code answers accepted with its customer, and for an order total of
// GiftThreshold or more the customer's gift (a menu item with a "percent" discount); an unknown code
// answers accepted=false with a message. order-closed {orderId, orderTotal} of a checked-in order
// earns RewardPercent of the total in points (once per order); refund {orderId} takes them back.
// Unknown establishments, orders not checked in, and repeats answer accepted=false with errorCode.
// GET .../state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("syvetor")]
    public class SyveTorService : RemoteService
    {
        public const string PrivateKey = "syvetor-test-key";
        public const int EstablishmentId = 101, GiftThreshold = 300, RewardPercent = 5;

        public class Customer
        {
            public int SyveTorId, Balance;
            public string Name, Email, GiftItemId;
            public decimal GiftPercent;
        }

        public class Checkin
        {
            public string OrderId, QrCode;
            public int Reward = -1;
            public bool Refunded;
        }

        /// <summary>QR codes of the guests: "SYVE-ANNA" gets Water (number 4) at 50% off; "SYVE-BORIS" only checks in.</summary>
        public Dictionary<string, Customer> Customers { get; } = new Dictionary<string, Customer>
        {
            ["SYVE-ANNA"] = new Customer { SyveTorId = 9932675, Name = "Anna", Email = "anna@example.org", GiftItemId = "4", GiftPercent = 50 },
            ["SYVE-BORIS"] = new Customer { SyveTorId = 9932676, Name = "Boris" },
        };

        public Dictionary<string, Checkin> Orders { get; } = new Dictionary<string, Checkin>();
        private readonly Dictionary<int, string> _salts = new Dictionary<int, string>();
        private int _nextSalt;

        public override Response Handle(Request r)
        {
            var parts = r.Path.Trim('/').Split('/');
            if (r.Method == "GET" && parts.Last() == "state") return Response.Json(new { customers = Customers, orders = Orders.Values });
            if (parts.Length < 3 || parts[0] != "CloudValidator") return Response.NotFound(r);
            var body = r.Json;
            if ((int?)body["establishmentId"] is int e && e != EstablishmentId)
                return Response.Json(new { accepted = false, errorCode = 403, errorText = $"Unknown establishment {e}" });
            var method = parts[1];
            if (method == "one-time-salt")
            {
                var salt = Guid.NewGuid().ToString("N");
                _salts[++_nextSalt] = salt;
                return Response.Json(new { saltId = _nextSalt, salt });
            }
            if (!Authorized(r)) return Response.Json(new { accepted = false, errorCode = 401, errorText = "Invalid salt or authorization token" }, 401);
            var orderId = (string)body["orderId"];
            Orders.TryGetValue(orderId ?? "", out var checkin);
            switch (method)
            {
                case "qr-code":
                    if (!Customers.TryGetValue((string)body["qrCode"] ?? "", out var customer))
                        return Response.Json(new { accepted = false, menuItems = new object[0], discounts = new object[0], messages = new[] { new { type = "error", code = 404, text = "The QR code is not known." } } });
                    Orders[orderId] = new Checkin { OrderId = orderId, QrCode = (string)body["qrCode"] };
                    var gifts = customer.GiftItemId != null && ((decimal?)body["total"] ?? 0) >= GiftThreshold
                        ? new[] { new { itemId = customer.GiftItemId, title = "gift", price = 0m, quantity = 1, discounts = new[] { new { discountId = "gift-" + customer.GiftItemId, type = "percent", value = customer.GiftPercent } } } }
                        : new object[0];
                    return Response.Json(new
                    {
                        accepted = true, menuItems = gifts, discounts = new object[0],
                        messages = new[] { new { type = "info", code = 201, text = $"Welcome, {customer.Name}: {customer.Balance} points." } },
                        customer = new { syveTorId = customer.SyveTorId, customerName = customer.Name, customerEmail = customer.Email },
                        payment = (object)null, hasEverRewardedPoints = customer.Balance > 0, maxPointsPercent = (decimal?)null,
                    });
                case "order-closed":
                    if (checkin == null) return Response.Json(new { accepted = false, errorCode = 404, errorText = $"Order {orderId} was not checked in" });
                    if (checkin.Reward >= 0) return Response.Json(new { accepted = false, errorCode = 409, errorText = $"Order {orderId} is already closed" });
                    checkin.Reward = (int)Math.Floor(((decimal?)body["orderTotal"] ?? 0) * RewardPercent / 100);
                    Customers[checkin.QrCode].Balance += checkin.Reward;
                    return Response.Json(new { accepted = true, pointsReward = checkin.Reward, pointsSpent = 0, errorCode = 0, errorText = (string)null });
                case "refund":
                    if (checkin == null || checkin.Reward < 0 || checkin.Refunded)
                        return Response.Json(new { accepted = false, errorCode = 404, errorText = $"Order {orderId} has no closed, unrefunded check-in" });
                    checkin.Refunded = true;
                    Customers[checkin.QrCode].Balance -= checkin.Reward;
                    return Response.Json(new { accepted = true, errorCode = 0, errorText = (string)null });
            }
            return Response.NotFound(r);
        }

        /// <summary>The salt named by SaltId is used up; the token must be SHA-256(PrivateKey + salt).</summary>
        private bool Authorized(Request r)
        {
            if (!r.Headers.TryGetValue("SaltId", out var id) || !int.TryParse(id, out var saltId) || !_salts.TryGetValue(saltId, out var salt)) return false;
            _salts.Remove(saltId);
            return r.Headers.TryGetValue("AuthorizationToken", out var token) && token == Sha256Hex(PrivateKey + salt);
        }
    }
}

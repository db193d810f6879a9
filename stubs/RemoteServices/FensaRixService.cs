// Working replacement of the FensaRix loyalty API that the FensaRix plugin (014) calls:
// POST <base><Method>/<token> with a JSON body. Tokens are per order type of the front (Tokens; an
// unknown token answers Status 3). Guests are kept by phone with an int client id and a bonus balance;
// one is there from the start (79990000001, 500 bonuses); an unknown phone answers Status 2 "Карта не
// найдена". GetDiscount lets bonuses pay up to half the order, never more than the balance; CloseOrder
// writes off BonusWriteOff (refused above that limit) and credits 5 % of what is paid otherwise;
// ReturnOrder reverses a purchase once. RegistrationPlugin and UpdateProductsAndCategories are recorded.
// Answers carry Status (0 error, 1 success, 2 unknown error, 3 token not found) and ErrorMessage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("fensarix")]
    public class FensaRixService : RemoteService
    {
        public const decimal WriteOffShare = 0.5m, AccrualShare = 0.05m;

        /// <summary>Tokens the service knows: the common and the delivery token.</summary>
        public HashSet<string> Tokens { get; } = new HashSet<string> { "fensarix-common", "fensarix-delivery" };

        public class Guest
        {
            public int ClientId;
            public string Phone, Lastname, Firstname, MiddleName;
            public decimal Balance;
        }

        public class Purchase
        {
            public string OrderId, Phone, Token;
            public decimal Sum, WrittenOff, Accrued;
            public bool Returned;
        }

        public Dictionary<string, Guest> Guests { get; } = new Dictionary<string, Guest>
        {
            ["79990000001"] = new Guest { ClientId = 1001, Phone = "79990000001", Lastname = "Petrov", Firstname = "Ivan", Balance = 500 },
        };
        public Dictionary<string, Purchase> Purchases { get; } = new Dictionary<string, Purchase>();
        public List<JObject> Registrations { get; } = new List<JObject>();
        public List<JObject> ProductUploads { get; } = new List<JObject>();

        private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
        private static Response Ok(object value)
        {
            var answer = JObject.FromObject(value);
            answer["Status"] = 1;
            return Response.Json(answer);
        }
        private static Response Refuse(int status, string message) => Response.Json(new { Status = status, ErrorMessage = message });

        private Guest ByClientId(JObject body) => Guests.Values.FirstOrDefault(g => g.ClientId == (int?)body["ClientId"]);

        private static decimal Available(Guest guest, decimal total) => Math.Max(0, Math.Min(guest.Balance, Math.Floor(total * WriteOffShare)));

        public override Response Handle(Request r)
        {
            var parts = r.Path.Trim('/').Split('/');
            if (r.Method == "GET" && parts.Last() == "state") return Response.Json(new { Guests = Guests.Values, Purchases = Purchases.Values, Registrations, ProductUploads });
            if (r.Method != "POST") return Response.NotFound(r);
            // <Method>/<token>; an order type without a token sends "<Method>/".
            var method = r.Path.EndsWith("/") ? parts.Last() : parts[parts.Length - 2];
            var token = r.Path.EndsWith("/") ? "" : parts.Last();
            if (!Tokens.Contains(token)) return Refuse(3, "Token not found");
            var body = r.Json;
            Guest guest;
            switch (method)
            {
                case "RegistrationPlugin":
                    Registrations.Add(body);
                    return Ok(new { });
                case "UpdateProductsAndCategories":
                    ProductUploads.Add(body);
                    return Ok(new { });
                case "GuestInfo":
                    if (!Guests.TryGetValue(Phone((string)body["Phone"]), out guest)) return Refuse(2, "Карта не найдена");
                    return Ok(new { guest.Lastname, guest.Firstname, guest.MiddleName, guest.Phone, guest.ClientId, BonusBalance = (int)guest.Balance });
                case "GetDiscount":
                    guest = ByClientId(body);
                    if (guest == null) return Refuse(0, "Client not found");
                    return Ok(new { BonusBalance = Money(guest.Balance), MaxBonus = Money(Available(guest, (decimal)body["OrderSumWithDiscount"])) });
                case "CloseOrder":
                    guest = ByClientId(body);
                    if (guest == null) return Refuse(0, "Client not found");
                    var orderId = (string)body["OrderId"];
                    if (Purchases.TryGetValue(orderId, out var existing) && !existing.Returned) return Refuse(0, $"Order {orderId} is already closed");
                    var writeOff = (decimal)body["BonusWriteOff"];
                    var paid = (decimal)body["OrderSumWithDiscount"];
                    var limit = Available(guest, paid + writeOff);
                    if (writeOff < 0 || writeOff > limit) return Refuse(0, $"Write-off {writeOff} exceeds the available {limit}");
                    var purchase = new Purchase { OrderId = orderId, Phone = guest.Phone, Token = token, Sum = paid, WrittenOff = writeOff, Accrued = Math.Floor(paid * AccrualShare) };
                    guest.Balance += purchase.Accrued - writeOff;
                    Purchases[orderId] = purchase;
                    return Ok(new { BonusAdd = purchase.Accrued, BonusBalance = guest.Balance, DepositeAdd = 0, DepositeBalance = 0 });
                case "ReturnOrder":
                    if (!Purchases.TryGetValue((string)body["OrderId"] ?? "", out purchase)) return Refuse(0, "Order not found");
                    if (purchase.Returned) return Refuse(0, "Order already returned");
                    purchase.Returned = true;
                    Guests[purchase.Phone].Balance += purchase.WrittenOff - purchase.Accrued;
                    return Ok(new { });
            }
            return Response.NotFound(r);
        }
    }
}

// Working replacement of the PremiumBonus loyalty API that the PremiumBonus kiosk plugin (044) calls:
// POST <base>/<method> with a JSON body and the header "Authorization: <token>" (another token: 401).
// Buyers are kept by phone (digits) with a bonus balance; one is there from the start (79990000001,
// 500 bonuses) and one blocked (79990000002). send-register-code "sends" a 4-digit SMS code (kept in
// Codes and printed), verify-confirmation-code checks it, buyer-register registers a phone whose
// code was verified. write-off-request lets bonuses pay up to half the order, never more than the
// balance; purchase writes off write_off_bonus (refused above that limit) and credits 5 % of what is
// paid otherwise; cancel-purchase reverses a purchase, named by the purchase_id it issued, once.
// Answers carry "success"; a refusal is {success:false, error_description}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    /// <summary>
    /// Keeps buyers, confirmation codes and purchases only in this object's memory, starting from
    /// two fixed buyers, unlike the real PremiumBonus service, which keeps them on its own side;
    /// nothing here lasts beyond the process.
    /// </summary>
    [Service("premiumbonus")]
    public class PremiumBonusService : RemoteService
    {
        public const string Token = "premiumbonus-token";
        public const decimal WriteOffShare = 0.5m, AccrualShare = 0.05m;

        public class Buyer
        {
            public string Phone, Name, Surname, MiddleName, CardNumber;
            public decimal Balance;
            public bool Blocked;
        }

        public class Purchase
        {
            public string Id, ExternalId, Phone;
            public decimal Amount, WrittenOff, Accrued;
            public bool Cancelled;
        }

        public Dictionary<string, Buyer> Buyers { get; } = new Dictionary<string, Buyer>
        {
            ["79990000001"] = new Buyer { Phone = "79990000001", Surname = "Petrov", Name = "Ivan", Balance = 500 },
            ["79990000002"] = new Buyer { Phone = "79990000002", Name = "Blocked", Balance = 100, Blocked = true },
        };
        public Dictionary<string, string> Codes { get; } = new Dictionary<string, string>();
        public HashSet<string> Verified { get; } = new HashSet<string>();
        public Dictionary<string, Purchase> Purchases { get; } = new Dictionary<string, Purchase>();
        private readonly Random _random = new Random();
        private int _next;

        private static Response Ok(object value)
        {
            var answer = JObject.FromObject(value);
            answer["success"] = true;
            return Response.Json(answer);
        }
        private static Response Refuse(string description) => Response.Json(new { success = false, logger = "premiumbonus", error_description = description });

        private Buyer Find(string identificator)
        {
            var digits = Phone(identificator);
            return Buyers.TryGetValue(digits, out var buyer) ? buyer : Buyers.Values.FirstOrDefault(b => b.CardNumber != null && b.CardNumber == identificator);
        }

        /// <summary>The order's sum as sent (lines less the order's discounts).</summary>
        private static decimal Total(JObject body) =>
            (body["items"] as JArray ?? new JArray()).Sum(i => (decimal?)i["amount"] ?? 0) - ((decimal?)body["discount"] ?? 0);

        private static decimal Available(Buyer buyer, decimal total) => Math.Max(0, Math.Min(buyer.Balance, Math.Floor(total * WriteOffShare)));

        public override Response Handle(Request r)
        {
            var method = r.Path.Trim('/').Split('/').Last();
            if (r.Method == "GET" && method == "state") return Response.Json(new { Buyers = Buyers.Values, Purchases = Purchases.Values, Codes });
            if (!r.Headers.TryGetValue("Authorization", out var token) || token != Token)
                return Response.Json(new { success = false, logger = "auth", error_description = "Invalid token" }, 401);
            if (r.Method != "POST") return Response.NotFound(r);
            var body = r.Json;
            var phone = Phone((string)body["phone"]);
            Buyer buyer;
            switch (method)
            {
                case "buyer-info":
                    buyer = Find((string)body["identificator"]);
                    if (buyer == null) return Ok(new { is_registered = false });
                    return Ok(new { is_registered = true, blocked = buyer.Blocked, phone = buyer.Phone, surname = buyer.Surname, name = buyer.Name, middle_name = buyer.MiddleName, balance = buyer.Balance });
                case "send-register-code":
                    if (phone.Length != 11) return Refuse("Invalid phone");
                    Codes[phone] = _random.Next(1000, 10000).ToString();
                    Verified.Remove(phone);
                    Console.WriteLine($"PremiumBonus: SMS to {phone}: code {Codes[phone]}");
                    return Ok(new { });
                case "verify-confirmation-code":
                    if (!Codes.TryGetValue(phone, out var code) || code != (string)body["code"]) return Refuse("Wrong code");
                    Codes.Remove(phone);
                    Verified.Add(phone);
                    return Ok(new { });
                case "buyer-register":
                    if (Buyers.TryGetValue(phone, out buyer)) return Ok(new { is_registered = true, phone });
                    if (!Verified.Remove(phone)) return Ok(new { is_registered = false, phone });
                    Buyers[phone] = new Buyer { Phone = phone, Name = (string)body["name"], CardNumber = (string)body["card_number"] };
                    return Ok(new { is_registered = true, phone });
                case "write-off-request":
                    buyer = Find(phone);
                    if (buyer == null || buyer.Blocked) return Refuse("Buyer not found");
                    var total = Total(body);
                    return Ok(new { balance = buyer.Balance, write_off_available = Available(buyer, total), total_discount_external = (decimal?)body["discount"] ?? 0, total_discount_premiumbonus = 0, items = body["items"], print_on_precheck = "" });
                case "purchase":
                    buyer = Find(phone);
                    if (buyer == null || buyer.Blocked) return Refuse("Buyer not found");
                    total = Total(body);
                    var writeOff = (decimal?)body["write_off_bonus"] ?? 0;
                    if (writeOff < 0 || writeOff > Available(buyer, total)) return Refuse($"Write-off {writeOff} exceeds the available {Available(buyer, total)}");
                    var purchase = new Purchase
                    {
                        Id = $"pb-{++_next:D6}", ExternalId = (string)body["external_purchase_id"], Phone = buyer.Phone,
                        Amount = total, WrittenOff = writeOff, Accrued = Math.Floor((total - writeOff) * AccrualShare),
                    };
                    buyer.Balance += purchase.Accrued - writeOff;
                    Purchases[purchase.Id] = purchase;
                    return Ok(new
                    {
                        purchase_id = purchase.Id, external_purchase_id = purchase.ExternalId, purchase_amount = total, payment_amount = total - writeOff,
                        total_write_off_bonus = writeOff, total_write_on_bonus = purchase.Accrued, balance = buyer.Balance, purchase_status = "approved",
                    });
                case "cancel-purchase":
                    if (!Purchases.TryGetValue((string)body["purchase_id"] ?? "", out purchase))
                        return Refuse("Purchase not found");
                    if (purchase.Cancelled) return Refuse("Purchase already cancelled");
                    purchase.Cancelled = true;
                    Buyers[purchase.Phone].Balance += purchase.WrittenOff - purchase.Accrued;
                    return Ok(new { });
            }
            return Response.NotFound(r);
        }
    }
}

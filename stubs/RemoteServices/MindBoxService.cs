// Working replacement of the MindBox loyalty "sync" API that the MindBox kiosk plugin (030) calls:
// POST <base>sync?endpointId=<id>&operation=<name>[&transactionId=<guid>] with a JSON body and the
// header "Authorization: Mindbox secretKey="mindbox-key"" (another key: 401). The operation names are
// the ones configured for the project (030's App.config). Customers are kept by phone (digits) with a
// card number and a "Main" bonus balance: 79990000001 (Ivan Petrov, card 1000001, 500 bonuses) and
// 79990000003 (Olga, card 1000003, bonus spending blocked). Carts are priced from their lines:
// base price x quantity less the promotions the cashier applied, less the promo code's discount
// (SALE10: 10 %, MINUS50: 50 off the cart, spread over the lines), less the bonuses spent — at most
// half of the rest and never more than the balance. A created order (kept by its external id, once
// per transactionId) writes the bonuses off and credits 5 % of what is paid otherwise; a status
// change to "iikoReturn" gives them back once. Answers: {status:"Success", ...} or
// {status:"ValidationError", errorMessage}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    /// <summary>
    /// Keeps customers, promo codes and orders only in this object's memory, starting from two
    /// fixed customers and two fixed codes, unlike the real MindBox service, which keeps them per
    /// project on its own side; nothing here lasts beyond the process.
    /// </summary>
    [Service("mindbox")]
    public class MindBoxService : RemoteService
    {
        public const string Key = "Mindbox secretKey=\"mindbox-key\"";
        public const decimal SpendShare = 0.5m, AccrualShare = 0.05m;

        public class Customer
        {
            public int Id;
            public string Phone, Card, FirstName, LastName;
            public decimal Balance;
            public bool SpendingBlocked;
        }

        public class Order
        {
            public string ExternalId, TransactionId, Phone, Status = "Created";
            public decimal Total, Spent, Accrued;
        }

        public Dictionary<string, Customer> Customers { get; } = new Dictionary<string, Customer>
        {
            ["79990000001"] = new Customer { Id = 1001, Phone = "79990000001", Card = "1000001", FirstName = "Ivan", LastName = "Petrov", Balance = 500 },
            ["79990000003"] = new Customer { Id = 1003, Phone = "79990000003", Card = "1000003", FirstName = "Olga", Balance = 200, SpendingBlocked = true },
        };
        /// <summary>Promo codes: a share of the cart (below 1) or a sum off it.</summary>
        public Dictionary<string, decimal> PromoCodes { get; } = new Dictionary<string, decimal> { ["SALE10"] = 0.10m, ["MINUS50"] = 50m };
        public List<Order> Orders { get; } = new List<Order>();

        private static Response Error(string message) => Response.Json(new { status = "ValidationError", errorMessage = message });

        private Customer Find(JToken customer)
        {
            if (customer == null) return null;
            var phone = Phone((string)customer["mobilePhone"]);
            if (phone.Length > 0) return Customers.TryGetValue(phone, out var c) ? c : null;
            var card = (customer["discountCard"]?["ids"] as JObject)?.Properties().FirstOrDefault()?.Value?.ToString();
            return Customers.Values.FirstOrDefault(c => card != null && c.Card == card);
        }

        private static JObject Balance(Customer c) => new JObject
        {
            ["systemName"] = "Main", ["balanceType"] = new JObject { ["ids"] = new JObject { ["systemName"] = "Main" }, ["name"] = "Bonuses" },
            ["total"] = c.Balance, ["available"] = c.Balance, ["blocked"] = 0m,
        };

        private static JObject CustomerJson(Customer c) => new JObject
        {
            ["processingStatus"] = "Found", ["ids"] = new JObject { ["mindboxId"] = c.Id.ToString() },
            ["mobilePhone"] = c.Phone, ["firstName"] = c.FirstName, ["lastName"] = c.LastName,
        };

        /// <summary>Prices the cart; returns the order answer, the bonuses spent and the money to pay.</summary>
        private (JObject order, decimal spent, decimal total) Price(JObject order, Customer customer)
        {
            var lines = (order["lines"] as JArray ?? new JArray()).Cast<JObject>().ToList();
            var code = (order["coupons"] as JArray)?.FirstOrDefault()?["ids"]?.Values().FirstOrDefault()?.ToString();
            var prices = lines.Select(l => (decimal)l["basePricePerItem"] * (decimal)l["quantity"]
                                           - (l["requestedPromotions"] as JArray ?? new JArray()).Sum(p => (decimal?)p["amount"] ?? 0)).ToList();
            var sum = prices.Sum();
            var applied = lines.Select(l => new JArray(l["requestedPromotions"] is JArray requested
                ? requested.Select(p => new JObject { ["type"] = "discount", ["amount"] = p["amount"], ["promotion"] = new JObject { ["ids"] = p["promotion"]?["ids"], ["type"] = "external" } })
                : Enumerable.Empty<JObject>())).ToList();
            JArray coupons = null;
            if (!string.IsNullOrEmpty(code))
            {
                var known = PromoCodes.TryGetValue(code, out var value);
                coupons = new JArray(new JObject { ["ids"] = new JObject { ["code"] = code }, ["status"] = known ? "CanBeUsed" : "NotFound" });
                if (known && sum > 0)
                {
                    var off = Math.Min(sum, value < 1 ? Math.Round(sum * value, 2) : value);
                    Spread(off, prices, applied, "discount", new JObject { ["ids"] = new JObject { ["externalId"] = code }, ["type"] = "internal" });
                    sum -= off;
                }
            }
            var available = customer == null ? 0 : Math.Min(customer.Balance, Math.Floor(sum * SpendShare));
            var requestedBonus = (order["bonusPoints"] as JArray)?.Sum(b => (decimal?)b["amount"] ?? 0) ?? 0;
            var spent = Math.Min(requestedBonus, available);
            Spread(spent, prices, applied, "spentBonusPoints", null);
            var answer = new JObject
            {
                ["processingStatus"] = customer != null && customer.SpendingBlocked && requestedBonus > 0 ? "NotAllowed" : "Calculated",
                ["totalPrice"] = prices.Sum(),
                ["lines"] = new JArray(lines.Select((l, i) => new JObject
                {
                    ["lineNumber"] = l["lineNumber"], ["product"] = l["product"], ["basePricePerItem"] = l["basePricePerItem"], ["quantity"] = l["quantity"],
                    ["discountedPriceOfLine"] = prices[i], ["appliedPromotions"] = applied[i],
                })),
            };
            if (customer != null && customer.SpendingBlocked && requestedBonus > 0) answer["statusDescription"] = "Bonus spending is blocked for the customer";
            if (coupons != null) answer["coupons"] = coupons;
            if (customer != null)
                answer["bonusPointsInfoPerBalanceType"] = new JArray(new JObject
                {
                    ["balanceType"] = new JObject { ["ids"] = new JObject { ["systemName"] = "Main" } },
                    ["availableAmountForCurrentOrder"] = available, ["spentAmountForCurrentOrder"] = spent,
                });
            return (answer, spent, prices.Sum());
        }

        /// <summary>Takes an amount off the lines in proportion to their prices (the last line takes the rest).</summary>
        private static void Spread(decimal amount, List<decimal> prices, List<JArray> applied, string type, JObject promotion)
        {
            var sum = prices.Sum();
            if (amount <= 0 || sum <= 0) return;
            var left = amount;
            for (var i = 0; i < prices.Count && left > 0; i++)
            {
                var part = i == prices.Count - 1 ? left : Math.Min(left, Math.Round(amount * prices[i] / sum, 2));
                if (part <= 0) continue;
                prices[i] -= part;
                left -= part;
                var promo = new JObject { ["type"] = type, ["amount"] = part };
                if (promotion != null) promo["promotion"] = promotion.DeepClone();
                applied[i].Add(promo);
            }
        }

        public override Response Handle(Request r)
        {
            if (r.Method == "GET" && r.Path.Trim('/') == "state") return Response.Json(new { Customers = Customers.Values, Orders });
            if (!r.Headers.TryGetValue("Authorization", out var key) || key != Key) return Response.Json(new { status = "ProtocolError", errorMessage = "Invalid secret key" }, 401);
            if (r.Method != "POST" || r.Path.Trim('/') != "sync" || !r.Query.ContainsKey("endpointId")) return Response.NotFound(r);
            r.Query.TryGetValue("operation", out var operation);
            var body = r.Json;
            var customer = Find(body["customer"]);
            var order = body["order"] as JObject ?? new JObject();
            switch (operation)
            {
                case "Kiosk.CheckCustomer":
                    return customer == null ? Error("Customer not found") : Response.Json(new JObject { ["status"] = "Success", ["customer"] = new JObject { ["processingStatus"] = "Found" } });
                case "Kiosk.GetCustomerInfo":
                    if (customer == null) return Error("Customer not found");
                    return Response.Json(new JObject { ["status"] = "Success", ["customer"] = CustomerJson(customer), ["balances"] = new JArray(Balance(customer)) });
                case "Kiosk.CalculateAuthorizedCart":
                case "Kiosk.CalculateAnonymousCart":
                    if (operation == "Kiosk.CalculateAuthorizedCart" && customer == null) return Error("Customer not found");
                    if (operation == "Kiosk.CalculateAnonymousCart") customer = null;
                    var priced = Price(order, customer);
                    var answer = new JObject { ["status"] = "Success", ["order"] = priced.order };
                    if (customer != null) { answer["customer"] = CustomerJson(customer); answer["balances"] = new JArray(Balance(customer)); }
                    return Response.Json(answer);
                case "Kiosk.CreateAuthorizedOrder":
                case "Kiosk.CreateAnonymousOrder":
                    if (operation == "Kiosk.CreateAuthorizedOrder" && customer == null) return Error("Customer not found");
                    if (operation == "Kiosk.CreateAnonymousOrder") customer = null;
                    r.Query.TryGetValue("transactionId", out var transaction);
                    var externalId = order["ids"]?.Values().FirstOrDefault()?.ToString();
                    if (string.IsNullOrEmpty(transaction) || string.IsNullOrEmpty(externalId)) return Error("transactionId and order ids are required");
                    var created = Price(order, customer);
                    if (created.order["processingStatus"].ToString() != "Calculated") return Error(created.order["statusDescription"].ToString());
                    if (!Orders.Any(o => o.TransactionId == transaction))
                    {
                        var stored = new Order { ExternalId = externalId, TransactionId = transaction, Phone = customer?.Phone, Total = created.total, Spent = created.spent };
                        if (customer != null)
                        {
                            stored.Accrued = Math.Round(created.total * AccrualShare, 2);
                            customer.Balance += stored.Accrued - stored.Spent;
                        }
                        Orders.Add(stored);
                    }
                    created.order["processingStatus"] = "Created";
                    created.order["ids"] = new JObject { ["externalIdFenvoDex"] = externalId };
                    return Response.Json(new JObject { ["status"] = "Success", ["order"] = created.order });
                case "Kiosk.ChangeOrderStatus":
                    var id = order["ids"]?.Values().FirstOrDefault()?.ToString();
                    var found = Orders.Where(o => o.ExternalId == id).ToList();
                    if (found.Count == 0) return Error($"Order {id} not found");
                    foreach (var o in found.Where(o => o.Status != (string)body["orderLinesStatus"]))
                    {
                        o.Status = (string)body["orderLinesStatus"];
                        if (o.Phone != null) Customers[o.Phone].Balance += o.Spent - o.Accrued;
                    }
                    return Response.Json(new JObject { ["status"] = "Success", ["order"] = new JObject { ["ids"] = new JObject { ["externalIdFenvoDex"] = id }, ["processingStatus"] = "Changed" } });
                default:
                    return Response.Json(new { status = "ProtocolError", errorMessage = $"Unknown operation {operation}" }, 400);
            }
        }
    }
}

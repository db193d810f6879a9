// Working replacement of the online-ordering and loyalty service that the Sydafen (012) and Food-x (039)
// plugins call; both speak this one protocol. Every call carries the API token as the raw Authorization
// header (401 without it). Loyalty (v1): cards of the types BONUS, DISCOUNT, BONUS_DISCOUNT and CHOP with a
// holder (client id, phone, fio), a bonus balance, a cashback percent and a discount percent.
// POST v1/client_phone?card_num= {card_number} gives {client_id, phone}; v1/client {phone} the holder's
// cards; v1/card {card_number} the card. POST v1/{bonus|bonus_discount|discount}/calc {card_number, sum,
// products} prices the order: discount_sum = sum × discount percent (DISCOUNT, BONUS_DISCOUNT), total_sum =
// sum − discount, max_bonuses_to_spent = the balance, at most MaxBonusSharePercent of the total (bonus
// cards). POST v1/{...}/pay {card_number, sum, bonuses_use} debits the bonuses used (refusing more than the
// balance) and accrues the cashback percent of the sum paid in money. Orders (v2), kept per token: POST
// v2/orders {token, order} stores the order (matched by idServer, else by id; a new one gets the next
// idServer) and answers what is stored; v2/orders/list {token} gives them all; v2/orders/update {token}
// gives the next queued service-side change (the stored order changes when the till sends it back), or an
// order with the all-zero id when none is queued.
// Service-side new orders (id not a Guid) and changes of stored orders (edits, status CANCELED) are
// added by a test (AddNewOrder, QueueChange) or, in runs, by POST test/orders and test/orders/update
// ({token, order}). Menu uploads (v2/integrations/iiko/add/products) and stop-list changes
// (v2/integrations/iiko/allowed/product) are recorded. GET state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("sydafen")]
    public class SydafenService : RemoteService
    {
        public const string Token = "sydafen-token";
        public const decimal MaxBonusSharePercent = 50;

        public class Card
        {
            public int Id, ClientId; public string Number, Type, Phone, Fio, Birthday = "1990-01-01";
            public decimal Bonuses; public int BonusPercent, DiscountPercent, ChopElements, ChopToComplete;
            public List<JObject> Payments = new List<JObject>();
        }

        public List<Card> Cards { get; } = new List<Card>
        {
            new Card { Id = 1, ClientId = 11, Number = "1001", Type = "BONUS", Phone = "79990000001", Fio = "Ivan Petrov", Bonuses = 500, BonusPercent = 5 },
            new Card { Id = 2, ClientId = 12, Number = "2002", Type = "DISCOUNT", Phone = "79990000002", Fio = "Olga Sidorova", DiscountPercent = 10 },
            new Card { Id = 3, ClientId = 13, Number = "3003", Type = "BONUS_DISCOUNT", Phone = "79990000003", Fio = "Petr Ivanov", Bonuses = 300, BonusPercent = 5, DiscountPercent = 5 },
            new Card { Id = 4, ClientId = 14, Number = "4004", Type = "CHOP", Phone = "79990000004", Fio = "Anna Smirnova", ChopElements = 3, ChopToComplete = 6 },
        };

        /// <summary>Orders stored per token, and the changes queued for v2/orders/update.</summary>
        public Dictionary<string, List<JObject>> Orders { get; } = new Dictionary<string, List<JObject>>();
        public Dictionary<string, Queue<JObject>> Changes { get; } = new Dictionary<string, Queue<JObject>>();
        /// <summary>The last menu upload, and every stop-list entry sent (in order).</summary>
        public JArray Menu { get; private set; } = new JArray();
        public List<JObject> StopList { get; } = new List<JObject>();
        private int _nextIdServer = 100;

        public Card ByNumber(string number) => Cards.FirstOrDefault(c => c.Number == number && !string.IsNullOrEmpty(number));
        private List<JObject> OrdersOf(string token) => Orders.TryGetValue(token ?? "", out var l) ? l : Orders[token ?? ""] = new List<JObject>();
        private Queue<JObject> ChangesOf(string token) => Changes.TryGetValue(token ?? "", out var q) ? q : Changes[token ?? ""] = new Queue<JObject>();
        private static Response Error(int status, string message) => Response.Json(new { error = message }, status);

        private static object CardJson(Card c) => new
        {
            card_id = c.Id.ToString(), number = c.Number, type = c.Type, register_date = "2024-01-01",
            user = new { birthday = c.Birthday, fio = c.Fio },
            loyalty = new
            {
                current_loyalty_name = c.Type, current_loyalty_level = "1", type = c.Type, bonus_percent = c.BonusPercent, bonuses_all = (int)c.Bonuses,
                discount_percent = c.DiscountPercent, chop_elements = c.ChopElements, chop_elements_to_complete = c.ChopToComplete, completed = c.ChopToComplete > 0 && c.ChopElements >= c.ChopToComplete
            }
        };

        /// <summary>A service-side new order (id: a number of the service, not a Guid): stored, found by the next order list.</summary>
        public JObject AddNewOrder(JObject order, string token = Token)
        {
            order["idServer"] = ++_nextIdServer;
            if (order["id"] == null || order["id"].Type == JTokenType.Null) order["id"] = "web-" + _nextIdServer;
            if (order["status"] == null) order["status"] = "CREATED";
            OrdersOf(token).Add(order);
            return order;
        }

        /// <summary>
        /// A service-side change of a stored order (found by idServer or id): the order with the change is queued
        /// for v2/orders/update; the stored order (what the list gives) changes when the till sends it back.
        /// </summary>
        public JObject QueueChange(JObject change, string token = Token)
        {
            var changed = (JObject)(Find(OrdersOf(token), change) ?? throw new ArgumentException("no such order")).DeepClone();
            changed.Merge(change, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            ChangesOf(token).Enqueue(changed);
            return changed;
        }

        private static JObject Find(List<JObject> orders, JObject order)
        {
            var idServer = (int?)order["idServer"];
            var id = (string)order["id"];
            return orders.FirstOrDefault(o => idServer != null && (int?)o["idServer"] == idServer)
                   ?? orders.FirstOrDefault(o => id != null && (string)o["id"] == id);
        }

        private static decimal Number(JToken value) => value == null || value.Type == JTokenType.Null ? 0 : (decimal)value;

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (r.Method == "GET" && path == "state")
                return Response.Json(new { cards = Cards.Select(CardJson), orders = Orders, queued = Changes.ToDictionary(c => c.Key, c => c.Value.Count), menu = Menu, stopList = StopList });
            if (!r.Headers.TryGetValue("Authorization", out var auth) || auth != Token) return Error(401, "unauthorized");
            var body = (r.Body ?? "").TrimStart().StartsWith("[") ? new JObject() : r.Json;
            switch (path)
            {
                case "v1/client_phone":
                {
                    var card = ByNumber(r.Query.TryGetValue("card_num", out var n) ? n : (string)body["card_number"]);
                    return card == null ? Error(404, "card not found") : Response.Json(new { client_id = card.ClientId, phone = card.Phone });
                }
                case "v1/client":
                {
                    var phone = Digits((string)body["phone"]);
                    var cards = Cards.Where(c => c.Phone == phone).Select(CardJson).ToList();
                    return cards.Count == 0 ? Error(404, "client not found") : Response.Json(cards);
                }
                case "v1/card":
                {
                    var card = ByNumber((string)body["card_number"]);
                    return card == null ? Error(404, "card not found") : Response.Json(CardJson(card));
                }
                case "v1/bonus/calc": case "v1/bonus_discount/calc": case "v1/discount/calc":
                case "v1/bonus/pay": case "v1/bonus_discount/pay": case "v1/discount/pay":
                    return Loyalty(path, body);
                case "v2/orders/list":
                    return Response.Json(new JArray(OrdersOf((string)body["token"])).ToString());
                case "v2/orders":
                {
                    if (!(body["order"] is JObject order)) return Error(400, "no order");
                    var orders = OrdersOf((string)body["token"]);
                    var stored = Find(orders, order);
                    if (stored == null)
                    {
                        if ((int?)order["idServer"] == null) order["idServer"] = ++_nextIdServer;
                        orders.Add(stored = order);
                    }
                    else stored.Merge(order, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
                    return Response.Json(stored.ToString());
                }
                case "v2/orders/update":
                {
                    var queue = ChangesOf((string)body["token"]);
                    return Response.Json(queue.Count > 0 ? queue.Dequeue().ToString() : new JObject { ["id"] = Guid.Empty.ToString() }.ToString());
                }
                case "v2/integrations/iiko/add/products":
                    Menu = JArray.Parse(r.Body);
                    return Response.Json(new { status = "ok", count = Menu.Count });
                case "v2/integrations/iiko/allowed/product":
                    StopList.AddRange(((JArray)body["products"] ?? new JArray()).OfType<JObject>());
                    return Response.Json(new { status = "ok" });
                case "test/orders":
                    return Response.Json(AddNewOrder((JObject)body["order"], (string)body["token"] ?? Token).ToString());
                case "test/orders/update":
                    try { return Response.Json(QueueChange((JObject)body["order"], (string)body["token"] ?? Token).ToString()); }
                    catch (ArgumentException e) { return Error(404, e.Message); }
            }
            return null;
        }

        private Response Loyalty(string path, JObject body)
        {
            var kind = path.Split('/')[1].ToUpperInvariant();
            var card = ByNumber((string)body["card_number"]);
            if (card == null) return Error(404, "card not found");
            if (card.Type != kind) return Error(400, $"card {card.Number} is {card.Type}, not {kind}");
            var sum = Number(body["sum"]);
            var discount = kind == "BONUS" ? 0 : Math.Round(sum * card.DiscountPercent / 100, 2);
            var total = sum - discount;
            if (path.EndsWith("/calc"))
            {
                var max = kind == "DISCOUNT" ? 0 : Math.Min(card.Bonuses, Math.Floor(total * MaxBonusSharePercent / 100));
                return Response.Json(new { discount_sum = discount, total_sum = total, max_bonuses_to_spent = max });
            }
            var used = Number(body["bonuses_use"]);
            if (used < 0 || used > card.Bonuses) return Error(400, $"only {card.Bonuses} bonuses on card {card.Number}");
            var accrued = kind == "DISCOUNT" ? 0 : Math.Floor((sum - used) * card.BonusPercent / 100);
            card.Bonuses += accrued - used;
            card.Payments.Add(body);
            return Response.Json(new { status = "ok", bonuses_use = used, bonuses_accrued = accrued, bonuses_all = card.Bonuses });
        }
    }
}

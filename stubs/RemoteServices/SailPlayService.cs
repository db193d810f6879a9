// Working replacement of the SailPlay loyalty API that the SailPlay kiosk loyalty plugin (025) calls.
// POST login/ (form: store_department_id, store_department_key, pin_code) gives a token; the other
// calls carry it (token). GET users/info/?token&user_phone gives the guest found by phone with
// points {total, spent, confirmed, unconfirmed}. POST marketing-actions/calc/light/ (form: cart = JSON
// {"1":{externalId, sku, price (line sum), quantity, name}, ...}, user_phone) prices the cart: each
// position's new_price after the marketing actions (DiscountPercentBySku) and the most points the
// guest may write off (half the cart after discounts, at most the points not held by open purchases).
// POST purchases/new/ (order_num, user_phone, discount_points_writeoff, cart) opens a purchase,
// refusing more points than that; purchases/confirm/ completes it once (points written off, and
// AccrualPercent of the money paid credited; a repeated confirm changes nothing); purchases/delete/
// removes it (giving back what a confirm took). Prices use "." decimals. Answers:
// {status:"ok"|"error", status_code, message}. Seed: store department 101 (key 5150, PIN 1234),
// guest "Ivan" 79990000001 with 500 points. GET state shows what is kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("sailplay")]
    public class SailPlayService : RemoteService
    {
        public const int StoreDepartmentId = 101, StoreDepartmentKey = 5150, PinCode = 1234;
        public const decimal AccrualPercent = 5, WriteoffSharePercent = 50;
        /// <summary>The marketing actions: a discount in percent on the positions of a product (by sku).</summary>
        public static readonly Dictionary<string, decimal> DiscountPercentBySku = new Dictionary<string, decimal> { ["1"] = 10 };

        public class User
        {
            public int Id; public string Phone, Email, FirstName;
            public int Total, Spent, Confirmed;
        }

        public class Purchase
        {
            public long Id; public string OrderNum; public User User; public int Writeoff, Accrual; public decimal Price; public bool Completed;
            public DateTime Date = DateTime.Now;
        }

        public List<User> Users { get; } = new List<User> { new User { Id = 1, Phone = "79990000001", Email = "ivan@example.com", FirstName = "Ivan", Total = 500 } };
        public Dictionary<string, Purchase> Purchases { get; } = new Dictionary<string, Purchase>();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private long _nextPurchase = 7000;

        private User FindUser(string phone) => Users.FirstOrDefault(u => u.Phone == Digits(phone) && Digits(phone) != "");
        private int Held(User user, string exceptOrder) => Purchases.Values.Where(p => p.User == user && !p.Completed && p.OrderNum != exceptOrder).Sum(p => p.Writeoff);
        private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
        private static decimal Number(JToken value) => decimal.Parse(((string)value ?? "0").Replace(",", "."), CultureInfo.InvariantCulture);

        private static Response Ok(object value)
        {
            var o = JObject.FromObject(value);
            o["status"] = "ok";
            return Response.Json(o.ToString());
        }

        private static Response Error(int code, string message) => Response.Json(new { status = "error", status_code = code, message });

        /// <summary>
        /// In this stub, unconfirmed is always 0, and the accrual of an open, unconfirmed purchase
        /// never shows in any of these counts; the real SailPlay reports points that still await
        /// confirmation as unconfirmed.
        /// </summary>
        private static object Guest(User u) => new
        {
            id = u.Id, phone = u.Phone, email = u.Email, first_name = u.FirstName,
            points = new { total = u.Total, spent = u.Spent, confirmed = u.Confirmed, unconfirmed = 0 }
        };

        /// <summary>The cart priced: positions with new_price (kept when the cart brings one) and the sums.</summary>
        private (JArray positions, decimal total, decimal discounted, int maxWriteoff) Price(string cartJson)
        {
            var positions = new JArray();
            decimal total = 0, discounted = 0;
            foreach (var entry in JObject.Parse(string.IsNullOrEmpty(cartJson) ? "{}" : cartJson).Properties())
            {
                var item = (JObject)entry.Value;
                var sku = (string)item["sku"];
                var price = Number(item["price"]);
                var newPrice = item["new_price"] != null ? Number(item["new_price"])
                    : DiscountPercentBySku.TryGetValue(sku ?? "", out var percent) ? Math.Round(price * (100 - percent) / 100, 2) : price;
                total += price;
                discounted += newPrice;
                positions.Add(new JObject
                {
                    ["num"] = int.Parse(entry.Name), ["externalId"] = item["externalId"], ["price"] = Money(price), ["new_price"] = Money(newPrice),
                    ["quantity"] = item["quantity"], ["product"] = new JObject { ["sku"] = sku, ["name"] = item["name"] },
                    ["discount_points_max"] = (int)Math.Floor(newPrice * WriteoffSharePercent / 100),
                });
            }
            return (positions, total, discounted, (int)Math.Floor(discounted * WriteoffSharePercent / 100));
        }

        private static object Cart(JArray positions, decimal total, int max, int maxForUser) => new
        {
            positions, positions_count = positions.Count, total_price = total, total_discount_points_max = max, total_discount_points_max_for_user = maxForUser,
        };

        private static object Info(Purchase p) => new
        {
            id = p.Id, order_num = p.OrderNum, is_completed = p.Completed, store_department_id = StoreDepartmentId, user_id = p.User.Id,
            points_delta = p.Accrual - p.Writeoff, price = Money(p.Price), purchase_date = p.Date, completed_date = p.Completed ? p.Date : (DateTime?)null,
        };

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (path == "state") return Response.Json(new { Users, Purchases = Purchases.Values.Select(Info) });
            var form = HttpUtility.ParseQueryString(r.Method == "GET" ? "" : r.Body ?? "");
            string Field(string name) => form[name] ?? (r.Query.TryGetValue(name, out var v) ? v : null);

            if (path == "login")
            {
                if (Field("store_department_id") != StoreDepartmentId.ToString() || Field("store_department_key") != StoreDepartmentKey.ToString() || Field("pin_code") != PinCode.ToString())
                    return Error(1001, "Wrong store department id, key or PIN code");
                return Ok(new { token = Issue(_tokens), pin_codes = new[] { PinCode }, pin_codes_managers = new int[0], points_enabled = true, enabled = true });
            }
            if (!_tokens.Contains(Field("token") ?? "")) return Error(1002, "Invalid token");

            User user;
            switch (path)
            {
                case "users/info":
                    user = FindUser(Field("user_phone"));
                    return user == null ? Error(2002, $"User with phone {Field("user_phone")} not found") : Ok(Guest(user));

                case "marketing-actions/calc/light":
                {
                    user = FindUser(Field("user_phone"));
                    var (positions, total, _, max) = Price(Field("cart"));
                    var maxForUser = user == null ? 0 : Math.Max(0, Math.Min(max, user.Total - Held(user, null)));
                    return Ok(new { cart = Cart(positions, total, max, maxForUser) });
                }

                case "purchases/new":
                {
                    user = FindUser(Field("user_phone"));
                    if (user == null) return Error(2002, $"User with phone {Field("user_phone")} not found");
                    var orderNum = Field("order_num");
                    if (string.IsNullOrEmpty(orderNum)) return Error(3001, "order_num is required");
                    if (Purchases.ContainsKey(orderNum)) return Error(3002, $"Purchase with order_num {orderNum} already exists");
                    var writeoff = int.Parse(Field("discount_points_writeoff") ?? "0");
                    var (positions, total, discounted, max) = Price(Field("cart"));
                    var available = Math.Min(max, user.Total - Held(user, orderNum));
                    if (writeoff < 0 || writeoff > available) return Error(3003, $"Not enough points: {writeoff} asked, {Math.Max(0, available)} available");
                    var purchase = new Purchase
                    {
                        Id = ++_nextPurchase, OrderNum = orderNum, User = user, Writeoff = writeoff, Price = discounted,
                        Accrual = (int)Math.Floor((discounted - writeoff) * AccrualPercent / 100),
                    };
                    Purchases[orderNum] = purchase;
                    return Ok(new { purchase = Info(purchase), cart = new { status = "ok", cart = Cart(positions, total, max, available) } });
                }

                case "purchases/confirm":
                {
                    if (!Purchases.TryGetValue(Field("order_num") ?? "", out var p)) return Error(3004, $"Purchase with order_num {Field("order_num")} not found");
                    if (!p.Completed)
                    {
                        p.Completed = true;
                        p.User.Total += p.Accrual - p.Writeoff;
                        p.User.Spent += p.Writeoff;
                        p.User.Confirmed += p.Accrual;
                    }
                    return Ok(new { purchase = Info(p) });
                }

                case "purchases/delete":
                {
                    if (!Purchases.TryGetValue(Field("order_num") ?? "", out var p)) return Error(3004, $"Purchase with order_num {Field("order_num")} not found");
                    if (p.Completed)
                    {
                        p.User.Total -= p.Accrual - p.Writeoff;
                        p.User.Spent -= p.Writeoff;
                        p.User.Confirmed -= p.Accrual;
                    }
                    Purchases.Remove(p.OrderNum);
                    return Ok(new { });
                }
            }
            return Response.NotFound(r);
        }
    }
}

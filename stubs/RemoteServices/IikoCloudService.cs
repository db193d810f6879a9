// Working replacement of the cloud transport (loyalty) API that 024 and 042 call through
// Get.IikoTransportApiClient.TransportApiClient: POST /api/1/..., bearer token from
// /api/1/access_token. It shares its guests and wallets (IikoLoyaltyStore) with the local POS API
// replacement (IikoPosApiService), and also answers the POS API's paths itself, so one process
// serves both: `RemoteServices iikocloud <port>`.
// Seed (ids used by the plugins' App.config): organization ...c001, terminal groups of the
// requests are alive, program ...c002 with wallet ...c003 "Бонусная программа", pay campaign
// ...c004 (payment type ...c005), coupon campaign ...c006 for series ...c007 (coupon "GIFT1"
// gives menu product number "5", Cookie), manual condition ...c008, API login "apikey",
// guest "Ivan" +79990000001 card 1001 PIN 4321 balance 500. Errors: 400 {errorDescription}.
// GET /sms lists the SMS sent (phone, text), as the guests' phones would show them; GET /guests the
// guests with their balances and held sums.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    /// <summary>Guests, wallets, holds, coupons and SMS of the loyalty system, shared in the process.</summary>
    public static class IikoLoyaltyStore
    {
        public static readonly Guid OrganizationId = G("c001"), ProgramId = G("c002"), WalletId = G("c003"), PayCampaignId = G("c004"),
            PaymentTypeId = G("c005"), CouponCampaignId = G("c006"), CouponSeriesId = G("c007"), ManualConditionId = G("c008");
        public const string WalletName = "Бонусная программа", ApiLogin = "apikey", PosUser = "pos", PosPassword = "pos";
        /// <summary>Share of a closed order's non-bonus payments credited to the guest's wallet.</summary>
        public const decimal CashbackPercent = 10;

        public class Guest
        {
            public Guid Id; public string Name, Phone, UserData; public List<(string track, string number)> Cards = new List<(string, string)>();
            public decimal Balance; public Dictionary<Guid, decimal> Holds = new Dictionary<Guid, decimal>();
            public decimal Available => Balance - Holds.Values.Sum();
        }

        public static readonly object Sync = new object();
        public static readonly List<Guest> Guests = new List<Guest>();
        public static readonly Dictionary<string, (Guid seriesId, string series)> Coupons = new Dictionary<string, (Guid, string)>(StringComparer.OrdinalIgnoreCase);
        public static readonly List<(string phone, string text)> Sms = new List<(string, string)>();
        public static int SmsLeft;
        public static readonly HashSet<Guid> ProcessedOrders = new HashSet<Guid>();

        static IikoLoyaltyStore() => Reset();

        public static void Reset()
        {
            lock (Sync)
            {
                Guests.Clear(); Coupons.Clear(); Sms.Clear(); ProcessedOrders.Clear();
                SmsLeft = 100;
                var ivan = new Guest { Id = G("c101"), Name = "Ivan", Phone = "+79990000001", UserData = "PIN 4321", Balance = 500 };
                ivan.Cards.Add(("1001", "1001"));
                Guests.Add(ivan);
                Coupons["GIFT1"] = (CouponSeriesId, "Gift cookie");
            }
        }

        public static Guest ByPhone(string phone) => Guests.FirstOrDefault(g => RemoteService.Digits(g.Phone) == RemoteService.Digits(phone) && RemoteService.Digits(phone) != "");
        public static Guest ById(string id) => Guests.FirstOrDefault(g => g.Id.ToString() == id?.ToLowerInvariant());
        public static Guest ByCard(string card) => Guests.FirstOrDefault(g => g.Cards.Any(c => c.track == card || c.number == card));
        internal static Guid G(string tail) => Guid.Parse("5e2d0000-0000-4000-8000-00000000" + tail);

        /// <summary>
        /// A closed order of a guest, as the front's loyalty integration reports it: bonus payments
        /// (held money first) are taken from the wallet, and the cashback on the rest is credited.
        /// </summary>
        public static decimal ProcessClosedOrder(Guest guest, Guid orderId, decimal sum, decimal bonusSum)
        {
            if (!ProcessedOrders.Add(orderId)) throw new ArgumentException($"Order {orderId} is already processed.");
            if (bonusSum > guest.Balance) throw new ArgumentException("Not enough bonuses on the wallet.");
            var held = bonusSum;
            foreach (var hold in guest.Holds.ToList())
            {
                if (held <= 0) break;
                var take = Math.Min(held, hold.Value);
                held -= take;
                if (take == hold.Value) guest.Holds.Remove(hold.Key); else guest.Holds[hold.Key] = hold.Value - take;
            }
            // Cashback here is a flat 10 % of the non-bonus part, rounded to two places, not an
            // accrual set by loyalty programs; for example, sum 1000 with bonusSum 200 gives 80,
            // so the balance changes by 80 − 200 = −120.
            var cashback = Math.Round((sum - bonusSum) * CashbackPercent / 100, 2);
            guest.Balance += cashback - bonusSum;
            return cashback;
        }
    }

    [Service("iikocloud")]
    public class IikoCloudService : RemoteService
    {
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly IikoPosApiService _pos = new IikoPosApiService();

        private static Response Error(string text, int status = 400) => Response.Json(new { errorDescription = text, error = text }, status);

        /// <summary>Every token given so far stops being valid (as when they expire).</summary>
        public void ExpireTokens() { lock (this) _tokens.Clear(); }

        public override Response Handle(Request r)
        {
            if (r.Method == "GET" && r.Path == "/sms")
                lock (IikoLoyaltyStore.Sync) return Response.Json(IikoLoyaltyStore.Sms.Select(m => new { m.phone, m.text }));
            if (r.Method == "GET" && r.Path == "/guests")
                lock (IikoLoyaltyStore.Sync) return Response.Json(IikoLoyaltyStore.Guests.Select(g => new { g.Id, g.Name, g.Phone, g.Balance, held = g.Holds.Values.Sum() }));
            if (!r.Path.StartsWith("/api/1/")) return _pos.Handle(r);
            var body = r.Json;
            if (r.Path == "/api/1/access_token")
            {
                if ((string)body["apiLogin"] != IikoLoyaltyStore.ApiLogin) return Error("Login is not authorized", 401);
                return Response.Json(new { correlationId = Guid.NewGuid(), token = Issue(_tokens) });
            }
            r.Headers.TryGetValue("Authorization", out var auth);
            if (auth == null || !_tokens.Contains(auth.Replace("Bearer ", ""))) return Error("Token is expired or invalid", 401);
            var org = (string)body["organizationId"];
            var orgs = body["organizationIds"]?.ToObject<List<Guid>>();
            if ((org != null && Guid.Parse(org) != IikoLoyaltyStore.OrganizationId) || (orgs != null && orgs.Any(o => o != IikoLoyaltyStore.OrganizationId)))
                return Error("Organization not found");
            lock (IikoLoyaltyStore.Sync)
                return Loyalty(r.Path.Substring("/api/1/".Length), body);
        }

        private Response Loyalty(string path, JObject body)
        {
            switch (path)
            {
                case "organizations":
                    return Response.Json(new { correlationId = Guid.NewGuid(), organizations = new[] { new { id = IikoLoyaltyStore.OrganizationId, name = "Stand-in restaurant" } } });
                case "payment_types":
                    return Response.Json(new { correlationId = Guid.NewGuid(), paymentTypes = new[] { new {
                        id = IikoLoyaltyStore.PaymentTypeId, code = "BONUS", name = "Bonuses", combinable = true,
                        applicableMarketingCampaigns = new[] { IikoLoyaltyStore.PayCampaignId }, paymentTypeKind = "LoyaltyCard", isDeleted = false,
                        terminalGroups = new[] { new { organizationId = IikoLoyaltyStore.OrganizationId, items = new Guid[0] } } } } });
                // Every requested terminal group is reported alive here, while the real API
                // reports whether each terminal group is actually online.
                case "terminal_groups/is_alive":
                    return Response.Json(new { correlationId = Guid.NewGuid(), isAliveStatus = body["terminalGroupIds"].ToObject<List<Guid>>()
                        .Select(id => new { isAlive = true, terminalGroupId = id, organizationId = IikoLoyaltyStore.OrganizationId }) });
                case "loyalty/iiko/program":
                    return Response.Json(new { Programs = new[] { Program() } });
                case "loyalty/iiko/manual_condition":
                    return Response.Json(new { manualConditions = new[] { new { id = IikoLoyaltyStore.ManualConditionId, caption = "Birthday", isDynamicDiscount = false } } });
                case "loyalty/iiko/calculate":
                {
                    // Only the bonus payment limit is worked out here: the items' amount times
                    // price is summed and capped at the guest's available balance. No program
                    // results come back, so the coupon campaign built in Program never adds its
                    // Cookie here, as the real loyalty calculation would.
                    var order = body["order"];
                    var guest = IikoLoyaltyStore.ByPhone((string)order["phone"]);
                    var sum = order["items"]?.Sum(i => (decimal?)i["amount"] * (decimal?)i["price"] ?? 0m) ?? 0m;
                    var maxSum = guest == null ? 0 : Math.Max(0, Math.Min(guest.Available, sum));
                    return Response.Json(new { loyaltyProgramResults = new object[0], availablePayments = new[] { new { id = IikoLoyaltyStore.PayCampaignId, maxSum, order = 0 } }, validationWarnings = new object[0] });
                }
                case "loyalty/iiko/check_sms_sending_possibility":
                    return Response.Json(new { status = IikoLoyaltyStore.SmsLeft > 0 ? 0 : 1, availableSmsCount = IikoLoyaltyStore.SmsLeft });
                case "loyalty/iiko/message/send_sms":
                    // The SMS is only stored in Sms and counted off SmsLeft; no message is sent.
                    if (IikoLoyaltyStore.SmsLeft <= 0) return Error("The SMS balance is negative");
                    IikoLoyaltyStore.SmsLeft--;
                    IikoLoyaltyStore.Sms.Add(((string)body["phone"], (string)body["text"]));
                    return Response.Json(new { correlationId = Guid.NewGuid() });
                case "loyalty/iiko/customer/create_or_update":
                {
                    var phone = (string)body["phone"];
                    if (string.IsNullOrWhiteSpace(phone)) return Error("Phone is required");
                    var guest = IikoLoyaltyStore.ById((string)body["id"]) ?? IikoLoyaltyStore.ByPhone(phone);
                    if (guest == null) IikoLoyaltyStore.Guests.Add(guest = new IikoLoyaltyStore.Guest { Id = Guid.NewGuid(), Phone = phone });
                    guest.Name = (string)body["name"] ?? guest.Name;
                    var card = (string)body["cardNumber"];
                    if (!string.IsNullOrEmpty(card) && IikoLoyaltyStore.ByCard(card) == null) guest.Cards.Add((card, card));
                    return Response.Json(new { id = guest.Id });
                }
                case "loyalty/iiko/customer/card/add":
                {
                    var guest = IikoLoyaltyStore.ById((string)body["customerId"]);
                    if (guest == null) return Error("Customer not found");
                    var other = IikoLoyaltyStore.ByCard((string)body["cardNumber"]) ?? IikoLoyaltyStore.ByCard((string)body["cardTrack"]);
                    if (other != null && other != guest) return Error("The card belongs to another customer");
                    if (other == null) guest.Cards.Add(((string)body["cardTrack"], (string)body["cardNumber"]));
                    return Response.Json(new { });
                }
                case "loyalty/iiko/customer/info":
                {
                    var type = (string)body["type"];
                    var guest = type == "phone" ? IikoLoyaltyStore.ByPhone((string)body["phone"]) : type == "id" ? IikoLoyaltyStore.ById((string)body["id"])
                        : type == "cardNumber" || type == "cardTrack" ? IikoLoyaltyStore.ByCard((string)body[type]) : null;
                    if (guest == null) return Error("There is no user with such " + type);
                    return Response.Json(new
                    {
                        id = guest.Id, name = guest.Name, phone = guest.Phone, userData = guest.UserData,
                        cards = guest.Cards.Select(c => new { id = Guid.NewGuid(), track = c.track, number = c.number }),
                        walletBalances = new[] { new { id = IikoLoyaltyStore.WalletId, name = IikoLoyaltyStore.WalletName, type = 1, programType = "Bonus", balance = guest.Available } }
                    });
                }
                case "loyalty/iiko/coupons/info":
                    return IikoLoyaltyStore.Coupons.TryGetValue((string)body["number"] ?? "", out var coupon)
                        ? Response.Json(new { couponInfo = new[] { new { id = Guid.NewGuid(), number = (string)body["number"], seriesName = coupon.series, seriesId = coupon.seriesId, isDeleted = false } } })
                        : Response.Json(new { couponInfo = new object[0] });
                case "loyalty/iiko/customer/wallet/hold":
                {
                    var (guest, error) = Wallet(body);
                    if (error != null) return error;
                    var sum = (decimal)body["sum"];
                    if (sum <= 0 || sum > guest.Available) return Error($"Not enough money on the wallet: {guest.Available} available, {sum} asked");
                    var id = (Guid?)body["transactionId"] ?? Guid.NewGuid();
                    guest.Holds[id] = sum;
                    return Response.Json(new { transactionId = id });
                }
                case "loyalty/iiko/customer/wallet/cancel_hold":
                {
                    var id = (Guid)body["transactionId"];
                    var guest = IikoLoyaltyStore.Guests.FirstOrDefault(g => g.Holds.ContainsKey(id));
                    if (guest == null) return Error($"Transaction {id} not found");
                    guest.Holds.Remove(id);
                    return Response.Json(new { });
                }
                case "loyalty/iiko/customer/wallet/topup":
                case "loyalty/iiko/customer/wallet/chargeoff":
                {
                    var (guest, error) = Wallet(body);
                    if (error != null) return error;
                    var sum = (decimal)body["sum"];
                    if (sum <= 0) return Error("The sum must be positive");
                    if (path.EndsWith("chargeoff") && sum > guest.Available) return Error("Not enough money on the wallet");
                    guest.Balance += path.EndsWith("topup") ? sum : -sum;
                    return Response.Json(new { });
                }
                default:
                    return Error("Unknown method /api/1/" + path, 404);
            }
        }

        private static (IikoLoyaltyStore.Guest, Response) Wallet(JObject body)
        {
            var guest = IikoLoyaltyStore.ById((string)body["customerId"]);
            if (guest == null) return (null, Error("Customer not found"));
            if ((Guid?)body["walletId"] != IikoLoyaltyStore.WalletId) return (null, Error("Wallet not found"));
            return (guest, null);
        }

        private static object Program()
        {
            object Binding(string conditionType, string conditionSettings, string actionType, object actionSettings) => new
            {
                id = Guid.NewGuid(), stopFurtherExecution = false,
                conditions = new[] { new { id = Guid.NewGuid(), typeName = conditionType, settings = conditionSettings } },
                actions = new[] { new { id = Guid.NewGuid(), typeName = actionType, settings = JsonConvert.SerializeObject(actionSettings) } }
            };
            var couponCondition = JsonConvert.SerializeObject(new { PresenceType = 1, CouponSeriesIds = new[] { IikoLoyaltyStore.CouponSeriesId } });
            return new
            {
                id = IikoLoyaltyStore.ProgramId, name = "Bonuses", isActive = true, programType = 2, walletId = IikoLoyaltyStore.WalletId,
                marketingCampaigns = new object[]
                {
                    new { id = IikoLoyaltyStore.PayCampaignId, programId = IikoLoyaltyStore.ProgramId.ToString(), name = "Pay with bonuses", isActive = true,
                          orderActionConditionBindings = new object[0], periodicActionConditionBindings = new object[0], overdraftActionConditionBindings = new object[0] },
                    new { id = IikoLoyaltyStore.CouponCampaignId, programId = IikoLoyaltyStore.ProgramId.ToString(), name = "Coupons", isActive = true,
                          orderActionConditionBindings = new[]
                          {
                              Binding("LoyaltyProgramEngine.Conditions.CouponCondition", couponCondition, "LoyaltyProgramEngine.Actions.PresentBonusAction",
                                  new { Caption = "Cookie", IncludeModifiers = false, Items = new[] { new { Code = "5", DisplayName = "Cookie", Sizes = new string[0] } } })
                          },
                          periodicActionConditionBindings = new object[0], overdraftActionConditionBindings = new object[0] }
                }
            };
        }
    }
}

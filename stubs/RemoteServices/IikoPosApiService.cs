// Working replacement of the local loyalty POS API beside the front program, as 024 and 042 call it
// (GET /api/v1/getAccessToken?userName=&password= → token as a JSON string; then POSTs with an
// "AccessToken" header and a {"request": {...}} body). Guests and wallets are IikoLoyaltyStore's,
// shared with the cloud replacement (IikoCloudService, which also serves these paths).
// The front program reports closed orders of guests to POST /api/v2/orders/closed {orderId, phone, sum,
// bonusSum}: the bonuses paid (held money first) leave the wallet and 10 % of the rest is credited.
// Login "pos"/"pos". Errors: {FaultReason, faultReason, errorMessage}; a wrong login answers 401
// "Wrong user name [x] or password".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("iikopos")]
    public class IikoPosApiService : RemoteService
    {
        private readonly HashSet<string> _tokens = new HashSet<string>();

        private static Response Error(string text, int status = 400, int reason = 1)
            => Response.Json(new { FaultReason = reason, faultReason = reason, errorMessage = text }, status);

        public override Response Handle(Request r)
        {
            if (r.Path == "/api/v1/getAccessToken")
            {
                r.Query.TryGetValue("userName", out var user);
                r.Query.TryGetValue("password", out var password);
                if (user != IikoLoyaltyStore.PosUser || password != IikoLoyaltyStore.PosPassword)
                    return Response.Text($"Wrong user name [{user}] or password", 401);
                return Response.Json("\"" + Issue(_tokens) + "\"");
            }
            if (r.Path == "/api/v2/orders/closed")
                lock (IikoLoyaltyStore.Sync)
                {
                    // The front program's own report of a closed order of a guest (no token: its own channel).
                    var order = r.Json;
                    var guest = IikoLoyaltyStore.ByPhone((string)order["phone"]);
                    if (guest == null) return Error($"Guest {(string)order["phone"]} not found", 400, 2);
                    var cashback = IikoLoyaltyStore.ProcessClosedOrder(guest, (Guid)order["orderId"], (decimal)order["sum"], (decimal?)order["bonusSum"] ?? 0);
                    return Response.Json(new { cashback, balance = guest.Balance });
                }
            r.Headers.TryGetValue("AccessToken", out var accessToken);
            if (accessToken == null || !_tokens.Contains(accessToken)) return Error("Access token is invalid", 401);
            var request = (JObject)r.Json["request"] ?? new JObject();
            lock (IikoLoyaltyStore.Sync)
                switch (r.Path)
                {
                    case "/api/v2/guests/userWallets":
                    {
                        var credential = (string)request.SelectToken("authData.credential");
                        var guest = IikoLoyaltyStore.ByPhone(credential) ?? IikoLoyaltyStore.ByCard(credential);
                        if (guest == null) return Error($"Guest {credential} not found", 400, 2);
                        return Response.Json(new
                        {
                            userData = new { fullName = guest.Name, name = guest.Name, phone = guest.Phone, sex = 0 },
                            userWallets = new[] { new { id = IikoLoyaltyStore.WalletId, name = IikoLoyaltyStore.WalletName, isInteger = false, balance = guest.Available } }
                        });
                    }
                    case "/api/v2/update":
                    {
                        var number = ((JArray)request["coupons"])?.Select(c => (string)c).FirstOrDefault(c => !string.IsNullOrEmpty(c));
                        if (number == null) return Response.Json(new { loyatyResult = new { } });
                        if (!IikoLoyaltyStore.Coupons.TryGetValue(number, out var coupon)) return Error($"Coupon {number} not found", 400, 3);
                        return Response.Json(new { loyatyResult = new { activatedCoupon = new { Id = Guid.NewGuid(), Number = number, Reusable = false, SeriesId = coupon.seriesId, SeriesName = coupon.series } } });
                    }
                    default:
                        return Error("Unknown method " + r.Path, 404);
                }
        }
    }
}

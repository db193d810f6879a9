// Stand-in host (see README, stubs): the front program's own link to its loyalty system (iikoCard).
// When an order with a guest closes, the program reports it to the loyalty server beside it — the
// guest's main phone, the order's sum and the part paid with iikoCard payments — and that server takes
// the bonuses paid and credits the cashback. The server's address is the environment variable
// FRONT_LOYALTY_URL (for example http://127.0.0.1:9042/, the iikocloud replacement); unset, no link.
// FrontHost (and a test) joins it: state.AddListener(LoyaltyLink.FromEnvironment()) when not null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;

namespace Resto.Front.Api.Host
{
    /// <summary>
    /// Reports closed orders of guests to the loyalty server at the given address. The host joins it to
    /// its listeners when FRONT_LOYALTY_URL is set: state.AddListener(LoyaltyLink.FromEnvironment()).
    /// </summary>
    public sealed class LoyaltyLink : IHostListener
    {
        private readonly string _url;
        private readonly HashSet<Guid> _reported = new HashSet<Guid>();

        public LoyaltyLink(string url) { _url = url.TrimEnd('/') + "/api/v2/orders/closed"; }

        /// <summary>The link to FRONT_LOYALTY_URL, or null when it is not set.</summary>
        public static LoyaltyLink FromEnvironment()
            => Environment.GetEnvironmentVariable("FRONT_LOYALTY_URL") is string url && url != "" ? new LoyaltyLink(url) : null;

        public void OnScreenChanged(IScreen screen) { }

        public void OnOrderChanged(Order order, EntityEventType eventType)
        {
            var phone = order.ClientList.FirstOrDefault()?.PhoneList.OrderByDescending(p => p.IsMain).FirstOrDefault()?.Value;
            if (order.Status != OrderStatus.Closed || phone == null || !_reported.Add(order.Id)) return;
            var body = JsonConvert.SerializeObject(new
            {
                orderId = order.Id, number = order.Number, phone, sum = order.ResultSum,
                bonusSum = order.PaymentList.Where(p => p.AdditionalData is IikoCard51PaymentItemAdditionalData).Sum(p => p.Sum)
            });
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try { client.UploadString(_url, body); }
                catch (WebException e) { Console.WriteLine($"[host] loyalty server did not take order {order.Number}: {e.Message}"); }
            }
        }
    }
}

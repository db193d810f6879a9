// Working replacement of the WebArrivals web service (the "arrivals board" that shows guests the
// kitchen status of their orders) that the WebArrivals plugin (035) calls. Every call must carry the
// header X-Api-Key = ApiKey, else 401. POST api/0/order/status/ {orderId, organizationId,
// organizationName, orderNumber, externalOrderNumber, customerId, status, changedStatusDateTime}
// keeps the last status per organisation and order (status one of New, CookingStarted,
// CookingCompleted, Done, else 400) and answers {success:true}. GET api/0/org-loads?orgId= lists the
// organisation's kitchen load levels (three levels made on first sight; one is active);
// POST api/0/org-loads?orgId=&loadId= makes one active ({success:false} for an unknown level).
// GET order/status/info?orgId=&id= is the guests' page: the order's number and last status.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteServices
{
    [Service("webarrivals")]
    public class WebArrivalsService : RemoteService
    {
        public const string ApiKey = "test-api-key";
        private static readonly string[] Statuses = { "New", "CookingStarted", "CookingCompleted", "Done" };

        public class OrderStatus
        {
            public Guid OrderId, OrganizationId;
            public string OrganizationName, OrderNumber, ExternalOrderNumber, Status;
            public Guid? CustomerId;
            public DateTime ChangedStatusDateTime;
            public int Reports;
        }

        public class Load
        {
            public int id, delay_time;
            public string name;
            public bool is_active, is_default;
            public DateTime updated_at;
        }

        /// <summary>Last status per organisation and order.</summary>
        public Dictionary<(Guid org, Guid order), OrderStatus> Orders { get; } = new Dictionary<(Guid, Guid), OrderStatus>();
        public Dictionary<Guid, List<Load>> Loads { get; } = new Dictionary<Guid, List<Load>>();

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (path == "order/status/info") return StatusPage(r);
            if (!r.Headers.TryGetValue("X-Api-Key", out var key) || key != ApiKey)
                return Response.Json(new { success = false, error = "invalid api key" }, 401);

            if (path == "api/0/order/status" && r.Method == "POST")
            {
                var body = r.Json;
                var status = (string)body["status"];
                var orderId = (Guid?)body["orderId"] ?? Guid.Empty;
                var orgId = (Guid?)body["organizationId"] ?? Guid.Empty;
                if (orderId == Guid.Empty || orgId == Guid.Empty || !Statuses.Contains(status))
                    return Response.Json(new { success = false, error = "orderId, organizationId and a known status are required" }, 400);
                if (!Orders.TryGetValue((orgId, orderId), out var order)) Orders[(orgId, orderId)] = order = new OrderStatus { OrderId = orderId, OrganizationId = orgId };
                order.OrganizationName = (string)body["organizationName"];
                order.OrderNumber = (string)body["orderNumber"];
                order.ExternalOrderNumber = (string)body["externalOrderNumber"];
                order.CustomerId = (Guid?)body["customerId"];
                order.Status = status;
                order.ChangedStatusDateTime = (DateTime?)body["changedStatusDateTime"] ?? DateTime.Now;
                order.Reports++;
                return Response.Json(new { success = true });
            }

            if (path == "api/0/org-loads" && Guid.TryParse(r.Query.TryGetValue("orgId", out var o) ? o : null, out var org))
            {
                var loads = LoadsOf(org);
                if (r.Method == "GET") return Response.Json(new { organization = org.ToString(), items = loads });
                if (r.Method != "POST") return Response.NotFound(r);
                var chosen = loads.FirstOrDefault(l => r.Query.TryGetValue("loadId", out var id) && l.id.ToString() == id);
                if (chosen == null) return Response.Json(new { success = false });
                foreach (var l in loads) l.is_active = l == chosen;
                chosen.updated_at = DateTime.Now;
                return Response.Json(new { success = true });
            }

            return Response.NotFound(r);
        }

        private List<Load> LoadsOf(Guid org)
        {
            if (!Loads.TryGetValue(org, out var loads))
                Loads[org] = loads = new List<Load>
                {
                    new Load { id = 1, name = "Normal", delay_time = 10, is_active = true, is_default = true, updated_at = DateTime.Now },
                    new Load { id = 2, name = "Busy", delay_time = 20, updated_at = DateTime.Now },
                    new Load { id = 3, name = "Very busy", delay_time = 40, updated_at = DateTime.Now },
                };
            return loads;
        }

        private Response StatusPage(Request r)
        {
            var order = Orders.Values.FirstOrDefault(x => x.OrganizationId.ToString() == (r.Query.TryGetValue("orgId", out var g) ? g : null)
                                                          && x.OrderId.ToString() == (r.Query.TryGetValue("id", out var i) ? i : null));
            return order == null
                ? Response.Text("Order not found", 404)
                : Response.Text($"Order {order.ExternalOrderNumber ?? order.OrderNumber}: {order.Status}");
        }
    }
}

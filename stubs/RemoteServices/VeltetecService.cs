// Working replacement of the Veltetec server that the Veltetec order feed plugin (015) posts to:
// POST <base>/web/iiko/{table-order-update|banquet-order-update|delivery-order-update}?placeId=<place>
// with the order as JSON. An unknown place answers 401; an order without an id, with a negative sum
// or with more bonuses than its sum answers 400. Table orders and banquets are kept by id (a repeat
// replaces the earlier one); delivery orders keep the statuses they went through. GET /ping answers
// 200 (the plugin's connectivity probe); GET /state shows what was received. The plugin's wallet
// lookups go to the cloud replacement (`RemoteServices iikocloud`).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("veltetec")]
    public class VeltetecService : RemoteService
    {
        public const string PlaceId = "veltetec-place";

        public Dictionary<Guid, JObject> TableOrders { get; } = new Dictionary<Guid, JObject>();
        public Dictionary<Guid, JObject> Banquets { get; } = new Dictionary<Guid, JObject>();
        public Dictionary<int, JObject> Deliveries { get; } = new Dictionary<int, JObject>();
        /// <summary>The statuses each delivery order went through, in order (numbers of the plugin's status list).</summary>
        public Dictionary<int, List<int>> DeliveryStatuses { get; } = new Dictionary<int, List<int>>();

        public override Response Handle(Request r)
        {
            if (r.Method == "GET" && r.Path == "/ping") return Response.Text("pong");
            if (r.Method == "GET" && r.Path == "/state") return Response.Json(new { TableOrders = TableOrders.Values, Banquets = Banquets.Values, Deliveries = Deliveries.Values, DeliveryStatuses });
            if (r.Method != "POST" || !r.Path.StartsWith("/web/iiko/")) return Response.NotFound(r);
            if (!r.Query.TryGetValue("placeId", out var place) || place != PlaceId) return Response.Json(new { error = "unknown place" }, 401);
            var body = r.Json;
            var sum = (decimal?)body["Sum"] ?? 0;
            var bonus = (decimal?)body["BonusSum"] ?? 0;
            if (body["Id"] == null || sum < 0 || bonus < 0 || bonus > sum) return Response.Json(new { error = "invalid order" }, 400);
            switch (r.Path.Substring("/web/iiko/".Length))
            {
                case "table-order-update":
                    TableOrders[(Guid)body["Id"]] = body;
                    return Response.Json(new { ok = true });
                case "banquet-order-update":
                    Banquets[(Guid)body["Id"]] = body;
                    return Response.Json(new { ok = true });
                case "delivery-order-update":
                    var id = (int)body["Id"];
                    Deliveries[id] = body;
                    if (!DeliveryStatuses.TryGetValue(id, out var statuses)) DeliveryStatuses[id] = statuses = new List<int>();
                    statuses.Add((int)body["DeliveryStatus"]);
                    return Response.Json(new { ok = true });
            }
            return Response.NotFound(r);
        }
    }
}

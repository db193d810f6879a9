// Working replacement of the DxBx marking API that the marking plugin (028) reads
// (base .../api/integration/marking/v1/): GET dishes/beer/bottled, GET dishes/beer/draft and
// GET dishes?includeWithoutGtin=false, each with the header X-Dxbx-Api-Key (another key: 401
// {code, message}). Dishes carry the host's product ids (stubs/FrontHost/HostData.json); a draught
// dish has its taps with the connected kegs (GTIN and CIS mark). POST dishes {id, kind, gtin, volume,
// taps} adds or replaces a dish (kind bottled | draft | other; no gtin: a dish without GTIN),
// DELETE dishes/<id> removes one; GET state shows the list.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RemoteServices
{
    [Service("marking")]
    public class MarkingService : RemoteService
    {
        public const string ApiKey = "dxbx-key";

        public class Keg
        {
            [JsonProperty("publicId")] public Guid PublicId;
            [JsonProperty("gtin")] public string Gtin;
            [JsonProperty("cis")] public string Cis;
        }

        public class Tap
        {
            [JsonProperty("keg")] public Keg Keg;
        }

        public class Dish
        {
            [JsonProperty("id")] public Guid Id;
            [JsonProperty("kind")] public string Kind;
            [JsonProperty("gtin")] public string Gtin;
            [JsonProperty("volume")] public decimal? Volume;
            [JsonProperty("taps")] public List<Tap> Taps = new List<Tap>();
        }

        /// <summary>Cola 0.5 of the host data sold as bottled beer, Fries as a dish without GTIN.</summary>
        public List<Dish> Dishes { get; } = new List<Dish>
        {
            new Dish { Id = Guid.Parse("5e2d0000-0000-4000-8000-000000000203"), Kind = "bottled", Gtin = "04601234000203" },
            new Dish { Id = Guid.Parse("5e2d0000-0000-4000-8000-000000000202"), Kind = "other" },
        };

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (r.Method == "GET" && path.EndsWith("state")) return Response.Json(Dishes);
            if (!r.Headers.TryGetValue("X-Dxbx-Api-Key", out var key) || key != ApiKey)
                return Response.Json(new { code = "UNAUTHORIZED", message = "Invalid API key" }, 401);
            if (r.Method == "POST" && path.EndsWith("dishes"))
            {
                var dish = r.As<Dish>();
                Dishes.RemoveAll(d => d.Id == dish.Id);
                Dishes.Add(dish);
                return Response.Json(dish);
            }
            if (r.Method == "DELETE" && path.Contains("dishes/"))
                return Dishes.RemoveAll(d => d.Id.ToString() == path.Split('/').Last()) > 0 ? Response.Json(new { }) : Response.Json(new { code = "NOT_FOUND", message = "No such dish" }, 404);
            if (r.Method != "GET") return Response.NotFound(r);
            if (path.EndsWith("dishes/beer/bottled"))
                return Response.Json(Dishes.Where(d => d.Kind == "bottled").Select(d => new { id = d.Id, gtin = d.Gtin }));
            if (path.EndsWith("dishes/beer/draft"))
                return Response.Json(Dishes.Where(d => d.Kind == "draft").Select(d => new { dish = new { id = d.Id, volume = d.Volume }, taps = d.Taps }));
            if (path.EndsWith("dishes"))
            {
                var withoutGtin = !r.Query.TryGetValue("includeWithoutGtin", out var flag) || !string.Equals(flag, "false", StringComparison.OrdinalIgnoreCase);
                return Response.Json(Dishes.Where(d => withoutGtin || !string.IsNullOrEmpty(d.Gtin)).Select(d => new { id = d.Id, gtin = d.Gtin }));
            }
            return Response.NotFound(r);
        }
    }
}

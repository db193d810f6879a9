// Replacement of the menu hub the kiosk plugin (002) downloads its menus from (see README): menus stored per
// organisation and name. GET /api/v1/menu?organizationId=&name= answers the stored menu document (404 when
// there is none); POST /api/v1/menu {organizationId, name, menu} stores one (the latest write wins), so a run
// or test puts there a menu made of the host's product, group and size ids. A request without the key the
// menu was stored with (X-Api-Key, when one was given) is refused.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("menu")]
    public class MenuService : RemoteService
    {
        private readonly Dictionary<(string org, string name), (string apiKey, JToken menu)> _menus =
            new Dictionary<(string, string), (string, JToken)>();

        private static string Org(string org) => Guid.TryParse(org, out var g) ? g.ToString() : org ?? string.Empty;

        public override Response Handle(Request r)
        {
            if (r.Path.TrimEnd('/') != "/api/v1/menu") return Response.NotFound(r);
            r.Headers.TryGetValue("X-Api-Key", out var key);
            switch (r.Method)
            {
                case "GET":
                    r.Query.TryGetValue("organizationId", out var org);
                    if (!r.Query.TryGetValue("name", out var name) || string.IsNullOrEmpty(name))
                        return Response.Json(new { error = "name is required" }, 400);
                    if (!_menus.TryGetValue((Org(org), name), out var stored))
                        return Response.Json(new { error = $"no menu {name} for {org}" }, 404);
                    if (!string.IsNullOrEmpty(stored.apiKey) && stored.apiKey != key)
                        return Response.Json(new { error = "wrong api key" }, 401);
                    return Response.Json(stored.menu.ToString(Formatting.None));
                case "POST":
                    JObject body;
                    try { body = r.Json; }
                    catch (JsonException) { return Response.Json(new { error = "body is not JSON" }, 400); }
                    var postName = (string)body["name"];
                    var menu = body["menu"] as JObject;
                    if (string.IsNullOrEmpty(postName) || menu == null)
                        return Response.Json(new { error = "name and menu (an object) are required" }, 400);
                    menu["menuName"] = postName;
                    menu["revision"] = DateTime.UtcNow.Ticks.ToString();
                    _menus[(Org((string)body["organizationId"]), postName)] = (key, menu);
                    return Response.Json(new { name = postName, revision = (string)menu["revision"] }, 201);
                default:
                    return Response.Json(new { error = "method not allowed" }, 405);
            }
        }
    }
}

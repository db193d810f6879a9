// Working replacement of the back-office server's REST API ("resto/api") that the bouquet plugin
// (040) and the store-check plugin (037) call. GET resto/api/auth?login=&pass= answers a session key
// (plain text) for Login/Password, else 401; every other call needs ?key= of an open session, else
// 401; GET resto/api/logout?key= closes it. Reference data: measure units (with "шт"), tax categories,
// product groups (the bouquet folder, visible in the host restaurant's department), one store.
// v2/entities/products/save|update|delete|list keep products: save checks name, group, unit and tax
// category, gives a Guid id and the next five-digit article; update replaces the fields of a known
// product; delete marks deleted; answers {result:"SUCCESS"|"ERROR", errors:[{value,code}], response}.
// v2/assemblyCharts/save keeps a chart of a known product with at least one item (items get ids);
// v2/assemblyCharts/getTree?productId= reads back the product's charts (one is kept from the start: the
// host data's Burger). documents/import/
// incomingInventory takes an XML document (store, items with product ids and amounts) and answers a
// documentValidationResult with the next document number (valid=false with a message otherwise).
// GET resto/api/state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("backoffice")]
    public class BackOfficeRestService : RemoteService
    {
        public const string Login = "admin", Password = "test-password-hash";
        public static readonly Guid PieceUnit = Guid.Parse("b0000000-0000-4000-8000-000000000001");
        public static readonly Guid KgUnit = Guid.Parse("b0000000-0000-4000-8000-000000000002");
        public static readonly Guid Vat20 = Guid.Parse("b0000000-0000-4000-8000-000000000011");
        public static readonly Guid BouquetFolder = Guid.Parse("b0000000-0000-4000-8000-000000000021");
        public static readonly Guid Store = Guid.Parse("b0000000-0000-4000-8000-000000000031");
        /// <summary>The department of the front's host restaurant (stubs/FrontHost/HostData.json).</summary>
        public static readonly Guid Department = Guid.Parse("5e2d0000-0000-4000-8000-000000000502");

        public HashSet<string> Sessions { get; } = new HashSet<string>();
        public Dictionary<Guid, JObject> Products { get; } = new Dictionary<Guid, JObject>();
        /// <summary>Charts kept; one to begin with: the host data's Burger (stubs/FrontHost/HostData.json) from its Cheese and Bacon.</summary>
        public List<JObject> Charts { get; } = new List<JObject>
        {
            JObject.FromObject(new
            {
                id = "b0000000-0000-4000-8000-000000000041", assembledProductId = "5e2d0000-0000-4000-8000-000000000201", dateFrom = "2024-01-01", dateTo = (string)null,
                items = new[]
                {
                    new { id = "b0000000-0000-4000-8000-000000000042", productId = "5e2d0000-0000-4000-8000-000000000211", amountIn = 1.0, sortWeight = 0 },
                    new { id = "b0000000-0000-4000-8000-000000000043", productId = "5e2d0000-0000-4000-8000-000000000212", amountIn = 2.0, sortWeight = 1 },
                },
            }),
        };
        public List<XElement> Inventories { get; } = new List<XElement>();
        public List<object> MeasureUnits { get; } = new List<object>
        {
            new { rootType = "MeasureUnit", id = PieceUnit, deleted = false, code = "шт", name = "шт" },
            new { rootType = "MeasureUnit", id = KgUnit, deleted = false, code = "кг", name = "кг" },
        };
        public List<object> TaxCategories { get; } = new List<object> { new { id = Vat20, deleted = false, code = "20", name = "НДС 20%", vatPercent = 20.0 } };
        public List<object> Groups { get; } = new List<object>
        {
            new { id = BouquetFolder, deleted = false, name = "Букеты", visibilityFilter = new { departments = new[] { Department }, excluding = false } },
        };
        private int _lastNum, _lastDocument;

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (!path.StartsWith("resto/api/")) return Response.NotFound(r);
            path = path.Substring("resto/api/".Length);
            if (path == "auth")
            {
                if (Query(r, "login") != Login || Query(r, "pass") != Password) return Response.Text("Wrong login or password", 401);
                var key = Guid.NewGuid().ToString();
                Sessions.Add(key);
                return Response.Text(key);
            }
            if (path == "state") return Response.Json(new { sessions = Sessions.Count, products = Products.Values, charts = Charts, inventories = Inventories.Select(i => i.ToString()) });
            if (!Sessions.Contains(Query(r, "key") ?? "")) return Response.Text("Token is expired or invalid", 401);
            switch (path)
            {
                case "logout": Sessions.Remove(Query(r, "key")); return Response.Text("");
                case "v2/entities/list":
                    var rootType = Query(r, "rootType");
                    // This stub answers only MeasureUnit and TaxCategory and gives an empty array
                    // for any other rootType, whereas the back-office server also lists entities
                    // of many other root types.
                    return rootType == "MeasureUnit" ? Response.Json(MeasureUnits) : rootType == "TaxCategory" ? Response.Json(TaxCategories) : Response.Json(new object[0]);
                case "v2/entities/products/group/list": return Response.Json(Groups);
                case "v2/entities/products/list":
                    var ids = (Query(r, "ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var deleted = Query(r, "includeDeleted") == "true";
                    return Response.Json(Products.Values.Where(p => (ids.Length == 0 || ids.Contains((string)p["id"])) && (deleted || !(bool)p["deleted"])));
                case "v2/entities/products/save": return SaveProduct(r.Json, null);
                case "v2/entities/products/update":
                    var body = r.Json;
                    return Guid.TryParse((string)body["id"], out var id) && Products.ContainsKey(id) ? SaveProduct(body, id) : Error("id", "Product not found");
                case "v2/entities/products/delete":
                    var gone = ((JArray)r.Json["items"] ?? new JArray()).Select(i => Guid.TryParse((string)i["id"], out var g) && Products.TryGetValue(g, out var p) ? p : null).ToList();
                    if (gone.Count == 0 || gone.Contains(null)) return Error("items", "Product not found");
                    foreach (var p in gone) p["deleted"] = true;
                    return Response.Json(new { result = "SUCCESS", errors = new object[0], response = gone });
                case "v2/assemblyCharts/save": return SaveChart(r.Json);
                case "v2/assemblyCharts/getTree":
                    return Response.Json(new { assemblyCharts = Charts.Where(c => (string)c["assembledProductId"] == Query(r, "productId")), preparedCharts = new object[0] });
                case "documents/import/incomingInventory": return ImportInventory(r.Body);
            }
            return Response.NotFound(r);
        }

        private static string Query(Request r, string name) => r.Query.TryGetValue(name, out var v) ? v : null;

        private static Response Error(string value, string code)
            => Response.Json(new { result = "ERROR", errors = new[] { new { value, code } }, response = (object)null });

        private Response SaveProduct(JObject body, Guid? id)
        {
            if (string.IsNullOrWhiteSpace((string)body["name"])) return Error("name", "Name is required");
            if ((string)body["parent"] != BouquetFolder.ToString() && !Groups.Any(g => JObject.FromObject(g)["id"].ToString() == (string)body["parent"]))
                return Error("parent", "Product group not found");
            if ((string)body["mainUnit"] != PieceUnit.ToString() && (string)body["mainUnit"] != KgUnit.ToString()) return Error("mainUnit", "Measure unit not found");
            if (body["taxCategory"] != null && body["taxCategory"].Type != JTokenType.Null && (string)body["taxCategory"] != Vat20.ToString())
                return Error("taxCategory", "Tax category not found");
            var product = id.HasValue ? Products[id.Value] : new JObject { ["id"] = Guid.NewGuid().ToString(), ["num"] = (++_lastNum).ToString("D5"), ["deleted"] = false };
            foreach (var field in new[] { "name", "parent", "mainUnit", "defaultSalePrice", "placeType", "defaultIncludedInMenu", "type", "taxCategory", "barcodes", "num" })
                if (body[field] != null && (field != "num" || id.HasValue)) product[field] = body[field];
            Products[Guid.Parse((string)product["id"])] = product;
            return Response.Json(new { result = "SUCCESS", errors = new object[0], response = product });
        }

        private Response SaveChart(JObject body)
        {
            if (!Guid.TryParse((string)body["assembledProductId"], out var productId) || !Products.ContainsKey(productId))
                return Error("assembledProductId", "Product not found");
            var items = (JArray)body["items"] ?? new JArray();
            if (items.Count == 0 || items.Any(i => !Guid.TryParse((string)i["productId"], out _)))
                return Error("items", "A chart needs items with product ids");
            var chart = new JObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["assembledProductId"] = productId.ToString(), ["dateFrom"] = body["dateFrom"], ["dateTo"] = body["dateTo"],
                ["productWriteoffStrategy"] = body["productWriteoffStrategy"], ["productSizeAssemblyStrategy"] = body["productSizeAssemblyStrategy"],
                ["items"] = new JArray(items.Select(i => new JObject { ["id"] = Guid.NewGuid().ToString(), ["productId"] = i["productId"], ["amountIn"] = i["amountIn"], ["sortWeight"] = i["sortWeight"] })),
            };
            Charts.RemoveAll(c => (string)c["assembledProductId"] == productId.ToString());
            Charts.Add(chart);
            return Response.Json(new { result = "SUCCESS", errors = new object[0], response = chart });
        }

        private Response ImportInventory(string body)
        {
            XElement doc;
            try { doc = XElement.Parse(body); } catch (Exception e) { return Validation(false, null, "Not an XML document: " + e.Message); }
            var items = doc.Descendants().Where(e => e.Name.LocalName == "item").ToList();
            string Value(XElement e, string name) => e.Elements().FirstOrDefault(x => x.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value;
            if (Value(doc, "storeId") != Store.ToString()) return Validation(false, null, $"Store {Value(doc, "storeId")} not found");
            if (items.Count == 0) return Validation(false, null, "The document has no items");
            if (items.Any(i => !Guid.TryParse(Value(i, "productId"), out _) || !double.TryParse(Value(i, "amountContainer"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)))
                return Validation(false, null, "Every item needs a product id and an amount");
            var number = $"INV-{++_lastDocument:D4}";
            Inventories.Add(new XElement(doc) { Name = "document" });
            Inventories.Last().SetAttributeValue("number", number);
            return Validation(true, number, null);
        }

        private static Response Validation(bool valid, string number, string error)
            => new Response
            {
                ContentType = "application/xml",
                Body = new XElement("documentValidationResult", new XElement("valid", valid ? "true" : "false"),
                    new XElement("documentNumber", number), new XElement("errorMessage", error)).ToString()
            };
    }
}

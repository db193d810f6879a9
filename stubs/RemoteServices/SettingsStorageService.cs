// Replacement of the settings storage ("plugin storage") web service the kiosk plugins use (see README):
// data stored per organisation and data type (SKGeneralSettings, AutoAddingDishes, SKMenu, ...), the latest
// write wins; GET /api/data/?org=&data_type= reads it back, POST /api/data/ {org, data_type, raw_data} writes it.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("settings-storage")]
    public class SettingsStorageService : RemoteService
    {
        public class Record
        {
            [JsonProperty("id")] public int Id;
            [JsonProperty("org")] public string Org;
            [JsonProperty("data_type")] public string DataType;
            [JsonProperty("raw_data")] public string RawData;
        }

        private readonly Dictionary<(string org, string type), Record> _records = new Dictionary<(string, string), Record>();
        private int _lastId;

        /// <summary>The stored record, or null.</summary>
        public Record Get(string org, string dataType)
            => _records.TryGetValue((Key(org), dataType), out var r) ? r : null;

        private static string Key(string org) => Guid.TryParse(org, out var g) ? g.ToString() : org;

        public override Response Handle(Request r)
        {
            if (r.Path.TrimEnd('/') != "/api/data") return Response.NotFound(r);
            switch (r.Method)
            {
                case "GET":
                    if (!r.Query.TryGetValue("org", out var org) || !r.Query.TryGetValue("data_type", out var type) || string.IsNullOrEmpty(type))
                        return Response.Json(new { error = "org and data_type are required" }, 400);
                    var found = Get(org, type);
                    return found == null ? Response.Json(new { error = $"no {type} for {org}" }, 404) : Response.Json(found);
                case "POST":
                    JObject body;
                    try { body = r.Json; }
                    catch (JsonException) { return Response.Json(new { error = "body is not JSON" }, 400); }
                    var postOrg = (string)body["org"];
                    var postType = (string)body["data_type"];
                    var raw = body["raw_data"];
                    if (string.IsNullOrEmpty(postOrg) || string.IsNullOrEmpty(postType) || raw == null || raw.Type != JTokenType.String)
                        return Response.Json(new { error = "org, data_type and raw_data (a JSON string) are required" }, 400);
                    try { JToken.Parse((string)raw); }
                    catch (JsonException) { return Response.Json(new { error = "raw_data is not JSON" }, 400); }
                    var key = (Key(postOrg), postType);
                    if (!_records.TryGetValue(key, out var record))
                        _records[key] = record = new Record { Id = ++_lastId, Org = key.Item1, DataType = postType };
                    record.RawData = (string)raw;
                    return Response.Json(record, 201);
                default:
                    return Response.Json(new { error = "method not allowed" }, 405);
            }
        }
    }
}

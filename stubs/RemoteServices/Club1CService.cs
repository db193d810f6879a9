// Working replacement of the club's 1C service that the bar plugin (013) calls: bracelets issued
// to guests map to user tokens, bar orders and their returns are kept per counterparty (the bar),
// orders closed at the till are recorded. Basic auth and the apikey header are checked.
// Routes end in hs/api/v3/<method> under any base path; GET hs/api/v3/state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("club1c")]
    public class Club1CService : RemoteService
    {
        public const string User = "bar", Password = "bar-pass", ApiKey = "club-key", Club = "club-1", BaseUserToken = "base-user-token";

        /// <summary>Bracelet number → user token of the guest wearing it.</summary>
        public Dictionary<string, string> Bracelets { get; } = new Dictionary<string, string>
        {
            { "100001", "guest-token-100001" }, { "100002", "guest-token-100002" }, { "100003", "guest-token-100003" },
        };

        public HashSet<string> Counterparties { get; } = new HashSet<string> { "bar-1", "bar-2" };

        /// <summary>counterparty → order external number → the order as last sent, with its state.</summary>
        public Dictionary<string, Dictionary<string, JObject>> Orders { get; } = new Dictionary<string, Dictionary<string, JObject>>();

        public override Response Handle(Request r)
        {
            if (!r.Headers.TryGetValue("Authorization", out var auth)
                || auth != "Basic " + Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(User + ":" + Password)))
                return Response.Text("<html><body>401 Unauthorized</body></html>", 401);
            var method = r.Path.Split('/').Last();
            if (!r.Path.Contains("/hs/api/v3/")) return Response.Text("<html><body>404 Not Found</body></html>", 404);
            if (method == "state") return Response.Json(new { bracelets = Bracelets, orders = Orders });
            if (!r.Headers.TryGetValue("apikey", out var key) || key != ApiKey) return Error("Неверный apikey", 403);
            var body = r.Method == "POST" ? r.Json : new JObject();
            var club = r.Method == "GET" ? r.Query.TryGetValue("club_id", out var c) ? c : null : (string)body["club_id"];
            if (club != Club) return Error($"Клуб {club} не найден");
            switch (r.Method + " " + method)
            {
                case "GET iiko_bar_client":
                    r.Query.TryGetValue("bracelet_number", out var bracelet);
                    return Bracelets.TryGetValue(bracelet ?? "", out var token)
                        ? Ok(new { token_found = true, user_token = token, comment = "" })
                        : Ok(new { token_found = false, user_token = "", comment = $"Браслет {bracelet} не выдан гостю" });
                case "POST iiko_bar_create":
                    if (!Counterparty(body, out var orders)) return Error("Не найдены настройки по Контрагенту " + body["counterparty_id"]);
                    r.Headers.TryGetValue("usertoken", out var userToken);
                    if (userToken != BaseUserToken && !Bracelets.ContainsValue(userToken ?? "")) return Error("Токен доступа не действителен");
                    var number = (string)body["order_externalNumber"];
                    orders.TryGetValue(number, out var before);
                    if (before != null && (string)before["state"] != "open") return Error($"Заказ {number} уже {(string)before["state"]}");
                    body["user_token"] = userToken;
                    body["state"] = "open";
                    body["versions"] = ((int?)before?["versions"] ?? 0) + 1;
                    orders[number] = body;
                    return Ok($"Заказ {number} на сумму {(decimal)body["TotalSum"]} записан на гостя ({(before == null ? "создан" : "изменён")})");
                case "POST iiko_bar_create_return":
                    return SetState(body, "returned", "open");
                case "POST iiko_bar_order_closed":
                    return SetState(body, "closed", "open");
                default:
                    return Response.NotFound(r);
            }
        }

        private bool Counterparty(JObject body, out Dictionary<string, JObject> orders)
        {
            var id = (string)body["counterparty_id"];
            orders = null;
            if (id == null || !Counterparties.Contains(id)) return false;
            if (!Orders.TryGetValue(id, out orders)) Orders[id] = orders = new Dictionary<string, JObject>();
            return true;
        }

        private Response SetState(JObject body, string state, string from)
        {
            if (!Counterparty(body, out var orders)) return Error("Не найдены настройки по Контрагенту " + body["counterparty_id"]);
            var number = (string)body["order_externalNumber"];
            if (!orders.TryGetValue(number, out var order)) return Response.Json(new { result = false, data = false, error = "not_found", error_message = $"Заказ {number} не найден" });
            if ((string)order["state"] != from) return Response.Json(new { result = false, data = false, error = "wrong_state", error_message = $"Заказ {number} уже {(string)order["state"]}" });
            order["state"] = state;
            return Response.Json(new { result = true, data = true });
        }

        private static Response Ok(object data) => Response.Json(new { result = true, data, error = "", error_message = "" });

        private static Response Error(string message, int status = 400)
            => Response.Json(new { result = false, data = (object)null, error = "error", error_message = message }, status);
    }
}

// Working replacement of the NewPay SBP API that the NewPay plugin (043) calls over TLS (served by
// TlsRemoteServiceHost; the plugin's BaseUrl and CheckPayUrl may both point here). Every call
// carries the headers api-key and user-token: a wrong key answers codeError 401 "Неверный ключ", a
// wrong token 402 "Не найден филиал". POST api/so/operation/create opens an operation (unique
// sale_token) for a cost; GET operation/result?sale_token= reports status 0 (not paid) until the
// operation is paid (POST test/pay {"sale_token"} or Pay() from a test), then 1 with the cost;
// POST api/so/operation/return returns a paid operation once; POST api/so/operation/cancel cancels
// an unpaid one (it can no longer be paid) or returns a paid one. Answers: {code:1,...} or
// {code:0, codeError, error}. GET state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteServices
{
    [Service("newpay"), Tls]
    public class NewPaySbpService : RemoteService
    {
        public const string ApiKey = "newpay-key", PosToken = "newpay-pos";

        public class Operation
        {
            public string SaleToken, ClientTransaction, Comment, QrSbp;
            public decimal Cost;
            public bool Paid, Returned, Canceled;
        }

        public Dictionary<string, Operation> Operations { get; } = new Dictionary<string, Operation>();
        private int _next;

        /// <summary>The customer pays the QR in the bank's app.</summary>
        public bool Pay(string saleToken)
        {
            lock (this)
            {
                if (!Operations.TryGetValue(saleToken ?? "", out var op) || op.Paid || op.Canceled) return false;
                op.Paid = true;
                return true;
            }
        }

        private static Response Error(int code, string error) => Response.Json(new { code = 0, codeError = code, error });

        public override Response Handle(Request r)
        {
            var path = r.Path.TrimEnd('/');
            if (path.EndsWith("/state")) return Response.Json(Operations.Values);
            if (path.EndsWith("test/pay")) return Pay((string)r.Json["sale_token"]) ? Response.Json(new { code = 1 }) : Error(101, "Операция не найдена");
            if (!r.Headers.TryGetValue("api-key", out var key) || key != ApiKey) return Error(401, "Неверный ключ");
            if (!r.Headers.TryGetValue("user-token", out var token) || token != PosToken) return Error(402, "Не найден филиал");
            Operation op;
            if (r.Method == "GET" && path.EndsWith("operation/result"))
            {
                r.Query.TryGetValue("sale_token", out var saleToken);
                if (!Operations.TryGetValue(saleToken ?? "", out op)) return Error(101, "Операция не найдена");
                return Response.Json(new { code = 1, status = op.Paid ? 1 : 0, sale_token = op.SaleToken, client_transaction = op.ClientTransaction, cost = op.Cost, result = op.Paid && !op.Returned, phone = "" });
            }
            if (r.Method != "POST") return Response.NotFound(r);
            var body = r.Json;
            if (path.EndsWith("api/so/operation/create"))
            {
                var cost = (decimal?)body["cost"] ?? 0;
                if (cost <= 0) return Error(403, "Неверные параметры запроса");
                op = new Operation { SaleToken = $"st-{++_next:D6}-{Guid.NewGuid():N}", Cost = cost, ClientTransaction = (string)body["client_transaction"], Comment = (string)body["comment"] };
                op.QrSbp = $"https://qr.nspk.ru/NP{_next:D30}?type=02&bank=100000000007&sum={(int)(cost * 100)}&cur=RUB&crc=1C2D";
                Operations[op.SaleToken] = op;
                return Response.Json(new { code = 1, qrSBP = op.QrSbp, sale_token = op.SaleToken });
            }
            if (!Operations.TryGetValue((string)body["sale_token"] ?? "", out op)) return Error(101, "Операция не найдена");
            if (path.EndsWith("api/so/operation/return"))
            {
                if (op.Returned) return Error(103, "Операция в статусе возврата");
                if (!op.Paid) return Error(104, "Недостаточно средств для перевода");
                op.Returned = true;
                return Response.Json(new { code = 1 });
            }
            if (path.EndsWith("api/so/operation/cancel"))
            {
                if (op.Paid) op.Returned = true;
                op.Canceled = true;
                return Response.Json(new { code = 1 });
            }
            return Response.NotFound(r);
        }
    }
}

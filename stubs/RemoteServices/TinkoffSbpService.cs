// Working replacement of the Tinkoff acquiring API (v2) that the Tinkoff SBP plugin (034) calls.
// POST v2/Init {TerminalKey, Amount (kopecks), OrderId, Description, Token} opens a payment
// (unique PaymentId, status NEW); v2/GetQr {TerminalKey, PaymentId, DataType, Token} gives its
// SBP payload; v2/GetState answers its status, NEW until it is paid (POST v2/test/pay {"PaymentId"}
// or Pay() from a test), then CONFIRMED; v2/Cancel cancels a NEW payment (CANCELED) or refunds a
// CONFIRMED one, whole (REFUNDED) or in part (PARTIAL_REFUNDED), never above what is left.
// Token: SHA-256 (hex) of the values of the request's top-level fields other than Token, with
// Password added, sorted by field name and joined. Errors: {Success:false, ErrorCode, Message}.
// GET v2/state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("tinkoff")]
    public class TinkoffSbpService : RemoteService
    {
        public const string TerminalKey = "TinkoffBankTest", Password = "tinkoff-pass";

        public class Payment
        {
            public string PaymentId, OrderId, Description, Status = "NEW";
            public long Amount, Refunded;
        }

        public Dictionary<string, Payment> Payments { get; } = new Dictionary<string, Payment>();
        private long _next = 3000000000;

        /// <summary>The customer pays the QR in the bank's app.</summary>
        public bool Pay(string paymentId)
        {
            lock (this)
            {
                if (!Payments.TryGetValue(paymentId ?? "", out var p) || p.Status != "NEW") return false;
                p.Status = "CONFIRMED";
                return true;
            }
        }

        public static string Token(JObject request)
        {
            var values = request.Properties().Where(p => p.Name != "Token" && p.Value.Type != JTokenType.Object && p.Value.Type != JTokenType.Array)
                .Select(p => (p.Name, Value: p.Value.Type == JTokenType.Boolean ? ((bool)p.Value ? "true" : "false") : (string)p.Value))
                .Concat(new[] { (Name: "Password", Value: Password) })
                .OrderBy(p => p.Name, StringComparer.Ordinal);
            return Sha256Hex(string.Concat(values.Select(v => v.Value)));
        }

        private static Response Error(string code, string message, string details = "")
            => Response.Json(new { Success = false, ErrorCode = code, Message = message, Details = details });

        private static Response Ok(Payment p, object extra = null)
        {
            var o = JObject.FromObject(new { Success = true, ErrorCode = "0", TerminalKey, Status = p.Status, PaymentId = p.PaymentId, OrderId = p.OrderId, Amount = p.Amount });
            if (extra != null) o.Merge(JObject.FromObject(extra));
            return Response.Json(o.ToString());
        }

        public override Response Handle(Request r)
        {
            var method = r.Path.TrimEnd('/').Split('/').Last();
            if (method == "state") return Response.Json(Payments.Values);
            if (method == "pay") return Pay((string)r.Json["PaymentId"]) ? Response.Json(new { Success = true }) : Error("255", "Платеж не найден или уже оплачен");
            if (r.Method != "POST") return Response.NotFound(r);
            var body = r.Json;
            if ((string)body["TerminalKey"] != TerminalKey) return Error("202", "Терминал не найден");
            if ((string)body["Token"] != Token(body)) return Error("204", "Неверный токен. Проверьте пару TerminalKey/SecretKey.");
            Payment p = null;
            if (method != "Init" && !Payments.TryGetValue((string)body["PaymentId"] ?? "", out p)) return Error("255", "Платеж не найден");
            switch (method)
            {
                case "Init":
                    var amount = (long?)body["Amount"] ?? 0;
                    if (amount <= 0) return Error("9", "Неверная сумма", "Amount должен быть больше нуля");
                    p = new Payment { PaymentId = (++_next).ToString(), OrderId = (string)body["OrderId"], Description = (string)body["Description"], Amount = amount };
                    Payments[p.PaymentId] = p;
                    return Ok(p, new { PaymentURL = $"https://securepay.tinkoff.ru/new/{p.PaymentId}" });
                case "GetQr":
                    if (p.Status != "NEW") return Error("3", $"Платеж в статусе {p.Status}");
                    return Ok(p, new { Data = $"https://qr.nspk.ru/TK{p.PaymentId}?type=02&bank=100000000004&sum={p.Amount}&cur=RUB&crc=7C3A" });
                case "GetState":
                    return Ok(p);
                case "Cancel":
                    if (p.Status == "NEW") { p.Status = "CANCELED"; return Ok(p, new { OriginalAmount = p.Amount, NewAmount = 0 }); }
                    if (p.Status != "CONFIRMED" && p.Status != "PARTIAL_REFUNDED") return Error("3", $"Нельзя отменить платеж в статусе {p.Status}");
                    var refund = (long?)body["Amount"] ?? p.Amount - p.Refunded;
                    if (refund <= 0 || refund > p.Amount - p.Refunded) return Error("3", $"Сумма возврата {refund} больше остатка {p.Amount - p.Refunded}");
                    p.Refunded += refund;
                    p.Status = p.Refunded == p.Amount ? "REFUNDED" : "PARTIAL_REFUNDED";
                    return Ok(p, new { OriginalAmount = p.Amount, NewAmount = p.Amount - p.Refunded });
            }
            return Response.NotFound(r);
        }
    }
}

// Working replacement of the bank's SBP "businessPaymentService" that the BraroTor plugin (032)
// calls over TLS (served by TlsRemoteServiceHost). Routes end in the method name under any base
// path: getQrCode issues a QR (unique qrcId) for an amount in kopecks; getQrdStatus reports
// NOT_STARTED until the QR is paid (POST .../pay {"qrcId"} or Pay() from a test), then ACCEPTED;
// EXPIRED once qrcExpire minutes have passed unpaid. qrRefund checks the request's msgSign
// (SHA256withRSA over the compact JSON of the other fields with every space removed, with the key
// of certs/sbp-sign.cer), refunds only ACCEPTED QRs and not above what is left of the paid sum,
// and answers code "1" (processing); getRefundStatus then answers "0". Code "0" is success; a
// request without the X-User-Login header is refused. GET .../state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("brarotor"), Tls]
    public class BraroTorBankService : RemoteService
    {
        public const string UserLogin = "kiosk-sbp", MerchantId = "MA0000000001";

        public class Qr
        {
            public string QrcId, OperationId, SourceId, Payload, Status = "NOT_STARTED", TrxId;
            public int Amount, Refunded;
            public DateTime Expires;
        }

        public class Refund
        {
            public string RefundId, SourceId, OriginalId;
            public int Amount;
            public bool Done;
        }

        public Dictionary<string, Qr> Qrs { get; } = new Dictionary<string, Qr>();
        public Dictionary<string, Refund> Refunds { get; } = new Dictionary<string, Refund>();
        private int _next;

        /// <summary>The customer pays the QR in the bank's app.</summary>
        public bool Pay(string qrcId)
        {
            lock (this)
            {
                if (!Qrs.TryGetValue(qrcId ?? "", out var qr) || Status(qr) != "NOT_STARTED") return false;
                qr.Status = "ACCEPTED";
                qr.TrxId = $"{DateTime.Now:yyMMdd}0440440{++_next:D13}";
                return true;
            }
        }

        private static string Status(Qr qr)
        {
            if (qr.Status == "NOT_STARTED" && DateTime.Now > qr.Expires) qr.Status = "EXPIRED";
            return qr.Status;
        }

        private static Response Code(string code, string message, object rest = null)
        {
            var o = rest == null ? new JObject() : JObject.FromObject(rest);
            o["code"] = code;
            o["message"] = message;
            return Response.Json(o.ToString(Formatting.None));
        }

        public override Response Handle(Request r)
        {
            var method = r.Path.TrimEnd('/').Split('/').Last();
            if (method == "state") return Response.Json(new { qrs = Qrs.Values, refunds = Refunds.Values });
            if (method == "pay") return Pay((string)r.Json["qrcId"]) ? Code("0", "paid") : Code("4", "no unpaid QR " + r.Json["qrcId"]);
            if (!r.Headers.TryGetValue("X-User-Login", out var login) || login != UserLogin) return Code("4", "Unknown user " + login);
            var body = r.Json;
            switch (method)
            {
                case "getQrCode":
                    var amount = (int?)body["amount"] ?? 0;
                    if (amount <= 0 || (string)body["currency"] != "RUB") return Code("4", "Invalid amount or currency");
                    if ((string)body["merchantId"] != MerchantId) return Code("4", "Unknown merchant " + body["merchantId"]);
                    var n = ++_next;
                    var qr = new Qr
                    {
                        QrcId = $"AS{n:D30}", OperationId = $"{n:D10}", SourceId = (string)body["sourceId"], Amount = amount,
                        Expires = DateTime.Now.AddMinutes((int?)body["qrcExpire"] ?? 10),
                    };
                    qr.Payload = $"https://qr.nspk.ru/{qr.QrcId}?type={body["qrcType"]}&bank=100000000111&sum={amount}&cur=RUB&crc=AB75";
                    Qrs[qr.QrcId] = qr;
                    return Code("0", "SUCCESS", new
                    {
                        sourceId = qr.SourceId, operationId = qr.OperationId,
                        data = new { qrcId = qr.QrcId, payload = qr.Payload, payloadBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(qr.Payload)), status = "NEW" },
                    });
                case "getQrdStatus":
                    if (!Qrs.TryGetValue((string)body["qrcId"] ?? "", out qr) || qr.OperationId != (string)body["operationId"]) return Code("4", "QR not found");
                    return Code("0", "SUCCESS", new { sourceId = (string)body["sourceId"], operationId = qr.OperationId, data = new { qrcId = qr.QrcId, status = Status(qr), trxId = qr.TrxId } });
                case "qrRefund":
                    if (!SignatureValid(body)) return Code("4", "Invalid msgSign");
                    qr = Qrs.Values.FirstOrDefault(q => q.SourceId == (string)body["originalId"]);
                    if (qr == null) return Code("4", "Payment not found: " + body["originalId"]);
                    if (Status(qr) != "ACCEPTED") return Code("4", $"Payment is {qr.Status}, not ACCEPTED");
                    amount = (int?)body["amount"] ?? 0;
                    if (amount <= 0 || amount > qr.Amount - qr.Refunded) return Code("4", $"Refund {amount} exceeds what is left of the payment ({qr.Amount - qr.Refunded})");
                    qr.Refunded += amount;
                    var refund = new Refund { RefundId = $"RF{++_next:D20}", SourceId = (string)body["sourceId"], OriginalId = qr.SourceId, Amount = amount };
                    Refunds[refund.RefundId] = refund;
                    return Code("1", "IN_PROGRESS", new { sourceId = refund.SourceId, originalId = refund.OriginalId, refundId = refund.RefundId });
                case "getRefundStatus":
                    if (!Refunds.TryGetValue((string)body["refundId"] ?? "", out refund)) return Code("-31", "Refund not found");
                    refund.Done = true;
                    return Code("0", "ACCEPTED", new { sourceId = refund.SourceId, originalId = refund.OriginalId, refundId = refund.RefundId, trxId = Qrs.Values.First(q => q.SourceId == refund.OriginalId).TrxId });
            }
            return Response.NotFound(r);
        }

        /// <summary>msgSign over the other fields, as sent, in compact JSON with every space removed.</summary>
        private static bool SignatureValid(JObject body)
        {
            var sign = (string)body["msgSign"];
            if (string.IsNullOrEmpty(sign)) return false;
            var rest = (JObject)body.DeepClone();
            rest.Remove("msgSign");
            return TlsRemoteServiceHost.SbpSignatureValid(Encoding.UTF8.GetBytes(rest.ToString(Formatting.None).Replace(" ", "")), sign);
        }
    }
}

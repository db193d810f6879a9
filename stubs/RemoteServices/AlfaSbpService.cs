// Working replacement of the Alfa-Bank SBP QR API that the Alfa SBP plugin (021) calls, over TLS
// (TlsRemoteServiceHost; a client certificate, when sent, must be issued by certs/sbp-ca.pem). Every
// call is a POST to one URL; the JSON body's "command" chooses the operation. Each request must carry
// header key-name = KeyAlias and header Authorization = Base64 RSA PKCS#1 v1.5 SHA-256 signature of
// the exact body bytes, checked with the public key of certs/sbp-sign.cer (else ErrorCode -1).
// GetQRCd {TermNo, qrTtl (minutes), amount (kopecks), currency RUB, messageID} registers a QR (unique
// qrcId and payrrn; image = Base64 of its payload) with status NTST; GetQRCstatus {qrcId, payrrn}
// answers NTST until the QR is paid (POST .../pay {"qrcId"} or Pay() from a test: ACWP with trxId)
// or rejected (.../reject or Reject(): RJCT); an unpaid QR past its qrTtl answers ErrorCode 999,
// "999RQ05014". QRCreversal {qrcId, payrrn} reverses a paid QR once (ErrorCode 0, trxId, amount);
// any other QR: ErrorCode 12. GET .../state shows what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("alfasbp"), Tls]
    public class AlfaSbpService : RemoteService
    {
        public const string KeyAlias = "alfa-kiosk-key";

        public class Qr
        {
            public string QrcId, Payrrn, MessageId, TermNo, Payload, Status = "NTST", TrxId, ReversalTrxId;
            public long Amount;
            public DateTime Expires;
        }

        public Dictionary<string, Qr> Qrs { get; } = new Dictionary<string, Qr>();
        private long _next;

        /// <summary>The guest pays the QR in the bank's app.</summary>
        public bool Pay(string qrcId) => Move(qrcId, "ACWP");

        /// <summary>The guest's bank rejects the payment.</summary>
        public bool Reject(string qrcId) => Move(qrcId, "RJCT");

        private bool Move(string qrcId, string status)
        {
            lock (this)
            {
                if (!Qrs.TryGetValue(qrcId ?? "", out var qr) || qr.Status != "NTST" || DateTime.Now > qr.Expires) return false;
                qr.Status = status;
                if (status == "ACWP") qr.TrxId = $"A{DateTime.Now:yyMMdd}{++_next:D10}";
                return true;
            }
        }

        private static Response Error(int code, string message) => Response.Json(new JObject { ["ErrorCode"] = code, ["message"] = message }.ToString());

        public override Response Handle(Request r)
        {
            var last = r.Path.TrimEnd('/').Split('/').Last();
            if (r.Method == "GET" && last == "state") return Response.Json(Qrs.Values);
            if (last == "pay") return Pay((string)r.Json["qrcId"]) ? Error(0, "paid") : Error(4, "no unpaid QR " + r.Json["qrcId"]);
            if (last == "reject") return Reject((string)r.Json["qrcId"]) ? Error(0, "rejected") : Error(4, "no unpaid QR " + r.Json["qrcId"]);
            r.Headers.TryGetValue("key-name", out var alias);
            if ((alias ?? "").Split(',')[0].Trim() != KeyAlias) return Error(-1, "Unknown key-name " + alias);
            if (!SignatureValid(r)) return Error(-1, "Invalid signature");
            var body = r.Json;
            var command = (string)body["command"];
            Qr qr = null;
            if (command != "GetQRCd" && (!Qrs.TryGetValue((string)body["qrcId"] ?? "", out qr) || qr.Payrrn != (string)body["payrrn"]))
                return Error(3, "QR not found: " + body["qrcId"]);
            switch (command)
            {
                case "GetQRCd":
                    var amount = (long?)body["amount"] ?? 0;
                    if (amount <= 0 || (string)body["currency"] != "RUB") return Error(5, "Invalid amount or currency");
                    if (!int.TryParse((string)body["TermNo"], out var term)) return Error(5, "Invalid TermNo " + body["TermNo"]);
                    var n = ++_next;
                    qr = new Qr
                    {
                        QrcId = $"AD{n:D30}", Payrrn = $"{n:D12}", MessageId = (string)body["messageID"], TermNo = term.ToString(), Amount = amount,
                        Expires = DateTime.Now.AddMinutes(int.TryParse((string)body["qrTtl"], out var ttl) ? ttl : 3),
                    };
                    qr.Payload = $"https://qr.nspk.ru/{qr.QrcId}?type={body["qrcType"]}&bank=100000000008&sum={amount}&cur=RUB";
                    Qrs[qr.QrcId] = qr;
                    return Response.Json(new JObject
                    {
                        ["ErrorCode"] = 0, ["TermNo"] = term, ["image"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(qr.Payload)), ["message"] = "OK",
                        ["messageID"] = qr.MessageId, ["payload"] = qr.Payload, ["payrrn"] = qr.Payrrn, ["qrcId"] = qr.QrcId, ["status"] = qr.Status,
                    }.ToString());
                case "GetQRCstatus":
                    if (qr.Status == "NTST" && DateTime.Now > qr.Expires) return Error(999, "999RQ05014 QR code lifetime has expired");
                    return Response.Json(new JObject
                    {
                        ["ErrorCode"] = 0, ["message"] = "OK", ["qrcId"] = qr.QrcId, ["status"] = qr.Status, ["trxId"] = qr.TrxId, ["payrrn"] = qr.Payrrn,
                        ["TermNo"] = int.Parse(qr.TermNo), ["amount"] = qr.Amount, ["currency"] = "RUB", ["messageID"] = (string)body["messageID"],
                    }.ToString());
                case "QRCreversal":
                    if (qr.Status != "ACWP" || qr.ReversalTrxId != null) return Error(12, $"QR {qr.QrcId} is {(qr.ReversalTrxId != null ? "already reversed" : qr.Status)}: no reversal");
                    qr.ReversalTrxId = $"R{DateTime.Now:yyMMdd}{++_next:D10}";
                    return Response.Json(new JObject
                    {
                        ["ErrorCode"] = 0, ["TermNo"] = int.Parse(qr.TermNo), ["amount"] = qr.Amount, ["currency"] = "RUB", ["message"] = "OK",
                        ["messageID"] = (string)body["messageID"], ["payrrn"] = qr.Payrrn, ["trxDT"] = DateTimeOffset.Now.ToUnixTimeSeconds(),
                        ["trxId"] = qr.ReversalTrxId, ["restAmount"] = "0",
                    }.ToString());
            }
            return Error(5, "Unknown command " + command);
        }

        private static bool SignatureValid(Request r)
        {
            return r.Headers.TryGetValue("Authorization", out var sign) && TlsRemoteServiceHost.SbpSignatureValid(Encoding.UTF8.GetBytes(r.Body ?? ""), sign);
        }
    }
}

// Working replacement of the Mongolian e-barimt services that the MongoliaFiscalService plugin (031)
// calls: the local PosAPI (receipts) and the public tax-code list (api.ebarimt.mn in production).
// POST rest/receipt {branchNo, totalAmount, totalVAT, merchantTin, posNo, customerTin, consumerNo, type,
// billIdSuffix, receipts[{totalAmount, taxType, totalVAT, items[{name, barCode, taxProductCode, qty,
// unitPrice, totalVAT, totalAmount}]}], payments[{code, status, paidAmount}]} checks the request (merchant
// TIN and POS number given; type B2C_RECEIPT with an 8-digit consumer number or none, or B2B_RECEIPT with
// a customer TIN of 11 or 14 digits; each receipt of a known tax type, with items whose amounts and VAT sum
// to its totals, no VAT outside VAT_ABLE, and for VAT_FREE/VAT_ZERO/NO_VAT items a tax product code of
// that type valid today; receipts summing to the request's totalAmount and totalVAT; payments of known
// codes covering the total), stores the receipt and answers {id (33 digits), version, posId, status
// "SUCCESS", qrData, lottery (B2C only), date, easy, receipts[{id, taxType, totalAmount, totalVAT}]};
// a rejected request gets 400 {status "ERROR", message}. DELETE rest/receipt {id, date} deletes a stored
// receipt (its date must match; deleted once): true, else 400 false.
// GET api/receipt/receipt/getProductTaxCode lists the tax product codes {msg, status, data[...]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("ebarimt")]
    public class EbarimtService : RemoteService
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly string[] TaxTypes = { "VAT_ABLE", "VAT_FREE", "VAT_ZERO", "NO_VAT" };
        private static readonly string[] PaymentCodes = { "CASH", "PAYMENT_CARD", "BANK_TRANSFER", "BONUS_CARD_TEST", "EMD" };

        public class TaxCode
        {
            public string startDate, endDate, taxProductCode, taxProductName, taxTypeName;
            public int taxTypeCode;
        }

        public class StoredReceipt
        {
            public string Id, Date, Type, ConsumerNo, CustomerTin, Lottery, QrData, BillIdSuffix;
            public decimal TotalAmount, TotalVat;
            public Dictionary<string, decimal> VatByTaxType = new Dictionary<string, decimal>();
            public JObject Request;
            public DateTime? DeletedAt;
        }

        /// <summary>
        /// This is a fixed list of five codes, while the public service returns the tax authority's
        /// current list, so Issue rejects any other code here.
        /// </summary>
        public List<TaxCode> TaxCodes { get; } = new List<TaxCode>
        {
            new TaxCode { taxProductCode = "305", taxProductName = "Drinking water and unprocessed food", taxTypeCode = 2, taxTypeName = "VAT_FREE", startDate = "2020-01-01 00:00:00" },
            new TaxCode { taxProductCode = "330", taxProductName = "Medical goods and services", taxTypeCode = 2, taxTypeName = "VAT_FREE", startDate = "2020-01-01 00:00:00" },
            new TaxCode { taxProductCode = "399", taxProductName = "Bread and flour (until 2021)", taxTypeCode = 2, taxTypeName = "VAT_FREE", startDate = "2016-01-01 00:00:00", endDate = "2021-12-31 23:59:59" },
            new TaxCode { taxProductCode = "501", taxProductName = "Exported goods", taxTypeCode = 3, taxTypeName = "VAT_ZERO", startDate = "2020-01-01 00:00:00" },
            new TaxCode { taxProductCode = "601", taxProductName = "Goods outside the VAT scope", taxTypeCode = 4, taxTypeName = "NO_VAT", startDate = "2020-01-01 00:00:00" },
        };

        /// <summary>Stored receipts by id, in the order issued.</summary>
        public Dictionary<string, StoredReceipt> Receipts { get; } = new Dictionary<string, StoredReceipt>();
        private readonly Random _random = new Random();

        public override Response Handle(Request r)
        {
            var path = r.Path.Trim('/');
            if (path == "api/receipt/receipt/getProductTaxCode" && r.Method == "GET")
                return Response.Json(new { msg = "", status = 200, data = TaxCodes });
            if (path != "rest/receipt") return Response.NotFound(r);
            if (r.Method == "POST") return Issue(r.Json);
            if (r.Method == "DELETE") return Delete(r.Json);
            return Response.NotFound(r);
        }

        private static Response Error(string message) => Response.Json(new { status = "ERROR", message }, 400);

        private static decimal Dec(JToken t) => t == null || t.Type == JTokenType.Null ? 0m : t.Value<decimal>();
        private static string Str(JToken t) => t == null || t.Type == JTokenType.Null ? null : (string)t;
        private static bool Digits(string s, params int[] lengths) => s != null && lengths.Contains(s.Length) && s.All(char.IsDigit);

        private Response Issue(JObject body)
        {
            var merchantTin = Str(body["merchantTin"]);
            if (string.IsNullOrEmpty(merchantTin) || string.IsNullOrEmpty(Str(body["posNo"])))
                return Error("merchantTin and posNo are required");
            var type = Str(body["type"]);
            var consumerNo = Str(body["consumerNo"]);
            var customerTin = Str(body["customerTin"]);
            if (type == "B2C_RECEIPT")
            {
                if (consumerNo != null && !Digits(consumerNo, 8)) return Error($"consumerNo '{consumerNo}' is not 8 digits");
            }
            else if (type == "B2B_RECEIPT")
            {
                if (!Digits(customerTin, 11, 14)) return Error($"customerTin '{customerTin}' is not a TIN of 11 or 14 digits");
            }
            else return Error($"unknown receipt type '{type}'");

            var receipts = body["receipts"] as JArray;
            if (receipts == null || receipts.Count == 0) return Error("no receipts");
            var stored = new StoredReceipt { Type = type, ConsumerNo = consumerNo, CustomerTin = customerTin, BillIdSuffix = Str(body["billIdSuffix"]), Request = body };
            var parts = new List<(string taxType, JToken amount, decimal vat)>();
            foreach (JObject receipt in receipts)
            {
                var taxType = Str(receipt["taxType"]);
                if (!TaxTypes.Contains(taxType)) return Error($"unknown taxType '{taxType}'");
                if (stored.VatByTaxType.ContainsKey(taxType)) return Error($"two receipts of taxType {taxType}");
                var items = receipt["items"] as JArray;
                if (items == null || items.Count == 0) return Error($"{taxType} receipt has no items");
                decimal amount = 0, vat = 0;
                foreach (JObject item in items)
                {
                    var name = Str(item["name"]);
                    if (Dec(item["qty"]) <= 0) return Error($"item '{name}': qty must be positive");
                    if (taxType != "VAT_ABLE")
                    {
                        if (Dec(item["totalVAT"]) != 0) return Error($"item '{name}': {taxType} item with VAT");
                        var code = Str(item["taxProductCode"]);
                        if (!TaxCodes.Any(c => c.taxProductCode == code && c.taxTypeName == taxType && Valid(c)))
                            return Error($"item '{name}': taxProductCode '{code}' is not a valid {taxType} code");
                    }
                    amount += Dec(item["totalAmount"]);
                    vat += Dec(item["totalVAT"]);
                }
                if (amount != Dec(receipt["totalAmount"])) return Error($"{taxType} receipt: totalAmount {Dec(receipt["totalAmount"])} is not the items' {amount}");
                if (vat != Dec(receipt["totalVAT"])) return Error($"{taxType} receipt: totalVAT {Dec(receipt["totalVAT"])} is not the items' {vat}");
                stored.VatByTaxType[taxType] = vat;
                stored.TotalAmount += amount;
                stored.TotalVat += vat;
                parts.Add((taxType, receipt["totalAmount"], vat));
            }
            if (stored.TotalAmount != Dec(body["totalAmount"])) return Error($"totalAmount {Dec(body["totalAmount"])} is not the receipts' {stored.TotalAmount}");
            if (stored.TotalVat != Dec(body["totalVAT"])) return Error($"totalVAT {Dec(body["totalVAT"])} is not the receipts' {stored.TotalVat}");
            var payments = body["payments"] as JArray ?? new JArray();
            var codes = payments.Select(p => Str(p["code"])).ToList();
            if (codes.Any(c => !PaymentCodes.Contains(c))) return Error($"unknown payment code '{codes.First(c => !PaymentCodes.Contains(c))}'");
            var paid = payments.Sum(p => Dec(p["paidAmount"]));
            if (paid < stored.TotalAmount) return Error($"payments {paid} do not cover {stored.TotalAmount}");

            var now = DateTime.Now;
            var sequence = Receipts.Count + 1;
            stored.Id = (merchantTin.PadLeft(11, '0') + now.ToString("yyyyMMdd") + sequence.ToString("D14")).Substring(0, 33);
            stored.Date = now.ToString(DateFormat, CultureInfo.InvariantCulture);
            // The lottery number is drawn at random here (two letters, a space and eight digits)
            // instead of coming from the tax system.
            stored.Lottery = type == "B2C_RECEIPT" ? $"{(char)('A' + _random.Next(26))}{(char)('A' + _random.Next(26))} {_random.Next(100000000):D8}" : "";
            stored.QrData = string.Concat(Enumerable.Range(0, 4).Select(_ => _random.Next(100000000).ToString("D8"))) + ((long)(stored.TotalAmount * 100)).ToString("D10");
            Receipts[stored.Id] = stored;
            return Response.Json(new
            {
                id = stored.Id, version = "3.0.0", posId = 1, status = "SUCCESS", qrData = stored.QrData, lottery = stored.Lottery,
                date = stored.Date, message = "", easy = false,
                receipts = parts.Select((p, i) => new { id = stored.Id.Substring(0, 31) + (i + 1).ToString("D2"), p.taxType, totalAmount = p.amount, totalVAT = p.vat }),
            });
        }

        private static bool Valid(TaxCode code)
        {
            var now = DateTime.Now;
            DateTime Parse(string s, DateTime empty) => s == null ? empty
                : DateTime.ParseExact(s, DateFormat, CultureInfo.InvariantCulture);
            return Parse(code.startDate, DateTime.MinValue) <= now && now <= Parse(code.endDate, DateTime.MaxValue);
        }

        private Response Delete(JObject body)
        {
            var id = Str(body["id"]);
            if (id == null || !Receipts.TryGetValue(id, out var stored) || stored.Date != Str(body["date"]) || stored.DeletedAt != null)
                return Response.Json(false, 400);
            stored.DeletedAt = DateTime.Now;
            return Response.Json(true);
        }
    }
}

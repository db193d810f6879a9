/*
 * The shape of the VAT reason code lookup answer: a message, a status number and a list of codes.
 * Each code has validity dates as text, a tax product code and name, and a tax type code and name.
 * Explicit JSON names fix the field names whatever the shared naming policy is.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ObriRel.MongoliaFiscalService.DTOs
{
    public class VatReasonCodeResponse
    {
        [JsonPropertyName("msg")]
        public string Msg { get; set; }

        [JsonPropertyName("status")]
        public int Status { get; set; }

        [JsonPropertyName("data")]
        public List<VatReasonCode> Data { get; set; }
    }

    public class VatReasonCode
    {
        [JsonPropertyName("startDate")]
        public string StartDate { get; set; }

        [JsonPropertyName("endDate")]
        public string EndDate { get; set; }

        [JsonPropertyName("taxProductCode")]
        public string TaxProductCode { get; set; }

        [JsonPropertyName("taxProductName")]
        public string TaxProductName { get; set; }

        [JsonPropertyName("taxTypeCode")]
        public int TaxTypeCode { get; set; }

        [JsonPropertyName("taxTypeName")]
        public string TaxTypeName { get; set; }
    }
}

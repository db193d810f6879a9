/*
 * Response asking for a QR code to be printed on the receipt. Operation, Type and DataType are
 * fixed. Data carries the constructor's QR content, and Header comes from settings.
 */
using System.Text.Json.Serialization;
using ObriRel.WebArrivals.Properties;

namespace ObriRel.WebArrivals.Dtos.ExternalOperations
{
    public class AdditionalPrintInfoResponse
    {
        public AdditionalPrintInfoResponse(string data)
        {
            Data = data;
        }

        [JsonPropertyName("Operation")]
        public string Operation => "Print";

        [JsonPropertyName("Type")]
        public string Type => "Receipt";

        [JsonPropertyName("DataType")]
        public string DataType => "Qr";

        [JsonPropertyName("Data")] 
        public string Data { get; set; }

        /// <summary>
        /// Header is left out of the JSON when the setting is null.
        /// </summary>
        [JsonPropertyName("Header")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Header => Settings.Default.QrCodeChequeHeader;
    }
}

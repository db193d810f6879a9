/*
 * Response describing extra receipt printing. Operation and Type are fixed get-only values, while
 * data, its type and an optional header and footer come from the constructor.
 */
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    /// <summary>
    /// Ответ, содержащий информацию о необходимой печати
    /// </summary>
    public class AdditionalPrintInfoResponse
    {
        public AdditionalPrintInfoResponse(string data, AdditionalPrintDataType dataType, string header = null, string footer = null)
        {
            Data = data;
            DataType = dataType;
            Header = header;
            Footer = footer;
        }

        /// <summary>
        /// Having no setter, this always serializes as Print and cannot be changed by callers; Type
        /// below works the same way with Receipt.
        /// </summary>
        [JsonProperty("Operation")]
        public string Operation => "Print";

        [JsonProperty("Type")]
        public string Type => "Receipt";

        [JsonProperty("DataType")]
        public AdditionalPrintDataType DataType { get; set; }

        [JsonProperty("Data")]
        public string Data { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, the key is left out when null, which is the constructor's
        /// default for both Header and Footer.
        /// </summary>
        [JsonProperty("Header", NullValueHandling = NullValueHandling.Ignore)]
        public string Header { get; set; }

        [JsonProperty("Footer", NullValueHandling = NullValueHandling.Ignore)]
        public string Footer { get; set; }
    }
}

using Newtonsoft.Json;

namespace ObriRel.TinkoffSBP.DTOs
{
    /// <summary>
    /// The bank payment behind the QR shown for an order, stored on the order under
    /// TinkoffSBPPlugin.ExternalDataOrder.
    /// </summary>
    public class QrResponse
    {
        [JsonProperty("PaymentId")]
        public string PaymentId { get; set; }

        [JsonProperty("OrderId")]
        public string OrderId { get; set; }

        /// <summary>Sum in kopecks.</summary>
        [JsonProperty("Amount")]
        public long Amount { get; set; }

        /// <summary>SBP payload the QR is drawn from.</summary>
        [JsonProperty("Data")]
        public string Data { get; set; }
    }

    /// <summary>The bank's answer to every method.</summary>
    public class TinkoffResponse
    {
        public bool Success { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public string Status { get; set; }
        public string PaymentId { get; set; }
        public string OrderId { get; set; }
        public long Amount { get; set; }
        public string Data { get; set; }
    }

    public class ApiException : System.Exception
    {
        public ApiException(string method, TinkoffResponse response)
            : base($"{method}: [{response?.ErrorCode}] {response?.Message} {response?.Details}".TrimEnd()) { }

        public ApiException(string message) : base(message) { }
    }
}

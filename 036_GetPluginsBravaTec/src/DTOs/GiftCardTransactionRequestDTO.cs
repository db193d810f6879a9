/*
 * Request body for a gift card redemption. The constructor fills in the card, amount, order id and
 * optional PIN and tracking id, and builds the invoice number; the status is fixed.
 */
using System;
using Get.Plugins.BravaTec.Properties;
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class GiftCardTransactionRequestDTO
    {
        public GiftCardTransactionRequestDTO(decimal amount, int orderNumber, Guid orderId, string cardNumber, string cardPin = null, string cardTrackingId = null)
        {
            CardNumber = cardNumber;
            Amount = amount;
            IikoOrderId = orderId;
            // ToString("D4") pads to at least four digits, so order 42 becomes 0042 before
            // GetTransactionNumber trims longer numbers.
            InvoiceNumber = GetTransactionNumber(orderNumber.ToString("D4"));
            CardPin = cardPin;
            CardTrackingId = cardTrackingId;
        }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status => "redeem";

        [Newtonsoft.Json.JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// A null PIN or tracking id is omitted from the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cardPin", NullValueHandling = NullValueHandling.Ignore)]
        public string CardPin { get; set; }

        [Newtonsoft.Json.JsonProperty("cardTrackingId", NullValueHandling = NullValueHandling.Ignore)]
        public string CardTrackingId { get; set; }

        [Newtonsoft.Json.JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("orderId")]
        public Guid IikoOrderId { get; set; }

        private string GetTransactionNumber(string orderNumber)
        {
            // Keeps only the last four characters: 123456 gives 3456 and 0042 stays as is, so the
            // suffix is always four characters.
            var result = orderNumber.Length > 4 ? orderNumber.Remove(0, orderNumber.Length - 4) : orderNumber;

            return $"{Settings.Default.POS_Id}{DateTime.Now:yyMMdd}{BravaTecPlugin.SaleId}{result}";
        }
    }
}

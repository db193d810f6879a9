/*
 * Per-order record saved by CustomDataDb, holding the order id and QrInfo, a string that the
 * handlers parse back into a QrResponse.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    using System;
    using Newtonsoft.Json;

    public class CustomDataOrder
    {
        [JsonProperty("OrderId")]
        public Guid OrderId;

        [JsonProperty("QrInfo")]
        public string QrInfo;

        public CustomDataOrder()
        {

        }

        public CustomDataOrder(Guid orderId, string qrInfo)
        {
            OrderId = orderId;
            QrInfo = qrInfo;
        }

        /// <summary>
        /// QrInfo holds the QrResponse as nested JSON text, so that text is serialized a second
        /// time when the record itself is stored.
        /// </summary>
        public CustomDataOrder(Guid orderId, QrResponse qrResponse)
        {
            this.OrderId = orderId;
            this.QrInfo = JsonConvert.SerializeObject(qrResponse);
        }
    }
}

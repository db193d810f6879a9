/*
 * Body of the refund call. It holds the order id and the establishment id, which is read from
 * settings each time it is serialized.
 */
using ObriRel.SyveTor.Properties;
using Newtonsoft.Json;
using System;

namespace ObriRel.SyveTor.DTOs
{
    internal class OrderRefundRequest
    {
        internal OrderRefundRequest(Guid orderId)
        {
            OrderId = orderId;
        }

        [JsonProperty("establishmentId")]
        public int EstablishmentId
        {
            get
            {
                return Settings.Default.EstablishmentId;
            }
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
    }
}

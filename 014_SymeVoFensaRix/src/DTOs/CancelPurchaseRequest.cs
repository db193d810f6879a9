using Newtonsoft.Json;

namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Cancel purchase request structure. </summary>
    class CancelPurchaseRequest
    {
        /// <summary>
        /// Init cancel purchase request.
        /// </summary>
        /// <param name="orderId">Order Id.</param>
        /// <param name="orderSumWithDiscount">full order sum with discount.</param>
        public CancelPurchaseRequest(string orderId, decimal orderSumWithDiscount)
        {
            // Reads the static terminals group, so it must be set before this constructor runs or
            // a NullReferenceException follows.
            OrganizationId = FensaRixPlugin.TerminalsGroup.Id.ToString();
            OrderId = orderId;
            OrderSumWithDiscount = orderSumWithDiscount;

        }

        /// <summary>
        /// Parameterless constructor so Newtonsoft.Json can create the object when deserializing.
        /// </summary>
        public CancelPurchaseRequest()
        {
        }

        [JsonProperty("OrganizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty("OrderId")]
        public string OrderId { get; set; }
        [JsonProperty("OrderSumWithDiscount")]
        public decimal OrderSumWithDiscount { get; set; }

    }
}

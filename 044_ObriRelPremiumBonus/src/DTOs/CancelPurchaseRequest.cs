/*
 * Request body for cancel-purchase, pairing the service's purchase id with the order Guid sent as
 * external_purchase_id, the same field PurchaseRequest fills from order.Id.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using System;
    using Newtonsoft.Json;

    internal class CancelPurchaseRequest
    {
        public CancelPurchaseRequest(
            string purchaseId,
            Guid orderId)
        {
            PurchaseId = purchaseId;
            ExternalPurchaseId = orderId;
        }

        [JsonProperty("purchase_id")]
        public string PurchaseId { get; set; }

        [JsonProperty("external_purchase_id")]
        public Guid ExternalPurchaseId { get; set; }
    }
}

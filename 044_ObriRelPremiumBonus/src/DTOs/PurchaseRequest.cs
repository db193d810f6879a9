/*
 * Purchase body: it reuses everything WriteOffRequest builds from the order and phone. It then
 * adds the order Id as external_purchase_id, the bonus amount to write off, and fixed values for
 * cashier, waiters and status.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Orders;

    internal class PurchaseRequest : WriteOffRequest
    {
        public PurchaseRequest(IOrder order, string phone, decimal writeOffBonus)
            : base(order, phone)
        {
            ExternalPurchaseId = order.Id;
            WriteOffBonus = writeOffBonus;
        }

        [JsonProperty("external_purchase_id")]
        public Guid ExternalPurchaseId { get; set; }

        [JsonProperty("cashier_name")]
        public string CashierName => "Kiosk";

        /// <summary>
        /// A new one-element list is built each time this property is read.
        /// </summary>
        [JsonProperty("waiters_names")]
        public List<string> WaitersNames => new List<string>() { "Kiosk" };

        [JsonProperty("write_off_bonus")]
        public decimal WriteOffBonus { get; set; }

        [JsonProperty("purchase_status")]
        public string PurchaseStatus => "approved";

    }
}

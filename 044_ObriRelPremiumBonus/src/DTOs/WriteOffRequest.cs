/*
 * Turns a front-end order into a write-off body: non-deleted top-level product and compound items
 * become Items, applied discounts are summed, and the kind of order picks the sale channel.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;

    internal class WriteOffRequest : Request
    {
        /// <summary>
        /// Sale point fields stay empty rather than coming from the order.
        /// </summary>
        public WriteOffRequest(IOrder order, string phone) : base("", "")
        {
            this.Phone = phone;
            this.Items = new List<Item>();
            var appliedDiscounts = order.AppliedDiscounts;
            foreach (var orderRootItem in order.Items.Where(x => !x.Deleted))
            {
                switch (orderRootItem)
                {
                    case IOrderProductItem product:
                        this.Items.Add(new Item(product, appliedDiscounts));
                        break;
                    case IOrderCompoundItem compound:
                        this.Items.Add(new Item(compound, appliedDiscounts));
                        break;
                    // Any other item kind is only logged and skipped, so Items can be shorter than
                    // the order's item list.
                    default:
                        PluginContext.Log.Warn($"Unsupported item ({orderRootItem.Id}) type '{orderRootItem.GetType()}'");
                        break;
                }
            }

            // With no applied discounts, the sum is zero.
            this.Discount = order.AppliedDiscounts.Sum(x => x.DiscountSum);
            this.Phone = phone;
            // Delivery orders are sent as pickup, and any other order as in_institution.
            this.SaleChannel = order is IDeliveryOrder ? "pickup" : "in_institution";
        }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// This constructor never assigns it, so it serializes as null.
        /// </summary>
        [JsonProperty("promocode")]
        public string Promocode { get; set; }

        [JsonProperty("sale_channel")]
        public string SaleChannel { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("items")]
        public List<Item> Items { get; set; }
    }
}

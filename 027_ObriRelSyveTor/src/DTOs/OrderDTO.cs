/*
 * Turns an order into its menu lines and a list of order-wide discounts. Deleted items are
 * skipped. Product and compound items are mapped, and any other item type is logged as a warning
 * and left out. One constructor works discounts out from the applied discounts of the order. The
 * other uses a map of discount lists keyed by order item id that the caller built.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.SyveTor.DTOs
{
    internal class OrderDTO
    {
        internal OrderDTO()
        { }

        internal OrderDTO(IOrder order)
        {
            MenuItems = new List<MenuItemDTO>();
            Discounts = new List<DiscountDTO>();
            // The same applied discounts feed both the per-line breakdown and the order-wide list,
            // so a discount can show in both.
            var appliedDiscounts = order.AppliedDiscounts;
            foreach (var orderItem in order.Items.Where(x => !x.Deleted))
            {
                // Product items are tested first and compound items second.
                if (orderItem is IOrderProductItem)
                {
                    MenuItems.Add(new MenuItemDTO(orderItem as IOrderProductItem, appliedDiscounts));
                    continue;
                }
                if (orderItem is IOrderCompoundItem)
                {
                    MenuItems.Add(new MenuItemDTO(orderItem as IOrderCompoundItem, appliedDiscounts));
                    continue;
                }

                PluginContext.Log.Warn($"Unsupported item ({orderItem.Id}) type '{orderItem.GetType()}'");
            }
            foreach (var d in appliedDiscounts)
            {
                Discounts.Add(new DiscountDTO(d));
            }
        }

        internal OrderDTO(IOrder order, Dictionary<Guid, List<DiscountDTO>> orderItemsDiscounts)
        {
            MenuItems = new List<MenuItemDTO>();
            // All per-item lists are flattened, keeping only entries with Value below 100. A map
            // {A: [5, 150], B: [20]} gives [5, 20].
            Discounts = orderItemsDiscounts.SelectMany(d => d.Value.Where(i => i.Value < 100)).ToList();
            foreach (var orderItem in order.Items.Where(x => !x.Deleted))
            {
                if (orderItem is IOrderProductItem)
                {
                    // A missing key leaves the list null, and MenuItemDTO turns null into an empty
                    // list.
                    orderItemsDiscounts.TryGetValue((orderItem as IOrderProductItem).Id, out List<DiscountDTO> productItemDiscounts);
                    MenuItems.Add(new MenuItemDTO(orderItem as IOrderProductItem, productItemDiscounts));
                    continue;
                }
                if (orderItem is IOrderCompoundItem)
                {
                    var compundItem = (orderItem as IOrderCompoundItem);
                    // Compound lines are looked up by the id of their primary component, not by
                    // the id of the compound line.
                    orderItemsDiscounts.TryGetValue(compundItem.PrimaryComponent.Id, out List<DiscountDTO> compoundItemDiscounts);
                    MenuItems.Add(new MenuItemDTO(compundItem, compoundItemDiscounts));
                    continue;
                }

                PluginContext.Log.Warn($"Unsupported item ({orderItem.Id}) type '{orderItem.GetType()}'");
            }
        }

        [JsonProperty("menuItems")]
        public List<MenuItemDTO> MenuItems { get; set; }

        [JsonProperty("discounts")]
        public List<DiscountDTO> Discounts { get; set; }    
    }
}

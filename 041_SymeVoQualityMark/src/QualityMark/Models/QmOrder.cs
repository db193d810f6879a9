/*
 * Builds the cart sent with an operation. Each non-deleted order item becomes a QmProduct, and the
 * constructor is chosen by whether the item is a product, a compound or a service item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Get.Common.Cache;
using SymeVo.QualityMark.WaiterApi.Models;

namespace SymeVo.QualityMark.QualityMark.Models
{
    public class QmOrder
    {
        public QmOrder() { }
        public QmOrder(IOrder order)
        {
            Cart = new List<QmProduct>();

            // Deleted items are skipped, so the cart holds only what remains on the order.
            foreach (var item in order.Items.Where(x => !x.Deleted))
            {
                // Each item has its own try block. One failing conversion, such as a zero amount
                // in a price division, is logged and dropped without losing the rest of the cart.
                try
                {
                    var productItem = item as IOrderProductItem;
                    if (productItem != null)
                    {
                        Cart.Add(new QmProduct(productItem));
                        continue;
                    }

                    var compoundItem = item as IOrderCompoundItem;
                    if (compoundItem != null)
                    {
                        Cart.Add(new QmProduct(compoundItem));
                        continue;
                    }

                    var serviceItem = item as IOrderServiceItem;
                    if (serviceItem != null)
                    {
                        Cart.Add(new QmProduct(serviceItem));
                        continue;
                    }

                    // Items of any other kind are logged and left out of the cart.
                    PluginContext.Log.Warn($"Unknown type ({item.GetType()}) for {item.Id}({item})");

                }
                catch (Exception e)
                {
                    PluginContext.Log.Warn($"Error in ({item.GetType()}) for {item.Id}({item})\n{e}");
                }
            }            
        }

        [JsonProperty("cart")]
        public List<QmProduct> Cart { get; set; }
    }
}

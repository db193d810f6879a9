/*
 * Builds the purchase body sent to the loyalty service from a front order. It carries the order
 * total, the points to apply, and a product tree in which each kept order line becomes a
 * PurchaseProduct whose modifiers nest in its own Products list. TypePayment, ClientType and
 * IsKiosk serialize as the fixed values 1, 0 and true. ShopGUID is read from settings whenever the
 * object is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;

namespace ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos
{
    public class BasePurchaseRequest
    {
        /// <summary>
        /// Sets only the client; Price and Points stay 0 and Products stays null.
        /// </summary>
        public BasePurchaseRequest(string clientId)
        {
            ClientId = clientId;
        }

        public BasePurchaseRequest(string clientId, IOrder order, int points = 0)
        {
            try
            {
                Points = points;
                ClientId = clientId;
                Price = order.ResultSum;
                // Deleted lines are dropped before indexing, so IDs run without gaps: items A,
                // deleted B and C give A ID 0 and C ID 1.
                Products = order.Items
                    .Where(i => !i.Deleted)
                    .Select((orderItem, index) => new PurchaseProduct(orderItem, index))
                    .ToList();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in ctor BasePurchaseRequest", e);
                // Any failure, such as a zero Amount in a line, is logged and rethrown, so no
                // half-built request is returned.
                throw;
            }
        }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TypePayment => 1; 

        public int ClientType => 0;
        
        public decimal Price { get; set; }
        public int Points { get; set; }
        public bool IsKiosk => true; 
        public List<PurchaseProduct> Products { get; set; }
        [JsonProperty("ClientGUID")]
        public string ClientId { get; set; }
        [JsonProperty("ShopGUID")]
        public string ShopId => Settings.Default.ShopId;
    }

    public class PurchaseProduct
    {
        public PurchaseProduct(IOrderRootItem orderRootItem, int orderItemIndex)
        {
            if (orderRootItem is IOrderProductItem orderProductItem)
            {
                Quantity = orderProductItem.Amount;
                ID = orderItemIndex;
                Code = orderProductItem.Product.Id;
                Name = orderProductItem.Product.Name;
                // Unit price is the line total divided by quantity: ResultSum 300 with Amount 2
                // gives 150. An Amount of 0 throws DivideByZeroException.
                Price = orderProductItem.ResultSum / orderProductItem.Amount;
                
                Products = orderProductItem.AssignedModifiers
                    .Select((modifier, modifierIndex) => new PurchaseProduct(modifier, modifierIndex))
                    .ToList();
            }
            else if (orderRootItem is IOrderCompoundItem compoundOrderItem)
            {
                Quantity = compoundOrderItem.Amount;
                ID = orderItemIndex;
                Code = compoundOrderItem.PrimaryComponent.Product.Id;
                Name = compoundOrderItem.PrimaryComponent.Product.Name;
                // Both halves of a compound item count towards its price, and a missing secondary
                // component adds 0. For example, 200 plus 100 over Amount 1 gives 300.
                Price = (compoundOrderItem.PrimaryComponent.ResultSum + (compoundOrderItem.SecondaryComponent?.ResultSum ?? 0)) / compoundOrderItem.Amount;

                Products = compoundOrderItem.CommonModifiers
                    .Select((modifier, modifierIndex) => new PurchaseProduct(modifier, modifierIndex))
                    .ToList();
            }
        }
        
        /// <summary>
        /// Modifiers have no children, so Products stays null.
        /// </summary>
        private PurchaseProduct(IOrderModifierItem orderModifierItem, int orderItemIndex)
        {
            Quantity = orderModifierItem.Amount;
            ID = orderItemIndex;
            Code = orderModifierItem.Product.Id;
            Name = orderModifierItem.Product.Name;
            Price = orderModifierItem.ResultSum / orderModifierItem.Amount;
        }

        public decimal Quantity { get; set; }
        public int ID { get; set; }
        public Guid Code { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public List<PurchaseProduct> Products { get; set; }
    }
}

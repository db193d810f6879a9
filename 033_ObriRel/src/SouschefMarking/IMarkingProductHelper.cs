/*
 * Contract for recognising marked products in kitchen orders and for handling one marked order
 * item, identified by product, base order item id and kitchen order.
 */
using System;
using ObriRel.SouschefMarking.SdkAdapters;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.SouschefMarking
{
    internal interface IMarkingProductHelper
    {
        void ProcessMarkingOrderItem(IKitchenOrder kitchenOrder, IOrder order, IKitchenOrderCookingItem kitchenOrderItem,
            IMarkingOrderItem markingOrderItem);

        bool CheckIfProductIsMarked(IProduct product, Guid baseOrderItemId, IKitchenOrder kitchenOrder);

        bool IsProductMarkingAndHandledEarly(IProduct product, Guid baseOrderItemId,
            IKitchenOrder kitchenOrder);

        bool IsProductMarking(IProduct product);
    }
}

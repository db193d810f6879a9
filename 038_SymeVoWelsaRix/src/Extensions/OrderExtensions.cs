/*
 * Builds order status reports from front orders and kitchen orders, and recognizes orders by their
 * origin name. Each builder resolves the external id of the order's first customer. It keeps the
 * non-deleted product items whose product allows an open price and passes that list to the menu
 * service. It then wraps the list in an OrderInfoRequest with a status and the order's open time.
 * For kitchen orders, the status comes from the kitchen processing state of the items, but only
 * when the order has this origin or a resolved customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.WelsaRix.Dtos;
using SymeVo.WelsaRix.Handlers;
using SymeVo.WelsaRix.Structures;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
namespace SymeVo.WelsaRix.Extensions
{
    internal static class OrderExtensions
    {
        /// <summary>
        /// Set once by the static constructor, so a later change to the setting does not reach this
        /// value while the type stays loaded.
        /// </summary>
        private static string WelsaRixOrderOriginName { get; }
        static OrderExtensions()
        {
            // A blank setting falls back to "welsarix".
            WelsaRixOrderOriginName = string.IsNullOrWhiteSpace(Properties.Settings.Default.OriginName)
                ? "welsarix"
                : Properties.Settings.Default.OriginName;
        }
        internal static bool IsWelsaRixOrder(this IOrder order)
        {
            // A null or blank origin name never matches, and the comparison is ordinal, so it is
            // case-sensitive.
            return !string.IsNullOrWhiteSpace(order.OriginName) &&
                   order.OriginName.Equals(WelsaRixOrderOriginName, StringComparison.Ordinal);
        }

        internal static bool IsWelsaRixOrder(this IKitchenOrder kitchenOrder)
        {
            return !string.IsNullOrWhiteSpace(kitchenOrder.OriginName) &&
                   kitchenOrder.OriginName.Equals(WelsaRixOrderOriginName, StringComparison.Ordinal);
        }

        internal static OrderInfoRequest GetDeletedOrderInfo(this IOrder order)
        {
            Guid? customerId = null;
            // Only the first customer is looked up; with no customers, customerId stays null.
            if (order?.CustomerIds != null && order.CustomerIds.Count > 0)
            {
                var customer = PluginContext.Operations.GetClientById(order.CustomerIds[0]);
                customerId = customer.IikoBizId;
            }

            // OfType drops items that are not product items; a null order or item list falls back
            // to an empty list.
            List<IOrderProductItem> items = order?.Items?.OfType<IOrderProductItem>()?.Where(item => !item.Deleted && item.Product.CanSetOpenPrice)?.ToList()
                                            ?? new List<IOrderProductItem>();
            // The return value of this call is not used; the request is built from items exactly
            // as filtered above.
            WelsaRixPlugin.MenuServices.GetProductsToSend(items);
            // Same as GetOrderInfo apart from the Deleted status; the open time has seconds
            // precision plus a UTC offset such as +03:00.
            return new OrderInfoRequest(order.Id, items, OrderStatusTypes.Deleted, customerId, order.Number, order.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzz"));
        }

        internal static OrderInfoRequest GetOrderInfo(this IOrder order)
        {
            Guid? customerId = null;
            if (order?.CustomerIds != null && order.CustomerIds.Count > 0)
            {
                var customer = PluginContext.Operations.GetClientById(order.CustomerIds[0]);
                customerId = customer.IikoBizId;
            }

            List<IOrderProductItem> items = order?.Items?.OfType<IOrderProductItem>()?.Where(item => !item.Deleted && item.Product.CanSetOpenPrice)?.ToList()
                                            ?? new List<IOrderProductItem>();
            WelsaRixPlugin.MenuServices.GetProductsToSend(items);
            return new OrderInfoRequest(order.Id, items, OrderStatusTypes.OrderSubmitted, customerId, order.Number, order.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzz"));
        }

        internal static OrderInfoRequest GetOrderInfo(this IKitchenOrder kitchenOrder)
        {
            // When TryGetOrderById returns null, the null-conditional chain below yields an empty
            // item list and a null Created.
            var order = PluginContext.Operations.TryGetOrderById(kitchenOrder.BaseOrderId);
            Guid? customerId = null;
            if (order?.CustomerIds != null && order.CustomerIds.Count > 0)
            {
                var customer = PluginContext.Operations.GetClientById(order.CustomerIds[0]);
                customerId = customer.IikoBizId;
            }


            List<IOrderProductItem> items = order?.Items?.OfType<IOrderProductItem>()?.Where(item => !item.Deleted && item.Product.CanSetOpenPrice)?.ToList() ??
                                                new List<IOrderProductItem>();
            WelsaRixPlugin.MenuServices.GetProductsToSend(items);
            // This initial value is always replaced by one of the two branches below.
            OrderStatusTypes status = OrderStatusTypes.Unconfirmed;
            // Orders that have neither this origin nor a customer are always reported as
            // OrderSubmitted, whatever their kitchen state.
            if (IsWelsaRixOrder(kitchenOrder) || customerId.HasValue)
            {
                status = kitchenOrder.GetOrderStatus();
            }
            else
            {
                status = OrderStatusTypes.OrderSubmitted;
            }

            // The number comes from the kitchen order, not from the base order.
            return new OrderInfoRequest(kitchenOrder.BaseOrderId, items, status, customerId, kitchenOrder.Number, order?.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzz"));
        }

        /// <summary>
        /// Checks the non-deleted items in a fixed order: all Served, then all Processed, then all
        /// in Processing1 to Processing4, and CookingPending otherwise. For example, one Processed
        /// item and one Processing2 item match none of the three checks and give CookingPending. If
        /// every item is deleted, the first All runs over an empty set and returns true, so the
        /// result is OrderSubmitted.
        /// </summary>
        internal static OrderStatusTypes GetOrderStatus(this IKitchenOrder kitchenOrder)
        {
            // A null or empty item list yields Unconfirmed before any status checks run.
            if (kitchenOrder.Items == null || kitchenOrder.Items.Count == 0) return OrderStatusTypes.Unconfirmed;
            if (kitchenOrder.Items.Where(x => !x.Deleted).All(x =>
                    x.ProcessingStatus.Equals(KitchenOrderItemProcessingStatus.Served)))
                return OrderStatusTypes.OrderSubmitted;
            if (kitchenOrder.Items.Where(x => !x.Deleted).All(x =>
                    x.ProcessingStatus.Equals(KitchenOrderItemProcessingStatus.Processed)))
                return OrderStatusTypes.CookingCompleted;
            // This range test compares the numeric enum values, so it depends on Processing1
            // through Processing4 being numbered consecutively.
            if (kitchenOrder.Items.Where(x => !x.Deleted).All(x =>
                    x.ProcessingStatus >= KitchenOrderItemProcessingStatus.Processing1 &&
                    x.ProcessingStatus <= KitchenOrderItemProcessingStatus.Processing4))
                return OrderStatusTypes.CookingStarted;
            return OrderStatusTypes.CookingPending;
        }
    }
}

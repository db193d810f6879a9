using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Models.SubmitBasket;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>Why a kiosk order is made again: the guest changed the order type, or the settings create the delivery order after payment.</summary>
    public enum RecreationOrderSource
    {
        User,
        CreateDeliveryOrderAfterPaymentSetting
    }

    /// <summary>
    /// Members of OrderRpcService that its parts and other classes call and no part declares.
    /// </summary>
    public partial class OrderRpcService
    {
        public void Dispose()
        {
            _refreshActiveProductsTimer?.Dispose();
        }

        public static Dictionary<string, Dictionary<string, object>> UserSessionDictionary = new ();

        /// <summary>
        /// Случайные номера заказов для кухни
        /// </summary>
        public static Dictionary<Guid, string> RandomExternalOrderNumbers = new ();

        private static List<Guid> _processingPaymentOrders = new List<Guid>();

        private static bool IsDelivery(IOrderType type) => type != null && type.OrderServiceType != OrderServiceTypes.Common;

        private bool IsInsideOrderTypeIsDeliveryOrderType(Guid connectionId, bool inside)
            => _availableOrderTypesByConnectionId.TryGetValue(connectionId, out var types)
               && IsDelivery(inside ? types.insideOrderType : types.takeawayOrderType);

        private bool IsOrderServiceTypeEquals(KioskOrderTypes types)
            => types.insideOrderType?.OrderServiceType == types.takeawayOrderType?.OrderServiceType;

        private void ChangeOrderTypeIfOrderServiceTypesEquals(Guid orderId, KioskOrderTypes types, bool inside)
        {
            var type = inside ? types.insideOrderType : types.takeawayOrderType;
            var order = PluginContext.Operations.GetOrderById(orderId);
            if (type != null && order.OrderType?.Id != type.Id)
                PluginContext.Operations.SetOrderType(type, order, PluginContext.Operations.GetCredentials());
        }

        /// <summary>Adds the loyalty gifts not yet in the order, at no charge, and records their item ids.</summary>
        private void HandleGiftedProductsFromLoyaltyResponse(Guid orderId, List<GiftItem> gifts, bool basketLocked)
        {
            if (gifts == null || basketLocked) return;
            var order = PluginContext.Operations.GetOrderById(orderId);
            foreach (var gift in gifts.Where(g => !g.IsDeleted && order.Items.All(i => i.Id != g.ItemId)))
            {
                var product = PluginContext.Operations.TryGetProductById(gift.ProductId);
                if (product == null) continue;
                gift.ItemId = PluginContext.Operations.AddOrderProductItem(1, product, order, order.Guests.First(), null,
                    PluginContext.Operations.GetCredentials(), price: 0m).Id;
                order = PluginContext.Operations.GetOrderById(orderId);
            }
        }

        /// <summary>Gives the basket lines just created the ids of their new order items.</summary>
        private void UpdateIikoItemsIdsInKioskRequestDishes(BasketContent basketContent, List<CreatedOrderItemInfo> created, ISubmittedEntities entities)
        {
            if (entities == null) return;
            foreach (var info in created.Where(c => c.KioskItemId.HasValue && c.NewEntityStub is INewOrderRootItemStub))
            {
                var id = entities.Get((INewOrderRootItemStub)info.NewEntityStub).Id;
                foreach (var dish in basketContent.Dishes.Where(d => d.KioskItemId == info.KioskItemId)) dish.IikoOrderItemId = id;
                foreach (var package in basketContent.DishPackages.Where(d => d.KioskItemId == info.KioskItemId)) package.IikoOrderItemId = id;
            }
        }

        /// <summary>Keeps the behaviour flags the kiosk sent for its lines, so the answer returns them.</summary>
        private void ProcessReadOnlyDishes(List<NewOrderRequestDish> dishes, Dictionary<Guid, List<DishBehaviorFlag>> dishesBehavior)
        {
            foreach (var dish in dishes.Where(d => d.IikoOrderItemId.HasValue && d.BehaviorFlags?.Count > 0))
                dishesBehavior[dish.IikoOrderItemId.Value] = dish.BehaviorFlags;
        }

        /// <summary>Combos built automatically from the order's dishes: the host offers no combo suggestions, so none are built.</summary>
        private bool TryCreateComboFromBasket(IOrder order, out List<string> combos)
        {
            combos = order.Combos.Select(c => c.Name).ToList();
            return false;
        }

        private string GetMessageForAdditionalInfo(List<string> combos, string language) => string.Join(", ", combos);

        /// <summary>Removes the session's order and makes it again from the session's basket with the new parameters.</summary>
        private SubmitBasketResponse RecreateOrder(string userSession, UserSessionDataInfo info, Dictionary<string, object> userOrderInfo, RecreationOrderSource source)
        {
            _log.Info($"Recreating order of user session {userSession} ({source})");
            RemoveHungOrder(userSession);
            UserSessionDictionary.Remove(userSession);
            info.Basket.Dishes.ForEach(d => d.IikoOrderItemId = null);
            info.Basket.DishPackages.ForEach(p => p.IikoOrderItemId = null);
            return SubmitBasket(info.Basket, info.Params, null, userSession, info.IsBasketLocked);
        }

        /// <summary>A modifier group the kiosk menu built from simple modifiers (SSTMenu records their ids).</summary>
        private bool IsSimpleModifierGroup(Guid groupId) => SSTMenu.SimpleModifierGroupIds.Contains(groupId);

        /// <summary>Deletes the kiosk's payment items from the order (the kiosk returned the money).</summary>
        private void TryRemoveKioskPaymentFromOrder(Guid orderId)
        {
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order == null || order.Status > OrderStatus.Bill) return; // a deleted or closed order keeps its payments
            foreach (var payment in order.Payments.Where(p => p.Type.Id == FenvoDexPlugin.DefaultPayment.Id).ToList())
                PluginContext.Operations.DeleteExternalPaymentItem(payment, PluginContext.Operations.GetOrderById(orderId), PluginContext.Operations.GetCredentials());
        }

        /// <summary>Removes the given kiosk orders (its callers pass those still New, unpaid and older than an hour).</summary>
        public static void RemoveLegacyOrders(List<IOrder> orders)
        {
            foreach (var order in orders)
            {
                try
                {
                    if (order is IDeliveryOrder delivery)
                        PluginContext.Operations.CancelNewDelivery(delivery, PluginContext.Operations.GetDeliveryCancelCauses().First(), string.Empty, PluginContext.Operations.GetCredentials());
                    else
                        DeleteCommonOrder(order);
                    PluginContext.Log.Info($"Legacy order #{order.Number} removed");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Can't remove legacy order #{order.Number}", ex);
                }
            }
        }
    }
}

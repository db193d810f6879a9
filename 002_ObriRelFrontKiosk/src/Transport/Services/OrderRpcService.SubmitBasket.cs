/*
 * Keeps a kiosk basket in step with a front order bound to the caller's user session, and answers
 * with the basket as the order now holds it. Session state lives in a per-session dictionary in
 * UserSessionDictionary under keys such as OrderId, Gifts, AutoAddingDishes and the recreate
 * flags; it decides whether this call creates a new order or edits the stored one, and an
 * inside/takeaway change can send it to RecreateOrder instead. Each path gathers its changes in
 * one edit session and submits them. A shared tail then re-reads the order, adds external data,
 * auto-added dishes and combos, and builds the response basket. The finally block updates the
 * session cache and builds the response even when the call failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AustinHarris.JsonRpc;
using Get.Component.ExternalOperations;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Models;
using ObriRel.Front.Kiosk.Transport.Models.SubmitBasket;
using ObriRel.Front.Kiosk.Transport.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService : JsonRpcService, IOrderService, IJsonRpcService, IDisposable
    {
        #region Submit Basket

        /// <summary>
        /// RPC метод.
        /// </summary>
        /// <param name="basketContent"> Элементы корзины </param>
        /// <param name="orderParams"> Параметры заказа </param>
        /// <param name="revision"> Ревизия меню </param>
        /// <param name="userSession"> Сессия пользователя </param>
        /// <param name="basketLocked"> Используется для определния конечного состояния корзины</param>
        /// <returns> Информация о корзине  </returns>
        [JsonRpcMethod("")]
        public SubmitBasketResponse SubmitBasket(BasketContent basketContent, OrderParams orderParams, string revision, string userSession, bool basketLocked)
        {
            _log.Info("Submit Order Basket");
            _log.Info(
                $"Basket contains {basketContent.Dishes?.Count} dishes and {basketContent.DishPackages?.Count} packages.");

            // The JSON-RPC context value is the WebSocket connection id; the connected-clients
            // cache and _availableOrderTypesByConnectionId are both keyed by it.
            var connectionId = (Guid)JsonRpcContext.Current()?.Value;
            var client = WsHandler.ConnectedClientsCache.GetValueOrDefault(connectionId);

            // The session id is bound to the connection only once; a later call with another
            // session id does not overwrite it. The kiosk-name lookup near the end finds the
            // client through this binding.
            if (string.IsNullOrEmpty(client.UserSessionId))
            {
                _log.Info($"Set user session id: {userSession}, for connection: {connectionId}");
                client.SetUserSessionId(userSession);
            }

            // cntBasket is filled only when the order ends up with items or combos, so otherwise
            // an empty basket is returned; orderNumberAsString stays empty if the call fails
            // before the number is chosen.
            SubmitBasketResponse basketResponse = null;
            var cntBasket = new BasketContent();
            AdditionalInfoViewModel additionalInfo = null;
            var orderParamsChanged = new HashSet<Guid>();
            var dishesDeletedFromOrder = new List<Guid>();
            var isNeedRecreateOrder = false;
            var isNeedCreateOrder = false;
            var isRecreationImposedBySetting = false;
            var orderNumberAsString = string.Empty;

            // Three cases: an unknown session gets a new state dictionary and a new order; a known
            // session with a stored OrderId edits that order unless the Recreate flag is set; a
            // known session without OrderId creates a new order.
            if (!UserSessionDictionary.TryGetValue(userSession, out var userOrderInfo))
            {
                userOrderInfo = new Dictionary<string, object>();
                UserSessionDictionary.Add(userSession, userOrderInfo);
                isNeedCreateOrder = true;
            }
            else if (userOrderInfo.TryGetValue(OrderId, out _))
            {
                // On a recreate request both recreate flags are cleared from the stored state
                // first, so the next call does not recreate again.
                if (userOrderInfo.ContainsKey(Recreate))
                {
                    _log.Info("Is recreateToDelivery basket request.");
                    userOrderInfo.Remove(Recreate);
                    userOrderInfo.Remove(IsNeedRecreateOrder);
                    // Only a recreation whose recorded source is the
                    // CreateDeliveryOrderAfterPayment setting counts as imposed by the setting;
                    // that suppresses the inside-change check below, because that flow changes
                    // Inside on purpose.
                    if (userOrderInfo.TryGetValue(RecreationOrderSourceKey, out var source)
                        && (RecreationOrderSource)source
                        == RecreationOrderSource.CreateDeliveryOrderAfterPaymentSetting)
                    {
                        _log.Info(
                            $"Recreate order from {RecreationOrderSource.CreateDeliveryOrderAfterPaymentSetting} source.");
                        isRecreationImposedBySetting = true;
                        userOrderInfo.Remove(RecreationOrderSourceKey);
                    }

                    isNeedRecreateOrder = true;

                    // From here on this call works on an empty state dictionary, so gifts,
                    // auto-added dishes and the old OrderId are not carried into the recreated
                    // order; the entry in UserSessionDictionary is not replaced here.
                    userOrderInfo = new Dictionary<string, object>();
                }
            }
            else
            {
                isNeedCreateOrder = true;
            }

            // The cached session params hold the Inside value of the previous call (written by
            // UpdateUserSessionDataInfo), so comparing them with the request detects a switch
            // between inside and takeaway.
            if (FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var userOrderTypeInfo))
            {
                _log.Info($"User session: {userSession} userOrderInfo: {JsonConvert.SerializeObject(userOrderInfo)}");

                if (userOrderTypeInfo.Params.Inside != orderParams.Inside && !isRecreationImposedBySetting)
                {
                    // With CreateDeliveryOrderAfterPayment off, the switch is applied now: the
                    // order type is changed in place when both order types share a service type,
                    // otherwise the order is rebuilt. With the setting on, the switch is only
                    // flagged for the finalize step.
                    if (!FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment)
                    {
                        _log.Info($"For user session: {userSession} {(userOrderInfo.TryGetValue(OrderId, out var orderId) ? $"order id: {orderId}" : "")}, order inside type changed, from cache: {userOrderTypeInfo.Params.Inside}, from current request: {orderParams.Inside}");

                        var connectionKey = (Guid)JsonRpcContext.Current().Value;
                        var availableOrderTypes = _availableOrderTypesByConnectionId[connectionKey];

                        if (IsOrderServiceTypeEquals(availableOrderTypes))
                        {
                            var existingOrderId = Guid.Parse(userOrderInfo[OrderId].ToString());
                            ChangeOrderTypeIfOrderServiceTypesEquals(existingOrderId, availableOrderTypes, orderParams.Inside);
                        }
                        else
                        {
                            // The cache is updated before RecreateOrder returns, so the next call
                            // sees the new Inside value and does not detect the same switch again.
                            UpdateUserSessionDataInfo(userSession, basketContent, orderParams);
                            return RecreateOrder(userSession, userOrderTypeInfo, userOrderInfo, RecreationOrderSource.User);
                        }
                    }
                    else
                    {
                        _log.Info($"For user session: {userSession} order id: {userOrderInfo[OrderId]}, order type will be not changed because CreateDeliveryOrderAfterPayment is true. Order type will be changed in finalize");
                        userOrderInfo[IsNeedRecreateOrder] = true;
                    }
                }
            }

            var gifts = new List<GiftItem>();

            // Gifts are kept in session state as a JSON string; a null result from deserializing
            // is replaced by an empty list so later loops can run.
            if (userOrderInfo.ContainsKey(Gifts))
            {
                gifts = JsonConvert.DeserializeObject<List<GiftItem>>(userOrderInfo[Gifts].ToString());
            }

            gifts ??= new List<GiftItem>();

            // True only when both lists are present and empty. Example: Dishes empty and
            // DishPackages null gives null == 0, which is false, so that request takes the normal
            // item paths.
            var onlyDeliveryTypeOrder = basketContent.Dishes?.Count == 0 && basketContent.DishPackages?.Count == 0;

            var dishesBehavior = new Dictionary<Guid, List<DishBehaviorFlag>>();

            // Gifts flagged IsDeleted leave the gift list, and any basket line whose order-item id
            // matches a deleted gift's ItemId is dropped from the request; lines without an
            // order-item id are always kept.
            if (gifts?.Count > 0)
            {
                var deletedGifts = gifts.Where(x => x.IsDeleted).ToList();

                if (deletedGifts.Count > 0)
                {
                    gifts = gifts.Where(x => !x.IsDeleted).ToList();

                    if (basketContent.Dishes?.Count > 0)
                    {
                        basketContent.Dishes = basketContent.Dishes.Where(x =>
                            !x.IikoOrderItemId.HasValue
                            || deletedGifts.All(d => d.ItemId != x.IikoOrderItemId.Value)).ToList();
                    }

                    if (basketContent.DishPackages?.Count > 0)
                    {
                        basketContent.DishPackages = basketContent.DishPackages.Where(x =>
                            !x.IikoOrderItemId.HasValue
                            || deletedGifts.All(d => d.ItemId != x.IikoOrderItemId.Value)).ToList();
                    }
                }
            }

            // Maps a number to the order-item id of a dish added automatically. Those ids are
            // never deleted by the diff below and are reported with the UserData flag.
            var autoAddingDishes = userOrderInfo.ContainsKey(AutoAddingDishes)
                ? JsonConvert.DeserializeObject<Dictionary<int, Guid>>(userOrderInfo[AutoAddingDishes].ToString())
                : new Dictionary<int, Guid>();

            IOrder currentOrder = null;

            try
            {
                // A single edit session collects every change of this call; each path submits it
                // through SubmitChanges, so nothing reaches the order before that point.
                var edit = PluginContext.Operations.CreateEditSession();
                Guid? deliveryItemId = null;

                if (basketContent.Dishes != null && basketContent.Dishes.Any())
                {
                    foreach (var item in basketContent.Dishes)
                    {
                        // A weight dish sent without a size gets one from the product's threshold
                        // list: the first entry whose Item1 exceeds the amount supplies the size.
                        // Example: entries (1, A), (5, B) and amount 3 give size B. If no entry
                        // exceeds the amount, First throws and the call fails with the generic
                        // error.
                        if (!item.Size.HasValue && item.BehaviorFlags.IsWeightDish()
                                                && MenuLoader.WeightProductSizes.TryGetValue(item.ProductId,
                                                    out var sizeShiftValues))
                        {
                            item.Size = sizeShiftValues.First(x => x.Item1 > item.Amount).Item2;
                        }
                    }
                }

                // Create path. Authorization, default payment, kiosk configuration, tables and
                // order types are checked before anything is built, and each failure throws its
                // own JsonRpcException.
                if (isNeedRecreateOrder || isNeedCreateOrder)
                {
                    var result = string.Empty;

                    var connectionKey = (Guid)JsonRpcContext.Current().Value;

                    // The authorization entry for the connection gives the configuration id that
                    // selects the kiosk configuration.
                    if (!FenvoDexPlugin.WebSocketConnectionManager.TryGetAuthorizationById(connectionKey,
                        out var configId))
                    {
                        throw new JsonRpcException(-32604, "Unauthorized Exception.", "Authorize first!");
                    }

                    if (FenvoDexPlugin.DefaultPayment == null)
                    {
                        throw new JsonRpcException(-32601, "Payment Exception.",
                            "Default Payment type for plugin is not configured in BackOffice.");
                    }

                    if (!ConfigStorage.TryGetConfigurationById(configId, out var kioskConfiguration))
                    {
                        throw new JsonRpcException(-32602, "Configuration Exception.",
                            "Not found Kiosk Configuration.");
                    }

                    if (!TryGetTables(kioskConfiguration, out var kioskTables))
                    {
                        throw new JsonRpcException(-27000, "Create Order Exception.",
                            "Tables for kiosk is not configured or not found in iiko.");
                    }

                    if (!TryGetOrderTypes(kioskConfiguration, out var kioskOrderTypes))
                    {
                        throw new JsonRpcException(-27000, "Create Order Exception.",
                            "Order type for kiosk is not configured or not found in iiko.");
                    }

                    // The order types are stored per connection so later calls on this connection
                    // can check inside/takeaway switches and delivery types.
                    _availableOrderTypesByConnectionId[connectionKey] = kioskOrderTypes;

                    // For a new order whose chosen type is a delivery type while
                    // CreateDeliveryOrderAfterPayment is on, the order is first created as inside
                    // and flagged IsNeedRecreateOrder, so it can become a delivery order after
                    // payment.
                    if (!isNeedRecreateOrder
                        && IsInsideOrderTypeIsDeliveryOrderType(connectionKey, orderParams.Inside)
                        && FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment)
                    {
                        PluginContext.Log.Info("Creating order inside before payments");
                        orderParams.Inside = true;
                        userOrderInfo.Add(IsNeedRecreateOrder, true);
                    }
                    else
                    {
                        PluginContext.Log.Info("Creating order.");
                    }

                    // Inside selects both the table and the order type. A CustomerId that does not
                    // parse as a Guid becomes Guid.Empty. The method returns stubs for the new
                    // order and its guest, which the item calls below attach to.
                    if (!TryCreateKioskOrder(edit,
                        orderParams.Inside ? kioskTables.insideTable : kioskTables.takeawayTable,
                        orderParams.Inside ? kioskOrderTypes.insideOrderType : kioskOrderTypes.takeawayOrderType,
                        Guid.TryParse(orderParams.CustomerId, out var customerId) ? customerId : Guid.Empty,
                        out var kioskStubOrder,
                        out result))
                    {
                        throw new JsonRpcException(-27000, "Create Order Exception", result);
                    }

                    if (FenvoDexPlugin.DefaultPayment == null)
                    {
                        throw new JsonRpcException(-32601, "No default payment",
                            "No items or packages were provided in the request!");
                    }

                    // Chosen the same way as for TryCreateKioskOrder, so the delivery-product
                    // decision matches the type the order was created with.
                    var currentOrderType = orderParams.Inside
                        ? kioskOrderTypes.insideOrderType
                        : kioskOrderTypes.takeawayOrderType;

                    // An empty basket still needs one item in the order. Unless the type is
                    // courier delivery, the default delivery product is added with amount 1 and
                    // price 0.
                    if (onlyDeliveryTypeOrder)
                    {
                        PluginContext.Log.Info("Basket is empty.");
                        if (currentOrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier)
                        {
                            PluginContext.Log.Info($"Adding default delivery product '{FenvoDexPlugin.DefaultDeliveryProduct.Id}'. " +
                                                   $"Type of order type is '{currentOrderType.OrderServiceType}'");

                            var deliveryDishDto = new NewOrderRequestDish(
                                productId: FenvoDexPlugin.DefaultDeliveryProduct.Id,
                                size: null,
                                orderRootItemToChangeId: null,
                                iikoOrderItemId: null,
                                amount: decimal.One,
                                price: decimal.Zero,
                                behaviorFlags: DishBehaviorExtensions.GetDefaultDeliveryDishBehaviorFlags(),
                                modifiers: new List<NewOrderRequestGroupModifier>(),
                                fiscalData: ExternalDataMarkingOperationsService.GetFiscalData(productId: FenvoDexPlugin.DefaultDeliveryProduct.Id,
                                    quantity: decimal.One,
                                    size: null));

                            // The trailing zero is passed as the price argument, which keeps the
                            // delivery product free.
                            CreateOrderItem(deliveryDishDto, edit, kioskStubOrder.orderStub, kioskStubOrder.orderGuestItemStub, decimal.Zero);
                        }
                    }
                    else
                    {
                        foreach (var dish in basketContent.Dishes)
                        {
                            CreateOrderItem(dish, edit, kioskStubOrder.orderStub, kioskStubOrder.orderGuestItemStub);
                        }

                        foreach (var package in basketContent.DishPackages)
                        {
                            CreateOrderItemPackage(package, edit, kioskStubOrder.orderStub, kioskStubOrder.orderGuestItemStub);
                        }
                    }

                    // SubmitChanges returns the created entities, and Get resolves the order stub
                    // to the real order with its number and item ids.
                    var newEntityStubs = PluginContext.Operations.SubmitChanges(edit, PluginContext.Operations.GetCredentials());

                    currentOrder = newEntityStubs.Get(kioskStubOrder.orderStub);

                    // In this branch the delivery product is the only item in the order, so its
                    // first item is taken as the delivery item. Its id is stored in session state
                    // and later reported as a successful item id.
                    if (onlyDeliveryTypeOrder && currentOrderType.OrderServiceType
                        != OrderServiceTypes.DeliveryByCourier)
                    {
                        deliveryItemId = currentOrder.Items.First().Id;
                        userOrderInfo.Add(DefaultDeliveryProductKey, deliveryItemId);
                    }

                    PluginContext.Log.Info($"Created order #{currentOrder.Number}({currentOrder.Id})");

                    if (currentOrder is IDeliveryOrder deliveryOrder)
                    {
                        PluginContext.Log.Info($"Delivery order id '{deliveryOrder.DeliveryId}'");
                    }
                }
                else
                {
                    // Edit path: the order saved under OrderId is reloaded, and the basket is
                    // diffed against its live items and combos.
                    var existingOrderId = Guid.Parse(userOrderInfo[OrderId].ToString());
                    currentOrder = PluginContext.Operations.GetOrderById(existingOrderId);
                    PluginContext.Log.Info($"Edit order #{currentOrder.Number}({existingOrderId})");

                    // Deleted items are skipped, and items that belong to any combo are removed
                    // from this list, so combo components are handled only through their combo.
                    var productItems = currentOrder.Items.Where(x => x.Deleted == false).ToList();
                    var productCombos = currentOrder.Combos.ToList();

                    var deletedDishes = new List<IOrderRootItem>();
                    var deletedCombos = new List<IOrderCombo>();

                    if (productCombos?.Count > 0)
                    {
                        productItems = productItems.Where(x => productCombos.All(y =>
                            !y.OrderRootItemsByGroups.Values.Contains(x.Id))).ToList();
                    }

                    // Deletion candidates are the items that match no gift not yet sent to the
                    // kiosk, so only fresh gifts are protected. With no gifts every item is a
                    // candidate.
                    var deletedGifts = gifts?.Count > 0
                        ? productItems.Where(x => gifts.Where(y => !y.IsSendedToKiosk).All(y => y.ItemId != x.Id))
                            .ToList()
                        : productItems.ToList();

                    // For an empty basket every candidate is removed. Otherwise a candidate
                    // survives if some basket line carries its id. Example: order items X and Y
                    // with one basket line carrying X leaves Y to delete.
                    if (onlyDeliveryTypeOrder && deletedGifts?.Count > 0)
                    {
                        deletedDishes = deletedGifts;
                    }
                    else if (deletedGifts?.Count > 0)
                    {
                        deletedDishes = deletedGifts.Where(x => basketContent.Dishes
                            .Where(z => z.IikoOrderItemId.HasValue)
                            .All(y => y.IikoOrderItemId != x.Id)).ToList();
                    }

                    // Items whose size changed in the basket are deleted and then created again
                    // with the new size from the same data.
                    var newDishesWithChangedSize = CheckAndAddDishesWithChangedSize(basketContent,
                        productItems,
                        deletedDishes);

                    deletedDishes.AddRange(newDishesWithChangedSize);

                    // Dishes that were added automatically are filtered out last, so neither the
                    // gift diff nor a size change can remove them.
                    deletedDishes = deletedDishes.Where(d => autoAddingDishes.Values.All(a => a != d.Id))
                        .ToList();

                    // Collects the component items of every combo. Basket dishes whose KioskItemId
                    // matches one of them are left out of the existing-dish check below.
                    var dishesFromCombo = currentOrder.Items.Count > 0
                        ? productCombos.SelectMany(combo => combo.OrderRootItemsByGroups.Values)
                            .Select(id => currentOrder.Items.First(x => x.Id == id)).ToList()
                        : new List<IOrderRootItem>();

                    // Combos follow the same rule as items: fresh gifts are protected, and for a
                    // non-empty basket a combo survives only if a package carries its id.
                    var deletedGiftCombos = gifts?.Count > 0
                        ? productCombos.Where(x => !gifts
                            .Where(y => !y.IsSendedToKiosk).Any(y => y.ItemId == x.Id)).ToList()
                        : productCombos.ToList();

                    if (onlyDeliveryTypeOrder && deletedGiftCombos?.Count > 0)
                    {
                        deletedCombos = deletedGiftCombos;
                    }
                    else if (deletedGiftCombos?.Count > 0)
                    {
                        var basketPackWithRemId = basketContent.DishPackages.Where(z => z.IikoOrderItemId.HasValue);

                        deletedCombos = deletedGiftCombos.Where(x => basketPackWithRemId
                            .All(y => y.IikoOrderItemId != x.Id)).ToList();
                    }

                    // Each deleted combo also adds its component items to deletedDishes, so the
                    // combo and all of its items are removed in the same edit.
                    if ((deletedCombos != null && deletedCombos.Count() > 0)
                        || (deletedDishes != null && deletedDishes.Count() > 0))
                    {
                        PluginContext.Log.Info("Deleting all removed products and combos...");

                        if (deletedCombos != null)
                        {
                            foreach (var combo in deletedCombos)
                            {
                                PluginContext.Log.Info(
                                    $"Delete combo: {combo.Name}({combo.Id}) [{string.Join("; ", combo.OrderRootItemsByGroups.Values)}]");

                                edit.DeleteOrderCombo(combo, currentOrder);

                                deletedDishes.AddRange(combo.OrderRootItemsByGroups.Values.Select(id =>
                                    currentOrder.Items.First(x => x.Id == id)).ToList());
                            }
                        }

                        if (deletedDishes != null)
                        {
                            foreach (var dish in deletedDishes)
                            {
                                if (dish is IOrderProductItem productItem)
                                {
                                    PluginContext.Log.Info($"Delete dish: {productItem.Product.Name} ({dish.Id})");
                                }
                                else if (dish is IOrderCompoundItem compoundItem)
                                {
                                    PluginContext.Log.Info($"Delete dish: {compoundItem.PrimaryComponent.Product.Name} ({dish.Id})");
                                }
                                else
                                {
                                    PluginContext.Log.Info($"Delete dish ({dish.Id})");
                                }

                                // An item that was already printed must be removed through
                                // DeletePrintedOrderItems, using the first active removal type
                                // with no write-off; an unprinted item is simply deleted.
                                if (dish.PrintTime != null)
                                {
                                    var removalType = PluginContext.Operations.GetActiveRemovalTypes()
                                        .First(x => x.WriteoffType == WriteoffType.None);

                                    edit.DeletePrintedOrderItems("Order changed from kiosk",
                                        WriteoffOptions.WithoutWriteoff(removalType), currentOrder,
                                        new List<IOrderRootItem> { dish });
                                }
                                else
                                {
                                    edit.DeleteOrderItem(currentOrder, dish);
                                }
                            }
                        }

                        PluginContext.Log.Info("Products and combos deleted");
                    }

                    var createdDishes = new List<NewOrderRequestDish>();
                    var createdCombos = new List<NewOrderRequestPackage>();

                    var successCreatedDishesWithCombo = new List<CreatedOrderItemInfo>();

                    if (!onlyDeliveryTypeOrder)
                    {
                        // A dish is created when it has no order-item id, an empty id, or an id
                        // that is not among the live, non-combo items; the same rule applies to
                        // packages below.
                        createdDishes = basketContent.Dishes.Where(x =>
                            x.IikoOrderItemId.HasValue
                                ? x.IikoOrderItemId.Value == Guid.Empty || !productItems.Any(y => y.Id == x.IikoOrderItemId)
                                : true).ToList();

                        // Dishes whose sized items were deleted above are added back here as new
                        // lines.
                        var createdDishesWithChangedSize = CheckAndAddCreatedDishesWithChangedSize(basketContent,
                            newDishesWithChangedSize);

                        createdDishes.AddRange(createdDishesWithChangedSize);

                        createdCombos = basketContent.DishPackages.Where(x =>
                            x.IikoOrderItemId.HasValue
                                ? x.IikoOrderItemId.Value == Guid.Empty || !productCombos.Any(y => y.Id == x.IikoOrderItemId)
                                : true).ToList();

                        if (createdCombos != null && createdCombos.Count > 0
                                                  || createdDishes != null && createdDishes.Count > 0)
                        {
                            PluginContext.Log.Info("Creating new products and combos...");

                            if (createdDishes != null)
                            {
                                foreach (var dishDto in createdDishes)
                                {
                                    var createdOrderItemInfo = CreateOrderItem(dishDto, edit, currentOrder,
                                        currentOrder.Guests.First());

                                    // Only results with both a kiosk id and an entity stub are
                                    // kept, because they are used to write the new order-item ids
                                    // back into the request after submit.
                                    if (createdOrderItemInfo.KioskItemId != null
                                        && createdOrderItemInfo.NewEntityStub != null)
                                    {
                                        successCreatedDishesWithCombo.Add(createdOrderItemInfo);
                                    }
                                }
                            }

                            if (createdCombos != null)
                            {
                                foreach (var packageDto in createdCombos)
                                {
                                    var createdOrderItemInfo = CreateOrderItemPackage(packageDto, edit, currentOrder,
                                        currentOrder.Guests.First());

                                    if (createdOrderItemInfo.KioskItemId != null
                                        && createdOrderItemInfo.NewEntityStub != null)
                                    {
                                        successCreatedDishesWithCombo.Add(createdOrderItemInfo);
                                    }
                                }
                            }
                        }
                    }

                    //проверяем что все еще существует и обновляем кол-во

                    if (!onlyDeliveryTypeOrder)
                    {
                        // Lines already in the order that were neither created nor deleted here,
                        // are not combo components, and are not gift or weight dishes are checked
                        // against the order. CheckOrdersDish reconciles them and records its
                        // results in orderParamsChanged, dishesDeletedFromOrder and
                        // dishesBehavior.
                        var existingDish = basketContent.Dishes.Where(x =>
                               x.IikoOrderItemId.HasValue
                               && createdDishes.All(y => x.KioskItemId != y.KioskItemId)
                               && deletedDishes.All(y => y.Id != x.IikoOrderItemId)
                               && dishesFromCombo.All(y => y.Id != x.KioskItemId)
                               && !x.BehaviorFlags.IsGiftDish() && !x.BehaviorFlags.IsWeightDish());

                        // Existing packages follow the same rule; CheckOrdersPackage may rebuild a
                        // package, and its result then joins the created-item list.
                        var existingPackage = basketContent.DishPackages.Where(x =>
                            x.IikoOrderItemId.HasValue
                            && createdCombos.All(y => x.KioskItemId != y.KioskItemId)
                            && deletedCombos.All(y => y.Id != x.IikoOrderItemId)
                        );

                        if ((existingDish != null && existingDish.Count() > 0)
                            || (existingPackage != null && existingPackage.Count() > 0))
                        {
                            PluginContext.Log.Info("Checking old products and combos...");

                            if (existingDish != null && existingDish.Count() > 0)
                            {
                                foreach (var dish in existingDish)
                                {
                                    CheckOrdersDish(basketContent, edit, dish, currentOrder, orderParamsChanged,
                                        dishesDeletedFromOrder, dishesBehavior);
                                }
                            }

                            if (existingPackage != null && existingPackage.Count() > 0)
                            {
                                foreach (var package in existingPackage)
                                {
                                    var createdOrderItemInfo = CheckOrdersPackage(basketContent, edit, package,
                                        currentOrder,
                                        orderParamsChanged,
                                        dishesDeletedFromOrder, dishesBehavior);

                                    if (createdOrderItemInfo != null
                                        && createdOrderItemInfo.KioskItemId != null
                                        && createdOrderItemInfo.NewEntityStub != null)
                                    {
                                        successCreatedDishesWithCombo.Add(createdOrderItemInfo);
                                    }
                                }
                            }

                            PluginContext.Log.Info("Products and combos checked");
                        }
                    }

                    if (currentOrder.OrderType.OrderServiceType
                        != OrderServiceTypes.DeliveryByCourier)
                    {
                        // If the basket and the diff left the order with nothing to report, the
                        // default free delivery product is added again so a non-courier order is
                        // never submitted without items.
                        if (basketContent.Dishes.Count == 0 && basketContent.DishPackages.Count == 0
                        && !dishesBehavior.Any())
                        {
                            PluginContext.Log.Info($"Adding default delivery product '{FenvoDexPlugin.DefaultDeliveryProduct.Id}'. Type of order type is '{currentOrder.OrderType.OrderServiceType}'");
                            var deliveryDishDto = new NewOrderRequestDish(
                                productId: FenvoDexPlugin.DefaultDeliveryProduct.Id,
                                size: null,
                                orderRootItemToChangeId: null,
                                iikoOrderItemId: null,
                                amount: decimal.One,
                                price: decimal.Zero,
                                behaviorFlags: DishBehaviorExtensions.GetDefaultDeliveryDishBehaviorFlags(),
                                modifiers: new List<NewOrderRequestGroupModifier>(),
                                fiscalData: ExternalDataMarkingOperationsService.GetFiscalData(
                                    productId: FenvoDexPlugin.DefaultDeliveryProduct.Id,
                                    quantity: decimal.One, size: null));

                            CreateOrderItem(deliveryDishDto, edit, currentOrder, currentOrder.Guests.First());
                        }
                    }

                    // Stays null when the edit recorded nothing;
                    // UpdateIikoItemsIdsInKioskRequestDishes receives that null in this case.
                    ISubmittedEntities newEntityStubs = null;
                    if (edit.HasChanges)
                    {
                        newEntityStubs = PluginContext.Operations.SubmitChanges(edit, PluginContext.Operations.GetCredentials());
                    }

                    // Gift items are reconciled with the loyalty result after the edit is
                    // submitted, and every gift id is then marked with the gift flags, overwriting
                    // any behavior recorded for it earlier.
                    HandleGiftedProductsFromLoyaltyResponse(currentOrder.Id, gifts, basketLocked);

                    foreach (var gift in gifts)
                    {
                        dishesBehavior[gift.ItemId] = DishBehaviorExtensions.GetGiftDishFlags();
                    }

                    // The order is re-read so later steps see the submitted items and their ids
                    // rather than the state before the edit.
                    currentOrder = PluginContext.Operations.GetOrderById(currentOrder.Id);

                    // Writes the ids of the newly created order items back onto the matching
                    // basket lines, using the created-item records and the submitted entities.
                    UpdateIikoItemsIdsInKioskRequestDishes(basketContent, successCreatedDishesWithCombo, newEntityStubs);

                    if (basketContent.Dishes?.Count > 0)
                    {
                        ProcessReadOnlyDishes(basketContent.Dishes, dishesBehavior);
                    }

                    // The stored delivery item id is refreshed: the old key is removed first
                    // because Dictionary.Add throws on an existing key, and it is re-added only if
                    // a default delivery product item exists.
                    if (currentOrder.OrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier && basketContent.Dishes
                            .Count == 0 && basketContent.DishPackages.Count == 0)
                    {
                        if (userOrderInfo.ContainsKey(DefaultDeliveryProductKey))
                        {
                            userOrderInfo.Remove(DefaultDeliveryProductKey);
                        }

                        var existsDeliveryItem = currentOrder.Items.FirstOrDefault(x =>
                            x is IOrderProductItem item && ((IOrderProductItem)item).Product.Id.Equals(
                                FenvoDexPlugin.DefaultDeliveryProduct
                                    .Id));

                        if (existsDeliveryItem != null)
                        {
                            deliveryItemId = existsDeliveryItem.Id;
                            userOrderInfo.Add(DefaultDeliveryProductKey, deliveryItemId);
                        }
                    }
                }

                // Both paths record the order with the current time in the cache of stuck orders
                // kept for automatic deletion.
                FenvoDexPlugin.AutoDeleteStuckOrdersCache.AddOrUpdate(currentOrder.Id, DateTime.Now);

                // BasketDelay is passed to Thread.Sleep, so it is read as milliseconds, and the
                // RPC thread is blocked for that time before the order is read again.
                Thread.Sleep(FenvoDexPlugin.GlobalSettings.Get<int>(s => s.BasketDelay));

                currentOrder = PluginContext.Operations.GetOrderById(currentOrder.Id);

                // The order is tagged once with the name of the kiosk whose client is bound to
                // this session; the match on session id ignores case, and the order is re-read
                // after the tag is added.
                var haveExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(currentOrder,
                    ExternalDataKey);

                if (string.IsNullOrEmpty(haveExternalData))
                {
                    var connectedWsClientModel = WsHandler.ConnectedClientsCache.GetByPredicate(c => string.Equals(c.UserSessionId, userSession, StringComparison.InvariantCultureIgnoreCase));

                    PluginContext.Log.Info(JsonConvert.SerializeObject(connectedWsClientModel));

                    PluginContext.Operations.AddOrderExternalData(ExternalDataKey, 
                                                                  connectedWsClientModel.KioskName, 
                                                                  true, 
                                                                  currentOrder, 
                                                                  PluginContext.Operations.GetCredentials());
                    currentOrder = PluginContext.Operations.GetOrderById(currentOrder.Id);
                }

                // With GenerateRandomOrderNumber on, the reported number comes from
                // GetRandomOrderNumber for this order id; otherwise it is the order's own number.
                var generateNumberRandomly = FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.GenerateRandomOrderNumber);

                orderNumberAsString =
                    generateNumberRandomly ? GetRandomOrderNumber(currentOrder.Id) : currentOrder.Number.ToString();

                PluginContext.Log.Info(
                    $"Created Online Basket in order #{currentOrder.Number}{(generateNumberRandomly ? $"({orderNumberAsString})" : "")} with {currentOrder.Items.Count} items and {currentOrder.Combos.Count} combos, result sum {currentOrder.ResultSum}, payments sum '{currentOrder.Payments.Sum(x => x.Sum)}'");

                // May add dishes to the order and updates autoAddingDishes. The map is then saved
                // back to session state, with remove before add to avoid a duplicate-key
                // exception.
                AddingAnAutomaticDishes(basketContent.Dishes, currentOrder.Id, orderParams.Inside, autoAddingDishes);

                if (userOrderInfo.ContainsKey(AutoAddingDishes))
                {
                    userOrderInfo.Remove(AutoAddingDishes);
                }

                userOrderInfo.Add(AutoAddingDishes, JsonConvert.SerializeObject(autoAddingDishes));

                foreach (var dish in autoAddingDishes.Values)
                {
                    dishesBehavior[dish] = new List<DishBehaviorFlag> { DishBehaviorFlag.UserData };
                }

                // Auto-added dishes and the delivery item count as successful ids for the response
                // even though the basket did not send them.
                var successIikoIds = autoAddingDishes.Values.ToList();

                if (deliveryItemId != null)
                {
                    successIikoIds.Add(deliveryItemId.Value);
                }

                currentOrder = PluginContext.Operations.GetOrderById(currentOrder.Id);

                // With EnableAutomaticComboBuild on and combos built from the basket, a popup
                // message in the request's language is returned through additionalInfo.
                if (FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.EnableAutomaticComboBuild)
                    && TryCreateComboFromBasket(currentOrder, out var combos))
                {
                    additionalInfo = new AdditionalInfoViewModel
                    {
                        Operation = "Display",
                        Data = GetMessageForAdditionalInfo(combos, orderParams.CurrentLanguage),
                        Type = Get.Component.KioskExternalOperations.Enums.AdditionalInfoType.Popup
                    };
                }

                currentOrder = PluginContext.Operations.GetOrderById(currentOrder.Id);

                // The response basket is built only when the order has items or combos; otherwise
                // cntBasket stays empty.
                if (currentOrder.Items.Count > 0 || currentOrder.Combos.Count > 0)
                {
                    GenerateResponseBasketContent(currentOrder, basketContent, dishesBehavior, cntBasket,
                        orderParamsChanged,
                        dishesDeletedFromOrder, successIikoIds);

                    // Once gifts have been sent in a response they are marked as sent and saved
                    // again. From the next call on, they no longer protect their items from the
                    // deletion diff.
                    if (userOrderInfo.ContainsKey(Gifts) && gifts != null)
                    {
                        if (gifts.Any(x => !x.IsSendedToKiosk))
                        {
                            userOrderInfo.Remove(Gifts);
                            gifts.ForEach(x => x.IsSendedToKiosk = true);
                            userOrderInfo.Add(Gifts, JsonConvert.SerializeObject(gifts));
                        }
                    }
                }

                // Storing the order id here makes the next call on this session take the edit
                // path.
                userOrderInfo[OrderId] = currentOrder.Id;
                PluginContext.Log.Info($"SessionInfo: {JsonConvert.SerializeObject(userOrderInfo)}");
            }
            catch (JsonRpcException e)
            {
                // JSON-RPC errors raised above keep their own code; any other exception is logged
                // and returned as code -27000 with its message.
                PluginContext.Log.Error("JsonRpc error submit basket", e);
                throw;
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error("Error submit basket ", exception);
                throw new JsonRpcException(-27000, exception.Message, null);
            }
            finally
            {
                // Runs on success and on failure. The session cache always gets this request's
                // basket and params. If building the response fails, for example because no order
                // was loaded, the error is only logged and the method returns null.
                try
                {
                    UpdateUserSessionDataInfo(userSession, basketContent, orderParams);

                    basketResponse = new SubmitBasketResponse(cntBasket, orderNumberAsString, currentOrder.Id,
                        FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.PrintOrderNumber), revision, additionalInfo);
                }
                catch (Exception exception)
                {
                    PluginContext.Log.Error("Error in SubmitBasket finally", exception);
                }
            }

            return basketResponse;
        }

        #endregion
    }
}

/*
 * Turns a kiosk basket submitted over JSON-RPC into a front-office order, and answers with the
 * basket as the order now stands. Per-session state in UserSessionDictionary decides whether a new
 * order is created or the stored one is edited: order id, customer id, gifts and auto-added dishes
 * as JSON, the default delivery product id and the recreate flags. Creation adds stubs to one edit
 * session and submits them. Editing matches the basket's RemoteItemId links against the order's
 * standalone items and combos, deletes what is gone, creates what is new, rechecks what stayed,
 * then submits once. The order id is written back to the session last, so the next call with that
 * session takes the edit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Socket.SubmitBasket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Olap;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    ///     Сервис обработки заказов
    /// </summary>
    public partial class OrderService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// Отправление запроса с корзиной в FrontOffice
        /// </summary>
        /// <param name="basketContent">Корзина</param>
        /// <param name="orderParams">Параметры заказе</param>
        [JsonRpcMethod("")]
        public SubmitBasketResponse SubmitBasket(BasketContent basketContent, OrderParams orderParams, string revision,
            string userSession)
        {
            // Stays null until the finally block builds it, so both the success path and the error
            // path pass through that one construction point.
            SubmitBasketResponse submitBasketResponse = default;

            PluginContext.Log.Info("Submit Order Basket");
            // The null-conditional Count prints an empty value when a list is null rather than
            // throwing.
            PluginContext.Log.Info($"Basket contains {basketContent.Dishes?.Count} dishes and {basketContent.DishPackages?.Count} packages.");

            // Filled by GenerateResponseBasketContent from the saved order; it is returned empty
            // if the order ends up with no items and no combos.
            BasketContent newBasketContent = new BasketContent();
            Guid iikoCustomerId = Guid.Empty;
            // Both collections are shared by CheckOrdersDish, CheckOrdersPackage and
            // GenerateResponseBasketContent, so the items checked during the edit are visible when
            // the response is built.
            HashSet<Guid> processedGuids = new HashSet<Guid>();
            List<Guid> byIdsProcessedGuids = new List<Guid>();
            bool isCreatingOrder = false;
            bool isNeedRecreateOrder = false;
            string orderNumber = string.Empty;

            // A session id seen for the first time gets a fresh state dictionary, and the call
            // always creates a new order.
            if (!UserSessionDictionary.TryGetValue(userSession, out Dictionary<string, object> sessionInfo))
            {
                sessionInfo = new Dictionary<string, object>();
                UserSessionDictionary.Add(userSession, sessionInfo);
                isCreatingOrder = true;
            }
            else
            {
                // A known session without a stored OrderId also creates an order; only a session
                // that holds both an order id and the Recreate marker takes the recreate branch.
                if (!sessionInfo.TryGetValue(OrderId, out object valueToF))
                {
                    isCreatingOrder = true;
                }
                else if (sessionInfo.ContainsKey(Recreate))
                {
                    PluginContext.Log.Info("Is recreateToDelivery basket request.");
                    sessionInfo.Remove(Recreate);
                    sessionInfo.Remove(IsNeedRecreateOrder);
                    isNeedRecreateOrder = true;
                    // From here on, the local sessionInfo is a fresh dictionary, so every later
                    // write in this call lands in it rather than in the dictionary still held in
                    // UserSessionDictionary, from which only the two flags were removed.
                    sessionInfo = new Dictionary<string, object>();
                }
            }

            // If the customer id does not parse as a Guid, iikoCustomerId stays Guid.Empty, and
            // that value is stored and passed on to order creation and TryAddClientToOrder.
            Guid.TryParse(orderParams.CustomerId.ToString(), out iikoCustomerId);
            // Remove before Add, because Dictionary.Add throws on an existing key; the same
            // pattern is used for every session key below.
            if (sessionInfo.ContainsKey(CustomerId))
            {
                sessionInfo.Remove(CustomerId);
            }

            sessionInfo.Add(CustomerId, iikoCustomerId);

            List<GiftItem> gifts = new List<GiftItem>();
            if (sessionInfo.ContainsKey(Gifts))
            {
                // Gifts are kept in the session as a JSON string, so the stored object is turned
                // back into text before it is deserialized.
                gifts = JsonConvert.DeserializeObject<List<GiftItem>>(sessionInfo[Gifts].ToString());
            }

            // Deserializing the JSON literal null yields null, so the list is reset to empty to
            // keep later Count and Where calls valid.
            if (gifts == null)
            {
                gifts = new List<GiftItem>();
            }

            // True only when both lists are present and empty; a null list compares as false here,
            // so a null list counts as a non-empty basket for this flag.
            bool isNeedUpdateDeliveryProduct =
                basketContent.Dishes?.Count == 0 && basketContent.DishPackages?.Count == 0;

            List<Guid> readonlyItemsIds = new List<Guid>();

            // Gifts marked IsDeleted are dropped from the gift list, and any basket dish or
            // package whose RemoteItemId points at one of them is removed from the request.
            // Entries without a RemoteItemId are always kept.
            if (gifts?.Count > 0)
            {
                List<GiftItem> deletedGifts = gifts.Where(x => x.IsDeleted).ToList();
                if (deletedGifts.Count > 0)
                {
                    gifts = gifts.Where(x => !x.IsDeleted).ToList();

                    if (basketContent.Dishes?.Count > 0)
                    {
                        basketContent.Dishes = basketContent.Dishes?.Where(x =>
                            !x.RemoteItemId.HasValue
                            || deletedGifts.All(d => d.ItemId != x.RemoteItemId.Value)).ToList();
                    }

                    if (basketContent.DishPackages?.Count > 0)
                    {
                        basketContent.DishPackages = basketContent.DishPackages?.Where(x =>
                            !x.RemoteItemId.HasValue
                            || deletedGifts.All(d => d.ItemId != x.RemoteItemId.Value)).ToList();
                    }
                }

                // Remaining gift item ids become read-only in the response, together with the
                // basket entries flagged Readonly below.
                readonlyItemsIds.AddRange(gifts.Select(x => x.ItemId).Where(x => !readonlyItemsIds.Contains(x)));
            }

            if (basketContent.Dishes?.Count > 0)
            {
                // A read-only entry contributes its order item id (RemoteItemId) when it is
                // linked, and otherwise its own basket Id; dishes carry a nullable Id, packages a
                // plain Guid.
                readonlyItemsIds.AddRange(basketContent.Dishes
                    .Where(x => x.Readonly && x.RemoteItemId.HasValue).Select(x => x.RemoteItemId.Value));
                readonlyItemsIds.AddRange(basketContent.Dishes
                    .Where(x => x.Readonly && !x.RemoteItemId.HasValue).Select(x => x.Id.Value));
            }

            if (basketContent.DishPackages?.Count > 0)
            {
                readonlyItemsIds.AddRange(basketContent.DishPackages
                    .Where(x => x.Readonly && x.RemoteItemId.HasValue).Select(x => x.RemoteItemId.Value));
                readonlyItemsIds.AddRange(basketContent.DishPackages
                    .Where(x => x.Readonly && !x.RemoteItemId.HasValue).Select(x => x.Id));
            }

            // Maps an int key to the order item id of each automatically added dish; it is
            // restored from session JSON, extended by AddingAnAutomaticDishes and saved back after
            // the order is built.
            Dictionary<int, Guid> autoAddingDishes = sessionInfo.ContainsKey(AutoAddingDishes)
                ? JsonConvert.DeserializeObject<Dictionary<int, Guid>>(sessionInfo[AutoAddingDishes].ToString())
                : new Dictionary<int, Guid>();

            IOrder orderForBasket = null;

            try
            {
                // One edit session collects every change of this call; nothing reaches the order
                // until SubmitChanges.
                IEditSession editSession = PluginContext.Operations.CreateEditSession();
                Guid? deliveryProductId = null;

                if (basketContent.Dishes != null && basketContent.Dishes.Any())
                {
                    foreach (NewOrderRequestDish item in basketContent.Dishes)
                    {
                        // A read-only weighed dish without a size gets the first size whose
                        // MaxWeight exceeds its amount, taken in list order. For example, with
                        // sizes (0.5, A) and (1.0, B) and an amount of 0.7, size B is chosen. If
                        // no size is large enough, First throws, and the general catch reports a
                        // CreateOrderException.
                        if (!item.Size.HasValue && item.Readonly &&
                            MenuLoader.WeightProductSizes.TryGetValue(item.BaseItemId,
                                out List<(decimal MaxWeight, Guid ProductSize)> weightSizesForProduct))
                        {
                            item.Size = weightSizesForProduct.First(x => x.MaxWeight > item.Amount).ProductSize;
                        }
                    }
                }

                if (isNeedRecreateOrder || isCreatingOrder)
                {
                    string error = string.Empty;

                    // The JSON-RPC context value is cast to Guid and looked up among the WebSocket
                    // server's authorizations; the matching configuration id selects the kiosk
                    // configuration.
                    if (!WebSocketServer.TryGetAuthorizationById((Guid) JsonRpcContext.Current().Value,
                        out Guid configurationId))
                    {
                        throw new JsonRpcException((int) ErrorTypes.UnauthorizedException, "Unauthorized Exception.",
                            "Authorize first!");
                    }

                    if (FenvoDexPlugin.DefaultPayment == null)
                    {
                        throw new JsonRpcException((int) ErrorTypes.PaymentException, "Payment Exception.",
                            "Default Payment type for plugin is not configured in BackOffice.");
                    }

                    if (!ConfigStorage.TryGetConfigurationById(configurationId, out SSTConfig sstConfig))
                    {
                        throw new JsonRpcException((int) ErrorTypes.ConfigurationException, "Configuration Exception.",
                            "Not found Kiosk Configuration.");
                    }

                    if (!TryGetTables(sstConfig, out KioskTables kioskTables))
                    {
                        throw new JsonRpcException((int) ErrorTypes.CreateOrderException, "Create Order Exception.",
                            "Tables for kiosk is not configured or not found in iiko.");
                    }

                    if (!TryGetOrderTypes(sstConfig, out KioskOrderTypes kioskOrderTypes))
                    {
                        throw new JsonRpcException((int) ErrorTypes.CreateOrderException, "Create Order Exception.",
                            "Order type for kiosk is not configured or not found in iiko.");
                    }

                    // With CreateDeliveryOrderAfterPayment on, a takeaway order is first created
                    // as an inside order. The session is flagged IsNeedRecreateOrder, and the
                    // finally block reacts to that flag through UpdateUserSessionDataInfo.
                    if (!isNeedRecreateOrder && !orderParams.Inside &&
                        FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment)
                    {
                        PluginContext.Log.Info("Creating order inside before payments");
                        orderParams.Inside = true;
                        sessionInfo.Add(IsNeedRecreateOrder, true);
                    }
                    else
                    {
                        PluginContext.Log.Info("Creating order.");
                    }

                    // The inside flag picks the table and the order type as a pair, so both always
                    // come from the same kind of service.
                    if (!TryCreateKioskOrder(editSession,
                        orderParams.Inside ? kioskTables.insideTable : kioskTables.takeawayTable,
                        orderParams.Inside ? kioskOrderTypes.insideOrderType : kioskOrderTypes.takeawayOrderType,
                        iikoCustomerId, out KioskStubOrder kioskOrder, out error))

                    {
                        throw new JsonRpcException((int) ErrorTypes.CreateOrderException, "Create Order Exception",
                            error);
                    }

                    if (FenvoDexPlugin.DefaultPayment == null)
                    {
                        throw new JsonRpcException((int) ErrorTypes.PaymentException, "No default payment",
                            "No items or packages were provided in the request!");
                    }

                    IOrderType kioskOrderType = orderParams.Inside
                        ? kioskOrderTypes.insideOrderType
                        : kioskOrderTypes.takeawayOrderType;

                    // An empty basket on a non-courier order type still gets one unit of the
                    // default delivery product, so the created order has at least one item.
                    if (isNeedUpdateDeliveryProduct)
                    {
                        PluginContext.Log.Info("Basket is empty.");
                        if (kioskOrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier)
                        {
                            PluginContext.Log.Info(
                                $"Adding default delivery product '{FenvoDexPlugin.DefaultDeliveryProduct.Id}'. Type of order type is '{kioskOrderType.OrderServiceType}'");

                            CreateOrderItem(new NewOrderRequestDish(FenvoDexPlugin.DefaultDeliveryProduct.Id, null,
                                    null, null, 1, 0, true, new List<NewOrderRequestProductModifier>(),
                                    new List<NewOrderRequestGroupModifier>(),
                                    GetFiscalDataForBasketItem(FenvoDexPlugin.DefaultDeliveryProduct.Id, 1)),
                                editSession, kioskOrder.orderStub,
                                kioskOrder.orderGuestItemStub, 0);
                        }
                    }
                    else
                    {
                        // Each basket dish and package becomes a new item on the order stub and
                        // its first guest stub; no RemoteItemId matching is done when creating.
                        foreach (NewOrderRequestDish orderItem in basketContent.Dishes)
                        {
                            CreateOrderItem(orderItem, editSession, kioskOrder.orderStub,
                                kioskOrder.orderGuestItemStub, null);
                        }

                        foreach (NewOrderRequestPackage orderPackageItem in basketContent.DishPackages)
                        {
                            CreateOrderItemPackage(orderPackageItem, editSession,
                                kioskOrder.orderStub, kioskOrder.orderGuestItemStub);
                        }
                    }

                    // Submitting turns the stubs into real entities; Get maps the order stub to
                    // the saved order.
                    ISubmittedEntities submittedEntities =
                        PluginContext.Operations.SubmitChanges(editSession, PluginContext.Operations.GetCredentials());
                    orderForBasket = submittedEntities.Get(kioskOrder.orderStub);

                    if (isNeedUpdateDeliveryProduct && kioskOrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier)
                    {
                        // In this branch the default delivery product is the only item added, so
                        // the first item of the saved order is it; its id is kept in the session
                        // for later calls.
                        deliveryProductId = orderForBasket.Items.First().Id;
                        sessionInfo.Add(DefaultDeliveryProductKey, deliveryProductId);
                    }

                    PluginContext.Log.Info($"Created order #{orderForBasket.Number}({orderForBasket.Id})");
                    // Only delivery orders carry a DeliveryId, so it is logged only when the saved
                    // order is one.
                    if (orderForBasket is IDeliveryOrder deliveryOrder)
                    {
                        PluginContext.Log.Info($"Delivery order id '{deliveryOrder.DeliveryId}'");
                    }
                }
                else
                {
                    // Edit path: the order id stored by the previous call is reloaded, and the
                    // basket is compared against its current items.
                    Guid orderId = Guid.Parse(sessionInfo[OrderId].ToString());

                    orderForBasket = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Log.Info($"Edit order #{orderForBasket.Number}({orderId})");

                    // Deleted items are ignored, and items that belong to a combo are removed
                    // next, so productItems holds only standalone items.
                    List<IOrderRootItem> productItems =
                        orderForBasket.Items.Where(x => x.Deleted == false).ToList();
                    List<IOrderCombo> productCombos = orderForBasket.Combos.ToList();

                    List<IOrderRootItem> deletedDishes = new List<IOrderRootItem>();
                    List<IOrderCombo> deletedCombos = new List<IOrderCombo>();

                    if (productCombos?.Count > 0)
                    {
                        productItems = productItems.Where(x =>
                                productCombos.All(y => !y.OrderRootItemsByGroups.Values.Contains(x.Id)))
                            .ToList();
                    }

                    // Gifts not yet sent to the kiosk are protected from deletion, because the
                    // kiosk cannot have them in its basket yet. Every other standalone item is a
                    // deletion candidate.
                    List<IOrderRootItem> deletedItemsWithGifts =
                        gifts?.Count > 0
                            ? productItems.Where(x => !gifts.Where(y => !y.IsSendedToKiosk)
                                .Any(y => y.ItemId == x.Id)).ToList()
                            : productItems.ToList();

                    // With an empty basket, every candidate is deleted. Otherwise a candidate
                    // survives only if some basket dish links to it; for example, with order items
                    // A and B and one basket dish with RemoteItemId A, only B is deleted.
                    if (isNeedUpdateDeliveryProduct && deletedItemsWithGifts?.Count > 0)
                    {
                        deletedDishes = deletedItemsWithGifts;
                    }
                    else if (deletedItemsWithGifts?.Count > 0)
                    {
                        deletedDishes = deletedItemsWithGifts
                            .Where(x => basketContent.Dishes
                                .Where(z => z.RemoteItemId.HasValue).All(y =>
                                    y.RemoteItemId != x.Id)).ToList();
                    }

                    // Dishes whose size changed are deleted and later re-created; auto-added
                    // dishes are then taken out of the deletion list so they are never removed
                    // here.
                    List<IOrderRootItem> dishesWithDifferentSize =
                        CheckAndAddDishesWithChangedSize(basketContent, productItems, deletedDishes);

                    deletedDishes.AddRange(dishesWithDifferentSize);
                    deletedDishes = deletedDishes
                        .Where(d => autoAddingDishes.Values.All(a => a != d.Id))
                        .ToList();

                    // Resolves each combo member id to its order item; First throws if a member id
                    // is missing from Items.
                    List<IOrderRootItem> dishesFromCombo = orderForBasket.Items.Count > 0
                        ? productCombos.SelectMany(combo => combo.OrderRootItemsByGroups.Values)
                            .Select(id => orderForBasket.Items.First(x => x.Id == id))
                            .ToList()
                        : new List<IOrderRootItem>();


                    // Same selection as for dishes, applied to combos and basket packages.
                    List<IOrderCombo> deletedCombosWithGifts =
                        gifts?.Count > 0
                            ? productCombos.Where(x => !gifts.Where(y => !y.IsSendedToKiosk)
                                .Any(y => y.ItemId == x.Id)).ToList()
                            : productCombos.ToList();

                    if (isNeedUpdateDeliveryProduct && deletedCombosWithGifts?.Count > 0)
                    {
                        deletedCombos = deletedCombosWithGifts;
                    }
                    else if (deletedCombosWithGifts?.Count > 0)
                    {
                        IEnumerable<NewOrderRequestPackage> basketPackWithRemId =
                            basketContent.DishPackages.Where(z => z.RemoteItemId.HasValue);
                        deletedCombos = deletedCombosWithGifts.Where(x => basketPackWithRemId.All(y =>
                                y.RemoteItemId != x.Id)).ToList();
                    }

                    if (deletedCombos != null && deletedCombos.Count() > 0
                        || deletedDishes != null && deletedDishes.Count() > 0)
                    {
                        PluginContext.Log.Info("Deleting all removed products and combos...");
                        if (deletedCombos != null)
                        {
                            foreach (IOrderCombo deletedCombo in deletedCombos)
                            {
                                // Deleting a combo also queues its member items for deletion.
                                // These are added after the auto-added filter above, so combo
                                // members are deleted even if their ids are listed in
                                // autoAddingDishes.
                                PluginContext.Log.Info(
                                    $"Delete combo: {deletedCombo.Name}({deletedCombo.Id}) [{string.Join("; ", deletedCombo.OrderRootItemsByGroups.Values)}]");
                                editSession.DeleteOrderCombo(deletedCombo, orderForBasket);
                                deletedDishes.AddRange(deletedCombo.OrderRootItemsByGroups.Values
                                    .Select(id => orderForBasket.Items.First(x => x.Id == id))
                                    .ToList());
                            }
                        }

                        if (deletedDishes != null)
                        {
                            foreach (IOrderRootItem deletedDish in deletedDishes)
                            {
                                switch (deletedDish)
                                {
                                    case IOrderProductItem orderProductItem:
                                        PluginContext.Log.Info(
                                            $"Delete dish: {orderProductItem.Product.Name} ({deletedDish.Id})");
                                        break;
                                    case IOrderCompoundItem orderCompoundItem:
                                        PluginContext.Log.Info(
                                            $"Delete dish: {orderCompoundItem.PrimaryComponent.Product.Name} ({deletedDish.Id})");
                                        break;
                                    default:
                                        PluginContext.Log.Info($"Delete dish ({deletedDish.Id})");
                                        break;
                                }

                                // Items already sent to print cannot be removed plainly. They are
                                // deleted with the first active removal type that has no
                                // write-off, and First throws if no such type is active.
                                if (deletedDish.PrintTime != null)
                                {
                                    IRemovalType removalType = PluginContext.Operations.GetActiveRemovalTypes()
                                        .First(x => x.WriteoffType == Resto.Front.Api.Data.Orders.WriteoffType.None);

                                    editSession.DeletePrintedOrderItems("Order changed from kiosk",
                                        WriteoffOptions.WithoutWriteoff(removalType), orderForBasket,
                                        new List<IOrderRootItem> {deletedDish});
                                }
                                else
                                {
                                    editSession.DeleteOrderItem(orderForBasket, deletedDish);
                                }
                            }
                        }

                        PluginContext.Log.Info("Products and combos deleted");
                    }

                    List<NewOrderRequestDish> createdDishes = new List<NewOrderRequestDish>();
                    List<NewOrderRequestPackage> createdCombos = new List<NewOrderRequestPackage>();
                    List<CreateOrderItemResponse> orderItemStubResponse = new List<CreateOrderItemResponse>();

                    if (!isNeedUpdateDeliveryProduct)
                    {
                        // A dish is new when it has no link, an empty link, or a link to no
                        // standalone order item.
                        createdDishes = basketContent.Dishes.Where(x =>
                            !x.RemoteItemId.HasValue
                            || x.RemoteItemId.Value == Guid.Empty
                            || !productItems.Any(y =>
                                y.Id == x.RemoteItemId)).ToList();

                        // Dishes whose old items were deleted for a size change are created again
                        // in their new size.
                        List<NewOrderRequestDish> dishesWithChangedSize =
                            CheckAndAddCreatedDishesWithChangedSize(basketContent, dishesWithDifferentSize);

                        createdDishes.AddRange(dishesWithChangedSize);

                        createdCombos = basketContent.DishPackages.Where(x =>
                            !x.RemoteItemId.HasValue
                            || x.RemoteItemId.Value == Guid.Empty
                            || !productCombos.Any(y =>
                                y.Id == x.RemoteItemId)).ToList();

                        if (createdCombos != null && createdCombos.Count() > 0
                                                  || createdDishes != null && createdDishes.Count() > 0)
                        {
                            PluginContext.Log.Info("Creating new products and combos...");
                            if (createdDishes != null)
                            {
                                foreach (NewOrderRequestDish orderItem in createdDishes)
                                {
                                    // Only responses that carry both a basket id and a new item
                                    // stub are kept, so that the real item id can be written back
                                    // into the basket after submit.
                                    CreateOrderItemResponse itemStubResponse = CreateOrderItem(orderItem,
                                        editSession, orderForBasket, orderForBasket.Guests.First(), null);

                                    if (itemStubResponse.OrderItemId != null &&
                                        itemStubResponse.NewOrderRootItemStub != null)
                                    {
                                        orderItemStubResponse.Add(itemStubResponse);
                                    }
                                }
                            }

                            if (createdCombos != null)
                            {
                                foreach (NewOrderRequestPackage orderPackage in createdCombos)
                                {
                                    // Packages are created under the order's first guest, like new
                                    // dishes.
                                    CreateOrderItemPackage(orderPackage, editSession, orderForBasket,
                                        orderForBasket.Guests.First());
                                }
                            }

                            PluginContext.Log.Info("Products and combos created");
                        }
                    }

                    if (!isNeedUpdateDeliveryProduct)
                    {
                        // Linked, non-read-only dishes that were neither created nor deleted in
                        // this call are rechecked against the order. A dish whose Id equals a
                        // combo member item id is skipped. These queries are lazy and are
                        // evaluated again at each Count and foreach.
                        IEnumerable<NewOrderRequestDish> oldItemsDishes = basketContent.Dishes.Where(x =>
                            x.RemoteItemId.HasValue
                            && createdDishes.All(y => x.Id != y.Id)
                            && deletedDishes.All(y => y.Id != x.RemoteItemId)
                            && dishesFromCombo.All(y => y.Id != x.Id)
                            && !x.Readonly);

                        IEnumerable<NewOrderRequestPackage> oldItemsCombos = basketContent.DishPackages.Where(x =>
                            x.RemoteItemId.HasValue
                            && createdCombos.All(y => x.Id != y.Id)
                            && deletedCombos.All(y => y.Id != x.RemoteItemId)
                            && !x.Readonly);

                        if (oldItemsDishes != null && oldItemsDishes.Count() > 0
                                                  || oldItemsCombos != null && oldItemsCombos.Count() > 0)
                        {
                            PluginContext.Log.Info("Checking old products and combos...");
                            if (oldItemsDishes != null && oldItemsDishes.Count() > 0)
                            {
                                foreach (NewOrderRequestDish orderItem in oldItemsDishes)
                                {
                                    CheckOrdersDish(basketContent, editSession, orderItem, orderForBasket,
                                        processedGuids, byIdsProcessedGuids);
                                }
                            }

                            if (oldItemsCombos != null && oldItemsCombos.Count() > 0)
                            {
                                foreach (NewOrderRequestPackage orderCombo in oldItemsCombos)
                                {
                                    CheckOrdersPackage(basketContent, editSession, orderCombo, orderForBasket,
                                        processedGuids, byIdsProcessedGuids);
                                }
                            }

                            PluginContext.Log.Info("Products and combos checked");
                        }
                    }

                    // The same fallback as in creation: after the edit, an order that is not
                    // courier delivery, whose basket is empty and which has no read-only ids gets
                    // the default delivery product.
                    if (orderForBasket.OrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier
                        && basketContent.Dishes.Count == 0 && basketContent.DishPackages.Count == 0
                        && !readonlyItemsIds.Any())
                    {
                        PluginContext.Log.Info(
                            $"Adding default delivery product '{FenvoDexPlugin.DefaultDeliveryProduct.Id}'. Type of order type is '{orderForBasket.OrderType.OrderServiceType}'");

                        CreateOrderItem(new NewOrderRequestDish(FenvoDexPlugin.DefaultDeliveryProduct.Id, null, null,
                                null, 1, 0, true, new List<NewOrderRequestProductModifier>(),
                                new List<NewOrderRequestGroupModifier>(),
                                GetFiscalDataForBasketItem(FenvoDexPlugin.DefaultDeliveryProduct.Id, 1)), editSession,
                            orderForBasket,
                            orderForBasket.Guests.First(), null);
                    }

                    // Changes are submitted only if the session holds any; otherwise
                    // submittedEntities stays null.
                    ISubmittedEntities submittedEntities = null;
                    if (editSession.HasChanges)
                    {
                        submittedEntities =
                            PluginContext.Operations.SubmitChanges(editSession,
                                PluginContext.Operations.GetCredentials());
                    }

                    // The order is reloaded so that later steps see the submitted items rather
                    // than the pre-edit snapshot.
                    orderForBasket = PluginContext.Operations.GetOrderById(orderForBasket.Id);

                    if (orderItemStubResponse.Any())
                    {
                        // Each created item's real id is written back as the RemoteItemId of the
                        // matching basket dish, or failing that the matching package, so the
                        // response matching can find it.
                        foreach (CreateOrderItemResponse itemStub in orderItemStubResponse)
                        {
                            NewOrderRequestDish itemByIiko = basketContent.Dishes.FirstOrDefault(x =>
                                x.Id == itemStub.OrderItemId);

                            if (itemByIiko != null)
                            {
                                itemByIiko.RemoteItemId =
                                    submittedEntities.Get(itemStub.NewOrderRootItemStub).Id;
                            }
                            else
                            {
                                NewOrderRequestPackage packageByIiko = basketContent.DishPackages.FirstOrDefault(x =>
                                    x.Id == itemStub.OrderItemId);
                                if (packageByIiko != null)
                                {
                                    packageByIiko.RemoteItemId = submittedEntities.Get(itemStub.NewOrderRootItemStub)
                                        .Id;
                                }
                            }
                        }
                    }

                    // With an empty non-courier basket, the stored default delivery product id is
                    // refreshed from the item that actually carries that product, or dropped if no
                    // such item exists.
                    if (orderForBasket.OrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier &&
                        basketContent.Dishes.Count == 0 && basketContent.DishPackages.Count == 0)
                    {
                        if (sessionInfo.ContainsKey(DefaultDeliveryProductKey))
                        {
                            sessionInfo.Remove(DefaultDeliveryProductKey);
                        }

                        IOrderRootItem defaultDeliveryProduct = orderForBasket.Items.FirstOrDefault(x =>
                            x is IOrderProductItem iProduct
                            && iProduct.Product.Id.Equals(FenvoDexPlugin.DefaultDeliveryProduct.Id));
                        if (defaultDeliveryProduct != null)
                        {
                            deliveryProductId = defaultDeliveryProduct.Id;
                            sessionInfo.Add(DefaultDeliveryProductKey, deliveryProductId);
                        }
                    }
                }

                // Every successful submit records the current time for this order in the
                // stuck-order cache.
                FenvoDexPlugin.AutoDeleteStuckOrdersCache.AddOrUpdate(orderForBasket.Id, DateTime.Now);

                TryAddClientToOrder(iikoCustomerId, orderForBasket, out IClient client, true);

                // Blocks the request thread for the configured delay before the order is read
                // again.
                System.Threading.Thread.Sleep(Properties.Settings.Default.BasketDelay);

                orderForBasket = PluginContext.Operations.GetOrderById(orderForBasket.Id);

                // The order is tagged once with the kiosk name of the connected WebSocket client
                // whose user session matches, ignoring case; later calls find the data and skip
                // this.
                string extData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderForBasket, ExternalDataKey);
                if (string.IsNullOrEmpty(extData))
                {
                    ConnectedWsClientModel wsClient =
                        WebSocketServer.ConnectedClientsCache.GetByPredicate(c =>
                            string.Equals(c.UserSessionId, userSession, StringComparison.InvariantCultureIgnoreCase));
                    PluginContext.Log.Info(JsonConvert.SerializeObject(wsClient));
                    PluginContext.Operations.AddOrderExternalData(ExternalDataKey, wsClient.KioskName, true,
                        orderForBasket, PluginContext.Operations.GetCredentials());
                    orderForBasket = PluginContext.Operations.GetOrderById(orderForBasket.Id);
                }

                // The number sent to the kiosk is either derived from the order id or the order's
                // own number, depending on the setting.
                orderNumber = Properties.Settings.Default.GenerateRandomOrderNumber
                    ? GetRandomOrderNumber(orderForBasket.Id)
                    : orderForBasket.Number.ToString();

                PluginContext.Log.Info($"Created Online Basket in order #{orderForBasket.Number}" +
                                       (Properties.Settings.Default.GenerateRandomOrderNumber
                                           ? $"({orderNumber})"
                                           : "") +
                                       $" with {orderForBasket.Items.Count} items and {orderForBasket.Combos.Count} combos, result sum {orderForBasket.ResultSum}, payments sum '{orderForBasket.Payments.Sum(x => x.Sum)}'");

                // AddingAnAutomaticDishes receives the dictionary restored from the session, which
                // is then serialized back, so its entries carry over to the next call.
                AddingAnAutomaticDishes(
                    basketContent.Dishes,
                    orderForBasket.Id,
                    orderParams.Inside,
                    autoAddingDishes);

                if (sessionInfo.ContainsKey(AutoAddingDishes))
                {
                    sessionInfo.Remove(AutoAddingDishes);
                }

                sessionInfo.Add(AutoAddingDishes, JsonConvert.SerializeObject(autoAddingDishes));

                // Auto-added dishes are read-only in the response; they and the delivery product
                // are also passed as ids for GenerateResponseBasketContent to match against the
                // basket.
                readonlyItemsIds.AddRange(autoAddingDishes.Values);

                List<Guid> idsToMatchBasket = autoAddingDishes.Values.ToList();
                if (deliveryProductId.HasValue)
                {
                    idsToMatchBasket.Add(deliveryProductId.Value);
                }

                orderForBasket = PluginContext.Operations.GetOrderById(orderForBasket.Id);

                // The response basket is built only when the order holds items or combos;
                // otherwise newBasketContent stays empty.
                if (orderForBasket.Items.Count > 0 || orderForBasket.Combos.Count > 0)
                {
                    GenerateResponseBasketContent(orderForBasket, basketContent,
                        readonlyItemsIds, newBasketContent, processedGuids, byIdsProcessedGuids, idsToMatchBasket);
                    if (sessionInfo.ContainsKey(Gifts) && gifts != null)
                    {
                        // Once a response has been built, every gift is marked as sent, so the
                        // gift protection on the next edit no longer applies to them.
                        if (gifts.Any(x => !x.IsSendedToKiosk))
                        {
                            sessionInfo.Remove(Gifts);
                            gifts.ForEach(x => x.IsSendedToKiosk = true);
                            sessionInfo.Add(Gifts, JsonConvert.SerializeObject(gifts));
                        }
                    }
                }

                if (sessionInfo.ContainsKey(OrderId))
                {
                    sessionInfo.Remove(OrderId);
                }

                // The order id is stored last, so a failure earlier in this call leaves a new
                // session without an order id, and the next call creates again.
                sessionInfo.Add(OrderId, orderForBasket.Id);

                PluginContext.Log.Info($"SessionInfo: {JsonConvert.SerializeObject(sessionInfo)}");
            }
            catch (JsonRpcException jsonRpcException)
            {
                PluginContext.Log.Error("Error submit basket", jsonRpcException);
                // JSON-RPC errors pass through unchanged to keep their error type; any other
                // exception becomes a CreateOrderException carrying only its message.
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error submit basket ", ex);
                throw new JsonRpcException((int) ErrorTypes.CreateOrderException, ex.Message, null);
            }
            finally
            {
                // Runs after errors too. The response built here is returned only on success; on
                // an exception, the rethrow discards it.
                if (FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment &&
                    sessionInfo.ContainsKey(IsNeedRecreateOrder))
                    UpdateUserSessionDataInfo(userSession, basketContent, orderParams);

                // With no order, the response carries Guid.Empty as the order id and an empty
                // order number.
                submitBasketResponse = new SubmitBasketResponse(newBasketContent, orderNumber,
                    orderForBasket?.Id ?? Guid.Empty,
                    Properties.Settings.Default.PrintOrderNumber, revision);
            }

            return submitBasketResponse;
        }
    }
}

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
        public static Dictionary<string, Dictionary<string, object>> UserSessionDictionary = new ();

        /// <summary>
        /// Случайные номера заказов для кухни
        /// </summary>
        public static Dictionary<Guid, string> RandomExternalOrderNumbers = new ();

        private static List<Guid> _processingPaymentOrders = new List<Guid>();

        internal class KioskStubOrder
        {
            internal INewOrderStub orderStub { get; set; }
            internal INewOrderGuestItemStub orderGuestItemStub { get; set; }
        }

        private bool TryGetTables(SSTConfig configuration, out KioskTables tables)
        {
            var all = PluginContext.Operations.GetTables();
            tables = new KioskTables
            {
                insideTable = all.FirstOrDefault(t => t.Id == configuration.DefaultTableId),
                takeawayTable = all.FirstOrDefault(t => t.Id == configuration.TakeawayTableId)
            };
            return tables.insideTable != null || tables.takeawayTable != null;
        }

        private bool TryGetOrderTypes(SSTConfig configuration, out KioskOrderTypes orderTypes)
        {
            var all = PluginContext.Operations.GetOrderTypes();
            orderTypes = new KioskOrderTypes
            {
                insideOrderType = all.FirstOrDefault(t => t.Id == configuration.OrderTypeId),
                takeawayOrderType = all.FirstOrDefault(t => t.Id == configuration.TakeawayOrderTypeId)
            };
            return orderTypes.insideOrderType != null || orderTypes.takeawayOrderType != null;
        }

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

        /// <summary>
        /// Adds a new kiosk order to the session: a common order on the table, or a pickup order of
        /// the shared kiosk client; both with the origin name and the kiosk external data.
        /// </summary>
        private bool TryCreateKioskOrder(IEditSession session, ITable table, IOrderType orderType, out KioskStubOrder kioskOrder, out string errorMessage)
        {
            kioskOrder = new KioskStubOrder();
            errorMessage = string.Empty;
            var originName = string.IsNullOrWhiteSpace(FenvoDexPlugin.GeneralSettings?.OrderOriginName) ? "FenvoDex" : FenvoDexPlugin.GeneralSettings.OrderOriginName;
            try
            {
                switch (orderType?.OrderServiceType)
                {
                    case OrderServiceTypes.Common:
                        kioskOrder.orderStub = session.CreateOrder(table);
                        break;
                    case OrderServiceTypes.DeliveryByClient:
                        IClientStub client = PluginContext.Operations.TryGetClientById(FenvoDexPlugin.AssemblyId);
                        client ??= session.CreateClient(FenvoDexPlugin.AssemblyId, "FenvoDex Client",
                                         new List<Resto.Front.Api.Data.Brd.PhoneDto> { new Resto.Front.Api.Data.Brd.PhoneDto { IsMain = true, PhoneValue = FenvoDexPlugin.DefaultUserPhone } }, null, DateTime.Now);
                        var expected = FenvoDexPlugin.GlobalSettings.Get(s => s.ExpectedPickupTime) != TimeSpan.Zero
                            ? DateTime.Now.Add(FenvoDexPlugin.GlobalSettings.Get(s => s.ExpectedPickupTime))
                            : DateTime.Now.AddMinutes(_selfServiceDurationPerMinutes);
                        kioskOrder.orderStub = session.CreateDeliveryOrder(null, DateTime.Now, FenvoDexPlugin.DefaultUserPhone, null, expected, orderType, client);
                        break;
                    default:
                        throw new Exception("The order type for the kiosk must be 'Common' or 'DeliveryByClient'");
                }
                kioskOrder.orderGuestItemStub = session.AddOrderGuest("FenvoDex", kioskOrder.orderStub);
                session.SetOrderType(orderType, kioskOrder.orderStub);
                session.ChangeOrderOriginName(originName, kioskOrder.orderStub);
                session.AddOrderExternalData(OrderFromKioskKeyName, OrderFromKioskValueName, false, kioskOrder.orderStub);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                PluginContext.Log.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>Adds the package's dishes and joins them into a combo at the hub menu's combo price.</summary>
        private CreatedOrderItemInfo CreateOrderItemPackage(NewOrderRequestPackage package, IEditSession session, IOrderStub order, IOrderGuestItemStub guest)
        {
            var itemsByGroups = new Dictionary<Guid, IOrderCookingItemStub>();
            foreach (var group in package.Groups)
                itemsByGroups[group.Id] = (IOrderCookingItemStub)CreateOrderItem(group.Dish, session, order, guest).NewEntityStub;
            var combo = MenuLoader.LanviLorMenu?.Products?.FirstOrDefault(p => p.Id == package.Id);
            var stub = session.AddOrderCombo(package.Id, combo?.Name ?? package.Id.ToString(), package.Amount, combo?.ComboStructure?.Price ?? 0m,
                Guid.Empty, Guid.Empty, itemsByGroups, order, guest);
            return new CreatedOrderItemInfo(stub, package.KioskItemId);
        }

        /// <summary>Order items whose basket line asks for another size than the item has.</summary>
        private static List<IOrderRootItem> CheckAndAddDishesWithChangedSize(BasketContent basketContent, List<IOrderRootItem> productItems, List<IOrderRootItem> deletedDishes)
            => productItems.Where(i => deletedDishes.All(d => d.Id != i.Id)
                                       && basketContent.Dishes.FirstOrDefault(d => d.IikoOrderItemId == i.Id) is { Size: not null } dish
                                       && (i as IOrderCookingItem)?.Size?.Id != dish.Size).ToList();

        /// <summary>The basket lines that replace the items removed for a new size.</summary>
        private static List<NewOrderRequestDish> CheckAndAddCreatedDishesWithChangedSize(BasketContent basketContent, List<IOrderRootItem> deletedDishesWithChangedSize)
            => basketContent.Dishes.Where(d => deletedDishesWithChangedSize.Any(i => i.Id == d.IikoOrderItemId)).ToList();

        /// <summary>Brings an existing order item in line with its basket line (amount, size, modifiers).</summary>
        private void CheckOrdersDish(BasketContent basketContent, IEditSession session, NewOrderRequestDish kioskDish, IOrder order,
            HashSet<Guid> orderParamsChanged, List<Guid> dishesDeletedFromOrder, Dictionary<Guid, List<DishBehaviorFlag>> dishesBehavior)
        {
            var item = order.Items.FirstOrDefault(i => i.Id == kioskDish.IikoOrderItemId && !i.Deleted);
            if (item == null)
            {
                dishesDeletedFromOrder.Add(kioskDish.IikoOrderItemId.Value);
                return;
            }
            dishesBehavior[item.Id] = kioskDish.BehaviorFlags;
            if (item.Amount != kioskDish.Amount)
            {
                session.ChangeOrderItemAmount(kioskDish.Amount, item, order);
                orderParamsChanged.Add(item.Id);
            }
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

        /// <summary>
        /// Adds the general settings' automatic dishes of the order's kind once per rule (for the order), or
        /// one per matching basket dish (for a dish), keeping rule id -> order item id.
        /// </summary>
        private void AddingAnAutomaticDishes(List<NewOrderRequestDish> items, Guid orderId, bool inside, Dictionary<int, Guid> autoAddingDishes)
        {
            var rules = FenvoDexPlugin.GeneralSettings?.AutoAddingDishes;
            if (rules == null || rules.Count == 0) return;
            foreach (var rule in rules.Where(r => r.OrderType == ForOrderTypeTypes.ForAll || (r.OrderType == ForOrderTypeTypes.ForCommon) == inside))
            {
                var product = PluginContext.Operations.GetActiveProducts().FirstOrDefault(p => p.Id == rule.AddingDishId);
                if (product == null) continue;
                var amount = rule.Type == AutoAddingDishTypes.ForOrder ? rule.Amount
                    : rule.Amount * items.Where(d => d.ProductId == rule.DishId || (d.Size.HasValue && d.Size == rule.DishSizeId)).Sum(d => d.Amount);
                var order = PluginContext.Operations.GetOrderById(orderId);
                var existing = autoAddingDishes.TryGetValue(rule.Id, out var itemId) ? order.Items.FirstOrDefault(i => i.Id == itemId && !i.Deleted) : null;
                if (existing != null)
                {
                    var session = PluginContext.Operations.CreateEditSession();
                    if (amount == 0) session.DeleteOrderItem(order, existing);
                    else if (existing.Amount != amount && rule.Type != AutoAddingDishTypes.ForOrder) session.ChangeOrderItemAmount(amount, existing, order);
                    if (session.HasChanges) PluginContext.Operations.SubmitChanges(session, PluginContext.Operations.GetCredentials());
                    if (amount == 0) autoAddingDishes.Remove(rule.Id);
                    continue;
                }
                if (amount == 0) continue;
                var size = rule.AddingDishSizeId.HasValue ? PluginContext.Operations.TryGetProductSizeById(rule.AddingDishSizeId.Value) : null;
                autoAddingDishes[rule.Id] = PluginContext.Operations.AddOrderProductItem(amount, product, order, order.Guests.First(), size, PluginContext.Operations.GetCredentials()).Id;
            }
        }

        /// <summary>Combos built automatically from the order's dishes: the host offers no combo suggestions, so none are built.</summary>
        private bool TryCreateComboFromBasket(IOrder order, out List<string> combos)
        {
            combos = order.Combos.Select(c => c.Name).ToList();
            return false;
        }

        private string GetMessageForAdditionalInfo(List<string> combos, string language) => string.Join(", ", combos);

        /// <summary>The basket as it now stands in the order: its dishes with modifiers, and its combos.</summary>
        private void GenerateResponseBasketContent(IOrder order, BasketContent request, Dictionary<Guid, List<DishBehaviorFlag>> dishesBehavior, BasketContent response,
            HashSet<Guid> orderParamsChanged, List<Guid> dishesDeletedFromOrder, List<Guid> successIikoIds)
        {
            var comboItemIds = order.Combos.SelectMany(c => c.OrderRootItemsByGroups.Values).ToList();
            foreach (var item in order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted && !comboItemIds.Contains(i.Id) && !dishesDeletedFromOrder.Contains(i.Id)))
            {
                var line = request.Dishes.FirstOrDefault(d => d.IikoOrderItemId == item.Id);
                var modifiers = item.AssignedModifiers.Where(m => !m.Deleted)
                    .Select(m => new NewOrderRequestGroupModifier(m.ProductGroup?.Id ?? Guid.Empty, m.Product.Id, (int)m.Amount, m.ResultSum, null)).ToList();
                response.Dishes.Add(new NewOrderRequestDish(item.Product.Id, null, item.Id, item.Size?.Id, item.Amount, item.ResultSum,
                    dishesBehavior.TryGetValue(item.Id, out var flags) ? flags : line?.BehaviorFlags, modifiers, line?.FiscalData) { KioskItemId = line?.KioskItemId });
            }
            foreach (var combo in order.Combos)
            {
                var line = request.DishPackages.FirstOrDefault(p => p.IikoOrderItemId == combo.Id);
                response.DishPackages.Add(new NewOrderRequestPackage { Id = combo.Id, Amount = combo.Amount, IikoOrderItemId = combo.Id, KioskItemId = line?.KioskItemId, Groups = line?.Groups ?? new List<NewOrderRequestPackageGroup>() });
            }
        }

        private void UpdateUserSessionDataInfo(string userSession, BasketContent basketContent, OrderParams orderParams)
        {
            FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var info);
            FenvoDexPlugin.UserSessionsDataInfos[userSession] = new UserSessionDataInfo
            {
                SessionId = userSession, Basket = basketContent, Params = orderParams,
                IsBasketLocked = info?.IsBasketLocked ?? false, PaymentsInfo = info?.PaymentsInfo
            };
        }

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

        /// <summary>A group of the hub menu that holds simple modifiers (no group of the register holds its id).</summary>
        private bool IsSimpleModifierGroup(Guid groupId) => PluginContext.Operations.TryGetProductGroupById(groupId) == null;

        /// <summary>
        /// Group counterpart of the simple-modifier method for compound items: a modifier of the product's or
        /// template's common groups goes on the compound item, a splittable one on the primary component.
        /// </summary>
        private void FillOrderItemsGroupModifier(NewOrderRequestGroupModifier modifier, IProduct product, IEditSession session,
            IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound, Guid? sizeId)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            var common = product.GetGroupModifiers(FenvoDexPlugin.PriceCategory).ToList();
            var split = new List<IGroupModifier>();
            if (product.Template != null)
            {
                common.AddRange(PluginContext.Operations.GetCommonGroupModifiers(product.Template, FenvoDexPlugin.PriceCategory));
                split.AddRange(PluginContext.Operations.GetSplittableGroupModifiers(product.Template, FenvoDexPlugin.PriceCategory));
            }
            if (modifierProduct == null) return;
            var price = GetModifierPrice(modifierProduct, sizeId);
            if (common.Any(m => m.Items.Any(i => i.Product.Id == modifierProduct.Id)))
                session.AddOrderModifierItem(modifier.Amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, cookingItemCompound, null, price);
            else if (split.Any(m => m.Items.Any(i => i.Product.Id == modifierProduct.Id)))
                session.AddOrderModifierItem(modifier.Amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, primaryComponent, null, price);
            else
                PluginContext.Log.Info($"No modifier found for Mod Id: {modifier.ProductId} of count {modifier.Amount}.");
        }

        /// <summary>Deletes the kiosk's payment items from the order (the kiosk returned the money).</summary>
        private void TryRemoveKioskPaymentFromOrder(Guid orderId)
        {
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            foreach (var payment in order?.Payments.Where(p => p.Type.Id == FenvoDexPlugin.DefaultPayment.Id).ToList() ?? new())
                PluginContext.Operations.DeleteExternalPaymentItem(payment, PluginContext.Operations.GetOrderById(orderId), PluginContext.Operations.GetCredentials());
        }

        /// <summary>Writes the locator into the comment of all (or the first) unprinted items, per LocatorAddingType.</summary>
        private bool TryChangeOrderItemComment(string locatorNum, IOrder order, bool needLog = true)
        {
            var type = FenvoDexPlugin.LocatorAddingType;
            if (string.IsNullOrEmpty(locatorNum) || !type.ToString().Contains("ItemComment")) return false;
            order = PluginContext.Operations.GetOrderById(order.Id);
            var items = order.Items.OfType<IOrderCookingItem>().Where(i => !i.PrintTime.HasValue && !i.Deleted).ToList();
            if (type.ToString().Contains("FirstItem")) items = items.Take(1).ToList();
            if (items.Count == 0) return false;
            var session = PluginContext.Operations.CreateEditSession();
            items.ForEach(i => session.ChangeOrderItemComment(Resources.OrderLocatorNum + ": " + locatorNum, order, i));
            PluginContext.Operations.SubmitChanges(session, PluginContext.Operations.GetCredentials());
            if (needLog) _log.Info($"Locator {locatorNum} written to {items.Count} item comments of order #{order.Number}");
            return true;
        }

        /// <summary>Stores the GTINs of the order's marked products as order external data for the marking plugin.</summary>
        private void AddMarkingCodesExternalData(IOrder order)
        {
            try
            {
                var gtins = order.Items.OfType<IOrderProductItem>()
                    .Select(i => (i, data: FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.FirstOrDefault(p => Guid.TryParse(p.ProductId, out var id) && id == i.Product.Id)))
                    .Where(x => x.data != null)
                    .Select(x => new { ProductId = x.i.Product.Id.ToString(), Gtin = x.data.FicscalTags.Gtin.Value }).ToList();
                PluginContext.Operations.AddOrderExternalData("CommonMarkAlcoholMarkingPlugin", JsonConvert.SerializeObject(new { Items = gtins }), false, order, PluginContext.Operations.GetCredentials());
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Exception in AddMarkingCodesExternalData: {e}");
            }
        }

        /// <summary>Removes the session's order while it is New and holds no kiosk payment.</summary>
        public static void RemoveHungOrder(string userSession)
        {
            try
            {
                var order = UserSessionDictionary.TryGetValue(userSession ?? "", out var bag) && bag.TryGetValue(OrderId, out var id)
                    ? PluginContext.Operations.TryGetOrderById(Guid.Parse(id.ToString())) : null;
                if (order == null || order.Status != OrderStatus.New || order.Payments.Any(p => p.Type.Id == FenvoDexPlugin.DefaultPayment?.Id))
                    return;
                if (order is IDeliveryOrder delivery)
                    PluginContext.Operations.CancelNewDelivery(delivery, PluginContext.Operations.GetDeliveryCancelCauses().First(), string.Empty, PluginContext.Operations.GetCredentials());
                else
                    DeleteCommonOrder(order);
                PluginContext.Log.Info($"Hung order #{order.Number} of user session {userSession} removed");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error in RemoveHungOrder", ex);
            }
        }

        /// <summary>Removes the given kiosk orders that are still New, unpaid and older than an hour.</summary>
        public static void RemoveLegacyOrders(List<IOrder> orders)
        {
            foreach (var order in orders.Where(o => o.Status == OrderStatus.New && o.Payments.Count == 0 && o.OpenTime < DateTime.Now.AddHours(-1)))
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

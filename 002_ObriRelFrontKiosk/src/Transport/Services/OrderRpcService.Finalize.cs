/*
 * Carries Finalize, which looks up the session's order and checks its payments when the kiosk took
 * them. It may then rebuild the order through SubmitBasket, re-adding payments and notifying
 * holding systems. It shapes the printed order number, detaches the websocket client from the
 * session, and starts a background thread to edit a paid order before returning print info. The
 * auto-adding code keeps a caller-owned dictionary from rule id to created order item id, so
 * repeated submits add, resize or delete each automatic dish once. Order helpers build common or
 * DeliveryByClient orders in an edit session, packages become combos keyed by group, and locator
 * comments and marking data are written afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Models.SubmitBasket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// Finalize and the members the basket and order methods share: resized and automatically added dishes,
    /// combos and packages, kiosk order and client creation, locator comments and marking data.
    /// </summary>
    public partial class OrderRpcService
    {
        /// <summary>
        /// Проверить и добавить блюда с измененным размером
        /// </summary>
        /// <param name="basketContent"></param>
        /// <param name="deletedDishesWithChangedSize"></param>
        /// <returns></returns>
        private static List<NewOrderRequestDish> CheckAndAddCreatedDishesWithChangedSize(BasketContent basketContent, List<IOrderRootItem> deletedDishesWithChangedSize)
        {
            // Returns the basket dishes that point at an order item in the deleted list, that is,
            // dishes the kiosk sent again after a size change. The result holds the basket's own
            // dish objects.
            var createdDishes = new List<NewOrderRequestDish>();

            foreach (var requestDish in basketContent.Dishes)
            {
                // A dish without an IikoOrderItemId is new and never matches. Example: with item A
                // in the deleted list, a dish whose IikoOrderItemId is A is returned and a dish
                // with a null id is skipped.
                if (requestDish.IikoOrderItemId != null && deletedDishesWithChangedSize.Any(d => d.Id == requestDish.IikoOrderItemId))
                    createdDishes.Add(requestDish);
            }
            PluginContext.Log.Info("Created dishes with changed size:");
            PluginContext.Log.Info(JsonConvert.SerializeObject(createdDishes));
            return createdDishes;
        }

        /// <summary>
        /// Проверить и добавить блюда с измененным размером
        /// </summary>
        /// <param name="basketContent"></param>
        /// <param name="productItems"></param>
        /// <param name="deletedDishes"></param>
        /// <returns></returns>
        private static List<IOrderRootItem> CheckAndAddDishesWithChangedSize(BasketContent basketContent, 
            List<IOrderRootItem> productItems, List<IOrderRootItem> deletedDishes)
        {
            // Gathers the order items whose size no longer matches the basket. The result is the
            // list of items to delete so that the dish can be created again at its new size.
            var dishes = new List<IOrderRootItem>();
            foreach (var item in productItems)
            {
                if (item is IOrderProductItem product && (product.Size != null))
                {
                    // For plain products only dishes without behavior flags are compared, and only
                    // the first basket dish with the product id counts. Two lines of one product
                    // with different sizes are both compared against that first line.
                    var basketDish = basketContent.Dishes.Where(d => d.BehaviorFlags.Count == 0)
                        									.FirstOrDefault(d => d.ProductId == product.Product.Id);
                    // Skipped when the basket has no such dish, the dish has no size, or the sizes
                    // are equal. Example: order item size S with basket size M is added to the
                    // result; basket size S is skipped.
                    if (basketDish?.Size == null || basketDish.Size == product.Size.Id) 
                        continue;
                    
                    dishes.Add(product);
                    continue;
                }

                // Compound items get the same check, but the basket lookup has no behavior-flag
                // filter.
                if (!(item is IOrderCompoundItem comboDish) || comboDish.Size == null) 
                    continue;
                
                var addedDish = basketContent.Dishes.FirstOrDefault(d => d.ProductId == comboDish.Product.Id);
                if (addedDish?.Size == null || addedDish.Size.Value == comboDish.Size.Id) 
                    continue;
                
                dishes.Add(comboDish);
            }
            PluginContext.Log.Info("Deleted dishes with changed size:");
            PluginContext.Log.Info(JsonConvert.SerializeObject(dishes.Select(d => new {d.Id})));
            // Items already in deletedDishes are dropped so the caller does not delete one twice.
            // The log line above lists the items before this filter.
            dishes = dishes.Where(d => deletedDishes.All(i => d.Id != i.Id)).ToList();

            return dishes;
        }

        /// <summary>
        /// Add automatic dishes if current configuration not disabled
        /// </summary>
        /// <param name="items"></param>
        /// <param name="orderId"></param>
        /// <param name="inside">True if order in Inside section</param>
        /// <param name="autoAddingDishes"></param>
        private void AddingAnAutomaticDishes(List<NewOrderRequestDish> items, Guid orderId, bool inside, Dictionary<int, Guid> autoAddingDishes)
        {
            // The rules come from general settings. Each rule has a type, the section it applies
            // to (inside or not), and an Id that serves as its key in autoAddingDishes.
            var baseAutoAddingDishes = FenvoDexPlugin.GeneralSettings.AutoAddingDishes;
            if (baseAutoAddingDishes == null || baseAutoAddingDishes.Count == 0)
            {
                PluginContext.Log.Info($"Automatic dishes not added, automatic adding dishes" +
                                       $" list count is 0");
                return;
            }

            // Only active products can be auto-added; each rule's AddingDishId is looked up in
            // this list.
            var dishes = PluginContext.Operations.GetActiveProducts();

            foreach (var autoAddingDish in baseAutoAddingDishes)
            {
                // Rules for the other section are skipped, so the order's inside flag picks which
                // rules run.
                if (!autoAddingDish.Inside.Equals(inside))
                {
                    continue;
                }

                var product = dishes.FirstOrDefault(
                    x => x.Id == autoAddingDish.AddingDishId);
                try
                {
                    // An inactive or missing product is only logged, and the rule is skipped for
                    // this submit.
                    if (product == null)
                    {
                        PluginContext.Log.Warn($"Cannot added dish \"{PluginContext.Operations.GetProductById(autoAddingDish.AddingDishId).Name}\" ({autoAddingDish.AddingDishId}): dish is not active or invisible.");
                        continue;
                    }

                    switch (autoAddingDish.Type)
                    {
                        case AutoAddingDishTypes.ForOrder:
                            // autoAddingDishes maps a rule Id to the order item it added. The
                            // caller owns it, so it lasts across submits. A ForOrder rule adds its
                            // dish once, and this method never changes its amount or removes it.
                            if (!autoAddingDishes.ContainsKey(autoAddingDish.Id)) // Additional must be only one
                            {
                                var idAdd = AddAutoAddingDish(orderId, product, autoAddingDish.AddingDishSizeId,
                                    autoAddingDish.Amount, autoAddingDish.Type);
                                autoAddingDishes.Add(autoAddingDish.Id, idAdd);
                            }
                            break;
                        case AutoAddingDishTypes.ForScale:
                            #region Cascade

                            // Cascade lines are basket dishes whose size equals the rule's
                            // DishSizeId or, when the rule has none, matches any size of the
                            // rule's scale. Lines without a size never count. Each line is paired
                            // with a flag that is true for products in WeightProductSizes or for
                            // fractional amounts such as 0.35.
                            var cascadeDish = items
                                .Where(x => x.Size.HasValue)
                                .Where(
                                    i => (autoAddingDish.DishSizeId.HasValue &&
                                          i.Size.Value.Equals(autoAddingDish.DishSizeId)) ||
                                         (!autoAddingDish.DishSizeId.HasValue &&
                                          MenuLoader.ScalesSizes[autoAddingDish.ScaleId.Value]
                                              .Any(s => s.Equals(i.Size.Value))))
                                .Select(x => (x, MenuLoader.WeightProductSizes.ContainsKey(x.ProductId) ||
                                                 (x.Amount - (int)x.Amount != 0m))).ToList();

                            // When no matching line is left, the item added earlier for this rule
                            // is removed from the order.
                            if (!cascadeDish.Any())
                            {
                                if (autoAddingDishes.ContainsKey(autoAddingDish.Id))
                                {
                                    var itemToDeleteId = autoAddingDishes[autoAddingDish.Id];
                                    // Guid.Empty is what AddAutoAddingDish returns when it added
                                    // nothing (a product with a template). There is nothing to
                                    // delete, and the key stays so the dish is not tried again.
                                    if (itemToDeleteId == Guid.Empty)
                                        continue;

                                    // Необходимо проверить напечатанна ли позиция на кухне аля FilterOrderPrintedItems()
                                    var order = PluginContext.Operations.GetOrderById(orderId);
                                    var item = order.Items.FirstOrDefault(x => x.Id == itemToDeleteId);
                                    PluginContext.Log.Info($"Delete AutoAddingDish: {(item as IOrderProductItem).Product.Name} ({item.Id})");
                                    // Если удаляемое блюдо уже было напечатанно, то удаляем его
                                    // без списания.
                                    if (item.PrintTime != null)
                                    {
                                        // A printed item is deleted as a printed item without
                                        // write-off, using the first active removal type whose
                                        // WriteoffType is None. If there is no such type, First
                                        // throws and the catch at the end of the loop logs it.
                                        var removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                                        PluginContext.Operations.DeletePrintedOrderItems(
                                            "Order changed from kiosk",
                                            WriteoffOptions.WithoutWriteoff(removalType),
                                            order, // Order
                                            new List<IOrderRootItem>() {item}, // OrderItemsForRemoval
                                            PluginContext.Operations.GetCredentials());
                                    }
                                    else
                                    {
                                        // An item not yet printed is deleted directly.
                                        PluginContext.Operations.DeleteOrderItem(order, item,
                                            PluginContext.Operations.GetCredentials());
                                    }
                                    // Dropping the key lets a later submit add the dish again once
                                    // matching lines come back.
                                    autoAddingDishes.Remove(autoAddingDish.Id);
                                }
                            }
                            else
                            {
                                if (!cascadeDish.Any()) continue;

                                // If the rule already has an item in the order, only that item's
                                // amount is brought in line.
                                if (autoAddingDishes.TryGetValue(autoAddingDish.Id, out var itemToCheckId))
                                {
                                    if (itemToCheckId == Guid.Empty)
                                        continue;

                                    var order = PluginContext.Operations.GetOrderById(orderId);
                                    var itemToEdit = order.Items.FirstOrDefault(
                                        x => x.Id == itemToCheckId);

                                    // Если есть для каждого взвесного блюда, то увеличиваем количество для каждого взвесного блюда
                                    var itemEditAmount = autoAddingDish.ForEveryDish.Value
                                        ? autoAddingDish.Amount * (cascadeDish.Where(x => !x.Item2).Sum(x => x.x.Amount) +
                                                                   cascadeDish.Where(x => x.Item2).Count())
                                        : autoAddingDish.Amount * cascadeDish.Count;
                                    // With ForEveryDish the amount is Amount × (sum of the amounts
                                    // of countable lines + number of weighed or fractional lines);
                                    // otherwise it is Amount × number of lines. Example: Amount 1
                                    // with a line of 2 pieces and a weighed line → 1 × (2 + 1) =
                                    // 3, or 1 × 2 = 2 without ForEveryDish. The order is edited
                                    // only when the amount differs.
                                    if ((itemToEdit as IOrderProductItem).Amount != itemEditAmount)
                                        PluginContext.Operations.ChangeOrderCookingItemAmount(itemEditAmount,
                                            itemToEdit as IOrderCookingItem,
                                            order, PluginContext.Operations.GetCredentials());
                                }
                                else
                                {
                                    // Если есть для каждого взвесного блюда, то увеличиваем количество для каждого взвесного блюда.
                                    var amountToEdit = autoAddingDish.ForEveryDish.Value
                                        ? autoAddingDish.Amount * (cascadeDish.Where(x => !x.Item2).Sum(x => x.x.Amount) +
                                                                   cascadeDish.Where(x => x.Item2).Count())
                                        : autoAddingDish.Amount * cascadeDish.Count;
                                    // No item yet, so one is added with the same amount formula
                                    // and recorded under the rule's Id.
                                    var idToAdd = AddAutoAddingDish(
                                        orderId,
                                        product,
                                        autoAddingDish.AddingDishSizeId,
                                        amountToEdit,
                                        autoAddingDish.Type);
                                    autoAddingDishes.Add(autoAddingDish.Id, idToAdd);
                                }
                            }

                            break;

                        #endregion

                        case AutoAddingDishTypes.ForDish:
                            #region Binding

                            {
                                // The bound dish is the first basket line with the rule's DishId,
                                // and also with the rule's DishSizeId when the rule sets one.
                                var boundDish = autoAddingDish.DishSizeId == null
                                    ? items.FirstOrDefault(
                                        x => x.ProductId == autoAddingDish.DishId)
                                    : items.FirstOrDefault(
                                        x => x.ProductId == autoAddingDish.DishId &&
                                             x.Size.HasValue && x.Size.Value.Equals(autoAddingDish.DishSizeId));

                                // The bound dish has left the basket, so the added item is deleted
                                // in the same way as in the cascade case and the next rule runs.
                                if (boundDish == null && autoAddingDishes.ContainsKey(autoAddingDish.Id))
                                {
                                    var itemToDeleteId = autoAddingDishes[autoAddingDish.Id];
                                    if (itemToDeleteId == Guid.Empty)
                                        continue;

                                    // Необходимо проверить напечатанна ли позиция на кухне аля FilterOrderPrintedItems()
                                    var order = PluginContext.Operations.GetOrderById(orderId);
                                    var item = order.Items.FirstOrDefault(x => x.Id == itemToDeleteId);
                                    PluginContext.Log.Info($"Delete AutoAddingDish: {(item as IOrderProductItem).Product.Name} ({item.Id})");
                                    // Если удаляемое блюдо уже было напечатанно, то удаляем его
                                    // без списания.
                                    if (item.PrintTime != null)
                                    {
                                        var removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                                        PluginContext.Operations.DeletePrintedOrderItems(
                                            "Order changed from kiosk",
                                            WriteoffOptions.WithoutWriteoff(removalType),
                                            order, // Order
                                            new List<IOrderRootItem>() {item}, // OrderItemsForRemoval
                                            PluginContext.Operations.GetCredentials());
                                    }
                                    else
                                    {
                                        PluginContext.Operations.DeleteOrderItem(order, item,
                                            PluginContext.Operations.GetCredentials());
                                    }
                                    autoAddingDishes.Remove(autoAddingDish.Id);
                                    continue;
                                }

                                // No bound dish and nothing added before: nothing to do for this
                                // rule.
                                if (boundDish == null) continue;

                                if (autoAddingDishes.TryGetValue(autoAddingDish.Id, out var itemToUpdateId))
                                {
                                    if (itemToUpdateId == Guid.Empty)
                                        continue;

                                    // Если блюдо было добавлено, то обновим количество
                                    var order = PluginContext.Operations.GetOrderById(orderId);
                                    var itemToEdit = order.Items.FirstOrDefault(
                                        x => x.Id == itemToUpdateId);

                                    // With ForEveryDish the amount follows the bound line, so
                                    // Amount 1 with a bound amount of 3 gives 3. Otherwise it
                                    // stays at the rule's Amount. Only the first matching line
                                    // counts, even if the basket has more.
                                    var amountToEdit = autoAddingDish.ForEveryDish.Value
                                        ? autoAddingDish.Amount * boundDish.Amount
                                        : autoAddingDish.Amount;
                                    if ((itemToEdit as IOrderProductItem).Amount != amountToEdit)
                                        PluginContext.Operations.ChangeOrderCookingItemAmount(amountToEdit,
                                            itemToEdit as IOrderCookingItem, order,
                                            PluginContext.Operations.GetCredentials());
                                }
                                else
                                {
                                    // Если блюдо ещё не было добавлено, то добавим с указанным размером.
                                    // Если есть для каждого блюда, то умножим количество на количество блюда.
                                    var amountToEdit = autoAddingDish.ForEveryDish.Value
                                        ? autoAddingDish.Amount * boundDish.Amount
                                        : autoAddingDish.Amount;

                                    // A newly added item is recorded under the rule's Id, so the
                                    // next submit updates it instead of adding it again.
                                    var idToAdd = AddAutoAddingDish(
                                        orderId,
                                        product,
                                        autoAddingDish.AddingDishSizeId,
                                        amountToEdit,
                                        autoAddingDish.Type);
                                    autoAddingDishes.Add(autoAddingDish.Id, idToAdd);
                                }
                            }

                            break;

                        #endregion

                        default:
                            // Rules of any other type are logged and skipped.
                            PluginContext.Log.Warn($"Cannot add autoAddingDish, type \"{autoAddingDish.Type}\" is not supported.");
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A failure in one rule is logged so the remaining rules still run. Errors
                    // whose message contains "Edit session is empty." are not logged.
                    if (!e.Message.Contains($"Edit session is empty."))
                        PluginContext.Log.Warn($"Cannot added dish \"{product?.Name}\" ({autoAddingDish.AddingDishId}): {JsonConvert.SerializeObject(e)}");
                }
            }
        }

        /// <summary>
        /// Adds one product item in its own edit session and submits it at once, returning the new
        /// item's id. A product with a template is not added, and Guid.Empty is returned for it.
        /// </summary>
        private Guid AddAutoAddingDish(Guid orderId, IProduct product, Guid? sizeId, decimal amount, AutoAddingDishTypes type) {
            var order = PluginContext.Operations.GetOrderById(orderId);
            var session = PluginContext.Operations.CreateEditSession();

            var topItemId = Guid.Empty;

            IProductSize size = null;
            // A size is chosen only when the product's scale has more than one size: the size with
            // sizeId, or else the first one. With no scale, or a scale of zero or one size, null
            // is passed.
            if (product.Scale != null) {
                var sizes = PluginContext.Operations.GetProductScaleSizes(product.Scale);
                if (sizes != null && sizes.Count > 1) {
                    try {
                        // First throws when no size has sizeId, including when sizeId is null; the
                        // catch then falls back to sizes[0].
                        size = sizes.First(x => x.Id == sizeId);
                    } catch (Exception) {
                        size = sizes[0];
                    }
                }
            }

            if (product.Template == null) {
                // The item goes to the order's first guest, with an unspecified course.
                var itemToAdd =
                    session.AddOrderProductItem(amount, product, order, order.Guests.First(), size,
                        OrderItemCourse.Unspecified, 0m);
                // Get(itemToAdd) resolves the stub to the submitted item, and its Id becomes the
                // value stored for the rule.
                topItemId = PluginContext.Operations.SubmitChanges(session, PluginContext.Operations.GetCredentials()).Get(itemToAdd).Id;
                PluginContext.Log.Info($"Added autoAddingDish [{type}]: {product.Name}('{product.Id}') of count {amount}");
            } else {
                PluginContext.Log.Warn($"Unsupported type of autoAddingDish [{type}]: {product.Name}('{product.Id}') of count {amount} - tamlate is not null");
            }

            return topItemId;
        }

        /// <summary>
        /// Builds the basket returned to the kiosk from the order as it now stands: combos first,
        /// each with its groups, then the remaining items. usedId collects the ids already placed
        /// in the response, so no order item appears twice.
        /// </summary>
        private void GenerateResponseBasketContent(IOrder onlineBasket, BasketContent basketContent, Dictionary<Guid, List<DishBehaviorFlag>> dishesBehavior,
                                                   BasketContent responseSubmitBasketContent, HashSet<Guid> usedId, List<Guid> usedGroupId, List<Guid> itemsIdsToRemove) {
            var combos = onlineBasket.Combos.ToList();
            responseSubmitBasketContent.DishPackages = new List<NewOrderRequestPackage>();

            foreach (var orderBasketCombo in combos) {
                // Each combo in the order must have a basket package whose Id or IikoOrderItemId
                // is the combo's id; otherwise First throws.
                var comboPackage = basketContent.DishPackages.First(f => f.Id == orderBasketCombo.Id || (f.IikoOrderItemId == orderBasketCombo.Id));
                var packageGroups = GetPackage(basketContent, orderBasketCombo, onlineBasket.Items, comboPackage, usedId, usedGroupId);
                var comboPackageAmount = comboPackage.Amount;

                responseSubmitBasketContent.DishPackages.Add(new NewOrderRequestPackage { Id = comboPackage.Id, IikoOrderItemId = orderBasketCombo.Id, KioskItemId = comboPackage.KioskItemId,
                    Groups = packageGroups, Amount = comboPackageAmount });
            }

            // Deleted items and items already used by combos are left out. Each dish gets its
            // behavior flags by order item id, or an empty list when it has none.
            responseSubmitBasketContent.Dishes = onlineBasket.Items.Where(p => p.Deleted == false && usedId.Contains(p.Id) == false)
                                                     .Select(s => GenerateDishProduct(basketContent, s, usedId, usedGroupId, ProductsType.Dish, dishesBehavior.TryGetValue(s.Id, out var flags) ? flags : new List<DishBehaviorFlag>(), 1, null, false))
                                                     .ToList();

            foreach (var id in itemsIdsToRemove) {
                // Dishes whose order item id is in itemsIdsToRemove are removed from the response;
                // the count is logged when greater than zero.
                var deletedCount = responseSubmitBasketContent.Dishes.RemoveAll(x => x.IikoOrderItemId.HasValue && itemsIdsToRemove.Contains(x.IikoOrderItemId.Value));
                if (deletedCount > 0) {
                    PluginContext.Log.Info($"Deleted items count from {nameof(GenerateResponseBasketContent)} is {deletedCount}");
                }
            }
        }

        /// <summary>
        /// Brings one existing order item in line with the kiosk's dish inside the given session;
        /// nothing is submitted here.
        /// </summary>
        private void CheckOrdersDish(BasketContent basketContent, IEditSession session, NewOrderRequestDish kioskDish, IOrder order, HashSet<Guid> usedId, 
                                     List<Guid> usedGroupId, Dictionary<Guid, List<DishBehaviorFlag>> dishesBehavior) {
           
            try {
                // First throws when the order has no item with the dish's IikoOrderItemId. The
                // catch logs it, so one bad dish does not stop the caller's other dishes. Deleted
                // items are left alone.
                var orderItem = order.Items.First(x => x.Id == kioskDish.IikoOrderItemId);
                if (orderItem.Deleted) return;
                // This is the dish as the order currently has it, ready to compare with what the
                // kiosk sent.
                var newOrderRequestDish = GenerateDishProduct(basketContent, orderItem, usedId, usedGroupId, ProductsType.Dish, dishesBehavior.TryGetValue(orderItem.Id, out var flags) ? flags : new List<DishBehaviorFlag>(), 1, null, true);
                // Only the amount is queued in the session here; size and modifiers are compared
                // next.
                if (newOrderRequestDish.Amount != kioskDish.Amount) {
                    session.ChangeOrderCookingItemAmount(kioskDish.Amount, orderItem as IOrderCookingItem, order);
                }


                CheckOrderDishSizeAndModifiers(session, orderItem, newOrderRequestDish, kioskDish, order);
            } catch (Exception e) {
                PluginContext.Log.Warn($"Check dish item [{kioskDish.IikoOrderItemId}] error\n {e}");
            }
        }

        private List<NewOrderRequestPackageGroup> GetPackage(BasketContent basketContent, IOrderCombo combo,
            IReadOnlyList<IOrderRootItem> orderRootItems, NewOrderRequestPackage kioskCombo, HashSet<Guid> usedId,
            List<Guid> usedGroupId)
        {
            // The packages of this basket model carry no main course (Meta), so every group of the combo is listed.
            List<NewOrderRequestPackageGroup> packageGroups = combo.OrderRootItemsByGroups
                    .Select(g => new NewOrderRequestPackageGroup { Id = g.Key, Dish =
                        GenerateDishProduct(basketContent,
                            orderRootItems.FirstOrDefault(prod => !usedId.Contains(prod.Id) && combo.OrderRootItemsByGroups.Any(a => a.Value == prod.Id)),
                            usedId, usedGroupId, ProductsType.Combo, new List<DishBehaviorFlag>(), amount: (int)combo.Amount, kioskCombo: kioskCombo) })
                    .ToList();

            // After the groups are built, every item of the combo, and the combo's own id, is
            // marked as used, so the dish list built later leaves them out.
            foreach (var groupItem in combo.OrderRootItemsByGroups)
            {   
                usedId.Add(groupItem.Value);
            }

            usedId.Add(combo.Id);
            // usedGroupId is cleared after each combo, so it only tracks groups within a single
            // package.
            usedGroupId.Clear();
            return packageGroups;
        }

        /// <summary>
        /// Read once, when the class is first used. A setting of 0 leaves order numbers as they
        /// are, values below 2 become 2, and any other value is used as it is.
        /// </summary>
        private static readonly uint _maxOrderNumberLength = (uint) (FenvoDexPlugin.GlobalSettings.Get<int>(s => s.MaxOrderNumberLength) == 0U ? 0 : FenvoDexPlugin.GlobalSettings.Get<int>(s => s.MaxOrderNumberLength) < 2 ? 2 : FenvoDexPlugin.GlobalSettings.Get<int>(s => s.MaxOrderNumberLength));

        /// <summary>
        /// The JSON-RPC code for internal error. Any unexpected exception in Finalize is returned
        /// with this code and the exception's message.
        /// </summary>
        private const int InternalErrorCode = -32603;

        /// <summary>
        /// Finalizing Order After Payment
        /// </summary>
        [JsonRpcMethod("finalize")]
        public OrderInfoResponse Finalize(string locatorNum,
            string userSession,
            bool paidOnKiosk)
        {
            IOrder order;
            string orderNumber;
            string externalNumber;
            try
            {
                // The session must be in UserSessionDictionary and hold the order id under the
                // OrderId key; otherwise error -27000 goes back to the kiosk. A missing key or an
                // unparsable id throws instead and is returned as an internal error.
                if (!UserSessionDictionary.TryGetValue(userSession, out var sessionData))
                {
                    throw new JsonRpcException(-27000, "Finalize Exception.", "Failed to get order cache.");
                }

                order = PluginContext.Operations.GetOrderById(Guid.Parse(sessionData[OrderId].ToString()));
                if (order == null)
                {
                    throw new JsonRpcException(-27000, "Finalize Exception.", "Field 'order' is null.");
                }

                // For an order still listed in _processingPaymentOrders the payment checks are
                // skipped, and the log line below calls it still unpaid.
                var orderIsProcessingPayment = _processingPaymentOrders.Contains(order.Id);
                if (!orderIsProcessingPayment)
                {
                    if (paidOnKiosk)
                    {
                        // With paidOnKiosk the payments must add up exactly to the result sum.
                        // Example: a result of 500 with payments of 300 and 150 fails, and the
                        // message shows [500 != 450].
                        if (order.Payments == null || order.Payments.Count == 0 || order.ResultSum != order.Payments.Sum(x => x.Sum))
                        {
                            throw new JsonRpcException(-27000, "Finalize Exception.", $"The amount of payments is not equal to the amount of the order. [{order.ResultSum} != {order.Payments?.Sum(x => x.Sum)}]");
                        }
                    }

                    // An order missing from KioskOrderCache only produces a warning; finalize goes
                    // on.
                    if (paidOnKiosk && !FenvoDexPlugin.KioskOrderCache.TryGetById(order.Id, out _))
                    {
                        PluginContext.Log.Warn($"The order №{order.Number}({order.Id}) is not in the cache of paid orders, it may have been fully paid for with bonuses");
                    }
                }

                orderNumber = order.Number.ToString();
                // orderId keeps the id from before any rebuild. The OrderChanged calls and
                // AutoDeleteStuckOrdersCache below use this old id.
                var orderId = order.Id;

                // With CreateDeliveryOrderAfterPayment, the order is rebuilt from the entry
                // UpdateUserSessionDataInfo kept for the session. SubmitBasket runs again with the
                // stored basket and params, and the new order replaces the old one for the rest of
                // Finalize.
                if (FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment && FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession, out var userSessionDataInfo))
                {
                    try
                    {
                        PluginContext.Log.Info($"Try recreating order #{order.Number}'{order.Id}'");
                        PluginContext.Log.Info("UserSessionDataInfo = " + JsonConvert.SerializeObject(userSessionDataInfo));
                        // The session data gets a Recreate entry set to true before SubmitBasket
                        // runs again.
                        sessionData.Add(Recreate, true);
                        var response = SubmitBasket(userSessionDataInfo.Basket, userSessionDataInfo.Params, "0", userSession, userSessionDataInfo.IsBasketLocked);
                        order = PluginContext.Operations.GetOrderById(response.OrderInfo.Id);
                        orderNumber = order.Number.ToString();

                        // The session now points at the new order; Remove followed by Add replaces
                        // the entry under the OrderId key.
                        sessionData.Remove(OrderId);
                        sessionData.Add(OrderId, order.Id);

                        if (userSessionDataInfo.PaymentsInfo?.Count > 0)
                        {
                            foreach ((Payment paymentInfo, Dictionary<string, object> transactionData) in userSessionDataInfo.PaymentsInfo.ToArray())
                            {
                                // The stored payments are added again to the rebuilt order through
                                // AddPayment, iterating over a copy of the list.
                                AddPayment(paymentInfo, userSession);
                            }
                        }

                        if (sessionData.Keys.Any(x => x.Contains(HoldAuthKey)))
                        {
                            // Keys that contain HoldAuthKey carry the payment system's name after
                            // that prefix. For example, the key HoldAuthKey + "X" gives "X".
                            var holdPaymentsSystemKeys = new List<string>(sessionData
                                .Where(x => x.Key.Contains(HoldAuthKey))
                                .Select(x => x.Key.Substring(HoldAuthKey.Length)));
                            PluginContext.Log.Info($"[finalize] holdPaymentsSystemKeys: {JsonConvert.SerializeObject(holdPaymentsSystemKeys)}");

                            foreach (var paymentSystemKey in holdPaymentsSystemKeys)
                            {
                                try
                                {
                                    // Each payment system that holds funds is sent the old and new
                                    // order ids along with the session id. The answer replaces any
                                    // earlier one stored under OrderChangedKey plus the system's
                                    // name, and a failing system does not stop the others.
                                    var result = FenvoDexPlugin.ExternalOperationsKioskService.OrderChangedExternal(paymentSystemKey, new Get.Component.KioskExternalOperations.Models.Loyalty.Requests.LoyaltyOrderChangedRequest(orderId, order.Id, Guid.Parse(userSession), paymentSystemKey));
                                    // we need to delete if exist (For when the basket has recreated once again)
                                    if (sessionData.ContainsKey(OrderChangedKey + paymentSystemKey))
                                    {
                                        sessionData.Remove(OrderChangedKey + paymentSystemKey);
                                    }
                                    sessionData.Add(OrderChangedKey + paymentSystemKey, result);
                                }
                                catch (Exception e)
                                {
                                    PluginContext.Log.Error($"ReAdding payment error for {paymentSystemKey}:\n{e}");
                                }
                            }
                        }

                        // The old order id is stored in AutoDeleteStuckOrdersCache with a time one
                        // hour before now.
                        FenvoDexPlugin.AutoDeleteStuckOrdersCache.AddOrUpdate(orderId, DateTime.Now.AddHours(-1));
                    }
                    catch (Exception e)
                    {
                        // A failed rebuild is only logged, and finalize continues with whichever
                        // order the variables hold at that point.
                        PluginContext.Log.Error($"{e}");
                    }
                }

                // When a random external number exists for the order, it replaces the order number
                // given to the kiosk; otherwise externalNumber is empty.
                if (RandomExternalOrderNumbers.TryGetValue(order.Id, out externalNumber))
                {
                    orderNumber = externalNumber;
                }
                else
                {
                    externalNumber = string.Empty;
                }

                PluginContext.Log.Info($"Finalizing {(orderIsProcessingPayment ? "still unpaid" : "")} order #{orderNumber}({externalNumber}) whith id '{order.Id}'");

                // Numbers are padded with zeros or cut to their last digits to reach the set
                // length. Example: with length 4, "7" becomes "0007" and "12345" becomes "2345".
                if (_maxOrderNumberLength > 0 && orderNumber.Length != _maxOrderNumberLength)
                {
                    if (orderNumber.Length < _maxOrderNumberLength)
                    {
                        orderNumber = orderNumber.PadLeft((int)_maxOrderNumberLength, '0');
                    }
                    else
                    {
                        orderNumber = orderNumber.Substring(orderNumber.Length - (int)_maxOrderNumberLength);
                    }
                }

                PluginContext.Log.Info($"Order result sum '{order.ResultSum}', order payments sum '{order.Payments?.Sum(x => x.Sum)}'");
                // The finalized order is taken out of the stuck-order cache.
                FenvoDexPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);

                // The context value is the connection id that WsHandler gave the processor, so
                // this cast works only for calls that arrived over the websocket.
                var id = (Guid)JsonRpcContext.Current().Value;
                var wsClient = WsHandler.ConnectedClientsCache.GetValueOrDefault(id);
                // The client's user session is cleared, so later calls on this connection are no
                // longer tied to the finished order.
                if (!string.IsNullOrEmpty(wsClient?.UserSessionId))
                {
                    PluginContext.Log.Info($"For connection id: {id}, user session: {wsClient.UserSessionId} will be changing to null, because order is finalized");
                    wsClient?.SetUserSessionId(null);
                }

                if (order is IDeliveryOrder deliveryOrder)
                {
                    // For a delivery order, the expected time is adjusted through
                    // TryChangeOrderExpectedDeliverTime.
                    TryChangeOrderExpectedDeliverTime(deliveryOrder);
                }

                if (paidOnKiosk)
                {
                    // EditOrder runs on a separate thread, so the response goes back without
                    // waiting for it, and errors inside it never reach this method.
                    var thread = new Thread(() =>
                    {
                        EditOrder(locatorNum, order, externalNumber);
                    });
                    thread.Start();
                }

                // Plugin print info comes first, followed by the toilet code's info when there is
                // a code.
                var additionalInfo = FenvoDexPlugin.ExternalOperationsKioskService.GetAdditionalPrintInfoExternal(order.Id).Cast<object>().ToList();

                var codeInfo = ToiletService.GetToiletCode();
                if (codeInfo != null)
                {
                    additionalInfo.Add(codeInfo.AdditionalInfo);
                }

                return new OrderInfoResponse(orderNumber,
                    FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.PrintOrderNumber),
                    additionalInfo);
            }
            catch (JsonRpcException)
            {
                // JSON-RPC errors pass through with their own codes. Everything else is logged and
                // becomes InternalErrorCode.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(InternalErrorCode, e.Message, null);
            }
        }

        /// <summary>
        /// Removes the order of an abandoned session unless it carries a kiosk payment or is no
        /// longer New. All the work is synchronous and a completed task is returned. Errors are
        /// logged, never thrown.
        /// </summary>
        public static Task RemoveHungOrder(string userSession)
        {
            try
            {
                // Without the session or its order id, the lookup below uses Guid.Empty and ends
                // with the not-found warning.
                var orderId = Guid.Empty;
                if (UserSessionDictionary.TryGetValue(userSession, out var bag) && bag.TryGetValue(OrderId, out var orderIdStr))
                {
                    orderId = Guid.Parse(orderIdStr.ToString());
                }

                var order = PluginContext.Operations.TryGetOrderById(orderId);

                if (order == null)
                {
                    PluginContext.Log.Warn($"Can't find order by id {orderId} for user session {userSession}");
                    return Task.CompletedTask;
                }

                // An order with a payment of the plugin's DefaultPayment type is kept.
                if (order.Payments.Any(p => p.Type.Id == FenvoDexPlugin.DefaultPayment.Id))
                {
                    PluginContext.Log.Warn($"Order id: {orderId} number: {order.Number} can't be removed, because it contains kiosk payment type: {FenvoDexPlugin.DefaultPayment.Name}");
                    return Task.CompletedTask;
                }

                // Only orders in status New are removed. A delivery order is cancelled with the
                // first cancel cause, and a common order is deleted.
                if (order.Status == OrderStatus.New)
                {
                    if (order is IDeliveryOrder delOrder)
                    {
                        var deliveryCancelCauses = PluginContext.Operations.GetDeliveryCancelCauses();
                        PluginContext.Operations.CancelNewDelivery(delOrder, deliveryCancelCauses.First(), string.Empty, PluginContext.Operations.GetCredentials());
                    }
                    else
                    {
                        DeleteCommonOrder(userSession, order);
                    }

                    PluginContext.Log.Info($"{(order is IDeliveryOrder ? "Delivery" : "Common")} order id: {orderId} number: {order.Number} successfully removed!");
                }
                else
                {
                    PluginContext.Log.Info($"Unable to delete stuck order number: {order.Number} id: {order.Id}, order status is {Enum.GetName(typeof(OrderStatus), order.Status)}");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error in RemoveHungOrder", ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empties the order, then deletes it. Printed items that are not deleted are removed
        /// without write-off, and unprinted items are removed one by one. All of this goes into one
        /// edit session that is submitted before DeleteOrder, after which the session entry is
        /// removed.
        /// </summary>
        private static void DeleteCommonOrder(string userSession, IOrder order)
        {
            var editSession = PluginContext.Operations.CreateEditSession();
            //Sending an order to delete from the kitchen. No money was taken from the client for this order.
            if (order.Items.Count > 0)
            {
                // Reloaded so that the print state of the items is current.
                order = PluginContext.Operations.GetOrderById(order.Id);
                //In the kitchen, we cancel only those positions that have already been printed on the kitchen printer by the cancel cooking cheque method
                var activeOrderItems = order.Items.Where(x => x.PrintTime.HasValue && !x.Deleted).ToList();
                if (activeOrderItems != null && activeOrderItems.Count > 0)
                {
                    var removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                    // DeletePrintedOrderItems is only queued in the edit session here, not applied
                    // yet.
                    editSession.DeletePrintedOrderItems("Kiosk stuck order deleting", WriteoffOptions.WithoutWriteoff(removalType), order, activeOrderItems);
                }

                //Deleting an order entry which is not in the kitchen (in the "added" status).
                foreach (IOrderRootItem orderItem in order.Items.Where(x => !x.PrintTime.HasValue))
                {
                    try
                    {
                        // The order is reloaded for each item. A failure on one item is logged and
                        // the remaining items are still tried.
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        editSession.DeleteOrderItem(order, orderItem);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Warn($"Deleting {orderItem.Id} error for stuck order #{order.Number}\n {e}");
                    }
                }
            }

            // Submitted only when something was queued.
            if (editSession.HasChanges)
            {
                PluginContext.Operations.SubmitChanges(editSession, PluginContext.Operations.GetCredentials());
            }

            // Reloaded after the submit so that DeleteOrder gets the order's current state.
            order = PluginContext.Operations.GetOrderById(order.Id);
            PluginContext.Operations.DeleteOrder(order, PluginContext.Operations.GetCredentials());
            // Once the entry is removed, later lookups for this session find no order.
            UserSessionDictionary.Remove(userSession);
        }

        /// <summary>
        /// Writes the locator number into item comments as FenvoDexPlugin.LocatorAddingType says.
        /// Returns false when the order is gone or the locator is empty. If the order was modified
        /// or in use meanwhile, it calls itself again with logging off.
        /// </summary>
        private bool TryChangeOrderItemComment(string locatorNum, IOrder order, bool needLog = true)
        {
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                    return false;

                if (needLog)
                    PluginContext.Log.Info($"TryChangeOrderItemComment start - order #{order.Number}");

                if (string.IsNullOrEmpty(locatorNum))
                    return false;

                order = PluginContext.Operations.GetOrderById(order.Id);

                // Only cooking items that are not printed yet and whose status is at most Added
                // receive the comment.
                List<IOrderCookingItem> cookingItems = order.Items.Where(i =>
                    i is IOrderCookingItem &&
                    !i.PrintTime.HasValue && i.Status <= OrderItemStatus.Added)
                    .Select(x => x as IOrderCookingItem)
                    .ToList();

                if (cookingItems != null && cookingItems.Any())
                {
                    IEditSession session = PluginContext.Operations.CreateEditSession();

                    // LocatorAddingType values not listed here write no comment.
                    switch (FenvoDexPlugin.LocatorAddingType)
                    {
                        case LocatorAddingType.ToAllItemsComment:
                        case LocatorAddingType.ToExternalNumberAndToAllItemsComment:
                            foreach (var cookingItems1 in cookingItems)
                            {
                                session.ChangeOrderItemComment(Resources.OrderLocatorNum + ": " + locatorNum, order, cookingItems1);
                            }
                            break;
                        case LocatorAddingType.ToFirstItemComment:
                        case LocatorAddingType.ToExternalNumberAndToFirstItemComment:
                            // Prefers the first product item that is not in SSTMenu.MainCourseIds,
                            // falling back to the first cooking item.
                            IOrderCookingItem suitableOrderCookingItem = cookingItems
                                .OfType<IOrderProductItem>()
                                .FirstOrDefault(i => !SSTMenu.MainCourseIds.Contains(i.Product.Id))
                                ?? cookingItems.First();
                            session.ChangeOrderItemComment(Resources.OrderLocatorNum + ": " + locatorNum, order, suitableOrderCookingItem);
                            break;
                    }

                    if (session.HasChanges)
                    {
                        PluginContext.Operations.SubmitChanges(session, PluginContext.Operations.GetCredentials());
                    }
                }

                if (needLog)
                    PluginContext.Log.Info("TryChangeOrderItemComment finished");

                return true;
            }
            catch (EntityModifiedException ex)
            {
                // Retried with needLog false, so the retry writes no start or finish lines.
                return TryChangeOrderItemComment(locatorNum, order, false);
            }
            catch (EntityAlreadyInUseException ex)
            {
                return TryChangeOrderItemComment(locatorNum, order, false);
            }
            catch (Exception ex)
            {
                // Any other error is logged and passed to AddErrorMessage with the order number,
                // and the method returns false.
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {ex.Message}", "FenvoDex");
                return false;
            }
        }

        /// <summary>
        /// Resolves the inside and takeaway order types from the configuration. Returns false when
        /// the front has no order types or neither configured id matches; one of the two may still
        /// be null on true.
        /// </summary>
        private bool TryGetOrderTypes(SSTConfig configuration, out KioskOrderTypes availableOrderTypes)
        {
            var orderTypes = PluginContext.Operations.GetOrderTypes();
            availableOrderTypes = new KioskOrderTypes();

            if (!orderTypes.Any()) return false;

            if (configuration.OrderTypeId.HasValue)
            {
                availableOrderTypes.insideOrderType = orderTypes.FirstOrDefault(t => t.Id == configuration.OrderTypeId.Value);
            }

            if (configuration.TakeawayOrderTypeId.HasValue)
            {
                availableOrderTypes.takeawayOrderType = orderTypes.FirstOrDefault(t => t.Id == configuration.TakeawayOrderTypeId.Value);
            }

            if (availableOrderTypes.insideOrderType == null && availableOrderTypes.takeawayOrderType == null)
                return false;

            return true;
        }

        /// <summary>
        /// Adds one modifier to a compound item. A modifier found in the common groups goes on the
        /// compound item, one found in the splittable groups goes on the primary component, and
        /// anything else only produces a log line. The price comes from GetModifierPrice with the
        /// given size.
        /// </summary>
        private void FillOrderItemsGroupModifier (NewOrderRequestGroupModifier modifier, IProduct product,
            IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
            IOrderStub orderStub,
            IOrderCompoundItemStub cookingItemCompound, Guid? sizeId)
        {
             var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            var commonModifiers = product.GetGroupModifiers(FenvoDexPlugin.PriceCategory).ToList();
            var splitModifiers = new List<IGroupModifier>();
            var price = modifierProduct != null ? GetModifierPrice(modifierProduct, sizeId) : null;

            // For a templated product the template's common and splittable groups are added.
            // Without a template splitModifiers stays empty, so only common groups can match.
            if (product.Template != null)
            {
                var commonTemplateModifiers =
                    PluginContext.Operations.GetCommonGroupModifiers(product.Template, FenvoDexPlugin.PriceCategory);
                commonModifiers.AddRange(commonTemplateModifiers);
                var splitTemplateModifiers =
                    PluginContext.Operations.GetSplittableGroupModifiers(product.Template, FenvoDexPlugin.PriceCategory);
                splitModifiers.AddRange(splitTemplateModifiers);
            }

            if (product != null && primaryComponent != null && modifierProduct != null &&
                commonModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");
                session.AddOrderModifierItem(modifier.Amount, modifierProduct,
                    modifierProduct.TryGetParent(), orderStub, cookingItemCompound, null, price);
            }
            else if (product != null && primaryComponent != null && modifierProduct != null &&
                     splitModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");
                session.AddOrderModifierItem(modifier.Amount, modifierProduct,
                    modifierProduct.TryGetParent(), orderStub, primaryComponent, null, price);
            }
            else
            {
                PluginContext.Log.Info(
                    $"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
            }
        }

        /// <summary>
        /// Writes a gtin list to the order's external data under a fixed key, for every product
        /// item whose product appears in MarkedProducts. Nothing is written when
        /// UseExternalMarkingPlugin is off, and any error is only logged.
        /// </summary>
        private void AddMarkingCodesExternalData (IOrder order)
        {
            try
            {
                if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.UseExternalMarkingPlugin))
                {
                    PluginContext.Log.Info($"Marking plugin is disabled, external data will not be added to order id: {order.Id} number: {order.Number}");
                    return;
                }

                // Product ids in MarkedProducts are strings; those that do not parse as a Guid
                // never match an item.
                var markedItems = order.Items.OfType<IOrderProductItem>().Where(i =>
                    FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.Any(p =>
                        Guid.TryParse(p.ProductId, out var productId) && productId.Equals(i.Product.Id))).ToList();
                PluginContext.Log.Info($"Marked product from order {order.Id} count {markedItems.Count}");
                var gtins = new List<Item>();
                foreach (var markedOrderProductItem in markedItems)
                {
                    var externalFiscalData = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.FirstOrDefault(p =>
                        Guid.TryParse(p.ProductId, out var productId) && productId.Equals(markedOrderProductItem.Product.Id));
                    PluginContext.Log.Info($"Added new Item with product id: {markedOrderProductItem.Product.Id} gtin {externalFiscalData.FicscalTags.Gtin.Value}");
                    gtins.Add(new Item(markedOrderProductItem.Product.Id.ToString(), externalFiscalData.FicscalTags.Gtin.Value));
                }

                var items = new ExternalDataGtins(gtins);
                PluginContext.Log.Info($"Added external data to order:");
                PluginContext.Log.Info(JsonConvert.SerializeObject(items));
                // Written even when no item is marked, in which case the Items list is empty.
                PluginContext.Operations.AddOrderExternalData("CommonMarkAlcoholMarkingPlugin", JsonConvert.SerializeObject(items), false, order, PluginContext.Operations.GetCredentials());
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Exception in AddMarkingCodesExternalData: {e}");
            }
        }

        /// <summary>
        /// No JsonProperty attributes are set, so Json.NET writes the member names as declared:
        /// {"Items":[{"ProductId":…,"Gtin":…}]}.
        /// </summary>
        private class ExternalDataGtins
        {
            public ExternalDataGtins(List<Item> type)
            {
                Items = type;
            }
            
            public List<Item> Items { get; set; }
        }
        private class Item
        {
            public Item(string productId, string gtin)
            {
                ProductId = productId;
                Gtin = gtin;
            }
            
            public string ProductId { get; set; }
            public string Gtin { get; set; }
        }

        /// <summary>
        /// A payment as the kiosk sends it, with Amount as a whole number.
        /// </summary>
        public class Payment
        {
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("amount")]
            public int Amount { get; set; }
            [JsonProperty("transactionData")]
            public Dictionary<string, object> TransactionData { get; set; }
        }

        /// <summary>
        /// Holds the stubs created by TryCreateKioskOrder. For a delivery, orderStub and
        /// deliveryOrderStub point at the same stub.
        /// </summary>
        internal class KioskStubOrder
        {
            internal INewOrderStub orderStub { get; set; }
            internal INewDeliveryOrderStub deliveryOrderStub { get; set; }
            internal INewOrderGuestItemStub orderGuestItemStub { get; set; }
        }

        /// <summary>
        /// The inside and takeaway tables filled by TryGetTables; either one may be null.
        /// </summary>
        internal class KioskTables
        {
            internal ITable insideTable { get; set; }
            internal ITable takeawayTable { get; set; }
        }

        internal class KioskOrderTypes
        {
            internal IOrderType insideOrderType { get; set; }
            internal IOrderType takeawayOrderType { get; set; }
        }

        /// <summary>
        /// Adds the client with the given id to the order unless it is already there. Guid.Empty, a
        /// missing order or an unknown client give false. EntityAlreadyInUseException leads to
        /// another call with logging off.
        /// </summary>
        private bool TryAddClientToOrder(Guid id, IOrder order, out IClient client, bool needLog = true)
        {
            client = null;
            if (id.Equals(Guid.Empty))
            {
                return false;
            }

            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                if (order == null)
                    return false;

                if (needLog)
                    PluginContext.Log.Info($"TryAddClientToOrder start - order #{order.Number}");

                // A client already on the order counts as success, with client left null.
                if (order.CustomerIds.Contains(id))
                {
                    PluginContext.Log.Info($"Client contains in order #{order.Number}");
                    return true;
                }

                client = PluginContext.Operations.TryGetClientById(id);
                if (client == null)
                    return false;

                PluginContext.Operations.AddClientToOrder(order, client,
                    PluginContext.Operations.GetCredentials());

                if (needLog)
                    PluginContext.Log.Info("TryAddClientToOrder finished");
            }
            catch (EntityAlreadyInUseException ex)
            {
                return TryAddClientToOrder(id, order, out client, false);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {ex.Message}", "FenvoDex");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the order stub in the session according to the order type's service type: Common
        /// on the given table, DeliveryByClient with a client and a phone, and any other type is
        /// refused. Failures set errorMessage and return false; nothing is submitted here.
        /// </summary>
        private bool TryCreateKioskOrder(
            IEditSession session,
            ITable availableTable,
            IOrderType orderType,
            Guid customerId,
            out KioskStubOrder kioskOrderData,
            out string errorMessage
        )
        {
            kioskOrderData = new KioskStubOrder();
            errorMessage = string.Empty;

            // Falls back to "FenvoDex" when no origin name is configured.
            var orderOriginName = string.IsNullOrWhiteSpace(FenvoDexPlugin.GeneralSettings?.OrderOriginName) ? "FenvoDex" : FenvoDexPlugin.GeneralSettings.OrderOriginName;
            
            try
            {
                switch (orderType.OrderServiceType)
                {
                    case OrderServiceTypes.Common:
                        // A common order is created on the given table with one guest, the order
                        // type, the origin name, and the kiosk marker in external data.
                        kioskOrderData.orderStub = session.CreateOrder(availableTable);
                        kioskOrderData.orderGuestItemStub = session.AddOrderGuest("FenvoDex", kioskOrderData.orderStub);
                        session.SetOrderType(orderType, kioskOrderData.orderStub);
                        session.ChangeOrderOriginName(orderOriginName, kioskOrderData.orderStub);
                        session.AddOrderExternalData(OrderFromKioskKeyName, OrderFromKioskValueName, false, kioskOrderData.orderStub);
                        return true;

                    case OrderServiceTypes.DeliveryByClient:
                        string phone = FenvoDexPlugin.DefaultUserPhone;
                        // If no client exists under the plugin's AssemblyId, one is created in the
                        // session with the default phone.
                        if (!TryGetClientById(FenvoDexPlugin.AssemblyId, out var client))
                        {
                            var phones = new List<Resto.Front.Api.Data.Brd.PhoneDto>() { new Resto.Front.Api.Data.Brd.PhoneDto() { IsMain = true, PhoneValue = phone } };
                            client = session.CreateClient(FenvoDexPlugin.AssemblyId, "FenvoDex Client", phones, null, DateTime.Now);
                        }

                        PluginContext.Log.Info("Creating delivery order");

                        // With a customer id, that customer becomes the order's client and its
                        // first phone is used when it has one. If no client has that id, client
                        // becomes null.
                        if (customerId != Guid.Empty)
                        {
                            var customerClient = PluginContext.Operations.TryGetClientById(customerId);
                            if (customerClient != null && customerClient.Phones != null && customerClient.Phones.Count > 0)
                                phone = customerClient.Phones[0].Value;

                            client = customerClient;
                        }

                        // The expected time is now plus ExpectedPickupTime when that is set.
                        // Otherwise it is now plus the self-service minutes, with
                        // DelayedPickupTime added only when the order is not rebuilt after
                        // payment. Example: 15 self-service minutes and a 10-minute delay give now
                        // + 25 minutes.
                        var expectedDeliveryTime = FenvoDexPlugin.GlobalSettings.Get(s => s.ExpectedPickupTime) != TimeSpan.Zero
                            ? DateTime.Now.Add(FenvoDexPlugin.GlobalSettings.Get(s => s.ExpectedPickupTime))
                            : !FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment
                                ? DateTime.Now
                                    .AddMinutes(_selfServiceDurationPerMinutes)
                                    .Add(FenvoDexPlugin.GlobalSettings.Get(s => s.DelayedPickupTime))
                                : DateTime.Now.AddMinutes(_selfServiceDurationPerMinutes);

                        kioskOrderData.deliveryOrderStub = session.CreateDeliveryOrder(
                            null,
                            DateTime.Now,
                            phone,
                            null,
                            expectedDeliveryTime,
                            orderType,
                            client
                            );

                        // The delivery stub also serves as the plain order stub, so code after
                        // this needs only orderStub.
                        kioskOrderData.orderStub = kioskOrderData.deliveryOrderStub;
                        kioskOrderData.orderGuestItemStub = session.AddOrderGuest("FenvoDex", kioskOrderData.orderStub);

                        // The marketing source is set only when one is configured, is not empty,
                        // and is found.
                        if (FenvoDexPlugin.GeneralSettings.MarketingSourceId != null)
                        {
                            if (!FenvoDexPlugin.GeneralSettings.MarketingSourceId.Equals(Guid.Empty))
                            {
                                if (TryGetMarketingSourceById(FenvoDexPlugin.GeneralSettings.MarketingSourceId.Value, out var marketingSource))
                                {
                                    session.ChangeDeliveryMarketingSource(kioskOrderData.deliveryOrderStub, marketingSource);
                                }
                            }
                        }

                        session.ChangeOrderOriginName(orderOriginName, kioskOrderData.deliveryOrderStub);
                        session.AddOrderExternalData(OrderFromKioskKeyName, OrderFromKioskValueName, false, kioskOrderData.deliveryOrderStub);
                        return true;

                    // Delivery and all other service types are refused with the same message.
                    case OrderServiceTypes.Delivery:
                        throw new Exception("The order type for the kiosk must be 'Common' or 'DeliveryByClient'");
                    default:
                        throw new Exception("The order type for the kiosk must be 'Common' or 'DeliveryByClient'");
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                PluginContext.Log.Error(ex.Message, ex);
                return false;
            }
        }

        private bool TryGetClientById(Guid id, out IClientStub clientStub)
        {
            clientStub = PluginContext.Operations.TryGetClientById(id);
            if (clientStub == null) return false;
            return true;
        }

        /// <summary>
        /// Gets avialble tables for takeaway and in-place orders
        /// </summary>
        /// <param name="availableTables">Avialble tables</param>
        /// <param name="configuration">Сonfiguration file</param>
        /// <returns>True, if avialable tables found, and false otherwise.</returns>
        bool TryGetTables(SSTConfig configuration, out KioskTables availableTables)
        {
            // Same pattern as TryGetOrderTypes, applied to the visible tables.
            var tables = Resto.Front.Api.PluginContext.Operations.GetVisibleTables();
            availableTables = new();
            if (!tables.Any())
            {
                return false;
            }

            if (configuration.DefaultTableId.HasValue)
                availableTables.insideTable = tables.FirstOrDefault(t => t.Id == configuration.DefaultTableId.Value);

            if (configuration.TakeawayTableId.HasValue)
                availableTables.takeawayTable = tables.FirstOrDefault(t => t.Id == configuration.TakeawayTableId.Value);

            if (availableTables.insideTable == null && availableTables.takeawayTable == null)
                return false;

            return true;
        }
        /// <summary>
        /// Retrieves a marketing campaign identify by specified identify
        /// </summary>
        /// <param name="id">Campaigm identify</param>
        /// <param name="marketingCampaign">Search marketing campaign. <b>null</b> if marketing campaign was not found</param>
        bool TryGetMarketingSourceById(Guid id, out Resto.Front.Api.Data.Brd.IMarketingSource marketingCampaign)
        {
            marketingCampaign = PluginContext.Operations.TryGetMarketingSourceById(id);
            if (marketingCampaign == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a package item
        /// </summary>
        /// <remarks>The basket's package carries the id of the menu's package; its metadata and combo type are the menu package's.</remarks>
        private CreatedOrderItemInfo CreateOrderItemPackage(NewOrderRequestPackage package,
            IEditSession session,
            IOrderStub order,
            IOrderGuestItemStub orderGuestItem)
        {
            // find package from menu data
            var packageItem = MenuLoader.LanviLorMenu.Products.First(p => p.Id == package.Id);
            // The cached menu's package supplies Meta and CreatedComboType, and the LanviLor
            // menu's product supplies the name. First throws when the package id is missing from
            // the LanviLor menu.
            var menuPackage = MenuLoader.CachedMenu?.DishPackages?.FirstOrDefault(p => p.Id == package.Id);

            // A package needs at least one group, metadata, and the same dish amount in every
            // group; each failed check returns -32602.
            if (package.Groups.Count == 0)
            {
                throw new JsonRpcException(
                    -32602, // Invalid params.
                    "Empty package",
                    $"No groups were provided for package {package.Id}.");
            }

            if (menuPackage?.Meta == null)
            {
                throw new JsonRpcException(
                    -32602, // Invalid params.
                    "Empty metadata",
                    $"No metadata was provided for package {package.Id}.");
            }

            // Example: groups with amounts 1, 1 and 2 are refused; 1, 1 and 1 pass.
            var firstItemAmount = package.Groups.First().Dish.Amount;
            if (!package.Groups.ToList().TrueForAll(i => i.Dish.Amount.Equals(firstItemAmount)))
            {
                throw new JsonRpcException(
                    -32602, // Invalid params.
                    "Different packaged items amount",
                    $"Different amount were procided for package {package.Id} groups.");
            }

            PluginContext.Log.Info($"Adding package: {packageItem.Name} of amount {firstItemAmount}.");

            // iiko's comboItems value
            Dictionary<Guid, IOrderCookingItemStub> comboItems = new();

            // comboItems must contain trigger single item, so add it
            CreateComboPackageWithTriggerItem(package, menuPackage, session, order, orderGuestItem, comboItems);

            // adding product group items
            foreach (var groupItem in package.Groups)
            {
                // Each group dish is added with the package's amount, not with the dish's own
                // amount, and is keyed in comboItems by its group id.
                var groupItemDish = PluginContext.Operations.TryGetProductById(groupItem.Dish.ProductId)!;
                PluginContext.Log.Info($"- Adding package group item: {groupItemDish.Name}({groupItem.Dish.ProductId}) of amount {groupItem.Dish.Amount}.");

                // The size is looked up by id only when the dish has one.
                var groupSize = groupItem.Dish.Size.HasValue
                    ? PluginContext.Operations.TryGetProductSizeById(groupItem.Dish.Size.Value)
                    : null;

                // adding order cooking item (dish/compound)
                if (groupItemDish.Template == null)
                {
                    // product
                    var productItem = session.AddOrderProductItem(package.Amount, groupItemDish, order, orderGuestItem, groupSize);

                    // then modifiers ...
                    FillOrderItemModifiers(groupItem.Dish, session, order, productItem, groupItem.Dish.Size);

                    // ..., then add product item to comboItems
                    comboItems.Add(groupItem.Id, productItem);
                }
                else
                {
                    // compound
                    var compoundItem = session.AddOrderCompoundItem(groupItemDish, order, orderGuestItem, groupSize);
                    // A compound dish gets a primary component, and its amount is set in a
                    // separate step; its modifiers go through the overload that takes the product
                    // and the component.
                    var component = session.AddPrimaryComponent(groupItemDish, order, compoundItem);
                    session.ChangeOrderCookingItemAmount((decimal)package.Amount, compoundItem, order);
                    PluginContext.Log.Info($"And it is compound: {groupItemDish.Template.Name}");

                    // then modifiers ...
                    FillOrderItemModifiers(groupItem.Dish, groupItemDish, session, component, order, compoundItem, groupItem.Dish.Size);

                    // ..., then add product item to comboItems
                    comboItems.Add(groupItem.Id, compoundItem);
                }
            }

            // The action id comes from the Meta key sourceActionId when present; a value that does
            // not parse becomes Guid.Empty. Without the key, a new random id is used.
            var actionId = Guid.NewGuid();
            if (menuPackage.Meta.ContainsKey("sourceActionId"))
                Guid.TryParse(menuPackage.Meta["sourceActionId"], out actionId);

            // drop price
            var priceValue = decimal.One;
            // The price comes from the Meta key price and defaults to 1 when the key is missing; a
            // value that does not parse becomes 0.
            if (menuPackage.Meta.ContainsKey("price"))
                decimal.TryParse(menuPackage.Meta["price"], out priceValue);

            // The combo is added with the package's id, name, amount and price, linking all
            // collected items by their group ids.
            var combo = session.AddOrderCombo(package.Id, packageItem.Name, package.Amount, priceValue, actionId, Guid.Parse("fe470000-906b-0025-390a-08d858922996"), comboItems, order, orderGuestItem);
            return new CreatedOrderItemInfo(combo, package.KioskItemId);
        }

        /// <summary>
        /// Creates combo package from package request with its trigger item.
        /// </summary>
        /// <remarks>In combo, with trigger item added manually (in menu LanviLor menu trigger item is group item with trigger in its name, but in iiko, for >8.4
        /// it is full featured item to choose from in package menu. So we must manually add it </remarks>
        static void CreateComboPackageWithTriggerItem(
            NewOrderRequestPackage package,
            DishPackage menuPackage,
            IEditSession session,
            IOrderStub order,
            IOrderGuestItemStub orderGuestItem,
            Dictionary<Guid, IOrderCookingItemStub> comboItems)
        {
            // The package's own product is the item added as the trigger.
            var baseItem = PluginContext.Operations.TryGetProductById(package.Id);

            switch (menuPackage.CreatedComboType)
            {
                // BizLogic adds the trigger under the group id from Meta mainCourseId, but only
                // when that key is present and parses.
                case CreatedComboType.BizLogic:
                {
                    if (menuPackage.Meta.ContainsKey("mainCourseId") &&
                        Guid.TryParse(menuPackage.Meta["mainCourseId"], out Guid triggerCourseId))
                    {
                        var triggerItem = session.AddOrderProductItem(package.Amount, baseItem, order, orderGuestItem);
                        comboItems.Add(triggerCourseId, triggerItem);
                    }

                    break;
                }
                // LanviLorLogic adds no trigger item.
                case CreatedComboType.LanviLorLogic:
                    break;
                // LanviLorWithTriggersLogic adds the trigger only when the main course group's
                // name contains "триггер" or "trigger" in any letter case. Guid.Parse throws when
                // mainCourseId is missing or not a Guid.
                case CreatedComboType.LanviLorWithTriggersLogic:
                    // get combo structure from package item
                    var comboStructureFromPackage = MenuLoader.LanviLorMenu.Products.First(p => p.ComboStructure != null && p.Id == package.Id);

                    // get main course combo group if identifier
                    var mainComboCourseGroup = comboStructureFromPackage.ComboStructure.Groups
                        .First(g => g.ComboGroupId.Equals(Guid.Parse(menuPackage.Meta["mainCourseId"])));

                    // Get all combo items
                    var comboItemsFromMenu = MenuLoader.LanviLorMenu.ComboGroups.FirstOrDefault(x => x.Id == mainComboCourseGroup.ComboGroupId);

                    if ((comboItemsFromMenu.Name.ToLower().Contains("триггер") ||
                         comboItemsFromMenu.Name.ToLower().Contains("trigger")) &&
                        menuPackage.Meta.ContainsKey("mainCourseId") &&
                        Guid.TryParse(menuPackage.Meta["mainCourseId"], out Guid mainCourseId))
                    {
                        var orderCookingItemTrigger = session.AddOrderProductItem(package.Amount, baseItem, order, orderGuestItem);
                        comboItems.Add(mainCourseId, orderCookingItemTrigger);
                    }

                    break;
                default:
                    // Any other combo type throws.
                    throw new ArgumentOutOfRangeException(nameof(menuPackage.CreatedComboType));
            }
        }

        /// <summary>
        /// Keeps a copy of the session's basket and order parameters (the recreation of the order and the
        /// order-type check of the next basket read them).
        /// </summary>
        private void UpdateUserSessionDataInfo(string userSession, BasketContent basketContent, OrderParams orderParams)
        {
            // There is one entry per session in FenvoDexPlugin.UserSessionsDataInfos, created on
            // first use.
            if (!FenvoDexPlugin.UserSessionsDataInfos.TryGetValue(userSession,
                out UserSessionDataInfo dataInfo))
            {
                dataInfo = new UserSessionDataInfo {SessionId = userSession};

                FenvoDexPlugin.UserSessionsDataInfos.Add(userSession, dataInfo);
            }

            // The basket and params are overwritten on every call, so the entry always holds the
            // latest submit.
            dataInfo.Basket = basketContent.GetCopy();
            dataInfo.Params = orderParams;

            PluginContext.Log.Info(
                $"UserSessionDataInfo [SubmitBasket] = {JsonConvert.SerializeObject(dataInfo)}");
        }

        // Table in which represents ProductType and type number pairs
        private enum ProductsType
        {
            /// <summary>
            /// Passed to GenerateDishProduct to tell a plain dish from a dish inside a combo group.
            /// </summary>
            Dish = 0,
            Combo = 1
        }
    }
}

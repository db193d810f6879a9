using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.DTOs.ExternalOperations.DTOs;
using Get.KioskData.DTOs.ExternalOperations.Interfaces;
using Get.KioskData.Menu;
using Get.KioskData.RmsDTOs.Config;
using Get.KioskData.RmsDTOs.Menu;
using Get.KioskData.Websocket.Messages.Menu;
using ObriRel.Front.Kiosk.Config;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.MainWindow;
using ObriRel.Front.Kiosk.Printing;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using RestApi.Dto.Authentication;
using RestApi.Utils.ContractResolvers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.DynamicSchema;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.Transport.Services {
    public partial class OrderService : JsonRpcService, IOrderService {
        private const string BasketContent = "basketContent";

        /// <summary>
        /// Adds one dish to an existing order in its own edit session and returns the new item's
        /// id. It returns Guid.Empty when nothing is added.
        /// </summary>
        private Guid AddAutoAddingDish(Guid orderId, IProduct product, Guid? sizeId, decimal amount, AutoAddingDishTypes type) {
            var order = PluginContext.Operations.GetOrderById(orderId);
            var session = PluginContext.Operations.CreateEditSession();

            var topItemId = Guid.Empty;

            // The size stays null unless the product's scale has more than one size. Then it is
            // the size matching sizeId, or the first size when none matches.
            IProductSize size = null;
            if (product.Scale != null) {
                var sizes = PluginContext.Operations.GetProductScaleSizes(product.Scale);
                if (sizes != null && sizes.Count > 1) {
                    try {
                        // First throws when no size has this id, including when sizeId is null, so
                        // the catch falls back to the first size.
                        size = sizes.First(x => x.Id == sizeId);
                    } catch (Exception) {
                        size = sizes[0];
                    }
                }
            }

            // Only dishes without a template are added. A product with a template is logged and
            // skipped, and the method returns Guid.Empty.
            if (product.Template == null) {
                // The dish always goes to the first guest of the order.
                var itemToAdd =
                    session.AddOrderProductItem(amount, product, order, order.Guests.First(), size,
                        OrderItemCourse.NOT_SET, 0m);
                // Changes are committed right away, so the id of the new item can be read from the
                // result of SubmitChanges.
                topItemId = PluginContext.Operations.SubmitChanges(session, PluginContext.Operations.GetCredentials()).Get(itemToAdd).Id;
                PluginContext.Log.Info($"Added autoAddingDish [{type}]: {product.Name}('{product.Id}') of count {amount}");
            } else {
                PluginContext.Log.Warn($"Unsupported type of autoAddingDish [{type}]: {product.Name}('{product.Id}') of count {amount} - tamlate is not null");
            }

            return topItemId;
        }

        /// <summary>
        /// Rebuilds the basket sent back to the kiosk. Combos come first so that the items they
        /// claim land in usedId before dishes are picked.
        /// </summary>
        private void GenerateResponseBasketContent(IOrder onlineBasket, BasketContent basketContent, List<Guid> readonlyItemsIds,
                                                   BasketContent responseSubmitBasketContent, HashSet<Guid> usedId, List<Guid> usedGroupId, List<Guid> itemsIdsToRemove) {
            var combos = onlineBasket.Combos.Select(c => new NewOrderBasketCombo(c.Id, c.SourceActionId, c.ProgramId, c.Name, c.Amount, c.Price, c.GuestId, c.OrderRootItemsByGroups)).ToList();
            responseSubmitBasketContent.DishPackages = new List<NewOrderRequestPackage>();
            var nextComboPackages = new Dictionary<Guid, List<Guid>>();
            foreach (var newOrderRequestPackage in basketContent.DishPackages) {
                // Each package's meta must hold a parseable "mainCourseId", or Guid.Parse throws.
                var ids = new List<Guid> {Guid.Parse(newOrderRequestPackage.Meta["mainCourseId"])};
                ids.AddRange(newOrderRequestPackage.Groups.Select(s => s.Id));
                // Add throws if two packages share an Id.
                nextComboPackages.Add(newOrderRequestPackage.Id, ids);
            }

            foreach (var orderBasketCombo in combos) {
                // A combo is matched by the kiosk package id or by its remote item id. First
                // throws when no package matches.
                var comboPackage = basketContent.DishPackages.First(f => f.Id == orderBasketCombo.ItemId || (f.RemoteItemId == orderBasketCombo.ItemId));
                var comboPackageId = comboPackage.BaseItemId;
                var packageGroups = GetPackage(basketContent, orderBasketCombo, onlineBasket.Items, comboPackage, usedId, usedGroupId);
                var comboPackageMeta = comboPackage.Meta;
                var comboPackageAmount = comboPackage.Amount;

                responseSubmitBasketContent.DishPackages.Add(new NewOrderRequestPackage(orderBasketCombo.ItemId, comboPackage.Id, comboPackageId, packageGroups,
                    comboPackageMeta, comboPackageAmount, readonlyItemsIds.Contains(orderBasketCombo.ItemId)) { });
            }

            // Items are listed as plain dishes only if they are not deleted and not already
            // claimed by a combo.
            responseSubmitBasketContent.Dishes = onlineBasket.Items.Where(p => p.Deleted == false && usedId.Contains(p.Id) == false)
                                                     .Select(s => ProductToTypeConverter(basketContent, s, usedId, usedGroupId, readonlyItemsIds.Contains(s.Id), ProductsType.Dish, 1, null, false))
                                                     .ToList();

            foreach (var id in itemsIdsToRemove) {
                // This removes every listed id in one call, so later passes of the loop find
                // nothing more to delete.
                var deletedCount = responseSubmitBasketContent.Dishes.RemoveAll(x => x.RemoteItemId.HasValue && itemsIdsToRemove.Contains(x.RemoteItemId.Value));
                if (deletedCount > 0) {
                    PluginContext.Log.Info($"Deleted items count from {nameof(GenerateResponseBasketContent)} is {deletedCount}");
                }
            }
        }

        /// <summary>
        /// Brings one order item in line with the kiosk's dish, first the amount, then the size and
        /// modifiers. Any failure is logged and that dish is skipped.
        /// </summary>
        private void CheckOrdersDish(BasketContent basketContent, IEditSession session, NewOrderRequestDish kioskDish, IOrder order, HashSet<Guid> usedId, 
                                     List<Guid> usedGroupId) {
           
            try {
                // First throws when the order has no item with this remote id, and the catch logs
                // it.
                var orderItem = order.Items.First(x => x.Id == kioskDish.RemoteItemId);
                if (orderItem.Deleted) return;
                var newOrderRequestDish = ProductToTypeConverter(basketContent, orderItem, usedId, usedGroupId, false, ProductsType.Dish, 1, null, true);
                if (newOrderRequestDish.Amount != kioskDish.Amount) {
                    // The amount is changed only when it differs, so no edit is queued for dishes
                    // that already match.
                    session.ChangeOrderCookingItemAmount(kioskDish.Amount, orderItem as IOrderCookingItemStub, order);
                }


                CheckOrderDishSizeAndModifiers(session, orderItem, newOrderRequestDish, kioskDish, order);
            } catch (Exception e) {
                PluginContext.Log.Warn($"Check dish item [{kioskDish.RemoteItemId}] error\n {e}");
            }
        }
    }
}

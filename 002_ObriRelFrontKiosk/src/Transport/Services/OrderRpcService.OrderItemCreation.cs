/*
 * Adds one kiosk dish to an order inside an edit session, choosing its price, size, amount,
 * marking code and modifiers. CreateOrderItem looks up the product in the platform and in the hub
 * menu, works out a price unless TrustPricesFromIiko is set, and then takes one of two paths. A
 * product with no Template becomes a plain product item; one with a Template becomes a compound
 * item with a primary component. Each path calls its own FillOrderItemModifiers overload, which
 * sends every group modifier to a simple or group handler chosen by IsSimpleModifierGroup.
 * Modifier prices come from GetModifierPrice, which falls back to TryGetDefaultModifierPrice when
 * the dish size has no hub price.
 */
using AustinHarris.JsonRpc;
using Get.KioskData;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Models;
using ObriRel.Front.Kiosk.Transport.Models.SubmitBasket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// Throws a plain Exception when the platform does not know the product, before the session
        /// is touched. A non-null predefinedPrice from the caller wins over any menu price. The
        /// result pairs the created root item with the request's KioskItemId.
        /// </summary>
        private CreatedOrderItemInfo CreateOrderItem(
            NewOrderRequestDish item,
            IEditSession session,
            IOrderStub order,
            IOrderGuestItemStub orderGuestItem,
            decimal? predefinedPrice = null)
        {
            // Get the product by the id
            var product = PluginContext.Operations.TryGetProductById(item.ProductId) ?? throw new System.Exception($"Product with ID {item.ProductId} not found.");

            // Find the product in hub menu for more data
            var productStructure = Front.Kiosk.Services.MenuLoader.LanviLorMenu.Products
                .FirstOrDefault(x => x.Id == item.ProductId);

            // Find the product in hub additional menu if standard menu returned null and not all products are used
            if (productStructure == null
                && FenvoDexPlugin.GlobalSettings.Get(s => s.UseAllProducts) == false)
            {
                // The additional menu is searched only when UseAllProducts is false; because of
                // the null-conditionals, a missing menu or product list leaves productStructure
                // null rather than throwing.
                productStructure = ObriRel.Front.Kiosk.Services.MenuLoader.LanviLorAdditionalMenu?.Products?
                    .FirstOrDefault(x => x.Id == item.ProductId);
            }

            // Get item size
            var size = item.Size.HasValue
                ? PluginContext.Operations.TryGetProductSizeById(item.Size.Value)
                : null;

            // Marked products store the id as a string, so an entry whose ProductId does not parse
            // as a Guid never matches; a null MarkedProducts list gives null.
            var markedProductInfo = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts
                ?.FirstOrDefault(p => System.Guid.TryParse(p.ProductId, out var productId) && productId.Equals(product.Id));
                
            
            // Check if product is draft beer 
            if (markedProductInfo?.DraftBeerSourceType == DraftBeerSourceType.DraftBeerScanner
                && size is not null)
            {
                // For draft beer from the scanner, the requested count is overwritten by the
                // volume parsed from the size name, so that volume becomes the item amount and
                // appears in the log line below.
                item.Amount = decimal.One * Front.Kiosk.Services.ExternalDataOperationService.ExternalDataMarkingOperationsService.ParseVolumeFromSizeName(size.Name);
            }

            // The draft-beer prefix is written only when the marked product has a source type;
            // otherwise the log shows just the name, size and amount.
            PluginContext.Log.Info($"Adding {(markedProductInfo?.DraftBeerSourceType != null ? $"is draft beer, from source: {Enum.GetName(typeof(DraftBeerSourceType), markedProductInfo.DraftBeerSourceType) ?? string.Empty} " : string.Empty)} '{product.Name}'[{size?.Name}] of count {item.Amount}");

            // Stays null unless the product was found in a hub menu and the request carried a
            // size.
            SizeLanviLor matchingSize = null;
            if (productStructure != null && size != null)
            {
                // If size available, find it in hub response
                matchingSize = productStructure?.ProductStructure.Sizes.FirstOrDefault(x => x.SizeId == size.Id);
            }
            
            // Get the price if not trusting prices from iiko
            if (FenvoDexPlugin.GlobalSettings.Get(s => s.TrustPricesFromIiko) == false)
            {
                // Price order: the caller's predefinedPrice, then the hub price of the matching
                // size, then the hub product price. For example, a size priced 150 on a product
                // priced 120 gives 150, but a size missing from the hub sizes gives 120. With no
                // hub entry the price stays null and is passed on as null.
                if (predefinedPrice == null)
                {
                    predefinedPrice = (matchingSize != null) ? matchingSize.Price : productStructure?.ProductStructure?.Price;
                }
            }

            // Holds whichever root item the chosen path creates, so both paths return the same
            // shape.
            INewOrderRootItemStub createdItem = null;
            if (product.Template == null)
            {
                // The plain path passes amount and price straight to AddOrderProductItem.
                var item1 = session.AddOrderProductItem(item.Amount, product, order, orderGuestItem, size, OrderItemCourse.Unspecified, predefinedPrice);
                // Passes the dish size, not the modifier's own, so modifier prices are looked up
                // for the size the guest chose.
                FillOrderItemModifiers(item, session, order, item1, item.Size);
                
                if (!string.IsNullOrEmpty(item.Barcode))
                {
                    // The barcode is set as the marking code only after the modifiers are added,
                    // on the same product item.
                    session.ChangeOrderItemMarkingCode(item.Barcode, order, item1);
                    PluginContext.Log.Info($"Added marking code {item.Barcode} to product id: {product.Id} name: {product.Name}");
                }
                
                // The plain product item itself is what gets returned.
                createdItem = item1;
            }
            else
            {
                // The compound item is created without an amount; the price goes on the primary
                // component, and the amount is set afterwards on the compound item.
                var cookingItemCompound = session.AddOrderCompoundItem(product, order, orderGuestItem, size, OrderItemCourse.Unspecified);
                var orderCompoundItemComponent = session.AddPrimaryComponent(product, order, cookingItemCompound as IOrderCompoundItemStub, predefinedPrice);
                session.ChangeOrderCookingItemAmount(item.Amount, cookingItemCompound as IOrderCookingItemStub, order);
                // Logged only on the compound path, naming the product's template.
                PluginContext.Log.Info($"And it is compound: {product.Template.Name}");

                // The compound overload decides per modifier whether it belongs to the whole
                // compound item or to the primary component.
                FillOrderItemModifiers(item, product, session, orderCompoundItemComponent as IOrderCompoundItemComponentStub, order, cookingItemCompound as IOrderCompoundItemStub, item.Size);
                createdItem = cookingItemCompound;
            }

            // The returned info keeps the root item, not the primary component, even for a
            // compound dish.
            return new CreatedOrderItemInfo(createdItem, item.KioskItemId);
        }

        /// <summary>
        /// Returns null when TrustPricesFromIiko is set, or when the modifier is not in the hub
        /// menu; that null is handed to AddOrderModifierItem as the price. A modifier without a
        /// scale takes the hub product price; one with a scale is priced per size.
        /// </summary>
        private decimal? GetModifierPrice(IProduct modifier, Guid? sizeId)
        {
            // Starts null, so every branch that finds no price leaves the platform price in play.
            decimal? modifierPrice = null;

            if (FenvoDexPlugin.GlobalSettings.Get(s => s.TrustPricesFromIiko) == false)
            {
                var modifierProduct = Front.Kiosk.Services.MenuLoader.LanviLorMenu.Products?
                    .FirstOrDefault(x => x.Id == modifier.Id);
                if (modifierProduct == null)
                {
                    var errorMsg =
                        $"Modifier with ID \"{modifier.Id}\" not found in LanviLor menu. Will be added with default iiko price";
                    PluginContext.Log.Warn(errorMsg);
                }
                else if (modifier.Scale != null)
                {
                    // The default size is the scale's DefaultSize if set, otherwise the size with
                    // the lowest MenuIndex; with no sizes at all it stays null.
                    var iikoModifierSizes = PluginContext.Operations.GetProductScaleSizes(modifier.Scale);
                    Guid? defaultSizeIdFromIiko = null;
                    if (iikoModifierSizes.Any())
                    {
                        var orderedEnumerable = iikoModifierSizes.OrderBy(x => x.MenuIndex);
                        defaultSizeIdFromIiko = modifier.Scale?.DefaultSize?.Id ?? orderedEnumerable.First().Id;
                    }

                    if (sizeId != null)
                    {
                        // Looks up the dish size among the modifier's hub sizes, skipping entries
                        // flagged IsBug and entries without a SizeId.
                        modifierPrice = modifierProduct.ProductStructure.Sizes.FirstOrDefault(s => s.IsBug == false && s.SizeId != null && s.SizeId.Value.Equals(sizeId.Value))?.Price;
                        if (modifierPrice == null)
                        {
                            PluginContext.Log.Warn($"Can't get price for modifier {modifier.Id} with size {sizeId}!");
                            // A dish size with no hub price falls back to the modifier's default
                            // size, exactly as when no dish size was given.
                            modifierPrice = TryGetDefaultModifierPrice(modifier,
                                defaultSizeIdFromIiko,
                                modifierProduct,
                                iikoModifierSizes);
                        }
                    } else modifierPrice = TryGetDefaultModifierPrice(modifier,
                        defaultSizeIdFromIiko,
                        modifierProduct,
                        iikoModifierSizes);
                }
                else modifierPrice = modifierProduct.ProductStructure.Price;
            }

            return modifierPrice;
        }

        /// <summary>
        /// Tries the hub price of the default size first, then the platform price for that size in
        /// the plugin's price category at the current time. Returns null, with a warning, when no
        /// default size could be found.
        /// </summary>
        private decimal? TryGetDefaultModifierPrice(IProduct modifier,
            Guid? defaultSizeIdFromIiko,
            ProductLanviLor modifierLanviLor,
            IReadOnlyList<IProductSize> iikoModifierSizes)
        {
            decimal? modifierPrice = null;
            if (defaultSizeIdFromIiko != null)
            {
                // A null or empty hub size list skips straight to the platform price.
                if (modifierLanviLor.ProductStructure.Sizes != null && modifierLanviLor.ProductStructure.Sizes.Any())
                {
                    modifierPrice = modifierLanviLor.ProductStructure.Sizes.FirstOrDefault(
                        x => x.SizeId == defaultSizeIdFromIiko)?.Price;
                    
                    // Logged whenever the hub sizes were searched, even if no price was found
                    // there.
                    PluginContext.Log.Warn(
                        $"Set price for modifier {modifier.Id} with size {defaultSizeIdFromIiko}!");
                }
                
                if (modifierPrice == null)
                {
                    // First throws if no listed size has the default id; an id taken from the
                    // ordered list always matches, one taken from DefaultSize is not checked
                    // against the list.
                    modifierPrice = PluginContext.Operations.GetPrice(modifier,
                        iikoModifierSizes.First(x => x.Id == defaultSizeIdFromIiko),
                        FenvoDexPlugin.PriceCategory, DateTime.Now);
                    
                    PluginContext.Log.Warn(
                        $"Modifier \"{modifier.Id}\" size with ID \"{defaultSizeIdFromIiko}\" not found in LanviLor menu. Will be added with default product with iiko size price [{modifierPrice}]");
                }
            }
            else
                PluginContext.Log.Warn(
                    $"Modifier \"{modifier.Id}\" product iiko scale not null, but it is not possible to get the default or first size ID. Will be added with default iiko product price");

            return modifierPrice;
        }

        /// <summary>
        /// Plain product overload: a null GroupModifiers list adds nothing, and each modifier goes
        /// to the handler its group kind selects.
        /// </summary>
        private void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, IOrderStub orderStub,
            IOrderProductItemStub productStub, Guid? sizeId)
        {
            if (item.GroupModifiers == null)
            {
                return;
            }

            foreach (var modifier in item.GroupModifiers)
            {
                if (IsSimpleModifierGroup(modifier.GroupId))
                    FillOrderItemsSimpleModifier(modifier, session, orderStub, productStub, sizeId);
                else
                    FillOrderItemsGroupModifier(modifier, session, orderStub, productStub, sizeId);
            }
        }


        /// <summary>
        /// A modifier product unknown to the platform raises a JsonRpcException with code -27000,
        /// so the RPC caller receives the error; the modifier is then attached directly to the
        /// product item without a group.
        /// </summary>
        private void FillOrderItemsSimpleModifier(NewOrderRequestGroupModifier modifier, IEditSession session,
            IOrderStub orderStub,
            IOrderProductItemStub productStub, Guid? sizeId)
        {
            var product = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (product == null)
            {
                var errorMsg = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(errorMsg);
                throw new JsonRpcException(-27000, errorMsg, null);
            }

            var modifierPrice = GetModifierPrice(product, sizeId);
            session.AddOrderModifierItem(modifier.Amount, product,
                orderStub: orderStub, orderItemStub: productStub, price: modifierPrice);
        }

        /// <summary>
        /// Needs both the modifier product and its group; either one missing raises the same -27000
        /// error, and the group is passed so the modifier is attached under it.
        /// </summary>
        private void FillOrderItemsGroupModifier(NewOrderRequestGroupModifier modifier,
            IEditSession session,
            IOrderStub orderStub,
            IOrderProductItemStub productStub,
            Guid? sizeId)
        {
            var product = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (product == null)
            {
                var errorMsg = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(errorMsg);
                throw new JsonRpcException(-27000, errorMsg, null);
            }

            var modifierGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
            if (modifierGroup == null)
            {
                var errorMsg = $"Modifier group with ID {modifier.GroupId} not found.";
                PluginContext.Log.Error(errorMsg);
                throw new JsonRpcException(-27000, errorMsg, null);
            }

            var modifierPrice = GetModifierPrice(product, sizeId);
            session.AddOrderModifierItem(modifier.Amount, product, modifierGroup,
                orderStub, productStub, price: modifierPrice);
        }

        /// <summary>
        /// Compound overload: same routing as the plain one, but the handlers also get the dish
        /// product, its primary component and the compound item.
        /// </summary>
        private void FillOrderItemModifiers(
            NewOrderRequestDish item,
            IProduct product,
            IEditSession session,
            IOrderCompoundItemComponentStub primaryComponent, 
            IOrderStub orderStub,
            IOrderCompoundItemStub cookingItemCompound, 
            Guid? sizeId)
        {
            if (item.GroupModifiers == null)
            {
                return;
            }

            foreach (var modifier in item.GroupModifiers)
            {
                if (IsSimpleModifierGroup(modifier.GroupId))
                    FillOrderItemsSimpleModifier(modifier, product, session, primaryComponent, orderStub, cookingItemCompound,
                      sizeId);
                else
                    FillOrderItemsGroupModifier(modifier, product, session, primaryComponent, orderStub, cookingItemCompound,
                        sizeId);
            }
        }

        /// <summary>
        /// Unlike the plain handler this never throws; it chooses the target by checking which of
        /// the dish's modifier lists contains the modifier product.
        /// </summary>
        private void FillOrderItemsSimpleModifier(NewOrderRequestGroupModifier modifier, IProduct product,
            IEditSession session,
            IOrderCompoundItemComponentStub primaryComponent, 
            IOrderStub orderStub,
            IOrderCompoundItemStub cookingItemCompound, 
            Guid? sizeId)
        {
            // Not checked for null here; the price is only looked up for a found product and the
            // null checks below handle a missing one.
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

            var modifierPrice = modifierProduct != null ? GetModifierPrice(modifierProduct, sizeId) : null;
            
            // Simple modifiers are read at the plugin's price category; a Template adds its common
            // simple modifiers to this list and fills a separate list of splittable ones.
            var simpleModifiers = product.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).ToList();
            var splittableModifiers = new List<ISimpleModifier>();
            if (product.Template != null)
            {
                var commonSimpleModifiers = PluginContext.Operations.GetCommonSimpleModifiers(product.Template, FenvoDexPlugin.PriceCategory);
                simpleModifiers.AddRange(commonSimpleModifiers);
                
                var splittableSimpleModifiers = PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, FenvoDexPlugin.PriceCategory);
                splittableModifiers.AddRange(splittableSimpleModifiers);
            }

            // Checked before the splittable list, so a modifier in both lists is attached to the
            // whole compound item, not to the primary component.
            if (product != null
                && primaryComponent != null
                && modifierProduct != null
                && simpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info(
                    $"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");

                session.AddOrderModifierItem(modifier.Amount, modifierProduct,
                    orderStub: orderStub, orderItemStub: cookingItemCompound, price: modifierPrice);
                return;
            } 
            if (product != null
                && primaryComponent != null
                && modifierProduct != null
                && splittableModifiers.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info(
                    $"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");

                // A splittable modifier is attached to the primary component rather than to the
                // compound item.
                session.AddOrderModifierItem(modifier.Amount, modifierProduct, 
                    orderStub: orderStub, orderItemStub: primaryComponent, price: modifierPrice);
                return;
            }

            // Reached when the modifier product is unknown, the primary component is null or
            // neither list holds the modifier; shown code only logs here and adds nothing to the
            // order.
            PluginContext.Log.Info(
                $"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
        }
    }
}

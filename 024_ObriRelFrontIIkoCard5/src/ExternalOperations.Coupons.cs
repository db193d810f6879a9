/*
 * Applies a loyalty coupon to a front order for the kiosk. SetCoupon looks up the coupon's series,
 * either through the transport API client or through the POS API client depending on a setting,
 * and gets that series' actions. It deletes the gift items left by an earlier coupon, which are
 * kept as JSON under COUPON_EXT_DATA, then sets the coupon on the order. Next it adds a gift item
 * for each gift-action item not already in the order and builds kiosk popups for every action.
 * AddGiftOrderItem adds one gift and fills its required modifiers through the FillOrderItem*
 * overloads and GetRequiredChildModifiers; a gift whose price does not fall to zero is deleted
 * again. At the end the new gift list is written back to the order, so the next coupon can undo
 * it.
 */
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
using ObriRel.Front.IIkoCard5.DTOs;
using ObriRel.Front.IIkoCard5.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObriRel.Front.IIkoCard5.Exceptions;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Exceptions;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
        /// <summary>
        /// Uses the default operation service, because the optional os argument is left null.
        /// </summary>
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            return SetCoupon(loyaltyAddCouponRequest.OrderId, loyaltyAddCouponRequest.Coupon);
        }

        /// <summary>
        /// The os parameter lets a caller run all edits through another operation service; null
        /// means PluginContext.Operations. Any exception outside a single gift item is logged and
        /// rethrown. In that case the gift list is not written back, even if some edits were
        /// already made.
        /// </summary>
        public LoyaltyAddCouponResponse SetCoupon(Guid orderId, string coupon, IOperationService os = null)
        {
            // The static credentials are normally created when the type is loaded. This line
            // authenticates again only when they are null.
            _credentials = _credentials ?? PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.iikoUserPin);
            var additionalInfos = new List<AdditionalInfoViewModel>();
            var gifts = new List<KioskGift>();
            IOrder order = null;
            try
            {
                os = os ?? PluginContext.Operations;
                // TryGetOrderById can return null; a missing order becomes an exception that the
                // outer catch logs and rethrows.
                order = os.TryGetOrderById(orderId) ?? throw new Exception($"Cannot find order by id \"{orderId}\".");
                var removedGifts = new List<KioskGift>();

                // These are the gifts recorded by a previous SetCoupon call on this order. They
                // are deleted below before the new coupon's gifts are added, so a second coupon
                // replaces the earlier gifts instead of stacking on them.
                var reservedCouponGifts = os.TryGetOrderExternalDataByKey(order, CouponExternalOrderDataKey);
                if (!string.IsNullOrWhiteSpace(reservedCouponGifts))
                {
                    removedGifts = JsonConvert.DeserializeObject<List<KioskGift>>(reservedCouponGifts);
                }

                Guid series_id = Guid.Empty;
                string series_name = string.Empty;

                // The setting picks the source of the series. One source is the coupon info
                // lookup. The other is an order update sent with the coupon, whose answer carries
                // the activated coupon. Either way only SeriesId and SeriesName are used, and a
                // missing answer aborts the call before the order is edited.
                if (Properties.Settings.Default.GetCouponInfoFromTRN)
                {
                    var coupon_info = IIkoCard5Plugin.TransportApiClient.GetCouponInfo(coupon);
                    var loyaltyResult = coupon_info?.CouponInfo?.FirstOrDefault();
                    if (loyaltyResult == null)
                    {
                        throw new Exception($"Cannot get coupon '{coupon}' loyalty result for order \"{orderId}\".");
                    }
                    series_id = loyaltyResult.SeriesId;
                    series_name = loyaltyResult.SeriesName;
                }
                else
                {
                    var posUpdateOrder = IIkoCard5Plugin.PosApiClient.UpdateOrder(order, coupon);
                    var loyaltyResult = posUpdateOrder?.LoyatyResult?.ActivatedCoupon;
                    if (loyaltyResult == null)
                    {
                        throw new Exception($"Cannot get coupon '{coupon}' loyalty result for order \"{orderId}\".");
                    }
                    series_id = loyaltyResult.SeriesId;
                    series_name = loyaltyResult.SeriesName;
                }

                // Each action returned here is matched by its runtime type in the switch below.
                var couponActions = IIkoCard5Plugin.BonusProgramsHelper.GetCouponActions(series_id);
                
                // Runs against the items of the order as read before the coupon is set. Gift
                // products already in the order are not added again. When the setting forbids that
                // case, this call throws and the coupon is never set.
                var giftItems = CheckIfOrderItemsContainsAnyGiftItems(couponActions, order.Items.OfType<IOrderProductItem>().ToList());
                
                // Each edit call below is given a freshly reloaded order, because every edit
                // changes the order.
                order = os.GetOrderById(order.Id);
                os.ChangeOrderIikoCard5Coupon(coupon, order, _credentials);
                if (!string.IsNullOrWhiteSpace(reservedCouponGifts))
                {
                    order = os.GetOrderById(order.Id);
                    // From here until the final write, the previous gift list exists only in
                    // removedGifts; if a later step throws, the stored list is gone.
                    os.DeleteOrderExternalData(CouponExternalOrderDataKey, order, _credentials);
                    order = os.GetOrderById(order.Id);
                }
                
                // First throws when no active removal type without write-off exists. The type is
                // fetched before the loop even if no old gift needs deleting.
                var removalType = os.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.WithoutWriteoff);
                foreach (var item in removedGifts)
                {
                    order = os.TryGetOrderById(orderId);
                    // An earlier gift may already be gone from the order; in that case it is only
                    // marked deleted.
                    var orderItem = order.Items?.FirstOrDefault(x => x.Id == item.ItemId);
                    if (orderItem != null)
                    {
                        // Printed items must be removed through DeletePrintedOrderItems with a
                        // removal type; unprinted ones are deleted directly.
                        if (orderItem.PrintTime.HasValue)
                        {
                            os.DeletePrintedOrderItems(
                                "Deleted Gift Product",
                                WriteoffOptions.WithoutWriteoff(removalType),
                                order,
                                new List<IOrderRootItem> { orderItem },
                                _credentials);
                        }
                        else
                        {
                            os.DeleteOrderItem(order, orderItem, _credentials);
                        }
                    }
                    // Old gifts go back to the kiosk with IsDeleted set, next to the new ones, and
                    // they stay in the saved list as well.
                    item.IsDeleted = true;
                    gifts.Add(item);
                }

                foreach (var couponAction in couponActions)
                {
                    switch (couponAction)
                    {
                        case GiftAction giftAction:
                            {
                                foreach (var item in giftAction.Items)
                                {
                                    try
                                    {
                                        string footer;
                                        string productId;
                                        // giftItems holds GiftItem objects taken from these same
                                        // actions, so every item that
                                        // CheckIfOrderItemsContainsAnyGiftItems returned matches
                                        // here by code and Sizes.
                                        if (giftItems.Any(g => string.Equals(g.Code, item.Code, StringComparison.InvariantCultureIgnoreCase) && g.Sizes.Equals(item.Sizes)))
                                        {
                                            // The product already in the order is not added a
                                            // second time. The popup points to the catalogue
                                            // product with that code and uses the changed-price
                                            // footer. First throws when no active product has the
                                            // code, and the generic catch below logs that.
                                            var product = PluginContext.Operations.GetActiveProducts().First(p => string.Equals(p.Number, item.Code, StringComparison.InvariantCultureIgnoreCase));
                                            productId = product.Id.ToString();
                                            footer = string.Format(Properties.Resources.GiftFooterWithChangedPrice, product.Name);
                                        }
                                        else
                                        {
                                            // Adds the gift in its own edit session. The returned
                                            // item id is recorded so that the next coupon can find
                                            // and delete the item.
                                            var (orderItemId, addedProductId, productName) = AddGiftOrderItem(item, order, os);
                                            gifts.Add(new KioskGift
                                            {
                                                ItemId = orderItemId,
                                                ProductId = addedProductId,
                                                IsSendedToKiosk = false
                                            });
                                            productId = addedProductId.ToString();
                                            footer = string.Format(Properties.Resources.GiftFooter, productName);
                                        }

                                        additionalInfos.Add(new AdditionalInfoViewModel
                                        {
                                            Operation = "Display",
                                            Type = AdditionalInfoType.AwardProductPopup,
                                            DataType = AdditionalInfoDataType.Product,
                                            Data = productId,
                                            Header = Properties.Resources.Header,
                                            Footer = footer,
                                        });
                                    }
                                    catch (InvalidAddedProductPriceException ex)
                                    {
                                        // AddGiftOrderItem has already deleted the item whose
                                        // price stayed above zero. Rethrowing makes the whole
                                        // SetCoupon call fail, so the gift list is not written
                                        // back and gifts added earlier in this call are not
                                        // recorded under COUPON_EXT_DATA.
                                        PluginContext.Log.Error($"Got {nameof(InvalidAddedProductPriceException)} in {nameof(SetCoupon)}", ex);
                                        // rethrowing exception for upper handle catch
                                        throw;
                                    }
                                    catch (Exception exception)
                                    {
                                        // Any other failure for one gift item is logged, and the
                                        // loop goes on with the next item, so the coupon stays
                                        // applied.
                                        PluginContext.Log.Error($"{exception}");
                                    }
                                }
                                break;
                            }
                        // The percent and fixed-sum branches make no order edit; they only build a
                        // popup text with the action's value.
                        case PrecentDiscountAction discountAction:
                            {
                                additionalInfos.Add(new AdditionalInfoViewModel
                                {
                                    Operation = "Display",
                                    Type = AdditionalInfoType.Popup,
                                    DataType = AdditionalInfoDataType.Image,
                                    Data = string.Empty,
                                    Header = Properties.Resources.Header,
                                    Footer = string.Format(Properties.Resources.DiscountPrecentFooter, discountAction.DiscountPercent),
                                });
                                break;
                            }
                        case FixedSumAction fixedSumAction:
                            {
                                additionalInfos.Add(new AdditionalInfoViewModel
                                {
                                    Operation = "Display",
                                    Type = AdditionalInfoType.Popup,
                                    DataType = AdditionalInfoDataType.Image,
                                    Data = string.Empty,
                                    Header = Properties.Resources.Header,
                                    Footer = string.Format(Properties.Resources.FixSumFooter, fixedSumAction.DiscountSum, _currencySymbol),
                                });
                                break;
                            }
                        default:
                            {
                                // An action type with no branch still produces a generic popup
                                // naming the coupon, after a warning with the series name and id.
                                PluginContext.Log.Warn($"Unsupported type of action '{couponAction.GetType()}' for coupone '{coupon}' series '{series_name}({series_id})'");
                                additionalInfos.Add(new AdditionalInfoViewModel
                                {
                                    Operation = "Display",
                                    Type = AdditionalInfoType.Popup,
                                    DataType = AdditionalInfoDataType.Image,
                                    Data = string.Empty,
                                    Header = Properties.Resources.Header,
                                    Footer = string.Format(Properties.Resources.DefaultCouponFooter, coupon),
                                });
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw;
            }

            if (order != null)
            {
                // The order is reloaded because the loops above changed it. The key was deleted
                // earlier when it held data, so the list, including the old gifts marked deleted,
                // is written fresh for the next call.
                order = os.TryGetOrderById(orderId);
                os.AddOrderExternalData(
                    CouponExternalOrderDataKey,
                    JsonConvert.SerializeObject(gifts),
                    false,
                    order,
                    _credentials);
            }

            return new LoyaltyAddCouponResponse
            {
                AdditionalInfo = additionalInfos,
                Gifts = gifts
            };
        }

        /// <summary>
        /// Returns the items of every gift action whose product code, compared ignoring case, is
        /// already in the order. If any candidate of an action lists sizes, that action's
        /// candidates are narrowed to those with a size id equal to the size of some order item.
        /// The size can belong to any order item, not only the one with that code. Candidates
        /// without sizes are dropped in that case. Example: codes A (no sizes) and B (size S1) are
        /// both in the order and one item has size S1, so only B remains.
        /// </summary>
        private List<GiftItem> CheckIfOrderItemsContainsAnyGiftItems(List<ICouponAction> couponActions,
            List<IOrderProductItem> orderProductItems)
        {
            PluginContext.Log.Info("Products from order: " +
                string.Join(" | ", orderProductItems.Select(i => i.Product.Name)));

            var giftItems = new List<GiftItem>();
            foreach (var couponAction in couponActions)
            {
                if (couponAction is GiftAction giftAction)
                {
                    PluginContext.Log.Info("Coupon product \n" + JsonConvert.SerializeObject(giftAction.Items));
                    var intersection =
                        giftAction.Items.Where(giftItem =>
                               orderProductItems.Any(i =>
                                   string.Equals(i.Product.Number, giftItem.Code,
                                       StringComparison.InvariantCultureIgnoreCase)))
                                                   .ToList();

                    if (intersection.Any(g => g.Sizes.Any()))
                    {
                        intersection = intersection.Where(giftItem =>
                                          orderProductItems.Any(i => i.Size != null &&
                                              giftItem.Sizes.Any(id => Guid.Parse(id)
                                                              .Equals(i.Size.Id))))
                                                  .ToList();
                    }

                    giftItems.AddRange(intersection);
                    // With the setting off, the first gift action that adds a match throws, so
                    // SetCoupon fails before the coupon is set. The check uses the running list,
                    // so it fires on the first action that contributes a match.
                    if (!Properties.Settings.Default.AllowAddCouponIfCouponItemsContainsInOrder && giftItems.Any())
                    {
                        throw new Exception("Order items contains coupon gift items\n" + string.Join(" | ", giftItems.Select(i => i.Code)));
                    }
                }
            }

            if (giftItems.Any())
            {
                PluginContext.Log.Info("Not adding gift items contains items with code " + string.Join(" | ", giftItems.Select(i => i.Code)));
            }
            return giftItems;
        }

        /// <summary>
        /// Adds one unit of the gift product to the order's first guest in a new edit session and
        /// returns the item id, product id and product name. Products with a template become
        /// compound items and report their primary component's product; others become plain product
        /// items. After submitting, the order is re-read every 300 ms until the item's ResultSum is
        /// zero or less. If it never gets there, the item is deleted and
        /// InvalidAddedProductPriceException is thrown.
        /// </summary>
        private (Guid, Guid, string) AddGiftOrderItem(GiftItem item, IOrder order, IOperationService os)
        {
            var session = os.CreateEditSession();
            order = os.TryGetOrderById(order.Id);
            // The product number is compared with ==, so this lookup is case-sensitive, unlike the
            // code checks in SetCoupon.
            var product =
                os.GetActiveProducts().FirstOrDefault(x => x.Number == item.Code) ??
                throw new Exception($"Product with Name '{item.DisplayName}' and CODE '{item.Code}' not found.");

            IProductSize size = null;
            // Only the first Sizes entry is used. It is tried as a size id first and otherwise
            // matched by size name.
            var sizeName = item.Sizes?.FirstOrDefault();
            // The product's own scale is tried first and the template's scale second. A product
            // with neither gets no size.
            var productScaleSizes = (product.Scale != null ? os.GetProductScaleSizes(product.Scale) : null)
                                    ?? (product.Template?.Scale != null ? os.GetProductScaleSizes(product.Template.Scale) : null);

            if (!string.IsNullOrWhiteSpace(sizeName) && productScaleSizes != null)
            {
                size = productScaleSizes.FirstOrDefault(x => Guid.TryParse(sizeName, out var sizeId) ? x.Id == sizeId : x.Name == sizeName);
            }
            if (productScaleSizes != null && size == null)
            {
                // When a scale exists but no size matched, the scale's default size is used, or
                // its first size when it has no default. Here the template's scale is preferred,
                // the reverse of the order used in the lookup above.
                size = product.Template?.Scale != null ? (product.Template.Scale?.DefaultSize ?? productScaleSizes.First()) : (product.Scale?.DefaultSize ?? productScaleSizes.First());
            }

            PluginContext.Log.Info($"Adding '{product.Name}' [{item.Code}] " +
                (size != null ? $"with size '{size.Name}'" : string.Empty));

            if (product.Template == null)
            {
                // Guests[0] puts the gift on the order's first guest.
                var stub = session.AddOrderProductItem(1, product, order, order.Guests[0], size);
                FillOrderItemModifiers(session, order, stub, product);
                var submittedEntities = os.SubmitChanges(session, _credentials);
                var newProductItem = submittedEntities.Get(stub);
                // With the attempts setting at N, the sum is checked N+2 times with N+1 pauses
                // between checks. For example, N = 3 gives 5 checks and about 1.2 s of waiting
                // before the item is removed.
                var tries = 0;
                IOrderProductItem orderProductItem = null;
                while (true)
                {
                    order = os.TryGetOrderById(order.Id);
                    orderProductItem = order.Items.OfType<IOrderProductItem>().FirstOrDefault(i => i.Id == newProductItem.Id);
                    // The gift is accepted as soon as the reloaded item's ResultSum is zero or
                    // below.
                    if (orderProductItem.ResultSum <= 0)
                    {
                        return (newProductItem.Id, newProductItem.Product.Id, newProductItem.Product.Name);
                    }

                    if (tries > Properties.Settings.Default.MaxCountOfAttemptsToCheckGiftItemSum)
                        break;

                    Thread.Sleep(TimeSpan.FromMilliseconds(300));
                    tries++;
                }

                // The same removal rule as for old gifts applies: printed items are removed with a
                // removal type without write-off, unprinted ones are deleted.
                var removalType = os.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.WithoutWriteoff);
                if (orderProductItem != null)
                {
                    if (orderProductItem.PrintTime.HasValue)
                    {
                        os.DeletePrintedOrderItems(
                            "Deleted Gift Product",
                            WriteoffOptions.WithoutWriteoff(removalType),
                            order,
                            new List<IOrderRootItem> { orderProductItem },
                            _credentials);
                    }
                    else
                    {
                        os.DeleteOrderItem(order, orderProductItem, _credentials);
                    }
                }
                // The message shows the ResultSum of the submitted entity, not the last value
                // polled from the order.
                throw new InvalidAddedProductPriceException($"Invalid result sum {newProductItem.ResultSum} after added gifted product!");
            }
            else
            {
                // A templated product is built as a compound item whose primary component is the
                // same product, with an amount of 1.
                var compoundStub = session.AddOrderCompoundItem(product, order, order.Guests[0], size);
                var primaryComponentStub = session.AddPrimaryComponent(product, order, compoundStub);
                session.ChangeOrderCookingItemAmount(1, compoundStub, order);
                PluginContext.Log.Info($"And it is compound: '{product.Template.Name}'");

                // The compound overload draws modifiers from the product and from its template's
                // common and splittable lists.
                FillOrderItemModifiers(product, session, primaryComponentStub, order, compoundStub);
                var submittedEntities = os.SubmitChanges(session, _credentials);
                var newProductItem = submittedEntities.Get(compoundStub);
                var tries = 0;
                IOrderCompoundItem orderCompoundItem = null;
                while (true)
                {
                    order = os.TryGetOrderById(order.Id);
                    orderCompoundItem = order.Items.OfType<IOrderCompoundItem>().FirstOrDefault(i => i.Id == newProductItem.Id);
                    // For a compound gift, the primary component's ResultSum decides acceptance.
                    if (orderCompoundItem.PrimaryComponent.ResultSum <= 0)
                    {
                        return (newProductItem.Id, newProductItem.PrimaryComponent.Product.Id, newProductItem.PrimaryComponent.Product.Name);
                    }

                    if (tries > Properties.Settings.Default.MaxCountOfAttemptsToCheckGiftItemSum)
                        break;

                    Thread.Sleep(TimeSpan.FromMilliseconds(300));
                    tries++;
                }

                var removalType = os.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.WithoutWriteoff);
                if (orderCompoundItem != null)
                {
                    if (orderCompoundItem.PrintTime.HasValue)
                    {
                        os.DeletePrintedOrderItems(
                            "Deleted Gift Product",
                            WriteoffOptions.WithoutWriteoff(removalType),
                            order,
                            new List<IOrderRootItem> { orderCompoundItem },
                            _credentials);
                    }
                    else
                    {
                        os.DeleteOrderItem(order, orderCompoundItem, _credentials);
                    }
                }
                throw new InvalidAddedProductPriceException($"Invalid result sum {newProductItem.PrimaryComponent.ResultSum} added gifted product!");
            }
        }

        /// <summary>
        /// Gathers the simple modifiers of the product itself and of its template's common and
        /// splittable lists, skipping those whose maximum is 0, and adds each one whose minimum is
        /// above 0. Group modifiers are gathered from the same three sources. Each is paired with
        /// the product's templated parameters for its group, and each whose minimum is above 0 gets
        /// its required children.
        /// </summary>
        private void FillOrderItemModifiers(IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            //Простые модификаторы необходимо добавить если:
            //1) Min больше 0
            //2) Max больше 0 (0 - это скрыть модификатор - его не обязательно обрабатывать)
            var simpleModifiers = product.GetSimpleModifiers(_priceCategory)?.Where(x => x.MaximumAmount > 0).ToList();
            simpleModifiers.AddRange(PluginContext.Operations.GetCommonSimpleModifiers(product.Template, _priceCategory)?.Where(x => x.MaximumAmount > 0));
            simpleModifiers.AddRange(PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, _priceCategory)?.Where(x => x.MaximumAmount > 0));
            var defaultAmountSimpleModifiers =
                simpleModifiers?.Where(x => x.MinimumAmount > 0)?.ToList();
            if (defaultAmountSimpleModifiers != null)
            {
                foreach (var simpleModifier in defaultAmountSimpleModifiers)
                {
                    FillOrderItemsSimpleModifier(simpleModifier, product, session, primaryComponent, orderStub, cookingItemCompound);
                }
            }

            var groupModifiers = product.GetGroupModifiers(_priceCategory)?.Where(x => x.MaximumAmount > 0).ToList();
            groupModifiers.AddRange(PluginContext.Operations.GetSplittableGroupModifiers(product.Template, _priceCategory)?.Where(x => x.MaximumAmount > 0));
            groupModifiers.AddRange(PluginContext.Operations.GetCommonGroupModifiers(product.Template, _priceCategory)?.Where(x => x.MaximumAmount > 0));
            // The MinimumAmount filter below reads the value from the GroupModifier wrapper built
            // with these parameters, not from the raw group modifier.
            var modifizierParams = product.GetTemplatedModifiersParams() ?? new List<ITemplatedModifierParams>();
            var defaultAmountGroupModifiers = groupModifiers?
                                                     .Select(g => new GroupModifier(g, modifizierParams.FirstOrDefault(p => (p.ProductGroup != null) && (p.ProductGroup.Id == g.ProductGroup.Id))))
                                                     .Where(x => x.MinimumAmount > 0)?.ToList();

            if (defaultAmountGroupModifiers != null)
            {
                foreach (var groupModifier in defaultAmountGroupModifiers)
                {
                    FillOrderItemsGroupModifier(groupModifier, product, session, primaryComponent, orderStub, cookingItemCompound);
                }
            }
        }

        /// <summary>
        /// The amount is DefaultAmount, or MinimumAmount when the default is 0, and never less than
        /// 1. For example, default 0 and minimum 2 gives 2, and default 0 and minimum 0 gives 1. A
        /// modifier listed by the product or by the template's common list goes onto the compound
        /// item. One in the template's splittable list goes onto the primary component. Any other
        /// modifier is only logged.
        /// </summary>
        private void FillOrderItemsSimpleModifier(ISimpleModifier modifier, IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);
            var simpleModifiers =
                product.GetSimpleModifiers(_priceCategory).ToList();
            var splittableSimpleModifiers = new List<ISimpleModifier>();

            var modifierAmount = modifier.DefaultAmount == 0 ? modifier.MinimumAmount : modifier.DefaultAmount;

            modifierAmount = modifierAmount > 0 ? modifierAmount : 1;

            if (product.Template != null)
            {
                var commonSimpleModifiers = PluginContext.Operations.GetCommonSimpleModifiers(product.Template, _priceCategory);
                simpleModifiers.AddRange(commonSimpleModifiers);
                var splittableModifiers = PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, _priceCategory);
                splittableSimpleModifiers.AddRange(splittableModifiers);
            }

            // The product and common lists are checked first, so a modifier present in both kinds
            // of list is attached to the compound item.
            if (product != null && primaryComponent != null && modifierProduct != null && simpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info($"Trying to add '{product.Name}' | Mod Id: '{modifier.Product.Id}' | of count '{modifierAmount}'.");
                session.AddOrderModifierItem(modifierAmount, modifierProduct, null, orderStub, cookingItemCompound);
            }
            else if (product != null && primaryComponent != null && modifierProduct != null && splittableSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info($"Trying to add '{product.Name}' | Mod Id: '{modifier.Product.Id}' | of count '{modifierAmount}'.");
                session.AddOrderModifierItem(modifierAmount, modifierProduct, null, orderStub, primaryComponent);
            }
            else
            {
                PluginContext.Log.Info($"No modifier found, trying to add Mod Id: '{modifier.Product.Id}' of count '{modifierAmount}'. Adding modifier name as comment...");
            }
        }

        /// <summary>
        /// Gets the children to add from GetRequiredChildModifiers. A child that a product or
        /// common group lists is attached to the compound item, with the group that TryGetParent
        /// returns. A child that only a splittable group lists is attached to the primary
        /// component. Any other child is only logged.
        /// </summary>
        private void FillOrderItemsGroupModifier(GroupModifier groupModifier, IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var groupModifiers =
                product.GetGroupModifiers(_priceCategory).ToList();
            var splittableGroupModifiers = new List<IGroupModifier>();

            if (product.Template != null)
            {
                var commonGroupModifiers = PluginContext.Operations.GetCommonGroupModifiers(product.Template, _priceCategory);
                groupModifiers.AddRange(commonGroupModifiers);
                var splittableModifiers = PluginContext.Operations.GetSplittableGroupModifiers(product.Template, _priceCategory);
                splittableGroupModifiers.AddRange(splittableModifiers);
            }

            var requiredChildModifiers = GetRequiredChildModifiers(groupModifier);
            foreach (var requiredChildModifier in requiredChildModifiers)
            {
                if (product != null && primaryComponent != null && requiredChildModifier.Item1.Product != null && groupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == requiredChildModifier.Item1.Product.Id)))
                {
                    PluginContext.Log.Info($"Trying to add '{product.Name}' | Mod Id: '{requiredChildModifier.Item1.Product.Id}' | of count {requiredChildModifier.Item2}.");
                    session.AddOrderModifierItem(requiredChildModifier.Item2, requiredChildModifier.Item1.Product, requiredChildModifier.Item1.Product.TryGetParent(), orderStub, cookingItemCompound);
                }
                else if (product != null && primaryComponent != null && requiredChildModifier.Item1.Product != null && splittableGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == requiredChildModifier.Item1.Product.Id)))
                {
                    PluginContext.Log.Info($"Trying to add '{product.Name}' | Mod Id: '{requiredChildModifier.Item1.Product.Id}' | of count '{requiredChildModifier.Item2}'.");
                    session.AddOrderModifierItem(requiredChildModifier.Item2, requiredChildModifier.Item1.Product, requiredChildModifier.Item1.Product.TryGetParent(), orderStub, primaryComponent);
                }
                else
                {
                    PluginContext.Log.Info($"No modifier found, trying to add Mod Id: '{requiredChildModifier.Item1.Product.Id}' of count '{requiredChildModifier.Item2}'. Adding modifier name as comment...");
                }
            }
        }

        /// <summary>
        /// First takes every child with a positive DefaultAmount, at that amount. If their total is
        /// below the group's minimum, it then walks the visible children (maximum above 0) from the
        /// start, adding each at its MinimumAmount or 1, until the total reaches the minimum.
        /// Example: minimum 3, children D (default 1, minimum 0) and X (minimum 0), both visible. D
        /// gives 1, the top-up adds D again for 2, then X for 3, so the result is D×1, D×1, X×1.
        /// </summary>
        private List<(IChildModifier, int)> GetRequiredChildModifiers(GroupModifier groupModifier)
        {
            var requiredChildModifiers = new List<(IChildModifier, int)>();
            var childModifierAmount = 0;
            if (groupModifier.Items.Any(x => x.DefaultAmount > 0))
            {
                foreach (var childModifier in groupModifier.Items.Where(x => x.DefaultAmount > 0))
                {
                    childModifierAmount += childModifier.DefaultAmount;
                    requiredChildModifiers.Add((childModifier, childModifier.DefaultAmount));
                }
            }

            if (childModifierAmount < groupModifier.MinimumAmount)
            {
                foreach (var childModifier in groupModifier.Items.Where(x => x.MaximumAmount > 0))
                {
                    var amount = childModifier.MinimumAmount > 0 ? childModifier.MinimumAmount : 1;
                    childModifierAmount += amount;
                    requiredChildModifiers.Add((childModifier, amount));
                    if (childModifierAmount >= groupModifier.MinimumAmount)
                    {
                        break;
                    }
                }
            }

            return requiredChildModifiers;
        }

        /// <summary>
        /// For a plain product only the product's own modifier lists are used, with no template
        /// lists. Simple modifiers with a minimum above 0 are added with the default-or-minimum
        /// amount. Group modifiers with a minimum above 0 get their required children.
        /// </summary>
        private void FillOrderItemModifiers(IEditSession session, IOrder order, IOrderProductItemStub productStub, IProduct product)
        {
            //Простые модификаторы необходимо добавить если:
            //1) Min больше 0
            var simpleModifiers = product.GetSimpleModifiers(_priceCategory)?.Where(x => x.MinimumAmount > 0).ToList();
            var defaultAmountSimpleModifiers = new List<ISimpleModifier>();
            var requiredSimpleModifiers = simpleModifiers?.Where(x => x.MinimumAmount > 0 && defaultAmountSimpleModifiers.All(d => d.Product.Id != x.Product.Id))?.ToList();
            if (requiredSimpleModifiers != null)
            {
                foreach (var simpleModifier in requiredSimpleModifiers)
                {
                    FillOrderItemsSimpleModifier(simpleModifier, session, order, productStub);
                }
            }

            //Групповые модификаторы необходимо добавить если:
            //1) Min больше 0
            //2) Есть обязательный модификатор
            //3) Количество обязательных модификаторов меньше Min необходимых
            var groupModifiers = product.GetGroupModifiers(_priceCategory)?.Where(x => x.MinimumAmount > 0).ToList();
            if (groupModifiers != null)
            {
                var requiredGroupModifiers = groupModifiers?.Where(x => x.MinimumAmount > 0)?.ToList();
                if (requiredGroupModifiers != null)
                {
                    foreach (var groupModifier in requiredGroupModifiers)
                    {
                        FillOrderItemsGroupModifier(groupModifier, session, order, productStub);
                    }
                }
            }
        }

        private void FillOrderItemsSimpleModifier(ISimpleModifier modifier, IEditSession session, IOrder order, IOrderProductItemStub productStub)
        {
            var modifierAmount = modifier.DefaultAmount == 0 ? modifier.MinimumAmount : modifier.DefaultAmount;

            modifierAmount = modifierAmount > 0 ? modifierAmount : 1;
            // No parent group is passed, so the simple modifier hangs directly off the product
            // item.
            session.AddOrderModifierItem(modifierAmount, modifier.Product, null, order, productStub);
        }

        /// <summary>
        /// The group is wrapped without templated parameters, and each required child is added with
        /// the group's ProductGroup as its parent.
        /// </summary>
        private void FillOrderItemsGroupModifier(IGroupModifier groupModifier, IEditSession session, IOrder order, IOrderProductItemStub productStub)
        {
            var requiredChildModifiers = GetRequiredChildModifiers(new GroupModifier(groupModifier, null));

            foreach (var requiredChildModifier in requiredChildModifiers)
            {
                session.AddOrderModifierItem(requiredChildModifier.Item2, requiredChildModifier.Item1.Product,
                    groupModifier.ProductGroup, order, productStub);
            }
        }
    }
}

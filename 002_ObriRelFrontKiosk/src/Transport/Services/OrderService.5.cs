/*
 * Brings one existing order item in line with the kiosk's edited copy of the same dish by queuing
 * changes on a front API edit session. The method first changes the size, then compares modifiers
 * by product id in three passes: it deletes those the kiosk dropped, adds those it introduced and
 * changes the amount of those it kept with a different count. The existing item's modifiers are
 * read once, before any deletion, and that snapshot drives the add and amount passes. Any
 * exception is logged and swallowed, so the caller gets no signal that reconciliation stopped
 * partway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Infrastructure.Configurations;
using ObriRel.Front.Kiosk.Infrastructure.Exceptions;
using ObriRel.Front.Kiosk.Infrastructure.Logging;
using ObriRel.Front.Kiosk.Infrastructure.Menu.Products;
using ObriRel.Front.Kiosk.Infrastructure.Menu.Resources;
using ObriRel.Front.Kiosk.Infrastructure.Menu.Resources.ImageResources;
using ObriRel.Front.Kiosk.Infrastructure.Menu.Resources.StringResources;
using ObriRel.Front.Kiosk.Infrastructure.Operations;
using ObriRel.Front.Kiosk.Infrastructure.VersionCheck;
using ObriRel.Front.Kiosk.Infrastructure.Wrappers;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// kioskDishFromIikoItem is the current order item expressed in request form, and kioskDish
        /// is the wanted state. Both are matched by modifier ProductId only, so two modifiers with
        /// the same product id count as one. Calls already made on the session before an exception
        /// are not undone here.
        /// </summary>
        private void CheckOrderDishSizeAndModifiers(IEditSession session, IOrderRootItem iikoItem, NewOrderRequestDish kioskDishFromIikoItem, NewOrderRequestDish kioskDish, IOrder order)
        {
            // Order check
            try
            {
                // The product is looked up from the kiosk's base item id. It is used for the
                // size-change log line and is passed to the compound-item add overloads.
                IProduct product = PluginContext.Operations.TryGetProductById(kioskDish.BaseItemId);

                // A null Size in the kiosk dish means "leave the size as is", so a size is never
                // cleared here. A size is only changed when a non-null value differs from the
                // current one.
                if (kioskDish.Size != null && kioskDishFromIikoItem.Size != kioskDish.Size)
                {
                    session.ChangeOrderCookingItemSize(PluginContext.Operations.TryGetProductSizeById(kioskDish.Size.Value), (iikoItem as IOrderCookingItem), order);

                    PluginContext.Log.Info($"Changing size for product {product.Name} {product.Id}");
                }
                
                // An empty kiosk list removes every existing simple modifier. Otherwise only
                // existing ones whose ProductId is absent from the kiosk list are removed, so with
                // existing {A, C} and kiosk {A, B}, C is deleted.
                List<NewOrderRequestProductModifier> deleteSModifiers = kioskDish.SimpleModifiers.Count == 0
                                                ? kioskDishFromIikoItem.SimpleModifiers
                                                : kioskDishFromIikoItem.SimpleModifiers.Where(x => kioskDish.SimpleModifiers.All(y => y.ProductId != x.ProductId)).ToList();

                // Group modifiers are diffed the same way as simple ones. Each kind is compared
                // only against its own list.
                List<NewOrderRequestGroupModifier> deleteGModifiers = kioskDish.GroupModifiers.Count == 0
                                                ? kioskDishFromIikoItem.GroupModifiers
                                                : kioskDishFromIikoItem.GroupModifiers.Where(x => kioskDish.GroupModifiers.All(y => y.ProductId != x.ProductId)).ToList();

                bool isProductItem = false;
                
                List<IOrderModifierItem> itemModifiers = new();
                
                IOrderProductItem productItem = null;
                
                IOrderCompoundItem compoundItem = null;
                
                // For a plain product item, the assigned modifiers are the only place a modifier
                // can sit. Deletion and amount changes look them up here.
                if (iikoItem is IOrderProductItem pItem)
                {
                    isProductItem = true;
                    productItem = pItem;
                    itemModifiers = productItem.AssignedModifiers.ToList();

                }
                else if (iikoItem is IOrderCompoundItem cItem)
                {
                    // For a compound item, both the common modifiers and the primary component's
                    // modifiers are gathered into one list. A match can then be found in either
                    // place.
                    compoundItem = cItem;
                    itemModifiers = compoundItem.CommonModifiers.ToList();
                    if (compoundItem.PrimaryComponent.Modifiers.Any())
                    {
                        itemModifiers.AddRange(compoundItem.PrimaryComponent.Modifiers);
                    }
                }

                // The product and compound branches differ only in which typed item is handed to
                // the session calls. The session API takes the concrete item type.
                if (isProductItem)
                {
                    foreach (var deleteSItem in deleteSModifiers)
                    {
                        // The matching modifier is looked up by product id. The first one found is
                        // taken.
                        var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == deleteSItem.ProductId);

                        // A non-null PrintTime means the item has already been printed. Such an
                        // item has to go through the printed-deletion call with a removal reason
                        // and write-off options instead of a plain delete.
                        if (iikoItem.PrintTime != null)
                        {
                            // The first active removal type whose WriteoffType is None is chosen,
                            // so the removal is recorded without writing stock off. If no such
                            // type exists, First throws and the outer catch ends the whole method.
                            IRemovalType removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                            session.DeletePrintedOrderModifierItem("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(removalType), order, productItem, orderModifier);
                        }
                        else
                        {
                            session.DeleteOrderModifierItem(order, productItem, orderModifier);
                        }
                    }

                    foreach (var deleteGItem in deleteGModifiers)
                    {
                        var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == deleteGItem.ProductId);

                        if (iikoItem.PrintTime != null)
                        {
                            IRemovalType removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                            session.DeletePrintedOrderModifierItem("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(removalType), order, productItem, orderModifier);
                        }
                        else
                        {
                            session.DeleteOrderModifierItem(order, productItem, orderModifier);
                        }
                    }
                }
                else
                {
                    // These loops mirror the product-item loops above but pass the compound item,
                    // with the same printed versus unprinted split.
                    foreach (var deleteSItem in deleteSModifiers)
                    {
                        var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == deleteSItem.ProductId);

                        if (iikoItem.PrintTime != null)
                        {
                            IRemovalType removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                            session.DeletePrintedOrderModifierItem("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(removalType), order, compoundItem, orderModifier);
                        }
                        else
                        {
                            session.DeleteOrderModifierItem(order, compoundItem, orderModifier);
                        }
                    }

                    foreach (var deleteGItem in deleteGModifiers)
                    {
                        var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == deleteGItem.ProductId);

                        if (iikoItem.PrintTime != null)
                        {
                            IRemovalType removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
                            session.DeletePrintedOrderModifierItem("Order changed from kiosk", WriteoffOptions.WithoutWriteoff(removalType), order, compoundItem, orderModifier);
                        }
                        else
                        {
                            session.DeleteOrderModifierItem(order, compoundItem, orderModifier);
                        }
                    }
                }

                // Additions are diffed against itemModifiers, the snapshot taken before the
                // deletions. A modifier just deleted is therefore still in that list and will not
                // be re-added here. With existing {A, C} and kiosk {A, B}, only B is added.
                List<NewOrderRequestProductModifier> addSModifiers = kioskDish.SimpleModifiers?.Where(x => itemModifiers.All(y => x.ProductId != y.Product.Id)).ToList();

                List<NewOrderRequestGroupModifier> addGModifiers = kioskDish.GroupModifiers?.Where(x => itemModifiers.All(y => x.ProductId != y.Product.Id)).ToList();

                // A null result comes only from a null kiosk list through the null-conditional
                // operator. In that case the add pass is skipped.
                if (addSModifiers != null)
                {
                    foreach (var item in addSModifiers)
                    {
                        if (isProductItem)
                        {
                            // Product items use the overload that takes the product item and the
                            // kiosk size.
                            FillOrderItemsSimpleModifier(item, session, order, iikoItem as IOrderProductItem, kioskDish.Size);
                        }
                        else
                        {
                            // Compound items use the overload that also receives the looked-up
                            // product and the primary component, so the new modifier can be placed
                            // on that component.
                            FillOrderItemsSimpleModifier(item, product, session, (iikoItem as IOrderCompoundItem).PrimaryComponent, order, iikoItem as IOrderCompoundItem, kioskDish.Size);
                        }
                    }
                }

                if (addGModifiers != null)
                {
                    foreach (var item in addGModifiers)
                    {
                        if (isProductItem)
                        {
                            FillOrderItemsGroupModifier(item, session, order, iikoItem as IOrderProductItem, kioskDish.Size);
                        }
                        else
                        {
                            FillOrderItemsGroupModifier(item, product, session, (iikoItem as IOrderCompoundItem).PrimaryComponent, order, iikoItem as IOrderCompoundItem, kioskDish.Size);
                        }
                    }
                }

                // An amount change applies to a kiosk modifier that was not just deleted and that
                // exists on the current item with a different Amount. For example, current A×1 and
                // kiosk A×2 gives a change to 2, while A×2 on both sides is left alone.
                List<NewOrderRequestProductModifier> changeSModifiers = kioskDish.SimpleModifiers?
                                                .Where(x => !deleteSModifiers.Any(y => x.ProductId == y.ProductId) 
                                                        && kioskDishFromIikoItem.SimpleModifiers.FirstOrDefault(y => y.ProductId == x.ProductId && y.Amount != x.Amount) != null)
                                                .ToList();

                // Group modifier amounts are compared the same way. The kiosk amount is taken as
                // the new absolute value.
                List<NewOrderRequestGroupModifier> changeGModifiers = kioskDish.GroupModifiers?
                                                .Where(x => !deleteGModifiers.Any(y => x.ProductId == y.ProductId) 
                                                        && kioskDishFromIikoItem.GroupModifiers.FirstOrDefault(y => y.ProductId == x.ProductId && y.Amount != x.Amount) != null)
                                                .ToList();


                if (changeSModifiers != null)
                {
                    foreach (var item in changeSModifiers)
                    {
                        if (isProductItem)
                        {
                            // The modifier to change is found in the pre-deletion snapshot by
                            // product id. This works because a modifier that is being changed is
                            // never one that was deleted.
                            var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == item.ProductId);
                            session.ChangeOrderModifierItemAmount(item.Amount, order, iikoItem as IOrderProductItem, orderModifier);
                        }
                        else
                        {
                            var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == item.ProductId);
                            // Compound items pass the compound item itself, and the modifier may
                            // come from either its common modifiers or its primary component.
                            session.ChangeOrderModifierItemAmount(item.Amount, order, iikoItem as IOrderCompoundItem, orderModifier);
                        }
                    }
                }

                if (changeGModifiers != null)
                {
                    foreach (var item in changeGModifiers)
                    {
                        if (isProductItem)
                        {
                            var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == item.ProductId);
                            // For group modifiers, the amount is set the same way as for simple
                            // modifiers on a product item.
                            session.ChangeOrderModifierItemAmount(item.Amount, order, iikoItem as IOrderProductItem, orderModifier);
                        }
                        else
                        {
                            var orderModifier = itemModifiers.FirstOrDefault(x => x.Product.Id == item.ProductId);
                            // For group modifiers on a compound item, the amount is set the same
                            // way as for simple ones.
                            session.ChangeOrderModifierItemAmount(item.Amount, order, iikoItem as IOrderCompoundItem, orderModifier);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are only logged with the kiosk's remote item id. The caller continues
                // as if reconciliation succeeded, and any session changes made before the failure
                // stay queued.
                PluginContext.Log.Warn($"CheckOrderDishSizeAndModifiers [{kioskDish.RemoteItemId}] error\n {ex}");
            }
        }
    }
}

#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket.SubmitBasket;
using Get.KioskData.DTOs;

/// <summary>
/// Methods to work with order requests from ui
/// </summary>
namespace ObriRel.Front.Kiosk.Transport.Services;

public partial class OrderService : JsonRpcService, Interfaces.IOrderService
{

    /// <summary>
    /// Creates and adds cooking item/s to specified GuestOrder.
    /// </summary>
    /// <param name="item">Order item</param>
    /// <param name="session">Application session</param>
    /// <param name="order">Order in which should be dish or compound schema</param>
    /// <param name="orderGuestItem">Guest item to add cooking item/s</param>
    /// <param name="predefinedPrice">Predefined price of order item. If null - will be calculated bt iiko itself</param>
    /// <returns>Object of response</returns>
    ObriRel.Front.Kiosk.Socket.SubmitBasket.CreateOrderItemResponse CreateOrderItem(NewOrderRequestDish item, IEditSession session, IOrderStub order, IOrderGuestItemStub orderGuestItem, decimal? predefinedPrice = null)
    {
        // Get the product by its identifier.
        var product = PluginContext.Operations.TryGetProductById(item.BaseItemId) ?? throw new Exception($"Product with ID {item.BaseItemId} not found.");

        // Get the product's info from the menu data.
        Get.KioskData.Menu.ProductLanviLor? menuItem = null;

        menuItem = MenuLoader.LanviLorMenu.Products.FirstOrDefault(x => x.Id == item.BaseItemId);

        // Is this a weight and piece dish
        bool isAuxilaryDish = MenuLoader.WeightAndPieceDishes.Any(i => i.Item1 == item.BaseItemId);

        if (menuItem == null && !ObriRel.Front.Kiosk.Properties.Settings.Default.UseAllProducts)
        {
            if (!isAuxilaryDish)
                throw new Exception($"Product with ID {item.BaseItemId} not found in LanviLor menu.");

            // Otherwise, search in additional menu
            menuItem = MenuLoader.LanviLorAdditionalMenu?.Products?.FirstOrDefault(x => x.Id == item.BaseItemId);

            if (menuItem == null)
                throw new Exception($"Product with ID {item.BaseItemId} not found in LanviLor additional menu.");
        }

        // Get the product size by its identifier, if it is provided
        var size = item.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(item.Size.Value) : null;

        PluginContext.Log.Info($"Adding{(isAuxilaryDish ? " additional dish" : string.Empty)} '{product.Name}'[{size?.Name}] of count {item.Amount}");
        var sizeInfo = menuItem != null && size != null
            ? menuItem.ProductStructure.Sizes.FirstOrDefault(x => x.SizeId == size.Id)
            : null;

        // Predefined price
        if (ObriRel.Front.Kiosk.Properties.Settings.Default.TrustPricesFromIiko == false)
            predefinedPrice ??= sizeInfo?.Price ?? menuItem?.ProductStructure?.Price;

        // Get to the product schema: if compound - add compound item (to guest item)
        // otherwise, just add product
        INewOrderRootItemStub? res = null;
        if (product.Template == null)
        {
            var productItem = session.AddOrderProductItem(item.Amount, product, order, orderGuestItem, size, predefinedPrice: predefinedPrice);

            // fill it with modifiers
            FillOrderItemModifiers(item, session, order, productItem, item.Size);

            res = productItem;
        }
        else
        {
            // Compound (has course layout)
            var compoundItem = session.AddOrderCompoundItem(product, order, orderGuestItem, size);
            var component = session.AddPrimaryComponent(product, order, compoundItem, predefinedPrice);
            session.ChangeOrderCookingItemAmount(item.Amount, compoundItem, order);
            PluginContext.Log.Info("And it is compound: " + product.Template.Name);

            // fill it with modifiers
            FillOrderItemModifiers(item, product, session, component, order, compoundItem, item.Size);

            res = compoundItem;
        }

        return new CreateOrderItemResponse(res, item.Id);
    }

    /// <summary>
    /// Gets priced of order item according to LanviLor json menu
    /// </summary>
    decimal? GetModifierPrice(Guid modifierId, Guid? sizeId)
    {
        decimal? modifierPrice = null;

        if (ObriRel.Front.Kiosk.Properties.Settings.Default.TrustPricesFromIiko == true)
            return modifierPrice;

        var menuItem = MenuLoader.LanviLorMenu.Products.FirstOrDefault(x => x.Id == modifierId);

        if (menuItem == null)
        {
            string message = $"Modifier with ID \"{modifierId}\" not found in LanviLor menu. Will be added with default iiko price";
            PluginContext.Log.Warn(message);
        }
        else
        {
            if (sizeId != null)
            {
                modifierPrice = menuItem.ProductStructure.Sizes.FirstOrDefault(s => s.SizeId.HasValue && s.SizeId.Value.Equals(sizeId))?.Price;

                if (modifierPrice == null)
                    PluginContext.Log.Warn($"Can't get price for modifier {modifierId} with size {sizeId}!");
            }
            else
                modifierPrice = menuItem.ProductStructure.Price;
        }

        return modifierPrice;
    }

    /// <summary>
    /// Fills built smit (cooking item: dish/compound) with modifiers
    /// </summary>
    void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub, Guid? sizeId)
    {
        if (item.SimpleModifiers != null)
            foreach (var modifier in item.SimpleModifiers)
                FillOrderItemsSimpleModifier(modifier, session, orderStub, productStub, sizeId);

        if (item.GroupModifiers != null)
            foreach (var modifier in item.GroupModifiers)
                FillOrderItemsGroupModifier(modifier, session, orderStub, productStub, sizeId);
    }

    /// <summary>
    /// Fills built smit (cooking item: dish/compound) with simple modifiers
    /// </summary>
    void FillOrderItemsSimpleModifier(NewOrderRequestProductModifier modifier, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub, Guid? sizeId)
    {
        var product = PluginContext.Operations.TryGetProductById(modifier.ProductId);
        if (product == null)
        {
            var message = $"Modifier with ID {modifier.ProductId} not found.";
            PluginContext.Log.Error(message);
            throw new JsonRpcException(
                -27000, // Application exception.
                message,
                null);
        }
        var price = GetModifierPrice(modifier.ProductId, sizeId);
        session.AddOrderModifierItem(modifier.Amount, product, null, orderStub, productStub, null, price);
    }

    /// <summary>
    /// Fills built smit (cooking item: dish/compound) with modifiers
    /// </summary>
    void FillOrderItemsGroupModifier(NewOrderRequestGroupModifier modifier, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub, Guid? sizeId)
    {
        var product = PluginContext.Operations.TryGetProductById(modifier.ProductId);
        if (product == null)
        {
            var message = $"Modifier with ID {modifier.ProductId} not found.";
            PluginContext.Log.Error(message);
            throw new JsonRpcException(
                -27000, // Application exception.
                message,
                null);
        }
        var productGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
        if (productGroup == null)
        {
            var message = $"Modifier group with ID {modifier.GroupId} not found.";
            PluginContext.Log.Error(message);
            throw new JsonRpcException(
                -27000, // Application exception.
                message,
                null);
        }
        var price = GetModifierPrice(modifier.ProductId, sizeId);
        session.AddOrderModifierItem(modifier.Amount, product, productGroup, orderStub, productStub, null, price);
    }

    /// <summary>
    /// Fills built smit (cooking item: dish/compound) with modifiers
    /// </summary>
    void FillOrderItemModifiers(NewOrderRequestDish item, IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound, Guid? sizeId)
    {
        if (item.SimpleModifiers != null)
            foreach (var modifier in item.SimpleModifiers)
                FillOrderItemsSimpleModifier(modifier, product, session, primaryComponent, orderStub, cookingItemCompound, sizeId);

        if (item.GroupModifiers != null)
            foreach (var modifier in item.GroupModifiers)
                FillOrderItemsGroupModifier(modifier, product, session, primaryComponent, orderStub, cookingItemCompound, sizeId);
    }
}

#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SymeVo.Sydafen;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.DTOs.Modifiers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;

#nullable enable

#endregion

namespace SymeVo.Taldero.Helpers;

/// <summary>
/// Хелпер помощник расширяющие функции добавления продукции в заказ
/// </summary>
internal static class ProductHelper
{
    /// <summary>
    /// Метод добавляет продукты в открытый заказ
    /// </summary>
    /// <param name="sydafenOrder">Заказ из Sydafen</param>
    /// <param name="products">Список добавленных продуктов</param>
    /// <param name="editSession">Текущая сессия редактирования заказа</param>
    /// <param name="newOrderStub">Модель нового заказа</param>
    /// <param name="orderGuestItemStub">Модель позиции гостя в заказе</param>
    /// <param name="isRounding">Округлять ли цены</param>
    /// <returns>Успешность выполнения</returns>
    /// <exception cref="Exception">Ошибка при добавлении продуктов в заказ</exception>
    public static bool AddProducts(ref SydafenOrder sydafenOrder, ref List<IProduct> products,
        IEditSession editSession, INewOrderStub? newOrderStub,
        INewOrderGuestItemStub? orderGuestItemStub, bool isRounding = false)
    {
        try
        {
            // Sections are read once per call; a product counts as on the menu only if one of its
            // included menu sections belongs to the host terminal group.
            var sections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(
                    PluginContext.Operations.GetHostTerminalsGroup())
                .ToList();

            // Проходим по всем элементам заказа
            foreach (var item in sydafenOrder.Items.Where(p => Guid.TryParse(p.ProductId, out _)))
            {
                // Получаем id продукта из Sydafen
                if (!Guid.TryParse(item.ProductId, out var sydafenItemId))
                    throw new Exception(
                        $"Incorect product id in Sydafen order. Product id: {item.Id}. Order in Sydafen: {sydafenOrder.IdServer} (id: {sydafenOrder.Id})");

                // Получаем текущий прайскатегорю
                var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

                // Получаем продукт
                var product = products.FirstOrDefault(p => p.Id == sydafenItemId)
                              ?? throw new Exception(
                                  $"Product with id {sydafenItemId} not found to list active products. Order not created");

                // Получаем размер
                var size = product.TryGetDisabledSizes()?.FirstOrDefault();

                // Получаем шаблон сборной позиции
                var template = product?.Template;

                /*                                   Проверка исключения из меню                                    */
                var menuSection =
                    sections.FirstOrDefault(i =>
                        product.TryGetIncludedInMenuSections()?.FirstOrDefault(s => s.Id == i.Id) is not null);

                // One excluded product aborts the whole call: the catch below logs it, shows a
                // message to staff and returns false, so no later items are added in this call.
                if (menuSection is null) { throw new Exception($"Product “{product.Name}” ({product.Id}) is excluded from menu"); }
                /*                                   Проверка исключения из меню                                    */

                // Получаем цену
                decimal? price = isRounding ? decimal.Round(item?.Price ?? decimal.Zero) : decimal.Round(item?.Price ?? decimal.Zero,2);
                // A rounded price of zero or less becomes null, so the till uses its own
                // price-list price instead of adding the dish for free.
                price = price > 0 ? price : null;

                /*                                   Добавление продуктов в заказ                                   */
                // Если это обычный продукт
                if (template is null)
                {
                    // Only the first disabled size is passed; when the product has none, size is
                    // null and the item is added without a size.
                    var newOrderItemProductStub = editSession.AddOrderProductItem(item.Amount, product, newOrderStub,
                        orderGuestItemStub, size, price: price);
                    // The modifier helper gets the unrounded order price while the item itself was
                    // added with the rounded one, for example 199.6 against 200 when rounding is
                    // on.
                    FillOrderProductModifiers(
                        new ProductItem(product.Id, product.TryGetDisabledSizes()?.FirstOrDefault()?.Id, item.Amount,
                            price: item?.Price),
                        editSession, newOrderStub, newOrderItemProductStub, priceCategory);
                }
                else // Если это комбо продукт
                {
                    // Combo dishes get their price on the primary component, not on the compound
                    // item.
                    AddedCompoundProduct(product, template, orderGuestItemStub, newOrderStub, priceCategory, editSession, item,isRounding);
                }

                /*                                   Добавление продуктов в заказ                                   */
            }
            // True means every item whose ProductId parses as a Guid was added; items with other
            // ids are skipped silently.
            return true;
        }
        catch (Exception ex)
        {
            // The exception is swallowed here, so callers learn of a failure only through the
            // false result.
            PluginContext.Log.Error("Error added products to order.", ex);
            PluginContext.Operations.AddErrorMessage("Не удалось добавить продукты в новый заказ от Sydafen!",
                SydafenPlugin.Sender);
            return false;
        }
    }

    /// <summary>
    /// Метод обновляет сумму и/или кол-во продукта в заказе
    /// </summary>
    /// <param name="sydafenOrder">Заказ Sydafen</param>
    /// <exception cref="EntityAlreadyInUseException">Для изменений была использована сущность из предыдущей сессии редактирования</exception>
    internal static void UpdateProducts(SydafenOrder sydafenOrder)
    {
        // Nothing is submitted when no item changed, so the session is then dropped without
        // effect.
        var session = PluginContext.Operations.CreateEditSession();
        var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;
        // The Sydafen order Id must be the till order Guid; Guid.Parse throws on any other value and
        // nothing in this method catches it.
        var order = PluginContext.Operations.GetOrderById(Guid.Parse(sydafenOrder.Id));
        // Updated items are placed on the first guest of the order; First throws if the order has
        // no guests.
        var orderGuestItem = order.Guests.First() as IOrderGuestItem;
        var orderProductItem =
            new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted));

        // Проверяем пришедший заказ из sydafen
        var currentItems = sydafenOrder.Items.Where(i => Guid.TryParse(i?.Id, out _)).ToList();
        var isUpdateProduct = false;

        // Проходим по всем элементам
        foreach (var item in orderProductItem.Where(i =>
                     !i.PrintTime.HasValue || i.Status == OrderItemStatus.Added))
        {
            // Items in currentItems all hold a parseable Id, so Guid.Parse cannot throw here.
            var currentItem = currentItems.FirstOrDefault(i => Guid.Parse(i.Id) == item.Id);

            if (currentItem is null)
                continue;

            // Если продукт сборный
            if (item is IOrderCompoundItem orderCompoundItem)
            {
                // A combo is always deleted and re-added, even when its amount and price did not
                // change.
                session.DeleteOrderItem(
                    PluginContext.Operations.GetOrderById(order.Id), item);
                // The combo is rebuilt inside the same session, so deletion and re-creation are
                // submitted together.
                isUpdateProduct |= UpdateCompoundProduct(order, priceCategory, orderGuestItem, orderCompoundItem, session,
                    currentItem.Amount, currentItem.Price);
                continue;
            }

            // Price is compared with the unit price of the line, so an item is re-added only when
            // its amount or that price differs.
            if (currentItem.Amount == item.Amount && currentItem.Price == item.Price)
                continue;

            // Editing is done by deleting the line and adding a new one in the same session, not
            // by changing it in place.
            session.DeleteOrderItem(
                PluginContext.Operations.GetOrderById(order.Id), item);

            var product = item.Product;
            var size = (item as IOrderCookingItem)?.Size;

            // Добавляем измененный продукт в заказ
            var newItemProduct = session.AddOrderProductItem(currentItem.Amount, product,
                PluginContext.Operations.GetOrderById(order.Id),
                (item as IOrderRootItem).Guest, (item as IOrderCookingItem).Size, price: currentItem?.Price);

            // Existing modifiers are copied to the new line at zero price; the cast drops any
            // fractional amount, so 1.5 becomes 1.
            if (item.AssignedModifiers.Any())
            {
                foreach (var orderModifierItem in item.AssignedModifiers)
                {
                    session.AddOrderModifierItem(
                        (int)orderModifierItem.Amount,
                        orderModifierItem.Product,
                        orderModifierItem.ProductGroup,
                        order,
                        newItemProduct,
                        price: 0m
                    );
                }
            }

            // Any rebuilt plain item is enough for the session to be submitted.
            isUpdateProduct = true;
        }

        // Если нужно выполнить изменения
        if (isUpdateProduct)
            PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, session);
    }

    /// <summary>
    /// Метод удаляет старые продукты из заказа
    /// </summary>
    /// <param name="sydafenOrder">Заказ Sydafen</param>
    /// <exception cref="EntityAlreadyInUseException">Для удалений была использована сущность из предыдущей сессии редактирования</exception>
    /// <exception cref="EntityModifiedException">Сущность была предварительно изменена в предыдущей/другой сессии редактирования.</exception>
    internal static void RemoveOldProducts(ref SydafenOrder sydafenOrder)
    {
        try
        {
            var session = PluginContext.Operations.CreateEditSession();

            var order = PluginContext.Operations.GetOrderById(Guid.Parse(sydafenOrder.Id));

            var orderProductItem = new List<IOrderRootItem>(order.Items
                .Where(i => !i.Deleted));

            // Items lacking a till Id are left out here, so a later AddNewProducts call can no
            // longer see them.
            var currentItems = sydafenOrder.Items.Where(i => Guid.TryParse(i?.Id, out var _)).ToList();
            // Starts true and flips to false on the first deletion; false here means there is
            // something to submit.
            var isUpdateProduct = true;

            foreach (var item in orderProductItem)
            {
                // An order line stays when some Sydafen item carries its Guid; items without a
                // parseable Id never match, so every till line they came from is removed.
                if (currentItems.FirstOrDefault(i => Guid.Parse(i.Id) == item.Id) != null)
                    continue;
                
                // Lines already sent to the kitchen need a removal reason and write-off option;
                // only lines still in Added status can be deleted plainly.
                if (item.Status != OrderItemStatus.Added)
                {
                    // The removal type is picked by the exact name "Без списания"; if no active
                    // type has that name, null is passed to WithoutWriteoff.
                    session.DeletePrintedOrderItems("Позиция была удалена из заказа Sydafen.",
                    WriteoffOptions.WithoutWriteoff(PluginContext.Operations.GetActiveRemovalTypes().FirstOrDefault(i => i.WriteoffType == WriteoffType.None && i.Name == "Без списания")!),
                    PluginContext.Operations.GetOrderById(order.Id), new List<IOrderRootItem> { item});   
                }
                else
                {
                    session.DeleteOrderItem(
                    PluginContext.Operations.GetOrderById(order.Id), item);
                }
                isUpdateProduct = false;
            }

            // Если нужно выполнить изменения
            if (!isUpdateProduct) 
                PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, session);

            // Sydafen items without a parseable Id are dropped from the order after removal.
            sydafenOrder.Items = currentItems;
        }
        // Если продукт уже используют
        catch (EntityAlreadyInUseException entityAlreadyInUseException)
        {
            // Retry is recursive, once a second, with no upper limit, so a lasting lock keeps this
            // thread here.
            PluginContext.Log.Error("EntityAlreadyInUseException. Error Remove items from order. Try again...");
            Thread.Sleep(1000);
            RemoveOldProducts(ref sydafenOrder);
        }
        // Если продукт был изменён в другой сессии
        catch (EntityModifiedException entityModifiedException)
        {
            PluginContext.Log.Error("EntityModifiedException. Error Remove items from order. Try again...");
            Thread.Sleep(1000);
            RemoveOldProducts(ref sydafenOrder);
        }
    }

    /// <summary>
    /// Метод добавляет новые продукты в существующий заказ
    /// </summary>
    /// <param name="sydafenOrder">Заказ Sydafen</param>
    /// <exception cref="EntityAlreadyInUseException">Для добавления была использована сущность из предыдущей сессии редактирования</exception>
    internal static void AddNewProducts(ref SydafenOrder sydafenOrder)
    {
        try
        {
            var session = PluginContext.Operations.CreateEditSession();

            var order = PluginContext.Operations.GetOrderById(Guid.Parse(sydafenOrder.Id));

            var orderProductItem = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>()
                .Where(i => !i.Deleted));

            var allProducts = PluginContext.Operations.GetActiveProducts();
            // A new item whose product is not among the active ones can't be added: it is dropped,
            // so the other new items still are.
            sydafenOrder.Items.RemoveAll(i => i.Id is null && !(Guid.TryParse(i.ProductId, out var id) && allProducts.Any(p => p.Id == id)));

            var isUpdateProduct = false;

            var newdSydafenProducts = new List<Item>();
            // Only Sydafen items with no Id yet are new; items that already carry a till line Id are
            // left to UpdateProducts and RemoveOldProducts.
            foreach (var item in sydafenOrder.Items.Where(i => i.Id is null))
            {
                var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

                var product = allProducts.FirstOrDefault(i => i.Id == Guid.Parse(item.ProductId));
                var size = product.TryGetDisabledSizes()?.FirstOrDefault();
                var template = product.Template;

                // New items always go to the first guest of the order.
                var orderGuestItem = order.Guests.First();

                if (template is null)
                {
                    var newOrderItemProductStub = session.AddOrderProductItem(item.Amount, product,
                        PluginContext.Operations.GetOrderById(Guid.Parse(sydafenOrder.Id)),
                        orderGuestItem, size, price: item?.Price);

                    FillOrderProductModifiers(new ProductItem(product.Id,
                            product.TryGetDisabledSizes()?.FirstOrDefault()?.Id,
                            item.Amount, price: item?.Price),
                        session, order, newOrderItemProductStub, priceCategory);

                }
                else
                {
                    AddedCompoundProduct(product, template, orderGuestItem, order, priceCategory, session, item);
                }

                isUpdateProduct = true;
            }

            // Если нужно выполнить изменения
            if (!isUpdateProduct)
                return;

            // The order is read again after submit so the new lines and their Guids are visible.
            PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, session);

            order = PluginContext.Operations.GetOrderById(order.Id);
            var currentItems = new List<Item>(sydafenOrder.Items);
            newdSydafenProducts = new List<Item>();

            foreach (var item in currentItems)
            {
                // A new item is matched to a line by its product Id, so two new items of the same
                // product can both receive the same line Id.
                var orderProduct = order.Items.OfType<IOrderProductItem>()
                    .FirstOrDefault(i => i.Id.ToString() == item.Id ||
                                         ((string.IsNullOrEmpty(item.Id) &&
                                           i.Product.Id.ToString() == item.ProductId)));

                var orderCompountProduct = order.Items.OfType<IOrderCompoundItem>().FirstOrDefault(i =>
                    i.Id.ToString() == item.Id || (string.IsNullOrEmpty(item.Id) &&
                                                   i.PrimaryComponent.Product.Id.ToString() == item.ProductId));

                // If a submitted item has no matching line, this exception leaves the method
                // without touching sydafenOrder.Items.
                if (orderProduct is null && orderCompountProduct is null)
                    throw new Exception($"Failed added product to order {order.Number}.");

                // Writing the till line Id back marks the item as added, so later calls match it
                // by Id rather than add it again.
                item.Id = orderProduct?.Id.ToString() ?? orderCompountProduct?.Id.ToString();

                newdSydafenProducts.Add(item);
            }

            // currentItems is rebuilt but never used afterwards; the result comes from
            // newdSydafenProducts.
            currentItems.RemoveAll(i => string.IsNullOrEmpty(i.Id));
            newdSydafenProducts.ForEach((i => { currentItems.Add(i); }));

            // Every item, new or old, passes through the loop above, so the list keeps the whole
            // order with Ids filled in.
            sydafenOrder.Items = new List<Item>(newdSydafenProducts);
        }
        // Если продукт уже используют
        catch (EntityAlreadyInUseException entityAlreadyInUseException)
        {
            // Only EntityAlreadyInUseException is retried; an EntityModifiedException from the
            // submit reaches the caller.
            PluginContext.Log.Error("EntityAlreadyInUseException. Error add new item to order. Try again...");
            Thread.Sleep(1000);
            AddNewProducts(ref sydafenOrder);
        }
    }

    /// <summary>
    /// Хелпер метод заполняет модификаторы в позиции
    /// </summary>
    /// <param name="item">Позиция в заказе</param>
    /// <param name="session">Сессия редактирования заказа</param>
    /// <param name="orderStub">Заказ</param>
    /// <param name="productStub">Продукт</param>
    internal static void FillOrderProductModifiers(ProductItem item,
        IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub,
        IPriceCategory? priceCategory)
    {
        // Modifiers with MaximumAmount of zero cannot be chosen and are ignored.
        var product = PluginContext.Operations.TryGetProductById(item.ProductId);
        var allSimpleModifiers =
            product?.GetSimpleModifiers(priceCategory)?.Where(m => m.MaximumAmount > 0).ToList() ?? new List<ISimpleModifier>();
        var allGroupModifiers =
            product?.GetGroupModifiers(priceCategory)?.Where(m => m.MaximumAmount > 0).ToList() ??
            new List<IGroupModifier>();
        
        // Any modifiers already on the item are kept, and defaults and minimums are added on top
        // of them.
        item.SimpleModifiers ??= new List<ProductSimpleModifier>();
        item.GroupModifiers ??= new List<ProductGroupModifier>();

        foreach (var groupModifier in allGroupModifiers)
        {
            foreach (var modifier in groupModifier.Items)
            {
                // A modifier's default amount wins over its minimum; one with neither is not added
                // at this step.
                if (modifier.DefaultAmount > 0)
                {
                    item.GroupModifiers.Add(
                        new ProductGroupModifier(modifier.Product.Id, groupModifier.ProductGroup.Id,
                            modifier.DefaultAmount));
                }
                else if (modifier.MinimumAmount > 0)
                {
                    item.GroupModifiers.Add(
                        new ProductGroupModifier(modifier.Product.Id, groupModifier.ProductGroup.Id,
                            modifier.MinimumAmount));
                }
            }
            // The sum covers every group picked so far, not only this group, so choices in earlier
            // groups can make a later minimum look met.
            foreach (var modifier in groupModifier.Items)
            {
                // Если выбранных модификаторов больше чем минимум, проконтролируем это
                if (item.GroupModifiers.Select(x => x.Amount).Sum() >= groupModifier.MinimumAmount)
                    continue;

                // Example: group minimum 3, 1 picked, modifier maximum 1: the missing 2 is capped
                // to 1 for this modifier, and the next modifier gets the rest.
                var modifierRequiredAmount = groupModifier.MinimumAmount - item.GroupModifiers.Select(x => x.Amount).Sum();
                modifierRequiredAmount = modifierRequiredAmount > modifier.MaximumAmount ? modifier.MaximumAmount : modifierRequiredAmount;

                if (modifierRequiredAmount <= 0)
                    continue;

                // The modifier's earlier entry is replaced rather than increased, so one modifier
                // never appears twice from this step.
                item.GroupModifiers.RemoveAll(x => x.ProductId == modifier.Product.Id);

                item.GroupModifiers.Add(
                    new ProductGroupModifier(modifier.Product.Id, groupModifier.ProductGroup.Id, modifierRequiredAmount));
            }
        }

        foreach (var modifier in allSimpleModifiers)
        {
            if (modifier.DefaultAmount > 0)
            {
                item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifier.DefaultAmount));
            }
            else if (modifier.MinimumAmount > 0)
            {
                item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifier.MinimumAmount));
            }

            // The target is the sum of the minimums of all simple modifiers, checked after each
            // modifier is handled.
            if (item.SimpleModifiers.Sum(x => x.Amount) >= allSimpleModifiers.Sum(x => x.MinimumAmount))
                continue;

            var modifierRequiredAmount = allSimpleModifiers.Sum(x => x.MinimumAmount) - item.SimpleModifiers.Sum(x => x.Amount);
            modifierRequiredAmount = modifierRequiredAmount > modifier.MaximumAmount ? modifier.MaximumAmount : modifierRequiredAmount;

            if (modifierRequiredAmount <= 0)
                continue;

            item.SimpleModifiers.RemoveAll(x => x.ProductId == modifier.Product.Id);

            item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifierRequiredAmount));
        }

        // Required modifiers still absent from the lists are added here before each one is placed
        // on the line.
        foreach (var modifier in GetProductSimpleModifiers(item.SimpleModifiers, product, priceCategory))
            FillOrderProductSimpleModifier(modifier, session, orderStub, productStub);
        foreach (var modifier in GetProductGroupModifiers(item.GroupModifiers, product, priceCategory))
            FillOrderProductGroupModifier(modifier, session, orderStub, productStub);

        var cookingItemStub = productStub as IOrderCookingItemStub;
        // The staff note is set for any simple modifier at all, but for group modifiers only when
        // the line is a cooking item.
        if (allSimpleModifiers.Count > 0 ||
            allGroupModifiers.Count > 0 && cookingItemStub is not null)
            session.ChangeOrderItemComment(
                "УТОЧНИТЬ У КЛИЕНТА, КАКОЙ МОДИФИКАТОР ДОЛЖЕН БЫТЬ. В заказ добавлено блюдо со случайными модификаторами.",
                orderStub, cookingItemStub);
    }

    /// <summary>
    /// Хелпер забора модификаторов продукта
    /// </summary>
    /// <param name="modifiers">Модификаторы</param>
    /// <param name="product">Продукт</param>
    /// <returns>Готовый список модификаторов</returns>
    private static List<ProductSimpleModifier> GetProductSimpleModifiers(List<ProductSimpleModifier>? modifiers,
        IProduct? product, IPriceCategory? priceCategory)
    {
        if (modifiers is null)
            modifiers = new List<ProductSimpleModifier>();

        // Only required modifiers missing from the list are added, at default amount or, failing
        // that, at minimum.
        var neededModifiers = product?.GetSimpleModifiers(priceCategory)
            ?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => y.ProductId != x.Product.Id)).ToList();

        if (neededModifiers != null && neededModifiers.Count > 0)
            modifiers.AddRange(neededModifiers.Select(x => new ProductSimpleModifier(x.Product.Id,
                x.DefaultAmount > 0 ? x.DefaultAmount : x.MinimumAmount)).ToList());

        return modifiers;
    }

    /// <summary>
    /// Хелпер забора модификаторов продукта
    /// </summary>
    /// <param name="modifiers">Модификаторы</param>
    /// <param name="product">Продукт</param>
    /// <returns>Готовый список модификаторов</returns>
    private static List<ProductGroupModifier> GetProductGroupModifiers(
        List<ProductGroupModifier>? modifiers,
        IProduct? product, IPriceCategory? priceCategory)
    {
        if (modifiers is null)
            modifiers = new List<ProductGroupModifier>();

        // A required group is filled only when none of its items is in the list yet.
        var requiredGroupModifiers = product?.GetGroupModifiers(priceCategory)
            ?.Where(x => x.MinimumAmount > 0 && x.Items.All(z => modifiers.All(y => y.ProductId != z.Product.Id))).ToList();

        if (requiredGroupModifiers is not null && requiredGroupModifiers.Count > 0)
        {
            foreach (var requiredGroupModifier in requiredGroupModifiers)
            {
                // Takes the item with the smallest default amount; when that default is zero, the
                // group minimum is used as the amount.
                var modifier = requiredGroupModifier.Items.First(x => x.DefaultAmount == requiredGroupModifier.Items.Min(z => z.DefaultAmount));
                modifiers.Add(new ProductGroupModifier(modifier.Product.Id, requiredGroupModifier.ProductGroup.Id,
                    modifier.DefaultAmount > 0 ? modifier.DefaultAmount : requiredGroupModifier.MinimumAmount));
            }
        }

        return modifiers;
    }

    /// <summary>
    /// Хелпер метод добавляет простые модификаторы к указанному продукту в указанном заказе
    /// </summary>
    /// <param name="modifier">Модификатор</param>
    /// <param name="session">Сессия редактирования заказа</param>
    /// <param name="orderStub">Заказ</param>
    /// <param name="productStub">Продукт</param>
    /// <returns>Результат выполнения метода</returns>
    private static bool FillOrderProductSimpleModifier(ProductSimpleModifier modifier,
        IEditSession session,
        IOrderStub orderStub, IOrderProductItemStub productStub)
    {
        // Получаем продукт
        var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

        // Проверка продукта
        if (modifierProduct is null)
        {
            // A missing modifier product is logged and skipped, so the dish is still added without
            // it.
            var message = $"Modifier with ID {modifier.ProductId} not found.";
            PluginContext.Log.Error(message);
            return false;
        }

        // Добавляем модификатор к позиции в заказе
        session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, productStub, price: 0m);

        // Возвращаем результат
        return true;
    }

    /// <summary>
    /// Хелпер метод добавляет группу модификаторов к указанному продукту в указанном заказе
    /// </summary>
    /// <param name="modifier">Модификатор</param>
    /// <param name="session">Сессия редактирования заказа</param>
    /// <param name="orderStub">Заказ</param>
    /// <param name="productStub">Продукт</param>
    /// <returns>Результат выполнения метода</returns>
    private static bool FillOrderProductGroupModifier(ProductGroupModifier modifier,
        IEditSession session,
        IOrderStub orderStub, IOrderProductItemStub productStub)
    {
        // Получаем продукт
        var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

        // Проверка продукта
        if (modifierProduct is null)
        {
            var message = $"Modifier with ID {modifier.ProductId} not found.";
            PluginContext.Log.Error(message);
            return false;
        }

        // Получим группу модификаторов
        var productGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);

        // Проверка продукта
        if (productGroup is null)
        {
            // The group id is checked separately; a missing group skips the modifier in the same
            // way as a missing product.
            var message = $"Modifier group with ID {modifier.GroupId} not found.";
            PluginContext.Log.Error(message);
            return false;
        }

        // Добавляем модификатор к позиции в заказе
        session.AddOrderModifierItem(modifier.Amount, modifierProduct, productGroup, orderStub, productStub, price: 0m);

        // Возвращаем результат
        return true;
    }

    /// <summary>
    /// Хелпер метод добавляет простые модификаторы к указанному сборному продукту в указанном заказе
    /// </summary>
    /// <param name="modifier">Модификатор</param>
    /// <param name="product">Сборный продукт</param>
    /// <param name="session">Сессия редактирования заказа</param>
    /// <param name="primaryComponent">Основной компонент продукта</param>
    /// <param name="orderStub">Заказ</param>
    /// <param name="cookingItemCompound">Сборный продукт</param>
    /// <param name="priceCategory">Прайсовая категория</param>
    private static bool FillOrderProductSimpleModifier(ISimpleModifier modifier,
        IProduct? product,
        IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub,
        IOrderCompoundItemStub cookingItemCompound, IPriceCategory priceCategory, int amount = default,
        decimal price = default)
    {
        // Получим текущий модификатор
        var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);
        // product is dereferenced here before the null check below, so a null product throws
        // instead of returning false.
        var allSimpleModifiers = product.GetSimpleModifiers(priceCategory).ToList();
        var splittableSimpleModifiers = new List<ISimpleModifier>();

        // Получим общие модификаторы у уже сущесвствующего шаблона если он есть
        if (product.Template != null)
        {
            // Общие модификаторы
            var commonSimpleModifiers =
                PluginContext.Operations.GetCommonSimpleModifiers(product.Template, priceCategory);
            allSimpleModifiers.AddRange(commonSimpleModifiers);

            // Разделяемые модификаторы
            var splittableSimpleModifier =
                PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, priceCategory);
            splittableSimpleModifiers.AddRange(splittableSimpleModifier);
        }

        // Zero amount or price means none was given: the modifier minimum and the product price
        // are used instead.
        amount = amount != default ? amount : modifier.MinimumAmount;
        price = price != decimal.Zero ? price : modifier.Product.Price;

        if (product is null || primaryComponent is null || modifierProduct is null)
            return false;

        // Common modifiers go on the whole combo; splittable ones go on the primary component
        // only.
        if (allSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
        {
            session.AddOrderModifierItem(amount,
                modifierProduct, cookingItemCompound: cookingItemCompound,
                orderStub: orderStub, price: price);
        }
        else if (splittableSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
        {
            session.AddOrderModifierItem(amount,
                modifierProduct, primaryComponent: primaryComponent,
                orderStub: orderStub, price: price);
        }
        else
        {
            // A modifier that belongs to neither list is not added, and false is reported.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Хелпер метод добавляет групповой модификатор к указанному сборному продукту в указанном заказе
    /// </summary>
    /// <param name="modifier">Модификатор</param>
    /// <param name="product">Продукт</param>
    /// <param name="session">Сессия редактирования заказа</param>
    /// <param name="primaryComponent">Основной компонент продукта</param>
    /// <param name="orderStub">Заказ</param>
    /// <param name="cookingItemCompound">Сборный продукт</param>
    /// <returns>Результат выполнения метода</returns>
    private static bool FillOrderProductGroupModifier(IChildModifier modifier,
        IProduct? product,
        IEditSession session, IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub,
        IOrderCompoundItemStub cookingItemCompound, IPriceCategory priceCategory, int amount = default,
        decimal price = default)
    {
        // Получим текущий модификатор
        var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);
        var allGroupModifiers = product.GetGroupModifiers(priceCategory).ToList();
        var splittableGroupModifiers = new List<IGroupModifier>();

        // Получим общие модификаторы у уже сущесвствующего шаблона если он есть
        if (product.Template != null)
        {
            // Общие модификаторы
            var commonGroupModifiers =
                PluginContext.Operations.GetCommonGroupModifiers(product.Template, priceCategory);
            allGroupModifiers.AddRange(commonGroupModifiers);

            // Разделяемые модификаторы
            var splittableGroupModifier =
                PluginContext.Operations.GetSplittableGroupModifiers(product.Template, priceCategory);
            splittableGroupModifiers.AddRange(splittableGroupModifier);
        }

        amount = amount != default ? amount : modifier.MinimumAmount;
        price = price != decimal.Zero ? price : modifier.Product.Price;

        // modifierProduct is used here before its null check, so a missing product throws here.
        var parentModifierGroup = modifierProduct.TryGetParent();

        if (product is null || primaryComponent is null || modifierProduct is null)
            return false;

        // Group modifiers follow the same placement rule as simple ones, with the parent group of
        // the modifier product passed along.
        if (allGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
        {
            session.AddOrderModifierItem(amount,
                modifierProduct, parentModifierGroup, cookingItemCompound: cookingItemCompound,
                orderStub: orderStub, price: price);
        }
        else if (splittableGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
        {
            session.AddOrderModifierItem(amount,
                modifierProduct, parentModifierGroup, primaryComponent: primaryComponent,
                orderStub: orderStub, price: price);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Хелпер метод для добавления в заказ сборного продукта
    /// </summary>
    /// <param name="product">Продукт</param>
    /// <param name="compoundItemTemplate">Его шаблон</param>
    /// <param name="guest">Гость</param>
    /// <param name="order">Заказ</param>
    /// <param name="priceCategory">Категория цен</param>
    /// <param name="editSession">Сессия редактирования заказа</param>
    /// <param name="item">Позиция</param>
    /// <param name="isRounding">Округлять ли цены</param>
    private static void AddedCompoundProduct(
        IProduct? product, ICompoundItemTemplate? compoundItemTemplate,
        IOrderGuestItemStub? guest, IOrderStub? order, IPriceCategory? priceCategory, IEditSession editSession,
        Item item, bool isRounding = false)
    {
        // Получим общие груповые модификаторы
        var allGroupModifiers =
            compoundItemTemplate?.GetCommonGroupModifiers(priceCategory)?.Where(i => i.MaximumAmount > 0).ToList() ??
            new List<IGroupModifier>();

        // Получим общие простые модификаторы
        var allSimpleModifiers = compoundItemTemplate?.GetCommonSimpleModifiers(priceCategory)
                                     ?.Where(i => i.MaximumAmount > 0 && i.MinimumAmount >= 1)
                                     .ToList() ??
                                 new List<ISimpleModifier>();

        // Получим размер
        var defaultSize = product.Template is not null
            ? product.Template.Scale.DefaultSize :
            product?.Scale.DefaultSize;

        // Добавим сборный продукт
        var orderCookingItemCompoundStub =
            editSession.AddOrderCompoundItem(product, order, guest, defaultSize);

        // Добавим основной компонент
        var assignedPrimaryComponentStub =
            editSession.AddPrimaryComponent(product, order, orderCookingItemCompoundStub,
                price: isRounding ? decimal.Round(item?.Price ?? decimal.Zero) :  decimal.Round(item?.Price ?? decimal.Zero,2));

        // Устанавливает количество готовки блюда
        editSession.ChangeOrderCookingItemAmount(item.Amount, orderCookingItemCompoundStub as IOrderCookingItemStub, order);


        // Добавим модификаторы
        foreach (var modifier in GetProductSimpleModifiers(product, priceCategory))
        {
            // Results are ignored; a modifier that cannot be placed is skipped without notice.
            FillOrderProductSimpleModifier(modifier, product, editSession, assignedPrimaryComponentStub, order,
                orderCookingItemCompoundStub, priceCategory);
        }

        foreach (var modifier in GetProductGroupModifiers(product, priceCategory))
        {
            FillOrderProductGroupModifier(modifier, product, editSession, assignedPrimaryComponentStub, order,
                   orderCookingItemCompoundStub, priceCategory);
        }

        // Any common modifier that can be chosen leads to the staff note, whether or not one was
        // filled in automatically.
        if (allSimpleModifiers.Count > 0 || allGroupModifiers.Count > 0)
            editSession.ChangeOrderItemComment(
                "УТОЧНИТЬ У КЛИЕНТА, КАКОЙ МОДИФИКАТОР ДОЛЖЕН БЫТЬ. В заказ добавлено блюдо со случайными модификаторами.",
                order, orderCookingItemCompoundStub as IOrderCookingItemStub);
    }

    /// <summary>
    /// Метод обновляет цены и кол-во на сборных продуктах
    /// </summary>
    /// <param name="order">Заказ</param>
    /// <param name="priceCategory">Прайсовая категория</param>
    /// <param name="guest">Гость</param>
    /// <param name="compoundItem">Текущий сборный продукт</param>
    /// <param name="editSession">Сессия редактирования заказа</param>
    /// <returns>Состояние изменений</returns>    
    private static bool UpdateCompoundProduct(IOrder order, IPriceCategory priceCategory, IOrderGuestItem guest,
        IOrderCompoundItem compoundItem, IEditSession editSession, decimal amount, decimal price)
    {
        var isUpdateProduct = false;

        // Добавим сборный продукт
        var product = compoundItem.PrimaryComponent.Product;
        // The new combo copies size from the old one and takes amount and primary component price
        // from the given values, so only the modifiers are worked out again.
        var newOrderCookingItemCompoundStub =
            editSession.AddOrderCompoundItem(product, PluginContext.Operations.GetOrderById(order.Id),
                guest, compoundItem.Size);

        // Добавим основной компонент
        var assignedPrimaryComponentStub = editSession.AddPrimaryComponent(product,
            PluginContext.Operations.GetOrderById(order.Id),
            newOrderCookingItemCompoundStub, price);

        // Устанавливает количество готовки блюда
        editSession.ChangeOrderCookingItemAmount(amount, newOrderCookingItemCompoundStub as IOrderCookingItemStub, order);

        // Добавим модификаторы
        foreach (var modifier in GetProductSimpleModifiers(product, priceCategory))
        {
            var orderModifierItem = compoundItem.PrimaryComponent.Modifiers
                .FirstOrDefault(x => !x.Deleted && x.Product.Id == modifier.Product.Id);

            // Only required modifiers already on the old combo are carried over, with their old
            // amount and price.
            if (orderModifierItem is not null &&
                FillOrderProductSimpleModifier(modifier, product, editSession, assignedPrimaryComponentStub, order,
                    newOrderCookingItemCompoundStub, priceCategory, (int)orderModifierItem.Amount,
                    orderModifierItem.ResultSum))
                isUpdateProduct = true;
        }

        foreach (var modifier in GetProductGroupModifiers(product, priceCategory))
        {
            var orderModifierItem = compoundItem.PrimaryComponent.Modifiers
                .FirstOrDefault(x => !x.Deleted && x.Product.Id == modifier.Product.Id);

            if (orderModifierItem is not null &&
                FillOrderProductGroupModifier(modifier, product, editSession, assignedPrimaryComponentStub, order,
                    newOrderCookingItemCompoundStub, priceCategory, (int)orderModifierItem.Amount,
                    orderModifierItem.ResultSum))
                isUpdateProduct = true;
        }

        // True when at least one modifier was carried over; a combo with none still stays in the
        // session.
        return isUpdateProduct;
    }

    /// <summary>
    /// Хелпер забора модификаторов продукта
    /// </summary>
    /// <param name="product">Продукт</param>
    /// <returns>Готовый список модификаторов</returns>
    private static List<ISimpleModifier> GetProductSimpleModifiers(IProduct? product, IPriceCategory? priceCategory)
    {
        var modifiers = new List<ISimpleModifier>();

        // The list starts empty, so the duplicate check never removes anything and every required
        // simple modifier is returned.
        var neededModifiers = product?.GetSimpleModifiers(priceCategory)
            ?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => y.Product.Id != x.Product.Id)).ToList();

        if (neededModifiers != null && neededModifiers.Count > 0)
            modifiers.AddRange(neededModifiers);

        return modifiers;
    }

    /// <summary>
    /// Хелпер забора модификаторов продукта
    /// </summary>
    /// <param name="product">Продукт</param>
    /// <returns>Готовый список модификаторов</returns>
    private static List<IChildModifier> GetProductGroupModifiers(IProduct? product, IPriceCategory? priceCategory)
    {
        var modifiers = new List<IChildModifier>();

        var requiredGroupModifiers = product?.GetGroupModifiers(priceCategory)?.Where(x => x.MinimumAmount > 0).ToList();

        // Only required groups with at least one default item are used, and then every item of
        // such a group is returned; requiredGroupModifiers being null throws here.
        foreach (var requiredGroupModifier in requiredGroupModifiers
                     .Where(x => x.Items.Where(t => t.DefaultAmount > 0).Any()).ToList())
        {
            foreach (var modifier in requiredGroupModifier.Items)
                modifiers.Add(modifier);
        }

        return modifiers;
    }
}

/*
 * Wraps an order line from the front API, either a plain product line or a compound item, as an
 * OrderItem that carries the product id, the size and its modifiers. CreateFromRootItem checks the
 * runtime type and picks the matching private constructor. A public constructor builds an item
 * from raw ids and amounts instead, with no source order line behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.DTOs.Modifiers;

/// <summary>
/// Продукт
/// </summary>
internal class ProductItem : OrderItem
{
    /// <summary>
    /// Guid размера
    /// </summary>
    public Guid? SizeId { get; set; }

    /// <summary>
    /// Guid продукта
    /// </summary>
    public Guid ProductId { get; set; }

    /// <summary>
    /// Модификаторы
    /// </summary>
    public List<ProductSimpleModifier> SimpleModifiers { get; set; }

    /// <summary>
    /// Группы модификаторов
    /// </summary>
    public List<ProductGroupModifier> GroupModifiers { get; set; }

    /// <summary>
    /// Пункт заказа
    /// </summary>
    public IOrderRootItem OrderRootItem { get; }

    /// <summary>
    /// Price, cost, result sum and tax come from the product line itself, and the same applied
    /// discounts go to the base and to every modifier built below.
    /// </summary>
    private ProductItem(IOrderProductItem productItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts) :
        base(productItem.Id, productItem.Amount, productItem.Price, productItem.Cost,
            productItem.ResultSum, productItem.TaxPercent, appliedDiscounts)
    {
        ProductId = productItem.Product.Id;
        SizeId = productItem.Size?.Id;
        // Modifiers with no product group go to the simple list and the rest go to the group list,
        // so each assigned modifier lands in exactly one of them. If AssignedModifiers is null,
        // both lists stay null.
        SimpleModifiers = productItem.AssignedModifiers?.Where(x => x.ProductGroup is null)
            .Select(x => new ProductSimpleModifier(x, appliedDiscounts))
            .ToList();
        GroupModifiers = productItem.AssignedModifiers?.Where(x => x.ProductGroup is not null)
            .Select(x => new ProductGroupModifier(x, appliedDiscounts))
            .ToList();
        OrderRootItem = productItem;
    }

    /// <summary>
    /// For a compound item, price, cost, result sum, tax and product id come from its primary
    /// component, while the amount, the size and the common modifiers belong to the compound
    /// itself.
    /// </summary>
    private ProductItem(IOrderCompoundItem compoundItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts) :
        base(compoundItem.Id, compoundItem.Amount, compoundItem.PrimaryComponent.Price, compoundItem.PrimaryComponent.Cost,
            compoundItem.PrimaryComponent.ResultSum, compoundItem.PrimaryComponent.TaxPercent, appliedDiscounts)
    {
        ProductId = compoundItem.PrimaryComponent.Product.Id;
        SizeId = compoundItem.Size?.Id;
        SimpleModifiers = compoundItem.CommonModifiers?.Where(x => x.ProductGroup is null)
            .Select(x => new ProductSimpleModifier(x, appliedDiscounts))
            .ToList();
        GroupModifiers = compoundItem.CommonModifiers?.Where(x => x.ProductGroup is not null)
            .Select(x => new ProductGroupModifier(x, appliedDiscounts))
            .ToList();
        OrderRootItem = compoundItem;
    }

    /// <summary>
    /// Builds an item from given ids only: OrderRootItem stays null and the base gets no discount
    /// list.
    /// </summary>
    public ProductItem(Guid productId, Guid? sizeId, decimal amount, List<ProductSimpleModifier> simpleModifiers = null,
        List<ProductGroupModifier> groupModifiers = null, string externalId = null, decimal? price = default) : base(
        externalId, amount, price, null)
    {
        ProductId = productId;
        SizeId = sizeId;
        SimpleModifiers = simpleModifiers;
        GroupModifiers = groupModifiers;
    }

    internal static ProductItem CreateFromRootItem(IOrderRootItem orderRootItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
    {
        // Compound items are checked first, and any other root item is treated as a product line.
        if (orderRootItem is IOrderCompoundItem orderCompoundItem)
            return new ProductItem(orderCompoundItem, appliedDiscounts);

        return new ProductItem(orderRootItem as IOrderProductItem, appliedDiscounts);
    }
}

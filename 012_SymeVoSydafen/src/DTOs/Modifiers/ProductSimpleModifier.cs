/*
 * Wraps one modifier from an order line as an OrderItem, keeping its product id, its whole-number
 * amount and the source modifier, or builds one from raw values.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.DTOs.Modifiers;

/// <summary>
/// Список модификаторов (Модификатор)
/// </summary>
internal class ProductSimpleModifier : OrderItem
{
    /// <summary>
    /// Количество (Как правило 1)
    /// </summary>
    public int Amount { get; set; }

    /// <summary>
    /// Guid продукта
    /// </summary>
    public Guid ProductId { get; set; }

    /// <summary>
    /// Модификатор
    /// </summary>
    public IOrderModifierItem OrderModifierItem { get; }

    internal ProductSimpleModifier(IOrderModifierItem modifier, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts) : base(
        modifier.Id, modifier.Price, modifier.Cost, modifier.ResultSum, modifier.TaxPercent, appliedDiscounts)
    {
        // The cast drops any fractional part, so an amount of 1.5 becomes 1.
        Amount = (int)modifier.Amount;
        ProductId = modifier.Product.Id;
        OrderModifierItem = modifier;
    }

    /// <summary>
    /// The amount goes both to the base and to this class's own Amount, while OrderModifierItem
    /// stays null.
    /// </summary>
    public ProductSimpleModifier(Guid productId, int amount, string externalId = null, decimal? price = default) : base(externalId,
        amount, price, null)
    {
        ProductId = productId;
        Amount = amount;
    }
}

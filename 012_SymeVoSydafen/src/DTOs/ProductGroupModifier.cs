/*
 * An order item for a modifier with its product and group ids, built either from raw ids or from a
 * live modifier together with its applied discounts.
 */
using SymeVo.Sydafen.DTOs.Modifiers;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace SymeVo.Sydafen.DTOs;

class ProductGroupModifier : OrderItem
{
    /// <summary>
    /// Hides the base decimal Amount. The id-based constructor sets both, but the modifier
    /// constructor leaves the base one at 0, and an amount of 2.7 becomes 2 here.
    /// </summary>
    public new int Amount { get; set; }
    public Guid GroupId { get; set; }
    public Guid ProductId { get; set; }

    public IOrderModifierItem OrderModifierItem { get; }

    public ProductGroupModifier(Guid productId, Guid groupId, int amount, string externalId = null, decimal? price = null) :
        base(externalId, amount, price)
    {
        GroupId = groupId;
        ProductId = productId;
        Amount = amount;
    }

    internal ProductGroupModifier(IOrderModifierItem modifier, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts) :
        base(modifier.Id, modifier.Price, modifier.Cost, modifier.ResultSum, modifier.TaxPercent, appliedDiscounts)
    {
        Amount = (int)modifier.Amount;
        ProductId = modifier.Product.Id;
        // A modifier with no group gets Guid.Empty.
        GroupId = modifier.ProductGroup?.Id ?? Guid.Empty;
        OrderModifierItem = modifier;
    }
}

/*
 * Holds one order line's money figures and derives its discount and tax amounts. The two id-based
 * constructors copy price, cost, sum and tax rate, then compute DiscountSum before SetTaxSum,
 * because tax is taken on cost minus discount. The external-id constructor sets only identity,
 * amount and price and leaves every derived figure null.
 */
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SymeVo.Sydafen.DTOs.Modifiers;

class OrderItem
{
    public Guid? Id { get; }

    public string ExternalId { get; internal set; }

    public decimal Amount { get; }

    public decimal? Cost { get; }

    public decimal? Price { get; }

    public decimal? DiscountSum { get; }

    public decimal? Sum { get; }

    public decimal? SumWithoutTax { get; private set; }

    public decimal? TaxPercent { get; private set; }

    public decimal? TaxSum { get; private set; }

    /// <summary>
    /// Amount is never assigned here, so it stays 0.
    /// </summary>
    internal OrderItem(Guid id, decimal? price = null, decimal? cost = null, decimal? sum = null, decimal? tax = null, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts = null)
    {
        Id = id;
        Price = price;
        Cost = cost;
        Sum = sum;
        TaxPercent = tax;
        DiscountSum = GetDiscountSum(appliedDiscounts);
        SetTaxSum();
    }

    internal OrderItem(Guid id, decimal amount, decimal? price = null, decimal? cost = null, decimal? sum = null, decimal? tax = null, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts = null)
    {
        Id = id;
        Amount = amount;
        Price = price;
        Cost = cost;
        Sum = sum;
        TaxPercent = tax;
        DiscountSum = GetDiscountSum(appliedDiscounts);
        SetTaxSum();
    }

    internal OrderItem(string externalId, decimal amount = 0, decimal? price = null, Guid? id = null)
    {
        Id = id;
        Amount = amount;
        Price = price;
        ExternalId = externalId;
    }

    /// <summary>
    /// Adds up, across every applied discount, the per-item amounts keyed by this item's Id, so Id
    /// must be set first. Two discounts giving 5 and 3 to this item yield 8, and a null list yields
    /// 0.
    /// </summary>
    private decimal GetDiscountSum(IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
    {
        if (appliedDiscounts != null)
        {
            return appliedDiscounts.Select(x =>
            x.DiscountSumByOrderItemId.Where(z => z.Key == Id).Select(z => z.Value).Sum()).Sum();
        }
        return 0;
    }

    private void SetTaxSum()
    {
        // A null cost makes Sum2 null, so TaxSum stays null when a rate is set.
        var Sum2 = Cost - DiscountSum;
        // With Cost 200, DiscountSum 20 and rate 10, tax is 180 / 100 * 10 = 18.00 and
        // SumWithoutTax is Sum minus 18. A null or zero rate is stored as 0 with zero tax, which
        // leaves SumWithoutTax equal to Sum.
        if (TaxPercent != null && TaxPercent != 0)
        {
            var tax = (Sum2 / 100) * TaxPercent.Value;
            TaxSum = tax.HasValue ? Math.Round(tax.Value, 2) : (decimal?)null;
        }
        else
        {
            TaxPercent = 0;
            TaxSum = 0;
        }
        SumWithoutTax = Sum - TaxSum;
    }
}

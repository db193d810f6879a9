/*
 * Models one order line, or modifier, with its amounts, its discount and its tax. The receipt
 * constructors take the prices, the tax percent and the applied discounts, then derive
 * DiscountSum, TaxSum and SumWithoutTax in a fixed order. The externalId constructor only records
 * identifiers, the amount and the price for a receipt sent outward, and it computes no discount or
 * tax, so those fields stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.DTOs.Modifiers
{
    internal class OrderItem
    {
        public Guid? Id { get;  }
        /// <summary>
        /// This is the only settable identifier, and assembly code can fill it in after
        /// construction.
        /// </summary>
        public string ExternalId { get; internal set; }
        /// <summary>
        /// The first receipt constructor never sets Amount, so it stays 0 there.
        /// </summary>
        public decimal Amount { get; }
        public decimal? Cost { get; }
        public decimal? Price { get; }
        public decimal? DiscountSum { get; }
        public decimal? Sum { get; }
        public decimal? SumWithoutTax { get; private set; }
        public decimal? TaxPercent { get; private set; }
        public decimal? TaxSum { get; private set; }

        /// <summary>
        /// Конструктор для создания модификатора из чека
        /// </summary>
        internal OrderItem(Guid id, decimal? price = null, decimal? cost = null, decimal? sum = null, decimal? tax = null, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts = null)
        {
            // Id must be set before GetDiscountSum runs, because the discount lookup matches
            // entries by this Id.
            Id = id;
            Price = price;
            Cost = cost;
            Sum = sum;
            TaxPercent = tax;
            // DiscountSum has to be computed before SetTaxSum, because the tax base subtracts it.
            // If the order were swapped, the cast in SetTaxSum would see a null value.
            DiscountSum = GetDiscountSum(appliedDiscounts);
            SetTaxSum();
        }

        /// <summary>
        /// Конструктор для создания модификатора из чека
        /// </summary>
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

        /// <summary>
        /// Конструктор, использующийся при формировании чека на отправку во внешний сервис
        /// </summary>
        /// <param name="externalId">Внешний ID</param>
        /// <param name="amount">Количество</param>
        /// <param name="price">Цена</param>
        /// <param name="id">ID</param>
        internal OrderItem(string externalId, decimal amount = 0, decimal? price = null, Guid? id = null)
        {
            Id = id;
            Amount = amount;
            Price = price;
            ExternalId = externalId;
        }

        /// <summary>
        /// Расчет примененных скидок
        /// </summary>
        private decimal GetDiscountSum(IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
            if(appliedDiscounts != null)
                return appliedDiscounts.Select(x => x.DiscountSumByOrderItemId.Where(z => z.Key == Id).Sum(z=> z.Value)).Sum();

            return 0;
        }

        /// <summary>
        /// Расчет налога
        /// </summary>
        private void SetTaxSum()
        {
            // The tax base is the cost less the discount, and a null Cost counts as 0.
            decimal sum = (Cost ?? 0) - (decimal)DiscountSum;
            if ((TaxPercent != null) && (TaxPercent != 0))
                TaxSum = Math.Round(((sum / 100) * (decimal)TaxPercent), 2);
            else
            {
                // A null or zero percent is normalized to 0, so after construction TaxPercent and
                // TaxSum are never null.
                TaxPercent = 0;
                TaxSum = 0;
            }
            // This subtracts from Sum, not from the tax base. If Sum is null, SumWithoutTax is
            // null too.
            SumWithoutTax = Sum - TaxSum;
        }
    }
}

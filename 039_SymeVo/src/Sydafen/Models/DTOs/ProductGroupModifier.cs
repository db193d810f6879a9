using System;
using System.Collections.Generic;
using SymeVo.Sydafen.Models.DTOs.Modifiers;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.DTOs
{
    /// <summary>
    /// Модификатор с группой
    /// Класс создан под структуру чека, как ее рассчитывает внешний сервис
    /// </summary>
    internal class ProductGroupModifier : OrderItem
    {
        /// <summary>
        /// Количество групп модификаторов
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// ID Группы
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// ID продукта
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Модификатор из чека
        /// </summary>
        public IOrderModifierItem OrderModifierItem { get; }

        /// <summary>
        /// Конструктор, использующийся при формировании чека на отправку во внешний сервис
        /// </summary>
        /// <param name="productId">ID продукта</param>
        /// <param name="groupId">ID группы</param>
        /// <param name="amount">Количество</param>
        /// <param name="externalId">Внешний ID</param>
        /// <param name="price">Цена</param>
        public ProductGroupModifier(Guid productId, Guid groupId, int amount, string externalId = null, decimal? price = null)
            : base(externalId, amount, price)
        {
            GroupId = groupId;
            ProductId = productId;
            Amount = amount;
        }

        /// <summary>
        /// Конструктор, использующийся при формировании информации по скидкам на из чека
        /// </summary>
        /// <param name="modifier">Модификатор из чека</param>
        /// <param name="appliedDiscounts">Список примененных скидок</param>
        internal ProductGroupModifier(IOrderModifierItem modifier, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
            : base(modifier.Id, modifier.Price, modifier.Cost, modifier.ResultSum, modifier.TaxPercent, appliedDiscounts)
        {
            // A fractional amount is truncated, so 1.5 becomes 1. GroupId is not set in this
            // constructor.
            Amount = (int)modifier.Amount;
            ProductId = modifier.Product.Id;
            OrderModifierItem = modifier;
        }
    }
}

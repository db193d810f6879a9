/*
 * Models an order as returned in responses: customer, status and timing, sums, the item list, and
 * optional combos, payments, tips, discounts, loyalty and external data. Most optional members
 * carry both Ignore settings, so nulls are left out when the object is serialized again, while
 * Status, Sum, Number, Items and TerminalGroupId are always written.
 */
using Get.IikoTransportApiClient.DTOs.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Заказ
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Null when the response omits the customer, so callers must check it before reading its
        /// fields.
        /// </summary>
        [JsonProperty("customer", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public Customer Customer;
        /// <summary>
        /// Телефон гостя
        /// </summary>
        [JsonProperty("phone", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;
        /// <summary>
        /// Статус заказа
        /// </summary>
		[JsonProperty("status")]
        public OrderStatusTypes Status;
        /// <summary>
        /// Время создания
        /// </summary>
		[JsonProperty("whenCreated", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenCreated;
        /// <summary>
        /// Идентификатор меню
        /// </summary>
		[JsonProperty("menuId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string MenuId;
        /// <summary>
        /// Сумма заказа
        /// </summary>
		[JsonProperty("sum")]
        public decimal Sum;
        /// <summary>
        /// Номер заказа
        /// </summary>
		[JsonProperty("number")]
        public int Number;
        /// <summary>
        /// Источник заказа
        /// </summary>
		[JsonProperty("sourceKey", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string SourceKey;
        /// <summary>
        /// Время запроса на печать предварительного счета
        /// </summary>
		[JsonProperty("whenBillPrinted", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenBillPrinted;
        /// <summary>
        /// Время закрытия заказа (или отмены)
        /// </summary>
		[JsonProperty("whenClosed", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenClosed;
		/// <summary>
		/// Concept the order belongs to; null if absent.
		/// </summary>
		[JsonProperty("conception", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public Conception Conception;
		/// <summary>
		/// Guest count and bill-split flag; null if absent, not a zero count.
		/// </summary>
		[JsonProperty("guestsInfo", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public GuestsInfo GuestsInfo;
        /// <summary>
        /// Массив блюд
        /// </summary>
		[JsonProperty("items")]
        public List<Item> Items;
		/// <summary>
		/// Combos used in the order; an Item can point to one through its ComboInformation.
		/// </summary>
		[JsonProperty("combos", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Combo> Combos;
		/// <summary>
		/// Payment lines; tips are kept apart in Tips, each with its own payment type.
		/// </summary>
		[JsonProperty("payments", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Payment> Payments;
		/// <summary>
		/// Tips, each carrying a tips type and the payment type that paid it.
		/// </summary>
		[JsonProperty("tips", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Tip> Tips;
		/// <summary>
		/// Applied discounts; one limited to some positions lists them by position id in
		/// SelectivePositions.
		/// </summary>
		[JsonProperty("discounts", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Discount> Discounts;
		/// <summary>
		/// Order type object with its orderServiceType string; null if the response omits it.
		/// </summary>
		[JsonProperty("orderType", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public OrderType OrderType;
		/// <summary>
		/// Non-nullable: a missing terminalGroupId deserializes to the Guid default rather than
		/// failing.
		/// </summary>
		[JsonProperty("terminalGroupId")]
        public Guid TerminalGroupId;
		/// <summary>
		/// Nullable, so an absent value (null) stays distinct from a processed sum of 0; only null
		/// is dropped when serializing.
		/// </summary>
		[JsonProperty("processedPaymentsSum", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? ProcessedPaymentsSum;
		/// <summary>
		/// Coupon and manual loyalty conditions; null when none were sent.
		/// </summary>
		[JsonProperty("loyaltyInfo", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public LoyaltyInfo LoyaltyInfo;
		/// <summary>
		/// Key-value string pairs attached to the order.
		/// </summary>
		[JsonProperty("externalData", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<ExternalData> ExternalData;
    }
}

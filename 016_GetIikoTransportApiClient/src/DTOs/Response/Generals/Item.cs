using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// An order line for a dish or compound product. Price and cost are per unit; the line total is
    /// in ResultSum.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Блюдо
        /// </summary>
		[JsonProperty("product")]
        public Product Product;
        /// <summary>
        /// Массив модификаторов
        /// </summary>
		[JsonProperty("modifiers", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public List<Modifier> Modifiers;
        /// <summary>
        /// Цена за единицу
        /// </summary>
		[JsonProperty("price")]
        public decimal Price;
        /// <summary>
        /// Себестоимость за единицу
        /// </summary>
		[JsonProperty("cost")]
        public decimal Cost;
        /// <summary>
        /// Цена была предопределена
        /// </summary>
		[JsonProperty("pricePredefined")]
        public bool PricePredefined;
		/// <summary>
		/// Position id of this line. Discounts refer to lines through this value in their selective
		/// positions.
		/// </summary>
		[JsonProperty("positionId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PositionId;
		/// <summary>
		/// Tax rate as a percentage; omitted from JSON when null.
		/// </summary>
		[JsonProperty("taxPercent", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TaxPercent;
        /// <summary>
        /// Итоговая сумма позиции
        /// </summary>
		[JsonProperty("resultSum")]
        public decimal? ResultSum;
        /// <summary>
        /// Тип позиции: Product или Compound
        /// </summary>
		[JsonProperty("type")]
        public string Type;
        /// <summary>
        /// Статус позиции
        /// </summary>
		[JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public string Status;
        /// <summary>
        /// Информация об удалении позиции
        /// </summary>
		[JsonProperty("deleted", NullValueHandling = NullValueHandling.Ignore)]
        public Deleted Deleted;
        /// <summary>
        /// Количество
        /// </summary>
		[JsonProperty("amount")]
        public decimal Amount;
        /// <summary>
        /// Комментарий
        /// </summary>
		[JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
        /// <summary>
        /// Время печати
        /// </summary>
		[JsonProperty("whenPrinted", NullValueHandling = NullValueHandling.Ignore)]
        public string WhenPrinted;
        /// <summary>
        /// Размер
        /// </summary>
		[JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
        public Size Size;
        /// <summary>
        /// Информация о комбо
        /// </summary>
		[JsonProperty("comboInformation", NullValueHandling = NullValueHandling.Ignore)]
        public ComboInformation ComboInformation;
    }
}

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.CheckItemsInOutOfStockList
{
	using System;
	using Newtonsoft.Json;

	/// <summary>
    /// Запись стоп-листа
    /// </summary>
	public class RejectedItem
	{
		/// <summary>
		/// Остаток
		/// </summary>
		[JsonProperty("balance")]
		public decimal Balance;

		/// <summary>
		/// Внутренний идентификатор товара iiko
		/// </summary>
		[JsonProperty("productId")]
		public Guid ProductId;

		/// <summary>
		/// Внутренний идентификатор размера iiko
		/// </summary>
		[JsonProperty("sizeId", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? SizeId;

		/// <summary>
		/// Артикул (SKU)
		/// </summary>
		[JsonProperty("sku", NullValueHandling = NullValueHandling.Ignore)]
		public string Sku;

		/// <summary>
		/// Дата создания. Не важна для применения. Фактически может быть равно null
		/// При идентификации записи важны поля sizeId и sku. Одно из них заполнено. 
		/// </summary>
		[JsonProperty("dateAdd", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? DateAdd;
	}
}

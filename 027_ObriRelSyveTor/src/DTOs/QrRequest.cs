using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.SyveTor.DTOs
{
	/// <summary>
	/// Запрос состояния пользователя
	/// </summary>
	internal class QrRequest
	{
		/// <summary>
		/// Order must not be null; its id, result sum and full contents are copied at construction.
		/// </summary>
		internal QrRequest(string qr, IOrder order)
		{
			QrCode = qr;
			OrderId = order.Id;
			Total = order.ResultSum;
			// PosInfoDTO queries the host terminal, so building a request needs the plugin
			// context.
			PosInfo = new PosInfoDTO();
			// Total repeats order.ResultSum, so both carry the same amount as of construction
			// time.
			Order = new OrderDTO(order);
		}

		/// <summary>
		/// Код из QR
		/// </summary>
		[JsonProperty("qrCode")]
		public string QrCode { get; set; }

		/// <summary>
		/// Id заказа
		/// </summary>
		[JsonProperty("orderId")]
		public System.Guid OrderId { get; set; }

		/// <summary>
		/// Сумма всего заказа (единственное поле оттуда берем)
		/// </summary>
		[JsonProperty("total")]
		public decimal Total { get; set; }

        /// <summary>
        /// Данные о РМ и об установке для проверки статуса терминала (может быть null)
        /// </summary>
        [JsonProperty("posInfo")]
        public PosInfoDTO PosInfo { get; set; }

        /// <summary>
        /// Заказ
        /// </summary>
        [JsonProperty("order")]
		public OrderDTO Order { get; set; }
	}
}

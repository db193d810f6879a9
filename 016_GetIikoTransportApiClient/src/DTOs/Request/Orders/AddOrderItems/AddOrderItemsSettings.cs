using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Orders.AddOrderItems
{
    /// <summary>
    /// Настройки добавления позиций к существующему заказу
    /// </summary>
    public class AddOrderItemsSettings
    {
        /// <summary>
        /// Печатать на сервитьорском транспорте после добавления
        /// </summary>
        [JsonProperty("servicePrint")]
        public bool ServicePrint;
    }
}

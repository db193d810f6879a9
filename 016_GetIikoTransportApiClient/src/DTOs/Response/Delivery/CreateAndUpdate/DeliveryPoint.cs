using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Адрес доставки
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DeliveryPoint
    {
        /// <summary>
        /// Координаты, необходимо всегда указывать
        /// </summary>
        [JsonProperty("coordinates")]
        public Coordinates Coordinates;

        /// <summary>
        /// Адрес (если он будет некорректным, при создании доставки будет ошибка)
        /// Одновременно необходимо указать координаты и адрес!
        /// </summary>
        [JsonProperty("address")]
        public Address Address;
        
        /// <summary>
        /// не используется
        /// </summary>
        [JsonProperty("externalCartographyId", NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalCartographyId;
        
        /// <summary>
        /// Комментарий курьеру (например, код домофона)
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
    }
}

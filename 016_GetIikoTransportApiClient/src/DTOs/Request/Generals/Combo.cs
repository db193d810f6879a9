using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Комбо-блюдо
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Combo
    {
        /// <summary>
        /// Id комбо-блюда
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Название
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Количество
        /// </summary>
        [JsonProperty("amount")]
        public int Amount;
        
        /// <summary>
        /// Цена
        /// </summary>
        [JsonProperty("price")]
        public decimal Price;
        
        /// <summary>
        /// Id источника комбо
        /// </summary>
        [JsonProperty("sourceId")]
        public Guid SourceId;
        
        /// <summary>
        /// Id программы
        /// </summary>
        [JsonProperty("programId")]
        public Guid ProgramId;
        
        /// <summary>
        /// Id размера
        /// </summary>
        [JsonProperty("sizeId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SizeId;
    }
}

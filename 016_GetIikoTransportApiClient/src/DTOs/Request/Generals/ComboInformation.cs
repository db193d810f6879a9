using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Информация о комбо
    /// </summary>
    public class ComboInformation
    {
        /// <summary>
        /// Id комбо
        /// </summary>
        [JsonProperty("comboId")]
        public Guid ComboId;
        
        /// <summary>
        /// Id источника комбо
        /// </summary>
        [JsonProperty("comboSourceId")]
        public Guid ComboSourceId;
        
        /// <summary>
        /// Id группы комбо
        /// </summary>
        [JsonProperty("comboGroupId")]
        public Guid ComboGroupId;
    }
}

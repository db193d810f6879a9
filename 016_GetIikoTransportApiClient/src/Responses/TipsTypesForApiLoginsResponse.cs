using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.TipsTypesForApiLogins;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses
{
    // Класс ответов на запрос получения списка чаевых по токенам
    public class TipsTypesForApiLoginsResponse : Response
    {
        /// <summary>
        /// Stays null when the response has no "tipsTypes" key.
        /// </summary>
        [JsonProperty("tipsTypes")]
        public List <TipsType> TipsTypes; // Список чаевых
    }
}

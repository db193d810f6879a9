using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.DeliveryCancelCauses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses
{
    // Класс ответов на запрос получения списка причин отмены доставленного заказа
    public class DeliveryCancelCausesResponse : Response
    {
        /// <summary>
        /// Stays null when the response has no "cancelCauses" key.
        /// </summary>
        [JsonProperty("cancelCauses")]
        public List <CancelCause> CancelCauses; // Список причин отмены доставленного заказа
    }
}

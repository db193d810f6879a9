using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Response.Employees.DriversCoordinatesHistory;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить историю перемещения курьеров
    /// </summary>
    public class DriversCoordinatesHistoryResponse : Response
    {
        /// <summary>
        /// Местоположения курьера за указанный промежуток
        /// </summary>
        [JsonProperty("courierLocations")]
        public List<CourierLocation> CourierLocations;
    }
}

using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Response.Employees.ActiveCouriersLocations;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить координаты курьеров
    /// </summary>
    public class ActiveCouriersLocationsByOrganizationResponse : Response
    {
        /// <summary>
        /// Местоположения активных курьеров
        /// </summary>
        [JsonProperty("activeCourierLocations")]
        public List<ActiveCourierLocation> ActiveCourierLocations;
    }
}

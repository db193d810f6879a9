using Get.IikoTransportApiClient.DTOs.Response.Employees.ActiveCouriersLocations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить координаты курьеров для терминалов
    /// </summary>
    public class ActiveCouriersLocationsByTerminalResponse : Response
    {
        /// <summary>
        /// Данные доставки
        /// </summary>
        [JsonProperty("activeCourierLocations")]
        public List<ActiveCourierLocation> OrganizationsWithCouriers;
    }
}

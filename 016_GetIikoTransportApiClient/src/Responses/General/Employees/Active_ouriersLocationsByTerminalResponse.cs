using Get.IikoTransportApiClient.DTOs.Response.Employees.ActiveСouriersLocations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить координаты курьеров для терминалов
    /// </summary>
    public class ActiveСouriersLocationsByTerminalResponse : Response
    {
        /// <summary>
        /// Данные доставки
        /// </summary>
        [JsonProperty("activeCourierLocations")]
        public List<ActiveCourierLocation> OrganizationsWithCouriers;
    }
}

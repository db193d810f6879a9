using Get.IikoTransportApiClient.DTOs.Response.Employees.EmployeesDeliveryDrivers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить всех сотрудников с ролью "Водитель доставки"
    /// </summary>
    public class EmployeesDeliveryDriversResponse : Response
    {
        /// <summary>
        /// Пользователь
        /// </summary>
        [JsonProperty("employees")]
        public List<EmployeesInOrgs> Employees;
    }
}

using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Response.Employees.EmployeesDeliveryDriversAndChecksPassedRole;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить всех сотрудников с ролью "Водитель доставки" и прошедшими проверку ролью.
    /// </summary>
    public class EmployeesDeliveryDriversAndChecksPassedRoleResponse : Response
    {
        /// <summary>
        /// Список сотрудников.
        /// </summary>
        [JsonProperty("employeesWithCheckRoles")]
        public List<EmployeesWithCheckRoles> EmployeesWithCheckRoles;
    }
}

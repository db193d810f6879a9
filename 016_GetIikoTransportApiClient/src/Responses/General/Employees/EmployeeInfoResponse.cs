using Get.IikoTransportApiClient.DTOs.Response.Employees.EmployeeInfo;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Получить информацию о сотруднике
    /// </summary>
    public class EmployeeInfoResponse : Response
    {
        /// <summary>
        /// Информация о сотруднике
        /// </summary>
        [JsonProperty("employeeInfo")]
        public EmployeeInfo EmployeeInfo;
    }
}

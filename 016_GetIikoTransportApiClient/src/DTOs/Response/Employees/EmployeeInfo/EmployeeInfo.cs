using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Employees.EmployeeInfo
{
    /// <summary>
    /// Информация о сотруднике
    /// </summary>
    public class EmployeeInfo
    {
        /// <summary>
        /// Идентификатор сотрудника
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Имя сотрудника
        /// </summary>
        [JsonProperty("firstName", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string FirstName;
        /// <summary>
        /// Отчество сотрудника
        /// </summary>
        [JsonProperty("middleName", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string MiddleName;
        /// <summary>
        /// Фамилия сотрудника
        /// </summary>
        [JsonProperty("lastName", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string LastName;
        /// <summary>
        /// Email сотрудника
        /// </summary>
        [JsonProperty("email", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Email;
        /// <summary>
        /// Телефон сотрудника
        /// </summary>
        [JsonProperty("phone", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;
        /// <summary>
        /// Сотовый телефон сотрудника
        /// </summary>
        [JsonProperty("cellPhone", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string CellPhone;
    }
}

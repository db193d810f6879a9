using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Employees.EmployeesDeliveryDrivers
{
    /// <summary>
    /// Информация о сотрудниках организации
    /// </summary>
    public class EmployeesInOrgs
    {
        /// <summary>
        /// Идентификатор запрошенной организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        /// <summary>
        /// Список сотрудников
        /// </summary>
        [JsonProperty("items")]
        public List<Item> Items;
    }

    /// <summary>
    /// Сотрудник
    /// </summary>
    public class Item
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
        /// Отображаемое имя сотрудника
        /// </summary>
        [JsonProperty("displayName", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName;
        /// <summary>
        /// Код сотрудника
        /// </summary>
        [JsonProperty("code", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Code;
        /// <summary>
        /// Флаг, указывающий, что сотрудник удален
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;
    }
}

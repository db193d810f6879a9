using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Employees.EmployeesDeliveryDriversAndChecksPassedRole
{
    /// <summary>
    /// Информация о сотрудниках организации
    /// </summary>
    public class EmployeesWithCheckRoles
    {
        /// <summary>
        /// Идентификатор запрошенной организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        /// <summary>
        /// Список сотрудников проверенных на checkRoles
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
        /// Результат проверки по роли
        /// </summary>
        [JsonProperty("checkRolesResult")]
        public List<CheckRolesResult> CheckRolesResult;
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

    /// <summary>
    /// Результат проверки роли
    /// </summary>
    public class CheckRolesResult
    {
        /// <summary>
        /// Код проверенной роли
        /// </summary>
        [JsonProperty("checkedRoleCode")]
        public string CheckedRoleCode;
        /// <summary>
        /// Флаг, указывающий имеет ли сотрудник роль
        /// </summary>
        [JsonProperty("employeeHasRole")]
        public bool EmployeeHasRole;
    }
}

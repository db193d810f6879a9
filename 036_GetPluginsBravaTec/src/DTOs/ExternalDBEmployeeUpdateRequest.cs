/*
 * Update request that copies only the phone number from an employee record; the employee passed in
 * must not be null.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class ExternalDBEmployeeUpdateRequest
    {
        public ExternalDBEmployeeUpdateRequest(ExternalDBEmployee employee)
        {
            EmployeePhone = employee.EmployeePhone;
        }

        [Newtonsoft.Json.JsonProperty("employeePhone")]
        public string EmployeePhone { get; set; }
    }
}

/*
 * Employee record exchanged as JSON. Identity depends on employee id alone, ignoring case, so
 * hashed collections treat ids that differ only in letter case as one employee.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class ExternalDBEmployee
    {
        [Newtonsoft.Json.JsonProperty("employeeId")]
        public string EmployeeId { get; set; }

        [Newtonsoft.Json.JsonProperty("employeePhone")]
        public string EmployeePhone { get; set; }

        [Newtonsoft.Json.JsonProperty("emailId")]
        public string Email { get; set; }

        [Newtonsoft.Json.JsonProperty("fullName")]
        public string FullName { get; set; }

        [Newtonsoft.Json.JsonProperty("firstName")]
        public string FirstName { get; set; }

        [Newtonsoft.Json.JsonProperty("lastName")]
        public string LastName { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("companyCode")]
        public string CompanyCode { get; set; }

        [Newtonsoft.Json.JsonProperty("companyName")]
        public string CompanyName { get; set; }

        /// <summary>
        /// Status "0" is the only value read as deleted; any other status, null included, counts as
        /// not deleted.
        /// </summary>
        public bool IsEmployeeDeleted() => Status == "0";

        public override bool Equals(object obj)
        {
            var employee = obj as ExternalDBEmployee;
            if (employee == null)
            {
                return false;
            }

            return string.Equals(employee.EmployeeId, this.EmployeeId, System.StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = 17;
                // Lower-casing with the invariant culture before hashing keeps the hash in step
                // with the case-insensitive Equals, so ab12 and AB12 hash alike. A null id adds 0,
                // giving 17 * 23 = 391.
                result = result * 23 + (this.EmployeeId?.ToLowerInvariant().GetHashCode() ?? 0);

                return result;
            }
        }

    }
}

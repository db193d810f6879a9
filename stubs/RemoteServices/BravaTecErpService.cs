// Working replacement of the two back-office endpoints the BravaTec plugin (036) calls: the employee
// database (GET api/employee/, GET api/employee/{id or phone}/, PATCH api/employee/{id}/ with
// {employeePhone}; an unknown employee answers 404 {"detail":"Not found."}) and the SAP sales endpoint
// (POST api/sales/ with {sales:[...]}: each sale must carry retailStoreId, transactionNumber,
// transactionType and tenders, else 422 with a "validation error for SalesData" text; stored in Sales,
// answered {"status":"Success"}). Available = false makes every SAP call answer 503, as a server that
// is down. Seeded employees: 000123 (Sara Khan, phone 971500000001, active), 000124 (Ali Noor, no
// phone, active), 000125 (Old Staff, inactive: status "0").
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("bravatec-erp")]
    public class BravaTecErpService : RemoteService
    {
        public List<JObject> Employees { get; } = new List<JObject>
        {
            Employee("000123", "Sara", "Khan", "971500000001", "1"),
            Employee("000124", "Ali", "Noor", null, "1"),
            Employee("000125", "Old", "Staff", "971500000009", "0"),
        };
        /// <summary>Sales records received, in order.</summary>
        public List<JObject> Sales { get; } = new List<JObject>();
        public bool Available { get; set; } = true;

        private static JObject Employee(string id, string first, string last, string phone, string status) => new JObject
        {
            ["employeeId"] = id, ["firstName"] = first, ["lastName"] = last, ["fullName"] = first + " " + last, ["employeePhone"] = phone,
            ["emailId"] = first.ToLower() + "@example.com", ["status"] = status, ["companyCode"] = "MS", ["companyName"] = "Retail"
        };

        public override Response Handle(Request r)
        {
            var parts = r.Path.Trim('/').Split('/');
            if (parts.Length >= 2 && parts[0] == "api" && parts[1] == "employee")
            {
                if (parts.Length == 2 && r.Method == "GET") return Response.Json(new JArray(Employees));
                if (parts.Length != 3) return null;
                var employee = Employees.FirstOrDefault(e => (string)e["employeeId"] == parts[2] || (string)e["employeePhone"] == parts[2]);
                if (employee == null) return Response.Json(new { detail = "Not found." }, 404);
                if (r.Method == "GET") return Response.Json(employee);
                if (r.Method == "PATCH")
                {
                    employee["employeePhone"] = (string)r.Json["employeePhone"];
                    return Response.Json(employee);
                }
            }
            if (r.Path.TrimEnd('/') == "/api/sales" && r.Method == "POST")
            {
                if (!Available) return Response.Text("Service Unavailable", 503);
                var sales = r.Json["sales"] as JArray;
                if (sales == null || sales.Count == 0) return Response.Json(new { detail = "1 validation error for SalesData: sales required" }, 422);
                foreach (JObject sale in sales)
                    foreach (var field in new[] { "retailStoreId", "transactionNumber", "transactionType", "tenders" })
                        if (sale[field] == null || sale[field].Type == JTokenType.Null || sale[field].ToString() == "")
                            return Response.Json(new { detail = $"1 validation error for SalesData: {field} required" }, 422);
                foreach (JObject sale in sales) Sales.Add(sale);
                return Response.Json(new { status = "Success" });
            }
            return null;
        }
    }
}

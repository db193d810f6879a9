/*
 * Fills the customer part of a sales record from two entries the order keeps as external data. A
 * JSON customer record under the Capillary key gives the id, mobile and email, and the raw text
 * under the employee key becomes the employee id. Properties left null are dropped from the JSON,
 * so an order with neither entry serializes as an empty object.
 */
namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using Get.Plugins.BravaTec.DTOs;
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Orders;

    /// <summary>
    /// Customer part of a sales record: the loyalty guest checked in on the order ("Capillary") and
    /// the employee checked in on it ("Employee"), where there are any.
    /// </summary>
    public class Customer
    {
        [JsonConstructor]
        public Customer()
        {
        }

        public Customer(IOrder order)
        {
            var capillary = order.TryGetOrderExternalDataByKey(BravaTecPlugin.ExternalDataCapillary);
            if (!string.IsNullOrEmpty(capillary))
            {
                var customerInfo = JsonConvert.DeserializeObject<CustomerInfo>(capillary);
                this.CustomerId = customerInfo.CustomerId;
                this.Mobile = customerInfo.ContactNumber;
                this.Email = customerInfo.EmailId;
            }

            var employee = order.TryGetOrderExternalDataByKey(BravaTecPlugin.ExternalDataEmployee);
            // An empty employee entry becomes null, so it is dropped from the JSON instead of
            // being written as an empty string.
            this.EmployeeId = string.IsNullOrEmpty(employee) ? null : employee;
        }

        [JsonProperty("customerId", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerId { get; set; }

        [JsonProperty("mobile", NullValueHandling = NullValueHandling.Ignore)]
        public string Mobile { get; set; }

        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("employeeId", NullValueHandling = NullValueHandling.Ignore)]
        public string EmployeeId { get; set; }
    }
}

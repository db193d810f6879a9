/*
 * Wraps a customer's mobile number, written to JSON under the key mobile.
 */
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class Customer
    {
        public Customer()
        {

        }

        public Customer(string phone)
        {
            Mobile = phone;
        }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }
    }
}

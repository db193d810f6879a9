/*
 * Outlet details from an authorization response: name, address, city, state and a numeric pincode.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class MerchantOutletInfo
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("address")]
        public string Address { get; set; }

        [Newtonsoft.Json.JsonProperty("city")]
        public string City { get; set; }

        [Newtonsoft.Json.JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// Held as int, so a pincode containing non-digit characters fails deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pincode")]
        public int Pincode { get; set; }
    }
}

/*
 * Reads the status text from an SAP order response with Json.NET.
 */
namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using Newtonsoft.Json;

    public class SapOrderResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}

namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using Get.Plugins.BravaTec.Annotations;
    using Newtonsoft.Json;

    /// <summary>
    /// Reply body from the back-office system.
    /// </summary>
    public class SapOrderResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}

/*
 * Holds an SAP article and a foreign name, mapped to camel-case JSON keys by Json.NET.
 */
namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using Newtonsoft.Json;

    public class Description
    {
        [JsonProperty("sapArticle")]
        public string SapArticle { get; set; }

        [JsonProperty("foreignName")]
        public string ForeignName { get; set; }
    }
}

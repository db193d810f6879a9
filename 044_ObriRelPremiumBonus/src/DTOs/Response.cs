/*
 * Base reply shape: a success flag and logger text that derived responses extend.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class Response
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("logger")]
        public string Logger { get; set; }
    }
}

/*
 * Body parsed from non-200 replies, adding the error_description text to Response.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class ErrorResponse : Response
    {
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}

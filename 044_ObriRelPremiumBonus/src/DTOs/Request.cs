/*
 * Base class for outgoing request bodies, carrying sale point identifiers that are left out of the
 * JSON when null.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class Request
    {
        /// <summary>
        /// Both arguments default to empty strings, so a caller that passes nothing still gets
        /// non-null values.
        /// </summary>
        public Request(string salePointId = "", string salePoint = "")
        {
            this.SalePointId = salePointId;
            this.SalePoint = salePoint;
        }

        [JsonProperty("sale_point_id", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SalePointId { get; set; }

        [JsonProperty("sale_point", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SalePoint { get; set; }
    }
}

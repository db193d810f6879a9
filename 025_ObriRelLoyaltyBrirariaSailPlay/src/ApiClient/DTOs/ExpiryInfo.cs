/*
 * Holds one expiry entry read from JSON. Quantity, points rate and expiring points stay strings,
 * while the expiry date is parsed into a DateTime and the bundle id into an int.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class ExpiryInfo
    {
        [JsonProperty("eligible_quantity")]
        public string EligibleQuantity { get; set; }
        [JsonProperty("eligible_points_rate")]
        public string EligiblePointsRate { get; set; }
        [JsonProperty("expire_date")]
        public DateTime ExpireDate { get; set; }
        [JsonProperty("bundle_id")]
        public int BundleId { get; set; }
        [JsonProperty("expiring_points")]
        public string ExpiringPoints { get; set; }
    }
}

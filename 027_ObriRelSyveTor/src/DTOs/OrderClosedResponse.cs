/*
 * Reply to the order-closed call. SendClosedOrder returns it only when Accepted is true and
 * otherwise puts ErrorCode and ErrorText into its exception.
 */
using Newtonsoft.Json;

namespace ObriRel.SyveTor.DTOs
{
    internal class OrderClosedResponse
    {
        [JsonProperty("accepted")]
        public bool Accepted { get; set; }

        [JsonProperty("pointsReward")]
        public int PointsReward { get; set; }

        [JsonProperty("pointsSpent")]
        public int PointsSpent { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorText")]
        public string ErrorText { get; set; }
    }
}

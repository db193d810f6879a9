using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    /// <summary>
    /// A marketing action that gave extra points (ExtraPoints.ActionsApplied). It stood only in the
    /// older DTO copy (src/DTOs/Responses/CalculateLightResponse.cs), which stays out of the build.
    /// </summary>
    public class ActionsApplied
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("points_delta")]
        public int PointsDelta { get; set; }
    }
}

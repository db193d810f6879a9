namespace ObriRel.MarkingExternalOperation.Models.DTOs.ExternalOperations
{
    using Newtonsoft.Json;

    /// <summary>
    /// The kiosk plugin's answer to getExternalData.
    /// </summary>
    public class ExternalDataResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}

/*
 * Wraps a single integer status, set by the constructor and serialized under status.
 */
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.DTO
{
    public class NotifyPluginResponse
    {
        public NotifyPluginResponse(int status)
        {
            Status = status;
        }

        [JsonProperty("status")]
        public int Status { get; set; }
    }
}

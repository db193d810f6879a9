/*
 * Status reply from the server. SendOperation treats "ok" in any letter case as success.
 */
using Newtonsoft.Json;

namespace SymeVo.QualityMark.QualityMark.Models
{
    public class QmStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}

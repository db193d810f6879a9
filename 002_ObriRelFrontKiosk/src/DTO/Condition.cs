/*
 * JSON shape of one campaign condition: id, type name, checksum, and its settings held as an
 * unparsed string.
 */
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.DTO
{
    public class Condition
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("settings")]
        public string Settings { get; set; }
        [JsonProperty("typeName")]
        public string TypeName { get; set; }
        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }
    }
}

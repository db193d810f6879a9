/*
 * JSON pair that binds a numeric client_id to its phone string.
 */
using Newtonsoft.Json;
namespace SymeVo.Taldero.Models.DTOs {
    public class ClientPhone {
        [JsonProperty(PropertyName = "client_id")]
        public int ClientId { get; set; }
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
    }
}

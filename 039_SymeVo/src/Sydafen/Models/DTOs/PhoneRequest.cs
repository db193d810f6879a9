/*
 * Wraps a phone number as the JSON body {"phone": ...}.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class PhoneRequest
    {
        [JsonProperty("phone")]
        public string Phone { get; set; }

        public PhoneRequest (string phone)
        {
            Phone = phone;
        }
    }

}

/*
 * Wraps one phone string as a JSON object under the phone key.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;

public class PhoneRequest
{
    [JsonProperty("phone")]
    public string Phone { get; set; }

    public PhoneRequest(string phone)
    {
        Phone = phone;
    }
}

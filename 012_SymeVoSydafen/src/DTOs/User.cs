/*
 * Birthday and fio strings bound to lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;
public class User
{
    [JsonProperty("birthday")]
    public string Birthday { get; set; }

    [JsonProperty("fio")]
    public string Fio { get; set; }
}

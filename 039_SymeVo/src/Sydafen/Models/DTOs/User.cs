/*
 * Holds a user's birthday and full name, read from the JSON keys "birthday" and "fio", both kept
 * as strings.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class User
    {
        [JsonProperty("birthday")]
        public string Birthday { get; set; }

        [JsonProperty("fio")]
        public string Fio { get; set; }

        public User() { }
    }
}

/*
 * JSON body returned by the waiter checkout endpoint, holding only WaiterMessage.
 */
using Newtonsoft.Json;

namespace SymeVo.QualityMark.WaiterApi.Models
{
    public class CheckOut
    {
        [JsonProperty("WaiterMessage")]
        public string WaiterMessage { get; set; }
    }
}

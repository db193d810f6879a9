/*
 * Carries a reply status serialized as "status"; the constructor overwrites the 200 initializer
 * with its argument.
 */
using Newtonsoft.Json;

namespace SymeVo.WelsaRix.Dtos
{
    public class RpcResponse
    {
        private const int SuccessStatusCode = 200;

        [JsonProperty("status")]
        public int Status { get; set; } = SuccessStatusCode;

        public RpcResponse(int status)
        {
            Status = status;
        }
    }
}

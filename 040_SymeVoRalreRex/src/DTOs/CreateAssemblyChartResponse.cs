/*
 * JSON reply to an assembly chart creation: a result string, a list of ResponseError entries, and
 * the created chart with its id, assembled product id and items. It uses public fields rather than
 * properties, and Newtonsoft maps them through their JsonProperty attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SymeVo.RalreRex.DTOs
{
    internal class CreateAssemblyChartResponse
    {
        [JsonProperty("result")]
        public string Result;

        [JsonProperty("errors")]
        public List<ResponseError> Errors;

        [JsonProperty("response")]
        public AssemblyChartResponse Response;
    }

    public class AssemblyChartResponse
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("assembledProductId")]
        public string AssembledProductId;

        [JsonProperty("items")]
        public List<Item> Items;
    }

    public class Item
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("productId")]
        public string ProductId;

        [JsonProperty("amountIn")]
        public decimal AmountIn;
    }
}

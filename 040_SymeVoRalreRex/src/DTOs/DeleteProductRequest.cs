/*
 * Request body that lists, by id, the products to delete.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    internal class DeleteProductRequest
    {
        [JsonProperty("items")]
        public List<ItemInfo> Items { get; set; }
    }

    internal class ItemInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }

}

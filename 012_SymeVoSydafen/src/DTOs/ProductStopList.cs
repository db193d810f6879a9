/*
 * A products array pairing each product id with a sale flag and an amount.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SymeVo.Sydafen.DTOs;

public class StopList
{
    [JsonProperty("products")]
    public List<StopListProduct> ProductsStopList;
    /// <summary>
    /// Starts empty so entries can be added at once; a null products value in JSON replaces the
    /// list with null.
    /// </summary>
    public StopList()
    {
        ProductsStopList = new();
    }
}

public class StopListProduct
{
    [JsonProperty("id")]
    public Guid ProductId { get; set; }

    [JsonProperty("allowedForSale")]
    public bool AllowedForSale { get; set; }

    [JsonProperty("amount")]
    public decimal Amount { get; set; }
}

/*
 * Optional data attached to an order, written to and read from JSON; a null IdServer or CardNumber
 * is left out when written.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.Sydafen.DTOs;

class OrderExternalData
{
    public OrderExternalData() { }

    public OrderExternalData(int? idServer, string cardNumber, decimal discountPercent, bool isSydafenOrder)
    {
        // With neither a server id nor a card number, the discount percent and flag passed in are
        // dropped and the defaults stay.
        if (idServer == null && cardNumber == null)
            return;
        IdServer = idServer;
        CardNumber = cardNumber;
        DiscountPercent = discountPercent;
        IsSydafenOrder = isSydafenOrder;
    }

    [JsonProperty("IdServer", NullValueHandling = NullValueHandling.Ignore)]
    public int? IdServer = null;

    [JsonProperty("CardNumber", NullValueHandling = NullValueHandling.Ignore)]
    public string CardNumber = null;

    [JsonProperty("DiscountPercent", NullValueHandling = NullValueHandling.Ignore)]
    public decimal DiscountPercent = 0;

    [JsonProperty("IsSydafenOrder", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSydafenOrder = false;

    /// <summary>
    /// A null or empty string and malformed JSON both return null, so callers cannot tell them
    /// apart.
    /// </summary>
    public static OrderExternalData JsonDeserializer(string data)
    {
        try
        {
            return string.IsNullOrEmpty(data) ?
                null :
                JsonConvert.DeserializeObject<OrderExternalData>(data);
        }
        catch (Exception)
        {
            return null;
        }
    }
}

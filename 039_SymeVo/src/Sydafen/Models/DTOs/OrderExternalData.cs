/*
 * Holds the JSON data that is attached to an order: the server id, the card number, a discount
 * percent and a flag. Instances come either from the constructor or from JsonDeserializer, and the
 * deserializer returns null instead of throwing.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.Sydafen.Models.DTOs
{
    internal class OrderExternalData
    {
        [JsonProperty("IdServer", NullValueHandling = NullValueHandling.Ignore)]
        public int? IdServer;

        [JsonProperty("CardNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string CardNumber;

        [JsonProperty("DiscountPercent", NullValueHandling = NullValueHandling.Ignore)]
        public decimal DiscountPercent;

        [JsonProperty("IsFxOrder", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFxOrder;

        public OrderExternalData() { }

        public OrderExternalData(int? idServer, string cardNumber, decimal discountPercent, bool isFxOrder = false)
        {
            // When both idServer and cardNumber are null, every field keeps its default (null,
            // null, 0, false), and the discount and flag arguments are ignored.
            if (!(idServer == null && cardNumber == null))
            {
                IdServer = idServer;
                CardNumber = cardNumber;
                DiscountPercent = discountPercent;
                IsFxOrder = isFxOrder;
            }
        }

        public static OrderExternalData JsonDeserializer(string data)
        {
            try
            {
                // A null or empty string gives null without parsing, and any exception from
                // malformed JSON is caught and also gives null. Callers must therefore treat null
                // as "no data".
                return string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<OrderExternalData>(data);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

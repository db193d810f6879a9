/*
 * Immutable JSON request asking whether a commodity mark may be sold for a product at an integer
 * item price.
 */
using System;
using System.Text.Json.Serialization;

namespace ObriRel.SouschefMarking.WebSocket.Dtos
{
    public class CheckMarkRequest
    {
        public CheckMarkRequest(Guid productId, string commodityMark, int itemPrice)
        {
            ProductId = productId;
            CommodityMark = commodityMark;
            ItemPrice = itemPrice;
        }
        
        [JsonPropertyName("productId")]
        public Guid ProductId { get; }

        [JsonPropertyName("commodityMark")]
        public string CommodityMark { get; }

        /// <summary>
        /// The price is a whole number; the client converts it from decimal before building this
        /// request.
        /// </summary>
        [JsonPropertyName("itemPrice")]
        public int ItemPrice { get; }
    }
}

/*
 * JSON request naming, by id, the order to pay over the websocket.
 */
using System;
using System.Text.Json.Serialization;

namespace ObriRel.SouschefMarking.WebSocket.Dtos
{
    public class PayOrderRequest
    {
        public PayOrderRequest(Guid orderId)
        {
            OrderId = orderId;
        }

        [JsonPropertyName("orderId")]
        public Guid OrderId { get; private set; }
    }
}

/*
 * Websocket client contract for mark checks and order payment, each answering with a status
 * response; it is also disposable.
 */
using System;
using System.Threading.Tasks;
using ObriRel.SouschefMarking.WebSocket.Dtos;

namespace ObriRel.SouschefMarking.WebSocket
{
    public interface IWebSocketClient : IDisposable
    {
        Task<BaseStatusResponse> CheckMarkAsync(Guid productId, string commodityMark, decimal itemPrice);
        Task<BaseStatusResponse> PayOrderAsync(Guid orderId);
    }
}

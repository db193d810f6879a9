/*
 * JSON-RPC marking: checks a commodity mark for a product with an optional price, and pays an
 * order by id.
 */
using System;
using ObriRel.Front.Kiosk.DTO;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface IMarkingService : IJsonRpcService
    {
        BaseSuccessWebSocketResponse CheckMark(Guid productId, string commodityMark, decimal? itemPrice);

        BaseSuccessWebSocketResponse PayOrder(Guid orderId);
    }
}

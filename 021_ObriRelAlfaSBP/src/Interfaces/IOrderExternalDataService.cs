/*
 * Reads, saves and deletes per-order QR payment data, keyed by order id.
 */
using ObriRel.AlfaSBP.Models;
using System;

namespace ObriRel.AlfaSBP.Interfaces
{
    public interface IOrderExternalDataService
    {
        OrderExternalData TryGetExternalData(Guid orderId);
        void TrySaveExternalData(OrderExternalData externalData, Guid orderId);
        void TryDeleteExternalData(Guid orderId);

    }
}

/*
 * Stores receipt cache entries keyed by order Guid, to be looked up, replaced or cleared.
 */
using System;
using ObriRel.MongoliaFiscalService.Mappers;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    public interface IReceiptCache
    {
        void AddOrUpdate(Guid orderId, ReceiptProductsCache receipt);
        void ClearAll();
        bool Contains(Guid orderId);
        bool TryGetValue(Guid orderId, out ReceiptProductsCache receipt);
    }
}

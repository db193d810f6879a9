/*
 * Turns a fiscal service answer into a cache entry. A null answer, or one without receipts, yields
 * an entry with no Id or Date. Otherwise Id and Date are copied, and ProductCacheItems is the
 * initializer's empty list in both branches.
 */
using System.Collections.Generic;
using ObriRel.MongoliaFiscalService.DTOs;

namespace ObriRel.MongoliaFiscalService.Mappers
{
    public static class ReceiptResponseMapper
    {
        public static ReceiptProductsCache ToProductsCache(ReceiptResponse response)
        {
            if (response?.Receipts == null)
            {
                return new ReceiptProductsCache
                {
                    ProductCacheItems = new List<Models.ProductCacheItem>()
                };
            }

            return new ReceiptProductsCache
            {
                Id = response.Id,
                Date = response.Date,
            };
        }
    }
}

/*
 * Stores cached receipt products for each order id in a SQLite-backed collection, so an order's
 * receipt data can be saved, checked and read back. Every method passes straight through to that
 * one collection.
 */
using System;
using Get.Common.SqlLiteCache;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class ReceiptCache : IReceiptCache
    {
        private readonly ISqliteDatabase _database;
        private readonly SqliteCollection<Guid, ReceiptProductsCache> _receiptCollection;
        private const string TableName = "Receipts";

        public ReceiptCache(ISqliteDatabase database)
        {
            _database = database;
            _receiptCollection = _database.CreateNewCollection<Guid, ReceiptProductsCache>(TableName);
        }

        /// <summary>
        /// Replaces any receipt already stored for the same order id.
        /// </summary>
        public void AddOrUpdate(Guid orderId, ReceiptProductsCache receipt)
        {
            _receiptCollection.AddOrUpdate(orderId, receipt);
        }

        /// <summary>
        /// Removes the entries for every order, not just one.
        /// </summary>
        public void ClearAll()
        {
            _receiptCollection.RemoveAll();
        }

        public bool Contains(Guid orderId)
        {
            return _receiptCollection.Contains(orderId);
        }

        public bool TryGetValue(Guid orderId, out ReceiptProductsCache receipt)
        {
            return _receiptCollection.TryGetById(orderId, out receipt);
        }
    }
}

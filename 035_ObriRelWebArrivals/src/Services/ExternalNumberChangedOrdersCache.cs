/*
 * Keeps a set of order ids in a SQLite table. Add stores the id or refreshes it with the current
 * time, Contains looks only at the key, and Clear empties the table.
 */
using System;
using Get.Common.SqlLiteCache;
using ObriRel.WebArrivals.Interfaces;

namespace ObriRel.WebArrivals.Services
{
    /// <summary>
    /// Ids of orders already stamped with an external number, persisted in SQLite.
    /// </summary>
    public class ExternalNumberChangedOrdersCache : IExternalNumberChangedOrdersCache
    {
        /// <summary>
        /// Renaming this points the collection at another table, and ids stored under the old one
        /// are no longer seen.
        /// </summary>
        private const string TableName = "ExternalNumberChangedOrders";

        private readonly SqliteCollection<Guid, DateTime> _orders;

        public ExternalNumberChangedOrdersCache(ISqliteDatabase database)
        {
            _orders = database.CreateNewCollection<Guid, DateTime>(TableName);
        }

        public void Add(Guid orderId) => _orders.AddOrUpdate(orderId, DateTime.Now);

        public bool Contains(Guid orderId) => _orders.Contains(orderId);

        public void Clear() => _orders.RemoveAll();
    }
}

/*
 * Stores the last known kitchen status per base order id in a SQLite-backed collection, so status
 * comparisons survive a restart. Each method forwards directly to that collection.
 */
using System;
using System.Linq;
using Get.Common.SqlLiteCache;
using ObriRel.WebArrivals.Core;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.WebArrivals.Services
{
    public class KitchenOrdersCache : IKitchenOrdersCache
    {
        private const string TableName = "KithenOrders";

        private readonly ISqliteDatabase _database;
        /// <summary>
        /// Values are typed nullable, but AddOrUpdate here only ever writes a non-null status.
        /// </summary>
        private readonly SqliteCollection<Guid, KitchenOrderStatus?> _kitchenOrderCollection;
    
        public KitchenOrdersCache(ISqliteDatabase database)
        {
            _database = database;
            _kitchenOrderCollection =
                _database.CreateNewCollection<Guid, KitchenOrderStatus?>(
                    TableName);
        }

        public void AddOrUpdate(Guid orderId, KitchenOrderStatus kitchenOrderStatus)
        {
            _kitchenOrderCollection.AddOrUpdate(orderId, kitchenOrderStatus);
        }

        public void ClearAll()
        {
            // Empties every stored status, so the next notification for any order is treated as a
            // first sighting.
            _kitchenOrderCollection.RemoveAll();
        }

        public bool Contains(Guid orderId)
        {
            return _kitchenOrderCollection.Contains(orderId);
        }

        public bool TryGetValue(Guid orderId, out KitchenOrderStatus? kitchenOrderStatus)
        {
            return _kitchenOrderCollection.TryGetById(orderId, out kitchenOrderStatus);
        }
    }
}

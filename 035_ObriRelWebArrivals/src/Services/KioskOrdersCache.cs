/*
 * Persists a set of order ids in a SQLite-backed collection that holds a single row, keyed by
 * ColumnName, whose value is the whole HashSet. Each change reads the set, edits it in memory and
 * writes the full set back.
 */
using System;
using System.Collections.Generic;
using Get.Common.SqlLiteCache;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;

namespace ObriRel.WebArrivals.Services
{
    public class KioskOrdersCache : IKioskOrdersCache
    {
        private const string TableName = "OrdersFromKiosk";
        private const string ColumnName = "Orders";
        
        private readonly ISqliteDatabase _database;
        private readonly ILog _log;
        private readonly SqliteCollection<string, HashSet<Guid>> _kioskOrdersCollection;
        
        public KioskOrdersCache(ISqliteDatabase database, ILog log)
        {
            _database = database;
            _log = log;
            _kioskOrdersCollection = _database.CreateNewCollection<string, HashSet<Guid>>(TableName);
            
            EnsureCollectionInitialized();
        }
        
        private void EnsureCollectionInitialized()
        {
            // Seeds the row only when the collection is empty, so ids already stored survive a
            // restart. Add and Remove do nothing if the row is missing.
            if (_kioskOrdersCollection.Count == 0)
            {
                _kioskOrdersCollection.AddOrUpdate(ColumnName, new HashSet<Guid>());
            }
        }
        
        public void Add(Guid orderId)
        {
            if (_kioskOrdersCollection.TryGetById(ColumnName, out var orders))
            {
                // A duplicate id leaves the set unchanged, but the set is still written back.
                orders.Add(orderId);
                _kioskOrdersCollection.AddOrUpdate(ColumnName, orders);
            }
        }
        
        public bool Contains(Guid orderId)
        {
            // Returns false both when the row is missing and when the id is absent.
            return _kioskOrdersCollection.TryGetById(ColumnName, out var orders) && orders.Contains(orderId);
        }
        
        public void Remove(Guid orderId)
        {
            if (_kioskOrdersCollection.TryGetById(ColumnName, out var orders))
            {
                orders.Remove(orderId);
                _kioskOrdersCollection.AddOrUpdate(ColumnName, orders);
            }
        }
        
        public void Clear()
        {
            // Removes the seed row as well, then seeds it again so later Add calls still persist.
            _kioskOrdersCollection.RemoveAll();
            EnsureCollectionInitialized();
        }
    }
}

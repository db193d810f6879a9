/*
 * Keeps OrderData per order in a SQLite-backed collection named "Orders", keyed by the order Guid.
 * The cache supports add or update, existence checks, lookup, and removal of entries by age.
 */
namespace ObriRel.AutoAddingServiceCharge;

using System;
using Get.Common.SqlLiteCache;
using Resto.Front.Api;
using System.Linq;
using ObriRel.AutoAddingServiceCharge.Models;

public class OrderCache
{
    private const string TableName = "Orders";

    private readonly ISqliteDatabase _database;
    private readonly SqliteCollection<Guid, OrderData> _orderCollection;

    public OrderCache(ISqliteDatabase database)
    {
        _database = database;
        _orderCollection = _database.CreateNewCollection<Guid, OrderData>(TableName);
    }

    public void AddOrUpdate(Guid orderId, OrderData receipt)
    {
        _orderCollection.AddOrUpdate(orderId, receipt);
        PluginContext.Log.Info($"OrderCache: Added/Updated order {orderId} in cache.");
    }

    public bool Contains(Guid orderId)
    {
        return _orderCollection.Contains(orderId);
    }

    /// <summary>
    /// Matching keys are copied into a list before any removal, so the collection is not changed
    /// while it is enumerated. Entries with a null value are never removed here. The comparison is
    /// strict: with a lifetime of 2 hours, an entry updated exactly 2 hours before the threshold
    /// moment is kept.
    /// </summary>
    public void RemoveOlderThan(TimeSpan lifetime)
    {
        // LastUpdated is compared against a threshold built from UTC time.
        var thresholdDate = DateTime.UtcNow.Subtract(lifetime);

        var outdatedOrderIds = _orderCollection.GetAll()
            .Where(o => (o.Value != null) && (o.Value.LastUpdated < thresholdDate))
            .Select(o => o.Key)
            .ToList();

        foreach (var orderId in outdatedOrderIds)
        {
            _orderCollection.Remove(orderId);
        }
    }

    public bool TryGetValue(Guid orderId, out OrderData receipt)
    {
        return _orderCollection.TryGetById(orderId, out receipt);
    }
}

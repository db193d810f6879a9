/*
 * Keeps OrderDataEntity records keyed by order id in a SQLite file in the plugin's data storage
 * directory. The file is named from ShortPluginName plus ".db", and the records go into a
 * collection named "Orders". Each method delegates directly to that collection. The database is
 * opened in the constructor and closed by Dispose.
 */
using Get.Common.SqlLiteCache;
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

using Resto.Front.Api;

using System;
using System.Collections.Generic;
using System.IO;

using static FenvoDex.OrdersStorageCells.Properties.Resources;

namespace FenvoDex.OrdersStorageCells.Services;

internal class SqlLiteService : ISqlLiteService, IDisposable
{
    private readonly ILog _log;
    private readonly SqliteDatabase _db;
    private readonly SqliteCollection<Guid, OrderDataEntity> _ordersCache;
    /// <summary>
    /// Built when the object is constructed, giving "&lt;data storage
    /// directory&gt;/&lt;ShortPluginName&gt;.db".
    /// </summary>
    private readonly string _fullPathToDb = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{ShortPluginName}.db");

    /// <summary>
    /// Trims whitespace, reads empty strings back as null and writes null values too, so empty and
    /// missing text end up the same.
    /// </summary>
    private readonly MapperSettings _mapperSettings = new MapperSettings()
    {
        TrimWhiteSpace = true,
        ParseEmptyStringToNull = true,
        SerializeNullValues = true
    };

    public SqlLiteService(ILog log)
    {
        _log = log;
        _db = new SqliteDatabase(_fullPathToDb, null);
        // Entities are keyed by OrderId, so AddOrUpdate with an id already present overwrites the
        // stored entity.
        _ordersCache = _db.CreateNewCollection<Guid, OrderDataEntity>("Orders", _mapperSettings);
        _log.Info("Path to data base:\"" + _fullPathToDb + "\"");
    }
    public void AddOrUpdate(OrderDataEntity entity)
    {
        _ordersCache.AddOrUpdate(entity.OrderId, entity);
    }

    public bool Contains(Guid orderId)
    {
        return _ordersCache.Contains(orderId);
    }

    public List<OrderDataEntity> GetAll()
    {
        // A null result becomes an empty list, so callers can iterate without a null check.
        return _ordersCache.GetAllEntities() ?? new List<OrderDataEntity>();
    }

    public OrderDataEntity GetById(Guid orderId)
    {
        return _ordersCache.GetById(orderId);
    }

    public void Remove(Guid orderId)
    {
        _ordersCache.Remove(orderId);
    }

    public void RemoveAll()
    {
        _ordersCache.RemoveAll();
    }

    public bool TryGet(Guid orderId, out OrderDataEntity entity)
    {
        // Two lookups: Contains guards GetById, and a missing id yields a null entity and false.
        entity = _ordersCache.Contains(orderId) ? _ordersCache.GetById(orderId) : null;
        return entity != null;
    }

    public void Dispose()
    {
        _db?.Dispose();
    }
}

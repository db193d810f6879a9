/*
 * Keeps a persistent, process-wide map from Guid to Data in a collection named by CacheKeyName,
 * created from the plugin's database cache on first use of the class. Callers add, read all, count
 * or clear entries through these static members.
 */
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using ObriRel.MarkingExternalOperation.Models.DTOs.ExternalOperations;

namespace ObriRel.MarkingExternalOperation.Cache;

public static class PluginCache
{
    /// <summary>
    /// Because CacheKeyName is a constant, it is already set when this initializer runs, even
    /// though it is declared further down.
    /// </summary>
    private static readonly Get.Common.SqlLiteCache.SqliteCollection<Guid, Data> _cacheEntities =
        MarkingExternalOperationsPlugin.DatabaseCache.CreateNewCollection<Guid, Data>(CacheKeyName);

    private const string CacheKeyName = "markedProductsCache";
    
    public static int CacheEntitiesCount => _cacheEntities.Count;
    
    public static void AddOrUpdate(Guid id, Data cacheEntity)
    {
        _cacheEntities.AddOrUpdate(id, cacheEntity);
    }

    public static Dictionary<Guid, Data> GetCacheEntities()
    {
        return _cacheEntities.GetAll();
    }

    public static void ClearAll()
    {
        _cacheEntities.RemoveAll();
    }
}

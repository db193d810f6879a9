/*
 * Contract a collection uses to reach its store: typed collection creation and fresh open
 * connections.
 */
using System;
using global::Microsoft.Data.Sqlite;

namespace Get.Common.SqlLiteCache;

public interface ISqliteDatabase : IDisposable
{
    SqliteCollection<K, V> CreateNewCollection<K, V>(string collectionName, MapperSettings? mapSettings = null);
    SqliteConnection GetOpenConnection();
}

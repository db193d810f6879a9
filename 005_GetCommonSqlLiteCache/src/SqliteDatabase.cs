using System;
using System.IO;
using Get.Common.SqlLiteCache;
using global::Microsoft.Data.Sqlite;


namespace Get.Common.SqlLiteCache;


/// <summary>
/// Owns the physical database file and a keep-alive connection.
/// </summary>
public sealed class SqliteDatabase : ISqliteDatabase
{
    readonly string _dbPath;
    readonly MapperSettings _defaultMapper;
    /// <summary>
    /// Held open for the database's lifetime so the shared cache and WAL settings persist between
    /// short-lived connections.
    /// </summary>
    readonly SqliteConnection _keeper;
    bool _disposed;

    /// <param name="dbFullName">Absolute path to .sqlite file</param>
    /// <param name="mapSettings">Applied unless overridden at collection level</param>
    public SqliteDatabase(string dbFullName, MapperSettings? mapSettings = null)
    {
        _dbPath = dbFullName ?? throw new ArgumentNullException(nameof(dbFullName));
        _defaultMapper = mapSettings ?? new();
        // GetDirectoryName returns null for a root path; "." then keeps CreateDirectory from
        // throwing.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_dbPath)) ?? ".");

        // Build the keeper connection (no Pooling key needed)
        _keeper = new SqliteConnection($"Data Source={_dbPath};Cache=Shared");
        _keeper.Open();

        // PRAGMAs
        using var cmd = _keeper.CreateCommand();
        // journal_mode is stored in the file, so WAL applies to every later connection too.
        cmd.CommandText = "PRAGMA journal_mode=WAL;";  // concurrent reads
        cmd.ExecuteNonQuery();
        // synchronous and foreign_keys are per connection and affect only the keeper.
        cmd.CommandText = "PRAGMA synchronous=NORMAL;";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "PRAGMA foreign_keys=ON;";
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Create or open a typed collection.
    /// </summary>
    public SqliteCollection<K, V> CreateNewCollection<K, V>(string collectionName,
                                                            MapperSettings? mapSettings = null)
    {
        var map = mapSettings ?? _defaultMapper;
        EnsureTable(collectionName);
        return new SqliteCollection<K, V>(collectionName, this, map);
    }

    /// <summary>
    /// Allocate a *new* open connection to the database.
    /// </summary>
    public SqliteConnection GetOpenConnection()
    {
        // Every call opens a new connection; callers own it and must dispose it.
        var cn = new SqliteConnection($"Data Source={_dbPath};Cache=Shared");
        cn.Open();
        return cn;
    }

    #region private helpers
    void EnsureTable(string collectionName)
    {
        using var cn = GetOpenConnection();
        using var cmd = cn.CreateCommand();

        // Same ']' escaping as the collection, so both address the same table.
        cmd.CommandText = $"CREATE TABLE IF NOT EXISTS [{collectionName?.Replace("]", "]]")}] (" +
                          $"Id TEXT PRIMARY KEY," +
                          $"Value TEXT NOT NULL);";
        cmd.ExecuteNonQuery();
    }
    #endregion private helpers


    #region IDisposable
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Only the keeper is closed; connections already handed out stay with their callers.
        _keeper?.Dispose();
    }
    #endregion
}

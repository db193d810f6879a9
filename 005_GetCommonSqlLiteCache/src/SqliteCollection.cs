/*
 * Stores values of type V as JSON text in one SQLite table, keyed by K written as an
 * invariant-culture string. Each operation opens its own connection through the database object.
 * Keys are read back by parsing that text, with Guid taking its own path. The row count is read
 * once at construction and then only adjusted in process by the add and remove methods. Rows
 * changed through other instances or connections therefore don't show in Count. The table must
 * exist before construction, since the constructor counts its rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using global::Microsoft.Data.Sqlite;

namespace Get.Common.SqlLiteCache;

/// <summary>
/// Typed key-value store backed by a single SQLite table.
/// Thread-safe under WAL-mode concurrency.
/// </summary>
public sealed class SqliteCollection<K, V>
{
    private readonly ISqliteDatabase _db;
    private readonly string _name;
    private readonly global::Newtonsoft.Json.JsonSerializerSettings _json;
    /// <summary>
    /// Changed with Interlocked on add and remove paths; RemoveAll overwrites it directly.
    /// </summary>
    private int _count;                       // cached for O(1) Count

    internal SqliteCollection(string collectionName,
                              ISqliteDatabase db,
                              MapperSettings map)
    {
        // Doubling each closing bracket keeps the name inside the [...] quoting used by every
        // statement, e.g. a]b becomes a]]b. A null name throws before db is checked.
        _name = collectionName?.Replace("]", "]]") ?? throw new ArgumentNullException(nameof(collectionName));
        _db = db ?? throw new ArgumentNullException(nameof(db));
        // Null settings fall back to defaults; the JSON settings are built once and reused by
        // every call.
        _json = (map ?? new MapperSettings()).ToJsonSettings();

        _count = GetCount();      // warm cache
    }

    #region API
    /// <summary>Number of rows (tracked in-process).</summary>
    public int Count => _count;


    /// <summary>
    /// The scalar comes back as a 64-bit integer and is narrowed to int.
    /// </summary>
    int GetCount()
    {
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(1) FROM [{_name}]";
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>Insert or replace an entity by a primary key.</summary>
    public void AddOrUpdate(K id, V entity)
    {
        // A null key throws here, before anything is serialized or written.
        var keyStr = SqlLiteHelper.KeyToString(id) ?? throw new ArgumentNullException(nameof(id));
        var json = SqlLiteHelper.Serialize(entity, _json);
        // Checked on a separate connection before the upsert; the result decides whether the
        // cached count grows.
        var isNew = !Contains(id);

        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        // The upsert keeps one row per Id: a repeated key replaces Value instead of raising a
        // constraint error.
        cmd.CommandText = $"INSERT INTO [{_name}] (Id, Value) VALUES ($id, $val)" +
                          $"ON CONFLICT(Id) DO UPDATE SET Value = excluded.Value;";
        cmd.Parameters.AddWithValue("$id", keyStr);
        cmd.Parameters.AddWithValue("$val", json);
        cmd.ExecuteNonQuery();

        if (isNew) Interlocked.Increment(ref _count);
    }

    /// <summary> Whether a <paramref name="id"/> exists. </summary>
    public bool Contains(K id)
    {
        var keyStr = SqlLiteHelper.KeyToString(id);
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT 1 FROM [{_name}] WHERE Id = $id LIMIT 1";
        cmd.Parameters.AddWithValue("$id", keyStr);
        using var rdr = cmd.ExecuteReader();
        return rdr.Read();
    }

    /// <summary>Return all keys currently present in the table.</summary>
    public List<K> GetAllKeys()
    {
        var list = new List<K>();
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT Id FROM [{_name}]";

        using var rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
            var str = rdr.GetString(0);
            // Convert.ChangeType can't turn a string into a Guid, so Guid is parsed directly;
            // other types convert invariantly, e.g. "42" to int 42.
            if (typeof(K) == typeof(Guid))
                list.Add((K)(object)Guid.Parse(str));
            else
                list.Add((K)Convert.ChangeType(str, typeof(K), CultureInfo.InvariantCulture));
        }
        return list;
    }

    /// <summary>Return all entities currently present in the table.</summary>
    public List<V> GetAllEntities()
    {
        var list = new List<V>();
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT Value FROM [{_name}]";

        using var rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
            var str = rdr.GetString(0);
            list.Add(SqlLiteHelper.Deserialize<V>(str, _json));
        }
        return list;
    }

    public Dictionary<K, V> GetAll()
    {
        var dict = new Dictionary<K, V>();
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT Id, Value FROM [{_name}]";

        using var rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
            var keyStr = rdr.GetString(0);
            K key;
            if (typeof(K) == typeof(Guid))
                key = (K)(object)Guid.Parse(keyStr);
            else
                key = (K)Convert.ChangeType(keyStr, typeof(K), CultureInfo.InvariantCulture);

            var value = SqlLiteHelper.Deserialize<V>(rdr.GetString(1), _json);
            // Indexer assignment means that if two stored Ids parse to the same key, such as "01"
            // and "1" for int, the later row wins instead of throwing.
            dict[key] = value;
        }
        return dict;



    }

    /// <summary>Return the entity with the given <paramref name="id"/> or <see langword="null"/>.</summary>
    public V? GetById(K id)
    {
        var keyStr = SqlLiteHelper.KeyToString(id);
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"SELECT Value FROM [{_name}] WHERE Id = $id";
        cmd.Parameters.AddWithValue("$id", keyStr);

        // A missing row gives a null scalar and so default(V), the same result as a stored value
        // that deserializes to default.
        var json = cmd.ExecuteScalar() as string;
        return json is null ? default
                             : SqlLiteHelper.Deserialize<V>(json, _json);
    }

    /// <summary> Attempt to fetch an entity
    /// </summary>
    public bool TryGetById(K id, out V? entity)
    {
        entity = GetById(id);
        // Success means the value differs from default(V), so a stored null, or a stored 0 when V
        // is int, reports false just like a missing key.
        return !Equals(entity, default(V));
    }

    /// <summary>Remove the entity with the given <paramref name="id"/>.</summary>
    public void Remove(K id)
    {
        // Existence is checked on its own connection first; the delete's affected-row count then
        // decides the decrement.
        if (!Contains(id)) return;

        var keyStr = SqlLiteHelper.KeyToString(id);
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"DELETE FROM [{_name}] WHERE Id = $id";
        cmd.Parameters.AddWithValue("$id", keyStr);

        if (cmd.ExecuteNonQuery() > 0) Interlocked.Decrement(ref _count);
    }

    /// <summary>Remove the given <paramref name="entity"/>.</summary>
    public bool Remove(V entity)
    {
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        // Scans every row and compares with Equals, so matching depends on V's equality; for a
        // reference type without an override only the same instance matches, which a freshly
        // deserialized object is not.
        cmd.CommandText = $"SELECT Id, Value FROM [{_name}]";

        using var rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
            var currentId = rdr.GetString(0);
            var currentEntity = SqlLiteHelper.Deserialize<V>(rdr.GetString(1), _json);
            if (Equals(currentEntity, entity))
            {
                // The reader is closed before the delete runs on the same connection; only the
                // first matching row is removed.
                rdr.Close();
                using var delCmd = cn.CreateCommand();
                delCmd.CommandText = $"DELETE FROM [{_name}] WHERE Id = $id";
                delCmd.Parameters.AddWithValue("$id", currentId);
                var affected = delCmd.ExecuteNonQuery();
                if (affected > 0)
                    Interlocked.Decrement(ref _count);
                return affected > 0;
            }
        }
        return false; // Not found
    }



    /// <summary> Remove all entries from the collection.</summary>
    public void RemoveAll()
    {
        using var cn = _db.GetOpenConnection();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = $"DELETE FROM [{_name}]";
        cmd.ExecuteNonQuery();
        // Reset to zero rather than counting the rows removed.
        _count = 0;
    }


}
#endregion API

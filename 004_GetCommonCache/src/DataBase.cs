using LiteDB;
using LiteDB.Engine;
using System;
using System.Collections.Generic;

namespace Get.Common.Cache
{
    /// <summary>
    /// LiteDB database engine.
    /// <para>Documentation: https://www.litedb.org/api/. - API</para>
    /// <para>Documentation: https://www.litedb.org/api/query. - Querying</para>
    /// <para>Nuget-Package: https://www.nuget.org/packages/LiteDB. - Get LiteDB</para>
    /// </summary>
    public class DataBase : IDisposable
    {
        private readonly LiteDatabase _db;
        private readonly List<ILiteDatabaseCollection> _collections;

        /// <summary>
        /// Create a new LiteDB database.
        /// </summary>
        /// <param name="dbFullName">Full path of the LiteDB database file</param>
        /// <param name="password">Databse password, can be null</param>
        /// <param name="setUtcDates">True to defines if all dates stored in BsonDocument will be converted to UTC dates (isDst = false).</param>
        /// <param name="checkpointSize">If WAL file size is greater than this value (in bytes), on close (or in idle time), do checkpoint. In bytes.</param>
        /// <param name="limitSizeInByte">Limit size of data file (size in bytes). In bytes.</param>
        /// <param name="timeout">Gets or sets connection open timeout.</param>
        /// <param name="userVersion">User version for your database.</param>
        public DataBase(string dbFullName, string password = null, bool setUtcDates = false, int checkpointSize = 1000, long limitSizeInByte = 0, TimeSpan? timeout = null, int userVersion = 0)
        {
            // The engine is built here from only the file name and password; the other settings
            // are applied afterwards through the database properties.
            _db = new LiteDatabase(new LiteEngine(new EngineSettings() { Password = password, Filename = dbFullName }), null, true);
            _collections = new List<ILiteDatabaseCollection>();

            _db.UtcDate = setUtcDates;

            // Zero or negative values leave the engine default in place, so a caller cannot set
            // these to zero through this constructor.
            if (checkpointSize > 0)
            {
                _db.CheckpointSize = checkpointSize;
            }
            if (limitSizeInByte > 0)
            {
                _db.LimitSize = limitSizeInByte;
            }
            // A null timeout keeps the engine default timeout.
            if (timeout != null)
            {
                _db.Timeout = (TimeSpan)timeout;
            }
            if (userVersion > 0)
            {
                _db.UserVersion = userVersion;
            }
        }

        /// <summary>
        /// Create or open a collection in the database.
        /// </summary>
        /// <typeparam name="K">Bson ID value type for the _id field. This can be 'int','long','Guid' or 'ObjectId'.</typeparam>
        /// <typeparam name="V">Documentclass to save in the database. The documents themself are saved as json.</typeparam>
        /// <param name="collectionName">Name of the collection in the database.</param>
        /// <param name="mapSettings">Mapper settings for Bson serialisation. (Parameter not applied for collections with an explicit ID type.)</param>
        /// <returns>The collection</returns>
        public LiteDatabaseCollection<K, V> CreateNewCollection<K, V>(string collectionName, MapperSettings mapSettings = null)
        {
            // mapSettings is not passed on, so keyed collections never change the global mapper
            // settings.
            LiteDatabaseCollection<K, V> newCollection = new LiteDatabaseCollection<K, V>(collectionName, _db, null);
            // Every created collection is kept in this list; calling this twice with the same name
            // gives two objects whose counts are tracked separately.
            _collections.Add(newCollection);
            return newCollection;
        }

        /// <summary>
        /// Create or open a collection in the database.
        /// </summary>
        /// <typeparam name="V">Documentclass to save in the database. The documents themself are saved as json.</typeparam>
        /// <param name="collectionName">Name of the collection in the database.</param>
        /// <param name="mapSettings">Mapper settings for Bson serialisation [null = no changes].</param>
        /// <returns>The collection</returns>
        public LiteDatabaseCollection<V> CreateNewCollection<V>(string collectionName, MapperSettings mapSettings = null)
        {
            LiteDatabaseCollection<V> newCollection = new LiteDatabaseCollection<V>(collectionName, _db, mapSettings);
            _collections.Add(newCollection);
            return newCollection;
        }

        public void Dispose()
        {
            // Only the database is disposed; the collections handed out still refer to it and must
            // not be used afterwards.
            _db?.Dispose();
        }
    }
}

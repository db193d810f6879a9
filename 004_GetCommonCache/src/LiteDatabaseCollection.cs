using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Get.Common.Cache
{
    /// <summary>
    /// A collection of LiteDB objects (records),
    /// </summary>
    /// <typeparam name="K">Bson ID value type for the _id field. This can be 'int','long','Guid' or 'ObjectId'</typeparam>
    /// <typeparam name="V">Documentclass to save in the database. The documents themselfes are saved as json.</typeparam>
    public class LiteDatabaseCollection<K, V> : ILiteDatabaseCollection
    {
        public int Count => _count;

        private readonly LiteDatabase _db;
        private readonly ILiteCollection<DbClass> _collection;

        private int _count;

        /// <summary>
        /// Database class to save bson id and entity together.
        /// </summary>
        private class DbClass
        {
            /// <summary>
            /// Entry ID.
            /// </summary>
            [BsonId]
            public K _id { get; set; }

            /// <summary>
            /// Entry value.
            /// </summary>
            public V _value { get; set; }
        }

        internal LiteDatabaseCollection(string collectionName, LiteDatabase db, MapperSettings mapSettings = null)
        {
            //check type
            if (!typeof(K).Equals(typeof(int)) && !typeof(K).Equals(typeof(Guid)) && !typeof(K).Equals(typeof(ObjectId)) && !typeof(K).Equals(typeof(long)))
            {
                throw new Exception("Bson ID can be 'int', 'long', 'Guid' or 'ObjectId'");
            }

            _db = db;
            // The auto-id setting does not apply here, because every insert carries an explicit
            // _id.
            _collection = _db.GetCollection<DbClass>(collectionName, BsonAutoId.ObjectId);
            // The count is read once by scanning all entries; later changes are tracked in _count
            // rather than recounted.
            _count = _collection.FindAll().Count();

            // These settings go to the global mapper, so they affect every collection and every
            // later mapping in the process, not only this one.
            if (mapSettings != null)
            {
                BsonMapper.Global.EmptyStringToNull = mapSettings.ParseEmptyStringToNull;
                BsonMapper.Global.TrimWhitespace = mapSettings.TrimWhiteSpace;
                BsonMapper.Global.SerializeNullValues = mapSettings.SerializeNullValues;
            }
        }

        /// <summary>
        /// Add or update a entity by using the id.
        /// If the id exists then the entry will be updated, otherwise it will be added.
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <param name="entity">Entity to add/update</param>
        public void AddOrUpdate(K id, V entity)
        {
            // Contains followed by Update or Add is two separate steps; another writer between
            // them can make the Add fail on a duplicate key.
            if (Contains(id))
            {
                Update(id, entity);
            }
            else
            {
                Add(id, entity);
            }
        }

        /// <summary>
        /// Add entity by using the id.
        /// The unique ID-field is not checked in the database. An error will be thrown when inserting a non-unique value
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <param name="entity">Entity to add</param>
        private void Add(K id, V entity)
        {
            _collection.Insert(new BsonValue(id), new DbClass() { _id = id, _value = entity });
            // The counter is raised only after a successful insert; a duplicate key throws before
            // this line and the count stays unchanged.
            Interlocked.Increment(ref _count);
        }

        /// <summary>
        /// Update entity by using the id.
        /// If the id does not exist the entry will NOT be updated or inserted.
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <param name="entity">Entity to update</param>
        private void Update(K id, V entity)
        {
            _collection.Update(new DbClass() { _id = id, _value = entity });
        }

        /// <summary>
        /// Check if the entry with the id exists in the collection
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <returns>True if exists, false otherwise</returns>
        public bool Contains(K id)
        {
            if (id is int)
            {
                // The key is boxed as K, so it is turned into a string and parsed back to pick the
                // matching BsonValue overload, for example 42 becomes "42" and then 42.
                return _collection.FindById(int.Parse(id.ToString())) != null;
            }
            if (id is Guid)
            {
                return _collection.FindById(Guid.Parse(id.ToString())) != null;
            }
            if (id is long)
            {
                return _collection.FindById(long.Parse(id.ToString())) != null;
            }
            // Any K that is not int, Guid or long reaches this line; the constructor only lets
            // ObjectId through, so it is an ObjectId here.
            return _collection.FindById(id as ObjectId) != null;
        }

        /// <summary>
        /// Get all keys
        /// </summary>
        /// <returns>keys in a list</returns>
        public List<K> GetAllKeys()
        {
            return _collection.FindAll().Select(x => x._id).ToList();
        }

        /// <summary>
        /// Get all Entities.
        /// <para>This function will lose a potential key.</para> 
        /// <para>Use this only if the key is not needed.</para>
        /// </summary>
        /// <returns>Entities in a list</returns>
        public List<V> GetAllEntities()
        {
            return _collection.FindAll().Select(x => x._value).ToList();
        }

        /// <summary>
        /// Get dictionary<Key, entity> of all elements in the collection.
        /// </summary>
        /// <returns>A dictionary key-entity pair</returns>
        public Dictionary<K, V> GetAll()
        {
            return _collection.FindAll().ToDictionary(x => x._id, x => x._value);
        }

        /// <summary>
        /// Get entity by id.
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <returns>Entity or thorws an exception if it could not be found.</returns>
        public V GetById(K id)
        {
            if (id is int)
            {
                // FindById returns null for an unknown id, so reading _value then throws a
                // NullReferenceException.
                return _collection.FindById(int.Parse(id.ToString()))._value;
            }
            if (id is Guid)
            {
                return _collection.FindById(Guid.Parse(id.ToString()))._value;
            }
            if (id is long)
            {
                return _collection.FindById(long.Parse(id.ToString()))._value;
            }
            return _collection.FindById(id as ObjectId)._value;
        }

        /// <summary>
        /// Try get an entity by its id.
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <param name="entity">Found entity or default entity on false</param>
        /// <returns>True if an entity with the id was found.</returns>
        public bool TryGetById(K id, out V entity)
        {
            entity = default;
            if (!Contains(id))
            {
                return false;
            }
            entity = GetById(id);
            // An entry that exists but holds a null value gives false here, even though Contains
            // was true.
            return entity != null;
        }

        /// <summary>
        /// Remove entity by its id.
        /// </summary>
        /// <param name="id">Id of the entity</param>
        public void Remove(K id)
        {
            //check if exists
            if (!Contains(id))
            {
                // The existence check keeps the counter from dropping for an id that was never
                // stored.
                return;
            }

            if (id is int)
            {
                _collection.Delete(int.Parse(id.ToString()));
            }
            else if (id is Guid)
            {
                _collection.Delete(Guid.Parse(id.ToString()));
            }
            else if (id is long)
            {
                _collection.Delete(long.Parse(id.ToString()));
            }
            else
            {
                _collection.Delete(id as ObjectId);
            }
            Interlocked.Decrement(ref _count);
        }

        /// <summary>
        /// Remove the FIRST found entity.
        /// </summary>
        /// <param name="entity">Entity to delete</param>
        /// <returns>true if enitity was found and deleted, false if no entity was found</returns>
        public bool Remove(V entity)
        {
            // This scans the whole collection and compares values with Equals, so without an
            // Equals override only the same instance matches. An entry with a null value makes
            // this call throw.
            DbClass foundClass = _collection.FindAll().FirstOrDefault(e => e._value.Equals(entity));
            if (foundClass == null)
            {
                return false;
            }

            K key = foundClass._id;
            if (key == null)
            {
                return false; //should never happen
            }

            Remove(key);

            return true;
        }

        /// <summary>
        /// Clear all saved entries
        /// </summary>
        public void RemoveAll()
        {
            _collection.DeleteAll();
            // After DeleteAll the collection is recounted instead of setting zero, so _count
            // matches the stored entries.
            _count = _collection.FindAll().Count();
        }
    }
}

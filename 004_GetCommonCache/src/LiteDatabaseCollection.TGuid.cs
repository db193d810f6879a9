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
    /// <typeparam name="V">Documentclass to save in the database. The documents themselfes are saved as json.</typeparam>
    public class LiteDatabaseCollection<V> : ILiteDatabaseCollection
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
            public Guid _id { get; set; }

            /// <summary>
            /// Entry value.
            /// </summary>
            public V _value { get; set; }
        }

        internal LiteDatabaseCollection(string collectionName, LiteDatabase db, MapperSettings mapSettings = null)
        {
            _db = db;
            // The Guid key is set on each insert, so ObjectId auto-ids are not generated for these
            // entries.
            _collection = _db.GetCollection<DbClass>(collectionName, BsonAutoId.ObjectId);
            _count = _collection.FindAll().Count();

            if (mapSettings != null)
            {
                BsonMapper.Global.EmptyStringToNull = mapSettings.ParseEmptyStringToNull;
                BsonMapper.Global.TrimWhitespace = mapSettings.TrimWhiteSpace;
                BsonMapper.Global.SerializeNullValues = mapSettings.SerializeNullValues;
            }
        }

        /// <summary>
        /// Add entity.
        /// </summary>
        /// <param name="entity">The entity to add</param>
        /// <returns>ID of the added entry</returns>
        public Guid Add(V entity)
        {
            // Insert returns the _id it stored, which is the new Guid made on this line.
            BsonValue bsonValue = _collection.Insert(new DbClass() { _id = Guid.NewGuid(), _value = entity });
            Interlocked.Increment(ref _count);
            return (Guid)bsonValue;
        }

        /// <summary>
        /// Update the entity if it exists or add the entity if it does not.
        /// </summary>
        /// <param name="entity">The entity to add or update</param>
        /// <returns>ID of the added or edited entry</returns>
        public Guid AddOrUpdate(V entity)
        {
            // Matching is done by value Equals over all entries; without an Equals override only
            // the same instance is found, and a stored null value throws.
            DbClass foundDbClass = _collection.FindAll().FirstOrDefault(e => e._value.Equals(entity));
            if (foundDbClass != null)
            {
                //update/replace entry
                foundDbClass._value = entity;
                // If the update fails, execution falls through and the entity is inserted as a new
                // entry under a new key.
                if (_collection.Update(foundDbClass))
                {
                    return foundDbClass._id;
                }
            }

            //Add the entry if the entry was not found
            BsonValue bsonValue = _collection.Insert(new DbClass() { _id = Guid.NewGuid(), _value = entity });
            Interlocked.Increment(ref _count);
            return (Guid)bsonValue;
        }

        /// <summary>
        /// Check if the entry with the id exists in the collection
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <returns>True if exists, false otherwise</returns>
        public bool Contains(Guid id)
        {
            return _collection.FindById(id) != null;
        }

        /// <summary>
        /// Get all keys
        /// </summary>
        /// <returns>keys in a list</returns>
        public List<Guid> GetAllKeys()
        {
            return _collection.FindAll().ToList().Select(x => x._id).ToList();
        }

        /// <summary>
        /// Get all Entities.
        /// <para>This function will lose a potential key.</para> 
        /// <para>Use this only if the key is not needed.</para>
        /// </summary>
        /// <returns>Entities in a list</returns>
        public List<V> GetAllEntities()
        {
            return _collection.FindAll().ToList().Select(x => x._value).ToList();
        }

        /// <summary>
        /// Get dictionary<Id, entity> of all elements in the collection.
        /// </summary>
        /// <returns>A dictionary key-entity pair</returns>
        public Dictionary<Guid, V> GetAll()
        {
            // Each entry becomes a tuple before the dictionary is built; keys are unique ids, so
            // ToDictionary cannot hit a duplicate.
            return _collection.FindAll().Select(x => (x._id, x._value)).ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// Get entity by id.
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <returns>Entity or thorws an exception if it could not be found.</returns>
        public V GetById(Guid id)
        {
            // An unknown id gives null from FindById, so this throws a NullReferenceException
            // instead of returning a default.
            return _collection.FindById(id)._value;
        }

        /// <summary>
        /// Try get an entity by its id.
        /// </summary>
        /// <param name="id">Id to find</param>
        /// <param name="entity">Found entity or default entity on false</param>
        /// <returns>True if an entity with the id was found.</returns>
        public bool TryGetById(Guid id, out V entity)
        {
            entity = default;
            if (!Contains(id))
            {
                return false;
            }
            entity = GetById(id);
            // A stored null value returns false although the id exists.
            return entity != null;
        }

        /// <summary>
        /// Remove the FIRST found entity.
        /// </summary>
        /// <param name="entity">Entity to delete</param>
        /// <returns>true if enitity was found and deleted, false if no entity was found</returns>
        public bool Remove(V entity)
        {
            DbClass foundClass = _collection.FindAll().ToList().FirstOrDefault(e => e._value.Equals(entity));
            if (foundClass == null)
            {
                return false;
            }

            // A Guid field is never null, so this check always passes.
            Guid? key = foundClass._id;
            if (key == null)
            {
                return false; //should never happen
            }

            _collection.Delete((Guid)key);
            Interlocked.Decrement(ref _count);
            return true;
        }

        /// <summary>
        /// Remove the entity by its id.
        /// </summary>
        /// <param name="id">ID of the entity</param>
        public void Remove(Guid id)
        {
            // The counter drops only when the id existed, so removing an unknown id leaves Count
            // unchanged.
            if (Contains(id))
            {
                _collection.Delete(id);
                Interlocked.Decrement(ref _count);
            }
        }

        /// <summary>
        /// Remove all entities from the collection
        /// </summary>
        public void RemoveAll()
        {
            _collection.DeleteAll();
            // Recounting after DeleteAll keeps _count equal to what is stored.
            _count = _collection.FindAll().Count();
        }
    }
}

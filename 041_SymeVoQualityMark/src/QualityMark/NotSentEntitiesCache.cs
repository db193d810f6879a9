/*
 * Stores QmOperation records in a LiteDB file at the given path, where they can be added, listed
 * and deleted by LocalId. Callers must call Dispose to release the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.QualityMark.QualityMark.Models;
using LiteDB;

namespace SymeVo.QualityMark.QualityMark
{
    public class NotSentEntitiesCache : IDisposable
    {
        private readonly LiteDatabase _db;
        private ILiteCollection<QmOperation> _notSentOperations;
        public NotSentEntitiesCache(string path)
        {
            _db = new LiteDatabase(path);
            _notSentOperations = _db.GetCollection<QmOperation>("NotSendedOperations");
        }

        /// <summary>
        /// Does nothing when no record has this id; otherwise it deletes every record with that
        /// LocalId, duplicates included.
        /// </summary>
        public void Remove(Guid localId)
        {
            if(Contains(localId))
            {
                _notSentOperations.DeleteMany(x => x.LocalId == localId);
            }
        }

        public void AddOrder(QmOperation qmOperation)
        {
            // Inserts without checking LocalId, so the same id can be stored more than once.
            _notSentOperations.Insert(qmOperation);
        }

        private bool Contains(Guid localId)
        {
            return _notSentOperations.FindOne(x => x.LocalId == localId) != null;
        }

        public List<QmOperation> GetAll()
        {
            return _notSentOperations.FindAll().ToList();
        }

        public void Dispose()
        {
            _db?.Dispose();
        }
    }
}

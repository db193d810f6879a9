using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.QualityMark.QualityMark.Models;
using LiteDB;

namespace SymeVo.QualityMark.QualityMark
{
    /// <summary>
    /// LiteDB-backed store of operations not yet sent, keyed for removal by LocalId; call Dispose
    /// to release the database file.
    /// </summary>
    public class NotSendedEntitiesCache : IDisposable
    {
        private readonly LiteDatabase _db;
        private ILiteCollection<QmOperation> _notSendedOperations;
        public NotSendedEntitiesCache(string path)
        {
            _db = new LiteDatabase(path);
            _notSendedOperations = _db.GetCollection<QmOperation>("NotSendedOperations");
        }

        public void Remove(Guid localId)
        {
            if(Contains(localId))
            {
                // DeleteMany removes every entry with this LocalId, so duplicates added by
                // AddOrder all go together.
                _notSendedOperations.DeleteMany(x => x.LocalId == localId);
            }
        }

        public void AddOrder(QmOperation qmOperation)
        {
            // Insert does not check LocalId, so adding the same operation twice stores two copies.
            _notSendedOperations.Insert(qmOperation);
        }

        private bool Contains(Guid localId)
        {
            return _notSendedOperations.FindOne(x => x.LocalId == localId) != null;
        }

        public List<QmOperation> GetAll()
        {
            return _notSendedOperations.FindAll().ToList();
        }

        public void Dispose()
        {
            _db?.Dispose();
        }
    }
}

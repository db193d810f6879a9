/*
 * Mirrors an in-memory list of entities to one plugin custom-data entry: the constructor loads it,
 * AddOrUpdate rewrites the whole list as JSON, and ClearAll empties both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.MarkingExternalOperation.Cache
{
	public class PluginCache<TCacheEntity> where TCacheEntity : class
	{
		private readonly string _cacheKeyName;
		private readonly List<TCacheEntity> _cacheEntities;

		public int CacheEntitiesCount => _cacheEntities.Count;

		public PluginCache(string cacheKeyName)
		{
			_cacheKeyName = cacheKeyName;
			var data = PluginContext.Operations.TryGetCustomData(_cacheKeyName);

			try
			{
				// Missing or empty data starts the cache empty; malformed JSON is logged below and
				// also gives an empty list, so construction does not fail on it.
				_cacheEntities = string.IsNullOrEmpty(data)
					? new List<TCacheEntity>()
					: JsonConvert.DeserializeObject<List<TCacheEntity>>(data);
			}
			catch (JsonSerializationException)
			{
				PluginContext.Log.Error("Incorrec cache format: " + data);
				_cacheEntities = new List<TCacheEntity>();
			}
		}

		public void AddOrUpdate(TCacheEntity cacheEntity)
		{
			var entityInCache = _cacheEntities.FirstOrDefault(c => c.Equals(cacheEntity));
			if (entityInCache == null)
			{
				_cacheEntities.Add(cacheEntity);
			}
			else
			{
				// Matching uses TCacheEntity.Equals; the equal item is removed and the new
				// instance appended, so an updated entry moves to the end of the list.
				_cacheEntities.Remove(cacheEntity);
				_cacheEntities.Add(cacheEntity);
			}

			var rawData = JsonConvert.SerializeObject(_cacheEntities);
			PluginContext.Operations.AddOrUpdateCustomData(_cacheKeyName, rawData);
		}

		public IReadOnlyList<TCacheEntity> GetCacheEntities()
		{
			return _cacheEntities.AsReadOnly();
		}

		public void ClearAll()
		{
			_cacheEntities.Clear();
			PluginContext.Operations.TryRemoveCustomData(_cacheKeyName);
		}
	}
}

/*
 * Persistent store of SapOrders records keyed by Guid. The records live in a collection named
 * NotSendSapOrdersCache in the plugin's database cache and are reached through static count,
 * read-all, add-or-update and delete calls.
 */
using System;
using System.Collections.Generic;
using Get.Common.Cache;
using Get.Plugins.BravaTec.SapLogic.Models;

namespace Get.Plugins.BravaTec.Helpers
{
    internal static class NotSendSapOrdersCache
    {
        /// <summary>
        /// Created when the class is first used, so BravaTecPlugin.DatabaseCache must be ready by
        /// then.
        /// </summary>
        private static LiteDatabaseCollection<SapOrders> _notSendSapOrdersCache =
            BravaTecPlugin.DatabaseCache.CreateNewCollection<SapOrders>("NotSendSapOrdersCache", new MapperSettings(false, false, false));

        public static int Count => _notSendSapOrdersCache.Count;

        public static Dictionary<Guid, SapOrders> GetSapOrders()
        {
            return _notSendSapOrdersCache.GetAll();
        }

        public static void AddOrUpdate(SapOrders sapOrders)
        {
            _notSendSapOrdersCache.AddOrUpdate(sapOrders);
        }

        public static void Delete(Guid sapOrdersKey)
        {
            _notSendSapOrdersCache.Remove(sapOrdersKey);
        }
    }
}

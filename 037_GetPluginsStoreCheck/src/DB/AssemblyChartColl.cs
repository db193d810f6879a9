/*
 * Caches assembly charts in a local collection named AssemblyCharts, storing the whole chart list
 * as one entity. CreateCollection must run first; before that, every method returns null or does
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Get.Common.Cache;
using Get.Plugins.StoreCheck.Dto;

namespace Get.Plugins.StoreCheck.DB
{
    internal class AssemblyChartColl
    {
        public static LiteDatabaseCollection<List<AssemblyChart>> ProductDtoesColl { get; private set; }

        internal static void CreateCollection(DataBase db)
        {
            ProductDtoesColl = db.CreateNewCollection<List<AssemblyChart>>("AssemblyCharts");
        }

        internal static List<AssemblyChart> Get()
        {
            var res = ProductDtoesColl?.GetAllEntities()?.FirstOrDefault();
            return res;

        }

        internal static AssemblyChart GetByProductId(string productId)
        {
            var allLists = ProductDtoesColl?.GetAllEntities()?.FirstOrDefault();
            // Returns the first chart for the assembled product that has no end date or ends in
            // the future, so an expired chart is skipped even if it is listed first.
            var res = allLists?.FirstOrDefault(p => p.AssembledProductId == productId
                                                       && (!p.DateTo.HasValue || p.DateTo > System.DateTime.Now));
            return res;
        }

        internal static void Clear()
        {
            ProductDtoesColl?.RemoveAll();
        }

        internal static void AddOrUpdate(List<AssemblyChart> assemblyCharts)
        {
            // Any stored list is removed before the add, so the collection keeps a single entity.
            if (ProductDtoesColl?.GetAllEntities() != null)
            {
                ProductDtoesColl.RemoveAll();
            }
            ProductDtoesColl?.Add(assemblyCharts);
        }
    }
}

/*
 * Caches chart product entries under ProductsDtoes, storing the whole list as one entity that
 * AddOrUpdate replaces wholesale. Lookups read that one list and filter it in memory, and they
 * return null when no collection has been created. UpdateAllProducts edits the stored list and
 * writes it back through AddOrUpdate.
 */
using System.Collections.Generic;
using System.Linq;
using Get.Common.Cache;
using Get.Plugins.StoreCheck.Dto;

namespace Get.Plugins.StoreCheck.DB
{
    internal class ChartProductColl
    {
        public static LiteDatabaseCollection<List<ChartProduct>> ProductDtoesColl { get; private set; }

        internal static void CreateCollection(DataBase db)
        {
            ProductDtoesColl = db.CreateNewCollection<List<ChartProduct>>("ProductsDtoes");
        }

        internal static List<ChartProduct> Get()
        {
            var res = ProductDtoesColl?.GetAllEntities()?.FirstOrDefault();
            return res;

        }

        internal static ChartProduct GetByProductId(string productId)
        {
            var allLists = ProductDtoesColl?.GetAllEntities()?.FirstOrDefault();
            // Only the first match is returned, although one product id can appear under several
            // assembled products.
            var res = allLists?.FirstOrDefault(p => p.ProductId == productId);
            return res;
        }

        internal static List<ChartProduct> GetByAssembledProductId(string assembledProductIdid)
        {
            var allLists = ProductDtoesColl?.GetAllEntities()?.FirstOrDefault();
            var res = allLists?.Where(p => p.AssembledProductId == assembledProductIdid).ToList();
            return res;
        }

        internal static void Clear()
        {
            ProductDtoesColl?.RemoveAll();
        }

        internal static void AddOrUpdate(List<ChartProduct> assemblyCharts)
        {
            if (ProductDtoesColl?.GetAllEntities() != null)
            {
                ProductDtoesColl.RemoveAll();
            }
            ProductDtoesColl?.Add(assemblyCharts);
        }

        /// <summary>
        /// Replaces every entry for newProduct's product id with a new object. The new object keeps
        /// the old chart and assembled product ids but takes its quantity and name from newProduct.
        /// For example, if product X is listed under dishes A and B, both rows are updated. Only
        /// these five properties are set on the replacements.
        /// </summary>
        internal static void UpdateAllProducts(ChartProduct newProduct)
        {
            var currentProducts = ProductDtoesColl?.GetAllEntities()?.FirstOrDefault();
            if(currentProducts == null)
                return;

            // ToList takes a snapshot because the loop removes from and adds to currentProducts;
            // iterating a lazy Where over the changing list would throw.
            var currentProductsList = currentProducts.Where(p => p.ProductId == newProduct.ProductId)?.ToList()
                                      ?? new List<ChartProduct>();

            foreach (var chartProduct in currentProductsList)
            {
                currentProducts.Remove(chartProduct);
                var pr = new ChartProduct
                {
                    AssemblyChartId = chartProduct.AssemblyChartId,
                    ProductId = chartProduct.ProductId,
                    AssembledProductId = chartProduct.AssembledProductId,
                    ActualQuantity = newProduct.ActualQuantity,
                    ProductName = newProduct.ProductName
                };
                currentProducts.Add(pr);
                AddOrUpdate(currentProducts);
            }
        }
    }
}

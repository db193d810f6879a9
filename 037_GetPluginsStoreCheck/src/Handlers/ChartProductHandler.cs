/*
 * Turns a front product into a cached ChartProduct that is tied to an assembly chart and its
 * assembled product, with ActualQuantity left unset. It also hands lists of these records to
 * ChartProductColl, which adds new ones and updates existing ones.
 */
using System.Collections.Generic;
using Get.Plugins.StoreCheck.DB;
using Get.Plugins.StoreCheck.Dto;
using Resto.Front.Api.Data.Assortment;

namespace Get.Plugins.StoreCheck.Handlers
{
    /// <summary>Builds the cached ingredient records and stores them.</summary>
    internal class ChartProductHandler
    {
        internal static ChartProduct GetProductDto(IProduct product, string assemblyChartId, string assembledProductId) => new ChartProduct
        {
            AssemblyChartId = assemblyChartId,
            ProductId = product.Id.ToString(),
            AssembledProductId = assembledProductId,
            ProductName = product.Name
        };

        internal static void UpdateProductsDtoes(List<ChartProduct> chartProducts) => ChartProductColl.AddOrUpdate(chartProducts);
    }
}

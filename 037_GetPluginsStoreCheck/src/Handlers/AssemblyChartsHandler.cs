/*
 * Refreshes the local chart caches from the server for the products listed in the plugin settings.
 * UpdateAssemblyCharts checks connectivity and the configured ids, then hands the matching
 * assortment products to GetAndUpdateAssemblyCharts. That method fetches charts for dishes, turns
 * chart items and plain goods into ChartProduct entries, and replaces both AssemblyChartColl and
 * the chart product cache. Exceptions are caught and logged at both levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Get.Plugins.StoreCheck.Dto;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Get.Plugins.StoreCheck.DB;
using Get.Plugins.StoreCheck.Properties;

namespace Get.Plugins.StoreCheck.Handlers
{
    internal class AssemblyChartsHandler
    {
        /// <summary>
        /// The assortment is read once, when the class is first used, and serves both the config
        /// filter and the ingredient lookups below.
        /// </summary>
        private static readonly IReadOnlyCollection<IProduct> _allProducts =
            PluginContext.Operations.GetAllProducts();

        /// <summary>
        /// Because this method is async void, a caller cannot await its completion; the ping result
        /// is waited on synchronously before any other work.
        /// </summary>
        internal static async void UpdateAssemblyCharts()
        {
            try
            {
                if (!ApiClient.Instance.Ping(true).Result)
                {
                    PluginContext.Log.Warn("Ping failed. AssemblyCharts will not be updated.");
                    return;
                }

                var productIdsFromConfigs = Settings.Default.ViewProducts;

                // A missing or empty setting is thrown and caught below, so it only ends up in the
                // log.
                if (productIdsFromConfigs == null || productIdsFromConfigs.Count == 0)
                {
                    throw new Exception("Products ids not set to config file.");
                }

                await GetAndUpdateAssemblyCharts(_allProducts.Where(p =>
                    productIdsFromConfigs.Contains(p.Id.ToString())).ToList());

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        private static async Task GetAndUpdateAssemblyCharts(List<IProduct> selectedProducts)
        {
            try
            {
                if (selectedProducts.Count == 0)
                {
                    throw new NullReferenceException("Не выбрано ни одной позиции для печати!");
                }

                var chartsProducts = new List<ChartProduct>();
                // OfType also skips null entries; only DISH ids are sent to the server, and a null
                // reply is treated as an empty list.
                var dishIds = selectedProducts.OfType<IProduct>()
                    .Where(p => p.Type == ProductType.DISH)
                    .Select(p => p.Id.ToString()).ToList();

                var serverAssemblyCharts = await ApiClient.Instance.GetAssemblyChartsByProducstIds(dishIds) ?? new List<AssemblyChartsList>();

                // Each GOODS product becomes an entry with an empty chart id and its own id as the
                // assembled product, so goods id g1 gives an entry with AssembledProductId g1.
                selectedProducts.OfType<IProduct>()
                    .Where(p => p.Type == ProductType.GOODS)
                    .Select(p => ChartProductHandler.GetProductDto(p, string.Empty, p.Id.ToString())).ToList()
                    .ForEach(d => chartsProducts.Add(d));

                var realAssemblyCharts = new List<AssemblyChart>();

                foreach (var assemblyChart in serverAssemblyCharts.Select(s => s.AssemblyCharts).ToList())
                {
                    // A chart is kept only if it belongs to a requested dish, has at least one
                    // item, and has no end date or one still in the future.
                    foreach (var ac in assemblyChart.Where(d =>
                                 dishIds.Contains(d.AssembledProductId) && d.Items.Count > 0
                                                                        && (!d.DateTo.HasValue ||
                                                                            d.DateTo > DateTime.Now))
                                 .ToList())
                    {
                        realAssemblyCharts.Add(ac);
                    }
                }

                foreach (var assemblyChart in realAssemblyCharts)
                {
                    foreach (var item in assemblyChart.Items)
                    {
                        // First throws when an item's product is not in the assortment, which
                        // aborts the whole update through the catch below.
                        var product = _allProducts.First(p => p.Id.ToString() == item.ProductId);
                        var chartProduct = ChartProductHandler.GetProductDto(product, assemblyChart.Id, assemblyChart.AssembledProductId);
                        // One entry per ingredient id and assembled product: a later chart of the
                        // same dish replaces an earlier one.
                        chartsProducts.RemoveAll(p => p.ProductId == chartProduct.ProductId && p.AssembledProductId == chartProduct.AssembledProductId);
                        chartsProducts.Add(chartProduct);
                    }
                }

                // If the server returned no lists, the method returns before saving, so both
                // caches keep their old contents and the goods entries built above are dropped.
                if (serverAssemblyCharts.Count == 0)
                {
                    PluginContext.Log.Warn("AssemblyChartsList return null. AssemblyCharts will not be updated.");
                    return;
                }

                UpdateAssemblyCharts(realAssemblyCharts);
                ChartProductHandler.UpdateProductsDtoes(chartsProducts);
                PluginContext.Log.Info(
                    $"AssemblyCharts update is completed. {realAssemblyCharts.Count} assemblyCharts and {chartsProducts.Count} chartsProducts was received.");
            }
            catch (Exception e)
            {
                // Besides the log entry, the message is passed to the front API's AddErrorMessage
                // with StoreCheck as the source.
                PluginContext.Operations.AddErrorMessage(e.Message ?? "", "StoreCheck");
                PluginContext.Log.Error($"{e}");
            }
        }

        private static void UpdateAssemblyCharts(List<AssemblyChart> assemblyCharts)
        {
            AssemblyChartColl.AddOrUpdate(assemblyCharts);
        }
    }
}

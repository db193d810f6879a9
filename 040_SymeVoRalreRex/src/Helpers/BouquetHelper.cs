/*
 * Rebuilds the local bouquet store from the front's product catalogue. Active products are
 * filtered by direct parent group, by the server's menu flag and deletion state, and by cooking
 * place type. For each product that passes, the server's assembly charts are fetched. A matching
 * chart becomes a BouquetInfo, with its components resolved to local products, and is written to
 * FlowerShopDb. Stored records whose product no longer passes the filters are then removed, and
 * any escaping exception is logged and shown as an error message.
 */
using SymeVo.RalreRex.Api;
using SymeVo.RalreRex.DB;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SymeVo.RalreRex.Helpers
{
    internal class BouquetHelper
    {
        internal static void UpdateLocalBouquets()
        {
            try
            {
                // A missing folder throws into the catch below, so the run ends with an error
                // message and no stored record is removed.
                var folder = PluginContext.Operations.TryGetProductGroupById(Settings.Default.Folder);

                if (folder == null)
                {
                    throw new Exception($"Product group with id {Settings.Default.Folder} not found or deleted.");
                }

                // The Where clauses run lazily per product in this order. The blocking server
                // request in DefaultIncludedInMenu is therefore made only for products already in
                // the folder; moving it first would query the server for every active product.
                var products = PluginContext.Operations.GetActiveProducts()
                    .Where(ParentGroupCorrect)
                    .Where(DefaultIncludedInMenu)
                    .Where(PlaceTypeCorrect)
                    .ToList();

                // Returning here skips the cleanup at the end, so when no product qualifies the
                // stored bouquets are left untouched.
                if (!products.Any())
                {
                    return;
                }

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"{products.Count} products found in db.");
                }

                List<BouquetInfo> addedOrUpdatedProducts = new List<BouquetInfo>();

                foreach (IProduct product in products)
                {
                    // Result blocks, so each product waits for its own request before the next one
                    // starts.
                    Task<AssemblyChartsList> assemblyChartsTask = ApiClient.Instance.GetAssemblyChartsByProductId(product.Id);

                    if (assemblyChartsTask != null &&
                        assemblyChartsTask.Result != null &&
                        assemblyChartsTask.Result.AssemblyCharts != null &&
                        assemblyChartsTask.Result.AssemblyCharts.Count > 0)
                    {
                        // Charts are matched by case-sensitive string equality against
                        // product.Id.ToString(), the lowercase hyphenated form. If none matches,
                        // the product is skipped and any earlier record for it stays.
                        AssemblyChart assemblyChart =
                            assemblyChartsTask.Result.AssemblyCharts.FirstOrDefault(i => i.AssembledProductId == product.Id.ToString());

                        if (assemblyChart != null)
                        {
                            List<BouquetItem> bouquetItems = new List<BouquetItem>();

                            foreach (AssemblyItem assemblyItem in assemblyChart.Items)
                            {
                                // Components whose id is not a Guid, or is unknown to the front,
                                // are dropped without notice, so a bouquet may be saved with fewer
                                // items or none.
                                if (Guid.TryParse(assemblyItem.ProductId, out Guid idGuid))
                                {
                                    IProduct productWithAssemblyItem = PluginContext.Operations.TryGetProductById(idGuid);
                                    if (productWithAssemblyItem != null)
                                    {
                                        bouquetItems.Add(new BouquetItem()
                                        {
                                            Id = idGuid,
                                            Amount = assemblyItem.AmountIn,
                                            Name = productWithAssemblyItem.Name
                                        });
                                    }
                                }
                            }

                            BouquetInfo bouquetInfo = new BouquetInfo
                            {
                                Id = product.Id,
                                Items = bouquetItems,
                                Article = product.Number,
                                Name = product.Name,
                                Price = product.Price,
                                AssemblyChartCreated = true
                            };

                            if (FlowerShopDb.Contains(product.Id))
                            {
                                FlowerShopDb.Remove(product.Id);
                            }

                            FlowerShopDb.AddOrUpdate(bouquetInfo);
                            if (Settings.Default.FullLog)
                            {
                                PluginContext.Log.Info($"Product '{bouquetInfo.Name}' saved (or updated) to db.");
                            }

                            addedOrUpdatedProducts.Add(bouquetInfo);
                        }
                    }
                }

                // Compared against the filtered list rather than all products, so a bouquet whose
                // product left the folder, lost its menu flag or changed place type is removed
                // here too.
                List<BouquetInfo> productsForDeleteFromDb = FlowerShopDb.GetAll().Where(
                    i => !products.Any(p => p.Id.Equals(i.Id))).ToList();

                productsForDeleteFromDb.ForEach(i => FlowerShopDb.Remove(i.Id));
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"{productsForDeleteFromDb.Count} products deleted from db.");
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e);
                PluginContext.Operations.AddErrorMessage("Ошибка, при обновлении базы данных номенклатурных позиций. Обратитесь в техническую поддержку для выяснения причин.",
                    "SymeVo.RalreRex");
            }
        }

        private static bool PlaceTypeCorrect(IProduct product)
        {
            // The place type list is fetched again for every product. The configured name must
            // match exactly, and if no type has it, every product is rejected.
            ICookingPlaceType placeType = PluginContext.Operations.GetCookingPlaceTypes()
                .FirstOrDefault(x => x.Name.Equals(Settings.Default.PlaceType));

            return product.CookingPlaceType != null && placeType != null && product.CookingPlaceType.Id.Equals(placeType.Id);
        }

        private static bool DefaultIncludedInMenu(IProduct product)
        {
            try
            {
                // A null response is turned into a NullReferenceException so it takes the catch
                // below, where the user is warned and only this product is excluded. Any other
                // exception is rethrown; escaping ToList, it aborts the whole update.
                Response response = ApiClient.Instance.GetProductById(product.Id).ConfigureAwait(false).GetAwaiter().GetResult()
                                    ?? throw new NullReferenceException($"Error when trying product '{product.Name}' ({product.Id}) from server.");

                // Only a product flagged for the menu and not deleted on the server passes.
                bool result = response.DefaultIncludedInMenu && !response.Deleted;
                return result;
            }
            catch (NullReferenceException e)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось получить информацию о позиции '" + product.Name +
                                                         "' от сервера. Данная позиция не будет добавлена в список доступных.",
                    "SymeVo.RalreRex");
                PluginContext.Log.Error(e);
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static bool ParentGroupCorrect(IProduct product)
        {
            // Only the direct parent is compared, so products inside subgroups of the configured
            // folder are excluded.
            IProductGroup parentGroup = product.TryGetParent();

            if (parentGroup == null)
            {
                return false;
            }

            if (parentGroup.Id == Guid.Empty || Settings.Default.Folder == Guid.Empty)
            {
                return false;
            }

            if (parentGroup.Id != Settings.Default.Folder)
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Keeps a map from barcode to marked product, rebuilt from the active products by a timer that
 * fires at construction and then every five minutes. Each refresh builds a new dictionary and
 * swaps the field reference under _lock. After that swap this class never modifies the published
 * dictionary, so GetGtinToProductMap hands out the whole map from one refresh or another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObriRel.Front.Kiosk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.Services
{
    public class MarkedProductsCache : IMarkedProductsCache, IDisposable
    {
        private readonly ILog _log;
        private readonly object _lock = new();
        private readonly Timer _refreshTimer;

        private Dictionary<string, IProduct> _productsByGtin = new();

        public MarkedProductsCache(ILog log)
        {
            _log = log;

            // A due time of zero starts the first refresh on a thread-pool thread right away.
            // Until it finishes, the map is the empty dictionary from the field initializer.
            _refreshTimer = new Timer(_ => RefreshCacheCallback(), null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
        }

        public Dictionary<string, IProduct> GetGtinToProductMap()
        {
            return _productsByGtin;
        }

        private void RefreshCacheCallback()
        {
            try
            {
                // Only products whose OuterEconomicActivityNomenclatureCode is non-null and has
                // IsMarked set are kept.
                List<IProduct> markedProducts = PluginContext.Operations.GetActiveProducts()
                                                             .Where(p => p.OuterEconomicActivityNomenclatureCode is { IsMarked: true })
                                                             .ToList();

                var dict = new Dictionary<string, IProduct>(StringComparer.InvariantCultureIgnoreCase);

                foreach (IProduct product in markedProducts)
                {
                    foreach (IBarcodeContainer barcode in product.BarcodeContainers)
                    {
                        // Keys ignore case, and the first product seen keeps a shared barcode. If
                        // products A and B both carry barcode X, X maps to whichever one comes
                        // first in the active-product list.
                        if (!dict.ContainsKey(barcode.Barcode))
                        {
                            dict[barcode.Barcode] = product;
                        }
                    }
                }

                lock (_lock)
                {
                    _productsByGtin = dict;
                }

                _log.Info($"GTIN cache refreshed: {_productsByGtin.Count} entries");
            }
            catch (Exception exception)
            {
                // On failure the previous map stays in place until the next five-minute tick.
                _log.Error("Failed to refresh GTIN cache", exception);
            }
        }

        public void Dispose()
        {
            _refreshTimer?.Dispose();
        }
    }
}

/*
 * Loads VAT reason codes from a remote endpoint and lets the user assign them to an order's items
 * in a modal WPF dialog. Codes under ten minutes old come from the cache, and when a fetch fails
 * the last saved codes are used. The dialog method reads the order's receipt cache entry and
 * builds rows that keep codes chosen earlier. It fetches the codes synchronously and writes the
 * chosen or unchanged rows back under the order id. Every path writes that entry except an
 * exception thrown while the dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Enums;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;
using ObriRel.MongoliaFiscalService.Models;
using ObriRel.MongoliaFiscalService.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using ObriRel.Front.Kiosk.WPF;

namespace ObriRel.MongoliaFiscalService.Services;

/// <summary>
/// High-level vat reason code dialog service that works through
/// the new <see cref="IVatReasonCodeCache"/> + <see cref="IVatReasonCodeService"/> abstractions.
/// Keeps all UI logic in one place while delegating HTTP & caching to lower-level services.
/// </summary>
public class VatReasonCodeService : IVatReasonCodeService
{
    private static readonly TimeSpan Throttle = TimeSpan.FromMinutes(10);

    private DateTime _lastFetch = DateTime.MinValue;

    private readonly HttpClient _httpClient;
    private readonly IVatReasonCodeCache _cache;
    private readonly ILog _logger;
    private readonly IOrderItemsFilter _filter;
    private readonly IReceiptCache _receiptCache;

    public VatReasonCodeService(
        HttpClient httpClient,
        ILog logger,
        IReceiptCache receiptCache,
        IVatReasonCodeCache cache,
        IOrderItemsFilter filter)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        _receiptCache = receiptCache ?? throw new ArgumentNullException(nameof(receiptCache));
        _filter = filter ?? throw new ArgumentNullException(nameof(filter));

    }

    /// <inheritdoc />
    public async Task<VatReasonCodeResponse> GetAsync()
    {
        // Cached codes are used only when an update time exists, it is under ten minutes old and
        // the cache holds codes. For example, codes saved 4 minutes ago are returned from the
        // cache, while codes saved 11 minutes ago trigger a network fetch.
        DateTime? lastUpdate = _cache.GetLastUpdate();
        if (lastUpdate.HasValue &&
            DateTime.UtcNow - lastUpdate.Value < TimeSpan.FromMinutes(10) &&
            _cache.TryGet(out var cached))
        {
            return cached;
        }
        
         
        try
        {
            // Attempt remote fetch
            var resp = await _httpClient.GetAsync("api/receipt/receipt/getProductTaxCode");
            // A non-success status throws here, which sends control to the catch and its fallback.
            resp.EnsureSuccessStatusCode();
            var json = await resp.Content.ReadAsStringAsync();
            var vatReasonCds = JsonSerializer.Deserialize<VatReasonCodeResponse>(json);
      
            // The fetched codes are kept with their time, for the ten-minute window and the
            // fallback below.
            _cache.Save(vatReasonCds);
            _cache.SaveTimeUpdate();
            return vatReasonCds;
        }
        catch
        {
            // On any error, fall back to last‐good cache
            if (_cache.TryGet(out var fallback))
            {
                // Codes older than the ten-minute window are still returned when a fetch fails.
                return fallback;
            }

            // No cache either → log, return null
            _logger.Error("Failed to load VAT reason codes and no cache available.");
            // Callers must handle null; the dialog method shows an error popup in that case.
            return null;
        }
    }

    /// <inheritdoc />
    public void ShowVatReasonCodeSelectionDialog(IOrder order, IViewManager vm)
    {
        
        // A missing entry leaves cachedReceipts null, so an empty cache object is created for it.
        _receiptCache.TryGetValue(order.Id, out var cachedReceipts);
        if (cachedReceipts == null)
            cachedReceipts = new ReceiptProductsCache();
        

        List<ProductViewModel> products = GetOrderProducts(order, cachedReceipts);
        // Blocks the calling thread until the fetch or the fallback completes.
        VatReasonCodeResponse codes = GetAsync().GetAwaiter().GetResult();
        if (!products.Any())
        {
            // An order with no items to classify still gets an entry, holding an empty list.
            cachedReceipts.ProductCacheItems = [];
            
            _receiptCache.AddOrUpdate(order.Id, cachedReceipts);
            return;
            
        }   
        
        if (codes is null)
        {
            vm.ShowErrorPopup("Failed to load VAT reason codes. Please check your connection and try again.");
            
            _logger.Error("Failed to load VAT reason codes. Cannot show selection dialog.");
            // Without codes, the rows are saved as built, so codes carried over from the earlier
            // entry are kept.
            cachedReceipts.ProductCacheItems=products.Select(x=>new ProductCacheItem(){Id = x.Id,TaxType = x.TaxType,TaxProductCode = x.TaxProductCode}).ToList();
        
            _receiptCache.AddOrUpdate(order.Id, cachedReceipts);
            return;
         
        }
                
        List<ProductViewModel> result = null;
        try
        {
            // Show the dialog with the order items to select VAT reason codes
            UiDispatcher.DispatcherCallback(() => {
                // A local, not a field: a field of a window type keeps this service from loading
                // where WPF is absent (Mono).
                var _selectVatReasonCodeForm =
                    new SelectVatReasonCodeForm(products, codes)
                    {
                        Topmost = true
                    };
                if (_selectVatReasonCodeForm.ShowDialog() == true)
                    result = _selectVatReasonCodeForm.GetResult();
            });
            

            // The result is read after the dispatcher callback; it stays null unless the dialog
            // returned true.
            if (result is not null)
            {
                cachedReceipts.ProductCacheItems = result.Select(x=>new ProductCacheItem(){Id = x.Id,TaxType = x.TaxType,TaxProductCode = x.TaxProductCode}).ToList();
            }
            else
            {
                //если модальная форма закрылась без данных
                cachedReceipts.ProductCacheItems = products.Select(x=>new ProductCacheItem(){Id = x.Id,TaxType = x.TaxType,TaxProductCode = x.TaxProductCode}).ToList();
            }
            
            _receiptCache.AddOrUpdate(order.Id, cachedReceipts);
        }
        catch (Exception ex)
        {
            // Errors are logged and shown, but the receipt cache is not updated on this path.
            _logger.Error($"{ex}");
            vm.ShowErrorPopup(ex.Message);
        }
    }
    
    #region Private Methods

    /// <summary>
    /// Builds one row for each product, compound and modifier in every tax group except VAT_ABLE.
    /// Each row takes its TaxProductCode from the cached item with the same Id, or null when none
    /// matches. For example, a group with two products and one modifier gives three rows, all
    /// carrying that group's TaxType name.
    /// </summary>
    private List<ProductViewModel> GetOrderProducts(IOrder order, ReceiptProductsCache receipts)
    {
        return _filter.GetVatType(order)
            .Where(g => g.TaxType != TaxType.VAT_ABLE)
            .SelectMany(g =>
                        g.Products.Select(p => new ProductViewModel {  Id = p.Id, Name = p.Product.Name, TaxType=g.TaxType.ToString(),  TaxProductCode = receipts?.ProductCacheItems?.FirstOrDefault(i=>i.Id == p.Id)?.TaxProductCode})
                        .Concat(g.Compounds.Select(p => new ProductViewModel {  Id = p.Id, Name = p.PrimaryComponent.Product.Name, TaxType=g.TaxType.ToString(), TaxProductCode = receipts?.ProductCacheItems?.FirstOrDefault(i=>i.Id == p.Id)?.TaxProductCode}))
                        .Concat(g.ModifierItems.Select(p => new ProductViewModel {  Id = p.Id, Name = p.Product.Name, TaxType=g.TaxType.ToString(),TaxProductCode = receipts?.ProductCacheItems?.FirstOrDefault(i=>i.Id == p.Id)?.TaxProductCode})))
            .ToList();
    }

    #endregion
}

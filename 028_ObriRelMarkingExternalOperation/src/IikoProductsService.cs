/*
 * Scans the front's active products and builds the list of marked items, each as a product id with
 * a GTIN taken from its barcodes. A product qualifies when its EAN code is flagged as marked, or
 * when its EAN, with spaces removed, matches one of the codes in settings, ignoring case.
 * ExtractProductGtin chooses which barcode becomes the GTIN and can enforce a 14-character length.
 */
using ObriRel.MarkingExternalOperation.Models.DTOs.MarkingWater;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObriRel.MarkingExternalOperation.Configuration;


namespace ObriRel.MarkingExternalOperation
{
    public class IikoProductsService
    {

        public static List<MarkingWaterProduct> GetMarkedInfo()
        {
            try
            {
                // Config codes are normalized the same way as product codes, so "46 0123" in
                // settings matches "460123" on a product.
                var ourEanCodes = new HashSet<string>(
                    MarkingExternalOperationsPlugin.PluginConfigService.Get<List<string>>(s => s.ProductsEanCodes)
                        .Select(RemoveSpaces),
                    StringComparer.InvariantCultureIgnoreCase);

                var iikoProducts = PluginContext.Operations.GetActiveProducts();

                PluginContext.Log.Info($"Iiko products count: {iikoProducts.Count}");

                var resultMarkingWaterProducts = new List<MarkingWaterProduct>(iikoProducts.Count);

                foreach (var product in iikoProducts)
                {
                    var ean = product.OuterEconomicActivityNomenclatureCode;
                    // Products without an EAN code are never included, even when marked.
                    if (ean == null || string.IsNullOrEmpty(ean.OuterEanCode)) continue;

                    var normalizedEan = RemoveSpaces(ean.OuterEanCode);

                    // Marked products are added even without barcodes, with a null GTIN.
                    // Config-matched products without barcodes are skipped entirely.
                    if (ean.IsMarked)
                    {
                        if (product.BarcodeContainers == null || product.BarcodeContainers.Count == 0)
                        {
                            PluginContext.Log.Warn(
                                $"Product id: {product.Id} name: {product.Name} required marking, but no barcodes, can't parse gtin, it will be marked as invalid!");
                            resultMarkingWaterProducts.Add(new MarkingWaterProduct(product.Id.ToString(), null));
                            continue;
                        }

                        resultMarkingWaterProducts.Add(new MarkingWaterProduct(product.Id.ToString(),
                            ExtractProductGtin(product.BarcodeContainers)));
                        continue;
                    }

                    // Reached only for unmarked products.
                    if (!ourEanCodes.Contains(normalizedEan)) continue;

                    if (product.BarcodeContainers == null || product.BarcodeContainers.Count == 0)
                    {
                        PluginContext.Log.Warn(
                            $"Product id:{product.Id} name:{product.Name} has valid ean code, but no barcodes, skipped!");
                        continue;
                    }

                    resultMarkingWaterProducts.Add(new MarkingWaterProduct(product.Id.ToString(),
                        ExtractProductGtin(product.BarcodeContainers)));
                }

                return resultMarkingWaterProducts;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got exception in {nameof(GetMarkedInfo)}", e);
                throw;
            }
        }

        private const int GtinStringLength = 14;

        /// <summary>
        /// Expects at least one barcode; both callers check this before calling.
        /// </summary>
        private static string ExtractProductGtin(IReadOnlyList<IBarcodeContainer> barcodes)
        {
            string result = null;
            // With validation on, the first barcode of exactly 14 characters wins; otherwise the
            // first barcode is left-padded with zeros. A lone "123" becomes "00000000000123".
            // Longer barcodes come back unchanged, since PadLeft does not truncate.
            if (MarkingExternalOperationsPlugin.PluginConfigService.Get<bool>(s => s.UseGtinsValidation))
            {
                for (var i = 0; i < barcodes.Count; i++)
                {
                    var barcode = barcodes[i].Barcode;
                    if (barcode != null && barcode.Length == GtinStringLength)
                    {
                        result = barcode;
                        break;
                    }
                }

                if (result == null)
                {
                    result = barcodes[0].Barcode.PadLeft(GtinStringLength, '0');
                }
            }
            else
            {
                // Without validation, the first barcode is used as is, whatever its length.
                result = barcodes[0].Barcode;
            }

            return result;
        }

        private static string RemoveSpaces(string input)
        {
            // Only the space character is removed; tabs and other whitespace stay.
            if (string.IsNullOrEmpty(input)) return input;
            if (input.IndexOf(' ') < 0) return input; // minimal опт.

            var sb = new StringBuilder(input.Length);
            foreach (var ch in input)
                if (ch != ' ')
                    sb.Append(ch);

            return sb.ToString();
        }
    }
}

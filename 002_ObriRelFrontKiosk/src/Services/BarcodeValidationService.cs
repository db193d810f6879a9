/*
 * Identifies what a scanned string is and finds the product behind it. A 13-digit barcode counts
 * when its first two digits equal one of the two prefixes in the settings. A 14-digit GTIN is
 * checked by length and digits. A DataMatrix mark is checked with one shared pattern that also
 * yields its GTIN. A GTIN is looked up in the marked-products map first, then in till barcodes,
 * then in the marking data. Product numbers and SKUs are compared after stripping leading zeros,
 * against active till products or across the three hub menus.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;

namespace ObriRel.Front.Kiosk.Services
{
    /// <summary>
    /// Tells scanned values apart and finds their products: a DataMatrix mark ("01" + GTIN-14 + "21" +
    /// serial), a GTIN-14, or an EAN-13 weight/piece barcode (prefix of the settings, product number in
    /// digits 3–7, amount in 8–12); products are looked up on the till, in the marking data and in the hub menus.
    /// </summary>
    public class BarcodeValidationService : IBarcodeValidationService
    {
        /// <summary>
        /// Anchored only at the start, so anything may follow the serial, but the serial needs at
        /// least one non-whitespace character; group 1 is the GTIN-14.
        /// </summary>
        private static readonly Regex DataMatrixPattern = new Regex(@"^01(\d{14})21\S+", RegexOptions.Compiled);
        private readonly IMarkedProductsCache _markedProductsCache;

        public BarcodeValidationService(IMarkedProductsCache markedProductsCache)
        {
            _markedProductsCache = markedProductsCache;
        }

        /// <summary>
        /// Example: "2112345012345" is 13 digits with prefix 21, so it is a barcode only if 21 is
        /// the weight or the piece prefix in the settings.
        /// </summary>
        public bool IsBarcode(string rawScannedValue, out int prefix)
        {
            // The prefix stays 0 when the shape check fails; once the value has 13 digits, it
            // holds the two digits even if they match neither prefix.
            prefix = 0;
            if (rawScannedValue == null || rawScannedValue.Length != 13 || !rawScannedValue.All(char.IsDigit))
                return false;

            prefix = int.Parse(rawScannedValue.Substring(0, 2));
            return prefix == FenvoDexPlugin.GlobalSettings.Get<int>(s => s.BarcodePrefixForWeightGoods)
                   || prefix == FenvoDexPlugin.GlobalSettings.Get<int>(s => s.BarcodePrefixForPieceGoods);
        }

        public bool IsGtin(string rawScannedValue)
            => rawScannedValue != null && rawScannedValue.Length == 14 && rawScannedValue.All(char.IsDigit);

        /// <summary>
        /// The out value is the trimmed input even when the check fails, and null only for null
        /// input.
        /// </summary>
        public bool IsDataMatrix(string rawScannedValue, out string validDataMatrix)
        {
            // Scanners may put group separators (GS, 0x1D) between the elements; they are kept.
            validDataMatrix = rawScannedValue?.Trim();
            // Group separators are removed only for the match, so a mark split by separators still
            // counts.
            return validDataMatrix != null && DataMatrixPattern.IsMatch(validDataMatrix.Replace("\u001d", string.Empty));
        }

        /// <summary>
        /// Example: "0104601234567890" + "21ABC" gives "04601234567890"; null or non-matching input
        /// gives null.
        /// </summary>
        public string? TryGetGtinFromDataMatrix(string dataMatrix)
        {
            var match = DataMatrixPattern.Match(dataMatrix?.Replace("\u001d", string.Empty) ?? string.Empty);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Each source is tried in order: marked-products map, till barcodes, then the product id
        /// the marking data gives the GTIN. Each step tries the full GTIN before its EAN-13 form.
        /// </summary>
        public IProduct? TryGetProductByGtin(string gtin)
        {
            if (string.IsNullOrEmpty(gtin))
                return null;

            // A GTIN-14 beginning with 0 is the product's EAN-13 behind that zero.
            var ean13 = gtin.Length == 14 && gtin[0] == '0' ? gtin.Substring(1) : null;
            var map = _markedProductsCache.GetGtinToProductMap();
            if (map.TryGetValue(gtin, out var product) || (ean13 != null && map.TryGetValue(ean13, out product)))
                return product;

            return TryGetActiveProductByBarcode(gtin) ?? (ean13 != null ? TryGetActiveProductByBarcode(ean13) : null)
                ?? (ExternalDataMarkingOperationsService.TryGetProductIdByGtin(gtin) is Guid id
                    ? PluginContext.Operations.GetActiveProducts().FirstOrDefault(p => p.Id == id)
                    : null);
        }

        /// <summary>
        /// Scans all active products on each call; the first product that carries the exact barcode
        /// string wins.
        /// </summary>
        public IProduct? TryGetActiveProductByBarcode(string barcode)
            => PluginContext.Operations.GetActiveProducts()
                .FirstOrDefault(p => p.BarcodeContainers != null && p.BarcodeContainers.Any(b => b.Barcode == barcode));

        public IProduct? TryGetActiveProductByNumber(string productNumber)
        {
            // Leading zeros are ignored on both sides, so "00123" matches product number "123"; an
            // all-zero or empty input gives null.
            var number = productNumber?.TrimStart('0');
            return string.IsNullOrEmpty(number)
                ? null
                : PluginContext.Operations.GetActiveProducts().FirstOrDefault(p => p.Number?.TrimStart('0') == number);
        }

        public ProductLanviLor? TryGetLanviLorProductByGtin(string gtin)
        {
            // The till product is resolved first, so a GTIN only the hub menu knows finds nothing
            // here.
            var product = TryGetProductByGtin(gtin);
            return product == null ? null : TryGetLanviLorProductById(product.Id);
        }

        public ProductLanviLor? TryGetLanviLorProductBySku(string sku)
        {
            // Same zero-stripping rule as product numbers: "0042" matches SKU "42".
            var number = sku?.TrimStart('0');
            return string.IsNullOrEmpty(number) ? null : AllMenuProducts().FirstOrDefault(p => p.Sku?.TrimStart('0') == number);
        }

        public ProductLanviLor? TryGetLanviLorProductById(Guid id) => AllMenuProducts().FirstOrDefault(p => p.Id == id);

        /// <summary>
        /// Menus that are not loaded or have no products are skipped; the main menu comes first, so
        /// its product wins when an id or SKU repeats.
        /// </summary>
        private static IEnumerable<ProductLanviLor> AllMenuProducts()
            => new[] { MenuLoader.LanviLorMenu, MenuLoader.LanviLorAdditionalMenu, MenuLoader.LanviLorGiftsMenu }
                .Where(m => m?.Products != null)
                .SelectMany(m => m.Products);
    }
}

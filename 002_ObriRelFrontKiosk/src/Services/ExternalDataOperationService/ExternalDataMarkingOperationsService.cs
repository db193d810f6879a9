using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.Exceptions;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;

namespace ObriRel.Front.Kiosk.Services.ExternalDataOperationService
{
    /// <summary>
    /// What the menu and the basket read from the marking data another plugin pushed (MarkedProducts).
    /// </summary>
    public partial class ExternalDataMarkingOperationsService
    {
        private static ExternalFiscalData FindMarkedProduct(Guid productId) =>
            FenvoDexPlugin.ExternalDataMarkingOperationsService?.MarkedProducts?
                .FirstOrDefault(p => Guid.TryParse(p.ProductId, out var id) && id.Equals(productId));

        /// <summary>
        /// Fiscal tags of a basket line; a product without marking data gets empty tags (sign tag 1).
        /// The amount tag is the quantity, times the product's volume where it has one.
        /// </summary>
        public static FiscalData GetFiscalData(Guid productId, decimal quantity, Guid? size = null)
        {
            var data = FindMarkedProduct(productId);
            if (data?.FicscalTags == null)
            {
                return new FiscalData();
            }

            var productAmount = data.Volume.HasValue ? quantity * data.Volume.Value : quantity;
            return new FiscalData(int.TryParse(data.FicscalTags.Unit.Value, out var unit) ? unit : (int?)null,
                Convert.ToDouble(productAmount),
                data.FicscalTags.FoivId.Value,
                data.FicscalTags.FoundationDocumentData.Value,
                data.FicscalTags.FoundationDocumentDocumentNumber.Value,
                data.FicscalTags.IndustrialProps.Value,
                int.TryParse(data.FicscalTags.SignOfTheSubjectOfCalculation.Value, out var sign) ? sign : 1);
        }

        /// <summary>
        /// The volume a size name states ("0,5 л" → 0.5, "1 L" → 1); 0 when the name holds no number.
        /// </summary>
        public static decimal ParseVolumeFromSizeName(string sizeName)
        {
            var match = Regex.Match(sizeName ?? string.Empty, @"\d+([.,]\d+)?");
            return match.Success ? decimal.Parse(match.Value.Replace(',', '.'), CultureInfo.InvariantCulture) : 0m;
        }

        /// <summary>
        /// A draft drink sold by the scanner needs a volume in the marking data.
        /// </summary>
        public static void CheckDraftBeerHasValidVolumeForSell(Guid productId)
        {
            var data = FindMarkedProduct(productId);
            if (data?.DraftBeerSourceType != null && (data.Volume ?? 0) <= 0)
            {
                throw new InvalidDraftBeerVolumeException($"Draft product {productId} has no volume for sale");
            }
        }

        /// <summary>
        /// The marking kind the marking data names for the product (ProductStatus), None without data.
        /// </summary>
        public static MarkingDishType GetMarkingDishType(Guid productId)
        {
            var data = FindMarkedProduct(productId);
            return data?.FicscalTags != null && Enum.TryParse(data.FicscalTags.ProductStatus.Value, true, out MarkingDishType type)
                ? type
                : MarkingDishType.None;
        }

        /// <summary>
        /// Until marking data has arrived every product counts as valid; then it needs a GTIN.
        /// </summary>
        public static bool IsProductHasValidGtin(Guid productId)
        {
            if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.UseExternalMarkingPlugin) || !_markingDataNonEmpty)
                return true;

            return !string.IsNullOrEmpty(FindMarkedProduct(productId)?.FicscalTags?.Gtin.Value);
        }

        /// <summary>
        /// The product the marking data gives this GTIN (the menu tells the kiosk that GTIN), null without one.
        /// </summary>
        public static Guid? TryGetProductIdByGtin(string gtin)
        {
            var data = FenvoDexPlugin.ExternalDataMarkingOperationsService?.MarkedProducts?.FirstOrDefault(p => p.FicscalTags?.Gtin.Value == gtin);
            return Guid.TryParse(data?.ProductId, out var id) ? id : (Guid?)null;
        }

        /// <summary>
        /// The mark check of the marking plugin: a DataMatrix mark ("01" + GTIN-14 + "21" + serial, group
        /// separators aside) may be sold as the product only when the marking data names that GTIN for it.
        /// </summary>
        public static bool CheckMark(Guid productId, string commodityMark)
        {
            var gtin = FindMarkedProduct(productId)?.FicscalTags?.Gtin.Value;
            var mark = commodityMark?.Replace("\u001d", string.Empty) ?? string.Empty;
            var valid = !string.IsNullOrEmpty(gtin) && Regex.IsMatch(mark, @"^01\d{14}21") && mark.Substring(2, 14) == gtin;
            if (!valid)
                PluginContext.Log.Warn($"Mark {commodityMark} of product {productId} does not match the marking data (GTIN {gtin ?? "none"})");
            return valid;
        }

        /// <summary>
        /// A draft drink from the till's alcohol plugin is priced per volume: the coefficient is the
        /// size's volume.
        /// </summary>
        public static bool TryGetDraftBeerPriceFromIikoAlcoPlugin(Guid productId, IProductSize size, out decimal coefficient)
        {
            coefficient = decimal.One;
            var data = FindMarkedProduct(productId);
            if (size == null || data?.DraftBeerSourceType != DraftBeerSourceType.Iiko)
                return false;

            var volume = ParseVolumeFromSizeName(size.Name);
            if (volume <= 0)
                return false;

            coefficient = volume;
            return true;
        }
    }

    /// <summary>
    /// The params of a getExternalData call: the kind of data and the data.
    /// </summary>
    public class ExternalDataOperationRequest<T>
    {
        [JsonProperty("type")]
        public ExternalDataOperationType Type { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }
    }
}

namespace ObriRel.Front.Kiosk.Services.ExternalDataOperationService.Dtos
{
    /// <summary>
    /// The answer to a getExternalData call.
    /// </summary>
    public class ExternalDataResponse
    {
        public ExternalDataResponse(string status)
        {
            Status = status;
        }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}

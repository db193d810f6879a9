/*
 * Rebuilds a cheque sale line for closing a cheque, adding marking data from an external source.
 * ConstructChequeSale copies the incoming ChequeSale into a new one. It recalculates the price for
 * draft beer and, when the line has no CommodityMark, builds new Ffd12 data through
 * GetFfd12ChequeSaleData. That method takes its mark string from GetStringMarkingCode, which
 * writes the escaped CIS if present, the "###" marker and a "|||"-separated list of "tag:value"
 * pairs. IsDraftBeer is evaluated from the same CIS and unit value for both the price and the mark
 * string, so the two agree for any given line.
 */
using Get.KioskData.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using System;
using System.Collections.Generic;
using System.Text;

namespace ObriRel.Front.Kiosk.Helpers
{
    public static class ChequeTaskHelper
    {
        /// <summary>
        /// Tag number put before the sold amount; the amount pair is the only one built here
        /// instead of being read from FicscalTags.
        /// </summary>
        private const int AmountTag = 1023;
        /// <summary>
        /// Set as ItemCategory on every sale ConstructChequeSale returns, whatever the incoming
        /// line holds.
        /// </summary>
        private const string ItemCategory = "31";
        private const string AttributesDataChar = "###";
        private const string AttributesSeparator = "|||";
        private const string AttributeAndTagSeparator = ":";

        /// <summary>
        /// Формирует объект ChequeSale для отправки в CLOSE_CHEQUE
        /// </summary>
        /// <param name="currentChequeSale">Текущий объект ChequeSale из задачи</param>
        /// <param name="markedInfoForCurrentChequeSale">Дополнительная фискальная информация</param>
        public static ChequeSale ConstructChequeSale(ChequeSale currentChequeSale, ExternalFiscalData markedInfoForCurrentChequeSale)
        {
            // Reads the CIS and FicscalTags.Unit, so markedInfoForCurrentChequeSale and its
            // FicscalTags must not be null.
            bool isDraftBeer = IsDraftBeer(markedInfoForCurrentChequeSale.Cis, markedInfoForCurrentChequeSale.FicscalTags.Unit.Value);
            // Draft beer price is Sum with DiscountSum added back and IncreaseSum taken off,
            // divided by Amount and then by Volume, rounded down. Example: Sum 90, DiscountSum 10,
            // IncreaseSum 0, Amount 3, Volume 1 gives 100 / 3 = 33.33, floored to 33. A null
            // operand makes the lifted result null, and .Value then throws
            // InvalidOperationException. Other lines keep their Price.
            decimal? price = isDraftBeer ? (decimal?)Math.Floor(((currentChequeSale.Sum + currentChequeSale.DiscountSum - currentChequeSale.IncreaseSum) / currentChequeSale.Amount / markedInfoForCurrentChequeSale.Volume).Value) : currentChequeSale.Price;

            // Lines that already carry a CommodityMark keep their Ffd12 data unchanged; only
            // unmarked lines get Ffd12 data built from the external fiscal information.
            // ItemCategory is always overwritten, and the other properties are copied across.
            return new ChequeSale(currentChequeSale.Name,
                                              currentChequeSale.Code,
                                              price, //draft beer fix
                                              currentChequeSale.Amount,
                                              currentChequeSale.GuestName,
                                              currentChequeSale.Section,
                                              currentChequeSale.Vat,
                                              currentChequeSale.DiscountSum,
                                              currentChequeSale.IncreaseSum,
                                              currentChequeSale.Sum,
                                              currentChequeSale.TaxId,
                                              currentChequeSale.TransferType)
            {
                Ffd12 = string.IsNullOrEmpty(currentChequeSale.CommodityMark)
                        ? GetFfd12ChequeSaleData(currentChequeSale,
                                                                    markedInfoForCurrentChequeSale,
                                                                    currentChequeSale.Ffd12,
                                                                    isDraftBeer: isDraftBeer)
                        : currentChequeSale.Ffd12,
                ItemCategory = ItemCategory,
                TransferType = currentChequeSale.TransferType,
                Comment = currentChequeSale.Comment,
                Contractor = currentChequeSale.Contractor,
                Discount = currentChequeSale.Discount,
                CommodityMark = currentChequeSale.CommodityMark,
                CommodityCode = currentChequeSale.CommodityCode,
                Increase = currentChequeSale.Increase,
                ProductId = currentChequeSale.ProductId,
                TaricCode = currentChequeSale.TaricCode,
                GtinCode = currentChequeSale.GtinCode,
                IsTaxable = currentChequeSale.IsTaxable,
                TaxId = currentChequeSale.TaxId,
                UkraineChequeSaleData = currentChequeSale.UkraineChequeSaleData
            };
        }

        /// <summary>
        /// Формирует объект Ffd12ChequeSaleData
        /// </summary>
        /// <param name="markedProduct">Текущий объект ChequeSale из задачи</param>
        /// <param name="markedInfoForCurrentChequeSale">Дополнительная фискальная информация</param>
        /// <param name="currentFfd12ChequeSaleData">Текущий объект Ffd12ChequeSaleData из задачи</param>
        public static Ffd12ChequeSaleData GetFfd12ChequeSaleData(ChequeSale markedProduct,
                                                                 ExternalFiscalData markedInfoForCurrentChequeSale,
                                                                 Ffd12ChequeSaleData currentFfd12ChequeSaleData,
                                                                 bool isDraftBeer)
        {
            var markCode = GetStringMarkingCode(markedProduct, markedInfoForCurrentChequeSale);
            PluginContext.Log.Info("Mark info: " + markCode);

            // Status, fractional flag, numerator and denominator come from the task's existing
            // Ffd12 data, or are null when there is none. The last argument is 41 for draft beer,
            // the same value IsDraftBeer looks for in the unit, and 0 otherwise.
            var ffd12ChequeSaleData = new Ffd12ChequeSaleData(markCode,
                                                              currentFfd12ChequeSaleData?.Status,
                                                              currentFfd12ChequeSaleData?.IsFractionalAmount,
                                                              currentFfd12ChequeSaleData?.AmountNumerator,
                                                              currentFfd12ChequeSaleData?.AmountDenominator,
                                                              isDraftBeer ? 41 : 0);

            PluginContext.Log.Info("Ffd12 cheque sale data:");
            PluginContext.Log.Info(JsonConvert.SerializeObject(ffd12ChequeSaleData));

            return ffd12ChequeSaleData;
        }

        /// <summary>
        /// Формирует строку по данным для фискальной информации о кодах маркировки
        /// </summary>
        /// <param name="markedProduct">Текущий объект ChequeSale из задачи</param>
        /// <param name="markedInfoForCurrentChequeSale">Дополнительная фискальная информация</param>
        private static string GetStringMarkingCode(ChequeSale markedProduct, ExternalFiscalData markedInfoForCurrentChequeSale)
        {
            
            var stringBuilder = new StringBuilder();
            var isDraftBeer = IsDraftBeer(markedInfoForCurrentChequeSale.Cis, markedInfoForCurrentChequeSale.FicscalTags.Unit.Value);
            // A non-empty CIS is put in front of the "###" marker; without a CIS the string
            // starts with the marker.
            if (!string.IsNullOrEmpty(markedInfoForCurrentChequeSale.Cis))
            {
                // Only the CIS is escaped; tag values are joined below as they are.
                stringBuilder.Append(EscapeSpecialCharacters(markedInfoForCurrentChequeSale.Cis));
            }
            
            stringBuilder.Append(AttributesDataChar);
            // Eight pairs follow in fixed order: Gtin, Unit, ProductStatus, the amount, FoivId,
            // FoundationDocumentData, FoundationDocumentDocumentNumber and IndustrialProps, each
            // after the first preceded by "|||".
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.Gtin));

            stringBuilder.Append(AttributesSeparator);
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.Unit));

            stringBuilder.Append(AttributesSeparator);
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.ProductStatus));

            stringBuilder.Append(AttributesSeparator);
            // Ordinary lines report Amount and draft beer reports Amount times Volume. ToString
            // follows the current culture, so a comma is replaced with a dot: Amount 3 and Volume
            // 0.5 give 1.5, written "1.5" even where the culture prints "1,5".
            var tagValuePair = !isDraftBeer ?
                new KeyValuePair<int, string>(AmountTag,
                                                    markedProduct.Amount.ToString().Replace(",", ".")) :
                new KeyValuePair<int, string>(AmountTag,
                                                    (markedProduct.Amount * markedInfoForCurrentChequeSale.Volume).ToString().Replace(",", "."));

            stringBuilder.Append(ConcatAttributeAndValue(tagValuePair));

            stringBuilder.Append(AttributesSeparator);
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.FoivId));

            stringBuilder.Append(AttributesSeparator);
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.FoundationDocumentData));

            stringBuilder.Append(AttributesSeparator);
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.FoundationDocumentDocumentNumber));

            stringBuilder.Append(AttributesSeparator);
            stringBuilder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.IndustrialProps));

            return stringBuilder.ToString();
        }

        /// <summary>
        /// A line without a CIS is never draft beer, whatever its unit; the unit value must equal
        /// "41", ignoring case.
        /// </summary>
        private static bool IsDraftBeer(string cis, string unitValue) =>
            !string.IsNullOrEmpty(cis) && string.Equals(unitValue, "41", StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Key 1023 with value "1.5" gives "1023:1.5"; a null value gives "1023:" because Join
        /// writes null elements as empty.
        /// </summary>
        private static string ConcatAttributeAndValue(KeyValuePair<int, string> fiscalTag) =>
            string.Join(AttributeAndTagSeparator, new object[] { fiscalTag.Key, fiscalTag.Value });

        /// <summary>
        /// Backslashes are doubled first so that the ones added for "#", ":" and "|" are not
        /// doubled again; "a#b:c" becomes "a\#b\:c".
        /// </summary>
        private static string EscapeSpecialCharacters(string field)
            => field.Replace("\\", "\\\\")
                                   .Replace("#", "\\#")
                                   .Replace(":", "\\:")
                                   .Replace("|", "\\|");
    }
}

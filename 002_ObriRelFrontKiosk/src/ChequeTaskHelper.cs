/*
 * Rewrites cheque sale lines for marked products using external marking data. ConstructChequeSale
 * copies the incoming sale into a new ChequeSale and recomputes its price. When the sale has no
 * CommodityMark, it also builds Ffd12 data through GetFfd12ChequeSaleData, which wraps the string
 * from GetStringMarkingCode. IsDraftBeer is evaluated with the same inputs in both paths, and its
 * result changes the price formula, adds the escaped CIS prefix, multiplies the amount by Volume
 * and picks the last Ffd12 argument.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Device.Tasks;
using System;
using System.Collections.Generic;
using System.Text;
using SystemMath = System.Math;
using Get.KioskData.DTOs;
using System.Linq;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk
{
	public static class ChequeTaskHelper
	{
		/// <summary>
		/// Key for the amount pair in the marking string; its value is computed here from the sale
		/// rather than read from FicscalTags.
		/// </summary>
		private const int AmountTag = 1023;

		/// <summary>
		/// Set as ItemCategory on every sale built by ConstructChequeSale.
		/// </summary>
		private const string ItemCategory = "31";

		/// <summary>
		/// Markers of the marking string: ### comes before the attribute list, ||| separates pairs,
		/// and : joins a tag to its value; EscapeSpecialCharacters escapes these characters in the
		/// CIS.
		/// </summary>
		private const string AttributesDataChar = "###";

		private const string AttributesSeparator = "|||";

		private const string AttributeAndTagSeparator = ":";

		public static ChequeSale ConstructChequeSale(ChequeSale currentChequeSale, ExternalFiscalData markedInfoForCurrentChequeSale)
		{
			var isDraftBeer = IsDraftBeer(markedInfoForCurrentChequeSale.Cis, markedInfoForCurrentChequeSale.FicscalTags.Unit.Value);

			decimal? price = null;

			if(isDraftBeer)
			{
				// Takes the total before discounts and increases, divides it by Amount, then by
				// Volume, and rounds down; e.g. Sum 450, DiscountSum 50 and IncreaseSum 0 give
				// 500, Amount 2 gives 250, and Volume 0.5 gives 500. A zero Amount throws
				// DivideByZeroException, and a null operand makes .Value throw
				// InvalidOperationException.
				var fullPriceRur = currentChequeSale.Sum + currentChequeSale.DiscountSum - currentChequeSale.IncreaseSum;
				var fullPriceMl = fullPriceRur / currentChequeSale.Amount;
				var fullVolumeMl = fullPriceMl / markedInfoForCurrentChequeSale.Volume;

				price = SystemMath.Floor(fullVolumeMl.Value);
			}
			else
			{
				price = currentChequeSale.Price;
			}

			// A sale that already has a CommodityMark keeps its own Ffd12; only sales without one
			// get Ffd12 built from the external data.
			return new ChequeSale(
				currentChequeSale.Name,
				currentChequeSale.Code,
				price,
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
					? GetFfd12ChequeSaleData(
						currentChequeSale,
						markedInfoForCurrentChequeSale,
						currentChequeSale.Ffd12,
						isDraftBeer)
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
                UkraineChequeSaleData = currentChequeSale.UkraineChequeSaleData,
			};
		}

		public static Ffd12ChequeSaleData GetFfd12ChequeSaleData(
			ChequeSale markedProduct,
			ExternalFiscalData markedInfoForCurrentChequeSale,
			Ffd12ChequeSaleData currentFfd12ChequeSaleData,
			bool isDraftBeer)
		{
			var label = GetStringMarkingCode(markedProduct, markedInfoForCurrentChequeSale);

			PluginContext.Log.Info($"Mark info: {label}");

			// Status and fractional-amount fields are carried over from the existing Ffd12 data,
			// or are null when there is none; the last argument is 41 for draft beer and 0
			// otherwise.
			var ffd12ChequeSaleData = new Ffd12ChequeSaleData(
				label,
				currentFfd12ChequeSaleData?.Status,
				currentFfd12ChequeSaleData?.IsFractionalAmount,
				currentFfd12ChequeSaleData?.AmountNumerator,
				currentFfd12ChequeSaleData?.AmountDenominator,
				isDraftBeer ? 41 : 0);

			PluginContext.Log.Info("Ffd12 cheque sale data:");
			PluginContext.Log.Info(JsonConvert.SerializeObject(ffd12ChequeSaleData));
			return ffd12ChequeSaleData;
		}

		private static string GetStringMarkingCode(
			ChequeSale markedProduct,
			ExternalFiscalData markedInfoForCurrentChequeSale)
		{
			var builder = new StringBuilder();
			var cis = markedInfoForCurrentChequeSale.Cis;
			var unitValue = markedInfoForCurrentChequeSale.FicscalTags.Unit.Value;

			// Computed from the same CIS and unit value as in ConstructChequeSale, so both agree
			// on the branch.
			bool isDraftBeer = IsDraftBeer(cis, unitValue);

			if (isDraftBeer)
			{
				// Only draft beer puts the escaped CIS before the ### marker; other sales start
				// directly with ###.
				builder.Append(EscapeSpecialCharacters(markedInfoForCurrentChequeSale.Cis));
			}

			builder.Append(AttributesDataChar);
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.Gtin));
			builder.Append(AttributesSeparator);
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.Unit));
			builder.Append(AttributesSeparator);
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.ProductStatus));
			builder.Append(AttributesSeparator);
			
			// Decimal ToString uses the current culture, so a comma separator is turned into a
			// dot. For draft beer the amount is multiplied by Volume first, e.g. Amount 2 and
			// Volume 0.5 give 1.0.
			var amountWithTag = !isDraftBeer
				? new KeyValuePair<int, string>(AmountTag, markedProduct.Amount.ToString().Replace(",", "."))
				: new KeyValuePair<int, string>(AmountTag, (markedProduct.Amount * markedInfoForCurrentChequeSale.Volume).ToString().Replace(",", "."));

			builder.Append(ConcatAttributeAndValue(amountWithTag));
			builder.Append(AttributesSeparator);
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.FoivId));
			builder.Append(AttributesSeparator);
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.FoundationDocumentData));
			builder.Append(AttributesSeparator);
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.FoundationDocumentDocumentNumber));
			builder.Append(AttributesSeparator);
			// Tag values are appended without escaping; only the CIS passes through
			// EscapeSpecialCharacters.
			builder.Append(ConcatAttributeAndValue(markedInfoForCurrentChequeSale.FicscalTags.IndustrialProps));

			return builder.ToString();
		}

		private static bool IsDraftBeer(string cis, string unitValue)
		{
			// Both conditions must hold, and the unit comparison ignores case; a null or empty CIS
			// is never treated as draft beer.
			return !string.IsNullOrEmpty(cis)
					&& string.Equals(unitValue, "41", StringComparison.InvariantCultureIgnoreCase);
		}

		private static string ConcatAttributeAndValue(KeyValuePair<int, string> fiscalTag)
		{
			// For example, key 1023 with value "2" gives "1023:2".
			return $"{fiscalTag.Key}{AttributeAndTagSeparator}{fiscalTag.Value}";
		}

		private static string EscapeSpecialCharacters(string field)
		{
			// Backslash is replaced first so that the backslashes added for #, : and | are not
			// doubled; e.g. a#b:c becomes a\#b\:c.
			return field.Replace("\\", "\\\\")
				.Replace("#", "\\#")
				.Replace(":", "\\:")
				.Replace("|", "\\|");
		}
	}
}

/*
 * Selects active products whose nomenclature EAN code matches one of the configured water codes
 * and returns each one's id with its first barcode. Products lacking barcodes or whose first
 * barcode is not 14 characters long are logged and skipped, and any exception is logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.MarkingExternalOperation.Models.DTOs.MarkingWater;
using ObriRel.MarkingExternalOperation.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;

namespace ObriRel.MarkingExternalOperation
{
	public class WaterService
	{
		public static List<MarkingWaterProduct> GetWaterMarkingInfo()
		{
			try
			{
				var eanWaterCodeFromConfig = new string[Settings.Default.WaterEanCodes.Count];
				Settings.Default.WaterEanCodes.CopyTo(eanWaterCodeFromConfig, 0);
				var waterProducts = new List<IProduct>();
				// Spaces and case are ignored on both sides, so a configured "46 01" matches a
				// product code "4601".
				var products = PluginContext.Operations.GetActiveProducts().Where(p => p.OuterEconomicActivityNomenclatureCode != null)
					.Where(p => (eanWaterCodeFromConfig)
						.Select(c => c.Replace(" ", ""))
						.Any(c => string.Equals(c, p.OuterEconomicActivityNomenclatureCode.OuterEanCode.Replace(" ", ""),
							StringComparison.InvariantCultureIgnoreCase))
					)
					.ToList();
				foreach (var product in products)
				{
					if (!product.BarcodeContainers.Any())
					{
						PluginContext.Log.Warn($"Product id:{product.Id} name:{product.Name} has valid ean code, but not contains any barcodes, he will be skipped!");
						continue;
					}

					// Only the first barcode container is checked, and that same barcode is the
					// one returned below.
					if (product.BarcodeContainers.First().Barcode.Length != 14)
					{
						PluginContext.Log.Warn($"Product id:{product.Id} name:{product.Name} has valid ean code, his gtin length is not valid!");
						continue;
					}

					waterProducts.Add(product);
				}

				return waterProducts.Select(p =>
						new MarkingWaterProduct(p.Id.ToString(), p.BarcodeContainers.First().Barcode
						))
					.ToList();
			}
			catch (Exception exception)
			{
				PluginContext.Log.Error("Got exception in GetWaterMarkingInfo", exception);
				throw;
			}
		}
	}
}

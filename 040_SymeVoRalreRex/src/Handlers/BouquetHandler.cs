/*
 * Creates, updates and deletes bouquet products through the remote API and keeps the local
 * FlowerShopDb records in step with each change. A new bouquet is made in two steps:
 * CreateBouquetProduct picks a free name, builds the request through GetCreateProductRequest and
 * posts it, then CreateAssemblyChart attaches the bouquet's items to the returned product id and
 * builds the BouquetInfo to save. When the chart fails, that product is deleted again through
 * DeleteBouquet unless the caller turns this off, as UpdateBouquet does. Every API call blocks
 * until its async result arrives.
 */
using SymeVo.RalreRex.Api;
using SymeVo.RalreRex.DB;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Exceptions;
using SymeVo.RalreRex.Helpers;
using SymeVo.RalreRex.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SymeVo.RalreRex.Handlers
{
	internal class BouquetHandler
	{
		/// <summary>
		/// Checks every argument before the request is built: an empty name, a negative price or
		/// any empty Guid throws, while a price of zero is accepted. The catch only rethrows, so
		/// callers see the original exception.
		/// </summary>
		public static CreateProductRequest GetCreateProductRequest(string name, decimal price, Guid mainUnit, Guid parent, Guid placeType, Guid taxCategory)
		{
			try
			{
				if (string.IsNullOrEmpty(name))
					throw new ArgumentNullException(nameof(name));
				if (price < 0)
					throw new ArgumentOutOfRangeException(nameof(price));
				if (mainUnit == Guid.Empty)
					throw new ArgumentNullException(nameof(mainUnit));
				if (parent == Guid.Empty)
					throw new ArgumentNullException(nameof(parent));
				if (placeType == Guid.Empty)
					throw new ArgumentNullException(nameof(placeType));
				if (taxCategory == Guid.Empty)
					throw new ArgumentNullException(nameof(taxCategory));

				return new CreateProductRequest
				{
					Name = name,
					DefaultSalePrice = price,
					MainUnit = mainUnit,
					Parent = parent,
					PlaceType = placeType,
					TaxCategory = taxCategory
				};
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Numbers chart items from 0 in the order of the input list, so three items get indexes 0,
		/// 1 and 2; an empty list gives an empty chart.
		/// </summary>
		private static List<AssemblyChartItem> GetAssemblyChartItems(List<BouquetItem> bouquetItems)
		{
			var result = new List<AssemblyChartItem>();
			var index = 0;

			foreach (var item in bouquetItems)
			{
				var assemblyChartItem = new AssemblyChartItem(index, item.Id, item.Amount);
				result.Add(assemblyChartItem);
				index++;
			}

			return result;
		}
		/// <summary>
		/// Checks the name against active products whose parent is the configured folder and
		/// against every saved bouquet. A free name comes back unchanged; a taken one gets " (2)",
		/// and the number goes up until the name is free. Example: with "Rose" and "Rose (2)" both
		/// taken, the result is "Rose (3)". Names are compared case-sensitively.
		/// </summary>
		private static string GetUniqueBouquetName(string name)
		{
			var existsProducts = PluginContext.Operations
				.GetActiveProducts()
				.Where(i => i.TryGetParent() != null && i.TryGetParent().Id.Equals(Settings.Default.Folder))
				.ToList();
			var savedItems = FlowerShopDb.GetAll() ?? new List<BouquetInfo>();
			var newName = name;
			var count = 2;

			newName = (existsProducts.Any(i => i.Name.Equals(name)) || savedItems.Any(i => i.Name.Equals(name))) ? name + $" ({count})" : name;
			if (!newName.Equals(name))
				while (existsProducts.Any(i => i.Name.Equals(newName)) || savedItems.Any(i => i.Name.Equals(newName)))
					newName = newName.Replace($"({count})", $"({count += 1})");

			return newName;
		}

		public static CreateProductResponse CreateBouquetProduct(string name, decimal price)
		{
			try
			{
				name = GetUniqueBouquetName(name);
				// The cooking place type is found by an exact match of its name with the
				// configured name.
				var placeType = PluginContext.Operations.GetCookingPlaceTypes().FirstOrDefault(x => x.Name.Equals(Settings.Default.PlaceType));
				var createProductRequest = GetCreateProductRequest(name, price, PluginSettingsHelper.MeasureUnit.Id, Settings.Default.Folder, placeType.Id, Settings.Default.TaxCategory);
				var createProductResponse = ApiClient.Instance.CreateProduct(createProductRequest).ConfigureAwait(false).GetAwaiter().GetResult();
				// Maps the result text of the response to a response type, and only UNKNOWN and
				// ERROR are treated as failure.
				var enumValue = EnumsHelper.GetEnumValue<Enums.ResponseType>(createProductResponse.Result);

				// UNKNOWN means the result text matched no known response type.
				if (enumValue == Enums.ResponseType.UNKNOWN)
					throw new Exception("Unknow result type response.");
				if (enumValue == Enums.ResponseType.ERROR)
					throw new Exception("Error creating product.");
				PluginContext.Log.Info($"Bouquet '{createProductResponse.Response.Name}' succsess created. Id: {createProductResponse.Response.Id} Article: {createProductResponse.Response.Num}");
				// Shows the user the created name and article number, and the name may carry a
				// number suffix added by GetUniqueBouquetName.
				PluginContext.Operations.AddNotificationMessage($"Букет '{createProductResponse.Response.Name}' успешно создан! Артикул: {createProductResponse.Response.Num}", "SymeVo.RalreRex");
				return createProductResponse;
			}
			catch (Exception)
			{
				throw;
			}
		}
		/// <summary>
		/// Needs a product that already exists, because the chart request is keyed by its id. With
		/// deleteProductOnFailure set to false, a failure only throws and leaves the product in
		/// place.
		/// </summary>
		public static BouquetInfo CreateAssemblyChart(CreateProductResponse createProductResponse, List<BouquetItem> bouquetItems, bool deleteProductOnFailure = true)
		{
			try
			{
				var assemblyChartItems = GetAssemblyChartItems(bouquetItems);
				var createAssemblyChartRequest = new CreateAssemblyChartRequest(createProductResponse.Response.Id, assemblyChartItems);
				// A null response throws without deleting the product, unlike the failure paths
				// below.
				var createAssemblyChartResponse = ApiClient.Instance.CreateAssemblyChart(createAssemblyChartRequest).ConfigureAwait(false).GetAwaiter().GetResult() ?? throw new AssemblyChartCreateException($"Error creating assemblyChart for product '{createProductResponse.Response.Name}' ({createProductResponse.Response.Id}).");
				var enumValue = EnumsHelper.GetEnumValue<Enums.ResponseType>(createAssemblyChartResponse.Result);

				// Both failure paths log the server errors and, unless told otherwise, delete the
				// new product, so no bouquet is left without a chart.
				if (enumValue == Enums.ResponseType.UNKNOWN)
				{
					var errors = JsonConvert.SerializeObject(createAssemblyChartResponse.Errors);
					PluginContext.Log.Error("Errors creating assemblyChart: " + errors);
					if (deleteProductOnFailure)
						DeleteBouquet(createProductResponse.Response.Id);
					throw new Exception("Unknow result type response.");
				}
				if (enumValue == Enums.ResponseType.ERROR)
				{
					var errors = JsonConvert.SerializeObject(createAssemblyChartResponse.Errors);
					PluginContext.Log.Error("Errors creating assemblyChart: " + errors);
					if (deleteProductOnFailure)
						DeleteBouquet(createProductResponse.Response.Id);
					throw new Exception("Error creating product.");
				}
				// A response that is not an error but holds no chart items also counts as a
				// failure.
				if (!createAssemblyChartResponse.Response.Items.Any())
				{
					if (deleteProductOnFailure)
						DeleteBouquet(createProductResponse.Response.Id);
					throw new AssemblyChartCreateException($"Error added charts to product '{createProductResponse.Response.Name}' ({createProductResponse.Response.Id}).");
				}
				// ToList copies the caller's list, so later changes to it do not reach the
				// returned record.
				return new BouquetInfo
				{
					Id = createProductResponse.Response.Id,
					Name = createProductResponse.Response.Name,
					Price = createProductResponse.Response.DefaultSalePrice,
					Items = bouquetItems.ToList(),
					Article = createProductResponse.Response.Num,
					AssemblyChartCreated = true
				};
			}
			catch (AssemblyChartCreateException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// The product must already be in the local database, or nothing is sent. bouquetItems is
		/// read only when updateAssemblyChart is true, and the chart is rebuilt before the local
		/// record is changed.
		/// </summary>
		public static BouquetInfo UpdateBouquet(UpdateProductRequest updateProductRequest, bool updateAssemblyChart = false, List<BouquetItem> bouquetItems = null)
		{
			try
			{
				if (!FlowerShopDb.TryGet(updateProductRequest.Id, out var oldBouquetInfo))
					throw new Exception($"Product '{updateProductRequest.Name}' with id {updateProductRequest.Id} not found in db.");

				// Only a Num of five characters or fewer is turned into an EAN-13 barcode; for
				// longer ones a single barcode entry with a null value is still sent.
				var barcode = updateProductRequest.Num.Length <= 5 ? BarcodeHelper.GetEan13(updateProductRequest.Num) : null;

				updateProductRequest.Barcodes = new List<BarcodeItem>(1) { new BarcodeItem { Barcode = barcode } };

				// Any error from the server throws before the local record is touched, so the
				// database stays as it was.
				var updateProductsResponse = ApiClient.Instance.UpdateProduct(updateProductRequest).ConfigureAwait(false).GetAwaiter().GetResult();

				// A null response means the call failed and is rejected here.
				if (updateProductsResponse == null || (updateProductsResponse.Errors != null && updateProductsResponse.Errors.Count > 0))
					throw new Exception($"Errors: {JsonConvert.SerializeObject(updateProductsResponse?.Errors)}");

				// A failed chart throws without deleting the product, so the update ends with no
				// local record change.
				if (updateAssemblyChart)
					CreateAssemblyChart(updateProductsResponse, bouquetItems, deleteProductOnFailure: false);
				// Keeps the old item list unless the chart was rebuilt with new items.
				var newBouquetInfo = new BouquetInfo
				{
					Id = updateProductRequest.Id,
					Name = updateProductRequest.Name,
					Price = updateProductRequest.DefaultSalePrice,
					Items = updateAssemblyChart ? bouquetItems.ToList() : oldBouquetInfo.Items,
					Article = updateProductRequest.Num,
					AssemblyChartCreated = true,
					Barcode = barcode
				};

				PluginContext.Log.Info($"Product '{newBouquetInfo.Name}' ({newBouquetInfo.Id}) info updated in db.");

				// Removes the old record before adding the new one under the same id.
				FlowerShopDb.Remove(oldBouquetInfo.Id);

				FlowerShopDb.AddOrUpdate(newBouquetInfo);

				PluginContext.Log.Info($"Product '{newBouquetInfo.Name}' updated in iikoRMS and DB.");

				return newBouquetInfo;
			}
			catch (Exception)
			{
				PluginContext.Log.Error($"Error update product '{updateProductRequest.Name}' with id {updateProductRequest.Id}");
				throw;
			}
		}
		/// <summary>
		/// Checks the local record before calling the API, so a product missing from the database
		/// is never deleted remotely. The local record is removed only after the server reports no
		/// errors, and a null response throws at once.
		/// </summary>
		public static DeleteProductResponse DeleteBouquet(Guid id)
		{
			try
			{
				var deleteProductRequest = new DeleteProductRequest
				{
					Items = new List<ItemInfo>(1)
					{
						new ItemInfo
						{
							Id = id
						}
					}
				};

				if (!FlowerShopDb.TryGet(id, out var bouquetInfo))
					throw new Exception($"Product with id {id} not found in db.");

				var deleteProductResponse = ApiClient.Instance.DeleteProduct(deleteProductRequest).ConfigureAwait(false).GetAwaiter().GetResult() ?? throw new Exception("Error send delete bouquet request. Check ethernet connection and base url in configuration file.");

				if (deleteProductResponse.Errors != null && deleteProductResponse.Errors.Count > 0)
					throw new Exception($"Errors: {JsonConvert.SerializeObject(deleteProductResponse.Errors)}");

				FlowerShopDb.Remove(bouquetInfo.Id);
				// The log line takes its name from the first item in the response.
				PluginContext.Log.Info($"Product '{deleteProductResponse.Response.First().Name}' deleted in iikoRMS and DB.");

				return deleteProductResponse;
			}
			catch (Exception)
			{
				PluginContext.Log.Error($"Error delete product with id {id}");
				throw;
			}
		}
	}
}

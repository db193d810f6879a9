/*
 * Test routines for the bouquet flow. StartTest looks up three products by fixed numbers and
 * prices the bouquet as the sum of price times amount. BuildBouquets then runs three API steps in
 * order: create the product, update it with a free five-digit number and a barcode, and create its
 * assembly chart, which is saved to FlowerShopDb before printing. TryStartPrint only builds a
 * BouquetInfo from existing products and prints it. Both entry points set the shared static view
 * manager and product list, and catch any exception to log it and show a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.RalreRex.Api;
using SymeVo.RalreRex.DB;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Disposables;
using Resto.Front.Api.UI;

namespace SymeVo.RalreRex.Handlers
{
    internal class TestHandler
    {
        #region -- Variables --

        /// <summary>
        /// Shared by the routines below and reset at the start of each entry point; null! only
        /// silences the nullable warning before the first call.
        /// </summary>
        private static IViewManager _viewManager = null!;
        private static List<IProduct> _products = null!;
        /// <summary>
        /// Used only for log output: null members are left out and the JSON is indented.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented
        };

        #endregion

        #region -- Test --

        /// <summary>
        /// Accepts a view manager and printer pair and passes the view manager to StartTest.
        /// </summary>
        internal static void TryStartTest((IViewManager viewManager, IReceiptPrinter printer) tuple) => StartTest(tuple.viewManager);

        private static void StartTest(IViewManager viewManager)
        {
            try
            {
                _viewManager = viewManager;
                // Fills the shared product list that the three lookups below search by product
                // number.
                _products = ProductsHelper.GetActiveByRestaurantSectionProducts();

                var bouquetName = "Букет №1";
                var products = new Dictionary<IProduct, decimal>();
                var article = "100000000000000000099";
                // A number with no matching product throws, which ends the test in the catch below
                // and shows the message to the user.
                var p1 = _products.FirstOrDefault(p => p.Number == "100000000000000000099") ?? throw new Exception("Error reciving product with article " + article);
                products.Add(p1, decimal.One);

                var article2 = "2162589000078122158";
                var p2 = _products.FirstOrDefault(p => p.Number.Equals(article2)) ?? throw new Exception("Error reciving product with article " + article2);
                // The dictionary maps each product to its amount; this product counts twice in the
                // price.
                products.Add(p2, 2);

                var article3 = "100000000000000000096";
                var p3 = _products.FirstOrDefault(p => p.Number.Equals(article3)) ?? throw new Exception("Error reciving product with article " + article3);
                products.Add(p3, decimal.One);
                // Example: prices 10, 5 and 3 with amounts 1, 2 and 1 give 10 + 10 + 3 = 23;
                // Math.Round rounds half to even here, so 12.345 becomes 12.34.
                var price = Math.Round(products.Select(d => d.Key.Price * d.Value).Sum(), 2);
                BuildBouquets(bouquetName, products, price);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                // The error is logged, added through PluginContext.Operations and shown as a
                // popup.
                PluginContext.Operations.AddErrorMessage(ex.Message, "SymeVo.RalreRex", default);
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        private static void BuildBouquets(string bouquetName, Dictionary<IProduct, decimal> products, decimal price)
        {
            // Each step depends on the one before: the update resends the created product's data,
            // and the chart is built from the update's result.
            var createProductResponse = CreateProduct(bouquetName, price);

            var updateProductResponse = UpdateProduct(createProductResponse);

            var bouquetInfo = CreateAssemblyChart(updateProductResponse, products);
            // Logs whether FlowerShopDb holds the bouquet id; CreateAssemblyChart has already
            // checked this and thrown if the id is missing.
            PluginContext.Log.Info($"Result add bouquet to db: {FlowerShopDb.Contains(bouquetInfo.Id)}");

            PrintHelper.PrintBouquetInfo(bouquetInfo);
        }

        private static CreateProductResponse CreateProduct(string bouquetName, decimal price)
        {
            // A null response from BouquetHandler throws, which stops the whole build before any
            // update.
            var createProductResponse = BouquetHandler.CreateBouquetProduct(bouquetName, price) ?? throw new Exception("Error create product " + bouquetName);
            PluginContext.Log.Info("Response create product: " + JsonConvert.SerializeObject(createProductResponse, _serializerSettings));
            return createProductResponse;
        }

        private static UpdateProductsResponse? UpdateProduct(CreateProductResponse createProductResponse)
        {
            // Every field of the created product is copied, so the update resends all of them and
            // changes only Num and Barcodes below.
            var response = createProductResponse.Response;
            var updateProductRequest = new UpdateProductRequest
            {
                Id = response.Id,
                DefaultIncludedInMenu = response.DefaultIncludedInMenu,
                Parent = response.Parent,
                DefaultSalePrice = response.DefaultSalePrice,
                Barcodes = response.Barcodes,
                Deleted = response.Deleted,
                MainUnit = response.MainUnit,
                Name = response.Name,
                Num = response.Num,
                PlaceType = response.PlaceType,
                TaxCategory = response.TaxCategory,
                Type = response.Type
            };

            // Collects the numbers of active products that are exactly five characters long, which
            // is the pool a new number must avoid.
            var nums = PluginContext.Operations.GetActiveProducts().Where(p => p.Number.Length == 5).Select(p => p.Number).ToList();
            var newNum = string.Empty;
            var num = 10000;
            var check = false;
            // Counts up from 10000 until a number is not taken. With 10000 and 10001 taken, the
            // loop stops at 10002 and uses it.
            while (!check || num >= 100000)
            {
                check = !nums.Contains(num.ToString());
                newNum = check ? num.ToString() : newNum;
                num += !check ? 1 : 0;
            }
            // The loop above ends only with check true and num below 100000, so Num here takes the
            // free number found.
            updateProductRequest.Num = check ? num.ToString() : updateProductRequest.Num;

            // BarcodeHelper.GetEan13 derives a barcode only when Num has at most five characters;
            // otherwise cb13 is null and Barcodes below becomes null.
            var cb13 = updateProductRequest.Num.Length <= 5 ? BarcodeHelper.GetEan13(updateProductRequest.Num) : null;
            updateProductRequest.Barcodes = !string.IsNullOrEmpty(cb13) ? [new() { Barcode = cb13 }] : null!;
            // Blocks the calling thread until the async update finishes; ConfigureAwait(false)
            // keeps the awaited task from needing the caller's context.
            return ApiClient.Instance.UpdateProduct(updateProductRequest).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private static BouquetInfo CreateAssemblyChart(CreateProductResponse createProductResponse, Dictionary<IProduct, decimal> products)
        {
            // Each dictionary entry becomes one component: the product's id and name, with the
            // dictionary value as its amount.
            var bouquetItems = products.Select(i => new BouquetItem
            {
                Id = i.Key.Id,
                Name = i.Key.Name,
                Amount = i.Value
            })
            .ToList();
            PluginContext.Log.Info("Charts for add:\n" + JsonConvert.SerializeObject(bouquetItems, _serializerSettings));

            var bouquetInfo = BouquetHandler.CreateAssemblyChart(createProductResponse, bouquetItems) ?? throw new Exception("Error create assembly chart.");
            // The save is checked right away by looking the id up again, and a miss throws with
            // the product name and id.
            FlowerShopDb.AddOrUpdate(bouquetInfo);
            if (!FlowerShopDb.Contains(bouquetInfo.Id)) throw new Exception($"Error save product '{createProductResponse.Response.Name}' ({createProductResponse.Response.Id}) info to db.");

            PluginContext.Log.Info($"Product '{createProductResponse.Response.Name}' ({createProductResponse.Response.Id}) info save to db.");
            PluginContext.Log.Info("Response create assembly chart:\n" + JsonConvert.SerializeObject(bouquetInfo, _serializerSettings));

            return bouquetInfo;
        }

        /// <summary>
        /// Joins each stored bouquet's id, name and component JSON into one log entry; an empty
        /// store leaves the text empty, and an error message is posted instead.
        /// </summary>
        private static void PrintAllCreatedProducts()
        {
            var logStr = string.Empty;
            var bouquets = FlowerShopDb.GetAll();
            foreach (var bq in bouquets) logStr += $"Id: {bq.Id},\n" + $"Name: {bq.Name},\n" + "Charts:\n" + JsonConvert.SerializeObject(bq.Items, _serializerSettings);

            if (string.IsNullOrEmpty(logStr))
            {
                PluginContext.Operations.AddErrorMessage("Created bouquets not found.", "SymeVo.RalreRex", default);
                return;
            }

            PluginContext.Log.Info(logStr);
        }

        /// <summary>
        /// Passes on only the view manager from the view manager and printer pair.
        /// </summary>
        internal static void TryStartPrint((IViewManager viewManager, IReceiptPrinter printer) tuple) => TryStartPrint(tuple.viewManager);
        internal static void TryStartPrint(IViewManager viewManager)
        {
            try
            {
                _viewManager = viewManager;
                // Uses all active products here, where StartTest goes through ProductsHelper.
                _products = [.. PluginContext.Operations.GetActiveProducts()];

                var article = "100000000000000000099";
                var p1 = _products.FirstOrDefault(p => p.Number == "100000000000000000099") ?? throw new Exception("Error reciving product with article " + article);

                var article2 = "2162589000078122158";
                var p2 = _products.FirstOrDefault(p => p.Number.Equals(article2)) ?? throw new Exception("Error reciving product with article " + article2);

                var article3 = "100000000000000000096";
                var p3 = _products.FirstOrDefault(p => p.Number.Equals(article3)) ?? throw new Exception("Error reciving product with article " + article3);

                var baseArticle = "06288";
                // The bouquet itself is found by a fixed five-digit number among active products,
                // which are queried again here; a miss throws.
                var bouquet = PluginContext.Operations.GetActiveProducts().FirstOrDefault(i => i.Number.Equals(baseArticle)) ?? throw new Exception("Error reciving product with article " + baseArticle);

                // Every component amount is one here, unlike StartTest, where the second product
                // counts twice.
                var bouquetItems = new List<BouquetItem>(3)
                {
                    new()
                    {
                        Id = p1.Id,
                        Amount = decimal.One,
                        Name = p1.Name
                    },
                    new()
                    {
                        Id = p2.Id,
                        Amount = decimal.One,
                        Name = p2.Name
                    },
                    new()
                    {
                        Id = p3.Id,
                        Amount = decimal.One,
                        Name = p3.Name
                    }
                };
                // The BouquetInfo is built in memory and printed; TaxCategory and Barcode keep
                // their defaults, and nothing is created through the API or stored.
                PrintHelper.PrintBouquetInfo(new()
                {
                    Id = bouquet.Id,
                    Article = baseArticle,
                    Items = bouquetItems,
                    Name = bouquet.Name,
                    Price = Math.Round(bouquet.Price, 2)
                });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                // The popup goes through the shared field, which was set before anything in the
                // try block could throw.
                _viewManager.ShowErrorPopup(ex.Message);
            }
        }

        #endregion
    }
}

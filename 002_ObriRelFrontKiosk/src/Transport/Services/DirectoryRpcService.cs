/*
 * Exposes catalogue and scanning calls to an authorized kiosk over JSON-RPC: active products,
 * product groups, enabled payment types, the cached menu, images by id, and dish lookup from a
 * scanned code. Each public RPC method first takes the kiosk id from the current call context and
 * rejects the call if no terminal is authorized for it. Dish lookup tries data matrix, then GTIN,
 * then in-store barcode, builds a MenuDish, validates its modifiers and returns it with the full
 * product records. The scan path also writes to the shared MenuLoader.WeightAndPieceDishes and
 * MenuLoader.WeightProductSizes collections.
 */
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Payments;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// Besides the RPC endpoints, the static decimal helpers are public so size names can be parsed
    /// elsewhere.
    /// </summary>
    internal class DirectoryRpcService : JsonRpcService, IDirectoryService
    {
        /// <summary>
        /// Source of image content returned as base64 by GetImageById.
        /// </summary>
        private readonly IMediaContentRepositoryService _mediaContentRepositoryService;
        /// <summary>
        /// Classifies scanned strings and resolves GTINs, barcodes, product numbers and LanviLor
        /// SKUs to products; every dish lookup goes through it.
        /// </summary>
        private readonly IBarcodeValidationService _barcodeValidationService;

        public DirectoryRpcService(IMediaContentRepositoryService mediaContentRepositoryService, IBarcodeValidationService barcodeValidationService)
        {
            _mediaContentRepositoryService = mediaContentRepositoryService;
            _barcodeValidationService = barcodeValidationService;
        }

        [JsonRpcMethod]
        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            try
            {
                // The call context value is cast straight to Guid, so a context holding anything
                // else throws here and is turned into the generic internal error by the catch
                // below.
                var kioskId = (Guid)JsonRpcContext.Current().Value;
                var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(kioskId);
                // A null terminal id means the kiosk has not authorized; the unauthorized error is
                // a JsonRpcException, so the first catch rethrows it unchanged instead of wrapping
                // it as an internal error.
                if (terminalId == null)
                {
                    throw new JsonRpcException(
                        -32604,
                        "Unauthorized",
                        "Authorize first!"
                    );
                }
                return PluginContext.Operations.GetActiveProducts();
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged in full but reaches the client only as its message
                // under the standard JSON-RPC internal error code -32603.
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod]
        public IReadOnlyList<IProductGroup> GetProductGroups()
        {
            try
            {
                var kioskId = (Guid)JsonRpcContext.Current().Value;
                var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(kioskId);
                if (terminalId == null)
                {
                    throw new JsonRpcException(
                        -32604,
                        "Unauthorized",
                        "Authorize first!"
                    );
                }

                return PluginContext.Operations.GetProductGroups();
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod("getDish")]
        public GetDishResult GetDish(string barcode)
        {
            // The authorization check sits outside any try block, so its exception reaches the
            // client directly; errors from the lookup itself are mapped inside
            // GetDishByScannedValue.
            var kioskId = (Guid)JsonRpcContext.Current().Value;
            var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(kioskId);
            if (terminalId == null)
            {
                throw new JsonRpcException(
                    -32604,
                    "Unauthorized",
                    "Authorize first!"
                );
            }
            return GetDishByScannedValue(barcode);
        }

        /// <summary>
        /// Public and not an RPC method, so in-process callers can resolve a scan without the kiosk
        /// authorization check. The three formats are tried in a fixed order, and a value matching
        /// more than one is handled by the first match. Anything unrecognised falls to the final
        /// generic exception, which the catch turns into a BarcodeType.Undefined error carrying the
        /// raw value.
        /// </summary>
        public GetDishResult GetDishByScannedValue(string rawScannedValue)
        {
            try
            {
                if (_barcodeValidationService.IsDataMatrix(rawScannedValue, out var dataMatrix))
                {
                    // A data matrix that yields no GTIN is reported with the DatamatrixNotScanned
                    // code, the same code used when a marked product is scanned without its
                    // matrix.
                    var gtin = _barcodeValidationService.TryGetGtinFromDataMatrix(dataMatrix) ??
                               throw new JsonRpcException((int)BarcodeType.DatamatrixNotScanned,
                                   $"Invalid data matrix format or parsing error! Can't parse gtin from data matrix {dataMatrix}", null);

                    var product = _barcodeValidationService.TryGetProductByGtin(gtin) ??
                                  throw new JsonRpcException((int)BarcodeType.Undefined, $"Can't find product by gtin {gtin}", null);

                    // The mark must pass the external check before any dish is built; a failed
                    // check stops the scan with the NotValidatedByMdLp code.
                    var isValid = FenvoDexPlugin.ExternalOperationsKioskService.CheckMarkExternal(product.Id, dataMatrix);

                    if (!isValid)
                        throw new JsonRpcException((int)BarcodeType.NotValidatedByMdLp, $"mark {dataMatrix} was not validated in chestny znak", null);

                    // Called only for its exception: unless UseAllProducts is on, a product
                    // missing from the LanviLor menus aborts the scan here. The returned tuple is
                    // discarded.
                    TryGetProductInfo(product.Id);
                    var dish = new MenuDish(product.Id, SSTMenu.ComboIdsByProductId.TryGetValue(product.Id, out var combos) ? combos : [], MenuLoader.LanviLorMenu, DishBehaviorExtensions.GetWeightDishBehaviorFlags());

                    // The shared list is registered only once per product, so the weight flag
                    // recorded by the first scan of a product stays in effect for later scans.
                    if (!MenuLoader.WeightAndPieceDishes.Any(x => x.Item1.Equals(product.Id)))
                    {
                        MenuLoader.WeightAndPieceDishes.Add((product.Id, false));
                    }
                    CheckDishModifiers(dish);

                    // Data matrix results always count one unit and carry the scanned matrix so it
                    // travels with the order line.
                    return new GetDishResult
                    {
                        Amount = 1,
                        DataMatrix = dataMatrix,
                        FiscalData = ExternalDataMarkingOperationsService.GetFiscalData(product.Id, 1, null),
                        Dish = dish,
                        Products = GetProductsForDishResult(dish)
                    };
                }

                if (_barcodeValidationService.IsGtin(rawScannedValue))
                {
                    var gtin = rawScannedValue;
                    var product = _barcodeValidationService.TryGetProductByGtin(gtin) ??
                                  throw new JsonRpcException((int)BarcodeType.Undefined, $"Can't find product by gtin {gtin}", null);

                    PluginContext.Log.Info(
                        $"Found product by GTIN\n" +
                        $" - Name: {product?.Name}\n" +
                        $" - Number:{product?.Number}\n" +
                        $" - IsMarked:{product?.OuterEconomicActivityNomenclatureCode?.IsMarked}"
                    );

                    // A marked product found by plain GTIN is refused unless its nomenclature code
                    // allows skipping the mark scan; a product with no nomenclature code passes.
                    if (product.OuterEconomicActivityNomenclatureCode is { IsMarked: true, AllowSkipMarkScan: false })
                    {
                        throw new JsonRpcException((int)BarcodeType.DatamatrixNotScanned, $"It is necessary to scan the date matrix", null);
                    }

                    TryGetProductInfo(product.Id);
                    var dish = new MenuDish(product.Id, SSTMenu.ComboIdsByProductId.TryGetValue(product.Id, out var combos) ? combos : [], MenuLoader.LanviLorMenu, DishBehaviorExtensions.GetWeightDishBehaviorFlags());
                    if (!MenuLoader.WeightAndPieceDishes.Any(x => x.Item1.Equals(product.Id)))
                    {
                        MenuLoader.WeightAndPieceDishes.Add((product.Id, false));
                    }

                    CheckDishModifiers(dish);

                    return new GetDishResult
                    {
                        Amount = 1,
                        FiscalData = ExternalDataMarkingOperationsService.GetFiscalData(product.Id, 1, null),
                        Dish = dish,
                        Products = GetProductsForDishResult(dish)
                    };
                }

                if (_barcodeValidationService.IsBarcode(rawScannedValue, out int productBarcodeNumber))
                {
                    // if barcode is really product barcode, it needs to get barcode's number to get product from remote menu
                    string productNumber = rawScannedValue.Substring(2, 5);

                    decimal amount = 1;
                    var (productByLanviLorNum, productId, barcodeProduct) = TryGetProductInfo(rawScannedValue, productNumber);

                    PluginContext.Log.Info(
                        $"Found product by Barcode\n" +
                        $" - Name: {barcodeProduct?.Name}\n" +
                        $" - Number:{barcodeProduct?.Number}\n" +
                        $" - IsMarked:{barcodeProduct?.OuterEconomicActivityNomenclatureCode?.IsMarked}"
                    );

                    if (barcodeProduct != null)
                    {
                        // Unlike the GTIN branch, a marked product found by barcode is always
                        // refused, whatever AllowSkipMarkScan says.
                        if (barcodeProduct.OuterEconomicActivityNomenclatureCode is { IsMarked: true })
                        {
                            throw new JsonRpcException((int)BarcodeType.DatamatrixNotScanned, $"It is necessary to scan the date matrix.", null);
                        }
                    }

                    bool isWeight = false;
                    // The weight branch needs the number that IsBarcode reports to equal the
                    // configured weight prefix, and the product not to be explicitly non-scale; an
                    // unresolved product (null) still counts as weighed.
                    if (productBarcodeNumber == FenvoDexPlugin.GlobalSettings.Get<int>(s => s.BarcodePrefixForWeightGoods) && barcodeProduct?.UseBalanceForSell != false)
                    {
                        isWeight = true;
                        // Characters 7 to 11 hold grams, so 2100123005006 gives 00500, and 500 /
                        // 1000 = 0.5.
                        amount = decimal.Parse(rawScannedValue.Substring(7, 5)) / 1000;
                    }
                    else if (productBarcodeNumber == FenvoDexPlugin.GlobalSettings.Get<int>(s => s.BarcodePrefixForPieceGoods))
                    {
                        // For piece goods the same five characters are a count, so 00500 would
                        // mean 500 units.
                        amount = decimal.Parse(rawScannedValue.Substring(7, 5));
                    }

                    if (!MenuLoader.WeightAndPieceDishes.Any(x => x.Item1.Equals(productId)))
                    {
                        MenuLoader.WeightAndPieceDishes.Add((productId, isWeight));
                    }

                    var menuProductFull = new MenuProductFull(productId, null, MenuLoader.LanviLorMenu, productByLanviLorNum, true);
                    // Builds weight thresholds for the scale sizes and stores them per product.
                    // The last size gets the ceiling 1000000 so every weight falls into some size.
                    // Other sizes take a limit parsed from their name, for example "0,5 kg"
                    // becomes 0.5. Names that do not parse also get 1000000, with a warning.
                    if (menuProductFull.Scale?.Sizes != null && menuProductFull.Scale.Sizes!.Any())
                    {
                        var maxSizeId = menuProductFull.Scale.Sizes!.Last().Id;
                        var sizes = new List<(decimal weightMaxValue, Guid sizeId)>();
                        foreach (var size in menuProductFull.Scale.Sizes)
                        {
                            if (maxSizeId.Equals(size.Id))
                            {
                                sizes.Add((1000000, size.Id));
                                continue;
                            }

                            if (TryParseDecimalFromSize(size.Name, out var weightMaxValue))
                                sizes.Add((weightMaxValue, size.Id));
                            else
                            {
                                PluginContext.Log.Warn($"Cannot parse weightMaxValue from size name '{size.Name}', set max value for it equals '1000000'");
                                sizes.Add((1000000, size.Id));
                            }
                        }
                        // Replaced on every scan of the product, so it always reflects the current
                        // scale definition.
                        MenuLoader.WeightProductSizes[menuProductFull.Id] = sizes;
                    }

                    // Only weighed goods get the weight behaviour flags here, while the data
                    // matrix and GTIN branches always pass them.
                    var dish = new MenuDish(productId, SSTMenu.ComboIdsByProductId.TryGetValue(productId, out var combos) ? combos : [], MenuLoader.LanviLorMenu, isWeight ? DishBehaviorExtensions.GetWeightDishBehaviorFlags() : null);

                    CheckDishModifiers(dish);
                    var products = GetProductsForDishResult(dish);

                    return new GetDishResult
                    {
                        Amount = amount,
                        Dish = dish,
                        Products = products
                    };
                }

                // Reached only when none of the three format checks matched.
                throw new Exception("Can't parse any type from barcode!");
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                // Unexpected failures are reported under the BarcodeType.Undefined code rather
                // than -32603, so kiosk clients see one error family for every scan problem.
                throw new JsonRpcException((int)BarcodeType.Undefined, "Unexpected error while handle dish with barcode " + rawScannedValue + ". " + ex.Message, null);
            }
        }

        /// <summary>
        /// Rejects dishes the kiosk could not add without user choice. It fails when a group with a
        /// positive minimum has items but every item defaults to zero. It also fails when any
        /// single modifier has a positive minimum with a zero default. A group with no items passes
        /// the first check.
        /// </summary>
        private void CheckDishModifiers(MenuDish menuDish)
        {
            if (menuDish.GroupModifiers.FirstOrDefault(g => g.MinimumAmount > 0 && g.Items.Any() && g.Items.All(m => m.DefaultAmount == 0)) != null)
            {
                throw new JsonRpcException((int)BarcodeType.Undefined, $"Incorrect group modifier settings, it required, but default amount is 0", null);
            }

            if (menuDish.GroupModifiers.SelectMany(g => g.Items).FirstOrDefault(m => m.MinimumAmount > 0 && m.DefaultAmount == 0) != null)
            {
                throw new JsonRpcException((int)BarcodeType.Undefined, $"Incorrect group child modifier settings, it required, but default amount is 0", null);
            }
        }

        /// <summary>
        /// Checks only that the product exists in the LanviLor menus; with UseAllProducts on, a
        /// missing entry is allowed and returned as null.
        /// </summary>
        private (ProductLanviLor productByLanviLorNum, Guid productId) TryGetProductInfo(Guid productId)
        {
            var productLanviLorSku = _barcodeValidationService.TryGetLanviLorProductById(productId);
            if (productLanviLorSku == null && !FenvoDexPlugin.GlobalSettings.Get(s => s.UseAllProducts))
                throw new Exception($"Cannot get active product by id '{productId}' in LanviLor menus");

            return (productLanviLorSku, productId);
        }

        /// <summary>
        /// Resolves a store barcode to a product. It tries the full raw value as a barcode, then as
        /// a product number. With UseAllProducts on, it falls back to the extracted number, fails
        /// only if that also misses, and the LanviLor entry may stay null. Otherwise the LanviLor
        /// entry is required and supplies the id. The returned product may then still be null if
        /// its SKU matches no active product.
        /// </summary>
        private (ProductLanviLor productByLanviLorNum, Guid productId, IProduct barcodeProduct) TryGetProductInfo(string rawScannedValue, string productNumber)
        {
            ProductLanviLor productByLanviLorNum = null;
            Guid productId = Guid.Empty;
            var productByBarcode = _barcodeValidationService.TryGetActiveProductByBarcode(rawScannedValue);
            var barcodeProduct = productByBarcode ?? _barcodeValidationService.TryGetActiveProductByNumber(rawScannedValue);

            if (FenvoDexPlugin.GlobalSettings.Get(s => s.UseAllProducts))
            {
                barcodeProduct ??= _barcodeValidationService.TryGetActiveProductByNumber(productNumber) ?? throw new Exception($"Cannot get active product by num '{productNumber}' or barcode '{rawScannedValue}' in iiko products");
                productByLanviLorNum = _barcodeValidationService.TryGetLanviLorProductBySku(barcodeProduct.Number);
                productId = barcodeProduct.Id;
            }
            else
            {
                if (barcodeProduct != null)
                    productByLanviLorNum = _barcodeValidationService.TryGetLanviLorProductBySku(barcodeProduct.Number);
                else
                    productByLanviLorNum = _barcodeValidationService.TryGetLanviLorProductBySku(productNumber);

                if (productByLanviLorNum == null)
                    throw new Exception($"Cannot get active product by num '{productNumber}' or barcode '{rawScannedValue}' in LanviLor menus");

                PluginContext.Log.Info(JsonConvert.SerializeObject(productByLanviLorNum));
                // The LanviLor entry's Id is nullable and is unwrapped without a check, so an
                // entry with no id throws here and surfaces as the generic scan error.
                productId = productByLanviLorNum.Id.Value;
                barcodeProduct ??= _barcodeValidationService.TryGetActiveProductByNumber(productByLanviLorNum.Sku);
            }

            return (productByLanviLorNum, productId, barcodeProduct);
        }

        /// <summary>
        /// The list always starts with the dish's own product, followed by one entry per modifier
        /// item across all groups, in group order. A missing LanviLor record only logs a warning,
        /// and the product is built with a null SKU record.
        /// </summary>
        private List<object> GetProductsForDishResult(MenuDish menuDish)
        {
            var productByLanviLorSku = _barcodeValidationService.TryGetLanviLorProductById(menuDish.Id);
            if (productByLanviLorSku == null)
                PluginContext.Log.Warn($"Product with SKU not found by id {menuDish.Id} in LanviLor");

            var list = new List<object>();
            var product = new MenuProductFull(menuDish.Id, null, MenuLoader.LanviLorMenu, productByLanviLorSku, true);
            list.Add(product);
            list.AddRange(menuDish.GroupModifiers.SelectMany(g => g.Items).Select(m => new MenuProductFull(m.ProductId, null, MenuLoader.LanviLorMenu, _barcodeValidationService.TryGetLanviLorProductById(m.ProductId), true)));
            return list;
        }

        /// <summary>
        /// Handles names like "0,5 kg": the comma becomes a dot, then the first space-separated
        /// token that parses is used, giving 0.5. If no token parses, the final parse fails and
        /// false is returned.
        /// </summary>
        public static bool TryParseDecimalFromSize(string input, out decimal result)
        {
            if (input.Contains(","))
            {
                input = input.Replace(',', '.');
            }
            if (input.Contains(' '))
            {
                input = (input.Split(' ')?.FirstOrDefault(x => TryParseDecimal(x, out _)) ?? string.Empty);
            }
            return TryParseDecimal(input, out result);
        }

        /// <summary>
        /// Parsing uses the invariant culture with NumberStyles.Any, so the comma-to-dot swap lets
        /// decimal commas be read as decimals instead of thousands separators.
        /// </summary>
        public static bool TryParseDecimal(string input, out decimal result)
        {
            if (input.Contains(","))
            {
                input = input.Replace(',', '.');
            }
            return decimal.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        [JsonRpcMethod]
        public IEnumerable<IPaymentType> GetPaymentTypes()
        {
            try
            {
                var kioskId = (Guid)JsonRpcContext.Current().Value;
                var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(kioskId);
                if (terminalId == null)
                {
                    throw new JsonRpcException(
                        -32604,
                        "Unauthorized",
                        "Authorize first!"
                    );
                }
                // Disabled payment types are filtered out, and the filter is deferred until the
                // result is enumerated.
                return PluginContext.Operations.GetPaymentTypes().Where(t => t.IsEnabled);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod]
        public SSTMenu GetDirectory()
        {
            try
            {
                var kioskId = (Guid)JsonRpcContext.Current().Value;
                var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(kioskId);
                if (terminalId == null)
                {
                    throw new JsonRpcException(
                        -32604,
                        "Unauthorized",
                        "Authorize first!"
                    );
                }

                // Returns the menu already cached by MenuLoader, not a fresh build; if nothing is
                // cached, the count log throws and the client gets the -32603 error.
                var menu = MenuLoader.CachedMenu;
                PluginContext.Log.Info($"Menu returned: dishes- {menu.Products.Count}, groups-{menu.Groups.Count}");
                return menu;
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod]
        public object GetImageById(Guid imageId)
        {
            try
            {
                var kioskId = (Guid)JsonRpcContext.Current().Value;
                var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(kioskId);
                if (terminalId == null)
                {
                    throw new JsonRpcException(
                        -32604,
                        "Unauthorized",
                        "Authorize first!"
                    );
                }

                var base64 = _mediaContentRepositoryService.GetMediaById(imageId, false);
                // A missing or blank image is not thrown: the error -27000 is attached to the call
                // context and null is returned, so the catch blocks and error log are bypassed.
                if (string.IsNullOrWhiteSpace(base64))
                {
                    JsonRpcContext.SetException(new JsonRpcException(-27000, "No image found", null));
                    return null;
                }

                // The anonymous object serializes to the fields base64Image and imageId, echoing
                // the requested id back with the data.
                return new { base64Image = base64, imageId };
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }
    }
}

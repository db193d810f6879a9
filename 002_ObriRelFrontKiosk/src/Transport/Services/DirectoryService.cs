/*
 * Serves the kiosk's menu data over JSON-RPC: active products, product groups, enabled payment
 * types, the cached menu, converted images, and dish lookup by a 13-character scale barcode. Each
 * RPC method first looks up the caller's terminal through WebSocketServer, using the Guid held in
 * the current JsonRpcContext, and rejects unknown callers with code -32604. Most methods log other
 * exceptions and rethrow them as -32603, while barcode lookup turns any failure into code 1302.
 * The static GetDishByBarcode also writes to MenuLoader's shared WeightAndPieceDishes list and
 * WeightProductSizes dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// Сервис предоставляющий доступ к меню ресторана.
    /// </summary>
    internal class DirectoryService : JsonRpcService, IDirectoryService
    {
        /// <summary>
        /// Возвращает перечень активных продуктов.
        /// </summary>
        [JsonRpcMethod]
        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            try
            {
                // The context value is unboxed to Guid, so a missing or non-Guid value throws
                // here; the general catch then reports it as -32603 rather than as unauthorised.
                var terminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (terminalId == null)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                // The plugin's product list is passed to the caller as returned, with no further
                // filtering.
                return PluginContext.Operations.GetActiveProducts();
            }
            catch (JsonRpcException)
            {
                // Rethrowing keeps the -32604 error intact; without this catch, the next catch
                // would log it and rewrap it as -32603.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }

        /// <summary>
        /// Возвращает перечень активных групп продуктов.
        /// </summary>
        [JsonRpcMethod]
        public IReadOnlyList<IProductGroup> GetProductGroups()
        {
            try
            {
                var terminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (terminalId == null)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                return PluginContext.Operations.GetProductGroups();
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }

        [JsonRpcMethod("getDish")]
        public GetDishResult GetDish(string barcode)
        {
            // There is no try block here, so the authorization error reaches the caller directly,
            // and GetDishByBarcode already converts its own failures to code 1302.
            var terminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
            if (terminalId == null)
            {
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }

            return GetDishByBarcode(barcode);
        }

        /// <summary>
        /// Barcode layout is prefix in characters 0-1, product number in 2-6, and amount in 7-11;
        /// character 12 is not read. For example, "2200123012345" gives prefix 22, number "00123"
        /// and amount "01234". If 22 is the weight prefix, that amount becomes 1.234.
        /// </summary>
        public static GetDishResult GetDishByBarcode(string barcode)
        {
            try
            {
                var barcodePrefixe = 0;
                // The length check guards every Substring call below. A null barcode throws here
                // and ends as error 1302.
                if (barcode.Length == 13 && int.TryParse(barcode.Substring(0, 2), out barcodePrefixe))
                {
                    if (barcodePrefixe != Properties.Settings.Default.BarcodePrefixeForWeightGoods &&
                        barcodePrefixe != Properties.Settings.Default.BarcodePrefixeForPieceGoods)
                    {
                        throw new Exception($"Incorrect prefix '{barcodePrefixe}'");
                    }

                    var productNumber = barcode.Substring(2, 5);
                    decimal measureUnit = default;
                    var productId = Guid.Empty;

                    // Product according to settings
                    ProductLanviLor productFromSettingsAdditionalMenu = null;
                    if (Properties.Settings.Default.UseAllProducts)
                    {
                        // With UseAllProducts set, the match is on the iiko product Number against
                        // the five-character product number, and productFromSettingsAdditionalMenu
                        // stays null.
                        var foundProduct = PluginContext.Operations.GetAllProducts()?.FirstOrDefault(x =>
                            x.Number == productNumber);

                        if (foundProduct == null)
                        {
                            throw new Exception(
                                $"Cannot get active product by num '{productNumber}' in iiko products");
                        }
                        
                        var iikoProduct = foundProduct;
                        productId = iikoProduct.Id;
                    }
                    else
                    {
                        //additional menu
                        productFromSettingsAdditionalMenu = MenuLoader.LanviLorAdditionalMenu?
                                .Products?.FirstOrDefault(x => x.Sku == productNumber && x.Id.HasValue) ??
                            MenuLoader.LanviLorMenu.Products?.FirstOrDefault(x =>
                                x.Sku == productNumber && x.Id.HasValue);

                        // The additional menu is searched first, and the main LanviLor menu only
                        // when that search yields null. Entries without an Id are skipped, so
                        // Id.Value below cannot throw.
                        if (productFromSettingsAdditionalMenu == null)
                        {
                            throw new Exception(
                                $"Cannot get active product by num '{productNumber}' in LanviLor additional menu");
                        }

                        productId = productFromSettingsAdditionalMenu.Id.Value;
                    }


                    // The main LanviLor menu is used as the target in both branches, whichever
                    // list supplied the product.
                    var targetMenu = MenuLoader.LanviLorMenu;

                    var isWeight = false;
                    if (barcodePrefixe == Properties.Settings.Default.BarcodePrefixeForWeightGoods)
                    {
                        isWeight = true;
                        // The weight amount is divided by 1000, so "01234" becomes 1.234, while a
                        // piece barcode keeps 1234. Non-digit characters make decimal.Parse throw,
                        // which ends as error 1302.
                        measureUnit = decimal.Parse(barcode.Substring(7, 5)) / 1000;
                    }
                    else
                    {
                        measureUnit = decimal.Parse(barcode.Substring(7, 5));
                    }

                    // A product is recorded only the first time it is scanned, so its
                    // weight-or-piece flag stays as first seen even if it is later scanned with
                    // the other prefix.
                    if (!MenuLoader.WeightAndPieceDishes.Any(x => x.Item1.Equals(productId)))
                    {
                        MenuLoader.WeightAndPieceDishes.Add((productId, isWeight));
                    }

                    var product = new MenuProductFull(productId, null, null, targetMenu,
                        productFromSettingsAdditionalMenu);

                    //диапазоны
                    if (product.Scale?.Sizes != null && product.Scale.Sizes.Any())
                    {
                        // The last size always gets the 1000000 upper bound without parsing its
                        // name; the others take their bound from the number in their name. For
                        // example, sizes "0,5 kg", "1,5 kg", "whole" give bounds 0.5, 1.5 and
                        // 1000000.
                        var lastId = product.Scale.Sizes.Last().Id; //весь квадрат
                        var weightValuePairs = new List<(decimal, Guid)>();

                        foreach (var v in product.Scale.Sizes)
                        {
                            if (lastId.Equals(v.Id))
                                weightValuePairs.Add((1000000M, v.Id));
                            else
                            {
                                if (TryParseDecimalFromSize(v.Name, out var weightAmount))
                                {
                                    weightValuePairs.Add((weightAmount, v.Id));
                                }
                                else
                                {
                                    PluginContext.Log.Warn(
                                        $"Cannot parse weightMaxValue from size name '{v.Name}', set max value for it equals '1000000'");
                                    weightValuePairs.Add((1000000M, v.Id));
                                }
                            }
                        }

                        // Removing first lets Add succeed on a repeat scan, so each scan rebuilds
                        // the product's ranges instead of throwing on a duplicate key.
                        if (MenuLoader.WeightProductSizes.ContainsKey(product.Id))
                        {
                            MenuLoader.WeightProductSizes.Remove(product.Id);
                        }

                        MenuLoader.WeightProductSizes.Add(product.Id, weightValuePairs);
                    }

                    // The amount comes from the barcode, not from the caller, and the dish is
                    // marked read-only.
                    var dish = new DishResult()
                    {
                        Amount = measureUnit,
                        Readonly = true,
                    };

                    return new GetDishResult()
                    {
                        Dish = dish,
                        Product = product,
                    };
                }

                // This is reached when the length is not 13 or the first two characters do not
                // parse as an int.
                throw new Exception("Barcode length != 13 or prefix is not int");
            }
            catch (Exception e)
            {
                // Any failure is wrapped under code 1302: a bad prefix, a missing product, a parse
                // error or a null menu. The inner message is appended directly after "found." with
                // no separator.
                throw new JsonRpcException(1302, $"Dish with barcode {barcode} not found." + e.Message, null);
            }
        }

        /// <summary>
        /// Takes the first space-separated token that parses as a number. For example, "up to 1,5
        /// kg" becomes "up to 1.5 kg" and yields 1.5. If no token parses, the input becomes empty
        /// and the result is false.
        /// </summary>
        public static bool TryParseDecimalFromSize(string input, out decimal result)
        {
            // NumberStyles.Any includes AllowThousands, so the invariant culture would read "1,5"
            // as 15. Swapping the comma for a dot makes it 1.5.
            if (input.Contains(","))
                input = input.Replace(',', '.');

            if (input.Contains(' '))
            {
                var splited = input.Split(' ');
                input = splited?.FirstOrDefault(x => TryParseDecimal(x, out _)) ?? string.Empty;
            }

            return TryParseDecimal(input, out result);
        }

        /// <summary>
        /// Applies the same comma-to-dot rule so a lone token parses as a decimal fraction. A null
        /// input throws at Contains.
        /// </summary>
        public static bool TryParseDecimal(string input, out decimal result)
        {
            if (input.Contains(","))
                input = input.Replace(',', '.');

            return decimal.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        [JsonRpcMethod]
        public IEnumerable<IPaymentType> GetPaymentTypes()
        {
            try
            {
                var terminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (terminalId == null)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                // Only enabled payment types are returned. Where is deferred, so the filter runs
                // when the result is enumerated, after this method has returned.
                return PluginContext.Operations.GetPaymentTypes().Where(t => t.IsEnabled);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }

        /// <summary>
        /// Получение актуального меню.
        /// </summary>
        [JsonRpcMethod]
        public SSTMenu GetDirectory()
        {
            try
            {
                var terminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (terminalId == null)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                // The cached menu is returned as is. If it is null, the count logging throws and
                // the caller gets -32603.
                var menu = MenuLoader.CachedMenu;
                PluginContext.Log.Info($"Menu returned: dishes- {menu.Products.Count}, groups-{menu.Groups.Count}");
                return menu;
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }

        [JsonRpcMethod]
        public object GetImageById(Guid imageId)
        {
            try
            {
                var terminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (terminalId == null)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                // ImagesService supplies the image already converted to a string. A null, empty or
                // whitespace result counts as no image.
                var image = ImagesService.GetConvertedImageById(imageId);

                if (string.IsNullOrWhiteSpace(image))
                {
                    // A missing image is reported by setting error -27000 on the context and
                    // returning null, so it is not logged or sent through the catch blocks.
                    JsonRpcContext.SetException(new JsonRpcException(-27000, "No image found", null));
                    return null;
                }

                // The caller receives an anonymous object whose property names, Image and imageId,
                // are given exactly as written here.
                return new {Image = image, imageId = imageId};
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }
    }
}

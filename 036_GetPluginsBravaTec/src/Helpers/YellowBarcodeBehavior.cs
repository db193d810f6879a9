/*
 * Handles a scanned barcode by adding one matching product to the order, returning true when an
 * item was added and false otherwise. A barcode matching the configured prefix pattern carries a
 * SKU and two prices. That item is added at the second price, and its id and negated price are
 * recorded as JSON in the order's external data under ExternalDataYellowBarcode. Any other barcode
 * is used whole as the SKU and added without a set price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Get.Plugins.BravaTec.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Get.Plugins.BravaTec.Helpers
{
    public static class YellowBarcodeBehavior
    {
        public const string ExternalDataYellowBarcode = "YellowBarcodeItems";

        public static bool BarcodeScannedHandler((string barcodeStr, IOrder order, IOperationService operationService, IViewManager viewManager) arg)
        {
            try
            {
                PluginContext.Log.Info("Starting to try added product from barcode scanned...");
                // The pattern is anchored only at the start, so trailing text still matches, and
                // each number may be empty.
                if (new Regex($"^{Settings.Default.YellowBarcodePrefix}" + @"\d*X\d*X\d*").IsMatch(arg.barcodeStr))
                {
                    PluginContext.Log.Info($"Barcode parse successfully with result {arg.barcodeStr}!");
                    // Drops the first character, splits on X and skips the part before the first
                    // X, leaving the SKU, common price and set price. For example, segments 123,
                    // 2599 and 1999 give SKU 123 and prices 25.99 and 19.99.
                    var barcodeParameters = arg.barcodeStr.Remove(0, 1).Split('X').Skip(1).ToArray();
                    var productBarcode = barcodeParameters[0];
                    // The divisor is 100 when two decimal places are configured and 1000 for any
                    // other setting. An empty or non-numeric segment makes Convert.ToDecimal
                    // throw, and the catch turns that into false.
                    var k = (Settings.Default.NumberOfDecimalPlaces == 2) ? 100 : 1000;
                    var commonPrice = Convert.ToDecimal(barcodeParameters[1]) / k;

                    // A set price longer than six digits is rejected before any item is added.
                    if (barcodeParameters[2].Length > 6)
                    {
                        arg.viewManager.ShowErrorPopup("Incorrect barcode, please try scanning again", "OK");
                        return false;
                    }

                    var predefinedPrice = Convert.ToDecimal(barcodeParameters[2]) / k;
                    PluginContext.Log.Info($"Get info from parsed barcode:\nProduct barcode: {productBarcode}\nCommon price: {commonPrice}\nPredefined price: {predefinedPrice}");
                    var product = GetProductBySku(productBarcode);

                    if (product == null)
                    {
                        arg.viewManager.ShowErrorPopup($"Item with Sku {productBarcode} not found!", null);
                        return false;
                    }

                    var yellowBarcodeData = PluginContext.Operations.TryGetOrderExternalDataByKey(arg.order, ExternalDataYellowBarcode);
                    // Existing entries are kept and extended, so the stored map covers every
                    // prefixed item scanned into this order.
                    var yellowBarcodeDictionary = string.IsNullOrEmpty(yellowBarcodeData) ? new Dictionary<Guid, decimal>() : JsonConvert.DeserializeObject<Dictionary<Guid, decimal>>(yellowBarcodeData);
                    var itemForRemove = arg.operationService.AddOrderProductItem(
                        1.0m,
                        product,
                        arg.order,
                        arg.order.Guests.FirstOrDefault(),
                        null,
                        BravaTecHandler.Credentials,
                        OrderItemCourse.Unknown,
                        predefinedPrice);

                    // Each new item id is stored with its price negated, so 19.99 is kept as
                    // -19.99.
                    yellowBarcodeDictionary.Add(itemForRemove.Id, itemForRemove.Price * -1.0m);
                    // The order is fetched again so that the external data is written against its
                    // state after the item was added.
                    arg.order = PluginContext.Operations.GetOrderById(arg.order.Id);
                    arg.operationService.AddOrderExternalData(ExternalDataYellowBarcode, new ExternalDataItem(JsonConvert.SerializeObject(yellowBarcodeDictionary), false), arg.order, BravaTecHandler.Credentials);
                    PluginContext.Log.Info($"Product item {itemForRemove.Product.Name} successfully added to order {arg.order.Number}!");
                    PluginContext.Operations.AddNotificationMessage($"Product item {itemForRemove.Product.Name} successfully added to order {arg.order.Number}!", "Marks & Spencer", TimeSpan.FromSeconds(Settings.Default.PopUpClosingTimeout));
                    return true;
                }

                var productBarcodeStr = arg.barcodeStr;
                PluginContext.Log.Info($"Barcode parse successfully with result {productBarcodeStr}!");
                var productByBarcode = GetProductBySku(productBarcodeStr);

                if (productByBarcode == null)
                {
                    arg.viewManager.ShowErrorPopup($"Item with Sku {productBarcodeStr} not found!", null);
                    return false;
                }

                // A null price adds the item without a set price, and nothing is recorded in
                // external data for it.
                var itemForListRemove = arg.operationService.AddOrderProductItem(
                    1.0m,
                    productByBarcode,
                    arg.order,
                    arg.order.Guests.FirstOrDefault(),
                    null,
                    BravaTecHandler.Credentials,
                    OrderItemCourse.Unknown,
                    null);

                PluginContext.Log.Info($"Product item {itemForListRemove.Product.Name} successfully added to order {arg.order.Number}!");
                PluginContext.Operations.AddNotificationMessage($"Product item {itemForListRemove.Product.Name} successfully added to order {arg.order.Number}!", "Marks & Spencer", TimeSpan.FromSeconds(Settings.Default.PopUpClosingTimeout));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the method then falls through to return false.
                PluginContext.Log.Error($"Error in subscribe barcode scanned:\n{ex}");
            }

            return false;
        }

        /// <summary>
        /// Returns the first active product whose Number equals the text exactly, or null when none
        /// matches.
        /// </summary>
        private static IProduct GetProductBySku(string productSku)
        {
            return PluginContext.Operations.GetActiveProducts().FirstOrDefault(p => p.Number == productSku);
        }
    }
}

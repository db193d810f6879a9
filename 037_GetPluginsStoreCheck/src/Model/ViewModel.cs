/*
 * Builds the inventory form from the product GUIDs stored in settings, then sends the counted
 * quantities to the server as a processed document and reports the outcome to the operator and the
 * log. The Data list is the shared state: FillInventoryForm replaces it, and SendInventoryHandler
 * reads it through MapItems, so the form must be filled before sending. Any exception during
 * sending is caught and turned into an error message instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Get.Plugins.StoreCheck.Dto;
using Get.Plugins.StoreCheck.Properties;

using Resto.Front.Api;

namespace Get.Plugins.StoreCheck.Model
{
    public class ViewModel
    {
        /// <summary>
        /// Replaced on each FillInventoryForm call; MapItems reads it when sending.
        /// </summary>
        public IList<InventoryItem> Data { get; set; }

        public void FillInventoryForm()
        {
            Data = new ObservableCollection<InventoryItem>();

            foreach (var i in Settings.Default.ViewProducts)
            {
                // Entries that are not valid GUIDs are logged and skipped rather than stopping the
                // fill.
                if (Guid.TryParse(i, out Guid r))
                {
                    var product = PluginContext.Operations.GetProductById(r);
                    
                    // IDs with no matching product are dropped without logging, and ProductId
                    // keeps the original settings string.
                    if (product != null)
                        Data.Add(new InventoryItem()
                        {
                            ProductName = product.Name,
                            ProductId = i
                        });
                }
                else
                    PluginContext.Log.Error("Can't parse id " + i + " to guid from config file!");
            }
        }

        public void SendInventoryHandler()
        {
            try
            {
                var storeId = Settings.Default.IikoStoreId;
                var items = MapItems();
                var inventory = new Document
                {
                    DateIncoming = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    Status = "PROCESSED",
                    StoreId = storeId.ToString(),
                    Items = new Items
                    {
                        Item = items
                    }
                };

                var response = ApiClient.Instance.SendInventory(inventory);

                // Success needs both a valid response and a non-empty document number; anything
                // else is reported as a failure.
                if (response.Valid && !string.IsNullOrEmpty(response.DocumentNumber))
                {
                    PluginContext.Operations.AddNotificationMessage("Inventory " + response.DocumentNumber + " was successfully upload on server!",
                        "StoreCheckPlugin");

                    PluginContext.Log.Info("Inventory " + response.DocumentNumber + " was successfully upload on server!");
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("Can't send inventory, for more details look plugin log!",
                        "StoreCheckPlugin");

                    PluginContext.Log.Error("Can't send inventory, for more details look api request/response!");
                }
            }
            catch(Exception ex)
            {
                // Exceptions, including from mapping or the API client, are logged and reported
                // to the operator as a failure.
                PluginContext.Log.Error("Got exception in SendInventoryHandler", ex);

                PluginContext.Operations.AddErrorMessage("Can't send inventory, for more details look plugin log!",
                    "StoreCheckPlugin");
            }
        }

        /// <summary>
        /// A missing ActualQuantity makes the cast throw, and that exception reaches the catch in
        /// SendInventoryHandler.
        /// </summary>
        private List<Item> MapItems() => Data.Select(item => new Item
        {
            ProductId = item.ProductId,
            AmountContainer = (double)item?.ActualQuantity
        })
        .ToList();        
    }
}

/*
 * Watches product remaining amounts and pushes stop-list updates to the Sydafen API. A single
 * StopListObserver keeps a snapshot of the amounts from GetProductsRemainingAmounts. Each
 * ProductsRemainingAmountsChanged notification fetches the new amounts, diffs them against the
 * snapshot by product and replaces the snapshot. When the resulting StopList is not empty, it is
 * sent through SydafenPlugin.ApiClient.SendRemainingProducts. SendStopListWhenPluginStarted sends
 * the whole snapshot once, and Dispose ends the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Sydafen.Models.Observers
{
    class StopListObserver : IDisposable
    {
        private static StopListObserver _instance;
        private readonly IDisposable _subscription;

        /// <summary>
        /// Returns the one shared instance, creating it and its subscription on the first call.
        /// </summary>
        public static StopListObserver Initialize()
        {
            return _instance ?? (_instance = new StopListObserver());
        }

        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> RemainingsComparer =
            new ProductsComparer();

        /// <summary>
        /// Compares pairs by product key only, ignoring the amount, so Except and Intersect below
        /// split products into added, kept and removed no matter how their amounts moved.
        /// </summary>
        private sealed class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>>
        {
            public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
            {
                return Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
            {
                return obj.Key.GetHashCode();
            }
        }

        /// <summary>
        /// Snapshot of the previous amounts; it is filled when the instance is created and replaced
        /// on each notification.
        /// </summary>
        private Dictionary<IProduct, decimal> _productRemainingAmount = PluginContext.Operations.GetProductsRemainingAmounts();

        private StopListObserver()
        {
            // Added products are present now but absent from the snapshot, and deleted ones the
            // reverse. Changed products are in both with a different amount: Intersect yields the
            // current pair, so x.Value is the new amount and the indexer gives the old one.
            // ToArray evaluates all three before the snapshot is replaced.
            _subscription = PluginContext.Notifications.ProductsRemainingAmountsChanged
               .Select(_ => PluginContext.Operations.GetProductsRemainingAmounts())
               .Select(currentAmounts => new
               {
                   AddedProducts = currentAmounts.Except(_productRemainingAmount, RemainingsComparer).ToArray(),
                   ChangedProducts = currentAmounts.Intersect(_productRemainingAmount, RemainingsComparer).Where(x => x.Value - _productRemainingAmount[x.Key] != 0).Select(x => x.Key).ToArray(),
                   DeletedProducts = _productRemainingAmount.Except(currentAmounts, RemainingsComparer).ToArray(),
                   RemainingAmounts = currentAmounts
               })
               .Do(changes =>
               {
                   // Replaced before the next Select, so the indexer lookups there return the new
                   // amounts, not the previous ones.
                   _productRemainingAmount = changes.RemainingAmounts;
               }
               )
               .Select(changes =>
               {
                   var remainingProductList = new StopList();

                   if (changes.AddedProducts.Length > 0)
                   {
                       // New products are sent only when their amount is at most 1: 0 is sent as
                       // not allowed, 1 as allowed, and 5 is not sent at all.
                       var addedProducts = changes.AddedProducts.Where(p => p.Value <= 1);
                       foreach (var added in addedProducts)
                       {
                           remainingProductList.ProductsStopList.Add(new StopListProduct()
                           {
                               AllowedForSale = added.Value > 0,
                               ProductId = added.Key.Id,
                               Amount = added.Value
                           });
                       }
                   }
                   if (changes.ChangedProducts.Length > 0)
                   {
                       // For changed products the new amount decides: at most 1 bans the product
                       // and above 1 allows it, so a drop from 3 to 1 bans it and a rise from 1 to
                       // 2 restores it.
                       var toBan = changes.ChangedProducts.Where(p => _productRemainingAmount[p] <= 1);
                       foreach (var product in toBan)
                       {
                           remainingProductList.ProductsStopList.Add(new StopListProduct()
                           {
                               AllowedForSale = false,
                               ProductId = product.Id,
                               Amount = _productRemainingAmount[product]
                           });
                       }

                       var toRestore = changes.ChangedProducts.Where(p => _productRemainingAmount[p] > 1);
                       foreach (var product in toRestore)
                       {
                           remainingProductList.ProductsStopList.Add(new StopListProduct()
                           {
                               AllowedForSale = true,
                               ProductId = product.Id,
                               Amount = _productRemainingAmount[product]
                           });
                       }
                   }
                   if (changes.DeletedProducts.Length > 0)
                   {
                       // Products that vanished from the remaining amounts are sent as allowed,
                       // with their last known amount.
                       foreach (var d in changes.DeletedProducts)
                       {
                           remainingProductList.ProductsStopList.Add(new StopListProduct()
                           {
                               AllowedForSale = true,
                               ProductId = d.Key.Id,
                               Amount = d.Value
                           });
                       }
                   }
                   return remainingProductList;
               })
               .Where(remainingProductList => remainingProductList.ProductsStopList.Any())
               .Subscribe(SydafenPlugin.ApiClient.SendRemainingProducts);

        }

        /// <summary>
        /// Sends every product in the snapshot, allowed when its amount is above 0; nothing is sent
        /// when the snapshot is empty.
        /// </summary>
        public void SendStopListWhenPluginStarted()
        {
            if (_productRemainingAmount.Count > 0)
            {
                var stopList = new StopList();
                foreach (var product in _productRemainingAmount)
                {
                    stopList.ProductsStopList.Add(new StopListProduct()
                    {
                        AllowedForSale = product.Value > 0,
                        ProductId = product.Key.Id,
                        Amount = product.Value
                    });
                }
                SydafenPlugin.ApiClient.SendRemainingProducts(stopList);
            }
        }

        /// <summary>
        /// Ends the notification subscription, after which no more updates are sent.
        /// </summary>
        public void Dispose()
        {
            _subscription?.Dispose();
        }
    }
}

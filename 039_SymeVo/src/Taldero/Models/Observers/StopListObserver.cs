/*
 * Keeps a snapshot of product remaining amounts and pushes stop-list changes to the Food-x API
 * through TalderoPlugin.ApiClient.SendRemainingProducts. A single instance is created by
 * Initialize, and its constructor subscribes to remaining-amount notifications. Each notification
 * re-reads all amounts, diffs them against the snapshot by product, replaces the snapshot and
 * sends a StopList when any entry qualifies. SendStopListWhenPluginStarted sends the whole startup
 * snapshot once, and Dispose ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using SymeVo.Taldero.Models.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using IEntity = Resto.Front.Api.Data.Common.IEntity;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models.Observers
{
    internal class StopListObserver : IDisposable
    {
        private static StopListObserver _instance;

        /// <summary>
        /// Taken when the instance is built and replaced by the pipeline on every notification, so
        /// each diff is against the amounts from the previous notification.
        /// </summary>
        private Dictionary<IProduct, decimal> _productRemainingAmount =
            PluginContext.Operations.GetProductsRemainingAmounts();

        private readonly IDisposable _subscription;

        /// <summary>
        /// Compares entries by product only, so Except and Intersect below pair up products
        /// regardless of amount.
        /// </summary>
        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> RemainingsComparer =
            new ProductsComparer();

        private StopListObserver()
        {
            // Added, changed and deleted are built with ToArray while the field still holds the
            // old snapshot. The Do step then swaps in the new amounts, so in the following Select
            // _productRemainingAmount[...] returns the current amount.
            _subscription = PluginContext.Notifications.ProductsRemainingAmountsChanged
                .Select(_ => PluginContext.Operations.GetProductsRemainingAmounts())
                .Select(currentAmounts => new
                {
                    AddedProducts = currentAmounts.Except(_productRemainingAmount, RemainingsComparer).ToArray(),
                    ChangedProducts = currentAmounts.Intersect(_productRemainingAmount, RemainingsComparer)
                        .Where(x => x.Value - _productRemainingAmount[x.Key] != 0).Select(x => x.Key).ToArray(),
                    DeletedProducts = _productRemainingAmount.Except(currentAmounts, RemainingsComparer).ToArray(),
                    RemainingAmounts = currentAmounts
                })
                .Do(changes => _productRemainingAmount = changes.RemainingAmounts)
                .Select(changes =>
                {
                    var remainingProductList = new StopList();
                    if (changes.AddedProducts.Length > 0)
                    {
                        // A new product is reported only at an amount of 1 or less, and is blocked
                        // only at 0 or below: 0.5 is sent as allowed, 0 as not allowed.
                        foreach (var product in changes.AddedProducts.Where(p => p.Value <= 1))
                        {
                            remainingProductList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = product.Value > 0,
                                ProductId = product.Key.Id,
                                Amount = product.Value
                            });
                        }
                    }

                    if (changes.ChangedProducts.Length > 0)
                    {
                        // Changed products at 1 or less are sent as not allowed and those above 1
                        // as allowed, so a drop from 3 to 1 blocks the product and a rise from 1
                        // to 2 releases it.
                        foreach (var product in changes.ChangedProducts.Where(p => _productRemainingAmount[p] <= 1))
                        {
                            remainingProductList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = false,
                                ProductId = product.Id,
                                Amount = _productRemainingAmount[product]
                            });
                        }

                        foreach (var product in changes.ChangedProducts.Where(p => _productRemainingAmount[p] > 1))
                        {
                            remainingProductList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = true,
                                ProductId = product.Id,
                                Amount = _productRemainingAmount[product]
                            });
                        }
                    }

                    if (changes.DeletedProducts.Length > 0)
                    {
                        // Products missing from the current amounts are released and sent with the
                        // last amount they had in the old snapshot.
                        foreach (var product in changes.DeletedProducts)
                        {
                            remainingProductList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = true,
                                ProductId = product.Key.Id,
                                Amount = product.Value
                            });
                        }
                    }

                    return remainingProductList;
                })
                .Where(remainingProductList => remainingProductList.ProductsStopList.Any())
                .Subscribe(TalderoPlugin.ApiClient.SendRemainingProducts);
        }

        /// <summary>
        /// Returns the same instance on every call; the subscription starts only when the first
        /// call builds it.
        /// </summary>
        public static StopListObserver Initialize()
        {
            return _instance ?? (_instance = new StopListObserver());
        }

        public void SendStopListWhenPluginStarted()
        {
            // Sends nothing when the snapshot is empty. Otherwise every product goes out, with
            // AllowedForSale set only when its amount is above 0.
            if (_productRemainingAmount.Count <= 0) return;

            var remainingProductList = new StopList();
            foreach (var product in _productRemainingAmount)
            {
                remainingProductList.ProductsStopList.Add(new StopListProduct
                {
                    AllowedForSale = product.Value > 0,
                    ProductId = product.Key.Id,
                    Amount = product.Value
                });
            }

            TalderoPlugin.ApiClient.SendRemainingProducts(remainingProductList);
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }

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
    }
}

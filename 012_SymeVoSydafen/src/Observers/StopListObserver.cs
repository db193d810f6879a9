/*
 * Keeps Sydafen's stop list in step with the terminal's remaining product amounts. A single
 * instance holds the last known amount per product. Each ProductsRemainingAmountsChanged
 * notification reloads all amounts, compares them with that snapshot, stores the new snapshot,
 * builds a stop list of added, changed and removed products, and sends it through the API client
 * when it is not empty. SendStopListWhenPluginStarted instead sends every product in the snapshot
 * at once, and Dispose ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using SymeVo.Sydafen.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using StopListProduct = SymeVo.Sydafen.DTOs.StopListProduct;

namespace SymeVo.Sydafen.Observers
{
    internal class StopListObserver : IDisposable
    {
        private static StopListObserver _instance;
        private readonly IDisposable _subscription;
        /// <summary>
        /// Products are matched by key only, so Except finds products present in just one snapshot
        /// and Intersect finds those present in both, whatever their amounts.
        /// </summary>
        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> RemainingsComparer = new ProductsComparer();

        /// <summary>
        /// The first call creates the instance and starts the subscription; later calls return the
        /// same instance.
        /// </summary>
        public static StopListObserver Initialize()
        {
            return _instance ?? (_instance = new StopListObserver());
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the baseline snapshot exists
        /// before the subscription compares anything against it.
        /// </summary>
        private Dictionary<IProduct, decimal> _productRemainingAmount = PluginContext.Operations.GetProductsRemainingAmounts();

        private StopListObserver()
        {
            _subscription = PluginContext.Notifications.ProductsRemainingAmountsChanged.Select(_ => PluginContext.Operations.GetProductsRemainingAmounts())
                .Select(currentAmounts =>
                {
                    var addedProducts = currentAmounts.Except(_productRemainingAmount, RemainingsComparer).ToArray();
                    var deletedProducts = _productRemainingAmount.Except(currentAmounts, RemainingsComparer).ToArray();
                    // Among products present in both snapshots, only those whose amount differs
                    // are kept: 3 before and 1 now counts as a change, while 2 before and 2 now
                    // does not.
                    var changedProducts = currentAmounts.Intersect(_productRemainingAmount, RemainingsComparer).Where(x => x.Value - _productRemainingAmount[x.Key] != 0).Select(x => x.Key).ToArray();
                    return new { AddedProducts = addedProducts, DeletedProducts = deletedProducts, ChangedProducts = changedProducts, RemainingAmounts = currentAmounts };
                }).Do(changes =>
                {
                    // The snapshot is replaced before the stop list is built, so the lookups below
                    // read the new amounts; moving this step after the list would fill changed
                    // products with their old amounts.
                    _productRemainingAmount = changes.RemainingAmounts;
                }).Select(changes =>
                {
                    var stopList = new DTOs.StopList();
                    if (changes.AddedProducts.Length > 0)
                    {
                        // Newly listed products are sent only when their amount is at most 1: a
                        // new amount of 0.5 is sent as allowed, 0 or less as not allowed, and 5 is
                        // not sent at all.
                        foreach (var product in changes.AddedProducts.Where(p => p.Value <= 1))
                        {
                            stopList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = product.Value > 0,
                                ProductId = product.Key.Id,
                                Amount = product.Value
                            });
                        }
                    }

                    if (changes.ChangedProducts.Length > 0)
                    {
                        // Changed products at or below 1 are marked not for sale, and those above
                        // 1 for sale; for example, 3 to 1 sends not allowed with amount 1, and 1
                        // to 4 sends allowed with amount 4.
                        foreach (var product in changes.ChangedProducts.Where(p => _productRemainingAmount[p] <= 1))
                        {
                            stopList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = false,
                                ProductId = product.Id,
                                Amount = _productRemainingAmount[product]
                            });
                        }

                        foreach (var product in changes.ChangedProducts.Where(p => _productRemainingAmount[p] > 1))
                        {
                            stopList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = true,
                                ProductId = product.Id,
                                Amount = _productRemainingAmount[product]
                            });
                        }
                    }

                    if (changes.DeletedProducts.Length > 0)
                    {
                        // Products missing from the new amounts are sent as allowed, carrying
                        // their last known amount.
                        foreach (var product in changes.DeletedProducts)
                        {
                            stopList.ProductsStopList.Add(new StopListProduct
                            {
                                AllowedForSale = true,
                                ProductId = product.Key.Id,
                                Amount = product.Value
                            });
                        }
                    }

                    return stopList;
                }).Where(remainingProductList => remainingProductList.ProductsStopList.Any()).Subscribe(SydafenPlugin.ApiClient.SendRemainingProducts);
        }

        /// <summary>
        /// Отправка стоп-листа при старте плагина
        /// </summary>
        public void SendStopListWhenPluginStarted()
        {
            // With no products in the snapshot, nothing is sent.
            if (_productRemainingAmount.Count == 0)
            {
                return;
            }

            var remainingProductList = new DTOs.StopList();
            //Проходимся по каждому продукту
            foreach (var pair in _productRemainingAmount)
            {
                var remainingProduct = new StopListProduct
                {
                    //Если остаток больше 0 - продукт НЕ включён в стоп-лист
                    AllowedForSale = pair.Value > 0,
                    ProductId = pair.Key.Id,
                    Amount = pair.Value
                };
                remainingProductList.ProductsStopList.Add(remainingProduct);
            }
            
            //Отправляем запрос
            SydafenPlugin.ApiClient.SendRemainingProducts(remainingProductList);
        }
        
        /// <summary>
        /// Comparer определяющий равенство объектов продуктов и их остатков
        /// </summary>
        private sealed class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>>
        {
            public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
            {
                // Only the products are compared and the amounts are ignored; GetHashCode likewise
                // hashes the product alone, so equal keys always share a hash.
                return Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
            {
                return obj.Key.GetHashCode();
            }
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }
    }
}

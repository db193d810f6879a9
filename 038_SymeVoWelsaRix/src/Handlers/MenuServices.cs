using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using SymeVo.WelsaRix.Dtos;

namespace SymeVo.WelsaRix.Handlers
{
    /// <summary>
    /// The service's current price list (read at start, updated by its UpdateStocks command): the products
    /// it sells, by product and size.
    /// </summary>
    internal class MenuServices
    {
        private readonly Dictionary<(Guid, string), ProductInfoResponse> _products = new Dictionary<(Guid, string), ProductInfoResponse>();

        internal MenuServices(List<ProductInfoResponse> products) => UpdateStocks(products);

        internal void UpdateStocks(List<ProductInfoResponse> products)
        {
            lock (_products)
                foreach (var product in products)
                    _products[(product.ProductId, product.SizeId ?? "")] = product;
            PluginContext.Log.Info($"Stocks updated: {products.Count} products.");
        }

        /// <summary>Leaves in the list only the items of products the service sells.</summary>
        internal List<IOrderProductItem> GetProductsToSend(List<IOrderProductItem> items)
        {
            lock (_products)
                items.RemoveAll(i => !_products.Keys.Any(k => k.Item1 == i.Product.Id));
            return items;
        }
    }
}

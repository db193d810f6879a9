/*
 * Disposable cache that returns a map from GTIN strings to till products.
 */
using Resto.Front.Api.Data.Assortment;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IMarkedProductsCache : IDisposable
{
    public Dictionary<string, IProduct> GetGtinToProductMap();
}

using Resto.Front.Api.Data.Assortment;
using Get.KioskData.Menu;

namespace ObriRel.Front.Kiosk.Interfaces;

/// <summary>
/// Lookups run against two catalogues: the till's IProduct and ProductLanviLor. Every TryGet method
/// may return null when nothing matches.
/// </summary>
public interface IBarcodeValidationService
{
    public bool IsBarcode(string rawScannedValue, out int prefix);
    public bool IsGtin(string rawScannedValue);
    public bool IsDataMatrix(string rawScannedValue, out string validDataMatrix);
    public string? TryGetGtinFromDataMatrix(string dataMatrix);
    public IProduct? TryGetProductByGtin(string gtin);
    public IProduct? TryGetActiveProductByBarcode(string barcode);
    public IProduct? TryGetActiveProductByNumber(string productNumber);
    public ProductLanviLor? TryGetLanviLorProductByGtin(string gtin);
    public ProductLanviLor? TryGetLanviLorProductBySku(string sku);
    public ProductLanviLor? TryGetLanviLorProductById(Guid id);
}

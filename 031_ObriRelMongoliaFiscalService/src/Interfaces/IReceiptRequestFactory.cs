using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Mappers;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    /// <summary>Builds the receipt request of an order from its cached buyer data and tax product codes.</summary>
    public interface IReceiptRequestFactory
    {
        ReceiptRequest Create(IOrder order, ReceiptProductsCache cache);
    }
}

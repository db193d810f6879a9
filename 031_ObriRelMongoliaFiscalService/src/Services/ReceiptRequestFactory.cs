/*
 * Builds a ReceiptRequest from an order and its cached receipt products. It passes in the shared
 * items filter, so every request uses the same tax grouping.
 */
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class ReceiptRequestFactory : IReceiptRequestFactory
    {
        private readonly IOrderItemsFilter _filter;

        public ReceiptRequestFactory(IOrderItemsFilter filter)
        {
            _filter = filter;
        }

        public ReceiptRequest Create(IOrder order, ReceiptProductsCache cache)
        {
            return new ReceiptRequest(order, cache, _filter);
        }
    }
}

/*
 * Contract of the fiscal service client: it sends an order's receipt with its cached data and
 * returns a sent receipt, reporting the return as a success flag. It is registered as a typed HTTP
 * client with a 30 second timeout.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Mappers;
using ObriRel.MongoliaFiscalService.Properties;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Text.Json;
using Resto.Front.Api;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    public interface IApiClient : IDisposable
    {
        Task<ReceiptResponse> SendReceiptAsync(IOrder order, ReceiptProductsCache receipt);

        Task<bool> RefundReceiptAsync(ReceiptProductsCache receipt);
    }
}

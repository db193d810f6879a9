/*
 * Fiscalizes each cheque with the external service just before the cash register prints it, and
 * cancels the fiscal receipt when a cheque is refunded. Only BeforeDoCheckAction and its helper do
 * work; the other hooks are empty. State is shared with OrderHandler through the receipt cache
 * keyed by order Id. OrderHandler stores the chosen receipt type and customer number there, a
 * successful sale replaces that entry with the mapped service response, and a refund stores null.
 * Failures are raised as exceptions from the hook rather than returned in the result.
 */
using ObriRel.MongoliaFiscalService.Enums;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Xml.Linq;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class ChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly ILog _logger;
        private readonly IApiClient _apiClient;
        private readonly IReceiptCache _receiptCache;

        public ChequeTaskProcessor(
            ILog logger,
            IApiClient apiClient,
            IReceiptCache receiptCache)
        {
            _logger = logger;
            _apiClient = apiClient;
            _receiptCache = receiptCache;
        }

        public bool IsPrimary => false;

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            var beforeDoCheckActionResult = new BeforeDoCheckActionResult();
            // A missing entry gives a fresh empty cache, so a sale without operator input goes out
            // as a consumer receipt with default fields.
            _receiptCache.TryGetValue(chequeTask.OrderId, out var receiptCache);
            if (receiptCache == null)
            {
                receiptCache = new ReceiptProductsCache();
            }

            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

            // A refund cancels the receipt only when an earlier sale stored the service's receipt
            // Id. Otherwise nothing is sent to the service for the refund.
            if (chequeTask.IsRefund && !string.IsNullOrEmpty(receiptCache.Id))
            {
                // Blocks the hook until the service answers. A false reply, including one from an
                // empty response body, throws and leaves the cached Id in place.
                if (!_apiClient.RefundReceiptAsync(receiptCache).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    throw new System.Exception("Failed to refund receipt in fiscal service.");
                }
                // Clearing the entry means a second refund of the same order finds no Id and sends
                // nothing to the service.
                _receiptCache.AddOrUpdate(order.Id, null);
            }
            else if (!chequeTask.IsRefund)
            {
                // Every cached product must either be VAT_ABLE or carry a TaxProductCode; for
                // example, an item with another tax type and an empty TaxProductCode stops the
                // sale before any request is sent.
                if (receiptCache.ProductCacheItems.Any(i => i.TaxType != TaxType.VAT_ABLE.ToString() && string.IsNullOrEmpty(i.TaxProductCode)))
                {
                    _logger.Error($"Order {order.Id} contains products with unsupported tax types. Cannot process receipt.");
                    throw new System.Exception("At least one product in the order has a tax type that is not supported by the fiscal service. Please check the order details and try again.");
                }

                var receiptResponse = _apiClient.SendReceiptAsync(order, receiptCache).ConfigureAwait(false).GetAwaiter().GetResult();
                HandleReceiptResult(chequeTask.OrderId, beforeDoCheckActionResult, receiptResponse);
            }

            // A refund without a stored Id reaches here untouched, so no extra document is
            // attached.
            return beforeDoCheckActionResult;
        }
     
        private void HandleReceiptResult(
            Guid orderId,
            BeforeDoCheckActionResult beforeDoCheckActionResult,
            DTOs.ReceiptResponse response)
        {
            // Throws with the service's message when it has one, or with a generic text for a null
            // reply.
            if (response == null || response.Status == "ERROR")
            {
                throw new System.Exception(response?.Message ?? "Failed to send receipt to fiscal service.");
            }

            // The printed markup centers the receipt Id and lottery value and renders QrData as a
            // QR code.
            var qrXml = new XElement("center",
                  new XElement("center", response.Id),
                  new XElement("center", response.Lottery),
                  new XElement("qrcode", response.QrData));

            // Attached to the result as its AfterCheque documents.
            beforeDoCheckActionResult.AfterCheque = new System.Collections.Generic.List<Document>
            {
                new Document { Markup = qrXml }
            };

            // Replaces the operator's entry with the mapped response; the refund branch later
            // reads its Id from this entry.
            _receiptCache.AddOrUpdate(orderId, Mappers.ReceiptResponseMapper.ToProductsCache(response));
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }
    }
}

/*
 * Adds an order-status QR after sale cheques through the host's cheque hooks; BeforeDoCheckAction
 * is the only hook with a body. A refund cheque comes back unchanged, and so does a sale cheque
 * whose order is in the kiosk-orders cache. Otherwise the order is loaded and its status URL is
 * built by the external-number handler. A document with an optional header and the QR code is then
 * printed after the cheque. ExternalOperationsProvider adds orders to an IKioskOrdersCache when
 * the kiosk asks for print information.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using ObriRel.WebArrivals.Interfaces;
using ObriRel.WebArrivals.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace ObriRel.WebArrivals.Services
{
    /// <summary>
    /// Prints the order-status QR after a sale cheque; a kiosk order got it on the kiosk's print-out
    /// already, so its cheque is left as it is.
    /// </summary>
    public class ChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly ILog _log;
        private readonly IOrdersExternalNumberHandler _ordersExternalNumberHandler;
        private readonly IKioskOrdersCache _kioskOrdersCache;

        public ChequeTaskProcessor(ILog log, IOrdersExternalNumberHandler ordersExternalNumberHandler, IKioskOrdersCache kioskOrdersCache)
        {
            _log = log;
            _ordersExternalNumberHandler = ordersExternalNumberHandler;
            _kioskOrdersCache = kioskOrdersCache;
        }

        public bool IsPrimary => false;

        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            // An empty result leaves the cheque as the host built it; each early return hands it
            // back untouched.
            var result = new BeforeDoCheckActionResult();
            if (chequeTask.IsRefund) return result;

            if (_kioskOrdersCache.Contains(chequeTask.OrderId))
            {
                // The entry is consumed here, so only the first sale cheque of a kiosk order skips
                // the QR; a second sale cheque for the same order gets it.
                _kioskOrdersCache.Remove(chequeTask.OrderId);
                _log.Info($"Order {chequeTask.OrderId} came from the kiosk, its QR was printed there");
                return result;
            }

            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
            var url = _ordersExternalNumberHandler.GenerateOrderStatusUrl(order);
            var header = Settings.Default.QrCodeChequeHeader;

            result.AfterCheque = new List<Document>
            {
                new Document
                {
                    // XElement drops null content, so with no header configured the outer center
                    // holds only the qrcode element with the URL.
                    Markup = new XElement("center",
                        string.IsNullOrEmpty(header) ? null : new XElement("center", header),
                        new XElement("qrcode", url))
                }
            };
            _log.Info($"Order status QR added to the cheque of order {order.Number}: {url}");
            return result;
        }

        /// <summary>
        /// These hooks have empty bodies, so session, pay-in, pay-out and report operations pass
        /// through unchanged.
        /// </summary>
        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager) { }
        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }
        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager) { }
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager) { }
        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) { }
        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager) { }
        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) { }
        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }
        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager) { }
        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager) { }
        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager) { }
    }
}

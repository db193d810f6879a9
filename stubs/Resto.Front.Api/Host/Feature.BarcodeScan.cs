// Stand-in host (see README, stubs): a barcode scanned on the order edit screen. The program offers
// the scan to the plugins' OrderEditBarcodeScanned handlers, each in its own domain, until one handles it.
using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        /// <summary>Scans a barcode on the order open on the edit screen; true when a plugin handled it.</summary>
        public bool ScanBarcode(string barcode)
        {
            var orderId = CurrentOrderId ?? throw new InvalidOperationException("no order is open on the edit screen");
            return Listeners<PluginDomain>().Any(domain => domain.OnBarcodeScanned(barcode, orderId));
        }
    }

    public partial class PluginDomain
    {
        public bool OnBarcodeScanned(string barcode, Guid orderId)
        {
            IOrder order = PluginContext.Operations.GetOrderById(orderId);
            return _orderEditBarcodeScanned.Raise((barcode, order, PluginContext.Operations, ViewManager));
        }
    }
}

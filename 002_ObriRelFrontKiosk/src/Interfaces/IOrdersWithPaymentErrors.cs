/*
 * Processes orders with payment errors, given a view manager and receipt printer pair.
 */
using Resto.Front.Api.UI;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IOrdersWithPaymentErrors
{
    void HandlePaymentErrorOrders((IViewManager, IReceiptPrinter) tuple, bool isFromCafeSessionClosing);
}

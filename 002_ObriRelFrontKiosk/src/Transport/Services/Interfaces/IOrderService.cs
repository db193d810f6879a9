/*
 * Internal JSON-RPC order flow for a kiosk session: submit a basket with revision and lock flag,
 * finalize by locator number, add a payment, and report a returned payment with an optional refund
 * status.
 */
using Get.KioskData.DTOs;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    internal interface IOrderService : IJsonRpcService
    {
        SubmitBasketResponse SubmitBasket(BasketContent basketContent, OrderParams orderParams, string revision,
            string userSession, bool basketLocked);

        OrderInfoResponse Finalize(string locatorNum, string userSession, bool paidOnKiosk);

        string AddPayment(OrderRpcService.Payment payment, string userSession);

        void PaymentReturned(string userSession, string message, bool refundStatus = false);
    }
}

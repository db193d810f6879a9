/*
 * Order hooks: reacting to a returned order and to a deleted order, and cancelling an order's
 * payment. CancelPayment runs synchronously and reports its outcome as a QrRefundResult.
 */
using ObriRel.AlfaSBP.ApiClient.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Events;
using Resto.Front.Api.UI;
using System;

namespace ObriRel.AlfaSBP.Interfaces
{
    public interface IOrderHandler
    {
        void OnReturnOrder((IOrder Order, Guid ReturnOrderId, IUser User) tuple);

        void OrderDeleted((IOrder Order, IUser User, IViewManager ViewManager) tuple);

        QrRefundResult CancelPayment(IOrder order, string source);
    }
}

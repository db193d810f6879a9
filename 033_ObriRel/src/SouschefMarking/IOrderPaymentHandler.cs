/*
 * Contract for paying kitchen orders, either asynchronously without marked items or through
 * TryPayOrRemarkKitchenOrder, which reports success as a bool.
 */
using System;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.SouschefMarking
{
    public interface IOrderPaymentHandler : IDisposable
    {
        Task<bool> PayKitchenOrderWithoutMarkedItems(IKitchenOrder kitchenOrder, IOrder order);
        bool TryPayOrRemarkKitchenOrder(IKitchenOrder kitchenOrder);
    }
}

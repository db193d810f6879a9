/*
 * Server-side order operations: list orders by status, re-add a payment, and refund by id.
 */
using ObriRel.Front.Kiosk.Services.Server.Dtos;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IOrderService
{
    IEnumerable<Order> GetOrdersByStatusAsync(string status);

    bool ReAddPayment(Guid orderId);

    string Refund(Guid orderId);
}

/*
 * Holds the order ids that have payment errors; supports add, remove, clear and list.
 */
namespace ObriRel.Front.Kiosk.Interfaces;

public interface IPaymentErrorOrderCache
{
    void AddOrUpdate(Guid orderId);

    void Remove(Guid orderId);

    void RemoveAll();

    IReadOnlyList<Guid> GetAll();
}

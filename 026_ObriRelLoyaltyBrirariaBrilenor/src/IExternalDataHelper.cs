/*
 * Contract for writing a typed object to an order under a string key, in two variants that both
 * return an awaitable task.
 */
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    public interface IExternalDataHelper
    {
        Task TryWriteExternalDataWithoutOperationServiceContext<TData>(IOrder order, TData writeObject, string key);

        Task WriteExternalData<TData>(IOrder order, TData writeObject, string key);
    }
}

// Stand-in host (see README, stubs): printing an order's new items to the kitchen (the service cheque).
// PrintOrder marks the items printed, as the edit kind Print does, then raises ServiceChequePrinted in
// every plugin's domain with the printed order.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Host
{
    /// <summary>Service cheque notifications, delivered in each plugin's domain.</summary>
    public interface IHostServiceChequeListener
    {
        void ServiceChequePrinted(Order order);
    }

    public partial class HostState
    {
        public void PrintOrder(Guid userId, Guid orderId)
        {
            var order = Submit(userId, new List<EditCommand> { new EditCommand { Kind = "Print", OrderId = orderId } }).Orders[orderId];
            foreach (var listener in Listeners<IHostServiceChequeListener>()) Raise(() => listener.ServiceChequePrinted(order));
        }
    }

    public partial class PluginDomain : IHostServiceChequeListener
    {
        void IHostServiceChequeListener.ServiceChequePrinted(Order order) => _serviceChequePrinted.OnNext((order, PluginContext.Operations, ViewManager));
    }
}

// Stand-in host (see README, stubs): an order's waiter, the user who made the order (HostState.Submit
// sets it on CreateOrder).
using System;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        public Guid? WaiterId;
        private IUser WaiterUser => WaiterId is Guid id ? PluginDomain.Current?.UserOf(id) : null;
    }
}

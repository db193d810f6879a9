// Stand-in host (see README, stubs): an order's waiter, the user who made the order (HostState.Submit
// sets it on CreateOrder).
using System;
using System.Linq;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        public Guid? WaiterId;
        private IUser WaiterUser => WaiterId is Guid id ? PluginDomain.Current?.State.Data.Users.FirstOrDefault(u => u.Id == id) : null;
    }
}

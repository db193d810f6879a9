// Stand-in host (see README, stubs): an order's cashier, the user who paid (closed) it.
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        private IUser CashierUser => CashierId is System.Guid id ? PluginDomain.Current?.UserOf(id) : null;
    }
}

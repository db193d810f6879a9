// Stand-in host (see README, stubs): an order's cashier, the user who paid (closed) it.
using System.Linq;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        private IUser CashierUser => CashierId is System.Guid id ? PluginDomain.Current?.State.Data.Users.FirstOrDefault(u => u.Id == id) : null;
    }
}

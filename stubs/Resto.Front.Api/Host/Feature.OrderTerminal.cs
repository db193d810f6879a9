// Stand-in host (see README, stubs): the terminal that last changed an order. Every change in the
// stand-in is made on the host's own terminal (HostData's first terminal).
using System;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        private static Guid? _hostTerminalId;
        Guid? IOrder.LastChangedTerminalId => _hostTerminalId ?? (_hostTerminalId = PluginDomain.Current?.State.Data.HostTerminal?.Id);
    }
}

// Stand-in host (see README, stubs): what an order has when nobody set it. Every change in the
// stand-in is made on the host's own terminal (HostData's first terminal); an order whose type was
// not chosen has the default type of the common service (as a new order of the program has).
using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        private static Guid? _hostTerminalId;
        private static OrderType _defaultOrderType;
        Guid? IOrder.LastChangedTerminalId => _hostTerminalId ?? (_hostTerminalId = PluginDomain.Current?.State.Data.HostTerminal?.Id);
        private static OrderType DefaultOrderType => _defaultOrderType ?? (_defaultOrderType = PluginDomain.Current?.State.Data.OrderTypes
            .FirstOrDefault(t => t.IsDefaultForServiceType && t.OrderServiceType == OrderServiceTypes.Common));
    }
}

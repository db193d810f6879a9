// Stand-in host (see README, stubs): a card (a guest's bracelet, a loyalty card) swiped on the
// order edit screen. The program offers the swipe to the plugins' OrderEditCardSlided handlers,
// each in its own domain, until one handles it.
using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        /// <summary>Swipes a card with this track on the order open on the edit screen; true when a plugin handled it.</summary>
        public bool SwipeCard(string track)
        {
            var orderId = CurrentOrderId ?? throw new InvalidOperationException("no order is open on the edit screen");
            return Listeners<PluginDomain>().Any(domain => domain.OnCardSlided(track, orderId));
        }
    }

    public partial class PluginDomain
    {
        public bool OnCardSlided(string track, Guid orderId)
        {
            var card = new CardInputDialogResult { FullCardTrack = track, Track2 = track };
            IOrder order = PluginContext.Operations.GetOrderById(orderId);
            return _orderEditCardSlided.Raise((card, order, PluginContext.Operations, ViewManager));
        }
    }
}

/*
 * Builds a new marking-scan view model on each call, handing it the logger, window shower and
 * websocket client injected once into the factory, plus the order item and order to scan.
 */
using ObriRel.SouchiefMarking.WPF.View;
using ObriRel.SouchiefMarking.WPF.ViewModel;
using ObriRel.SouschefMarking.SdkAdapters;
using ObriRel.SouschefMarking.WebSocket;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.SouschefMarking.WPF.Factory
{
    public class MarkingScanningViewModelFactory : BaseViewModelFactory, IMarkingScanningViewModelFactory
    {
        private readonly IWindowsShower _windowsShower;
        private readonly IWebSocketClient _webSocketClient;

        public MarkingScanningViewModelFactory(ILogSousChefMarkingPlugin logger, IWindowsShower windowsShower,
            IWebSocketClient webSocketClient) : base(logger)
        {
            _windowsShower = windowsShower;
            _webSocketClient = webSocketClient;
        }

        /// <summary>
        /// Each call returns a separate instance, and the injected services are shared among all of
        /// them.
        /// </summary>
        public IMarkingScanningWindowViewModel Create(IMarkingOrderItem markingOrderItem, IOrder order)
        {
            return new MarkingScanningWindowViewModel(_logger, _windowsShower, markingOrderItem, order, _webSocketClient);
        }
    }
}

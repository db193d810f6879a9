/*
 * Exposes order operations to kiosk clients as a JSON-RPC service, holding the string keys,
 * dependencies and per-connection state shared with the class's other partial parts. Field
 * initializers run before the constructor body, so both the host delivery settings and the payment
 * error cache are read once, when the instance is created.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.Exceptions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using OrderServiceType = Resto.Front.Api.Data.Orders.OrderServiceType;
using IOrderService = ObriRel.Front.Kiosk.Transport.Services.Interfaces.IOrderService;
using JsonRpcService = AustinHarris.JsonRpc.JsonRpcService;
using Assembly = System.Reflection.Assembly;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService : JsonRpcService, IOrderService, IJsonRpcService, IDisposable
    {
        public const string OrderFromKioskKeyName = "kioskOrderKey";
        public const string OrderId = "orderId";
        private const string OrderFromKioskValueName = "kioskOrder";
        private const string AddedPayments = "addedPayments";
        private const string Gifts = "gifts";
        private const string CustomerId = "customerId";
        public const string IsNeedRecreateOrder = "isNeedRecreate";
        private const string Recreate = "recreateToDelivery";
        private const string BasketContent = "basketContent";
        private const string OrderParamsKey = "orderParams";
        private const string AutoAddingDishes = "autoAddingDishes";
        private const string HoldPaymentKey = "holdPayment_";
        private const string HoldAuthKey = "holdAuth_";
        private const string OrderChangedKey = "orderChanged_";
        private const string DefaultDeliveryProductKey = "defaultDeliveryProductKey";
        private const string ExternalDataKey = "FenvoDexName";
        private const string RecreationOrderSourceKey = "recreationOrderSource";

        private readonly ILog _log;
        private readonly IGuestService _guestService;

        /// <summary>
        /// TotalMinutes keeps fractions, so a 90-second default duration gives 1.5; being readonly,
        /// the value stays fixed for this instance's lifetime.
        /// </summary>
        private readonly double _selfServiceDurationPerMinutes =
            PluginContext.Operations.GetHostDeliverySettings().DefaultSelfServiceDeliveryDuration.TotalMinutes;

        /// <summary>
        /// Resolved once at construction rather than per call, so the dependency injection
        /// container must already hold this service when the instance is created.
        /// </summary>
        private readonly IPaymentErrorOrderCache _paymentErrorOrderCache =
            DependencyInjectionContainer.ResolveService<IPaymentErrorOrderCache>();

        private readonly Timer _refreshActiveProductsTimer;

        /// <summary>
        /// Holds one KioskOrderTypes value per connection Guid; the field is not readonly, so the
        /// whole map can be replaced, not only its entries.
        /// </summary>
        private Dictionary<Guid, KioskOrderTypes> _availableOrderTypesByConnectionId =
            new Dictionary<Guid, KioskOrderTypes>();

        /// <summary>
        /// Only stores the injected log and guest service; everything else is set by the field
        /// initializers above.
        /// </summary>
        public OrderRpcService(
            ILog log,
            IGuestService guestService)
        {
            _log = log;
            _guestService = guestService;
        }
    }
}

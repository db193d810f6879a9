using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.Enums;
using ObriRel.Front.Kiosk.Exceptions;
using ObriRel.Front.Kiosk.Holded;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Localization;
using ObriRel.Front.Kiosk.Models;
using ObriRel.Front.Kiosk.Models.Email;
using ObriRel.Front.Kiosk.Models.Exchange;
using ObriRel.Front.Kiosk.Models.Loyalty;
using ObriRel.Front.Kiosk.Models.Order;
using ObriRel.Front.Kiosk.Models.OrderSource;
using ObriRel.Front.Kiosk.Models.Payment;
using ObriRel.Front.Kiosk.Models.ProductInformationUpdate;
using ObriRel.Front.Kiosk.Quests;
using ObriRel.Front.Kiosk.Quests.Enums;
using ObriRel.Front.Kiosk.Repositories;
using ObriRel.Front.Kiosk.Repositories.PromoWindowRepository;
using ObriRel.Front.Kiosk.Repositories.ThirdPartyLoyaltyRepository;
using ObriRel.Front.Kiosk.Repositories.VirtualCardsRepository;
using ObriRel.Front.Kiosk.SceneSettings.Models;
using ObriRel.Front.Kiosk.Settings;
using ObriRel.Front.Kiosk.Settings.Models;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using ObriRel.Front.Kiosk.Workplaces.Callcenter;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Delivery;
using Resto.Front.Api.Data.Discounts;
using Resto.Front.Api.Data.Loyalty;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.PaymentProcessing;
using Resto.Front.Api.UI;
using CurrencyInfo = ObriRel.Front.Kiosk.Models.Payment.CurrencyInfo;
using DeliveryOrder = Resto.Front.Api.Data.Orders.DeliveryOrder;
using Order = Resto.Front.Api.Data.Orders.Order;
using OrderDiscount = Resto.Front.Api.Data.Orders.OrderDiscount;
using OrderItem = Resto.Front.Api.Data.Orders.OrderItem;
using OrderItemPriceState = ObriRel.Front.Kiosk.Models.Order.OrderItemPriceState;
using OrderItemType = Resto.Front.Api.Data.Orders.OrderItemType;
using OrderPaymentItem = ObriRel.Front.Kiosk.Models.Payment.OrderPaymentItem;
using OrderServiceType = Resto.Front.Api.Data.Orders.OrderServiceType;
using OrderWithResult = ObriRel.Front.Kiosk.Models.Order.OrderWithResult;
using PaymentItem = ObriRel.Front.Kiosk.Models.Payment.PaymentItem;
using PaymentItemStatus = Resto.Front.Api.Data.Orders.PaymentItemStatus;
using PaymentItemType = Resto.Front.Api.Data.Orders.PaymentItemType;
using CustomerData = ObriRel.Front.Kiosk.Transport.Services.Interfaces.CustomerData;
using ICustomerHistoryRepository = ObriRel.Front.Kiosk.Repositories.ICustomerHistoryRepository;
using IOrderRepository = ObriRel.Front.Kiosk.Repositories.IOrderRepository;
using IOrderService = ObriRel.Front.Kiosk.Transport.Services.Interfaces.IOrderService;
using IPaymentService = ObriRel.Front.Kiosk.Interfaces.IPaymentService;
using JsonRpcService = AustinHarris.JsonRpc.JsonRpcService;
using Kiosk.Sentry;
using Assembly = System.Reflection.Assembly;
using ObriRel.Front.Kiosk.Localization.ErrorMessages;
using ObriRel.Front.Kiosk.Reservation.Models;
using ObriRel.Front.Kiosk.Reservation.Services.Interfaces;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces.Models;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces.Result;
using Resto.Front.Api.UI.Data.Orders;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderRpcService : JsonRpcService, IOrderService, IJsonRpcService, IDisposable
    {
        /// <summary>
        /// Key names shared by the partial class. The public ones can also be read from outside it,
        /// so renaming a value changes what those callers look up.
        /// </summary>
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
        /// <summary>
        /// This and the next two keys end in an underscore, so they read as prefixes to be joined
        /// with another value rather than as whole keys.
        /// </summary>
        private const string HoldPaymentKey = "holdPayment_";
        private const string HoldAuthKey = "holdAuth_";
        private const string OrderChangedKey = "orderChanged_";
        private const string DefaultDeliveryProductKey = "defaultDeliveryProductKey";
        private const string ExternalDataKey = "FenvoDexName";
        private const string RecreationOrderSourceKey = "recreationOrderSource";

        private readonly ILog _log;
        private readonly IGuestService _guestService;

        /// <summary>
        /// Field initializers run before the constructor body, so the host delivery settings are
        /// read once per instance. A later change in the host settings is not picked up until a new
        /// instance is built. TotalMinutes keeps fractions, so a duration of 1 min 30 s gives 1.5.
        /// </summary>
        private readonly double _selfServiceDurationPerMinutes =
            PluginContext.Operations.GetHostDeliverySettings().DefaultSelfServiceDeliveryDuration.TotalMinutes;

        /// <summary>
        /// Resolved from the container while the object is being constructed. The container must
        /// already have this service registered by the time an OrderRpcService is created, or
        /// construction depends on what ResolveService does when the service is missing.
        /// </summary>
        private readonly IPaymentErrorOrderCache _paymentErrorOrderCache =
            DependencyInjectionContainer.ResolveService<IPaymentErrorOrderCache>();

        private readonly Timer _refreshActiveProductsTimer;

        /// <summary>
        /// Maps a kiosk connection id to the order types that connection may use. A plain
        /// Dictionary gives one entry per connection id, and its indexer setter replaces an
        /// existing entry.
        /// </summary>
        private Dictionary<Guid, KioskOrderTypes> _availableOrderTypesByConnectionId =
            new Dictionary<Guid, KioskOrderTypes>();

        /// <summary>
        /// Only stores the two dependencies, with no null checks. A null log or guest service is
        /// accepted here and surfaces only when a member uses it.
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

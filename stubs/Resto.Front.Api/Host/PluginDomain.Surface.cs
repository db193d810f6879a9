// Stand-in host (see README, stubs): the rest of a plugin domain's notifications (subjects raised by the
// host as it learns to) and integration calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System.Reactive.Subjects;

namespace Resto.Front.Api.Host
{
    public partial class PluginDomain
    {
        /// <summary>
        /// this gives the version of the API assembly holding PluginContext, not the front
        /// application's own version as the program reports
        /// </summary>
        string IIntegrationService.GetApplicationVersion() => typeof(PluginContext).Assembly.GetName().Version.ToString();
        private readonly Subject<(IOrder order, IUser user, IViewManager viewManager)> _beforeDeleteOrder = new Subject<(IOrder order, IUser user, IViewManager viewManager)>();
        IObservable<(IOrder order, IUser user, IViewManager viewManager)> INotificationService.BeforeDeleteOrder => _beforeDeleteOrder;
        private readonly Subject<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService os, IViewManager viewManager)> _beforeDoCheque = new Subject<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService os, IViewManager viewManager)>();
        IObservable<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService os, IViewManager viewManager)> INotificationService.BeforeDoCheque => _beforeDoCheque;
        private readonly Subject<(IOrder order, IUser user, IOperationService os, IViewManager viewManager)> _beforeOrderBill = new Subject<(IOrder order, IUser user, IOperationService os, IViewManager viewManager)>();
        IObservable<(IOrder order, IUser user, IOperationService os, IViewManager viewManager)> INotificationService.BeforeOrderBill => _beforeOrderBill;
        private readonly Subject<(IOrder order, IReadOnlyCollection<IOrderCookingItem> cookingItems, IOperationService os, IViewManager viewManager)> _beforeServiceCheque = new Subject<(IOrder order, IReadOnlyCollection<IOrderCookingItem> cookingItems, IOperationService os, IViewManager viewManager)>();
        IObservable<(IOrder order, IReadOnlyCollection<IOrderCookingItem> cookingItems, IOperationService os, IViewManager viewManager)> INotificationService.BeforeServiceCheque => _beforeServiceCheque;
        private readonly Subject<(IReceiptPrinter printer, IViewManager viewManager)> _cafeSessionClosing = new Subject<(IReceiptPrinter printer, IViewManager viewManager)>();
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> INotificationService.CafeSessionClosing => _cafeSessionClosing;
        private readonly Subject<(IReceiptPrinter printer, IViewManager viewManager)> _cafeSessionOpening = new Subject<(IReceiptPrinter printer, IViewManager viewManager)>();
        IObservable<(IReceiptPrinter printer, IViewManager viewManager)> INotificationService.CafeSessionOpening => _cafeSessionOpening;
        private readonly Subject<IUser> _currentUserChanged = new Subject<IUser>();
        IObservable<IUser> INotificationService.CurrentUserChanged => _currentUserChanged;
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> INotificationService.DeliveryOrderChanged => _deliveryOrderChanged;
        private readonly Subject<EntityChangedEventArgs<IKitchenOrder>> _kitchenOrderChanged = new Subject<EntityChangedEventArgs<IKitchenOrder>>();
        IObservable<EntityChangedEventArgs<IKitchenOrder>> INotificationService.KitchenOrderChanged => _kitchenOrderChanged;
        private readonly Subject<(IOrder order, IPointOfSale pointOfSale, IOperationService os, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> _navigatingToPaymentScreen = new Subject<(IOrder order, IPointOfSale pointOfSale, IOperationService os, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)>();
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService os, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> INotificationService.NavigatingToPaymentScreen => _navigatingToPaymentScreen;
        private readonly Interceptor<(string barcode, IOrder order, IOperationService os, IViewManager viewManager)> _orderEditBarcodeScanned = new Interceptor<(string barcode, IOrder order, IOperationService os, IViewManager viewManager)>();
        IInterceptor<(string barcode, IOrder order, IOperationService os, IViewManager viewManager)> INotificationService.OrderEditBarcodeScanned => _orderEditBarcodeScanned;
        private readonly Interceptor<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager viewManager)> _orderEditCardSlided = new Interceptor<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager viewManager)>();
        IInterceptor<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager viewManager)> INotificationService.OrderEditCardSlided => _orderEditCardSlided;
        private readonly Subject<(IOrder order, Guid responsibleUserId, IUser user)> _orderStorned = new Subject<(IOrder order, Guid responsibleUserId, IUser user)>();
        IObservable<(IOrder order, Guid responsibleUserId, IUser user)> INotificationService.OrderStorned => _orderStorned;
        private readonly Subject<(IPaymentScreenUpdatedContext context, IViewManager viewManager)> _paymentScreenUpdated = new Subject<(IPaymentScreenUpdatedContext context, IViewManager viewManager)>();
        IObservable<(IPaymentScreenUpdatedContext context, IViewManager viewManager)> INotificationService.PaymentScreenUpdated => _paymentScreenUpdated;
        private readonly Subject<IProduct> _productChanged = new Subject<IProduct>();
        IObservable<IProduct> INotificationService.ProductChanged => _productChanged;
        private readonly Subject<EntityChangedEventArgs<IProductGroup>> _productGroupChanged = new Subject<EntityChangedEventArgs<IProductGroup>>();
        IObservable<EntityChangedEventArgs<IProductGroup>> INotificationService.ProductGroupChanged => _productGroupChanged;
        private readonly Subject<VoidValue> _productsRemainingAmountsChanged = new Subject<VoidValue>();
        IObservable<VoidValue> INotificationService.ProductsRemainingAmountsChanged => _productsRemainingAmountsChanged;
        private readonly Subject<EntityChangedEventArgs<IReserve>> _reserveChanged = new Subject<EntityChangedEventArgs<IReserve>>();
        IObservable<EntityChangedEventArgs<IReserve>> INotificationService.ReserveChanged => _reserveChanged;
        private readonly Subject<(IOrder order, IOperationService os, IViewManager viewManager)> _serviceChequePrinted = new Subject<(IOrder order, IOperationService os, IViewManager viewManager)>();
        IObservable<(IOrder order, IOperationService os, IViewManager viewManager)> INotificationService.ServiceChequePrinted => _serviceChequePrinted;
        private readonly Subject<VoidValue> _stopListProductsRemainingAmountsChanged = new Subject<VoidValue>();
        IObservable<VoidValue> INotificationService.StopListProductsRemainingAmountsChanged => _stopListProductsRemainingAmountsChanged;
    }

    /// <summary>A notification whose handlers say whether they handled it; kept in the plugin's domain.</summary>
    public class Interceptor<T> : IInterceptor<T>
    {
        private readonly List<Func<T, bool>> _handlers = new List<Func<T, bool>>();
        public IDisposable Subscribe(Func<T, bool> handler)
        {
            lock (_handlers) _handlers.Add(handler);
            return new Disposable(() => { lock (_handlers) _handlers.Remove(handler); });
        }
        /// <summary>Offers the event to the handlers in turn until one handles it.</summary>
        public bool Raise(T value)
        {
            Func<T, bool>[] handlers;
            lock (_handlers) handlers = _handlers.ToArray();
            return handlers.Any(h => h(value));
        }
    }
}

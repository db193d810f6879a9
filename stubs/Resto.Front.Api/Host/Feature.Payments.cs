// Stand-in host (see README, stubs): payments. Payment items live in the order; a payment type whose
// PaymentSystemKey names a payment system registered by a plugin is processed by that plugin's
// IPaymentProcessor, called in the plugin's own domain: CollectData and OnPaymentAdded when the cashier
// adds the payment, Pay (or PaySilently, when a plugin pays the order) when the order is paid or
// prepaid, ReturnPayment when a paid payment goes back (payment deleted, order deleted or storned).
// Bill, cancel bill, pay (close), delete and storno raise the notifications the program raises.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public partial class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }
        public decimal Sum { get; set; }
        public PaymentType TypeInfo { get; set; }
        public IPaymentType Type => TypeInfo;
        public PaymentStatus Status { get; set; }
        public bool IsPrepay { get; set; }
        public bool IsExternal { get; set; }
        public bool IsReadOnly { get; set; }
        public string ExternalId { get; set; }
        public IPaymentItemAdditionalData AdditionalData { get; set; }
        public ICurrencyInfo CurrencyInfo => null;
        public Guid? TransactionId { get; set; }
        /// <summary>What the payment system left with the payment (custom data, rollback data, info for reports).</summary>
        public PaymentDataContext Context { get; set; } = new PaymentDataContext();
        public bool IsPaid => Status == PaymentStatus.Paid || Status == PaymentStatus.Processed;
    }

    [Serializable]
    public class PaymentDataContext : IPaymentDataContext
    {
        public string InfoForReports, AdditionalInfoForReports, RollbackData, CustomData;
        public void SetInfoForReports(string info, string additionalInfo) { InfoForReports = info; AdditionalInfoForReports = additionalInfo; }
        public void SetRollbackData(string data) => RollbackData = data;
        public void SetCustomData(string data) => CustomData = data;
        public PaymentDataContext Clone() => (PaymentDataContext)MemberwiseClone();
    }

    public partial class Order
    {
        public List<PaymentItem> PaymentList = new List<PaymentItem>();
        public DateTime? BillTimeValue;
        public Guid? CashierId;
        IReadOnlyList<IPaymentItem> IOrder.Payments => PaymentList;
        DateTime? IOrder.BillTime => BillTimeValue;
        public decimal PaidSum => PaymentList.Sum(p => p.Sum);
    }

    public partial class EditCommand
    {
        /// <summary>For AddPayment: the payment item to add.</summary>
        public PaymentItem Payment;
    }

    [Serializable]
    public class PaymentScreen : IPaymentScreen
    {
        public PaymentScreen(IOrder order) { Order = order; }
        public IOrder Order { get; }
    }

    /// <summary>A plugin's payment processor as the host sees it: the calls run in the plugin's domain.</summary>
    public interface IPaymentSystem
    {
        string Key { get; }
        string Name { get; }
        PaymentDataContext CollectData(Guid orderId, Guid paymentTypeId, Guid cashierId);
        PaymentDataContext OnPaymentAdded(Order order, PaymentItem item, Guid cashierId);
        PaymentDataContext Pay(decimal sum, Order order, PaymentItem item, Guid transactionId, Guid cashierId, bool silently);
        PaymentDataContext ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Guid cashierId, PaymentDataContext data);
    }

    /// <summary>The program's notifications that are raised before (and may be refused by) an operation, delivered at once in each plugin's domain.</summary>
    public interface IHostOperationListener
    {
        void BeforeOrderBill(Order order, Guid userId);
        void BeforeDoCheque(Order order);
        void BeforeDeleteOrder(Order order, Guid userId);
        void NavigatingToPaymentScreen(Order order);
        void PaymentScreenUpdated(Guid orderId, List<PaymentItem> payments);
        void OrderStorned(Order order, Guid userId);
    }

    public partial class HostState
    {
        private readonly Dictionary<string, IPaymentSystem> _paymentSystems = new Dictionary<string, IPaymentSystem>();
        public Guid? PaymentScreenOrderId { get; private set; }

        static HostState()
        {
            EditKinds["AddPayment"] = (state, order, c) =>
            {
                if (order.PaymentList.Any(p => p.Id == c.Payment.Id)) throw new EntityAlreadyInUseException($"Payment {c.Payment.Id} is already in the order.");
                order.PaymentList.Add(c.Payment);
            };
            EditKinds["DeletePayment"] = (state, order, c) => order.PaymentList.Remove(RequirePayment(order, c.ItemId));
            EditKinds["PaymentSum"] = (state, order, c) => RequirePayment(order, c.ItemId).Sum = c.Amount;
            // the order's iikoCard 5 part (Feature.IikoCard5) and its tables (Feature.Tables)
            EditKinds["IikoCard5Coupon"] = (s, o, c) => o.IikoCard5Coupon = c.Value;
            EditKinds["IikoCard5ManualConditions"] = (s, o, c) => o.IikoCard5ManualConditions = c.ItemIds.ToList();
            EditKinds["SetTables"] = (s, o, c) => o.TableList = c.ItemIds
                .Select(id => s.Data.AllTables.FirstOrDefault(t => t.Id == id) ?? throw new EntityNotFoundException($"Table {id} not found.")).ToList();
        }

        private static PaymentItem RequirePayment(Order order, Guid id)
            => order.PaymentList.FirstOrDefault(p => p.Id == id) ?? throw new EntityNotFoundException($"Payment {id} not found in order {order.Number}.");

        // ---- payment systems ----
        public void RegisterPaymentSystem(IPaymentSystem system)
        {
            var key = system.Key;
            lock (_sync)
            {
                if (_paymentSystems.ContainsKey(key)) throw new InvalidOperationException($"Payment system {key} is already registered.");
                _paymentSystems[key] = system;
            }
        }

        public void UnregisterPaymentSystem(string key) { lock (_sync) _paymentSystems.Remove(key); }

        public List<string> GetPaymentSystems() { lock (_sync) return _paymentSystems.Keys.ToList(); }

        private IPaymentSystem SystemOf(PaymentType type)
        {
            lock (_sync) return type?.PaymentSystemKey != null && _paymentSystems.TryGetValue(type.PaymentSystemKey, out var system) ? system : null;
        }

        private PaymentType RequireType(Guid id) => Data.PaymentTypes.FirstOrDefault(t => t.Id == id) ?? throw new EntityNotFoundException($"Payment type {id} not found.");

        private Order RequireOrder(Guid id) => TryGetOrder(id) ?? throw new EntityNotFoundException($"Order {id} not found.");

        /// <summary>Changes an order in place (also a closed one: storno, payment data) and raises OrderChanged.</summary>
        private Order Change(Guid orderId, Action<Order> change, EntityEventType type = EntityEventType.Updated)
        {
            Order copy;
            lock (_sync)
            {
                if (!_orders.TryGetValue(orderId, out var order)) throw new EntityNotFoundException($"Order {orderId} not found.");
                var work = Copy(order);
                change(work);
                _orders[orderId] = work;
                copy = Copy(work);
            }
            NotifyOrder(copy, type);
            return copy;
        }

        private void RaisePaymentScreenUpdated(Order order)
        {
            if (PaymentScreenOrderId != order.Id) return;
            foreach (var listener in Listeners<IHostOperationListener>())
                Raise(() => listener.PaymentScreenUpdated(order.Id, order.PaymentList));
        }

        private static void RequireOpen(Order order)
        {
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted || order.Status == OrderStatus.DeletedEmpty)
                throw new ConstraintViolationException($"Order {order.Number} is {order.Status}.");
        }

        // ---- the payment screen ----
        /// <summary>The cashier goes to the payment screen of the order (NavigatingToPaymentScreen first; a plugin may refuse by throwing).</summary>
        public void ShowPaymentScreen(Guid orderId)
        {
            var order = RequireOrder(orderId);
            RequireOpen(order);
            CallListeners<IHostOperationListener>(l => l.NavigatingToPaymentScreen(order));
            lock (_sync) { PaymentScreenOrderId = orderId; CurrentOrderId = orderId; }
            RaiseScreenChanged(new PaymentScreen(order));
        }

        public void LeavePaymentScreen() { lock (_sync) PaymentScreenOrderId = null; }

        // ---- payment items ----
        /// <summary>
        /// Adds a payment item. A payment the cashier adds (not external) of a payment system's type first
        /// lets the system collect its data, and tells it the payment was added.
        /// </summary>
        public PaymentItem AddPayment(Guid userId, Guid orderId, Guid paymentTypeId, decimal sum, IPaymentItemAdditionalData data = null,
            bool external = false, bool readOnly = false, string externalId = null)
        {
            var type = RequireType(paymentTypeId);
            var order = RequireOrder(orderId);
            RequireOpen(order);
            var system = external ? null : SystemOf(type);
            var item = new PaymentItem { Id = Guid.NewGuid(), Sum = sum, TypeInfo = type, AdditionalData = data, IsExternal = external, IsReadOnly = readOnly, ExternalId = externalId };
            if (system != null) item.Context = system.CollectData(orderId, paymentTypeId, userId);
            order = Submit(userId, new List<EditCommand> { new EditCommand { Kind = "AddPayment", OrderId = orderId, Payment = item } }).Orders[orderId];
            if (system != null)
            {
                var context = system.OnPaymentAdded(order, order.PaymentList.First(p => p.Id == item.Id), userId);
                // the payment system may have removed the payment (e.g. no card for it)
                order = Change(orderId, o => { if (o.PaymentList.FirstOrDefault(p => p.Id == item.Id) is PaymentItem p) p.Context = context; });
            }
            RaisePaymentScreenUpdated(order);
            return order.PaymentList.FirstOrDefault(p => p.Id == item.Id);
        }

        /// <summary>Removes a payment item; one already paid (a prepay) is returned through its payment system first.</summary>
        public void DeletePayment(Guid userId, Guid orderId, Guid paymentId)
        {
            var order = RequireOrder(orderId);
            RequireOpen(order);
            var item = RequirePayment(order, paymentId);
            if (item.IsPaid) ReturnPayment(userId, order, item);
            RaisePaymentScreenUpdated(Submit(userId, new List<EditCommand> { new EditCommand { Kind = "DeletePayment", OrderId = orderId, ItemId = paymentId } }).Orders[orderId]);
        }

        public void ChangePaymentSum(Guid userId, Guid orderId, Guid paymentId, decimal sum)
        {
            if (RequirePayment(RequireOrder(orderId), paymentId).IsPaid) throw new ConstraintViolationException("A paid payment's sum can't be changed.");
            RaisePaymentScreenUpdated(Submit(userId, new List<EditCommand> { new EditCommand { Kind = "PaymentSum", OrderId = orderId, ItemId = paymentId, Amount = sum } }).Orders[orderId]);
        }

        private void PayItem(Guid userId, Order order, PaymentItem item, bool silently, bool prepay)
        {
            var system = SystemOf(item.TypeInfo);
            var transactionId = Guid.NewGuid();
            var context = system?.Pay(item.Sum, order, item, transactionId, userId, silently) ?? item.Context;
            Change(order.Id, o =>
            {
                var p = RequirePayment(o, item.Id);
                p.Status = PaymentStatus.Paid;
                p.TransactionId = transactionId;
                p.Context = context;
                p.IsPrepay |= prepay;
            });
        }

        private void ReturnPayment(Guid userId, Order order, PaymentItem item)
        {
            var system = SystemOf(item.TypeInfo);
            if (system == null) return;
            var context = system.ReturnPayment(item.Sum, order.Id, item.TypeInfo.Id, item.TransactionId ?? Guid.Empty, userId, item.Context);
            Change(order.Id, o => RequirePayment(o, item.Id).Context = context);
        }

        /// <summary>Pays one payment item of an open order at once (a prepay).</summary>
        public void ProcessPrepay(Guid userId, Guid orderId, Guid paymentId, bool silently)
        {
            var order = RequireOrder(orderId);
            RequireOpen(order);
            var item = RequirePayment(order, paymentId);
            if (item.IsPaid) throw new ConstraintViolationException("The payment is already paid.");
            PayItem(userId, order, item, silently, true);
        }

        /// <summary>
        /// Pays the order with its payment items: they must cover the order's sum (only cash may give change);
        /// each unpaid item is paid (its payment system's Pay or PaySilently), then BeforeDoCheque goes to the
        /// plugins before the cheque is printed (a plugin may refuse by throwing), then the order is closed.
        /// </summary>
        public void PayOrder(Guid userId, Guid orderId, bool silently)
        {
            var order = RequireOrder(orderId);
            RequireOpen(order);
            var rest = order.ResultSum - order.PaidSum;
            if (rest > 0) throw new ConstraintViolationException($"Order {order.Number}: payments {order.PaidSum:0.00} do not cover {order.ResultSum:0.00}.");
            if (rest < 0 && !order.PaymentList.Any(p => p.TypeInfo.Kind == PaymentTypeKind.Cash && p.Sum >= -rest))
                throw new ConstraintViolationException($"Order {order.Number}: payments exceed {order.ResultSum:0.00} and only cash gives change.");
            foreach (var item in order.PaymentList.Where(p => !p.IsPaid))
                PayItem(userId, order, item, silently, false);
            order = RequireOrder(orderId);
            CallListeners<IHostOperationListener>(l => l.BeforeDoCheque(order));
            lock (_sync) if (PaymentScreenOrderId == orderId) PaymentScreenOrderId = null;
            PrintFiscalCheque(orderId, false);
            Change(orderId, o => { o.Status = OrderStatus.Closed; o.CloseTime = DateTime.Now; o.CashierId = userId; });
        }

        public void BillOrder(Guid userId, Guid orderId)
        {
            var order = RequireOrder(orderId);
            if (order.Status != OrderStatus.New) throw new ConstraintViolationException($"Order {order.Number} is {order.Status}.");
            CallListeners<IHostOperationListener>(l => l.BeforeOrderBill(order, userId));
            Change(orderId, o => { o.Status = OrderStatus.Bill; o.BillTimeValue = DateTime.Now; });
        }

        public void CancelBill(Guid userId, Guid orderId)
        {
            if (RequireOrder(orderId).Status != OrderStatus.Bill) throw new ConstraintViolationException("The order has no bill.");
            Change(orderId, o => { o.Status = OrderStatus.New; o.BillTimeValue = null; });
        }

        /// <summary>Deletes an open order: BeforeDeleteOrder (a plugin may refuse by throwing), paid prepays returned.</summary>
        public void DeleteOrder(Guid userId, Guid orderId)
        {
            var order = RequireOrder(orderId);
            RequireOpen(order);
            CallListeners<IHostOperationListener>(l => l.BeforeDeleteOrder(order, userId));
            foreach (var item in order.PaymentList.Where(p => p.IsPaid))
                ReturnPayment(userId, order, item);
            lock (_sync) { if (CurrentOrderId == orderId) CurrentOrderId = null; if (PaymentScreenOrderId == orderId) PaymentScreenOrderId = null; }
            Change(orderId, o => o.Status = OrderStatus.Deleted, EntityEventType.Removed);
        }

        /// <summary>Storno of a closed order: each payment goes back through its payment system, the order is deleted, OrderStorned raised.</summary>
        public void StornoOrder(Guid userId, Guid orderId)
        {
            var order = RequireOrder(orderId);
            if (order.Status != OrderStatus.Closed) throw new ConstraintViolationException($"Order {order.Number} is not closed.");
            foreach (var item in order.PaymentList.Where(p => p.IsPaid))
                ReturnPayment(userId, order, item);
            order = Change(orderId, o => o.Status = OrderStatus.Deleted, EntityEventType.Removed);
            PrintFiscalCheque(orderId, true);
            CallListeners<IHostOperationListener>(l => l.OrderStorned(order, userId));
        }
    }

    /// <summary>A plugin's payment processor, kept in the plugin's domain; the host calls it through this.</summary>
    internal class PaymentSystem : MarshalByRefObject, IPaymentSystem
    {
        private readonly IPaymentProcessor _processor;
        private readonly PluginDomain _domain;
        public PaymentSystem(IPaymentProcessor processor, PluginDomain domain) { _processor = processor; _domain = domain; Key = processor.PaymentSystemKey; Name = processor.PaymentSystemName; }
        public override object InitializeLifetimeService() => null;
        public string Key { get; }
        public string Name { get; }

        private IPointOfSale PointOfSale => _domain.State.Data.PointsOfSale.FirstOrDefault();
        private static readonly IReceiptPrinter Printer = new ReceiptPrinter();

        public PaymentDataContext CollectData(Guid orderId, Guid paymentTypeId, Guid cashierId)
        {
            var context = new PaymentDataContext();
            _processor.CollectData(orderId, paymentTypeId, _domain.UserOf(cashierId), Printer, _domain.ViewManager, context);
            return context;
        }

        public PaymentDataContext OnPaymentAdded(Order order, PaymentItem item, Guid cashierId)
        {
            var context = item.Context.Clone();
            _processor.OnPaymentAdded(order, item, _domain.UserOf(cashierId), PluginContext.Operations, Printer, _domain.ViewManager, context);
            return context;
        }

        public PaymentDataContext Pay(decimal sum, Order order, PaymentItem item, Guid transactionId, Guid cashierId, bool silently)
        {
            var context = item.Context.Clone();
            if (silently && _processor.CanPaySilently(sum, order.Id, item.TypeInfo.Id, context))
                _processor.PaySilently(sum, order, item, transactionId, PointOfSale, _domain.UserOf(cashierId), Printer, context);
            else
                _processor.Pay(sum, order, item, transactionId, PointOfSale, _domain.UserOf(cashierId), PluginContext.Operations, Printer, _domain.ViewManager, context);
            return context;
        }

        public PaymentDataContext ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Guid cashierId, PaymentDataContext data)
        {
            var context = data.Clone();
            _processor.ReturnPayment(sum, orderId, paymentTypeId, transactionId, PointOfSale, _domain.UserOf(cashierId), Printer, _domain.ViewManager, context);
            return context;
        }
    }

    [Serializable]
    public class ReceiptPrinter : IReceiptPrinter { }

    internal class NavigatingToPaymentScreenContext : INavigatingToPaymentScreenOperationContext { }

    internal class PaymentScreenUpdatedContext : IPaymentScreenUpdatedContext
    {
        public Guid OrderId { get; set; }
        public IReadOnlyList<IPaymentItem> Payments { get; set; }
    }

    public partial class PluginDomain : IHostOperationListener
    {
        internal IViewManager ViewManager => new ConsoleViewManager(State);
        internal IUser UserOf(Guid id) => State.Data.TryGetUser(id);

        void IHostOperationListener.BeforeOrderBill(Order order, Guid userId) => _beforeOrderBill.OnNext((order, UserOf(userId), PluginContext.Operations, ViewManager));
        void IHostOperationListener.BeforeDoCheque(Order order) => _beforeDoCheque.OnNext((order, order.PaymentList, PluginContext.Operations, ViewManager));
        void IHostOperationListener.BeforeDeleteOrder(Order order, Guid userId) => _beforeDeleteOrder.OnNext((order, UserOf(userId), ViewManager));
        void IHostOperationListener.NavigatingToPaymentScreen(Order order)
            => _navigatingToPaymentScreen.OnNext((order, State.Data.PointsOfSale.FirstOrDefault(), PluginContext.Operations, ViewManager, new NavigatingToPaymentScreenContext()));
        void IHostOperationListener.PaymentScreenUpdated(Guid orderId, List<PaymentItem> payments)
            => _paymentScreenUpdated.OnNext((new PaymentScreenUpdatedContext { OrderId = orderId, Payments = payments }, ViewManager));
        void IHostOperationListener.OrderStorned(Order order, Guid userId) => _orderStorned.OnNext((order, userId, UserOf(userId)));
    }

    internal partial class OperationService
    {
        /// <summary>
        /// This stub ignores canProcessPaymentReturnWithoutOrder and fiscalPaymentTypeGroup and
        /// keeps each system by its key alone; the returned handle only unregisters that key, so a
        /// second registration under the same key throws until the first is disposed.
        /// </summary>
        IDisposable IOperationService.RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder, FiscalPaymentTypeGroup fiscalPaymentTypeGroup)
        {
            State.RegisterPaymentSystem(new PaymentSystem(paymentProcessor, _domain));
            var key = paymentProcessor.PaymentSystemKey;
            return new Disposable(() => State.UnregisterPaymentSystem(key));
        }

        IPaymentItem IOperationService.AddPaymentItem(decimal sum, IPaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials)
            => State.AddPayment(credentials.UserId, order.Id, paymentType.Id, sum, data);
        /// <summary>
        /// organizationPaymentDetails is ignored in this stub: the item keeps only data, readOnly
        /// and externalId.
        /// </summary>
        IPaymentItem IOperationService.AddExternalPaymentItem(decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails, IPaymentType paymentType, IOrder order, ICredentials applyingUser, string externalId)
            => State.AddPayment(applyingUser.UserId, order.Id, paymentType.Id, sum, data, true, readOnly, externalId);
        IPaymentItem IOperationService.AddExternalFiscalizedPaymentItem(decimal sum, IPaymentItemAdditionalData data, IPaymentType paymentType, IOrder order, ICredentials credentials)
            => State.AddPayment(credentials.UserId, order.Id, paymentType.Id, sum, data, true);
        void IOperationService.DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials) => State.DeletePayment(credentials.UserId, order.Id, paymentItem.Id);
        void IOperationService.DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials) => State.DeletePayment(credentials.UserId, order.Id, paymentItem.Id);
        /// <summary>
        /// Only sum reaches the order in this stub; tipsSum and sumForFiscalization are ignored.
        /// </summary>
        void IOperationService.ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? sumForFiscalization, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
            => State.ChangePaymentSum(credentials.UserId, order.Id, paymentItem.Id, sum);
        // a plugin's own call pays without the cashier: payment systems that can pay silently do
        void IOperationService.ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials) => State.ProcessPrepay(credentials.UserId, order.Id, paymentItem.Id, true);
        /// <summary>
        /// printCheque is ignored in this stub: State.PayOrder always prints the fiscal cheque
        /// before it closes the order, even when a plugin passes false.
        /// </summary>
        void IOperationService.PayOrder(IOrder order, bool printCheque, ICredentials credentials) => State.PayOrder(credentials.UserId, order.Id, true);
        /// <summary>
        /// billNumber is ignored in this stub: BillOrder only sets the status and the bill time.
        /// </summary>
        void IOperationService.BillOrder(IOrder order, int? billNumber, ICredentials credentials) => State.BillOrder(credentials.UserId, order.Id);
        void IOperationService.CancelBill(IOrder order, ICredentials credentials) => State.CancelBill(credentials.UserId, order.Id);
        void IOperationService.CancelBill(ICredentials credentials, IOrder order) => State.CancelBill(credentials.UserId, order.Id);
        void IOperationService.DeleteOrder(IOrder order, ICredentials credentials) => State.DeleteOrder(credentials.UserId, order.Id);

        bool IOperationService.TryEditCurrentPaymentScreen(Action<(IPaymentScreenUpdatedContext context, IOperationService os, IViewManager vm)> action)
        {
            var id = State.PaymentScreenOrderId;
            if (id == null) return false;
            var order = State.TryGetOrder(id.Value);
            action((new PaymentScreenUpdatedContext { OrderId = order.Id, Payments = order.PaymentList }, this, _domain.ViewManager));
            return true;
        }
    }
}

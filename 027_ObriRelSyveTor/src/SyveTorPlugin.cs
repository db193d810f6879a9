/*
 * Connects the front-office plugin host to the SyveTor loyalty service. When an order closes, it
 * builds a closed-order request from discount data kept in the order's external data, stores that
 * request on the order and sends it. A storno or delete of such an order sends a refund instead.
 * Failed sends are kept in collections of a local database file, and a 15-second timer retries
 * them. The handlers share static state: a persisted set of orders being processed, an in-memory
 * list of refunded orders and a flag for a closed cafe session.
 */
using BeOpen.Binaries.ExternalOperations.RPC;
using ObriRel.SyveTor.Exceptions;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Security.Cryptography;
using Get.Common.Cache;
using Resto.Front.Api.Attributes;
using ObriRel.SyveTor.DTOs;

namespace ObriRel.SyveTor
{
    [PluginLicenseModuleId(21016318)]
    public class SyveTorPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Holds the database, the API client, the notification subscriptions, the timer and the
        /// kiosk component, and Dispose releases them in the order they were added.
        /// </summary>
        private readonly List<IDisposable> _disposable;

        /// <summary>
        /// Obtained by PIN from settings when the type is initialized, and used for every
        /// SubmitChanges and external-data write; an exception thrown here surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        internal static ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoPin);

        /// <summary>
        /// Static so the static CancelPayment can reach it; it is assigned inside the constructor's
        /// disposable list, so it is null until an instance has been built.
        /// </summary>
        internal static ApiClient SyveTorApiClient;

        /// <summary>
        /// Holds the serialized closed-order request written by OrderClosed; CancelPayment refunds
        /// only orders that carry it.
        /// </summary>
        public const string ExternalDataOrder = "LP_EXT_DATA_ORDER";
        /// <summary>
        /// Holds the serialized pair of QrResponse and a map from gift item id to product id (see
        /// TestIdent); OrderClosed ignores orders that lack it.
        /// </summary>
        public const string ExternalDataCheckin = "LP_EXT_DATA_CHECKIN";
        /// <summary>
        /// Holds JSON of a dictionary from Guid to a list of DiscountDTO, which OrderClosed turns
        /// into the request.
        /// </summary>
        public const string ExternalDataOrderDiscounts = "LP_EXT_DATA_OrderDiscounts";
        public const string LoyalityPlantExternalDataKey = "LP_EXT_DATA_QrResponse";

        private ExternalOperations _externalOperations;
        private Helpers _helpers;

        /// <summary>
        /// Opened when the type is initialized and shared by all instances, like the collections
        /// built from it below.
        /// </summary>
        private static DataBase _database = new DataBase($"{PluginContext.Integration.GetDataStorageDirectoryPath()}SyveTor.db", "DATABASE_PASSWORD_PLACEHOLDER");
        /// <summary>
        /// Closed-order requests that failed to send, keyed by order id, waiting for SendQuery.
        /// </summary>
        private static LiteDatabaseCollection<Guid, OrderClosedRequest> _notSendedClosedOrdersInfos = _database.CreateNewCollection<Guid, OrderClosedRequest>("NotSendedClosedOrdersInfos");
        /// <summary>
        /// Refund requests that failed to send, keyed by the id of the order that triggered the
        /// refund, which for a storno differs from the id inside the request.
        /// </summary>
        private static LiteDatabaseCollection<Guid, OrderRefundRequest> _notSendedRefunds = _database.CreateNewCollection<Guid, OrderRefundRequest>("NotSendedRefunds");
        /// <summary>
        /// Order ids whose close is being handled; entries are found by value and removed by their
        /// key, because their key is separate from the id they hold.
        /// </summary>
        private static LiteDatabaseCollection<Guid> _processingOrdersIds = _database.CreateNewCollection<Guid>("ProcessingOrdersIds");
        /// <summary>
        /// Kept only in memory, so after a restart CancelPayment no longer knows about earlier
        /// refunds.
        /// </summary>
        private static readonly List<Guid> _refundedOrders = new List<Guid>();

        /// <summary>
        /// While true, both OrderClosed and CancelPayment return at once without sending.
        /// </summary>
        static bool _isCafeSessionClosed = false;
        public SyveTorPlugin()
        {
            _externalOperations = new ExternalOperations();
            _helpers = new Helpers();
            // Subscriptions start as soon as each entry is created, so notifications can arrive
            // before the constructor finishes.
            _disposable = new List<IDisposable>
            {
                _database,
                (SyveTorApiClient = new ApiClient()),
                PluginContext.Notifications.OrderChanged
                    .Where(x => x.Entity.Status == OrderStatus.Closed)
                    .Select(x => x.Entity)
                    .Subscribe(OrderClosed),
                PluginContext.Notifications.BeforeDeleteOrder
                .Subscribe(OrderDeleted),
                PluginContext.Notifications.OrderStorned
                    .Subscribe(OnReturnOrder),
                PluginContext.Notifications.CafeSessionClosing
                    .Subscribe(_ => { _isCafeSessionClosed = true; }),
                PluginContext.Notifications.CafeSessionOpening
                    .Subscribe(_ => { _isCafeSessionClosed = false; }),
                new Timer(SendQuery, null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15))
            };

            // Registers the kiosk loyalty component under the configured service name and wraps
            // the same ExternalOperations instance used by the QR button.
            var _brirariaSyveTorComponent = Get.Component.KioskExternalOperations.Handlers.BrirariaRecipient
                .RegisterBrirariaLoyaltyComponent(Properties.Settings.Default.ExternalOperationsServiceName, new Get.Component.KioskExternalOperations.Models.Loyalty.LoyaltyExternalOperations(_externalOperations));

            _disposable.Add(_brirariaSyveTorComponent);
        }

        /// <summary>
        /// This runs on the timer every 15 seconds and retries sends that failed in OrderClosed or
        /// CancelPayment. An entry leaves its queue only after a successful send. A closed-order
        /// entry also leaves when the service rejects it with SyveTorException; other errors
        /// leave the entry in place for the next tick.
        /// </summary>
        private void SendQuery(object state)
        {
            foreach (var i in _notSendedClosedOrdersInfos.GetAll())
            {
                PluginContext.Log.Info($"Resend closed order({i.Key})");
                try
                {
                    SyveTorApiClient.SendClosedOrder(i.Value);
                    _notSendedClosedOrdersInfos.Remove(i.Key);
                }
                catch (SyveTorException)
                {
                    _notSendedClosedOrdersInfos.Remove(i.Key);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                }
            }
            // Unlike closed orders, a refund is never dropped on SyveTorException, so a
            // refund the service keeps rejecting is retried on every tick.
            foreach (var i in _notSendedRefunds.GetAll())
            {
                PluginContext.Log.Info($"Resend refunded order({i.Key})");
                try
                {
                    SyveTorApiClient.SendDeletedOrder(i.Value);
                    _notSendedRefunds.Remove(i.Key);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                }
            }
        }

        /// <summary>
        /// Shows a keyboard dialog and takes the code from whichever result type comes back (card
        /// track 2, barcode or typed text); any other result leaves the code empty, and it is still
        /// passed to TryIdentify.
        /// </summary>
        private void ScanQRButtonPushed((IOrder order, IOperationService op, IViewManager vm) tuple)
        {
            var dialogResult = tuple.vm.ShowExtendedKeyboardDialog(
                caption: "Scan QR",
                defaultText: "",
                hideText: true,
                maxLength: Int32.MaxValue,
                lockAlphabet: false,
                lockNumbers: false,
                shufflePositions: true,
                lockClear: true,
                initialText: null,
                keyBoardCharacterTable: null);

            string qr = string.Empty;
            if (dialogResult is CardInputDialogResult cardData)
                qr = cardData.Track2;
            else if (dialogResult is BarcodeInputDialogResult qrData)
                qr = qrData.Barcode;
            else if (dialogResult is StringInputDialogResult qrStringData)
                qr = qrStringData.Result;

            _externalOperations.TryIdentify(tuple.order.Id, qr, tuple.op);
        }

        /// <summary>
        /// For every product or compound item, adds a gift item through Helpers with a fixed price
        /// for the order's first guest, all in one edit session. After the submit, it resolves the
        /// stubs to the new item ids.
        /// </summary>
        private void AddDishButtonPushed((IOrder order, IOperationService op, IViewManager vm) tuple)
        {
            try
            {
                var giftGuids = new List<Guid>();

                var gifts = new List<object>();
                var order = tuple.order;
                // The stubs returned by AddGiftOrderItem can be resolved to real items only
                // through the result of SubmitChanges on this same session.
                var editSession = tuple.op.CreateEditSession();
                foreach (var item in order.Items)
                {
                    if (item is IOrderProductItem productItem)
                    {
                        gifts.Add(_helpers.AddGiftOrderItem(new MenuItemDTO
                        {
                            ItemNumber = productItem.Product.Number,
                            Price = 22.0m,
                            Quantity = 5,
                            Modifiers = new List<MenuItemDTO> { }
                        }, editSession, order, order.Guests.First()));
                    }
                    else if (item is IOrderCompoundItem compoundItem)
                    {
                        // Unlike the product branch, no Quantity is set for compound items.
                        gifts.Add(_helpers.AddGiftOrderItem(new MenuItemDTO
                        {
                            ItemNumber = compoundItem.PrimaryComponent.Product.Number,
                            Price = 77.0m,
                            Modifiers = new List<MenuItemDTO> { }
                        }, editSession, order, order.Guests.First()));
                    }
                }

                var submittedOrder = tuple.op.SubmitChanges(editSession, _credentials);

                foreach (var gift in gifts)
                {
                    if (gift is INewOrderProductItemStub productStub)
                    {
                        giftGuids.Add(submittedOrder.Get(productStub).Id);
                    }
                    else if (gift is INewOrderCompoundItemStub comboStub)
                    {
                        giftGuids.Add(submittedOrder.Get(comboStub).Id);
                    }
                }

                order = tuple.op.GetOrderById(order.Id); // Обновление заказа после submit'a
                Console.WriteLine();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }


        }

        /// <summary>
        /// Static, so both notification handlers and other code can call it. It skips the refund
        /// while the session is closed or when the refund was already sent. It then sends an
        /// OrderRefundRequest for the original order, and on failure it queues the request for
        /// SendQuery.
        /// </summary>
        public static void CancelPayment(IOrder order, string source)
        {
            if (_isCafeSessionClosed)
                return;

            // A refund that already went out is skipped only when the order is not in the
            // processing set, which a sent refund leaves until the order is closed again. This lets
            // a storno and a delete of the same order, whether by its own id or the storned one,
            // share a single send.
            if (_refundedOrders.Contains(order.Id) || (order.StornedOrderId.HasValue && _refundedOrders.Contains(order.StornedOrderId.Value)))
                if (!_processingOrdersIds.GetAllEntities().Contains(order.Id))
                    return;

            PluginContext.Log.Info($"Send CancelPayment [{source}]. Order #{order.Number}[{order.Id}][{order.StornedOrderId}]");

            // Blocks the notifying thread for five seconds before the external data is read.
            Thread.Sleep(5000);

            // Only orders that OrderClosed marked with a stored request are refunded.
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataOrder)))
                return;

            OrderRefundRequest orderRefundRequest = null;
            // A storno order points to the order it reverses, so the refund names the original;
            // for example, a storno S of order O sends O's id, while an ordinary delete sends its
            // own id.
            Guid orderGuid = order.StornedOrderId ?? order.Id;
            try
            {
                orderRefundRequest = new OrderRefundRequest(orderGuid);
                SyveTorApiClient.SendDeletedOrder(orderRefundRequest);
                // Records the triggering id, which is S for a storno, so the check above also
                // matches a later call for O through StornedOrderId.
                _refundedOrders.Add(order.Id);
                _processingOrdersIds.Remove(_processingOrdersIds.GetAll().FirstOrDefault(e => e.Value == order.Id).Key);
                PluginContext.Log.Info($"Successfully cancelled payment for order #{order.Number}([{order.Id}][{order.StornedOrderId}])");
            }
            catch (Exception ex)
            {
                // The request is null only when its constructor threw, and then nothing is queued;
                // otherwise the request replaces any queued one under the same order id.
                if (orderRefundRequest != null)
                    _notSendedRefunds.AddOrUpdate(order.Id, orderRefundRequest);
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Catches everything so that a failure reaches only the log and is not thrown back into
        /// the notification subscription.
        /// </summary>
        private void OnReturnOrder((IOrder order, Guid orderGuid, IUser user) tuple)
        {
            try
            {
                CancelPayment(tuple.order, nameof(OnReturnOrder));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        private void OrderDeleted((IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            try
            {
                CancelPayment(tuple.order, nameof(OrderDeleted));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Handles each closed order once, on the notification thread. It marks the order as
        /// processing and checks for loyalty check-in data. It then builds the request from the
        /// stored discounts, saves it on the order and sends it, and queues the request for
        /// SendQuery when the send fails.
        /// </summary>
        private void OrderClosed(IOrder order)
        {
            try
            {
                if (_isCafeSessionClosed)
                    return;

                // Deduplicates close notifications; the id stays in the set after a successful
                // send, so the order is not sent again until CancelPayment or an early exit
                // removes it.
                if (_processingOrdersIds.GetAllEntities().Contains(order.Id))
                    return;
                _processingOrdersIds.Add(order.Id);

                Thread.Sleep(5000);

                if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataCheckin)))
                {
                    // Not a loyalty order: its id leaves the processing set (the stored entry, found
                    // by its value), so a later close of the order is processed again.
                    _processingOrdersIds.Remove(_processingOrdersIds.GetAll().FirstOrDefault(e => e.Value == order.Id).Key);
                    return;
                }

                PluginContext.Log.Info($"Closed order #{order.Number}({order.Id})");
                bool resend;
                // Repeats only when resend was set by EntityAlreadyInUseException, with no limit
                // on how many times.
                do
                {
                    OrderClosedRequest orderClosedRequest = null;
                    resend = false;
                    try
                    {
                        var orderId = order.Id;
                        // The order passed to the handler may be stale after the five-second wait,
                        // so it is fetched again; null means it no longer exists.
                        order = PluginContext.Operations.TryGetOrderById(orderId); // Обновление заказа после submit'a
                        if (order == null)
                        {
                            _processingOrdersIds.Remove(_processingOrdersIds.GetAll().FirstOrDefault(e => e.Value == orderId).Key);
                            return;
                        }
                        var orderDiscountsString = order.TryGetOrderExternalDataByKey(ExternalDataOrderDiscounts);
                        if (!string.IsNullOrEmpty(orderDiscountsString))
                        {
                            var orderDiscounts = JsonConvert.DeserializeObject<Dictionary<Guid, List<DiscountDTO>>>(orderDiscountsString);
                            if (orderDiscounts != null)
                            {

                                orderClosedRequest = new OrderClosedRequest(order, orderDiscounts);

                                // The request is stored on the order before the send, so
                                // CancelPayment can still refund the order when the send fails and
                                // the request is queued.
                                PluginContext.Operations.AddOrderExternalData(ExternalDataOrder, JsonConvert.SerializeObject(orderClosedRequest), false, order, _credentials);
                                SyveTorApiClient.SendClosedOrder(orderClosedRequest);
                                Thread.Sleep(TimeSpan.FromSeconds(5));
                                // Leaves the whole method and keeps the id in the processing set.
                                return;
                            }
                            else
                            {
                                // Nothing is sent or queued, and the id stays in the processing
                                // set, so later close notifications for this order are ignored.
                                PluginContext.Log.Warn($"Order {order.Number} don't send, because order items discount dictionary equals null!");
                            }
                        }
                        else
                        {
                            PluginContext.Log.Warn($"Order {order.Number} don't send, because order items discount external data is empty!");
                        }

                    }
                    catch (EntityAlreadyInUseException)
                    {
                        PluginContext.Log.Error("Got SyveTorException in OrderClosed");
                        resend = true;
                        Thread.Sleep(5000);
                    }
                    catch (SyveTorException)
                    {
                        PluginContext.Log.Error("Got SyveTorException in OrderClosed");
                        if (_notSendedClosedOrdersInfos.Contains(order.Id))
                        {
                            _notSendedClosedOrdersInfos.Remove(order.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The request is null when the failure came before it was built, for
                        // example while reading the order or parsing the discounts, and then
                        // nothing is queued.
                        if (orderClosedRequest != null)
                        {
                            _notSendedClosedOrdersInfos.AddOrUpdate(order.Id, orderClosedRequest);
                        }

                        PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(OrderClosed)}", ex);
                    }
                }
                while (resend);
            }

            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(OrderClosed)}", ex);
            }
        }

        /// <summary>
        /// Builds a fixed QrResponse, adds a gift product to the first open order and writes
        /// check-in data as a real identification would. It then logs the RPC response it would
        /// return.
        /// </summary>
        private void TestIdent((IViewManager vm, IReceiptPrinter rp) tuple)
        {
            var operations = PluginContext.Operations;

            // Parsed from a fixed literal instead of being received from the service.
            var qrResponse = JsonConvert.DeserializeObject<QrResponse>("{\"accepted\":true,\"menuItems\":[],\"discounts\":[],\"messages\":[{\"type\":\"info\",\"code\":201,\"text\":\"    .      . \"}],\"customer\":{\"syveTorId\":9932675,\"customerName\":\"\",\"customerEmail\":null},\"payment\":null,\"hasEverRewardedPoints\":true,\"maxPointsPercent\":null}");
            var gifts = new Dictionary<Guid, Guid>();

            // First throws when no order is open.
            var order = PluginContext.Operations.GetOrders(false, false).First(x => !x.CloseTime.HasValue);
            var checkinData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, ExternalDataCheckin);

            var hasCheckin = !string.IsNullOrEmpty(checkinData);
            if (hasCheckin)
                gifts = JsonConvert.DeserializeObject<(QrResponse, Dictionary<Guid, Guid>)>(checkinData).Item2;

            // First throws when no product matches, so whenever execution goes past this line the
            // id has a value.
            Guid? giftProductId = PluginContext.Operations.GetActiveProducts().First(x => x.Price != 0m && x.Name == " ").Id;

            var additionalInfo = new List<Dictionary<string, object>>();

            if (giftProductId.HasValue)
            {
                if (qrResponse.MenuItems == null || qrResponse.MenuItems.Count == 0)
                {
                    var product = PluginContext.Operations.GetProductById(giftProductId.Value);
                    qrResponse.MenuItems = new List<MenuItemDTO> { new MenuItemDTO(product) };
                }
            }

            if (qrResponse.MenuItems != null && qrResponse.MenuItems.Count > 0)
            {
                var giftStubs = new List<object>();
                var editSession = PluginContext.Operations.CreateEditSession();
                foreach (var menuItem in qrResponse.MenuItems)
                {
                    try
                    {
                        // A failure on one item is logged and skipped, so the other gifts still go
                        // into the session.
                        giftStubs.Add(_helpers.AddGiftOrderItem(menuItem, editSession, order, order.Guests.First()));
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Warn($"{ex}");
                    }
                }

                ISubmittedEntities submittedEntities = null;
                try
                {
                    submittedEntities = PluginContext.Operations.SubmitChanges(editSession, _credentials);
                }
                catch (Exception ex)
                {
                    // When the submit fails, the operator sees an error and no gift ids are
                    // recorded.
                    PluginContext.Operations.AddErrorMessage(string.Format(Properties.Resources.Error_AddGiftsToOrder, order.Number), "SyveTor", null);
                    PluginContext.Log.Warn($"{ex}");
                    submittedEntities = null;
                }

                if (giftStubs.Count > 0 && submittedEntities != null)
                {
                    foreach (var giftStub in giftStubs)
                    {
                        if (giftStub is INewOrderProductItemStub productStub)
                        {
                            var productItem = submittedEntities.Get(productStub);
                            // Dictionary.Add throws on a key already present, for example an item
                            // id carried over from earlier check-in data.
                            gifts.Add(productItem.Id, productItem.Product.Id);
                            additionalInfo.Add(new Dictionary<string, object>
                            {
                                { "operation", "Display" },
                                { "type", "Popup" },
                                { "dataType", "Product" },
                                { "data", productItem.Product.Id },
                                { "header", string.Format(Properties.Resources.Header, qrResponse.Customer.CustomerName) },
                                { "footer", string.Format(Properties.Resources.FooterGift, productItem.Product.Name) }
                            });
                        }
                        else if (giftStub is INewOrderCompoundItemStub comboStub)
                        {
                            var compoundItem = submittedEntities.Get(comboStub);
                            gifts.Add(compoundItem.Id, compoundItem.PrimaryComponent.Product.Id);
                            additionalInfo.Add(new Dictionary<string, object>
                            {
                                { "Operation", "Display" },
                                { "Type", "Popup" },
                                { "DataType", "Combo" },
                                { "Data", compoundItem.PrimaryComponent.Product.Id },
                                { "Header", string.Format(Properties.Resources.Header, qrResponse.Customer.CustomerName) },
                                { "Footer", string.Format(Properties.Resources.FooterGift, compoundItem.PrimaryComponent.Product.Name) }
                            });
                        }
                    }
                }
            }

            // The existing check-in entry is deleted before the new one is added, with the order
            // fetched again after each change so the next call gets the current order.
            if (hasCheckin)
            {
                order = operations.GetOrderById(order.Id);
                operations.DeleteOrderExternalData(ExternalDataCheckin, order, _credentials);
                order = operations.GetOrderById(order.Id);
            }

            // Stored as the same tuple shape that is deserialized above and read by OrderClosed.
            operations.AddOrderExternalData(ExternalDataCheckin, JsonConvert.SerializeObject((qrResponse, gifts)), false, order, _credentials);

            var response = new RpcResponse
            {
                Success = true,
                Params = new Dictionary<string, object>
                {
                    { "customerId", qrResponse.Customer.SyveTorId },
                    { "customerName", qrResponse.Customer.CustomerName },
                    { "wallet", null },
                    { "pointsEnabled", 0 },
                    { "lockCode", "" },
                    { "additionalInfo", additionalInfo },
                    { "gifts", gifts }
                }
            };

            // The response is only logged, not sent anywhere.
            PluginContext.Log.Info(" <- <- Response to ext plugin:\n" + JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Releases everything in _disposable in the order it was added, starting with the
        /// database.
        /// </summary>
        public void Dispose()
        {
            // Null entries are skipped. The registered BRIRARIA component may be null.
            foreach (var i in _disposable)
                i?.Dispose();
        }
    }
}

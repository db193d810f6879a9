/*
 * Watches the front host's notifications for closed table orders, closed reserves and every
 * delivery order change, turns each into an order DTO, and posts it through VeltetecApiClient to
 * an endpoint path. Each DTO carries the order sum and the part paid with configured bonus payment
 * types, which LoadBonusPaymentTypes collects once at construction. When IsUseTransport is true,
 * guest wallet balances are fetched through IikoTrnApiClient, first by phone and then by card
 * number. For deliveries, a status is derived from the delivery status and the kitchen item
 * statuses, and the last status chosen for each order is kept in a file-backed cache that shapes
 * the next choice. Cafe session opening and closing set a static flag that decides whether
 * delivery changes are sent at all.
 */
using Get.Common.Cache;
using SymeVo.Veltetec.ApiClients;
using SymeVo.Veltetec.Dtos;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SymeVo.Veltetec
{
    /// <summary>
    /// Declares the license module the plugin is registered under.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class VeltetecPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Static switch read by all three handlers before any wallet lookup. It starts true, and
        /// the constructor clears it when TransportApiKey is empty or TransportOrgId does not parse
        /// as a GUID.
        /// </summary>
        public static bool IsUseTransport { get; set; } = true;

        /// <summary>
        /// Payment types whose payments count toward BonusSum, matched by Id. While the list is
        /// empty, every handler reports a bonus sum of 0.
        /// </summary>
        public List<IPaymentType> bonusPaymentTypes = new List<IPaymentType>();

        /// <summary>
        /// Holds every notification subscription made in the constructor so that Dispose can
        /// release them together.
        /// </summary>
        private static CompositeDisposable _subscriptions;
        /// <summary>
        /// Starts true, is cleared by CafeSessionClosing and set again by CafeSessionOpening.
        /// OnDeliveryOrderChange reads it only after its delay, so the value at that later moment
        /// decides whether anything is sent.
        /// </summary>
        private static bool _activateSendingDelivery = true;

        /// <summary>
        /// Read once from settings. OnDeliveryOrderChange sleeps this many seconds before
        /// re-reading an order that is not yet closed or deleted.
        /// </summary>
        private readonly int delayInSeconds = Properties.Settings.Default.DelayInSeconds;
    
        /// <summary>
        /// Maps a delivery order id to the last status GetCurrentDeliveryStatus chose, backed by
        /// DeliveryStatusCache.json in the plugin data storage directory. As a field initializer it
        /// runs before the constructor body, so its exceptions are outside the constructor's try.
        /// </summary>
        private readonly SerializableCache<Guid, VeltetecDeliveryStatus> _deliveryStatusCache = new SerializableCache<Guid, VeltetecDeliveryStatus>(
                                      Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                                                                          "DeliveryStatusCache.json"));
        
        /// <summary>
        /// Wires up global exception logging and the notification subscriptions, validates the
        /// transport settings, logs the configuration and loads the bonus payment types. The order
        /// matters: an exception partway through skips every later step.
        /// </summary>
        public VeltetecPlugin()
        {
            // Any exception is logged and swallowed, so the plugin stays loaded with whatever
            // setup finished before the failure.
            try
            {
                // Both global handlers only write to the plugin log.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                // Orders and reserves pass only when closed and the event is not a removal.
                // Delivery changes pass unfiltered, so one delivery order can be processed many
                // times as it changes.
                var subscriptions = new CompositeDisposable
                {
                    PluginContext.Notifications.OrderChanged
                        .Where(o => o.Entity.Status == OrderStatus.Closed && 
                                    o.EventType != EntityEventType.Removed)
                        .Subscribe(o => { OnOrderClosed(o.Entity); }),
                    PluginContext.Notifications.ReserveChanged
                        .Where(o => o.Entity.Status == ReserveStatus.Closed &&
                                    o.EventType != EntityEventType.Removed)
                        .Subscribe(o => { OnReserveClosed(o.Entity); }),
                    PluginContext.Notifications.DeliveryOrderChanged
                        .Subscribe(d =>
                        {
                            // Runs inside the notification callback. The handler may sleep for
                            // delayInSeconds before returning.
                            OnDeliveryOrderChange(d.Entity);
                        }),
                    PluginContext.Notifications.CafeSessionClosing
                        .Subscribe(OnCafeSessionClosed),
                    PluginContext.Notifications.CafeSessionOpening
                        .Subscribe(OnCafeSessionOpened)
                };
                // Stored in the static field so Dispose can release these subscriptions.
                _subscriptions = subscriptions;
                
                CheckInternetConnectionTimer.SetTimer(60000);

                // For example, a TransportOrgId of "abc" fails Guid.TryParse, so wallet lookups
                // are switched off even when an API key is present.
                if (string.IsNullOrEmpty(Properties.Settings.Default.TransportApiKey) ||
                    !Guid.TryParse(Properties.Settings.Default.TransportOrgId, out var _))
                {
                    IsUseTransport = false;
                    PluginContext.Log.Warn("Iiko transport setting in plugin config is incorrect, " + 
                                             "information about guest wallet balances unavailable!");
                }
                else
                {
                    PluginContext.Log.Info("Iiko transport setting is valid, " +
                                             "information about guest wallet balances available!");
                }
                // The API key is never written to the log; it appears only as "<empty>" or "***".
                PluginContext.Log.Info(
                    $"Config parameters: " +
                    $"\nVeltetecAddress: {Properties.Settings.Default.VeltetecAddress}" +
                    $"\nVeltetecPlaceId: {Properties.Settings.Default.VeltetecPlaceId}" +
                    $"\nTransportApiKey: {(string.IsNullOrEmpty(Properties.Settings.Default.TransportApiKey) ? "<empty>" : "***")}" +
                    $" \nTransportOrgId: {Properties.Settings.Default.TransportOrgId}"+
                    $"\nIgnoreSslError: {Properties.Settings.Default.IgnoreSslError}");

                PluginContext.Operations.AddNotificationMessage("Плагин Veltetec успешно запущен!", "VeltetecPlugin");

                // Runs last, so a failure in the setup above leaves the bonus list empty.
                LoadBonusPaymentTypes();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error in plugin constructor:\n{e}");
            }
        }
        
        /// <summary>
        /// Rebuilds bonusPaymentTypes from the PaymentTypeBonusIds setting, looking each id up one
        /// by one. Bad or unknown ids raise an on-screen error and a log entry, and the final list
        /// is logged.
        /// </summary>
        private void LoadBonusPaymentTypes()
        {
            try
            {
                // This filtered list is only written to the log; matching against the settings
                // goes through TryGetPaymentTypeById below.
                var paymentTypes = PluginContext.Operations.GetPaymentTypes()
                                                           .Where(x => x.IsEnabled && !x.IsHidden)
                                                           .ToList();
                
                //IIko bug fix! Disabled or hidden payment types were coming into the response
                LogPaymentTypes(paymentTypes);

                // When the setting is null, the list keeps its initial empty state and no error is
                // shown.
                var paymentTypeIds = Properties.Settings.Default.PaymentTypeBonusIds;
                if (paymentTypeIds != null)
                {
                    // The list is rebuilt only when the setting exists. The Any() call below
                    // relies on it having been created.
                    bonusPaymentTypes = new List<IPaymentType>();
                    // Each entry takes one of three paths. An entry that is not a GUID, such as
                    // "abc", shows an error. Guid.Empty is skipped without any message. A valid
                    // GUID is looked up and either added or reported as not found.
                    foreach (string paymentType in paymentTypeIds)
                    {
                        if (Guid.TryParse(paymentType, out var guidPt))
                        {
                            // An all-zero GUID is passed over quietly, unlike an unparsable entry.
                            if (guidPt != Guid.Empty)
                            {
                                // Parses the same string again, giving the same value as guidPt.
                                var availablePaymentType = PluginContext.Operations
                                    .TryGetPaymentTypeById(Guid.Parse(paymentType));
                
                                if (availablePaymentType != null)
                                    bonusPaymentTypes.Add(availablePaymentType);
                                else
                                {
                                    PluginContext.Operations
                                        .AddErrorMessage(
                                            "Тип оплаты с ID " + paymentType +
                                            " не найден. Проверьте настройки конфигурационного файла", "VeltetecPlugin");
                                    PluginContext.Log.Error("Payment type with ID " + paymentType +
                                                            " not found. Check config file settings");
                                }
                            }
                        }
                        else
                        {
                            PluginContext.Operations
                                .AddErrorMessage(
                                    "Тип оплаты с ID " + paymentType +
                                    " не найден. Проверьте настройки конфигурационного файла", "VeltetecPlugin");
                            PluginContext.Log.Error("Payment type with ID " + paymentType +
                                                    " not found. Check config file settings");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception, the types added before the failure stay in the list and are
                // still logged below.
                PluginContext.Operations.AddErrorMessage(e.Message ?? "", "VeltetecPlugin");
                PluginContext.Log.Error(e.Message ?? "");
            }

            // Runs whether or not the lookup above failed, logging one "id : name" line per bonus
            // type.
            if (bonusPaymentTypes.Any())
            {
                PluginContext.Log.Info("Payment type bonus ids in the config:");
                
                foreach (var paymentType in bonusPaymentTypes)
                {
                    PluginContext.Log.Info($"{paymentType.Id} : {paymentType.Name}");
                }
            }
        }
        
        /// <summary>
        /// Writes a header followed by one "id : name" line per payment type as a single log entry.
        /// </summary>
        private void LogPaymentTypes(IEnumerable<IPaymentType> paymentTypes)
        {
            var str = "=========== PAYMENT TYPES ===========\n" + string.Join("\n",
                paymentTypes.Select(pt => $"{pt.Id} : {pt.Name}"));
            PluginContext.Log.Info(str);
        }

        /// <summary>
        /// Re-enables sending of delivery changes when a cafe session opens.
        /// </summary>
        private void OnCafeSessionOpened((IReceiptPrinter Printer, Resto.Front.Api.UI.IViewManager ViewManager) obj)
        {
            _activateSendingDelivery = true;
        }
        
        /// <summary>
        /// Stops delivery changes from being sent while the session is closed. Table orders and
        /// reserves are not affected.
        /// </summary>
        private void OnCafeSessionClosed((IReceiptPrinter Printer, Resto.Front.Api.UI.IViewManager ViewManager) obj)
        {
            _activateSendingDelivery = false;
        }
        
        

        /// <summary>
        /// Sends a closed reserve's banquet order to the "banquet-order-update" endpoint, together
        /// with the guest data and wallet balances.
        /// </summary>
        private void OnReserveClosed(IReserve reserve)
        {
            // Reserves with a cancel reason are skipped, so only reserves that were actually
            // completed are reported.
            if (reserve.CancelReason != null) return; // Не учитываем удаленные резервы 
            try
            {
                var isCustomerUseWallet = false;
                GuestInfoResponceDto guestInfo = null;

                // The lookup uses the client's first phone, and falls back to the card number only
                // when the phone search returns null.
                if (IsUseTransport)
                {
                    guestInfo = IikoTrnApiClient.Instance.GetGuestInfo(
                                                reserve.Client.Phones.FirstOrDefault()?.Value,
                                                GuestRequestSearchType.Phone);
                
                    guestInfo ??= IikoTrnApiClient.Instance.GetGuestInfo( 
                                                reserve.Client.CardNumber, 
                                                GuestRequestSearchType.CardNumber);
                    
                    // The wallet flag is true only when at least one balance comes back; a guest
                    // found with no balances counts as not using a wallet.
                    if (guestInfo?.WalletBalances?.Count > 0)
                        isCustomerUseWallet = true;
                }

                decimal? bonusSum = reserve?.Order?.Payments
                                                   .Where(payment => bonusPaymentTypes.Any(bonusType => payment.Type.Id == bonusType.Id))
                                                   .Sum(s => s.Sum);

                // The DTO Id is the reserve's own id, not the id of its order. A missing order
                // gives Sum 0 and a null Number.
                var orderDto = new OrderDto()
                {
                    Id = reserve.Id,
                    OrganizationId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                    TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id,
                    Number = reserve?.Order?.Number,
                    Sum = Convert.ToDouble(reserve?.Order?.ResultSum ?? 0),
                    BonusSum = Convert.ToDouble(bonusSum),
                    Customer = new Customer
                    {
                        Name = reserve.Client?.Name,
                        Phone = reserve.Client?.Phones?.FirstOrDefault()?.Value,
                        Surname = reserve.Client?.Surname,
                        IsCustomerUseWallet = isCustomerUseWallet,
                        WalletBalances = guestInfo?.WalletBalances
                    }
                };

                // Sent once per close event. A failure is only logged and shown below, with no
                // retry.
                VeltetecApiClient.Instance.SendData(orderDto, "web/iiko/banquet-order-update");
            }

            catch (Exception e)
            {
                // Logs the full exception and shows the user a message with the exception text.
                PluginContext.Log.Error($"Error in {nameof(OnReserveClosed)}:\n{e}");
                PluginContext.Operations.AddErrorMessage("Не удалось отправить информацию о закрытии резерва на сервер Veltetec!\n" + e.Message,"VeltetecPlugin");
            }
        }

        /// <summary>
        /// Событие вызывается при закрытии любого заказа в зале
        /// </summary>
        /// <param name="order"></param>
        private void OnOrderClosed(IOrder order)
        {
            // Reports a closed table order to the "table-order-update" endpoint. Delivery orders
            // are left to OnDeliveryOrderChange.
            try
            {
                // Заказ без оплаты не учитывается.
                if (order.Payments != null && order.Payments.Count < 1) return;
                
                // Обработка доставок отдельно
                if (order is IDeliveryOrder) return;
                
                // Only the first customer of the order is used. With no customers, FirstOrDefault
                // gives Guid.Empty for the lookup.
                var customerId = order.CustomerIds.FirstOrDefault();
                var customer = PluginContext.Operations.TryGetClientById(customerId);

                // Logs the customer as JSON, or "null" when none was found.
                PluginContext.Log.Info(JsonConvert.SerializeObject(customer));

                var isCustomerUseWallet = false;
                GuestInfoResponceDto guestInfo = null;

                // Unlike the reserve and delivery handlers, this one skips the phone lookup when
                // the phone is empty and calls the card search directly.
                if (IsUseTransport && customer != null)
                {
                    var phone = customer?.Phones?.FirstOrDefault()?.Value;
                    if (!string.IsNullOrEmpty(phone))
                        guestInfo = IikoTrnApiClient.Instance.GetGuestInfo(phone, GuestRequestSearchType.Phone);
                    
                    if (guestInfo == null)
                    {
                        guestInfo = IikoTrnApiClient.Instance.GetGuestInfo(customer?.CardNumber, 
                                                                                        GuestRequestSearchType.CardNumber);
                        // Only the result of the card-number search is logged.
                        PluginContext.Log.Info(JsonConvert.SerializeObject(guestInfo));
                    }

                    if (guestInfo?.WalletBalances?.Count > 0)
                        isCustomerUseWallet = true;
                }
                // Same bonus matching as in OnReserveClosed, but the result is a plain decimal
                // because the payments are read directly.
                decimal bonusSum = order.Payments
                                        .Where(payment => bonusPaymentTypes.Any(bonusType => payment.Type.Id == bonusType.Id))
                                        .Sum(s => s.Sum);

                var orderDto = new OrderDto()
                {
                    Id = order.Id,
                    OrganizationId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                    TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id,
                    Number = order.Number,
                    Sum = Convert.ToDouble(order.ResultSum),
                    BonusSum=Convert.ToDouble(bonusSum),
                    Customer = new Customer
                    {
                        Name = customer?.Name,
                        Phone = customer?.Phones?.FirstOrDefault()?.Value,
                        Surname = customer?.Surname,
                        IsCustomerUseWallet = isCustomerUseWallet,
                        WalletBalances = guestInfo?.WalletBalances
                    }
                };
                // Sent once per close notification that passes the filters.
                VeltetecApiClient.Instance.SendData(orderDto, "web/iiko/table-order-update");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error in {nameof(OnOrderClosed)}:\n{e}\n{e.StackTrace}");
                PluginContext.Operations.AddErrorMessage("Не удалось отправить информацию о закрытии заказа на сервер Veltetec!\n" + e.Message, "VeltetecPlugin");
            }
        }
        
        /// <summary>
        /// Handles every delivery change. It waits, re-reads the order, works out the status to
        /// report from the state captured before the wait, then sends the refreshed order's data to
        /// the "delivery-order-update" endpoint.
        /// </summary>
        private void OnDeliveryOrderChange(IDeliveryOrder deliveryOrder)
        {
            try
            {
                // The delivery status and the non-deleted cooking items are captured from the
                // event's snapshot before the delay. These, not the re-read order, are what
                // GetCurrentDeliveryStatus receives.
                var deliveryStatus = deliveryOrder.DeliveryStatus;
                var kitchenOrder = deliveryOrder.Items.OfType<IOrderCookingItem>().Where(i => !i.Deleted).ToList();

                PluginContext.Log.Info(
                    $"[{deliveryOrder.Number}] {deliveryOrder.Id}: Initial delivery status: {deliveryOrder.Status}. Order items {kitchenOrder.Count}");

                // The sleep blocks the calling thread. Closed or deleted orders are processed at
                // once.
                if (deliveryOrder.Status != OrderStatus.Closed && deliveryOrder.Status != OrderStatus.Deleted)
                    Thread.Sleep(TimeSpan.FromSeconds(delayInSeconds));

                var deliveryOrderId = deliveryOrder.Id;
                // Re-reads the order so that sums, items, address and courier reflect changes made
                // during the wait. The result can be null.
                deliveryOrder = PluginContext.Operations.TryGetDeliveryOrderById(deliveryOrderId);

                // Checked after the wait, so a session that closed during the delay suppresses the
                // send.
                if (!_activateSendingDelivery)
                    return;
                
                // Logs the re-read order with null-conditional access because it has not yet been
                // checked for null.
                PluginContext.Log.Info($"[{deliveryOrder?.Number}] {deliveryOrder?.Id}: BEFORE refresh. Initial delivery status: {deliveryOrder?.Status}. Order items {kitchenOrder.Count}");

                if (deliveryOrder == null)
                {
                    PluginContext.Log.Warn($"Delivery order with Id {deliveryOrderId} not found after delay");
                    return;
                }
                
                // Updates the status cache as a side effect, so the status is recorded even if
                // building or sending the DTO fails later.
                var  currentDeliveryStatus = GetCurrentDeliveryStatus(deliveryOrder.Id, deliveryStatus, kitchenOrder);

                PluginContext.Log.Info($"Current delivery status for delivery order {deliveryOrder.Number} is {currentDeliveryStatus}");

                var isCustomerUseWallet = false;
                GuestInfoResponceDto guestInfo = null;

                // The phone lookup runs first and the card-number lookup only when it returns
                // null, as in OnReserveClosed.
                if (IsUseTransport && deliveryOrder.Client != null)
                {
                    guestInfo = IikoTrnApiClient.Instance.GetGuestInfo(
                                                deliveryOrder.Client.Phones.FirstOrDefault()?.Value,
                                                GuestRequestSearchType.Phone);

                    guestInfo ??= IikoTrnApiClient.Instance.GetGuestInfo(deliveryOrder.Client.CardNumber, 
                                                                                        GuestRequestSearchType.CardNumber);
                    
                    if (guestInfo?.WalletBalances?.Count > 0)
                        isCustomerUseWallet = true;
                }
                
                // The helper returns a non-null tuple: Item1 holds services, Item2 products and
                // Item3 compound items.
                var itemsInfo = DeliveryOrderItemsConstructorHelper(deliveryOrder);
                // Bonus payments are summed from the re-read order.
                decimal bonusSum = deliveryOrder.Payments
                                        .Where(payment => bonusPaymentTypes.Any(bonusType => payment.Type.Id == bonusType.Id))
                                        .Sum(s => s.Sum);
                // Id is the order's DeliveryId, not the order Id used as the status-cache key.
                // DateTime.SpecifyKind only relabels the local create and deliver times as UTC
                // before they are formatted with a "Z" suffix; it does not convert them. House
                // becomes "12/3" for house "12" and building "3", and just "12" when the building
                // is empty.
                var delivOrder = new DeliveryOrderDto
                {
                    Comment = deliveryOrder.Comment,
                    Id = deliveryOrder.DeliveryId,
                    Number = deliveryOrder.Number,
                    OrganizationId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                    TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id,
                    ProductItems = itemsInfo?.Item2,
                    CompoundItems = itemsInfo?.Item3,
                    ServiceItems = itemsInfo?.Item1,
                    Sum = Convert.ToDouble(deliveryOrder.ResultSum),
                    BonusSum = Convert.ToDouble(bonusSum),
                    Customer = new Customer
                    {
                        Name = deliveryOrder?.Client?.Name,
                        Phone = deliveryOrder?.Client?.Phones?.FirstOrDefault()?.Value,
                        Surname = deliveryOrder?.Client?.Surname,
                        IsCustomerUseWallet = isCustomerUseWallet,
                        WalletBalances = guestInfo?.WalletBalances
                    },
                    OrderServiceType = Enum.GetName(typeof(OrderServiceTypes), deliveryOrder.OrderType.OrderServiceType),
                    WhenCreatedUtc = DateTime.SpecifyKind(deliveryOrder.CreateTime,DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    CompleteBeforeUtc = DateTime.SpecifyKind(deliveryOrder.ExpectedDeliverTime,DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    DeliveryPoint = new DeliveryPoint
                    {
                        CityName = deliveryOrder?.Address?.Street?.City?.Name,
                        StreetName = deliveryOrder?.Address?.Street?.Name,
                        House = !string.IsNullOrEmpty(deliveryOrder?.Address?.Building)
                            ? deliveryOrder?.Address?.House + "/" + deliveryOrder?.Address?.Building
                            : deliveryOrder?.Address?.House,
                    },
                    DeliveryStatus = currentDeliveryStatus,
                    CourierInfo = new CourierInfo
                    {
                        Name = deliveryOrder?.Courier?.Name,
                        Phone = deliveryOrder?.Courier?.CellPhone,
                    }
                };

                // Если флажок "Номер дома в строке адресодержателя" включен
                if (PluginContext.Operations.GetHostRestaurant().AddressShowTypeSettings.UseNewFormat)
                {
                    // Line1 is filled only when the restaurant's address settings use the new
                    // format; otherwise the receiver gets only city, street and house.
                    delivOrder.DeliveryPoint.Line1 = deliveryOrder?.Address?.Line1;
                }

                // Sent for every processed change, including ones where the status did not move
                // and the cached value is sent again.
                VeltetecApiClient.Instance.SendData(delivOrder, "web/iiko/delivery-order-update");
            }
            catch (Exception e)
            {
                // The on-screen message speaks of order closing, but this path runs for every
                // delivery change.
                PluginContext.Operations.AddErrorMessage("Не удалось отправить информацию о закрытии заказа на сервер Veltetec!\n" + e.Message, "VeltetecPlugin");
                PluginContext.Log.Error($"Error in {nameof(OnDeliveryOrderChange)}\n{e}\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Sorts the non-deleted items of a delivery order into service lines, product lines with
        /// modifiers, and compound items with common and per-component modifiers. An exception is
        /// logged and the lists built up to that point are returned.
        /// </summary>
        private (List<ServiceItem>, List<Item>, List<CompoundItem>)? DeliveryOrderItemsConstructorHelper(
            IDeliveryOrder deliveryOrder)
        {
            var serviceItems = new List<ServiceItem>();
            var items = new List<Item>();
            var compoundItems = new List<CompoundItem>();
            try
            {
                // ToList takes a snapshot of the non-deleted items before iterating. Item types
                // not matched by the switch are ignored.
                foreach (var item in deliveryOrder.Items.Where(i => !i.Deleted).ToList())
                {
                    switch (item)
                    {
                        // Service items carry only cost and name; Amount is left unset.
                        case IOrderServiceItem serviceItem:
                        {
                            var service = new ServiceItem
                            {
                                Cost = Convert.ToDouble(serviceItem.Cost),
                                ServiceName = serviceItem.Service.Name
                            };
                            serviceItems.Add(service);
                            break;
                        }
                        case IOrderProductItem productItem:
                        {
                            // Products of service type are reported as service lines, which also
                            // carry the amount.
                            if (productItem.Product.Type == ProductType.Service)
                            {
                                var service = new ServiceItem
                                {
                                    Cost = Convert.ToDouble(productItem.Cost),
                                    ServiceName = productItem.Product.Name,
                                    Amount = Convert.ToDouble(productItem.Amount)
                                };
                                serviceItems.Add(service);
                            }
                            else
                            {
                                // Regular products include size, comment and their non-deleted
                                // assigned modifiers.
                                var pr = new Item();
                                var modifiers = new List<Modifier>();
                                pr.Cost = Convert.ToDouble(productItem.Cost);
                                pr.Comment = productItem?.Comment?.Comment;
                                pr.Amount = Convert.ToDouble(productItem.Amount);
                                pr.ProductName = productItem.Product.Name;
                                pr.SizeName = productItem?.Size?.Name;
                                if (productItem.AssignedModifiers.Count > 0)
                                {
                                    foreach (var modifier in productItem.AssignedModifiers.Where(m => !m.Deleted))
                                    {
                                        modifiers.Add(new Modifier
                                        {
                                            Amount = Convert.ToDouble(modifier.Amount),
                                            Sum = Convert.ToDouble(modifier.ResultSum),
                                            ProductGroupName = modifier?.ProductGroup?.Name,
                                            ProductName = modifier.Product.Name
                                        });
                                    }
                                }
                                // Modifiers is always a list, and empty when the product has no
                                // assigned modifiers.
                                pr.Modifiers = modifiers;
                                items.Add(pr);
                            }
                            break;
                        }
                        // A compound item carries its own amount, comment, size and common
                        // modifiers. Each component carries only cost, name and modifiers.
                        case IOrderCompoundItem compoundItem:
                        {
                            var comItem = new CompoundItem();
                            var primaryComponentModifires = new List<Modifier>();
                            var secondaryComponentModifires = new List<Modifier>();
                            // Created up front, so Modifiers is never null even when
                            // CommonModifiers is null.
                            comItem.Modifiers = new List<Modifier>();
                            comItem.Amount = Convert.ToDouble(compoundItem.Amount);
                            comItem.Comment = compoundItem?.Comment?.Comment;
                            comItem.SizeName = compoundItem?.Size?.Name;
                            if (compoundItem.CommonModifiers != null)
                            {
                                foreach (var modifier in compoundItem.CommonModifiers.Where(m => !m.Deleted))
                                {
                                    comItem.Modifiers.Add(new Modifier
                                    {
                                        Amount = Convert.ToDouble(modifier.Amount),
                                        Sum = Convert.ToDouble(modifier.ResultSum),
                                        ProductGroupName = modifier?.ProductGroup?.Name,
                                        ProductName = modifier.Product.Name
                                    });
                                }
                            }
                            // Only non-deleted primary modifiers are copied, and only when the
                            // list is non-null and non-empty.
                            if (compoundItem.PrimaryComponent.Modifiers?.Count > 0)
                            {
                                foreach (var modifier in compoundItem.PrimaryComponent.Modifiers
                                    .Where(m => !m.Deleted))
                                {
                                    primaryComponentModifires.Add(new Modifier
                                    {
                                        Amount = Convert.ToDouble(modifier.Amount),
                                        Sum = Convert.ToDouble(modifier.ResultSum),
                                        ProductGroupName = modifier?.ProductGroup?.Name,
                                        ProductName = modifier.Product.Name
                                    });
                                }
                            }
                            comItem.PrimaryComponent = new Item
                            {
                                Cost = Convert.ToDouble(compoundItem.PrimaryComponent.Cost),
                                ProductName = compoundItem.PrimaryComponent.Product.Name,
                                Modifiers = primaryComponentModifires
                            };
                            // When there is no secondary component, comItem.SecondaryComponent
                            // stays unset.
                            if (compoundItem.SecondaryComponent != null)
                            {
                                if (compoundItem.SecondaryComponent.Modifiers?.Count > 0)
                                {
                                    foreach (var modifier in compoundItem.SecondaryComponent.Modifiers
                                        .Where(m => !m.Deleted))
                                    {
                                        secondaryComponentModifires.Add(new Modifier
                                        {
                                            Amount = Convert.ToDouble(modifier.Amount),
                                            Sum = Convert.ToDouble(modifier.ResultSum),
                                            ProductGroupName = modifier?.ProductGroup?.Name,
                                            ProductName = modifier.Product.Name
                                        });
                                    }
                                }
                                comItem.SecondaryComponent = new Item
                                {
                                    Cost = Convert.ToDouble(compoundItem.SecondaryComponent.Cost),
                                    ProductName = compoundItem.SecondaryComponent.Product.Name,
                                    Modifiers = secondaryComponentModifires
                                };
                            }
                            compoundItems.Add(comItem);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error in {nameof(DeliveryOrderItemsConstructorHelper)}:\n{e}\n{e.StackTrace}");
            }
            // The tuple order (service, product, compound) must match the Item1/Item2/Item3
            // mapping in OnDeliveryOrderChange.
            return (serviceItems, items, compoundItems);
        }

        /// <summary>
        /// Checks rules in a fixed order, and the first one that matches wins and is written to the
        /// cache. Every rule except the first is skipped when the cache already holds its status,
        /// so evaluation falls through to later rules. If nothing matches, the cached status is
        /// returned unchanged.
        /// </summary>
        private VeltetecDeliveryStatus GetCurrentDeliveryStatus(Guid deliveryOrderId, DeliveryStatus deliveryStatus, IEnumerable<IOrderCookingItem> kitchenOrder)
        {
            // Applies only to an order not yet cached. When TryGetById fails,
            // deliveryStatusInCache holds whatever the out parameter was given.
            if (!_deliveryStatusCache.TryGetById(deliveryOrderId, out var deliveryStatusInCache) &&
                deliveryStatus == DeliveryStatus.Unconfirmed)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.Unconfirmed);
                return VeltetecDeliveryStatus.Unconfirmed;
            }
      
            // An order that returns to Unconfirmed after any other cached status goes back to
            // Unconfirmed.
            if (deliveryStatus == DeliveryStatus.Unconfirmed && deliveryStatusInCache != VeltetecDeliveryStatus.Unconfirmed)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.Unconfirmed);
                return VeltetecDeliveryStatus.Unconfirmed;
            }

            // Example: the cache holds Unconfirmed, the status is still Unconfirmed, and every
            // item is NotCooking. The first two rules do not apply, so WaitCooking is chosen even
            // though the order is still unconfirmed.
            if (kitchenOrder.Count() > 0 &&
                kitchenOrder.All(i => i.Status == OrderItemStatus.NotCooking) &&
                deliveryStatusInCache != VeltetecDeliveryStatus.WaitCooking)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.WaitCooking);
                return VeltetecDeliveryStatus.WaitCooking;
            }

            // One CookingAllowed item is enough, even if others are not cooking.
            if (kitchenOrder.Count() > 0 &&
                kitchenOrder.Any(i => i.Status == OrderItemStatus.CookingAllowed) &&
                deliveryStatusInCache != VeltetecDeliveryStatus.ReadyForCooking)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.ReadyForCooking);
                return VeltetecDeliveryStatus.ReadyForCooking;
            }

            // Reached only when the earlier kitchen rules did not apply, or when their status is
            // already cached.
            if (kitchenOrder.Count() > 0 &&
                kitchenOrder.Any(i => i.Status == OrderItemStatus.Cooking) &&
                deliveryStatusInCache != VeltetecDeliveryStatus.CookingStarted)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.CookingStarted);
                return VeltetecDeliveryStatus.CookingStarted;
            }

            // Because && binds tighter than ||, an item qualifies if it is Ready, or if it is
            // Served while the delivery status is ordered before OnWay. All items ready therefore
            // qualifies whatever the delivery status.
            if (kitchenOrder.Count() > 0 &&
                kitchenOrder.All(i => i.Status == OrderItemStatus.Ready ||
                                      i.Status == OrderItemStatus.Served && deliveryStatus < DeliveryStatus.OnWay) &&
                deliveryStatusInCache != VeltetecDeliveryStatus.CookingCompleted)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.CookingCompleted);
                return VeltetecDeliveryStatus.CookingCompleted;
            }

            // The rules from here on follow the delivery status alone, and only after no kitchen
            // rule matched.
            if (deliveryStatus == DeliveryStatus.Waiting &&
                deliveryStatusInCache != VeltetecDeliveryStatus.Waiting)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.Waiting);
                return VeltetecDeliveryStatus.Waiting;
            }

            if (deliveryStatus == DeliveryStatus.OnWay &&
                deliveryStatusInCache != VeltetecDeliveryStatus.OnWay)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.OnWay);
                return VeltetecDeliveryStatus.OnWay;
            }
                
            if (deliveryStatus == DeliveryStatus.Delivered &&
                deliveryStatusInCache != VeltetecDeliveryStatus.Delivered)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.Delivered);
                return VeltetecDeliveryStatus.Delivered;
            }

            if (deliveryStatus == DeliveryStatus.Closed &&
                deliveryStatusInCache != VeltetecDeliveryStatus.Closed)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.Closed);
                return VeltetecDeliveryStatus.Closed;
            }

            if (deliveryStatus == DeliveryStatus.Cancelled &&
                deliveryStatusInCache != VeltetecDeliveryStatus.Cancelled)
            {
                _deliveryStatusCache.AddOrUpdate(deliveryOrderId, VeltetecDeliveryStatus.Cancelled);
                return VeltetecDeliveryStatus.Cancelled;
            }

            // Example: the cache holds WaitCooking and nothing has changed, so every rule is
            // skipped and WaitCooking is returned and sent again.
            return deliveryStatusInCache;
        }

        /// <summary>
        /// Only logs the exception; it does not mark it observed.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
        }

        /// <summary>
        /// ExceptionObject is logged only when it is an Exception; otherwise null is passed to the
        /// log.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Releases the notification subscriptions kept in the static field.
        /// </summary>
        public void Dispose() => _subscriptions?.Dispose();
    }
}

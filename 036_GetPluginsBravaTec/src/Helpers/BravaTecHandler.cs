/*
 * Hooks plugin logic into the order lifecycle of the front-end: a button menu checks guests or
 * employees into an order, closed orders are posted to the loyalty API, deleted orders trigger
 * wallet, gift card and loyalty refunds, and cash payments are rounded on the payment screen.
 * State passes between calls as JSON strings in order external data under fixed keys. Static
 * fields are shared by all handlers: in-memory wallet and gift card transactions keyed by order
 * id, the current screen and order type, and guard ids that skip repeat close or delete events.
 * Order edits pass the Credentials taken once from the settings PIN, and most edits re-read the
 * order by id just before the call. OrderChanged enforces the employee order type, and
 * _isUpdatingFromPlugin silences it while the menu handler makes its own changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Get.Common.Cache;
using Get.Plugins.BravaTec.DTOs;
using Get.Plugins.BravaTec.Properties;
using Get.Plugins.BravaTec.WPF;
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.Helpers
{
    /// <summary>
    /// All members are static, so the fields below are one shared state for every order handled in
    /// this process. Events for different orders overwrite one another's markers, such as the
    /// current order, the screen and the guard ids.
    /// </summary>
    internal class BravaTecHandler
    {
        /// <summary>
        /// Kept in a static field so the daily employee sync timer stays referenced. A
        /// System.Threading.Timer with no live reference can be garbage collected and stop firing.
        /// </summary>
        private static Timer _timer;

        /// <summary>
        /// Authenticated once, when the type is first used, from the PIN in the settings. The same
        /// credentials are passed to the order and client edits below, so those edits carry that
        /// user's rights, not the rights of whoever is at the terminal.
        /// </summary>
        public static Resto.Front.Api.Data.Security.ICredentials Credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);

        /// <summary>
        /// Set by CurrentUserChanged. OrderChanged reads its Name when it logs a blocked order type
        /// change.
        /// </summary>
        public static IUser CurrentUser { get; private set; }

        /// <summary>
        /// Marker compared in BeforeDoCheque. When it equals the order being printed, that method
        /// only drops the stored wallet request key and resets the marker to Guid.Empty, instead of
        /// persisting the in-memory transaction.
        /// </summary>
        public static Guid BlueWalletRefundedOrderId = Guid.Empty;
        /// <summary>
        /// Wallet requests and responses kept in memory per order id. BeforeDoCheque writes both
        /// into the order's external data and then removes them. CheckOrderToBWRefund reads the
        /// response from here before it falls back to external data.
        /// </summary>
        public static Dictionary<Guid, BlueWalletTransactionRequestDTO> BlueWalletTransactionRequests = new Dictionary<Guid, BlueWalletTransactionRequestDTO>();
        public static Dictionary<Guid, BlueWalletTransactionResponseDTO> BlueWalletTransactionResponses = new Dictionary<Guid, BlueWalletTransactionResponseDTO>();

        /// <summary>
        /// Gift card counterpart of BlueWalletRefundedOrderId. It is checked and reset in the
        /// second half of BeforeDoCheque.
        /// </summary>
        public static Guid GiftCardRefundedOrderId = Guid.Empty;
        /// <summary>
        /// Same lifecycle as the wallet dictionaries: entries stay per order id until
        /// BeforeDoCheque stores them as external data. CheckOrderToGCRefund looks here first.
        /// </summary>
        public static Dictionary<Guid, GiftCardTransactionRequestDTO> GiftCardTransactionRequests = new Dictionary<Guid, GiftCardTransactionRequestDTO>();
        public static Dictionary<Guid, PrepaidCardDetails> GiftCardTransactionResponses = new Dictionary<Guid, PrepaidCardDetails>();

        /// <summary>
        /// Order shown on the current edit or pay screen. ScreenChanged sets it and resets it to
        /// Guid.Empty on any other screen.
        /// </summary>
        private static Guid _currentOrderId = Guid.Empty;
        /// <summary>
        /// Last order processed by OrderCLosed; a second close event for the same id is ignored.
        /// Only one id is kept, so events that alternate between two orders are processed each
        /// time.
        /// </summary>
        private static Guid _currentClosedOrderId;
        /// <summary>
        /// Last order handled by OrderDeleted. It is also matched against a storno order's
        /// StornedOrderId, so the reversal event of an order already handled is skipped.
        /// </summary>
        private static Guid _currentDeleteOrderId = Guid.Empty;
        /// <summary>
        /// Non-null only while an order edit screen is open. OrderChanged acts only then, so type
        /// changes made on the pay screen or elsewhere are not reverted.
        /// </summary>
        private static IScreen _currentScreen;
        /// <summary>
        /// Order type id seen when the edit screen opened. OrderChanged restores this type when an
        /// employee type is set without an employee being checked in.
        /// </summary>
        private static Guid? _orderTypeId;

        /// <summary>
        /// True while InOrderButtonPressed runs. OrderChanged then ignores the order type switches
        /// and item edits that the menu actions make themselves.
        /// </summary>
        private static bool _isUpdatingFromPlugin;

        /// <summary>
        /// Local cache of employees from the external database. The daily sync fills it, and so do
        /// single lookups during employee check-in.
        /// </summary>
        private static readonly LiteDatabaseCollection<ExternalDBEmployee> ExternalDbEmployees = BravaTecPlugin.DatabaseCache.CreateNewCollection<ExternalDBEmployee>("ExternalDBEmployee");
        /// <summary>
        /// Per-order list of id and amount pairs. The code here touches it only in OrderChanged,
        /// which drops the entry when an order is closed or deleted.
        /// </summary>
        private static Dictionary<Guid, List<(Guid, decimal)>> _itemsWithSum = new Dictionary<Guid, List<(Guid, decimal)>>();
        /// <summary>
        /// Delay until the next 03:00 local time, computed once when the type is initialised. At
        /// 01:00 it is 2 hours; at 10:00 it is 17 hours, up to 03:00 the next day.
        /// </summary>
        private static TimeSpan dueTime = (DateTime.Now < DateTime.Today.AddHours(3)) ? (DateTime.Today.AddHours(3) - DateTime.Now) : (DateTime.Today.AddDays(1).AddHours(3) - DateTime.Now);

        /// <summary>
        /// Starts the daily employee sync: the first run comes after dueTime, then one every 24
        /// hours. dueTime was fixed at type initialisation, so a call made long after that still
        /// waits the original delay.
        /// </summary>
        internal static void StartEmployeeCheckTimer()
        {
            _timer = new Timer(GetEmployeesFromExtrenalDb, null, dueTime, TimeSpan.FromDays(1));
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread. Each employee returned by the external API
        /// is upserted into the local cache. A null or empty result leaves the cache as it is, and
        /// no entries are ever removed here.
        /// </summary>
        public static void GetEmployeesFromExtrenalDb(object state)
        {
            try
            {
                var employees = ExternalDBApiClient.GetEmployees();
                if (employees != null && employees.Count() > 0)
                {
                    PluginContext.Log.Info("Employees is being recorded in the database");
                    foreach (var emp in employees)
                    {
                        ExternalDbEmployees.AddOrUpdate(emp);
                    }
                    PluginContext.Log.Info("The employees entry in the database is completed");
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when there is one, as with wrapped
                // task exceptions. The warning stays on screen for five seconds and the same text
                // is logged.
                var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                PluginContext.Operations.AddWarningMessage("Cannot get employees from external DB:\n" + errorMessage, "Marks & Spencer", TimeSpan.FromSeconds(5));
                PluginContext.Log.Error("Cannot get employees from external DB:\n" + errorMessage);
            }
        }

        /// <summary>
        /// Entry point for the plugin's order-screen button. It builds a menu from the order's
        /// guest and employee external data and runs the chosen action. For check-ins that found a
        /// guest, it binds that guest with AddClientToOrder at the end. Any exception is only
        /// logged, and the finally block always clears the OrderChanged guard.
        /// </summary>
        internal static void InOrderButtonPressed((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                // Raised before any edit so that OrderChanged does not undo the order type changes
                // made by employee check-in or removal.
                _isUpdatingFromPlugin = true;

                // Both keys hold strings: the guest's customer record as JSON and the employee id.
                // Whether they are present decides which extra menu entries appear below.
                var capillaryExtData = tuple.operationService.TryGetOrderExternalDataByKey(tuple.order, "Capillary");
                var employeeExtData = tuple.operationService.TryGetOrderExternalDataByKey(tuple.order, "Employee");
                CustomerInfo customerInfo = null;
                var order = tuple.order;

                var commands = new List<string>()
                {
                    "Check-in guest by phone",
                    "Check-in guest by email",
                    "Employee check-in",
                    "Check Gift Card balance"
                };

                // The details entry is offered only when a guest record is stored, because that
                // case deserialises it.
                if (!string.IsNullOrEmpty(capillaryExtData))
                {
                    commands.Add("Show guest details");
                }

                // Removal is offered when a guest or an employee is attached.
                if (!string.IsNullOrEmpty(employeeExtData) || !string.IsNullOrEmpty(capillaryExtData))
                {
                    commands.Add("Remove guest/employee");
                }

                // The result is an index into commands. A negative index is treated as dismissal,
                // and nothing changes.
                var result = tuple.viewManager.ShowChooserPopup("Select operation", commands, -1, ButtonWidth.Standard, null);
                if (result < 0)
                {                        
                    return;
                }

                // The switch below matches the command by its text, so each case label must stay
                // identical to its list entry above.
                var command = commands[result];
                bool isCanAdd = false;
                string phone = string.Empty;

                switch (command)
                {
                    // Any guest already on the order is checked out first, reading the key again
                    // through PluginContext.Operations, so a new check-in replaces the previous
                    // guest. phone starts empty, so the phone dialog is shown.
                    case "Check-in guest by phone":
                        capillaryExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");
                        if (!string.IsNullOrEmpty(capillaryExtData))
                        {
                            CheckOutGuest(capillaryExtData, order.Id, tuple.operationService);
                        }
                        // isCanAdd is true only when a customer was found. The actual binding
                        // happens after the switch.
                        isCanAdd = TryGetCapillaryInfoByPhone(tuple.viewManager, order, ref phone, out customerInfo);
                        break;
                    case "Check-in guest by email":
                        capillaryExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");
                        if (!string.IsNullOrEmpty(capillaryExtData))
                        {
                            CheckOutGuest(capillaryExtData, order.Id, tuple.operationService);
                        }
                        isCanAdd = TryGetCapillaryInfoByEmail(tuple.viewManager, order, out customerInfo);
                        break;
                    case "Employee check-in":
                        // EmployeeCheckin returns true only for an inactive employee, which ends
                        // the handler at once. Otherwise it updates order through ref and may set
                        // isCanAdd and customerInfo from the employee's own guest record.
                        if (EmployeeCheckin(tuple, employeeExtData, ref order, ref isCanAdd, ref customerInfo))
                        {
                            return;
                        }
                        break;
                    case "Check Gift Card balance":
                        CheckGiftCardBalance(tuple.viewManager, tuple.order);
                        break;
                    // Shows the stored guest with the balance of the first stored wallet, or zero
                    // when no wallet data is stored. Unlike GetBlueWalletBalance, this does not
                    // filter by active status.
                    case "Show guest details":

                        // Invalid JSON throws here, and the outer catch logs it.
                        customerInfo = JsonConvert.DeserializeObject<CustomerInfo>(capillaryExtData);
                        
                        decimal? blueWalletBalance = decimal.Zero;
                        var wallet_ExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Wallets");

                        if (!string.IsNullOrEmpty(wallet_ExtData))
                        {
                            var blueWallet = JsonConvert.DeserializeObject<BlueWalletBalanceResponseDTO>(wallet_ExtData);
                            // The null-conditional chain gives null when the stored JSON has no
                            // Wallets, and GetValueOrDefault then shows zero. First throws on an
                            // empty Wallets list, which the outer catch logs.
                            blueWalletBalance = blueWallet?.Wallets?.First().WalletBalance;
                        }

                        // The window is built and shown through the UI dispatcher, because WPF
                        // windows must be created on the dispatcher's thread.
                        WPF.UiDispatcher.DispatcherCallback(() =>
                        {
                            var userDetailsWindow = new WPF.UserDetails(customerInfo, blueWalletBalance.GetValueOrDefault());
                            userDetailsWindow.ShowDialog();
                        });
                        break;
                    case "Remove guest/employee":
                        // A guest with no employee only needs checking out. With an employee, the
                        // order type is reverted, the employee key is deleted, and any guest is
                        // checked out afterwards.
                        if (!string.IsNullOrEmpty(capillaryExtData) && string.IsNullOrEmpty(employeeExtData))
                        { 
                            CheckOutGuest(capillaryExtData, order.Id, tuple.operationService);
                            break;
                        }

                        // The order is re-read before each edit, because an edit made with an
                        // older snapshot can be rejected as modified.
                        order = tuple.operationService.GetOrderById(order.Id);
                        ReturnDefaultOrderType(order, tuple.operationService);



                        order = tuple.operationService.GetOrderById(order.Id);

                        // The pause lets the type and discount changes settle. If the delete still
                        // hits an EntityModifiedException, it is retried once, after another pause
                        // and with a fresh order. A second failure falls to the outer catch and is
                        // only logged.
                        Task.Delay(TimeSpan.FromSeconds(0.5)).Wait();                            

                        try
                        {
                            tuple.operationService.DeleteOrderExternalData("Employee", order, Credentials);
                        }
                        catch (EntityModifiedException)
                        {
                            Task.Delay(TimeSpan.FromSeconds(0.5)).Wait();
                            order = tuple.operationService.GetOrderById(order.Id);
                            tuple.operationService.DeleteOrderExternalData("Employee", order, Credentials);
                        }

                        // Read again from the refreshed order, so the guest is checked out using
                        // the record stored at this point.
                        capillaryExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");
                        if (!string.IsNullOrEmpty(capillaryExtData))
                        {
                            CheckOutGuest(capillaryExtData, order.Id, tuple.operationService);
                        }

                        break;
                    default:
                        return;
                }

                // Reached with isCanAdd true only after a phone or email check-in, or an employee
                // check-in that found the employee's guest record. The private AddClientToOrder
                // overload lets the cashier retry the wallet balance lookup.
                if (isCanAdd)
                {
                    AddClientToOrder(customerInfo, order.Id, tuple.operationService, tuple.viewManager);
                }
            }
            catch (Exception ex)
            {
                // Errors from any action are only logged. The cashier sees nothing unless the
                // action showed its own popup.
                PluginContext.Log.Error($"{ex}");
            }
            finally
            {
                _isUpdatingFromPlugin = false;
            }
        }

        /// <summary>
        /// Binds an employee to the order. It requires at least one item and removes any earlier
        /// employee and guest. It reads an id or phone from the dialog and resolves the employee
        /// from the cache or the external API. It then switches to the matching employee order
        /// type, nudges the order until an employee discount appears, stores the employee id, and
        /// looks up the employee's guest record by phone. The return value tells the caller to
        /// stop; isCanAdd and customerInfo carry a found guest back.
        /// </summary>
        private static bool EmployeeCheckin((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, string empExtData, ref IOrder order, ref bool isCanAdd, ref CustomerInfo customerInfo)
        {
            // Returning false here leaves isCanAdd false, so the caller only breaks out of the
            // switch.
            if (!order.Items.Any())
            {
                tuple.viewManager.ShowErrorPopup("Add at least 1 item to the order before check in the employee!");
                return false;
            }

            string employeeId = string.Empty;
            string employeePhone = string.Empty;
            KeyValuePair<Guid, ExternalDBEmployee> employee = default;
            string phone = string.Empty;

            // An employee already on the order is replaced: its key is deleted and any guest is
            // checked out before the new input is read.
            if (!string.IsNullOrEmpty(empExtData))
            {
                order = tuple.operationService.GetOrderById(order.Id);
                tuple.operationService.DeleteOrderExternalData("Employee", order, Credentials);

                order = tuple.operationService.GetOrderById(order.Id);
                var capillaryExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");
                if (!string.IsNullOrEmpty(capillaryExtData))
                {
                    CheckOutGuest(capillaryExtData, order.Id, tuple.operationService);
                }
            }

            var setting = new ExtendedInputDialogSettings
            {
                EnableBarcode = true,
                TabTitleBarcode = "Input or scan employee id or phone"
            };

            // null means the dialog was cancelled. The order type is then put back to the default,
            // in case it is still an employee type.
            var res = tuple.viewManager.ShowExtendedInputDialog("Please enter or scan employee id", "", setting);
            if (res == null)
            {
                ReturnDefaultOrderType(order, tuple.operationService);
                return false;
            }

            // Only input from the barcode tab is handled. Input of 10 to 13 digits, such as
            // 0501234567, is treated as a phone. Anything else, such as 12345 or E1234567, is
            // treated as an employee id.
            if (res is BarcodeInputDialogResult barcodeResult)
            {
                if (new Regex("^\\d{10}$|^\\d{11}$|^\\d{12}$|^\\d{13}$").IsMatch(barcodeResult.Barcode))
                {
                    employeePhone = barcodeResult.Barcode;
                    if (string.IsNullOrEmpty(employeePhone))
                    {
                        ReturnDefaultOrderType(order, tuple.operationService);
                        return false;
                    }
                    // The cache is searched first, by exact phone match. On a miss, the employee
                    // is fetched from the external API by phone and added to the cache. An API
                    // error is shown, the type is reverted and the check-in is abandoned.
                    employee = ExternalDbEmployees.GetAll().FirstOrDefault(p => p.Value.EmployeePhone == employeePhone);
                    if (employee.Value == null)
                    {
                        try
                        {
                            var employeeFromApi = ExternalDBApiClient.GetEmployee(employeePhone, string.Empty);

                            var empId = ExternalDbEmployees.Add(employeeFromApi);

                            employee = new KeyValuePair<Guid, ExternalDBEmployee>(empId, employeeFromApi);
                        }
                        catch (Exception ex)
                        {
                            tuple.viewManager.ShowErrorPopup(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                            ReturnDefaultOrderType(order, tuple.operationService);
                            return false;
                        }
                    }

                    // An inactive employee returns true, so InOrderButtonPressed stops without
                    // trying to add a guest.
                    if (employee.Value.IsEmployeeDeleted())
                    {
                        tuple.viewManager.ShowErrorPopup("Employee is inactive.");
                        ReturnDefaultOrderType(order, tuple.operationService);
                        return true;
                    }
                }
                else
                {
                    employeeId = barcodeResult.Barcode;
                    if (string.IsNullOrEmpty(employeeId))
                    {
                        ReturnDefaultOrderType(order, tuple.operationService);
                        return false;
                    }
                    // The id matches exactly, or after leading zeros are stripped from the stored
                    // id: a stored 000123 matches input 123. Input 0123 matches only a stored
                    // 0123, because the input itself is not trimmed.
                    employee = ExternalDbEmployees.GetAll().FirstOrDefault(p => p.Value.EmployeeId == employeeId || p.Value.EmployeeId.TrimStart('0') == employeeId);

                    if (employee.Value == null)
                    {
                        try
                        {
                            var employeeFromApi = ExternalDBApiClient.GetEmployee(employeeId, string.Empty);
                            var empId = ExternalDbEmployees.Add(employeeFromApi);

                            employee = new KeyValuePair<Guid, ExternalDBEmployee>(empId, employeeFromApi);
                        }
                        catch (Exception ex)
                        {
                            tuple.viewManager.ShowErrorPopup(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                            ReturnDefaultOrderType(order, tuple.operationService);
                            return false;
                        }
                    }
                    if (employee.Value.IsEmployeeDeleted())
                    {
                        tuple.viewManager.ShowErrorPopup("Employee is inactive.");
                        ReturnDefaultOrderType(order, tuple.operationService);
                        return true;
                    }
                }
            }

            // The employee type is chosen by name from the order's type when the button was
            // pressed. A name containing dine-in selects an active common type whose name contains
            // employee and dine-in; any other name selects one with employee and take away. Names
            // containing ereceipt are excluded, and ToLower makes the match case-insensitive.
            // Example: Dine-In picks a type named Employee Dine-In.
            var type = tuple.order.OrderType.Name.ToLower().Contains("dine-in")
                ? tuple.operationService.GetOrderTypes().FirstOrDefault(
                    t => t.IsActive && t.OrderServiceType.Equals(OrderServiceTypes.CommonOrder) && t.Name.ToLower().Contains("employee") &&
                            t.Name.ToLower().Contains("dine-in") && !t.Name.ToLower().Contains("ereceipt"))
                : tuple.operationService.GetOrderTypes().FirstOrDefault(
                    t => t.IsActive && t.OrderServiceType.Equals(OrderServiceTypes.CommonOrder) && t.Name.ToLower().Contains("employee") &&
                            t.Name.ToLower().Contains("take away") && !t.Name.ToLower().Contains("ereceipt"));

            order = tuple.operationService.GetOrderById(order.Id);

            if (type != null)
            {
                // Changing the type is what brings the employee discount. The loop below
                // re-triggers calculation when the discount has not appeared yet.
                tuple.operationService.SetOrderType(type, order, Credentials);
                PluginContext.Log.Info($"Order type for order {order.Number} was successfully changed to employee discount order type.");

                order = tuple.operationService.GetOrderById(order.Id);

                // The employee discount is not guaranteed to be applied as soon as the type
                // changes. The loop adds and removes one unit of the configured fake product to
                // make the order recalculate, until an "employee" discount appears, at most three
                // times: a type with no employee discount keeps the order without one.
                for (var attempt = 0; attempt < 3 && !order.AppliedDiscounts.Any(d => d.Discount.DiscountType.Name.ToLower().Contains("employee")); attempt++)
                {
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();

                    order = tuple.operationService.GetOrderById(order.Id);

                    // First throws if no active product has the configured SKU. The check-in then
                    // ends in the caller's catch, after the type has already been changed.
                    var prod = tuple.operationService.AddOrderProductItem(1,
                        tuple.operationService.GetActiveProducts().First(p => string.Equals(p.Number,
                            Settings.Default.FakeProductSkuForGetEmployeeDiscount, StringComparison.InvariantCultureIgnoreCase)),
                        order, order.Guests.First(), credentials: Credentials);

                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();

                    order = tuple.operationService.GetOrderById(order.Id);
                    tuple.operationService.DeleteOrderItem(order, prod, Credentials);

                    order = tuple.operationService.GetOrderById(order.Id);
                }

                // The employee id is written after the discount attempts, whether or not the
                // discount appeared. OrderChanged treats this key as permission for an employee
                // order type.
                tuple.operationService.TryWriteExternalData(order, employee.Value.EmployeeId, "Employee", true, Credentials);

                order = tuple.operationService.GetOrderById(order.Id);
            }
            else
            {
                tuple.viewManager.ShowErrorPopup("Can't find employee discount order type");
                PluginContext.Log.Warn($"Can't find employee discount order type for change in order {order.Number}.");
                return false;
            }

            PluginContext.Operations.AddNotificationMessage("Employee added. " + employee.Value.FullName + ".", "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
            PluginContext.Log.Info($"Employee {employee.Value.FullName} successfully bound to order {order.Number}");

            phone = employee.Value.EmployeePhone;

            // Remembered before the lookup: for an employee with no stored phone, the phone typed
            // in the guest dialog is saved back to the external database.
            var setExt = string.IsNullOrEmpty(phone);

            // phone is passed by ref. A known phone skips the dialog and goes straight to the
            // customer lookup, and the title only changes the prompt wording.
            isCanAdd = TryGetCapillaryInfoByPhone(tuple.viewManager, order, ref phone, out customerInfo, "employee");

            if (setExt && !string.IsNullOrEmpty(phone))
            {
                employee.Value.EmployeePhone = phone;
                ExternalDBApiClient.UpdateEmployeePhone(employee.Value);
            }

            // The cached entry is removed and added again with the guest record's contact number,
            // so a later scan by that phone finds the employee in the cache.
            if (isCanAdd)
            {
                ExternalDbEmployees.Remove(employee.Key);
                employee.Value.EmployeePhone = customerInfo.ContactNumber;
                ExternalDbEmployees.Add(employee.Value);
            }

            // Every path that gets this far returns false, so the caller goes on to the guest
            // binding.
            return false;
        }
        
        /// <summary>
        /// Shows a gift card balance as a notification and repeats the input while the cashier
        /// chooses retry after a known error. A scanned barcode is reduced to a card number before
        /// the request. A typed number also asks for a PIN.
        /// </summary>
        private static void CheckGiftCardBalance(IViewManager viewManager, IOrder order)
        {
            try
            {
                PrepaidCardDetails prepaidCardDetails = new PrepaidCardDetails();

                bool isCanAdd;

                // isCanAdd is the retry flag: it is reset on each pass and set only from a retry
                // popup. A continue inside a do-while jumps to the while test, which is then true,
                // so the dialog reopens.
                do
                {
                    isCanAdd = false;
                    try
                    {
                        var extendedInputDialogSettings = new ExtendedInputDialogSettings
                        {
                            EnableBarcode = true,
                            NumericInputMode = NumericInputMode.Numeric,
                            TabTitleNumericString = "Enter a Gift Card number",
                            TabTitleBarcode = "Scan a Gift Car barcode"
                        };


                        var dialogResult = viewManager.ShowExtendedInputDialog("Please enter a Gift Card number or scan barcode", "", extendedInputDialogSettings);

                        // Cancelling the first dialog returns without any notification.
                        if (dialogResult == null)
                        {
                            return;
                        }

                        if (dialogResult is BarcodeInputDialogResult barcodeResult)
                        {
                            var barcode = barcodeResult.Barcode;
                            // The card number is built from 16 barcode characters taken two at a
                            // time, skipping every third: positions 1-2, 4-5, up to 22-23. The
                            // barcode needs at least 24 characters, or indexing throws and the
                            // generic error popup shows. The full barcode is also sent as the
                            // tracking id.
                            prepaidCardDetails = BravaTecApiClient.GetCustomerGiftCardBalance(
                                new GiftCardBalanceRequestDTO(new string(new char[]
                                {
                                    barcode[1],
                                    barcode[2],
                                    barcode[4],
                                    barcode[5],
                                    barcode[7],
                                    barcode[8],
                                    barcode[10],
                                    barcode[11],
                                    barcode[13],
                                    barcode[14],
                                    barcode[16],
                                    barcode[17],
                                    barcode[19],
                                    barcode[20],
                                    barcode[22],
                                    barcode[23],
                                }),
                                cardTrackingId: barcode), order.Number);
                        }

                        // A typed number needs a PIN. An empty number or a cancelled PIN dialog
                        // throws a local exception, whose message the catch turns into a retry
                        // prompt.
                        if (dialogResult is StringInputDialogResult cardNumberResult)
                        {
                            var cardNumber = cardNumberResult.Result;
                            if (string.IsNullOrEmpty(cardNumber))
                            {
                                throw new Exception("Card number is required");
                            }

                            var dialogResultPin = viewManager.ShowExtendedInputDialog("Please enter a Gift Card pin", "", new ExtendedInputDialogSettings
                            {
                                NumericInputMode = NumericInputMode.Numeric,
                                TabTitleNumericString = "Enter a Gift Card pin"
                            });

                            if (dialogResultPin == null)
                            {
                                throw new Exception("Pin code is required");
                            }

                            // A PIN result of another type gives null, which is passed as is to
                            // the request.
                            var pinCode = (dialogResultPin as StringInputDialogResult)?.Result;

                            prepaidCardDetails = BravaTecApiClient.GetCustomerGiftCardBalance(new GiftCardBalanceRequestDTO(cardNumber, pinCode), order.Number);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are sorted by message text. The two local messages and a set of
                        // API messages offer a retry; any other error is shown and ends the loop.
                        var messages = (ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        if (messages.Contains("Card number is required"))
                        {
                            isCanAdd = viewManager.ShowRetryCancelPopup("Error", $"Gift card number cannot be empty\nRe-enter?");
                            if (isCanAdd)
                            {
                                continue;
                            }
                            break;
                        }
                        else if (messages.Contains("Pin code is required"))
                        {
                            isCanAdd = viewManager.ShowRetryCancelPopup("Error", $"PIN cannot be empty\nRe-enter?");
                            if (isCanAdd)
                            {
                                continue;
                            }
                            break;
                        }
                        else if (messages.Contains("CardNumber is not provided.") ||
                            messages.Contains("Either Card Number or Card Pin is Incorrect.") ||
                            messages.Contains("Merchant not authorized to accept this card.") ||
                            messages.Contains("Either Wallet Number or Wallet Pin is Incorrect.") ||
                            messages.Contains("Invalid Wallet Pin Attempts Limit Reached.") ||
                            messages.Contains("Card number is required") || messages.Contains("Not supported input type"))
                        {
                            isCanAdd = viewManager.ShowRetryCancelPopup("Error", $"Gift card number or PIN is incorrect\nRe-enter?");
                            if (isCanAdd)
                            {
                                continue;
                            }
                            break;
                        }
                        else
                        {
                            viewManager.ShowErrorPopup(messages);
                            break;
                        }
                    }

                } while (isCanAdd);

                // Reached when the loop ends, by success or by a break from the catch. It reports
                // the card number and amount held in prepaidCardDetails, with the plugin currency.
                PluginContext.Operations.AddNotificationMessage($"Gift card {prepaidCardDetails.CardNumber} added, Balance: {prepaidCardDetails.Amount} {BravaTecPlugin.CurrencyCode}", "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
            }
            catch (Exception ex)
            {
                var messages = (ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                viewManager.ShowErrorPopup(messages);
            }
        }

        /// <summary>
        /// If the order has an employee type, this switches to the active default non-employee
        /// common type. It then adds and removes one unit of the configured product until no
        /// applied discount name contains employee. Unlike the loop in EmployeeCheckin, this one
        /// has no attempt limit. First throws when no such type or product exists.
        /// </summary>
        public static void ReturnDefaultOrderType(IOrder order, IOperationService operationService)
        {
            if (order.OrderType.Name.ToLower().Contains("employee"))
            {
                order = operationService.GetOrderById(order.Id);
                operationService.SetOrderType(operationService.GetOrderTypes().First(t =>
                    t.IsActive && !t.Name.ToLower().Contains("employee") && t.IsDefaultForServiceType &&
                    t.OrderServiceType == OrderServiceTypes.CommonOrder), order, Credentials);

                // The first test reads the order fetched before SetOrderType. So the add and
                // remove cycle runs at least once whenever that snapshot still had the employee
                // discount.
                while (order.AppliedDiscounts.Any(d => d.Discount.DiscountType.Name.ToLower().Contains("employee")))
                {
                    Task.Delay(TimeSpan.FromSeconds(0.5)).Wait();

                    order = operationService.GetOrderById(order.Id);

                    var prod = operationService.AddOrderProductItem(1,
                        operationService.GetActiveProducts().First(p => string.Equals(p.Number,
                            Settings.Default.FakeProductSkuForGetEmployeeDiscount, StringComparison.InvariantCultureIgnoreCase)),
                        order, order.Guests.First(), credentials: Credentials);

                    Task.Delay(TimeSpan.FromSeconds(0.5)).Wait();

                    order = operationService.GetOrderById(order.Id);
                    operationService.DeleteOrderItem(order, prod, Credentials);

                    order = operationService.GetOrderById(order.Id);
                }
            }
        }

        /// <summary>
        /// Asks for a phone until a customer is found; a preset phone skips the dialog. Input must
        /// be 10 to 13 digits, and a non-barcode result leaves phone empty, which fails that test.
        /// A wrong format or a failed lookup clears phone and asks again. An AggregateException
        /// stops the loop and returns false, and so does cancelling.
        /// </summary>
        private static bool TryGetCapillaryInfoByPhone(IViewManager viewManager, IOrder order, ref string phone, out CustomerInfo customerInfo, string title = "guest")
        {
            bool isCorrectPhone = false;
            customerInfo = null;

            do
            {
                if (string.IsNullOrEmpty(phone))
                {
                    var setting = new ExtendedInputDialogSettings
                    {
                        EnableBarcode = true,
                        TabTitleBarcode = $"Input {title} phone"
                    };
                    var res = viewManager.ShowExtendedInputDialog("Input " + title + " phone or scan barcode", "", setting);

                    if (res == null)
                    {
                        return false;
                    }

                    if (res is BarcodeInputDialogResult barcodeResult)
                    {
                        phone = barcodeResult.Barcode;
                    }
                }

                if (new Regex("^\\d{10}$|^\\d{11}$|^\\d{12}$|^\\d{13}$").IsMatch(phone))
                {
                    try
                    {
                        // The lookup is by mobile number, and the order number is sent with it.
                        customerInfo = BravaTecApiClient.GetCustomerInfo(phone, SearchClientTypes.MobileNumber, order.Number);

                        isCorrectPhone = true;
                    }
                    catch (AggregateException ex)
                    {
                        // Stops the loop with isCorrectPhone still false, so the method returns
                        // false after the message. The entered phone stays in the ref argument.
                        viewManager.ShowErrorPopup((ex.InnerException != null ? ex.InnerException.Message : ex.Message) + "(" + phone + ")");
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Cleared before the popup, so the next pass shows the dialog again
                        // instead of retrying the same number.
                        phone = string.Empty;

                        viewManager.ShowErrorPopup((ex.InnerException != null ? ex.InnerException.Message : ex.Message) + "(" + phone + ")");
                    }
                }
                else
                {
                    viewManager.ShowErrorPopup("Incorrect phone number");
                    isCorrectPhone = false;
                    phone = string.Empty;
                }
            } while (!isCorrectPhone);

            return isCorrectPhone;
        }

        private static bool TryGetCapillaryInfoByEmail(IViewManager viewManager, IOrder order, out CustomerInfo customerInfo, string title = "guest")
        {
            bool isCorrectPhone = false;
            customerInfo = null;

            do
            {
                var email = viewManager.ShowKeyboard("Input " + title + " email");

                if (!string.IsNullOrEmpty(email))
                {
                    if (new Regex("^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$").IsMatch(email))
                    {
                        try
                        {
                            customerInfo = BravaTecApiClient.GetCustomerInfo(email, SearchClientTypes.EmailId, order.Number);

                            isCorrectPhone = true;
                        }
                        catch (Exception ex)
                        {
                            viewManager.ShowErrorPopup((ex.InnerException != null ? ex.InnerException.Message : ex.Message) + "(" + email + ")");
                        }
                    }
                    else
                    {
                        viewManager.ShowErrorPopup("Incorrect Email");
                        isCorrectPhone = false;
                    }
                }
                else
                {
                    return false;
                }
            } while (!isCorrectPhone);

            return isCorrectPhone;
        }

        /// <summary>
        /// Variant used without a view manager. It checks out any guest already on the order, finds
        /// or creates the front-end client by phone, attaches it and stores the guest record as
        /// JSON. It then reads the wallet balance with no retry prompts. It returns the client, or
        /// null after logging and showing the error.
        /// </summary>
        public static IClient AddClientToOrder(CustomerInfo customerInfo, Guid orderId, IOperationService os)
        {
            try
            {
                var order = os.GetOrderById(orderId);

                var ext = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");

                if (!string.IsNullOrEmpty(ext))
                {                    
                    CheckOutGuest(ext, orderId, os);
                }

                // A new client gets the contact number with a leading + as its main phone, plus
                // the email and the surname. It is then looked up again by phone before being
                // attached.
                var client = os.TryGetClientByPhone(customerInfo.ContactNumber, Credentials);

                if (client == null)
                {
                    var phoneList = new List<PhoneDto> { new PhoneDto { PhoneValue = "+" + customerInfo.ContactNumber, IsMain = true } };
                    var emailList = new List<EmailDto> { new EmailDto { EmailValue = customerInfo.EmailId, IsMain = true } };
                    client = os.CreateClient(Guid.NewGuid(), customerInfo.CustomerFirstName, phoneList, null, DateTime.Now, Credentials);
                    os.ChangeClientEmails(emailList, client, Credentials);
                    os.ChangeClientSurname(customerInfo.CustomerLastName, client, Credentials);
                    client = os.TryGetClientByPhone(customerInfo.ContactNumber, Credentials);
                }

                order = os.GetOrderById(orderId);
                os.AddClientToOrder(order, client, Credentials);

                order = os.GetOrderById(order.Id);
                // The guest key holds the full record; InOrderButtonPressed, CheckOutGuest and
                // OrderCLosed read it back.
                os.TryWriteExternalData(order, JsonConvert.SerializeObject(customerInfo), "Capillary", false, Credentials);

                // Besides returning the balance, this also writes the wallet data to the order.
                decimal blueWalletBalance = GetBlueWalletBalance(customerInfo.ContactNumber, order, os);

                PluginContext.Operations.AddNotificationMessage($"Guest added. {customerInfo.CustomerFullName}. Blue Wallet {blueWalletBalance} {BravaTecPlugin.CurrencyCode}", "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
                PluginContext.Log.Info($"Guest {customerInfo.CustomerFullName} successfully bound to order {order.Number} (BW balance = {blueWalletBalance} {BravaTecPlugin.CurrencyCode})");

                return client;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($"{ex}");
                PluginContext.Operations.AddErrorMessage("Cannot add guest to order:\n" + ex.Message, "Marks & Spencer");
                return null;
            }
        }

        /// <summary>
        /// Returns the balance of the first wallet whose status is ACTIVE in any letter case, and
        /// stores the whole response under the wallet key. It returns zero when no wallet is active
        /// or the call failed. Only one attempt is made, because isTry is never set to true, and
        /// failures are logged. After a failed call the stored text is null, as JsonConvert
        /// serialises a null object.
        /// </summary>
        public static decimal GetBlueWalletBalance(string phone, IOrder order, IOperationService os)
        {
            BlueWalletBalanceResponseDTO blueWalletInfo = null;

            decimal? blueWalletBalance = 0;

            bool isTry = false;

            do
            {
                isTry = false;
              
                try
                {
                    blueWalletInfo = BravaTecApiClient.GetCustomerBlueWalletBalance(phone, order.Number);

                    blueWalletBalance = blueWalletInfo.Wallets?.FirstOrDefault(x => x.WalletStatus.ToUpper() == "ACTIVE")?.WalletBalance;
                }
                catch (Exception ex)
                {
                    var messages = (ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    PluginContext.Log.Error("Blue wallet search issue " + messages + ". Please contact support");
                }
            }
            while (isTry);

            order = os.GetOrderById(order.Id);
            os.AddOrderExternalData("BlueWallet_Wallets", new ExternalDataItem(JsonConvert.SerializeObject(blueWalletInfo), false), order, Credentials);

            os.TryWriteExternalData(order, JsonConvert.SerializeObject(blueWalletInfo), "BlueWallet_Wallets", false, Credentials);

            if (blueWalletBalance == null)
            {
                blueWalletBalance = decimal.Zero;
            }

            return blueWalletBalance.Value;
        }

        /// <summary>
        /// Same steps as the public AddClientToOrder, except that the wallet balance uses the
        /// overload with a retry popup and nothing is returned.
        /// </summary>
        private static void AddClientToOrder(CustomerInfo customerInfo, Guid orderId, IOperationService os, IViewManager vm)
        {
            try
            {
                var order = os.GetOrderById(orderId);

                var ext = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");

                if (!string.IsNullOrEmpty(ext))
                {
                    CheckOutGuest(ext, orderId, os);
                }

                var client = os.TryGetClientByPhone(customerInfo.ContactNumber, Credentials);

                if (client == null)
                {
                    var phoneList = new List<PhoneDto> { new PhoneDto { PhoneValue = "+" + customerInfo.ContactNumber, IsMain = true } };
                    var emailList = new List<EmailDto> { new EmailDto { EmailValue = customerInfo.EmailId, IsMain = true } };
                    client = os.CreateClient(Guid.NewGuid(), customerInfo.CustomerFirstName, phoneList, null, DateTime.Now, Credentials);
                    os.ChangeClientEmails(emailList, client, Credentials);
                    os.ChangeClientSurname(customerInfo.CustomerLastName, client, Credentials);
                    client = os.TryGetClientByPhone(customerInfo.ContactNumber, Credentials);
                }

                order = os.GetOrderById(orderId);
                os.AddClientToOrder(order, client, Credentials);

                order = os.GetOrderById(order.Id);
                os.TryWriteExternalData(order, JsonConvert.SerializeObject(customerInfo), "Capillary", false, Credentials);

                decimal blueWalletBalance = GetBlueWalletBalance(customerInfo.ContactNumber, order, os, vm);

                PluginContext.Operations.AddNotificationMessage($"Guest added. {customerInfo.CustomerFullName}. Blue Wallet {blueWalletBalance} {BravaTecPlugin.CurrencyCode}", "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));

                PluginContext.Log.Info($"Guest {customerInfo.CustomerFullName} successfully bound to order {order.Number} (BW balance = {blueWalletBalance} {BravaTecPlugin.CurrencyCode})");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($"{ex}");
                PluginContext.Operations.AddErrorMessage("Cannot add guest to order:\n" + ex.Message, "Marks & Spencer");
            }
        }

        /// <summary>
        /// Interactive variant: after a failed call the cashier can retry. Cancelling leaves the
        /// balance at zero and stores the last response, serialised as null when no call succeeded.
        /// </summary>
        private static decimal GetBlueWalletBalance(string phone, IOrder order, IOperationService os, IViewManager viewManager)
        {
            BlueWalletBalanceResponseDTO blueWalletInfo = null;

            decimal? blueWalletBalance = 0;

            bool isTry = false;

            do
            {
                isTry = false;

                try
                {
                    blueWalletInfo = BravaTecApiClient.GetCustomerBlueWalletBalance(phone, order.Number);

                    // FirstOrDefault gives null when no wallet is active, and the ?. chain keeps
                    // that null; it becomes zero below.
                    blueWalletBalance = blueWalletInfo.Wallets?.FirstOrDefault(x => x.WalletStatus.ToUpper() == "ACTIVE")?.WalletBalance;
                }
                catch (Exception ex)
                {
                    var messages = (ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    isTry = viewManager.ShowRetryCancelPopup("Blue wallet search issue", messages + ". Please contact support");
                }
            }
            while (isTry);
           
            order = os.GetOrderById(order.Id);
            
            os.AddOrderExternalData("BlueWallet_Wallets", new ExternalDataItem(JsonConvert.SerializeObject(blueWalletInfo), false), order, Credentials);

            if (blueWalletBalance == null)
            {
                blueWalletBalance = decimal.Zero;
            }

            return blueWalletBalance.Value;
        }

        /// <summary>
        /// Detaches a guest. The guest and wallet keys are each deleted after a one-second pause
        /// and a fresh read, and every client on the order is removed. A warning then names the
        /// guest from the JSON passed in, not from the order. The two-second sleep at the end holds
        /// the calling thread before its next edit. Errors become a notification.
        /// </summary>
        public static void CheckOutGuest(string orderExtData, Guid orderId, IOperationService os)
        {
            try
            {
                // With no stored guest there is nothing to remove, so clients are left on the
                // order.
                if (string.IsNullOrEmpty(orderExtData))
                {
                    return;
                }

                var order = os.GetOrderById(orderId);

                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary")))
                {
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                    order = os.GetOrderById(orderId);
                    os.DeleteOrderExternalData("Capillary", order, Credentials);
                }

                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Wallets")))
                {
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                    order = os.GetOrderById(orderId);
                    os.DeleteOrderExternalData("BlueWallet_Wallets", order, Credentials);
                }

                if (order.CustomerIds != null && order.CustomerIds.Count > 0)
                {
                    // The loop goes over the CustomerIds of the order read before it. Reassigning
                    // order inside gives each edit a fresh read but does not change which ids are
                    // visited.
                    foreach (var cl in order.CustomerIds)
                    {
                        order = os.GetOrderById(orderId);
                        os.RemoveOrderClient(order, os.GetClientById(cl), Credentials);
                    }
                }

                // Text that is not valid guest JSON throws here, after the clients were already
                // removed, and ends in the error notification.
                var customerInfo = JsonConvert.DeserializeObject<CustomerInfo>(orderExtData);
                PluginContext.Operations.AddWarningMessage($"Guest {customerInfo.CustomerFullName} removed from order #{order.Number}", "Marks & Spencer", TimeSpan.FromSeconds(5));

                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($"{ex}");
                PluginContext.Operations.AddNotificationMessage("Cannot remove guest from order:\n" + ex.Message, "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
            }
        }

        /// <summary>
        /// Posts a closed order to the loyalty API once per order. Orders last changed on another
        /// terminal and repeat events for the same order are skipped. After a ten-second wait the
        /// order is read again, any earlier sent record is deleted, and the order is sent with the
        /// guest's phone or an empty string. On success the sent request is stored as JSON, which
        /// OrderDeleted later uses for the refund. The method is async void, so errors cannot reach
        /// the caller and are logged here.
        /// </summary>
        internal static async void OrderCLosed(IOrder order)
        {
            try
            {
                if (IsOrderWasClosedNotInCurrentTerminal(order, "Capilary"))
                {
                    return;
                }

                if (_currentClosedOrderId == order.Id)
                {
                    return;
                }

                // The id is recorded before the wait, so a repeat event for the same order during
                // the wait is skipped.
                _currentClosedOrderId = order.Id;

                // Waits 10s before re-reading the order, so the closed state and external data are
                // final.
                Thread.Sleep(10000);

                // Thread.Sleep runs before the first await, so it blocks the thread that raised
                // the close event for the full ten seconds. A null from TryGetOrderById ends the
                // method.
                order = PluginContext.Operations.TryGetOrderById(order.Id);

                if (order == null)
                {
                    return;
                }

                // If the order already has a sent record, it is deleted, along with any
                // sent-delete record, before the new send. The stored record then matches the
                // latest send.
                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary_Sended_Transaction")))
                {
                    DeleteCapilaryExternalData(order);
                }

                PluginContext.Log.Info($"Closing order #{order.Number}");

                PluginContext.Log.Info("Sending a closed order to Capilary");

                var ext = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");

                var customerInfo = !string.IsNullOrEmpty(ext) ? JsonConvert.DeserializeObject<CustomerInfo>(ext) : null;

                // With no guest, the order is still sent, with an empty phone.
                var sendOrderInfo = new OrderRequestDTO(order, customerInfo?.ContactNumber ?? string.Empty);


                // A false result leaves no sent record, so a later delete of this order finds
                // nothing to refund.
                if (!await BravaTecApiClient.SendOrder(sendOrderInfo, order.Number))
                {
                    return;
                }

                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.TryWriteExternalData(order, JsonConvert.SerializeObject(sendOrderInfo), "Capillary_Sended_Transaction", false, Credentials);

                PluginContext.Log.Info($"Sended Capillary transaction successfully saved to order #{order.Number} ({order.Id}).");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Turns the stored sent request into a refund through ChangeTransactionToRefund and posts
        /// it, blocking on the task result. A false result is logged and raised as an exception
        /// naming the first loyalty transaction id. Errors go to the caller, OrderDeleted, which
        /// logs them.
        /// </summary>
        private static OrderRequestDTO RefundCapilaryOrder(IOrder order, string sendedTransactionStr)
        {
            try
            {
                var sendedTransaction = JsonConvert.DeserializeObject<OrderRequestDTO>(sendedTransactionStr);
                sendedTransaction.ChangeTransactionToRefund();
                var ext = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");

                var checkSend = BravaTecApiClient.SendOrder(sendedTransaction, order.Number).Result;
                if (!checkSend)
                {
                    PluginContext.Log.Error($"Failed to submit refund for order #{order.Number} ({order.Id}) to Capilary.");
                    throw new Exception("Failed to post Capillary refund for transaction #" + sendedTransaction.LoyaltyTransactions.First().Id + ".");
                }
                return sendedTransaction;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the order as re-read after the deletes; OrderCLosed ignores that value. It also
        /// clears the sent-delete record, so OrderDeleted's check for that record does not skip
        /// this order later.
        /// </summary>
        private static IOrder DeleteCapilaryExternalData(IOrder order)
        {
            /*Unused resource External data "Capillary_Sended_Transaction".
             We will remove unwanted client data that prevents the refund request from being submitted.*/
            try
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                PluginContext.Operations.TryDeleteExternalData("Capillary_Sended_Transaction", order, Credentials);
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                PluginContext.Log.Warn($"Deprecated ExternalDataCapillarySendedTransaction deleted from order #{order.Number} ({order.Id}).");

                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary_Sended_Delete_Transaction")))
                {
                    PluginContext.Operations.TryDeleteExternalData("Capillary_Sended_Delete_Transaction", order, Credentials);
                    order = PluginContext.Operations.TryGetOrderById(order.Id);
                }
                return order;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The wallet and gift card refunds run independently. Each catches its own errors, so a
        /// gift card refund is tried even when the wallet refund fails.
        /// </summary>
        private static void CheckOrderToRefund(IOrder order)
        {
            CheckOrderToBWRefund(order);
            CheckOrderToGCRefund(order);
        }

        /// <summary>
        /// Refunds a wallet payment for an order. The response comes from memory or, failing that,
        /// from the order's response key. The request is taken from memory only when the response
        /// was; otherwise BlueWalletRefund reads it from the request key. Nothing is sent while the
        /// order still holds a payment of the wallet payment system, and after the refund both keys
        /// are deleted.
        /// </summary>
        internal static void CheckOrderToBWRefund(IOrder order)
        {
            if (order == null)
            {
                return;
            }

            try
            {
                BlueWalletTransactionRequestDTO transactionRequest = null;

                if (!BlueWalletTransactionResponses.TryGetValue(order.Id, out var transactionResponse))
                {
                    var externalDataBlueWalletTransactionResponse = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Response");
                    transactionResponse = !string.IsNullOrEmpty(externalDataBlueWalletTransactionResponse)
                        ? JsonConvert.DeserializeObject<BlueWalletTransactionResponseDTO>(externalDataBlueWalletTransactionResponse)
                        : transactionResponse;
                }
                else
                {
                    BlueWalletTransactionRequests.TryGetValue(order.Id, out transactionRequest);
                }

                // Without a response there is nothing to cancel, so the keys are left as they are.
                if (transactionResponse == null)
                {
                    PluginContext.Log.Info($"Transaction not found. Refund (BlueWallet) for order # {order.Number} ({order.Id}) will not be sent.");
                    return;
                }

                var pluginPaymentsTypes = PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.BlueWalletPaymentProcessor.PaymentSystemKey);
                // Compares the type ids of the order's payments with the active payment types of
                // that payment system.
                if (order.Payments.Any(x => pluginPaymentsTypes.Any(y => y.Id == x.Type.Id)))
                {
                    PluginContext.Log.Info($"Order {order.Number} ({order.Id}) has a plugin payment type. Refund (BlueWallet) will be sent before the payment type is cancelled.");
                    return;
                }

                // BlueWalletRefund catches its own errors, so the two keys below are deleted even
                // when the refund call failed.
                BlueWalletRefund(order, transactionResponse, transactionRequest);
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.DeleteOrderExternalData("BlueWallet_Transaction_Response", order, Credentials);
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.DeleteOrderExternalData("BlueWallet_Transaction_Request", order, Credentials);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage("Refund error:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), "Marks & Spencer");
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Gift card counterpart of CheckOrderToBWRefund. Here, when the response is not in memory,
        /// request and response are both read from external data, and GiftCardRefund receives the
        /// request directly.
        /// </summary>
        internal static void CheckOrderToGCRefund(IOrder order)
        {
            try
            {
                if (order == null)
                {
                    return;
                }

                GiftCardTransactionRequestDTO transactionRequest = null;

                if (!GiftCardTransactionResponses.TryGetValue(order.Id, out var transactionResponse))
                {
                    var externalDataBlueWalletTransactionResponse = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Response");
                    if (!string.IsNullOrEmpty(externalDataBlueWalletTransactionResponse))
                    {
                        transactionResponse = JsonConvert.DeserializeObject<PrepaidCardDetails>(externalDataBlueWalletTransactionResponse);
                        // A response key with no request key throws, because JsonConvert does not
                        // accept a null string. The catch reports it as a refund error.
                        transactionRequest = JsonConvert.DeserializeObject<GiftCardTransactionRequestDTO>(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Request"));
                    }
                }
                else
                {
                    GiftCardTransactionRequests.TryGetValue(order.Id, out transactionRequest);
                }

                if (transactionResponse == null)
                {
                    PluginContext.Log.Info($"Transaction not found. Refund (GiftCard) for order # {order.Number} ({order.Id}) will not be sent.");
                    return;
                }

                var pluginPaymentsTypes = PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.GiftCardPaymentProcessor.PaymentSystemKey);
                if (order.Payments.Any(x => pluginPaymentsTypes.Any(y => y.Id == x.Type.Id)))
                {
                    PluginContext.Log.Info($"Order {order.Number} ({order.Id}) has a plugin payment type. Refund (GiftCard) will be sent before the payment type is cancelled.");
                    return;
                }

                // As in the wallet case, GiftCardRefund catches its own errors, so both keys are
                // deleted afterwards either way.
                GiftCardRefund(order, transactionRequest, transactionResponse);
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.DeleteOrderExternalData("GiftCard_Transaction_Response", order, Credentials);
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.DeleteOrderExternalData("GiftCard_Transaction_Request", order, Credentials);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage("Refund error:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), "Marks & Spencer");
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Cancels a wallet redemption. The request supplies the transaction key and the order
        /// number is the original reference. The response's redemption supplies the batch number,
        /// the approval code and the wallet number. Errors are shown as a five-second warning and
        /// logged, not rethrown.
        /// </summary>
        internal static void BlueWalletRefund(IOrder order, BlueWalletTransactionResponseDTO transactionResponse, BlueWalletTransactionRequestDTO transactionRequest = null)
        {
            try
            {
                if (transactionRequest == null)
                {
                    transactionRequest = JsonConvert.DeserializeObject<BlueWalletTransactionRequestDTO>(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Request"));
                }

                BravaTecApiClient.BlueWalletRefund(new BlueWalletCancelTransactionRequestDTO
                {
                    TransactionKey = transactionRequest.TransactionKey,
                    OriginalUniqueReferenceCode = order.Number.ToString(),
                    OriginalBatchNumber = transactionResponse.Redemptions.CurrentBatchNumber,
                    OriginalApprovalCode = transactionResponse.Redemptions.ApprovalCode,
                }, transactionResponse.Redemptions.WalletNumber, order.Number);

                PluginContext.Operations.AddNotificationMessage($"Refunded transaction for order #{order.Number}.", "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));

                PluginContext.Log.Info($"Refunded transaction (BlueWallet) for order #{order.Number} ({order.Id}).");
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddWarningMessage("Refund error:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), "Marks & Spencer", TimeSpan.FromSeconds(5));
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Cancels a gift card redemption using the requested amount, the order number, and from
        /// the response the batch number as text, the approval code and the card number. Errors are
        /// shown and logged, not rethrown. The warning shows only the inner exception's message, so
        /// it is blank after the prefix when there is no inner exception.
        /// </summary>
        internal static void GiftCardRefund(IOrder order, GiftCardTransactionRequestDTO transactionRequest, PrepaidCardDetails transactionResponse = null)
        {
            try
            {
                if (transactionResponse == null)
                {
                    transactionResponse = JsonConvert.DeserializeObject<PrepaidCardDetails>(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Response"));
                }

                BravaTecApiClient.GiftCardRefund(new GiftCardCancelTransactionRequestDTO(
                    transactionRequest.Amount,
                    order.Number,
                    transactionResponse.CurrentBatchNumber.ToString(),
                    transactionResponse.ApprovalCode,
                    transactionResponse.CardNumber), order.Number);

                PluginContext.Operations.AddNotificationMessage($"Refunded transaction for order #{order.Number}.", "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));

                PluginContext.Log.Info($"Refunded transaction (GiftCard) for order #{order.Number} ({order.Id}).");
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddWarningMessage("Refund error:\n" + ex.InnerException?.Message, "Marks & Spencer", TimeSpan.FromSeconds(5));
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Runs before a receipt is printed. It moves the order's in-memory wallet and gift card
        /// transactions into its external data, so they outlive the in-memory dictionaries. Each
        /// half has its own try, so a wallet error does not stop the gift card part. When the order
        /// is marked as refunded, a half instead only drops the stored request and resets the
        /// marker.
        /// </summary>
        internal static void BeforeDoCheque((IOrder order, IReadOnlyCollection<IPaymentItem> paymentItems, IOperationService operationService, IViewManager viewManager) tuple)
        {
            //BlueWallet data operations
            try
            {
                var order = tuple.order;

                if (BlueWalletRefundedOrderId == order.Id)
                {
                    // The edit session is submitted even when no delete was added to it.
                    var editSession = tuple.operationService.CreateEditSession();
                    if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Request")))
                    {
                        editSession.DeleteOrderExternalData("BlueWallet_Transaction_Request", order);
                    }
                    tuple.operationService.SubmitChanges(editSession, Credentials);
                    BlueWalletRefundedOrderId = Guid.Empty;
                }
                else if (BlueWalletTransactionRequests.TryGetValue(order.Id, out var transactionRequest) && BlueWalletTransactionResponses.TryGetValue(order.Id, out var transactionResponse))
                {
                    // An old request key is deleted first. Request and response are then written,
                    // with fresh reads between edits, and the memory entries are dropped, so a
                    // later CheckOrderToBWRefund finds them in external data.
                    if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Request")))
                    {
                        tuple.operationService.DeleteOrderExternalData("BlueWallet_Transaction_Request", order, credentials: Credentials);
                    }

                    order = PluginContext.Operations.GetOrderById(order.Id);
                    tuple.operationService.TryWriteExternalData(order, JsonConvert.SerializeObject(transactionRequest), "BlueWallet_Transaction_Request", false, Credentials);

                    order = PluginContext.Operations.GetOrderById(order.Id);
                    tuple.operationService.TryWriteExternalData(order, JsonConvert.SerializeObject(transactionResponse), "BlueWallet_Transaction_Response", false, Credentials);

                    BlueWalletTransactionRequests.Remove(order.Id);
                    BlueWalletTransactionResponses.Remove(order.Id);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
            //GiftCard data operations
            try
            {
                // The order is re-read because the wallet half may have changed it.
                var order = tuple.operationService.GetOrderById(tuple.order.Id);
                if (GiftCardRefundedOrderId == order.Id)
                {
                    var editSession = tuple.operationService.CreateEditSession();
                    if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Request")))
                    {
                        editSession.DeleteOrderExternalData("GiftCard_Transaction_Request", order);
                    }
                    tuple.operationService.SubmitChanges(editSession, Credentials);
                    GiftCardRefundedOrderId = Guid.Empty;
                }
                else if (GiftCardTransactionRequests.TryGetValue(order.Id, out var transactionRequest) && GiftCardTransactionResponses.TryGetValue(order.Id, out var transactionResponse))
                {
                    // Here the deletes and writes share one edit session that is submitted once,
                    // instead of separate edits with re-reads as in the wallet half.
                    var editSession = tuple.operationService.CreateEditSession();
                    if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Request")))
                    {
                        editSession.DeleteOrderExternalData("GiftCard_Transaction_Request", order);
                    }

                    if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Response")))
                    {
                        editSession.DeleteOrderExternalData("GiftCard_Transaction_Response", order);
                    }

                    editSession.AddOrderExternalData("GiftCard_Transaction_Request", new ExternalDataItem(JsonConvert.SerializeObject(transactionRequest), false), order);
                    editSession.AddOrderExternalData("GiftCard_Transaction_Response", new ExternalDataItem(JsonConvert.SerializeObject(transactionResponse), false), order);
                    tuple.operationService.SubmitChanges(editSession, Credentials);
                    GiftCardTransactionRequests.Remove(order.Id);
                    GiftCardTransactionResponses.Remove(order.Id);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// When an order that was sent is deleted, this refunds its wallet and gift card payments
        /// and then posts a refund of the sent transaction. It skips orders last changed on another
        /// terminal, repeats of the last handled id, storno orders of that id, orders with a
        /// sent-delete record and orders with no sent record. Any error is logged.
        /// </summary>
        internal static void OrderDeleted(IOrder order)
        {
            try
            {
                if (IsOrderWasClosedNotInCurrentTerminal(order, "Capilary"))
                {
                    return;                    
                }

                if (_currentDeleteOrderId == order.Id)
                {
                    return;
                }

                // A storno order refers back to its original through StornedOrderId. When that is
                // the order just handled, the reversal event is not processed again.
                if (order.StornedOrderId.HasValue)
                {
                    if (order.StornedOrderId.Value.Equals(_currentDeleteOrderId))
                    {
                        return;
                    }
                }
                
                // Recorded before the re-read and the waits, so repeat events that arrive
                // meanwhile return early.
                _currentDeleteOrderId = order.Id;

                order = PluginContext.Operations.TryGetOrderById(order.Id);

                if (order == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary_Sended_Delete_Transaction")))
                {
                    return;
                }

                var extSendedTransaction = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary_Sended_Transaction");
                if (string.IsNullOrEmpty(extSendedTransaction))
                {
                    PluginContext.Log.Info($"No submitted transaction found for order #{order.Number} ({order.Id}). No refund request will be submitted.");
                    return;
                }

                // Five-second pause before the refunds. CheckOrderToRefund runs first, so the
                // wallet and gift card refunds are attempted even when the loyalty refund then
                // fails.
                System.Threading.Thread.Sleep(5000);
                PluginContext.Log.Warn($"Checking if a Capillary or BlueWallet or GiftCard transaction refund is needed.");
                CheckOrderToRefund(order);

                RefundCapilaryOrder(order, extSendedTransaction);

                PluginContext.Log.Warn($"Refunded transaction for deleting order #{order.Number} ({order.Id}) (Capilary).");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Rounds cash payments on the payment screen. The cash part is cut down to a multiple of
        /// RoundingPrecision, and the remainder is added as a payment of the configured rounding
        /// type. It stops with an error message when that type is missing or the precision is not
        /// positive. It does nothing when the cash item is zero, when there is no remainder, or
        /// when a rounding payment already exists.
        /// </summary>
        internal static void PaymentScreenUpdated((IPaymentScreenUpdatedContext, IViewManager) tuple)
        {
            try
            {
                var roundingBalancePaymentMethodId = Settings.Default.RoundingBalancePaymentMethodId;
                var paymentType = PluginContext.Operations.TryGetPaymentTypeById(roundingBalancePaymentMethodId);
                if (paymentType == null)
                {
                    var message = string.Format("Payment ID for rounding was not found. Check the config. Id payment {0}", roundingBalancePaymentMethodId);
                    PluginContext.Log.Error(message);
                    PluginContext.Operations.AddErrorMessage(message, "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
                    return;
                }

                var roundingPrecision = Settings.Default.RoundingPrecision;

                // Zero or negative precision is rejected here because the value is used as a
                // divisor below.
                if (!decimal.TryParse(roundingPrecision.ToString(), out decimal roundingPrecisionConvert) || roundingPrecision <= 0)
                {
                    var message = string.Format("Сheck the RoundingPrecision parameter in the config. Rounding precision {0}", roundingPrecision);
                    PluginContext.Log.Error(message);
                    PluginContext.Operations.AddErrorMessage(message, "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
                    return;
                }
                
                var paymentItems = tuple.Item1.Payments.ToList();

                var cashPayment = paymentItems.FirstOrDefault(p => p.Type.Kind == PaymentTypeKind.Cash);

                // With no cash item, cashPayment?.Sum is null and the comparison is false, so the
                // method goes on. The edit below then finds no cash and adds nothing.
                if (cashPayment?.Sum == 0)
                {
                    return;
                }

                PluginContext.Operations.TryEditCurrentPaymentScreen(x =>
                {
                    var order = PluginContext.Operations.GetOrderById(tuple.Item1.OrderId);
                    decimal roudrailDebt = 0;
                    decimal roudrailRemains = 0;
                    if (paymentItems.Any(p => p.Type.Kind == PaymentTypeKind.Cash))
                    {
                        var sumPaymentCash = paymentItems.Where(p => p.Type.Kind == PaymentTypeKind.Cash).Sum(p => p.Sum);
                        var resultSum = order.ResultSum;                       
                        // When payments exceed the order total, as when change is due, the
                        // remainder comes from the total and the cash item keeps its full amount.
                        // Example: total 10.10, precision 0.25, cash 20 gives floor(40.4) times
                        // 0.25 = 10.00, a remainder of 0.10, and a debt reset to 20.
                        if (resultSum < paymentItems.Sum(p => p.Sum))
                        {
                            roudrailDebt = Math.Floor(resultSum / roundingPrecision) * roundingPrecision;
                            roudrailRemains = resultSum - roudrailDebt;
                            roudrailDebt = sumPaymentCash;
                        }
                        else
                        {
                            // Otherwise the cash sum itself is rounded down. Example: cash 10.10
                            // with precision 0.25 becomes 10.00, with a remainder of 0.10; cash of
                            // exactly 10.00 leaves no remainder and nothing changes.
                            roudrailDebt = Math.Floor(sumPaymentCash / roundingPrecision) * roundingPrecision;
                            roudrailRemains = sumPaymentCash - roudrailDebt;
                        }

                    }

                    if (roudrailRemains > 0)
                    {
                        // An existing rounding payment means the rounding was already applied, so
                        // a later screen update does not add it twice.
                        if (order.Payments.Any(i => i.Type.Id == paymentType.Id))
                        {
                            return null;
                        }

                        // The cash item is set to the rounded amount. The order is then read again
                        // before the remainder is added with the rounding payment type.
                        x.Item3.ChangePaymentItemSum(roudrailDebt, credentials: Credentials, 
                            deltaDiscountSum: 0, paymentItem: cashPayment, order: order);
                        
                        PluginContext.Log.Info(string.Format("Rounding up the payment for order {0} in the amount of {1}", order.Number, roudrailDebt));
                        
                        order = PluginContext.Operations.GetOrderById(tuple.Item1.OrderId);

                        x.Item3.AddPaymentItem(roudrailRemains,  null, paymentType, order, Credentials);
                        PluginContext.Log.Info(string.Format("Added the remainder of the rounding. Order number {0}. Amount {1}", order.Number, roudrailRemains));
                    }
                    return null;
                });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Tracks the screen for OrderChanged. The edit screen records the order and its current
        /// type. The pay screen records the order but clears the screen and the type. Any other
        /// screen clears all three.
        /// </summary>
        internal static void ScreenChanged(IScreen screen)
        {
            try
            {
                switch (screen)
                {
                    case IOrderPayScreen payScreen:
                        _currentOrderId = payScreen.Order.Id;
                        _currentScreen = null;
                        _orderTypeId = null;
                        break;
                    case IOrderEditScreen editScreen:
                        _currentScreen = screen;
                        _currentOrderId = editScreen.Order.Id;
                        _orderTypeId = editScreen.Order.OrderType?.Id;
                        break;
                    default:
                        _currentScreen = null;
                        _currentOrderId = Guid.Empty;
                        _orderTypeId = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Before the payment screen opens, this drops wallet and gift card request and response
        /// keys whose request text does not contain this order's id. Such a request is treated as
        /// stale and is not kept for this order's refunds.
        /// </summary>
        internal static void NavigatingToPaymentScreen((IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) tuple)
        {
            //BlueWallet data operations
            try
            {
                var order = tuple.order;
                var bwRequest = PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, "BlueWallet_Transaction_Request");
                var bwResponse = PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, "BlueWallet_Transaction_Response");
                if (!string.IsNullOrEmpty(bwRequest) && !bwRequest.Contains(tuple.order.Id.ToString()))
                {
                    var editSession = tuple.operationService.CreateEditSession();
                    editSession.DeleteOrderExternalData("BlueWallet_Transaction_Request", order);
                    if (!string.IsNullOrEmpty(bwResponse))
                    {
                        editSession.DeleteOrderExternalData("BlueWallet_Transaction_Response", order);
                    }
                    tuple.operationService.SubmitChanges(editSession, Credentials);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
            //GiftCard data operations
            try
            {
                var order = tuple.operationService.GetOrderById(tuple.order.Id);
                var gcRequest = PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, "GiftCard_Transaction_Request");
                var gcResponse = PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, "GiftCard_Transaction_Response");
                // Returns early when there is no request or it mentions this order's id. Otherwise
                // both keys are removed in one edit session.
                if (string.IsNullOrEmpty(gcRequest) || gcRequest.Contains(tuple.order.Id.ToString()))
                {
                    return;
                }
                var editSession = tuple.operationService.CreateEditSession();
                editSession.DeleteOrderExternalData("GiftCard_Transaction_Request", order);
                if (!string.IsNullOrEmpty(gcResponse))
                {
                    editSession.DeleteOrderExternalData("GiftCard_Transaction_Response", order);
                }
                tuple.operationService.SubmitChanges(editSession, Credentials);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Reverts a manual change to an employee order type. When an edit screen is recorded, and
        /// the order is not a delivery, has an employee type and has no employee key, the cashier
        /// is told. The type then goes back to the one recorded by ScreenChanged, or to the default
        /// non-employee common type if that one is an employee type or unknown.
        /// </summary>
        internal static void OrderChanged(IOrder order)
        {
            try
            {
                // Changes made while the menu handler runs are ignored, so its own employee
                // check-in is not reverted.
                if (_isUpdatingFromPlugin)
                {
                    return;
                }

                if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                {
                    if (_itemsWithSum != null && _itemsWithSum.ContainsKey(order.Id))
                    {
                        _itemsWithSum.Remove(order.Id);
                    }
                }

                var employeeOrderTypes = PluginContext.Operations.GetOrderTypes().Where(t => t.IsActive && t.Name.ToLower().Contains("employee"));
                if (employeeOrderTypes == null && employeeOrderTypes.Count() > 0)
                {
                    return;
                }

                // Only orders with an active employee type are considered, and only while an edit
                // screen is recorded.
                if (_currentScreen == null || !employeeOrderTypes.Any(x => x.Id == order.OrderType.Id))
                {
                    return;
                }

                if (order == null)
                {
                    return;
                }
                                
                if (order is IDeliveryOrder)
                {
                    return;
                }

                // A stored employee id means the type was set by a check-in, so it stays.
                if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Employee")))
                {
                    return;
                }

                try
                {
                    PluginContext.Log.Info("User \"" + CurrentUser.Name + "\" is trying to change order type!!!");

                    // TryEditCurrentOrder supplies a tuple; Item2 is used for the order edits and
                    // Item3 for the popup.
                    PluginContext.Operations.TryEditCurrentOrder(x =>
                    {
                        x.Item3.ShowClosePopup("Order type changing", "You are trying to change order type for the order, but it is prohibitted.\nThe order type will not be changed!");
                        
                        var type = _orderTypeId.HasValue ? x.Item2.TryGetOrderTypeById(_orderTypeId.Value) : null;

                        // The recorded type is reused only if it is not an employee type.
                        // Otherwise First picks the default non-employee common type; it throws
                        // when none exists, and the inner catch logs that with the order number.
                        if (type != null && !type.Name.ToLower().Contains("employee"))
                        {
                            x.Item2.SetOrderType(type, order, Credentials);
                            return;
                        }                        

                        x.Item2.SetOrderType(x.Item2.GetOrderTypes().First(t =>
                            t.IsActive && !t.Name.ToLower().Contains("employee") && t.IsDefaultForServiceType &&
                            t.OrderServiceType == OrderServiceTypes.CommonOrder), order, Credentials);
                    });
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"OrderChanged #{order.Number} has been failed: \n {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// True when the order was last changed on a terminal other than the host, so the close and
        /// delete handlers act only on the terminal that made the change. sender only labels the
        /// log.
        /// </summary>
        internal static bool IsOrderWasClosedNotInCurrentTerminal(IOrder order, string sender)
        {
            var currentTerminalId = PluginContext.Operations.GetHostTerminal().Id;
            var orderTerminalId = order.LastChangedTerminalId;

            if (currentTerminalId == orderTerminalId)
            {
                return false;
            }

            PluginContext.Log.Info($"====={sender}=====");
            PluginContext.Log.Warn($"Current terminal: {currentTerminalId} is not equals to last changed terminal id: {orderTerminalId}, order: {order.Number} will not send in Capilary!");
            return true;
        }

        /// <summary>
        /// Keeps the logged-in user for the log line in OrderChanged.
        /// </summary>
        internal static void CurrentUserChanged(IUser user) => CurrentUser = user;

    }
}

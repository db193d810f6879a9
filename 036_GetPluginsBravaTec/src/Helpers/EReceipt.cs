/*
 * Decides at the payment step whether an order gets an electronic receipt, and keeps the order
 * type, the stored email and the print flag in line with that choice. If the customer data saved
 * on the order has an email, that email is stored under the "EReciept" key and the order moves to
 * its eReceipt order type. If the data has no email, the cashier chooses a receipt type and types
 * an address. Order types come in pairs, a base name and the same name ending in "eReceipt", and
 * CheckAndChangeOrderType moves the order between the two. After each edit the order is read again
 * by id, so the next edit starts from its latest state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Get.Plugins.BravaTec.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Get.Plugins.BravaTec.Helpers
{
    public class EReceipt
    {
        /// <summary>
        /// Handles the payment-screen navigation event and passes on only the order and two
        /// services. Any exception is logged and shown to the cashier in an error popup, not thrown
        /// to the caller.
        /// </summary>
        public static void OnNavigatingToPaymentScreen(
            (IOrder order,
            IPointOfSale pointOfSale,
            IOperationService operationService,
            IViewManager viewManager,
            INavigatingToPaymentScreenOperationContext context) obj)
        {
            try
            {
                ERecieptProcessor((obj.order, obj.operationService, obj.viewManager));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[{nameof(OnNavigatingToPaymentScreen)}]:\n{ex}");
                obj.viewManager.ShowErrorPopup("Get error in OnNavigatingToPaymentScreen:\n" + ex.Message);
            }
        }

        /// <summary>
        /// An order with no order type stops here, because CheckAndChangeOrderType reads the type's
        /// name. An order with no customer data stored is left unchanged.
        /// </summary>
        private static void ERecieptProcessor(
            (IOrder order, IOperationService operationService, IViewManager viewManager) obj)
        {
            if (obj.order.OrderType is null)
            {
                obj.viewManager.ShowErrorPopup($"Order type is not set. Please contact support");
                PluginContext.Log.Warn($"eReceipt error: order type is not set. ");
                return;

            }

            // This is the customer info saved on the order as JSON. When it is null or empty,
            // nothing below runs.
            var capillaryStr = obj.operationService.TryGetOrderExternalDataByKey(obj.order, "Capillary");
            if (!string.IsNullOrEmpty(capillaryStr))
            {
                var capillaryRequest = JsonConvert.DeserializeObject<CustomerInfo>(capillaryStr);
                if (!string.IsNullOrEmpty(capillaryRequest.EmailId))
                {
                    // The order moves to its eReceipt variant before the email is saved. It is
                    // then read again by id so the write starts from the order's current state.
                    CheckAndChangeOrderType(obj.order, obj.operationService, obj.viewManager, true);
                    obj.order = PluginContext.Operations.GetOrderById(obj.order.Id);

                    // The address is stored as non-public external data under the same key that
                    // CheckOrAddEmail reads back.
                    obj.operationService.AddOrderExternalData(
                        "EReciept",
                        new ExternalDataItem(capillaryRequest.EmailId, false),
                        obj.order,
                        BravaTecHandler.Credentials);

                    // This runs only when the print setting is on. Any earlier "eBill" entry is
                    // deleted first, so a Yes answer now leaves no flag from an earlier visit.
                    if (Properties.Settings.Default.EBillPrint)
                    {
                        obj.order = PluginContext.Operations.GetOrderById(obj.order.Id);
                        obj.operationService.DeleteOrderExternalData("eBill",
                            obj.order,
                            BravaTecHandler.Credentials);
                        obj.order = PluginContext.Operations.GetOrderById(obj.order.Id);

                        // "eBill" records that the guest declined a printed receipt: the flag is
                        // true when the guest answers No to "Print receipt?", and is written only
                        // then.
                        var eBillFlag = !obj.viewManager.ShowOkCancelPopup("Harbor Stores",
                            "Print receipt?",
                            "Yes",
                            "No");

                        if (eBillFlag)
                        {
                            obj.operationService.AddOrderExternalData(
                                "eBill",
                                new ExternalDataItem(eBillFlag.ToString(), true),
                                obj.order,
                                BravaTecHandler.Credentials);
                        }

                        return;

                    }
                }
                else
                {
                    // The customer is known but has no email, so the cashier is asked instead.
                    CheckOrAddEmail(obj.viewManager, obj.order, obj.operationService);
                }
            }
        }


        /// <summary>
        /// Repeats until the cashier picks a non-eReceipt option, cancels the keyboard, or enters
        /// an address that passes the check. A blank entry or a failed check shows an error and
        /// restarts at the chooser. eReceiptEmail holds the address already on the order and
        /// prefills the keyboard.
        /// </summary>
        private static void CheckOrAddEmail(IViewManager vm, IOrder order, IOperationService operationService)
        {
            var eReceiptEmail = order.TryGetOrderExternalDataByKey("EReciept");
            while (true)
            {
                var vmResult = vm.ShowChooserPopup(
                    "Choose receipt type",
                    new List<string>() { "eReceipt", "Common" }
                );
                // Index 0 is "eReceipt". Any other result leaves the loop, and the code after the
                // loop undoes an earlier eReceipt choice.
                if (vmResult != 0)
                {
                    break;
                }

                string email;
                if (string.IsNullOrEmpty(eReceiptEmail))
                {
                    email = vm.ShowKeyboard("Enter email for eReceipt", "");
                }
                else
                {
                    email = vm.ShowKeyboard("Enter email for eReceipt", eReceiptEmail);
                }

                // The keyboard was cancelled, so any stored address is removed and the order goes
                // back to its base type before returning.
                if (email is null)
                {
                    eReceiptEmail = order.TryGetOrderExternalDataByKey("EReciept");
                    if (!string.IsNullOrEmpty(eReceiptEmail))
                    {
                        order = operationService.GetOrderById(order.Id);
                        operationService.DeleteOrderExternalData(
                                     "EReciept",
                                     order,
                                     BravaTecHandler.Credentials);
                        order = operationService.GetOrderById(order.Id);
                    }
                    CheckAndChangeOrderType(order, operationService, vm, false);
                    return;
                }

                if (email == string.Empty)
                {
                    vm.ShowErrorPopup("More than one character must be entered to validate the email address!");
                }
                else
                {
                    var regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
                    if (regex.IsMatch(email))
                    {
                        CheckAndChangeOrderType(order, operationService, vm, true);
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        operationService.AddOrderExternalData(
                            "EReciept",
                            new ExternalDataItem(email, false),
                            order,
                            BravaTecHandler.Credentials);
                        return;
                    }
                    vm.ShowErrorPopup("Invalid email address entered. Please try again!");
                }
            }
            // Reached only through the break. The key is read again because the held value dates
            // from before the loop, and it is cleared so that a "Common" choice leaves no stored
            // address.
            eReceiptEmail = order.TryGetOrderExternalDataByKey("EReciept");
            if (!string.IsNullOrEmpty(eReceiptEmail))
            {
                PluginContext.Log.Info($"[{nameof(OnNavigatingToPaymentScreen)}]: For the order {order.Number}, a receipt was previously selected, the order type will be changed!");

                order = operationService.GetOrderById(order.Id);
                operationService.DeleteOrderExternalData("EReciept", order, BravaTecHandler.Credentials);
                order = operationService.GetOrderById(order.Id);

            }

            // This also runs when no address was stored, so an order already on an eReceipt type
            // goes back to its base type.
            CheckAndChangeOrderType(order, operationService, vm, false);


        }


        /// <summary>
        /// With changeToEreciept true, this looks for an active type whose name starts with the
        /// current name and ends with "eReceipt". With false, it drops the suffix and looks for an
        /// active type with that name. If the order is already on the requested side, or its type
        /// name is empty, nothing changes.
        /// </summary>
        private static void CheckAndChangeOrderType(IOrder order, IOperationService operationService, IViewManager vm, bool changeToEreciept)
        {
            var currentOrderType = order.OrderType.Name;
            PluginContext.Log.Info($"[{nameof(CheckAndChangeOrderType)}] : Current order type for order {order.Number} is {currentOrderType}");
            if ((!string.IsNullOrEmpty(currentOrderType) && !(currentOrderType.Contains("eReceipt"))) && changeToEreciept) 
            {
                // For "Dine In" this matches an active "Dine In eReceipt". StartsWith is ordinal
                // and case-sensitive, and when nothing matches the order stays as it is with no
                // message.
                var eReceiptOrderType = operationService.GetOrderTypes().FirstOrDefault(t => t.IsActive
                                        && (t.Name.StartsWith(currentOrderType, StringComparison.Ordinal) && t.Name.EndsWith("eReceipt")));
                if (eReceiptOrderType != null)
                {
                    PluginContext.Log.Info($"[{nameof(CheckAndChangeOrderType)}] : Get eReceipt order type for change in order {order.Number}, order type {eReceiptOrderType}");
                    operationService.SetOrderType(eReceiptOrderType, order, BravaTecHandler.Credentials);
                    PluginContext.Log.Info($"[{nameof(CheckAndChangeOrderType)}] :Order type {eReceiptOrderType} for order {order.Number} sucssecfuly was changed");

                }
            }
            else if  (!string.IsNullOrEmpty(currentOrderType) && currentOrderType.Contains("eReceipt") && !changeToEreciept)
            {
                // This drops the last nine characters, the suffix plus the separator before it.
                // For example, "Dine In eReceipt" (16 characters) becomes "Dine In".
                var orderTypeName = currentOrderType.Remove(currentOrderType.Length - 9, 9);
                var newOrderType = operationService.GetOrderTypes()
                                                   .FirstOrDefault(
                                                    t => t.IsActive && t.Name.Equals(orderTypeName, StringComparison.OrdinalIgnoreCase));
                // Unlike the switch to eReceipt, a missing base type is reported to the cashier
                // here.
                if (newOrderType != null)
                {
                    PluginContext.Log.Info($"[{nameof(CheckAndChangeOrderType)}] : Get not eReceipt order type for change in order {order.Number}, order type {newOrderType}");
                    operationService.SetOrderType(newOrderType, order, BravaTecHandler.Credentials);
                    PluginContext.Log.Info($"[{nameof(CheckAndChangeOrderType)}] :Order type {newOrderType} for order {order.Number} sucssecfuly was changed");
                }
                else
                {
                    PluginContext.Log.Warn($"[{nameof(CheckAndChangeOrderType)}] : Can't find not eReceipt order type for change in order {order.Number}, order type {newOrderType}");
                    vm.ShowErrorPopup("Can't find not eReceipt order type");

                }
            }
        }



    }
}

/*
 * Adds a tips button to the payment screen; when clicked, it asks for a tip amount and adds one
 * item of the product whose SKU is set in TipsDishSku, priced at that amount. PaymentScreenUpdated
 * enables the button only while the order holds a payment whose type name appears in
 * CardPaymentTypesNamesForTips, and CheckOrderHaveTips disables it once the tip product is on the
 * order. AddTipsButtonToPaymentScreen must run first, because both of those methods update the
 * button id it stores. When the order is already billed, a background task cancels the bill, adds
 * and prints the tip, and bills again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Get.Plugins.BravaTec.Helpers;
using Get.Plugins.BravaTec.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using System.Threading.Tasks;
using Resto.Front.Api.UI;

namespace Get.Plugins.BravaTec
{
    public class Tips
    {
        /// <summary>
        /// Looks the product up on every access by scanning the active products for a
        /// case-insensitive SKU match; it is null, with a warning logged, when none matches.
        /// </summary>
        public static IProduct TipsProduct => TryGetProductBySku(Settings.Default.TipsDishSku);

        /// <summary>
        /// Rebuilt on every access from the setting: the whole string is trimmed, then split on
        /// commas, and the parts are compared exactly with payment type names.
        /// </summary>
        private static List<string> _paymentTypesFromConfig => Settings.Default.CardPaymentTypesNamesForTips.Trim().Split(',').ToList();

        private static Guid TipsDishGuid => TipsProduct.Id;

        /// <summary>
        /// Holds the button id and the subscription returned by AddButtonToPaymentScreen; Item1 is
        /// the id passed to every state update.
        /// </summary>
        private static (Guid buttonId, IDisposable buttonSegment) _buttonSubscription;

        private const string IconForPaymentScreen = "M 1 1 H 19 V 5 H 13 V 20 H 7 V 5 H 1 V 1";


        /// <summary>
        /// Payment items last seen by PaymentScreenUpdated, which is also the only method that
        /// reads them.
        /// </summary>
        private static List<IPaymentItem> _paymentItemsFromOrder;


        private static IProduct TryGetProductBySku(string productSku)
        {
            var tipsDish = PluginContext.Operations.GetActiveProducts().FirstOrDefault(
                p => p.Number.Equals(productSku, StringComparison.OrdinalIgnoreCase));

            if (tipsDish == null)
            {
                PluginContext.Log.Warn("Can't find tips product by SKU from config " + Settings.Default.TipsDishSku);
            }

            return tipsDish;
        }

        public static void AddTipsButtonToPaymentScreen()
        {
            _buttonSubscription = PluginContext.Operations.AddButtonToPaymentScreen("MS Tips", false,
                false, PaymentScreenButtonCallback, IconForPaymentScreen);
        }

        /// <summary>
        /// Host callback for the button; any exception is logged and not passed back to the host.
        /// </summary>
        private static void PaymentScreenButtonCallback(ValueTuple<IOrder, IOperationService, IViewManager, (Guid, string, bool, string)> obj)
        {
            try
            {
                AddTips(obj);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in PaymentScreenButtonCallback:", e);
            }
        }

        /// <summary>
        /// Item1 is the order, Item2 the operation service and Item3 the view manager. A closed
        /// amount dialog returns with no change, and the tip item is added only when the product
        /// was found.
        /// </summary>
        private static void AddTips(ValueTuple<IOrder, IOperationService, IViewManager, (Guid, string, bool, string)> obj)
        {
            var tipsSum = 0m;
            try
            {
                var tipsSumFromPopUp = obj.Item3.ShowExtendedInputDialog("Enter a tips amount", "Enter amount",
                    new ExtendedInputDialogSettings { NumericInputMode = NumericInputMode.Decimal, DefaultDecimalValue = decimal.Zero });
                if (tipsSumFromPopUp == null) return;
                tipsSum = ((DecimalInputDialogResult)tipsSumFromPopUp).Decimal;

                PluginContext.Log.Info($"Entered tips sum {tipsSum}");

                if (TipsProduct != null) AddTipsDish(obj.Item1, obj.Item2, tipsSum);
            }
            catch (ConstraintViolationException ex)
            {
                // Only the bill-status violation is handled; any other constraint violation ends
                // here with nothing logged.
                if (ex.Message.Contains("Cannot apply changes to order with “Bill” status."))
                {
                    obj.Item3.ShowOkPopup("To add a tips",
                        "Please click back and open order again. Make sure the tips is added to the order.");
                    // Captures only the id, so the background task loads the order fresh instead
                    // of using the stale object.
                    var orderId = obj.Item1.Id;
                    Task.Run(async () =>
                    {
                        var order = PluginContext.Operations.GetOrderById(orderId);
                        bool isAdded;
                        bool billCancelled = false, tipAdded = false, itemsPrinted = false;
                        do
                        {
                            try
                            {
                                // Waits 5 seconds before each attempt and retries forever until
                                // every step succeeds. Steps that already succeeded are not
                                // run again on a retry.
                                await Task.Delay(TimeSpan.FromSeconds(5));
                                if (!billCancelled)
                                {
                                    PluginContext.Operations.CancelBill(order, BravaTecHandler.Credentials);
                                    billCancelled = true;
                                }
                                // The order is reloaded after each change so that the next step
                                // works on its current state.
                                order = PluginContext.Operations.GetOrderById(order.Id);
                                if (!tipAdded)
                                {
                                    AddTipsDish(order, PluginContext.Operations, tipsSum, true);
                                    tipAdded = true;
                                }
                                order = PluginContext.Operations.GetOrderById(order.Id);
                                if (!itemsPrinted)
                                {
                                    PluginContext.Operations.PrintOrderItems(order,
                                        order.Items.Select(i => i as IOrderCookingItem).ToList(), BravaTecHandler.Credentials);
                                    itemsPrinted = true;
                                }
                                order = PluginContext.Operations.GetOrderById(order.Id);
                                PluginContext.Operations.BillOrder(order, 48, BravaTecHandler.Credentials);
                                isAdded = true;
                            }
                            catch (System.Exception)
                            {
                                isAdded = false;
                            }
                        } while (!isAdded);
                    });
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in AddTips", e);
            }
        }
        /// <summary>
        /// Adds one tip item priced at tipsSum for the order's first guest. On
        /// EntityModifiedException it waits one second, reloads the order and calls itself again.
        /// When called from the billed-order path, it also prints the new item.
        /// </summary>
        private static void AddTipsDish(IOrder order, IOperationService os, decimal tipsSum, bool addedFromBillCheque = false)
        {
            try
            {
                // Reloads the order so the item is added to its current state rather than to the
                // object passed in.
                order = PluginContext.Operations.GetOrderById(order.Id);

                var productItem = os.AddOrderProductItem(1, TipsProduct, order, order.Guests.FirstOrDefault(),
                    credentials: BravaTecHandler.Credentials, price: tipsSum);
                order = PluginContext.Operations.GetOrderById(order.Id);
                if (addedFromBillCheque) PluginContext.Operations.PrintOrderItems(order, new List<IOrderCookingItem>() { productItem },
                    credentials: BravaTecHandler.Credentials);

                order = PluginContext.Operations.GetOrderById(order.Id);
                CheckOrderHaveTips(order);
            }
            catch (Resto.Front.Api.Exceptions.EntityModifiedException ex)
            {
                PluginContext.Log.Error("Got error in AddTipsDish. " + ex.Message);
                Thread.Sleep(1000);
                order = PluginContext.Operations.GetOrderById(order.Id);
                AddTipsDish(order, os, tipsSum, addedFromBillCheque);
            }
        }

        /// <summary>
        /// Runs on each payment screen update. With a setting of "CardA,CardB", a payment of type
        /// CardA enables the button, while an order with no payments, or only other types, disables
        /// it.
        /// </summary>
        public static void PaymentScreenUpdated(ValueTuple<IPaymentScreenUpdatedContext, IViewManager> obj)
        {
            try
            {
                PluginContext.Operations.GetOrderById(obj.Item1.OrderId);

                _paymentItemsFromOrder = obj.Item1.Payments.ToList();
                if (_paymentItemsFromOrder.Count == 0 ||
                    !_paymentItemsFromOrder.Any(p => _paymentTypesFromConfig.Contains(p.Type.Name)))
                {
                    PluginContext.Operations.UpdatePaymentScreenButtonState(_buttonSubscription.Item1, isEnabled: false);
                }
                else
                {
                    PluginContext.Operations.UpdatePaymentScreenButtonState(_buttonSubscription.Item1, isEnabled: true);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in PaymentScreenUpdated:", e);
            }
        }

        private static void CheckOrderHaveTips(IOrder order)
        {
            // Check order already have dish with tips sku
            if (order.Items
                .Select(i => i as IOrderProductItem)
                .Any(p => p?.Product?.Id == TipsDishGuid))
            {
                // Disables the button as soon as a tip item is found on the order.
                PluginContext.Operations.UpdatePaymentScreenButtonState(_buttonSubscription.Item1, isEnabled: false);
            }
        }
    }
}

/*
 * Charges and refunds an order's payment from a customer wallet through the POS front API's
 * payment processor hooks. CollectData runs first: it checks the order, reads the wallet list
 * stored on the order, asks the cashier for a PIN or barcode and keeps a charge request per order
 * in static state. Pay then looks that request up, checks the active wallet's balance, reverses an
 * earlier stored transaction whose amount differs, and sends the write-off. The return hooks
 * reverse the transaction response stored on the order. Pay fails if CollectData has not stored a
 * request for the order.
 */
using Get.Plugins.BravaTec.DTOs;
using Get.Plugins.BravaTec.Helpers;
using Get.Plugins.BravaTec.PaymentProcessors;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.Plugins.BravaTec
{
    /// <summary>
    /// Derives from MarshalByRefObject so the host can call it by reference across application
    /// domain boundaries. The emergency-cancel, payment-added, payment-deleting and silent-pay
    /// hooks have empty bodies and make no wallet call.
    /// </summary>
    public sealed class BlueWalletPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Pending charge request of the order being handled; requests are kept per order in
        /// _transactionRequestsByOrder. CollectData fills it, Pay consumes it, and every failure
        /// path resets it to null so a later Pay cannot reuse a stale PIN.
        /// </summary>
        private static BlueWalletTransactionRequestDTO _transactionRequest;
        /// <summary>
        /// Keyed by order id and static, so it is shared by every instance. GetTransactionRequest
        /// writes the entry, Pay reads it, and the failure paths in Pay and GetTransactionRequest
        /// remove it.
        /// </summary>
        private static readonly Dictionary<Guid, BlueWalletTransactionRequestDTO> _transactionRequestsByOrder = new Dictionary<Guid, BlueWalletTransactionRequestDTO>();
        public string PaymentSystemKey => "Blue Wallet";

        public string PaymentSystemName => "Blue Wallet API";

        /// <summary>
        /// Returning false reports that this payment cannot be taken without the cashier's UI,
        /// which fits the empty PaySilently.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            // Runs the helper's uniqueness check for this payment type on the order before any
            // dialog opens.
            ValidatePaymentHelper.ThrowExceptionIfPaymentItemIsNotUnique(order, paymentTypeId);

            PluginContext.Log.Info($"CollectData for order #{order.Number}({orderId})");

            // Prompts for the PIN and stores this order's request that Pay later uses; cancelling
            // the dialog throws out of CollectData.
            GetTransactionRequest(orderId, viewManager, out Wallet walletBalance);

            // The customer's name is read from order external data stored as JSON under its own
            // key.
            var customerInfoJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");
            var customerInfo = JsonConvert.DeserializeObject<CustomerInfo>(customerInfoJson);

            // Shows the customer name and the active wallet balance, for example "{name}. Blue
            // Wallet {balance} {currency code}", and hides it after BravaTecPlugin.PopUpTimeout
            // seconds.
            PluginContext.Operations.AddNotificationMessage(
                $"{customerInfo.CustomerFullName}. Blue Wallet {walletBalance.WalletBalance} {BravaTecPlugin.CurrencyCode}",
                "Marks & Spencer",
                TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Each pass of the loop re-reads the order's external data. Only the PIN-error branch sets
        /// retry, so any other outcome leaves after one pass.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            var retry = false;
            do
            {
                retry = false;
                try
                {
                    PluginContext.Log.Info($"Pay for order #{order.Number}({order.Id})");

                    //Blue Wallet check balance
                    var pin = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Wallets");
                    if (string.IsNullOrEmpty(pin))
                    {
                        throw new Exception("The guest is not authorized in the order");
                    }
                    var walletBalance = JsonConvert.DeserializeObject<BlueWalletBalanceResponseDTO>(pin);
                    if (walletBalance == null || walletBalance.Wallets == null || walletBalance.Wallets.Count() == 0)
                    {
                        throw new Exception("Wallet balance is 0");
                    }

                    // Uses the first wallet whose status is "ACTIVE" in any letter case. With no
                    // active wallet the lifted comparison against null is false, so no exception
                    // is thrown here. Example: a balance of 50 against an item sum of 80 throws.
                    if (walletBalance.Wallets?.FirstOrDefault(x => x.WalletStatus.ToUpper() == "ACTIVE")?.WalletBalance < paymentItem.Sum)
                    {
                        throw new Exception("Wallet balance is less than payment amount");
                    }

                    var wallet = walletBalance.Wallets?.FirstOrDefault(x => x.WalletStatus.ToUpper() == "ACTIVE");

                    //Refund if TransactionResponse
                    var response = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Response");
                    if (!string.IsNullOrEmpty(response))
                    {
                        var transactionResponse = JsonConvert.DeserializeObject<BlueWalletTransactionResponseDTO>(response);
                        // If that write-off already redeemed exactly this sum, the break leaves
                        // the do-while and Pay returns without charging again. Otherwise the
                        // earlier transaction is refunded before the new charge. Example: 100
                        // redeemed earlier and 80 requested now refunds 100, then charges 80.
                        if (transactionResponse.Redemptions.RedeemedAmount == sum)
                        {
                            break;
                        }
                        BravaTecHandler.BlueWalletRefund(order, transactionResponse);
                    }

                    //BlueWallet pay
                    _transactionRequestsByOrder.TryGetValue(order.Id, out _transactionRequest);
                    if (_transactionRequest == null)
                    {
                        throw new Exception("Unable to find the entity for the request to charge off the order, try re-adding the payment type to the order");
                    }

                    // The key joins a fixed prefix, the order number, the item sum and the order
                    // id with underscores. Because it includes the sum, a different amount gives a
                    // different key. The decimal is formatted with the current culture.
                    _transactionRequest.TransactionKey = $"iiko_{order.Number}_{paymentItem.Sum}_{order.Id}";
                    _transactionRequest.RedeemAmount = paymentItem.Sum;
                    // RedeemAmount is only this payment item, while InvoiceAmount is the whole
                    // order's result sum.
                    _transactionRequest.InvoiceAmount = order.ResultSum;
                    var transactionResponse2 = BravaTecApiClient.BlueWalletWriteOff(_transactionRequest, wallet.Id, order.Number);

                    // These entries are added to the handler only after the write-off call has
                    // returned.
                    BravaTecHandler.BlueWalletTransactionRequests.Add(order.Id, _transactionRequest);
                    BravaTecHandler.BlueWalletTransactionResponses.Add(order.Id, transactionResponse2);
                }
                catch (PaymentActionFailedException)
                {
                    // A failure that is already in the host's failure type is passed on unchanged
                    // after the request for the order is dropped.
                    _transactionRequest = null;
                    _transactionRequestsByOrder.Remove(order.Id);
                    throw;
                }
                catch (Exception ex)
                {
                    // An inner exception's message is preferred, so wrapped API errors are still
                    // matched by their text below.
                    var errorMessage = ex.InnerException != null
                        ? ex.InnerException.Message
                        : ex.Message;

                    // These messages are treated as a wrong or missing PIN. On retry,
                    // GetTransactionRequest prompts again and replaces this order's dictionary
                    // entry before the loop repeats. It runs inside the catch block, so a cancel
                    // there leaves Pay directly.
                    if (errorMessage.Contains("CardNumber is not provided.")
                        || errorMessage.Contains("Either Card Number or Card Pin is Incorrect.")
                        || errorMessage.Contains("Merchant not authorized to accept this card.")
                        || errorMessage.Contains("Either Wallet Number or Wallet Pin is Incorrect.")
                        || errorMessage.Contains("Invalid Wallet Pin Attempts Limit Reached.")
                        || errorMessage.Contains("Pin code is required")
                        || errorMessage.Contains("Card number is required")
                        || errorMessage.Contains("Not supported input type"))
                    {
                        retry = viewManager.ShowRetryCancelPopup("Error", "Wallet PIN is incorrect\nRe-enter?",
                            null, null);

                        if (retry)
                        {
                            GetTransactionRequest(order.Id, viewManager, out Wallet _);
                        }
                        else
                        {
                            throw new PaymentActionCancelledException();
                        }
                    }
                    else
                    {
                        // For any other error the cashier sees the message, the pending request is
                        // discarded and the payment is reported as cancelled.
                        viewManager.ShowErrorPopup(errorMessage);
                        _transactionRequest = null;
                        _transactionRequestsByOrder.Remove(order.Id);
                        throw new PaymentActionCancelledException();
                    }
                }
            }
            while (retry);
        }

        /// <summary>
        /// The sum parameter is not used. The amount reversed comes from the transaction response
        /// stored on the order.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            PluginContext.Log.Info("ReturnPayment");

            Refund(orderId);
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            PluginContext.Log.Info("ReturnPaymentWithoutOrder");

            Refund(orderId);
        }

        /// <summary>
        /// A null order id or an order that cannot be found only logs a warning and returns, so the
        /// host completes the return without a wallet call. Other errors are rethrown as
        /// PaymentActionFailedException, carrying the inner exception's message if there is one.
        /// </summary>
        private void Refund(Guid? orderId)
        {
            try
            {
                if (orderId == null)
                {
                    PluginContext.Log.Warn("Returned payment without order, order id is null");
                    return;
                }

                var order = PluginContext.Operations.TryGetOrderById(orderId.Value);
                if (order == null)
                {
                    PluginContext.Log.Warn($"Returned payment without order, cannot finde order by id ({orderId})");
                    return;
                }

                PluginContext.Log.Info($"ReturnPayment for order #{order.Number}({order.Id})");

                // Without a stored transaction response there is nothing to reverse. This case
                // logs a warning and returns normally.
                var response = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Response");

                if (!string.IsNullOrEmpty(response))
                {
                    var transactionResponse = JsonConvert.DeserializeObject<BlueWalletTransactionResponseDTO>(response);
                    BravaTecHandler.BlueWalletRefund(order, transactionResponse);

                    PluginContext.Log.Warn($"Payment transaction (BlueWallet) returned.");

                    // Holds one order id at a time, so each refund overwrites the previous value.
                    BravaTecHandler.BlueWalletRefundedOrderId = orderId.Value;
                }
                else
                {
                    PluginContext.Log.Warn($"Could not find a BlueWallet payment transaction to return");
                }
            }
            catch (PaymentActionFailedException)
            {
                // Clears only the static field here; the per-order dictionary entry stays.
                _transactionRequest = null;
                throw;
            }
            catch (Exception ex)
            {
                _transactionRequest = null;
                throw new PaymentActionFailedException(ex.InnerException != null ? ex.InnerException.Message : ex.Message, false);
            }
        }

        /// <summary>
        /// Prompts until a non-empty PIN is entered or the cashier gives up. On success it stores a
        /// new request for the order in both static fields. Every exception leaving it is either
        /// PaymentActionCancelledException or PaymentActionFailedException.
        /// </summary>
        private void GetTransactionRequest(Guid orderId, IViewManager viewManager, out Wallet wallet)
        {
            try
            {
                // Assigns the out parameter up front, so it is set on every path that returns
                // normally.
                wallet = null;
                var order = PluginContext.Operations.GetOrderById(orderId);

                bool retry = false;
                var pin = string.Empty;
                do
                {
                    retry = false;
                    try
                    {
                        var walkInWalletJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Wallets");
                        if (!string.IsNullOrEmpty(walkInWalletJson))
                        {
                            var blueWallets = JsonConvert.DeserializeObject<BlueWalletBalanceResponseDTO>(walkInWalletJson);
                            // Null when no wallet has an "ACTIVE" status in any letter case.
                            wallet = blueWallets?.Wallets?.FirstOrDefault(x => x.WalletStatus.ToUpper() == "ACTIVE");
                        }
                        else
                        {
                            throw new Exception("The guest is not authorized in the order. Please come back to the order screen and add a guest");
                        }

                        // With a null wallet the lifted comparison is false, so this check passes.
                        // A balance of 0 or below throws and falls into the general error branch,
                        // which shows a popup and cancels.
                        if (wallet?.WalletBalance <= 0)
                        {
                            throw new Exception("Wallet balance is 0");
                        }

                        var settings = new ExtendedInputDialogSettings()
                        {
                            EnableBarcode = true,
                            TabTitleBarcode = $"Enter a pin-code or scan barcode"
                        };

                        var result = viewManager.ShowExtendedInputDialog(
                        $"Please enter a pin-code from the client’s mobile app",
                        "",
                        settings
                        );

                        if (result == null)
                            throw new PaymentActionCancelledException();

                        // Only a barcode result supplies the PIN. Any other result type leaves pin
                        // empty, and the next check turns that into "Pin code is required".
                        if (result is BarcodeInputDialogResult balanceResult)
                            pin = balanceResult.Barcode;

                        if (string.IsNullOrEmpty(pin))
                        {
                            throw new Exception("Pin code is required");
                        }
                    }
                    catch (PaymentActionCancelledException)
                    {
                        throw;
                    }
                    catch (PaymentActionFailedException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = ex.InnerException != null
                            ? ex.InnerException.Message
                            : ex.Message;

                        // An empty PIN gets its own popup. Declining any retry popup ends the
                        // collection as cancelled.
                        if (errorMessage.Contains("Pin code is required"))
                        {
                            retry = viewManager.ShowRetryCancelPopup("Error", "PIN cannot be empty\nRe-enter?",
                                            null, null);
                            if (!retry)
                            {
                                throw new PaymentActionCancelledException();
                            }
                        }
                        else if (errorMessage.Contains("Card number is required")
                            || errorMessage.Contains("Not supported input type"))
                        {
                            retry = viewManager.ShowRetryCancelPopup("Error", "Wallet PIN is incorrect\nRe-enter?",
                                null, null);
                            if (!retry)
                            {
                                throw new PaymentActionCancelledException();
                            }
                        }
                        else
                        {
                            // Errors not listed above, such as a missing guest or a zero balance,
                            // end the collection after showing the message.
                            viewManager.ShowErrorPopup(errorMessage);
                            throw new PaymentActionCancelledException();
                        }
                    }
                }
                while (retry);

                // Assigning by indexer overwrites any earlier entry for the order. This is how a
                // re-entered PIN replaces a rejected one before Pay retries.
                _transactionRequest = new BlueWalletTransactionRequestDTO(pin, order.Number);
                _transactionRequestsByOrder[orderId] = _transactionRequest;
            }
            catch (PaymentActionCancelledException)
            {
                _transactionRequest = null;
                _transactionRequestsByOrder.Remove(orderId);
                throw;
            }
            catch (PaymentActionFailedException)
            {
                _transactionRequest = null;
                _transactionRequestsByOrder.Remove(orderId);
                throw;
            }
            catch (Exception ex)
            {
                _transactionRequest = null;
                _transactionRequestsByOrder.Remove(orderId);
                throw new PaymentActionFailedException(ex.InnerException != null ? ex.InnerException.Message : ex.Message, false);
            }
        }
    }
}

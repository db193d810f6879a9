/*
 * Implements a gift-card payment type for the front-office payment API, backed by a remote card
 * service reached through BravaTecApiClient. CollectData asks the cashier for a card, either by
 * barcode or by number plus PIN, then fetches its balance and keeps it in static fields.
 * OnPaymentAdded trims the payment item to that balance, and Pay performs the write-off, records
 * the request and response in BravaTecHandler and clears the card. Refund reads the request and
 * response stored on the order under "GiftCard_Transaction_Request" and
 * "GiftCard_Transaction_Response" and asks the handler to reverse them. The card state is static,
 * so it is shared by every instance and holds one card at a time, and for one payment the calls
 * must run in the order CollectData, OnPaymentAdded, Pay.
 */
using System;
using System.Linq;
using Get.Plugins.BravaTec.DTOs;
using Get.Plugins.BravaTec.Helpers;
using Get.Plugins.BravaTec.PaymentProcessors;
using Get.Plugins.BravaTec.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Get.Plugins.BravaTec
{
    /// <summary>
    /// Derives from MarshalByRefObject so that callers in another application domain reach this
    /// object by reference rather than through a serialized copy.
    /// </summary>
    public sealed class GiftCardPaymentProcessor :
        MarshalByRefObject,
        IPaymentProcessor
    {
        /// <summary>
        /// Balance details of the card found in CollectData; null means no usable card, and both
        /// OnPaymentAdded and Pay fail on null or on a non-positive Amount. A failed CollectData, a
        /// successful Pay and every Refund set it back to null.
        /// </summary>
        private static PrepaidCardDetails _clientCardInfo;

        /// <summary>
        /// PIN typed for a manually entered card; it stays empty for a scanned card, which Pay
        /// identifies through _cardTrackingId instead.
        /// </summary>
        private static string _pin;

        /// <summary>
        /// Full scanned barcode; when it is set, Pay sends it as the tracking id in place of the
        /// PIN. It is null when the card number was typed in.
        /// </summary>
        private static string _cardTrackingId;

        public string PaymentSystemKey => "Gift Card";

        public string PaymentSystemName => "Gift Card API";

        /// <summary>
        /// Silent payment is refused for every sum and order, and PaySilently itself throws
        /// NotSupportedException.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        /// <summary>
        /// Collects the card and its balance before the payment item is added. A cashier
        /// cancellation or an unrecognised error ends in PaymentActionCancelledException with
        /// _clientCardInfo cleared, while recognised input errors offer Retry and loop back to the
        /// card dialog.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {

                var order = PluginContext.Operations.GetOrderById(orderId);

                // Runs the helper's uniqueness check for this payment type on the order before any
                // dialog is shown.
                ValidatePaymentHelper.ThrowExceptionIfPaymentItemIsNotUnique(order, paymentTypeId);


                // Clears the previous card, PIN and barcode so that nothing from an earlier
                // collection carries into this one.
                _clientCardInfo = null;
                _pin = string.Empty;
                _cardTrackingId = null;
                var needRetry = false;
                // Each pass shows the card dialog again; needRetry becomes true only when the
                // cashier picks Retry in one of the error popups below.
                do
                {
                    needRetry = false;

                    try
                    {
                        var settings = new ExtendedInputDialogSettings
                        {
                            EnableBarcode = true,
                            NumericInputMode = NumericInputMode.Default,
                            TabTitleNumericString = "Enter a Gift Card number",
                            TabTitleBarcode = "Enter a Gift Card number or scan barcode",
                        };
                        var res = viewManager.ShowExtendedInputDialog("Please enter a Gift Card number or scan barcode", "", settings);
                        var cardNumber = string.Empty;
                        switch (res)
                        {
                            // A closed dialog returns without throwing and leaves _clientCardInfo
                            // null, so OnPaymentAdded and Pay then fail on their balance checks.
                            case null:
                                return;
                            case BarcodeInputDialogResult barcodeResult:
                                cardNumber = barcodeResult.Barcode;
                                _cardTrackingId = cardNumber;
                                // Builds the card number from the characters at indexes 1, 2, 4,
                                // 5, … 22, 23, dropping every third character from index 0, so a
                                // 24-character barcode yields 16 characters. A shorter barcode
                                // raises an index error that ends in the general branch below,
                                // which shows an error popup and cancels.
                                var cardNumberFromBarcode = new string(new[]
                                {
                                    cardNumber[1], cardNumber[2], cardNumber[4], cardNumber[5],
                                    cardNumber[7], cardNumber[8], cardNumber[10], cardNumber[11],
                                    cardNumber[13], cardNumber[14], cardNumber[16], cardNumber[17],
                                    cardNumber[19], cardNumber[20], cardNumber[22], cardNumber[23]
                                });
                                // The barcode request carries no PIN and passes the whole barcode
                                // as its third argument.
                                var requestDtoForBarcode = new GiftCardBalanceRequestDTO(cardNumberFromBarcode, null, cardNumber);
                                _clientCardInfo = BravaTecApiClient.GetCustomerGiftCardBalance(requestDtoForBarcode, order.Number);
                                break;
                            case StringInputDialogResult stringInput:
                                cardNumber = stringInput.Result;

                                // Throws a plain exception whose message text the catch below
                                // matches in order to offer a retry.
                                if (string.IsNullOrEmpty(cardNumber))
                                    throw new Exception("Card number is required");

                                var pinRes = viewManager.ShowExtendedInputDialog(
                                    "Please enter a Gift Card pin",
                                    "",
                                    new ExtendedInputDialogSettings
                                    {
                                        NumericInputMode = NumericInputMode.Default,
                                        TabTitleNumericString = "Enter a Gift Card pin"
                                    }
                                );

                                // A closed PIN dialog gives null; the thrown message is matched
                                // below to offer re-entry.
                                if (pinRes == null)
                                    throw new Exception("Pin code is required");
                                // Reloads the order after the PIN dialog, and its Number is sent
                                // with the balance request.
                                order = PluginContext.Operations.TryGetOrderById(orderId);
                                // A PIN result of any other dialog type leaves _pin null.
                                _pin = (pinRes as StringInputDialogResult)?.Result;
                                var requestDto = new GiftCardBalanceRequestDTO(cardNumber, _pin);
                                _clientCardInfo = BravaTecApiClient.GetCustomerGiftCardBalance(requestDto, order.Number);
                                break;
                        }

                    }
                    catch (PaymentActionCancelledException)
                    {
                        // A cancellation passes straight through to the outer handler, which
                        // clears the card.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Prefers the inner exception's message, so service errors wrapped by the
                        // API client still match the texts below.
                        var message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                        if (message.Contains("Card number is required"))
                        {
                            needRetry = viewManager.ShowRetryCancelPopup("Error", "Gift card number cannot be empty\nRe-enter?");
                            if (!needRetry)
                                throw new PaymentActionCancelledException();
                        }
                        else if (message.Contains("Pin code is required"))
                        {
                            needRetry = viewManager.ShowRetryCancelPopup("Error", "PIN cannot be empty\nRe-enter?");
                            if (!needRetry)
                                throw new PaymentActionCancelledException();
                        }
                        else if (message.Contains("CardNumber is not provided.")
                            || message.Contains("Either Card Number or Card Pin is Incorrect.")
                            || message.Contains("Merchant not authorized to accept this card.")
                            || message.Contains("Either Wallet Number or Wallet Pin is Incorrect.")
                            || message.Contains("Invalid Wallet Pin Attempts Limit Reached.")
                            || message.Contains("Card number is required")
                            || message.Contains("Not supported input type"))
                        {
                            needRetry = viewManager.ShowRetryCancelPopup("Error", "Gift card number or PIN is incorrect\nRe-enter?");
                            if (!needRetry)
                                throw new PaymentActionCancelledException();
                        }
                        else
                        {
                            // An unrecognised error shows its message once, and the cancellation
                            // then reaches the outer catch, which clears the card.
                            viewManager.ShowErrorPopup(message);
                            throw new PaymentActionCancelledException();
                        }

                    }
                } while (needRetry);
                // Shows the card number and balance in the plugin's currency for PopUpTimeout
                // seconds.
                PluginContext.Operations.AddNotificationMessage(
                    $"Gift card {_clientCardInfo.CardNumber} added, Balance: {_clientCardInfo.Amount} {BravaTecPlugin.CurrencyCode}",
                    "Retail Store", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout)
                );
            }
            catch (PaymentActionCancelledException)
            {
                _clientCardInfo = null;
                throw;
            }
            catch (PaymentActionFailedException)
            {
                // A failed-payment exception keeps its type and message but still clears the card.
                _clientCardInfo = null;
                throw;
            }
            catch (Exception e)
            {
                // Any other error, for example from the first order lookup or from the
                // notification, is shown to the cashier and turned into a cancellation.
                var message = e.InnerException != null ? e.InnerException.Message : e.Message;
                viewManager.ShowErrorPopup(message);
                _clientCardInfo = null;
                throw new PaymentActionCancelledException();
            }
        }

        #region Cancel payment

        /// <summary>
        /// Emergency cancellation does nothing for this payment type, in both the interactive and
        /// the silent form.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        #endregion


        /// <summary>
        /// Runs after the host adds the payment item and rewrites the item's sum to what the card
        /// can cover.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Throws PaymentActionFailedException, which is not the cancelled type, so the
                // general catch below shows "Wallet balance is 0" and turns it into a
                // cancellation.
                if (_clientCardInfo == null || _clientCardInfo.Amount <= decimal.Zero)
                {
                    throw new PaymentActionFailedException("Wallet balance is 0", false);
                }

                // Caps the payment item at the card balance and at what the other payments leave
                // unpaid. Example: 80 entered with balance 50 gives 50; 80 entered on an order of
                // 80 with 60 paid otherwise gives 20.
                var rest = order.ResultSum - order.Payments.Where(p => p.Id != paymentItem.Id).Sum(p => p.Sum);
                var sum = Math.Min(paymentItem.Sum, Math.Min(_clientCardInfo.Amount, rest));
                // Writes the capped sum back to the item using the handler's credentials.
                operationService.ChangePaymentItemSum(sum, 0, sum, paymentItem, order, BravaTecHandler.Credentials);
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (Exception e)
            {
                viewManager.ShowErrorPopup(e.InnerException != null ? e.InnerException.Message : e.Message);
                throw new PaymentActionCancelledException();
            }
        }

        /// <summary>
        /// Deleting a payment item takes no action here.
        /// </summary>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Preliminary editing, silent return and silent payment are not supported and throw.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes off sum from the collected card and records the transaction for a later refund.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info($"Pay for order #{order.Number}({order.Id})");

                // Both balance checks fail the payment before any service call; a sum above the
                // balance, such as 60 against 50, is rejected rather than reduced.
                if (_clientCardInfo == null || _clientCardInfo.Amount <= decimal.Zero)
                {
                    throw new PaymentActionFailedException("Wallet balance is 0", false);
                }
                else if (_clientCardInfo.Amount < sum)
                {
                    throw new PaymentActionFailedException("Wallet balance is less than payment amount", false);
                }


                // Reads a previous write-off request stored on the order.
                var giftCardTransactionRequestExternalData = PluginContext
                    .Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Request");
                // With a stored request for the same amount the method returns without a new
                // write-off. A different amount is refunded first and then written off fresh; for
                // example, a stored 40 with a new sum of 50 refunds 40 and writes off 50.
                if (!string.IsNullOrEmpty(giftCardTransactionRequestExternalData))
                {
                    var oldPaymentRequestDTO = JsonConvert.DeserializeObject<GiftCardTransactionRequestDTO>(giftCardTransactionRequestExternalData);
                    if (oldPaymentRequestDTO.Amount == sum) return;
                    BravaTecHandler.GiftCardRefund(order, oldPaymentRequestDTO);
                }

                // A scanned card is identified by its tracking id and a typed card by its PIN.
                var requestDTO = string.IsNullOrEmpty(_cardTrackingId) ? new GiftCardTransactionRequestDTO(sum, order.Number, order.Id, _clientCardInfo.CardNumber, _pin) :
                      new GiftCardTransactionRequestDTO(sum, order.Number, order.Id, _clientCardInfo.CardNumber, cardTrackingId: _cardTrackingId);

                var response = BravaTecApiClient.GiftCardWriteOff(requestDTO, order.Number);
                // Both the request and the response are kept by the handler under the order id.
                BravaTecHandler.GiftCardTransactionRequests.Add(order.Id, requestDTO);
                BravaTecHandler.GiftCardTransactionResponses.Add(order.Id, response);

                // Clearing the card after a successful write-off means the next payment has to
                // collect a card again.
                _clientCardInfo = null;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other error clears the card and becomes a failed payment carrying the inner
                // or the outer message.
                _clientCardInfo = null;
                throw new PaymentActionFailedException(e.InnerException != null ? e.InnerException.Message : e.Message, false);
            }
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Both return entry points ignore sum and delegate to Refund with the order id, which may
        /// be null.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            PluginContext.Log.Info("ReturnPayment");
            Refund(orderId);
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager)
        {
            PluginContext.Log.Info("ReturnPaymentWithoutOrder");
            Refund(orderId);
        }

        /// <summary>
        /// Reverses the write-off using the request and response stored on the order. A null id, an
        /// order that cannot be found or missing stored data only log a warning and return without
        /// an error.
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
                else PluginContext.Log.Info($"ReturnPayment for order #{order.Number}({order.Id})");

                var giftCardTransactionRequestExternalData = PluginContext
                    .Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Request");
                var giftCardTransactionResponseExternalData = PluginContext
                    .Operations.TryGetOrderExternalDataByKey(order, "GiftCard_Transaction_Response");
                if (!string.IsNullOrEmpty(giftCardTransactionRequestExternalData) &&
                    !string.IsNullOrEmpty(giftCardTransactionResponseExternalData))
                {
                    var requestDTO = JsonConvert.DeserializeObject<GiftCardTransactionRequestDTO>(giftCardTransactionRequestExternalData);
                    var responseDTO = JsonConvert.DeserializeObject<PrepaidCardDetails>(giftCardTransactionResponseExternalData);
                    BravaTecHandler.GiftCardRefund(order, requestDTO, responseDTO);
                    PluginContext.Log.Warn($"Payment transaction (GiftCard) returned.");
                    // Records in the handler which order was just refunded.
                    BravaTecHandler.GiftCardRefundedOrderId = orderId.Value;
                }
                else
                {
                    PluginContext.Log.Warn($"Could not find a GiftCard payment transaction to return");
                }
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Errors other than failed payments are rethrown as failed payments carrying the
                // inner or the outer message.
                throw new PaymentActionFailedException(e.InnerException != null ? e.InnerException.Message : e.Message, false);
            }
            finally
            {
                // The card is cleared on every exit path, including the early returns and errors.
                _clientCardInfo = null;
            }
        }


    }
}

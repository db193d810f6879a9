/*
 * Handles the bonus payment steps the kiosk drives. HoldAuthOperation reports how much of the
 * order may be paid with bonuses. HoldPaymentOperation may hold that money at the loyalty service,
 * and adds an external payment of the plugin's bonus type. OrderChangedOperation copies that
 * payment to a replacement order, and CancelPaymentOperation releases the hold and deletes the
 * payments. Kiosk sums are ints in hundredths of the currency unit, while order payments are
 * decimal units. Calculate returns its limit in units, and CalculateMaxBonusSum multiplies it by
 * 100.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
using ObriRel.Front.IIkoCard5.DTOs;
using ObriRel.Front.IIkoCard5.Helpers;
using ObriRel.Front.IIkoCard5.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Common.Cache;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
	{
        /// <summary>
        /// When bonus payment is unavailable, it answers with a zero limit and an error message
        /// instead of throwing. In coupon-only mode the answer has MaxSum 0, an empty PaymentTypeId
        /// and no message.
        /// </summary>
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
            var maxSum = 0;
            var paymentTypeId = Guid.Empty;
            Message message = null;
            if (!Helper.IsBonusPaymentAvailable())
            {
                var messages = new List<Message>
                {
                    new Message
                    {
                        Level = MessageLevel.Error,
                        Text = Resources.BonusPaymentUnavailableMessage
                    }
                };
                return new LoyaltyHoldAuthResponse
                {
                    PaymentTypeId = IIkoCard5Plugin.PayPaymentType.Id,
                    ExtPaymentValidate = "",
                    MaxSum = 0,
                    Points = 0,
                    PointsEquiv = 0,
                    PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey,
                    Messages = messages
                };
            }

            if (!Properties.Settings.Default.IsOnlyCoupons)
            {
                // With CheckOpenCustomerOrders on, bonuses already paid on the customer's other
                // open orders are subtracted from the limit.
                if (Properties.Settings.Default.CheckOpenCustomerOrders)
                {
                    var result = HandleOpenCustomerOrders(loyaltyHoldAuthRequest, out paymentTypeId);
                    maxSum = result.maxSum;
                    message = result.message;
                }
                else
                {
                    // Wallet and payment-type settings are checked only on these paths.
                    // HandleOpenCustomerOrders checks them only when there are no open orders.
                    ValidateWalletIdAndPaymentTypeSettings();
                    maxSum = CalculateMaxBonusSum(loyaltyHoldAuthRequest.OrderId, out paymentTypeId);
                }
            }

            // HandleOpenCustomerOrders always returns a message object, so its path always yields
            // one warning, whose text may be empty.
            return new LoyaltyHoldAuthResponse
            {
                PaymentTypeId = paymentTypeId,
                ExtPaymentValidate = "",
                Points = 0,
                PointsEquiv = 0,
                MaxSum = maxSum,
                PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey,
                Messages = message == null ? new List<Message>() : new List<Message> { message }
            };
        }

        /// <summary>
        /// Returns the limit in hundredths after subtracting the bonus payments on the customer's
        /// other open orders. A positive remainder is returned, and the front operator also gets a
        /// warning. A remainder of zero or less gives 0 and only a log line. With no open orders,
        /// the settings are checked and the plain limit is returned.
        /// </summary>
        private (int maxSum, Message message) HandleOpenCustomerOrders(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest, out Guid paymentTypeId)
        {
            var order = PluginContext.Operations.GetOrderById(loyaltyHoldAuthRequest.OrderId);
            var openCustomerOrders = GetOpenCustomerOrders(order);
            int maxSum;
            string text = string.Empty;
            if (openCustomerOrders.Any())
            {
                var sumOfBonusPayments = openCustomerOrders
                                            .Where(o => o.Payments.Any(p => p.Type.Id.Equals(IIkoCard5Plugin.PayPaymentType.Id)))
                                            .Sum(openCustomerOrder =>
                                                openCustomerOrder.Payments
                                                    .Where(paymentItem => paymentItem.Type.Id.Equals(IIkoCard5Plugin.PayPaymentType.Id))
                                                    .Sum(paymentItem => paymentItem.Sum));

                var maxBonusSum = CalculateMaxBonusSum(loyaltyHoldAuthRequest.OrderId, out paymentTypeId);
                // The cast applies before the multiplication, so the fraction is dropped. Example:
                // bonus payments of 120.50 give 120 × 100 = 12000, and a limit of 50000 becomes
                // 38000.
                var maxBonusSumMinusPayments = maxBonusSum - (int)sumOfBonusPayments * 100;

                if (maxBonusSumMinusPayments > 0)
                {
                    maxSum = maxBonusSumMinusPayments;
                    text = $"The amount of bonuses available for debit has been reduced by: {sumOfBonusPayments} due to customer orders already open:{string.Join("; ", openCustomerOrders.Select(x => x.Number))}";
                    PluginContext.Log.Warn(text);
                    PluginContext.Operations.AddWarningMessage($"Сумма доступных для списания бонусов была уменьшена на: {sumOfBonusPayments} из-за уже открытых заказов клиента:{string.Join("; ", openCustomerOrders.Select(x => x.Number))}", "IIkoCard5Plugin");
                }
                else
                {
                    maxSum = 0;
                    // The current order is added only so that its number appears in the log text.
                    openCustomerOrders.Add(order);
                    text = $"The maximum amount of bonuses will be returned as 0. Looks like a fraud, because customer '{order.CustomerIds.FirstOrDefault()}' has open orders:{string.Join("; ", openCustomerOrders.Select(x => x.Number))}";
                    PluginContext.Log.Warn(text);
                }
            }
            else
            {
                ValidateWalletIdAndPaymentTypeSettings();
                maxSum = CalculateMaxBonusSum(loyaltyHoldAuthRequest.OrderId, out paymentTypeId);
            }

            return (maxSum, new Message(MessageLevel.Warning, text));
        }

        /// <summary>
        /// Returns other orders that are neither closed nor deleted and that list the order's first
        /// customer; the current order is excluded by number. An order with no customer matches
        /// only orders that list Guid.Empty.
        /// </summary>
        private List<IOrder> GetOpenCustomerOrders(IOrder order)
        {
            return PluginContext.Operations
                .GetOrders(false, false)
                .Where(x => !x.Status.Equals(OrderStatus.Closed) && !x.Status.Equals(OrderStatus.Deleted) && !x.Number.Equals(order.Number))
                .Where(x => x.CustomerIds.Contains(order.CustomerIds.FirstOrDefault()))
                .ToList();
        }

        /// <summary>
        /// Converts Calculate's dictionary into hundredths: 123.45 becomes 12345, and anything
        /// finer than a hundredth is cut by the int cast. A failed calculation becomes
        /// ExternalOperationException 3001 carrying the caught message. paymentTypeId is always set
        /// to the bonus payment type, even when the call throws.
        /// </summary>
        private int CalculateMaxBonusSum(Guid orderId, out Guid paymentTypeId)
        {
            paymentTypeId = IIkoCard5Plugin.PayPaymentType.Id;

            var calcResult = Calculate(orderId);
            if (!bool.Parse(calcResult["success"].ToString()))
            {
                throw new ExternalOperationException(3001, calcResult["exception"].ToString());
            }
            return ((int)(decimal.Parse(calcResult["maxSum"].ToString()) * 100));
        }

        /// <summary>
        /// Throws until the plugin has loaded a non-empty wallet id and the bonus payment type.
        /// </summary>
        private void ValidateWalletIdAndPaymentTypeSettings()
        {
            if (IIkoCard5Plugin.WalletId == null)
                throw new Exception("Not yet able to get wallet info from TRN.");

            if (IIkoCard5Plugin.WalletId == Guid.Empty)
                throw new Exception("Not yet able to get wallet info from TRN.");

            if (IIkoCard5Plugin.PayPaymentType == null)
                throw new Exception("Not yet able to get PayPaymentTypeId from TRN.");
        }

        /// <summary>
        /// PaymentSum arrives in hundredths and is turned into units, so 15050 becomes 150.50. When
        /// the order exists, the customer must already be attached to it. With holds on and the
        /// order missing, only the hold is made, and the response carries the request's order id.
        /// </summary>
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            var orderId = loyaltyHoldPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId);

            var customerId = Guid.Parse(loyaltyHoldPaymentRequest.CustomerId);
            if (order != null && (order.CustomerIds == null || !order.CustomerIds.Contains(customerId)))
            {
                throw new Exception($"Customer {customerId} is not attached to order {orderId}.");
            }
            var sdkClient = PluginContext.Operations.GetClientById(customerId);

            var orderResultSum = (decimal)loyaltyHoldPaymentRequest.PaymentSum / 100;

            Guid sdkClientId;
            // The service id recorded for this client during identification takes precedence over
            // the IikoBizId stored on the front client.
            if (!IIkoCard5Plugin.GuestsIikoBizIds.TryGetValue(sdkClient.Id, out var restoreId))
            {
                sdkClientId = sdkClient.IikoBizId;
            }
            else
            {
                sdkClientId = restoreId;
            }

            // This is a fresh id unless a hold returns one. It goes back to the kiosk in
            // AdditionalInfo, and with holds on CancelPaymentOperation parses it from there.
            var transactionId = Guid.NewGuid();
            if (Properties.Settings.Default.UseHoldPaymentTransactions)
            {
                var hold = IIkoCard5Plugin.TransportApiClient.HoldMoney(
                    customerId: sdkClientId,
                    walletId: Guid.Parse(IIkoCard5Plugin.WalletId.ToString()),
                    sum: orderResultSum,
                    comment: order != null
                        ? $"{PluginContext.Operations.GetHostRestaurant().CompanyName}({PluginContext.Operations.GetHostTerminalsGroup().Name}) for order #{order.Number} ({order.Id})"
                        : $"{PluginContext.Operations.GetHostRestaurant().CompanyName}({PluginContext.Operations.GetHostTerminalsGroup().Name}) for session {loyaltyHoldPaymentRequest.UserSession}");
                if (hold.TransactionId != null)
                {
                    transactionId = hold.TransactionId.Value;
                }
                // If adding the payment fails, the hold is cancelled before rethrowing, so the
                // held sum is released.
                if (order != null)
                {
                    try
                    {
                        AddPayment(order, orderResultSum, customerId, hold.TransactionId);
                    }
                    catch
                    {
                        if (hold.TransactionId != null)
                        {
                            IIkoCard5Plugin.TransportApiClient.CancelHoldMoney(hold.TransactionId.Value);
                        }
                        throw;
                    }
                }
            }
            else
            {
                AddPayment(order, orderResultSum, customerId, null);
            }

            var result = new LoyaltyHoldPaymentResponse();
            result.PaymentSystemKey = loyaltyHoldPaymentRequest.PaymentSystemKey;
            // The requested sum is echoed as approved; there is no partial approval.
            result.ApprovedSum = loyaltyHoldPaymentRequest.PaymentSum;
            result.Receipt = null;
            result.AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo
            {
                OrderId = order?.Id ?? orderId,
                TransactionId = transactionId.ToString()
            };
            result.TransactionData = new TransactionData();
            return result;
        }

        /// <summary>
        /// Copies the first bonus payment of the old order, with its additional data, onto the new
        /// order. The old order's payment is left in place here. ApprovedSum turns the decimal sum
        /// back into hundredths, so 150.50 becomes 15050.
        /// </summary>
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            var oldOrder = PluginContext.Operations.TryGetOrderById(loyaltyOrderChangedRequest.OrderId) ?? throw new Exception("Incorrect param \"OrderId\".");
            var newOrder = PluginContext.Operations.TryGetOrderById(loyaltyOrderChangedRequest.NewOrderId) ?? throw new Exception("Incorrect param \"NewOrderId\".");

            var paymentItem = oldOrder.Payments.FirstOrDefault(x => x.Type.Id == IIkoCard5Plugin.PayPaymentType.Id)
                              ?? throw new Exception($"The order does not contain payment type  '{IIkoCard5Plugin.PayPaymentType.Name}'");

            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
            PluginContext.Operations.AddExternalPaymentItem(
                paymentItem.Sum,
                false,
                (IikoCard51PaymentItemAdditionalData)paymentItem.AdditionalData,
                null,
                IIkoCard5Plugin.PayPaymentType,
                newOrder,
                _credentials);

            PluginContext.Log.Info($"Moved SBP external data from temporary order #{oldOrder.Number} to new order #{newOrder.Number}");
            return new LoyaltyOrderChangedResponse
            {
                PaymentSystemKey = loyaltyOrderChangedRequest.PaymentSystemKey,
                ApprovedSum = (int)(paymentItem.Sum * 100),
                Receipt = null,
                AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo
                {
                    OrderId = newOrder.Id,
                },
            };
        }

        /// <summary>
        /// With holds on, HoldPaymentResponse must deserialize to the AdditionalInfo that
        /// HoldPaymentOperation returned. Its TransactionId is cancelled first, and a false result
        /// throws before any payment is deleted. Then every bonus payment of the order is deleted.
        /// </summary>
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyCancelPaymentRequest.OrderId) ?? throw new Exception("Incorrect param \"orderId\".");
            var transactionId = string.Empty;

            if (Properties.Settings.Default.UseHoldPaymentTransactions)
            {
                var additionalInfo = JsonConvert.DeserializeObject<Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo>(loyaltyCancelPaymentRequest.HoldPaymentResponse);
                if (additionalInfo == null)
                {
                    throw new Exception("Can't deserialize loyaltyCancelPaymentRequest.HoldPaymentResponse to type " +
                                        typeof(Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo).FullName);
                }

                transactionId = additionalInfo.TransactionId;
                if (!IIkoCard5Plugin.TransportApiClient.CancelHoldMoney(Guid.Parse(transactionId)))
                {
                    throw new Exception("CancelHoldMoneyResult is false.");
                }
            }

            // The loop walks the payments of the order read before it, and reloads the order
            // before each delete.
            foreach (var paymentItem in order.Payments.Where(x => x.Type.Id == IIkoCard5Plugin.PayPaymentType.Id))
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.DeleteExternalPaymentItem(paymentItem, order, _credentials);
            }

            return new LoyaltyCancelPaymentResponse
            {
                Status = "OK",
                TransactionId = transactionId
            };
        }

        #region Private methods

        /// <summary>
        /// Reports failure through the dictionary rather than by throwing. On success it holds
        /// "true", the payment type id and maxSum in currency units; on failure it holds "false"
        /// and the exception message. maxSum stays 0 when the program is absent from the answer or
        /// has no limit.
        /// </summary>
        private Dictionary<string, object> Calculate(Guid orderId)
        {
            try
            {
                decimal maxSum = default(decimal);

                if (Properties.Settings.Default.GetMaxSumFromTRN)
                {
                    var order = PluginContext.Operations.GetOrderById(orderId);
                    var calcMaxSum = IIkoCard5Plugin.TransportApiClient.CalculateOrder(order) ??
                        throw new Exception($"CalculateOrder error - cannot calculate order.");

                    if (calcMaxSum.AvailablePayments.Count > 0)
                    {
                        if (calcMaxSum.AvailablePayments.Any(x => x.Id == IIkoCard5Plugin.PayProgramId))
                        {
                            var program = calcMaxSum.AvailablePayments.First(x => x.Id == IIkoCard5Plugin.PayProgramId);
                            // A MaxSum of 0 counts as missing and is only logged.
                            if (program.MaxSum == default(decimal))
                            {
                                PluginContext.Log.Warn($"Cannot get payment limit of program '{IIkoCard5Plugin.PayProgramId}' - is null ({JsonConvert.SerializeObject(program)})");
                            }
                            else
                            {
                                maxSum = program.MaxSum;
                            }
                        }
                    }
                }
                else
                {
                    var posResponse = IIkoCard5Plugin.PosApiClient.GetPayments(orderId, IIkoCard5Plugin.PayProgramId) ??
                        throw new Exception("CalculateOrder error - cannot calculate order.");

                    if (posResponse.ApplicableMarketingCampaignInfos.Count > 0)
                    {
                        if (posResponse.ApplicableMarketingCampaignInfos.Any(x => x.Id == IIkoCard5Plugin.PayProgramId))
                        {
                            var program = posResponse.ApplicableMarketingCampaignInfos.First(x => x.Id == IIkoCard5Plugin.PayProgramId);
                            if (program.PaymentLimit == null)
                            {
                                PluginContext.Log.Warn($"Cannot get payment limit of program '{IIkoCard5Plugin.PayProgramId}' - is null ({JsonConvert.SerializeObject(program)})");
                            }
                            else
                            {
                                maxSum = program.PaymentLimit.MaxSum;
                            }
                        }
                    }
                }

                // Caps the limit at a percentage of the order's result sum. Example: 1000.00 at
                // 30% gives 1000/100 × 30 = 300, so a limit of 450 becomes 300. A capped value is
                // cut to whole units, so 312.90 becomes 312, while an uncapped limit keeps its
                // fraction.
                if (IIkoCard5Plugin.MaxBonusPercentage != null)
                {
                    var order = PluginContext.Operations.GetOrderById(orderId);
                    var maxAllowedBonus = (order.ResultSum / 100) * (decimal)(IIkoCard5Plugin.MaxBonusPercentage ?? 0);

                    if (maxSum > maxAllowedBonus)
                    {
                        PluginContext.Log.Warn($"The maximum amount will be changed to reflect the restrictions from '{maxSum}' to '{(int)maxAllowedBonus}'");
                        maxSum = (int)maxAllowedBonus;
                    }
                }

                var result = new Dictionary<string, object> {
                    { "success",        "true" },
                    { "paymentTypeId",  IIkoCard5Plugin.PayPaymentType.Id },
                    { "maxSum",         maxSum }
                };

                return result;
            }
            catch (Exception ex)
            {
                var result = new Dictionary<string, object> {
                    { "success",        "false" },
                    { "exception",      ex.Message }
                };
                return result;
            }
        }

        /// <summary>
        /// Ties the payment to the guest by the customer's main phone when there is one, and
        /// otherwise by the hold's transaction id. With neither, it throws before touching the
        /// order. The order is reloaded right before the payment is added.
        /// </summary>
        private static void AddPayment(IOrder order, decimal sum, Guid? customerId, Guid? transactionId)
        {
            IPaymentItemAdditionalData additionalData = null;
            if (customerId.HasValue)
            {
                var credential = PluginContext.Operations.GetClientById(Guid.Parse(customerId.ToString()))?.Phones?.FirstOrDefault(x => x.IsMain)?.Value;
                if (!String.IsNullOrEmpty(credential))
                {
                    IPaymentItemAdditionalData data = new IikoCard51PaymentItemAdditionalData
                    {
                        SearchScope = IikoCard51SearchScope.Phone,
                        Credential = credential
                    };
                    additionalData = data;
                }
            }
            if (additionalData == null)
            {
                if (!transactionId.HasValue)
                    throw new Exception("Cannot add additional data to iikoCard payment");

                additionalData = new IikoCard51PaymentItemAdditionalData
                {
                    SearchScope = IikoCard51SearchScope.TransactionId,
                    Credential = transactionId.ToString()
                };
            }

            order = PluginContext.Operations.GetOrderById(order.Id);
            PluginContext.Operations.AddExternalPaymentItem(
                sum,
                false,
                additionalData,
                null,
                IIkoCard5Plugin.PayPaymentType,
                order,
                _credentials);

            PluginContext.Log.Info($"Added payment \"{IIkoCard5Plugin.PayPaymentType.Name}\"({IIkoCard5Plugin.PayPaymentType.Id}) to order #{order.Number} ({order.Id}) whith additional data: {JsonConvert.SerializeObject(additionalData)}");
        }

        #endregion
    }
}

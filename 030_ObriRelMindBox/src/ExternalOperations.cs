using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.MindBox.DTOs;
using ObriRel.MindBox.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using IdentifierType = Get.Component.KioskExternalOperations.Enums.IdentifierType;

namespace ObriRel.MindBox
{
    /// <inheritdoc cref="KioskExternalOperations"/>
    public class ExternalOperations : ILoyaltyExternalOperationsProcessor
    {
        /// <summary>
        /// Read once per instance from settings. It turns on the detailed Info logging in
        /// CalculateDiscounts and in the discount-difference traces of
        /// ApplyDiscountsAndGiftedProductsOperation and AddCouponOperation. The other log lines are
        /// written whether it is set or not.
        /// </summary>
        private readonly bool _logging = Settings.Default.FullLogging;

        /// <summary>
        /// Authenticated by the configured PIN when the type is first initialized, and shared by
        /// all instances. Every discount, payment and external-data change in this class is applied
        /// as this user. If AuthenticateByPin throws here, the exception surfaces as a
        /// TypeInitializationException the first time the class is used.
        /// </summary>
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoPin);

        /// <summary>
        /// Warning text returned to the kiosk by HoldAuthOperation when
        /// Helpers.IsBonusPaymentAvailable reports that bonus payment is off.
        /// </summary>
        public const string BonusPaymentUnavailableMessage = "Оплата бонусами в киоске недоступна.";

        /// <summary>
        /// Тип оплаты (Бонусы для кассира "QR код MindBox", для КИОСКа "QR код MindBox (Киоск)")
        /// </summary>
        public static IPaymentType PaymentTypeKiosk { get; private set; }

        /// <inheritdoc cref="KioskExternalOperations.CancelPaymentOperation(CancelPaymentRequest)"/>
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            // An unknown order id fails with 2041 before any cancellation work starts. The actual
            // reversal is done by Handlers.OrderHandler.CancelPayment, which receives a label
            // naming this operation as the caller.
            var orderId = loyaltyCancelPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId)
                ?? throw new ExternalOperationException(errorCode: 2041, message: "Incorrect param \"orderId\".");
            Handlers.OrderHandler.CancelPayment(order, "CancelPaymentOperation");

            // Reaching this line means the handler returned without throwing. Any exception from
            // the handler propagates to the kiosk instead of this OK status.
            return new LoyaltyCancelPaymentResponse { Status = "OK" };
        }

        /// <inheritdoc cref="KioskExternalOperations.CheckGuestOperation(CheckGuestRequest)"/>
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            // Keeps the raw identifier, which is replaced by its normalized form where the branch
            // below normalizes it. The original request value is still used in the not-found
            // message.
            var template = loyaltyCheckGuestRequest.Identifier;
            AuthorizationRequest authRequest = null;

            // PHONE always asks the service by phone, and a number that cannot be normalized fails
            // at once with 2012. CARD goes by the plugin-wide QrContainsType, so a scanned code is
            // read as a phone only when the plugin is configured that way. Any other identifier
            // type is rejected with 2041.
            switch (loyaltyCheckGuestRequest.IdentifierType)
            {
                case IdentifierType.PHONE:
                    template = Helpers.NormalizePhoneNumber(template)
                        ?? throw new ExternalOperationException(errorCode: 2012, message: $"No guests found by {template}.");
                    authRequest = new AuthorizationRequest(template, QrContainsType.Phone);
                    break;

                case IdentifierType.CARD:

                    // When QR codes are configured to hold phone numbers, the card value is
                    // normalized the same way as in the PHONE branch before the request is built.
                    if (MindBoxPlugin.QrContainsType == QrContainsType.Phone)
                    {
                        template = Helpers.NormalizePhoneNumber(template);
                    }

                    authRequest = new AuthorizationRequest(template, MindBoxPlugin.QrContainsType);
                    break;

                default:
                    throw new ExternalOperationException(errorCode: 2041, $"Not supported 'IdentifierType' {loyaltyCheckGuestRequest.IdentifierType}.");
            }

            // Only whether an authorization exists matters here: a null reply means no guest and
            // gives error 2201, and the reply's content is not used. Loading the customer and
            // writing order data happen later, in IdentifyGuestOperation.
            var response = MindBoxPlugin.MindBoxApiClient.GetAuthorization(authRequest);
            if (response is null)
            {
                throw new ExternalOperationException(errorCode: 2201, message: $"No guests found by {loyaltyCheckGuestRequest.Identifier}.");
            }

            // Verification is never requested, which matches RequestCodeOperation and
            // VerifyCodeOperation both throwing NotSupportedException.
            return new LoyaltyCheckGuestResponse
            {
                AuthRequiresVerification = false,
            };
        }

        /// <inheritdoc cref="KioskExternalOperations.CheckoutGuestOperation(CheckoutGuestRequest)"/>
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            var orderId = loyaltyCheckOutRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            // Looks for the plugin's discount on the order. When MindBoxPlugin.DiscountType is
            // null, the nullable comparison is false for every discount, so nothing is found and
            // nothing is removed.
            var modifiedPostOrdersTypeDiscounts = order.Discounts.FirstOrDefault(i => i.DiscountType.Id == MindBoxPlugin.DiscountType?.Id);

            // The plugin discount is removed only from an order that is still live. The order is
            // re-fetched before the delete so the change is made on its current state. Any failure
            // of the fetch or the delete is reported as 2041 "order is busy".
            if (modifiedPostOrdersTypeDiscounts != null && order.Status != OrderStatus.Deleted)
            {
                try
                {
                    order = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteDiscount(modifiedPostOrdersTypeDiscounts, order, _credentials);
                }
                catch (Exception)
                {
                    throw new ExternalOperationException(errorCode: 2041, message: "Cannot delete discount. Order is busy on iikoFront");
                }
            }

            // Once the guest checks out, the order is priced again as anonymous. The stored info
            // carries only this Order and has no Customer, so later ApplyDiscounts and AddCoupon
            // calls take their anonymous path for this order.
            var anonymousCustomerOrderRequest = new CustomerOrderRequest(order);
            var newPreorder = MindBoxPlugin.MindBoxApiClient.GetAnonymousPreorder(anonymousCustomerOrderRequest);
            var response = new CustomerInfoResponse { Order = newPreorder.Order };

            // Добавляем инфу в новый созданый заказ
            if (order.Status != OrderStatus.Deleted)
            {
                // Replaces the identified customer's data with the anonymous preorder. Deleted
                // orders are left untouched.
                AddOrderExternalData(order.Id, response);
            }

            return new LoyaltyCheckOutResponse { Status = "OK" };
        }

        /// <inheritdoc cref="KioskExternalOperations.HoldAuthOperation(HoldAuthRequest)"/>
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
            // Without the plugin's payment type no payment can be offered, so the call fails with
            // 3101 before the order is read.
            if (MindBoxPlugin.PaymentType is null)
            {
                throw new ExternalOperationException(errorCode: 3101, message: "Not yet able to get PayPaymentTypeId from TRN.");
            }

            var messages = new List<Message>();

            var orderId = loyaltyHoldAuthRequest.OrderId;
            var orderFront = PluginContext.Operations.TryGetOrderById(orderId)
                ?? throw new ExternalOperationException(errorCode: 2041, $"Cannot get order by id \"{orderId}\".");

            // The customer data must already have been stored by identification or an earlier
            // pricing call. Missing or unparsable data fails with 2041.
            var sExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderFront, "MindBoxCustomerInfo");
            if ((string.IsNullOrEmpty(sExtData)))
            {
                throw new ExternalOperationException(errorCode: 2041, message: "Order is not contains identify ext data.");
            }

            var orderExtData = JsonConvert.DeserializeObject<CustomerInfoResponse>(sExtData)
                            ?? throw new ExternalOperationException(errorCode: 2041, message: "Cannot parse order ext data to identify info.");

            // Уведомляем кассира, если оплата бонусами недоступна
            if (!Helpers.IsBonusPaymentAvailable())
            {
                // When bonus payment is switched off, the call still succeeds but offers nothing:
                // MaxSum and Points are 0 and a warning is added for the cashier.
                messages.Add(new Message
                {
                    Level = Get.Component.KioskExternalOperations.Models.MessageLevel.Warning,
                    Text = BonusPaymentUnavailableMessage,
                });

                return new LoyaltyHoldAuthResponse
                {
                    PaymentTypeId = MindBoxPlugin.PaymentType.Id,
                    ExtPaymentValidate = "",
                    MaxSum = 0,
                    Points = 0,
                    PointsEquiv = 0,
                    PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey,
                    Messages = messages
                };
            }

            // The balance comes from the stored JSON and is not refreshed from the service here.
            // It reflects the last identification or pricing call.
            var balance = Helpers.GetBalance(orderExtData);
            // The payable maximum is taken from the first balance-type entry of the stored order.
            // A missing list gives 0.
            var bonusPoints = orderExtData.Order.BonusPointsInfoPerBalanceType?.FirstOrDefault().AvailableAmountForCurrentOrder ?? 0;
            // The kiosk expects integer hundredths, and the (int) cast drops anything finer. For
            // example, an available 125.50 becomes 12550, and 10.005 becomes 1000.
            return new LoyaltyHoldAuthResponse
            {
                PaymentTypeId = MindBoxPlugin.PaymentType.Id,
                ExtPaymentValidate = "",
                MaxSum = (int)(bonusPoints * 100),
                Points = (int)(balance.Available * 100),
                PointsEquiv = 0,
                PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey,
                Messages = messages
            };
        }

        /// <inheritdoc cref="KioskExternalOperations.HoldPaymentOperation(HoldPaymentRequest)"/>
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            var orderId = loyaltyHoldPaymentRequest.OrderId;
            var paymentkey = loyaltyHoldPaymentRequest.PaymentSystemKey; 
            var paymentSum = loyaltyHoldPaymentRequest.PaymentSum;
            
            // A zero payment sum is refused with 2041 before the order or the service is touched.
            if (paymentSum == 0 || String.IsNullOrEmpty(paymentSum.ToString()))
                throw new ExternalOperationException(errorCode: 2041, message: "Parameter \"paymentSum\" don't has value.");
            
            var orderFront = PluginContext.Operations.TryGetOrderById(orderId)
                ?? throw new ExternalOperationException(errorCode: 2041, message: "Incorrect param \"orderId\".");

            // Converts the kiosk's hundredths to currency units. For example, 12550 becomes
            // 125.50, and that is the amount requested for debit.
            decimal bonusSum = decimal.Parse(paymentSum.ToString()) / 100;

            var sExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderFront, "MindBoxCustomerInfo");
            if ((string.IsNullOrEmpty(sExtData)))
            {
                throw new ExternalOperationException(errorCode: 2041, message: "Order is not contains identify ext data.");
            }

            var orderExtData = JsonConvert.DeserializeObject<CustomerInfoResponse>(sExtData)
                            ?? throw new ExternalOperationException(errorCode: 2041, message: "Cannot parse order ext data to identify info.");

            // The promo code is read from the first stored coupon, using the id property named in
            // settings. Without coupons it is empty, so the preorder is priced without a promo.
            var coupon = orderExtData.Order.Coupons;
            var promoCode = coupon?.FirstOrDefault()?.Ids[Settings.Default.CodePropName] ?? "";

            var balances = Helpers.GetBalance(orderExtData);
            // Asks the service to spend paymentSum / 100 bonus points from the customer's main
            // balance type, keeping the stored promo code. The spend only shows in the preorder
            // here; this line adds no payment to the order.
            var customerOrderRequest = new CustomerOrderRequest(
                orderFront,
                orderExtData.Customer.MobilePhone,
                balances.BalanceType,
                (paymentSum / 100m),
                decimal.Zero,
                false,
                promoCode);

            // Списываем бонусы с профиля или заранее подготовливаем списание при Закрытии заказа
            var authorizedOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(customerOrderRequest);

            // Reads how much the service actually allows to be spent, taken from the balance entry
            // whose configured id property equals the configured main-balance value. If no entry
            // matches, the value is 0.
            var bonusPoints = authorizedOrderResponse.Order.BonusPointsInfoPerBalanceType
                .FirstOrDefault(i => i.BalanceType.Ids[Settings.Default.MainBalancePropName]
                .Equals(Settings.Default.MainBalanceValue))?
                .SpentAmountForCurrentOrder ?? 0;

            // Если значение больше доступного - выдаём максимально возможное
            if (bonusPoints < bonusSum)
            {
                // Caps the debit at what the service allows. For example, if 150.00 is requested
                // and 120.00 is allowed, the payment item and ApprovedSum are both 120.00, that is
                // 12000. If the allowance is 0, the approved sum is 0 too.
                bonusSum = bonusPoints;
                PluginContext.Log.Warn($"An error occurred when attempting to debit amount {paymentSum / 100}. The available amount for debiting is {bonusPoints}");
            }

            // Only a "Calculated" preorder is committed. Any other status fails with 2051 and
            // carries the service's own description, and the order is left unchanged.
            if (authorizedOrderResponse.Order.ProcessingStatus == "Calculated")
            {
                // The stored info is rebuilt from the new preorder. The customer comes from the
                // request, and the balances are carried over from the old data because they are
                // not fetched again here.
                var updateCustomerInfo = new CustomerInfoResponse()
                {
                     Customer = customerOrderRequest.Customer,
                     Order = authorizedOrderResponse.Order,
                     Balances = orderExtData.Balances
                };

                // Copies the requested bonus spend and coupons into the stored order.
                // ApplyDiscountsAndGiftedProductsOperation reads Order.BonusPoints back from the
                // JSON, so later re-pricing asks for the same spend.
                updateCustomerInfo.Order.BonusPoints = customerOrderRequest.Order.BonusPoints;
                updateCustomerInfo.Order.Coupons = customerOrderRequest.Order.Coupons;

                AddOrderExternalData(orderId, updateCustomerInfo);

                // The order is fetched again after the external-data write so the payment item is
                // added to its current state.
                orderFront = PluginContext.Operations.GetOrderById(orderId);
                // Bonuses are recorded as an editable external payment of the plugin's payment
                // type, not as a discount. That is why CalculateDiscountDifference adds the bonus
                // points back.
                PluginContext.Operations.AddExternalPaymentItem(
                    sum: bonusSum,
                    readOnly: false,
                    data: null,
                    organizationPaymentDetails: null,
                    paymentType: MindBoxPlugin.PaymentType,
                    order: orderFront,
                    applyingUser: _credentials);
            }
            else
            {
                throw new ExternalOperationException(errorCode: 2051, authorizedOrderResponse.Order.StatusDescription);
            }

            // ApprovedSum is the possibly capped amount converted back to hundredths, for example
            // 120.00 becomes 12000.
            return new LoyaltyHoldPaymentResponse
            {
                PaymentSystemKey = paymentkey,
                ApprovedSum = (int)(bonusSum * 100),
                Receipt = null,
                AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo { OrderId = orderFront.Id }
            };
        }

        /// <inheritdoc cref="KioskExternalOperations.IdentifyGuestOperation(IdentifyGuestRequest)"/>
        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            var orderId = loyaltyIdentifyGuestRequest.OrderId;
            // Uses GetOrderById, not the Try variant, so this method has no 2041 check for an
            // unknown order id.
            var order = PluginContext.Operations.GetOrderById(orderId);
            var identifier = loyaltyIdentifyGuestRequest.Identifier;
            AuthorizationRequest authRequest = null;

            // Same identifier handling as CheckGuestOperation: PHONE numbers are normalized or
            // rejected with 2012, CARD follows the configured QR content type, and any other type
            // gives 2041.
            switch (loyaltyIdentifyGuestRequest.IdentifierType)
            {
                case IdentifierType.PHONE:
                    identifier = Helpers.NormalizePhoneNumber(identifier)
                        ?? throw new ExternalOperationException(errorCode: 2012, message: $"No guests found by {identifier}.");
                    authRequest = new AuthorizationRequest(identifier, QrContainsType.Phone);
                    break;

                case IdentifierType.CARD:

                    if (MindBoxPlugin.QrContainsType == QrContainsType.Phone)
                    {
                        identifier = Helpers.NormalizePhoneNumber(identifier);
                    }

                    authRequest = new AuthorizationRequest(identifier, MindBoxPlugin.QrContainsType);
                    break;

                default:
                    throw new ExternalOperationException(errorCode: 2041, $"Not supported 'IdentifierType' {loyaltyIdentifyGuestRequest.IdentifierType}.");
            }

            // Loads the customer profile together with the balances that feed the wallet and the
            // stored info.
            var customerInfoResponse = MindBoxPlugin.MindBoxApiClient.GetCustomerInfo(authRequest);
            var balance = Helpers.GetBalance(customerInfoResponse);

            // Prices the current order for this customer with zero bonus spend, nothing for the
            // next decimal argument, false, and no promo code. Bonus spend is asked for later, in
            // HoldPaymentOperation.
            var authorizedOrderRequest = new CustomerOrderRequest(order,
                customerInfoResponse.Customer.MobilePhone,
                balance.BalanceType,
                0, 0, false,
                "");

            var authorizedOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(authorizedOrderRequest);

            // Combines the customer from the request, the priced order and the profile balances
            // into the data that later operations read back.
            var updatedCustomerInfo = new CustomerInfoResponse()
            {
                Customer = authorizedOrderRequest.Customer,
                Order = authorizedOrderResponse.Order,
                Balances = customerInfoResponse.Balances
            };
            updatedCustomerInfo.Order.BonusPoints = authorizedOrderRequest.Order.BonusPoints;
            
            // The identifier is passed to GetFullName along with the preorder reply.
            var fullName = Helpers.GetFullName(authorizedOrderResponse, identifier);

            // The data is stored before the reply is built, so any later kiosk call on this order
            // already finds "MindBoxCustomerInfo".
            AddOrderExternalData(orderId, updatedCustomerInfo);

            // A new random wallet id is made on every call. The balance is cast to whole units,
            // not hundredths as in HoldAuthOperation, so 125.75 is shown as 125.
            var wallet = new Get.Component.KioskExternalOperations.Models.Loyalty.DTOs.WalletToReturn
            {
                Id = Guid.NewGuid(),
                Name = fullName,
                Type = "BONUS",
                Balance = (int)balance.Available
            };

            // The customer id is read from the profile Ids using the key configured in settings.
            // Points are enabled only for a positive available balance, and the guest is always
            // reported as verified.
            return new LoyaltyIdentifyGuestResponse
            {
                CustomerId = customerInfoResponse.Customer.Ids[Settings.Default.MindBoxIdPropName],
                CustomerPhone = updatedCustomerInfo.Customer.MobilePhone,
                CustomerName = fullName,
                WalletToReturn = wallet,
                PointsEnabled = balance.Available > 0,
                LockCode = "",
                Verified = true
            };
        }

        /// <inheritdoc cref="KioskExternalOperations.OrderChangedOperation(OrderChangedRequest)"/>
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            // Moves a bonus payment from one order to another. Both order ids must resolve, or the
            // call fails with 2041.
            var orderId = loyaltyOrderChangedRequest.OrderId;
            var newOrderId = loyaltyOrderChangedRequest.NewOrderId;
            var paymentSystemKey = loyaltyOrderChangedRequest.PaymentSystemKey;

            var oldOrder = PluginContext.Operations.TryGetOrderById(orderId)
                ?? throw new ExternalOperationException(errorCode: 2041, "Incorrect param \"orderId\".");

            var newOrder = PluginContext.Operations.TryGetOrderById(newOrderId)
                ?? throw new ExternalOperationException(errorCode: 2041, "Incorrect param \"newOrderId\".");

            // Only an order that carries stored customer data can hand over its bonus payment.
            // Otherwise the call fails with 3101.
            if (String.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(oldOrder, "MindBoxCustomerInfo")))
            {
                throw new ExternalOperationException(errorCode: 3101, message: "Cannot get purchase id from order data.");
            }

            // Adds up every payment of the plugin's payment type on the old order. For example,
            // two bonus payments of 40 and 60 give 100.
            var bonusPayment = oldOrder.Payments.Where(x => x.Type.Id == MindBoxPlugin.PaymentType.Id).Sum(x => x.Sum);

            // A total below 1 is refused. For example, 0.50 or no bonus payment at all gives 2041.
            if (bonusPayment < 1)
            {
                throw new ExternalOperationException(2041, $"Incorrect payments sum [{bonusPayment}] for '{MindBoxPlugin.PaymentType.Name}'");
            }

            // The new order is re-fetched right before the payment item is added, so the item
            // lands on its current state. It is the same kind of editable external payment that
            // HoldPaymentOperation creates.
            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
            PluginContext.Operations.AddExternalPaymentItem(
                    sum: bonusPayment,
                    readOnly: false,
                    data: null,
                    organizationPaymentDetails: null,
                    paymentType: MindBoxPlugin.PaymentType,
                    order: newOrder,
                    applyingUser: _credentials);

            // The old order is read again so the external data is copied from, and deleted on, its
            // current state.
            oldOrder = PluginContext.Operations.TryGetOrderById(orderId);

            // The customer data goes with the bonus payment: copied to the new order, removed from the old one.
            PluginContext.Operations.AddOrderExternalData("MindBoxCustomerInfo", PluginContext.Operations.TryGetOrderExternalDataByKey(oldOrder, "MindBoxCustomerInfo"), false, PluginContext.Operations.GetOrderById(newOrder.Id), _credentials);
            // This runs after the copy to the new order, so the customer data exists on the new
            // order before it disappears from the old one.
            PluginContext.Operations.DeleteOrderExternalData("MindBoxCustomerInfo", oldOrder, _credentials);
            PluginContext.Log.Info($"Moved external data from temporary order #{oldOrder.Number} to new order #{newOrder.Number}");

            // ApprovedSum is the moved total in hundredths, so 100.00 becomes 10000.
            // AdditionalInfo points back to the old order's id.
            return new LoyaltyOrderChangedResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = (int)(bonusPayment * 100),
                Receipt = null,
                AdditionalInfo = new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfo { OrderId = oldOrder.Id }
            };
        }

        /// <summary>
        /// Gives the discount the service implies beyond spent bonuses. ResultSum already has the
        /// plugin discount and the guest rounding taken off, so adding them back gives the
        /// pre-discount sum. The service total plus bonus points is then subtracted, so bonus
        /// spend, paid separately, never becomes discount. For example, ResultSum 900 with a
        /// current plugin discount of 100 and no rounding, against a service total of 820 and 30
        /// bonus points, gives 900 + 100 + 0 − 850 = 150.
        /// </summary>
        private decimal CalculateDiscountDifference(
            IOrder order, 
            CustomerInfoResponse response,
            decimal appliedDiscountSum,
            decimal guestRoundDiscountSum,
            decimal bonusPoints)
        {
            return order.ResultSum 
                + appliedDiscountSum 
                + guestRoundDiscountSum 
                - (response.Order.TotalPrice + bonusPoints);
        }

        /// <inheritdoc cref="KioskExternalOperations.ApplyDiscountsAndGiftsOperation(ApplyDiscountsAndGiftsRequest)"/>
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(
            LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            // An empty response reports no discounts. It is returned unchanged on every early exit
            // below.
            var response = new LoyaltyApplyDiscountsAndGiftedProductsResponse();

            // Добавил для корректных расчётов
            Thread.Sleep(500);

            var orderId = loyaltyApplyDiscountsAndGiftedProductsRequest.OrderId;
            var orderFront = PluginContext.Operations.GetOrderById(orderId);
            // The guest rounding discount is part of CalculateDiscountDifference, so it is taken
            // before anything on the order changes.
            var roundGuestDiscount = Helpers.GetGuestRoundDiscount(orderFront);
            decimal discountDifferenceMindBox = 0;
            CustomerInfoResponse updatedCustomerInfo = new();

            PluginContext.Log.Info($"Order {orderFront.Number} [{orderId}] - Initial result sum: {orderFront.ResultSum}, Guest rounding discount sum: {roundGuestDiscount}");

            var sExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderFront, "MindBoxCustomerInfo");

            /// Если данные о чеке отсутствуют, значит обработка была произведена через зазывные скидки
            if (string.IsNullOrEmpty(sExtData))
            {
                // With no stored data the order is priced anonymously and that result is stored.
                // No discount is applied or reported.
                CreateAndAddAnonymousPreorder(orderFront, ref updatedCustomerInfo);
                AddOrderExternalData(orderId, updatedCustomerInfo);

                return response;
            }

            // Unreadable stored data fails with 2041.
            var orderExtData = JsonConvert.DeserializeObject<CustomerInfoResponse>(sExtData)
                        ?? throw new ExternalOperationException(errorCode: 2041, message: "Order is not contains identify ext data.");
            
            var coupon = orderExtData.Order.Coupons;
            // The promo code is read the same way as in HoldPaymentOperation: the first coupon's
            // configured id, or an empty string.
            var promoCode = coupon?.FirstOrDefault()?.Ids[Settings.Default.CodePropName] ?? string.Empty;

            // A stored order without a Customer, as CheckoutGuestOperation leaves it, is priced
            // again anonymously and no discount is reported.
            if (orderExtData.Customer == null)
            {
                /// Бонусных карт привязанных к телефону не найдено, выполняем обработку через анонимного клиента
                CreateAndAddAnonymousPreorder(orderFront, ref updatedCustomerInfo);
                AddOrderExternalData(orderId, updatedCustomerInfo);

                return response;
            }

            /// Количество бонусов в заказе
            var bonusPoints = orderExtData.Order.BonusPoints?.FirstOrDefault().Amount ?? 0;

            // The main balance type and the stored bonus spend are sent with the promo code, so
            // the re-priced order keeps any spend set in HoldPaymentOperation.
            var balance = Helpers.GetBalance(orderExtData);

            var authorizedOrderRequest = new CustomerOrderRequest(orderFront, orderExtData.Customer.MobilePhone, balance.BalanceType, bonusPoints, decimal.Zero, false, promoCode);

            // Asks the service to recalculate the order for this customer.
            var authorizedOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(authorizedOrderRequest);

            /// Обновляем информацию о спиываемых баллах (могло измениться)
            bonusPoints = authorizedOrderResponse.Order.BonusPointsInfoPerBalanceType
                    .FirstOrDefault(i => i.BalanceType.Ids[Settings.Default.MainBalancePropName]
                    .Equals(Settings.Default.MainBalanceValue))?.SpentAmountForCurrentOrder ?? bonusPoints;

            // Builds the data that will be stored. Bonus points and coupons come from the request,
            // so they keep what was asked for rather than what the service reply contains.
            updatedCustomerInfo.Customer = authorizedOrderRequest.Customer;
            updatedCustomerInfo.Order = authorizedOrderResponse.Order;
            updatedCustomerInfo.Balances = orderExtData.Balances;
            updatedCustomerInfo.Order.BonusPoints = authorizedOrderRequest.Order.BonusPoints;
            updatedCustomerInfo.Order.Coupons = authorizedOrderRequest.Order.Coupons;

            // Uses the same null-ignoring settings as AddOrderExternalData, so the fresh
            // serialization below can be compared string for string with the stored JSON.
            var serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // Если по какой-то причине тип не достался, подходящего значения не будет
            if (MindBoxPlugin.DiscountType == null)
            {
                // Without a discount type no discount can be placed, so only the refreshed data is
                // saved.
                AddOrderExternalData(orderId, updatedCustomerInfo);
                return response;
            }

            // Finds the plugin's existing discount and the sum actually applied by it. The sum is
            // 0 when the discount is absent.
            var currentDiscount = orderFront.Discounts.FirstOrDefault(i => i.DiscountType.Id == MindBoxPlugin.DiscountType?.Id);

            var appliedDiscountSum = orderFront.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == MindBoxPlugin.DiscountType?.Id)?.DiscountSum ?? 0;

            // The other non-rounding discounts are only logged and are not used in any sum.
            var appliedDiscountSumToRound = orderFront.AppliedDiscounts.Where(i => i.Discount.DiscountType.Id != MindBoxPlugin.DiscountType?.Id && !i.IsRounding).Sum(i => i.DiscountSum);

            /// Вычисляем сумму бонусов без учета округлений
            discountDifferenceMindBox = CalculateDiscountDifference(orderFront, authorizedOrderResponse, appliedDiscountSum, roundGuestDiscount, bonusPoints);

            // When logging is on, traces the values that went into the difference.
            if (_logging)
            {
                PluginContext.Log.Info($"[CalculateDiscountDifference] OrderId={orderFront.Id}, AppliedDiscountSum={appliedDiscountSumToRound}, GuestRoundDiscountSum={roundGuestDiscount}, BonusPoints={bonusPoints}, Discount MindBox Without Rounding={discountDifferenceMindBox}");
            }

            /// Если расхождения нет и полученный ответ о бонусах такой же, что в базе (API) - вносить изменений в заказ не нужно
            if (currentDiscount != null && appliedDiscountSum != 0 && appliedDiscountSum == discountDifferenceMindBox && sExtData == JsonConvert.SerializeObject(updatedCustomerInfo, Formatting.None, serializerSettings))
            {
                // Nothing is changed only when the discount exists, is non-zero, equals the
                // recomputed difference, and the stored JSON is identical to the new
                // serialization. Any change in the service reply forces a rewrite.
                return response;
            }

            /// Если существует акция "Один напиток бесплатно", добавляем его
            AddItemsWithPromocode(orderId, authorizedOrderRequest, authorizedOrderResponse);

            // A non-zero difference means the discount has to be rebuilt. After the old one is
            // removed, the difference is recomputed with 0 as the applied sum, because the
            // discount is no longer on the order. For example, if ResultSum rises from 900 to 1000
            // once the 100 discount is gone, 1000 + 0 − 850 still gives 150.
            if (discountDifferenceMindBox != decimal.Zero)
            {
                if (currentDiscount != null)
                {
                    orderFront = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteDiscount(currentDiscount, orderFront, _credentials);

                    // посление удаления необходимо заново обратиться к методу, дабы свойства отразили актуальные данные
                    orderFront = PluginContext.Operations.GetOrderById(orderId);
                    roundGuestDiscount = Helpers.GetGuestRoundDiscount(orderFront);
                    discountDifferenceMindBox = CalculateDiscountDifference(orderFront, authorizedOrderResponse, decimal.Zero, roundGuestDiscount, bonusPoints);

                    PluginContext.Log.Info($"Updated discount amount without rounding: {discountDifferenceMindBox}");
                }

                // AddedDiscount takes its per-item sums straight from the service lines through
                // CalculateDiscounts, not from discountDifferenceMindBox.
                AddedDiscount(orderId, authorizedOrderResponse);
            }
            else if (currentDiscount != null)
            {
                // A zero difference means the service gives no discount, so any existing plugin
                // discount is removed.
                orderFront = PluginContext.Operations.GetOrderById(orderId);
                PluginContext.Operations.DeleteDiscount(currentDiscount, orderFront, _credentials);
            }

            // Only a positive difference is reported to the kiosk. The per-item breakdown is read
            // from the discount just applied on a freshly fetched order.
            if (discountDifferenceMindBox > 0)
            {
                var dict = new Dictionary<Guid, decimal>();

                orderFront = PluginContext.Operations.GetOrderById(orderId);

                var appliedDiscount = orderFront.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == MindBoxPlugin.DiscountType.Id);

                if (appliedDiscount != null)
                {
                    foreach (var item in appliedDiscount.DiscountSumByOrderItemId)
                    {
                        // Keeps the first value for each order item id, so a repeated key cannot
                        // make Dictionary.Add throw.
                        if (!dict.ContainsKey(item.Key))
                        {
                            dict.Add(item.Key, item.Value);
                        }
                    }
                }

                // The reported DiscountSum is the computed difference. It is not recalculated from
                // the per-item values in the dictionary.
                response.Discounts = new List<Get.Component.KioskExternalOperations.Models.Loyalty.Responses.Discount> { 
                    new Get.Component.KioskExternalOperations.Models.Loyalty.Responses.Discount { 
                        DiscountTypeId = MindBoxPlugin.DiscountType.Id,
                        DiscountSum = discountDifferenceMindBox, 
                        DiscountTypeName = MindBoxPlugin.DiscountType.Name, 
                        DiscountSumByOrderItemId = dict }};
            }

            // Stores the refreshed customer and preorder data after the discount work, so the next
            // call can compare against it.
            AddOrderExternalData(orderId, updatedCustomerInfo);
            return response;
        }

        /// <summary>
        /// Checks that the kiosk plugin version is at least the minimal supported one. An older
        /// version triggers PluginContext.Shutdown with both versions in the message.
        /// </summary>
        public Get.Component.KioskExternalOperations.Models.Loyalty.Responses.InitializeExternalPluginResponse InitializeExternalPluginOperation(Get.Component.KioskExternalOperations.Models.Loyalty.Requests.InitializeExternalPluginRequest initializeExternalPluginRequest)
        {
            AssemblyName assemblyName = Assembly.GetAssembly(typeof(MindBoxPlugin)).GetName();
            var compatible = initializeExternalPluginRequest.KioskPluginVersion >= initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion;
            if (!compatible)
            {
                PluginContext.Shutdown($"Unsupported kiosk plugin version. Current version: {initializeExternalPluginRequest.KioskPluginVersion}, min version: {initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion}");
            }

            // Resolves and keeps the kiosk's payment type from the id sent in the request.
            PaymentTypeKiosk = PluginContext.Operations.GetPaymentTypeById(initializeExternalPluginRequest.KioskPaymentTypeId);

            PluginContext.Log.Info($"[InitializeExternalPluginOperation] PaymentTypeKiosk {initializeExternalPluginRequest.KioskPaymentTypeId}");

            // Sets the Helpers flag after the payment type has been resolved.
            Helpers.IsSecondBlockReady = true;

            // Reports the version of the assembly that holds MindBoxPlugin, together with the
            // compatibility result.
            return new Get.Component.KioskExternalOperations.Models.Loyalty.Responses.InitializeExternalPluginResponse
            {
                Compatible = compatible,
                ExternalPluginVersion = $"{assemblyName.Version}",
            };
        }

        /// <inheritdoc cref="KioskExternalOperations.AddCouponOperation(AddCouponRequest)"/>
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            /// Рекомендовано возвращать предобработанный объект одноимённый, как и у запроса
            var loyaltyAddCouponResponse = new LoyaltyAddCouponResponse();
            // Both lists start empty, so even the early returns send the kiosk non-null
            // collections.
            loyaltyAddCouponResponse.AdditionalInfo = new List<Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfoViewModel>();
            loyaltyAddCouponResponse.Gifts = new List<Get.Component.KioskExternalOperations.Models.Loyalty.DTOs.KioskGift>();
            var response = loyaltyAddCouponResponse;

            // Without a discount type coupons cannot be applied, so an empty response is returned.
            if (MindBoxPlugin.DiscountType is null)
            {
                return response;
            }
            
            var additionalInfo = new List<Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfoViewModel>();

            var orderId = loyaltyAddCouponRequest.OrderId;
            var orderFront = PluginContext.Operations.GetOrderById(orderId);
            var coupon = loyaltyAddCouponRequest.Coupon;


            // The guest rounding is read before any change, because it takes part in the
            // difference calculation.
            var roundGuestDiscount = Helpers.GetGuestRoundDiscount(orderFront);
            PluginContext.Log.Info($"Order {orderFront.Number} [{orderId}] - Initial result sum: {orderFront.ResultSum}, Guest rounding discount sum: {roundGuestDiscount}");

            var sExtData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderFront, "MindBoxCustomerInfo");

            decimal discountDifferenceMindBox = 0;

            var updatedCustomerInfo = new CustomerInfoResponse();

            /// Скидка, которая уже была ранее
            var currentDiscount = orderFront.Discounts.FirstOrDefault(i => i.DiscountType.Id == MindBoxPlugin.DiscountType?.Id);

            // The sum currently applied by the plugin discount, or 0 when there is none. It is
            // used in the first difference calculation.
            var appliedDiscountSum = orderFront.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == MindBoxPlugin.DiscountType?.Id)?.DiscountSum ?? 0;
            
            if (String.IsNullOrEmpty(sExtData))
            {
                // An order without stored data is priced anonymously and the coupon is not sent.
                // The response has no popup.
                CreateAndAddAnonymousPreorder(orderFront, ref updatedCustomerInfo);
                AddOrderExternalData(orderId, updatedCustomerInfo);

                return response;
            }

            var orderExtData = JsonConvert.DeserializeObject<CustomerInfoResponse>(sExtData)
                        ?? throw new ExternalOperationException(errorCode: 2041, message: "Order is not contains identify ext data.");

            // The coupon is processed only for an identified customer. With a null Customer
            // nothing happens, and the response keeps its empty lists.
            if (orderExtData.Customer != null)
            {
                // Reuses the stored bonus spend so that applying a coupon does not change the
                // debit asked for in HoldPaymentOperation.
                var bonusPoints = orderExtData.Order.BonusPoints.FirstOrDefault()?.Amount ?? 0;
                var balance = Helpers.GetBalance(orderExtData);

                // Sends the coupon text from the request as the promo code. Once it is stored in
                // Coupons, later ApplyDiscounts calls send it again.
                var authorizedOrderRequest = new CustomerOrderRequest(orderFront, orderExtData.Customer.MobilePhone, balance.BalanceType, bonusPoints, decimal.Zero, false, coupon);

                var authorizedOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(authorizedOrderRequest);

                /// Бонусы - обновляем информацию в БД
                bonusPoints = authorizedOrderResponse.Order.BonusPointsInfoPerBalanceType
                    .FirstOrDefault(i => i.BalanceType.Ids[Settings.Default.MainBalancePropName]
                    .Equals(Settings.Default.MainBalanceValue))?.SpentAmountForCurrentOrder ?? bonusPoints;

                // Same assembly of the stored data as in ApplyDiscountsAndGiftedProductsOperation.
                updatedCustomerInfo.Customer = authorizedOrderRequest.Customer;
                updatedCustomerInfo.Order = authorizedOrderResponse.Order;
                updatedCustomerInfo.Balances = orderExtData.Balances;
                updatedCustomerInfo.Order.BonusPoints = authorizedOrderRequest.Order.BonusPoints;
                updatedCustomerInfo.Order.Coupons = authorizedOrderRequest.Order.Coupons;

                /// Если существует акция "Один напиток бесплатно", добавляем его
                AddItemsWithPromocode(orderId, authorizedOrderRequest, authorizedOrderResponse);

                // Calculated for the log line only.
                var appliedDiscountSumToRound = orderFront.AppliedDiscounts.Where(i => i.Discount.DiscountType.Id != MindBoxPlugin.DiscountType?.Id && !i.IsRounding).Sum(i => i.DiscountSum);

                // The difference is worked out as in ApplyDiscountsAndGiftedProductsOperation,
                // with the same worked example.
                discountDifferenceMindBox = CalculateDiscountDifference(orderFront, authorizedOrderResponse, appliedDiscountSum, roundGuestDiscount, bonusPoints);

                if (_logging)
                {
                    PluginContext.Log.Info($"[CalculateDiscountDifference] OrderId={orderFront.Id}, AppliedDiscountSum={appliedDiscountSumToRound}, GuestRoundDiscountSum={roundGuestDiscount}, BonusPoints={bonusPoints}, Discount MindBox Without Rounding={discountDifferenceMindBox}");
                }

                if (discountDifferenceMindBox != decimal.Zero)
                {
                    // If a discount already exists, it is removed and the difference is
                    // recalculated with 0 as the applied sum, using the order and rounding read
                    // after the delete.
                    if (currentDiscount != null)
                    {
                        orderFront = PluginContext.Operations.GetOrderById(orderId);
                        PluginContext.Operations.DeleteDiscount(currentDiscount, orderFront, _credentials);

                        // После удаления необходимо заново обратиться к методу, дабы свойства отразили актуальные данные
                        orderFront = PluginContext.Operations.GetOrderById(orderId);
                        roundGuestDiscount = Helpers.GetGuestRoundDiscount(orderFront);
                        discountDifferenceMindBox = CalculateDiscountDifference(orderFront, authorizedOrderResponse, decimal.Zero, roundGuestDiscount, bonusPoints);

                        PluginContext.Log.Info($"Updated discount amount: {discountDifferenceMindBox}");
                    }

                    // Ставим новую скидку на заказ
                    AddedDiscount(orderId, authorizedOrderResponse);

                    // Заполняем поля ответа
                    if (discountDifferenceMindBox > 0)
                    {
                        // A positive discount shows a popup that names the coupon. A zero or
                        // negative recalculated difference adds no popup, even though the discount
                        // has been placed.
                        additionalInfo.Add(new Get.Component.KioskExternalOperations.Models.Common.DTOs.AdditionalInfoViewModel()
                        {
                            Operation = "Display",
                            Type = Get.Component.KioskExternalOperations.Enums.AdditionalInfoType.Popup,
                            DataType = Get.Component.KioskExternalOperations.Enums.AdditionalInfoDataType.Raw,
                            Data = coupon,
                            Header = "Промокод \"" + coupon + "\" активирован",
                            Footer = ""
                        });
                    }
                }
                else
                {
                    // A zero difference means the coupon brings no discount. The stored free-item
                    // lines are removed and then the plugin discount.
                    orderFront = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteOrderExternalData("MindBoxSecondDrinkFree", orderFront, _credentials);

                    // после удаления остается второй продукт, поэтому я реализовал 2 удаления
                    orderFront = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteOrderExternalData("MindBoxSecondDrinkFree", orderFront, _credentials);

                    if (currentDiscount != null)
                    {
                        orderFront = PluginContext.Operations.GetOrderById(orderId);
                        PluginContext.Operations.DeleteDiscount(currentDiscount, orderFront, _credentials);
                    }
                }

                // Сериализация бонусов
                AddOrderExternalData(orderId, updatedCustomerInfo);
            }

            // Replaces the preset list with the collected one, which is empty unless the popup was
            // added.
            response.AdditionalInfo = additionalInfo;

            return response;
        }

        #region Методы добавления данных

        /// <summary>
        /// Добавляем промоакции, которые относятся к товарам в заказе (например, второй напиток бесплатно)
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="authorizedOrderRequest"></param>
        /// <param name="authorizedOrderResponse"></param>
        private void AddItemsWithPromocode(Guid orderId, CustomerOrderRequest authorizedOrderRequest, CustomerInfoResponse authorizedOrderResponse)
        {
            // Splits promotional lines out of the service reply and stores them so the front can
            // show, for example, a free second drink.
            var orderFront = PluginContext.Operations.GetOrderById(orderId);

            var linesResponse = authorizedOrderResponse.Order.Lines;
            var linesRequest = authorizedOrderRequest.Order.Lines;

            // The same number of lines in the request and the reply is taken to mean no promotion
            // split. For example, a request line for 2 drinks that comes back as 2 lines, one paid
            // and one free, gives counts 1 and 2, and processing goes on.
            if (linesResponse.Count == linesRequest.Count)
            {
                return;
            }

            List<Line> doubleLines = new();
            HashSet<string> processedProductIds = new();

            /// Добавляем к заказу дополнительные промо линии - при просмотре.
            foreach (var lineResponse in linesResponse)
            {
                // Request and reply lines are matched by LineNumber. A reply line with no
                // counterpart, or one that differs, marks its product as affected.
                var lineRequest = linesRequest.FirstOrDefault(l => lineResponse.LineNumber == l.LineNumber);

                var orderLine = lineResponse.Product.Ids[Settings.Default.ProductIdPropName];

                if (lineRequest == null || !Helpers.AreLinesEqual(lineResponse, lineRequest))
                {
                    var productId = lineResponse.Product?.Ids?[Settings.Default.ProductIdPropName] ?? null;

                    if (string.IsNullOrEmpty(productId))
                    {
                        continue;
                    }

                    // Each product id is handled once, even when several of its lines differ.
                    if (processedProductIds.Contains(productId))
                    {
                        continue;
                    }

                    /// Если существуют аккции на одинаковые товары, преобразуем в отдельные случаи (отделяем один бесплатно)
                    var filteredLines = linesResponse
                        .Where(l => l.Product?.Ids?[Settings.Default.ProductIdPropName] == productId)
                        .ToList();

                    // All reply lines of that product are collected, including any that did not
                    // change.
                    doubleLines.AddRange(GetPositionsWithPromocode(filteredLines));

                    processedProductIds.Add(productId);

                    continue;
                }
            }

            // The collected lines are stored under "MindBoxSecondDrinkFree". When none are
            // collected, existing data under that key is left as it is.
            if (doubleLines.Any())
            {
                AddOrderExternalData(orderId, doubleLines);
            }
        }

        /// <summary>
        /// Преобразование ответа после комбинирования с применёнными промо акциями (Например успешно выполнена акция "2й напиток бесплатно")
        /// </summary>
        /// <param name="linesResponse"></param>
        /// <returns></returns>
        private static List<Line> GetPositionsWithPromocode(List<Line> linesResponse)
        {
            /// Собираем данные из ответа, чтобы дейтсвия выполнялись без изменений файлов ответа (создаём структуру для запроса)
            var modifiedLines = new List<Line>();

            // Copies price, quantity, line number and product id into new Line objects, so the
            // reply objects are not changed.
            foreach (var lineResponse in linesResponse)
            {

                var line = new Line
                {
                    BasePricePerItem = lineResponse.BasePricePerItem,
                    Quantity = lineResponse.Quantity,
                    LineNumber = lineResponse.LineNumber
                };

                line.Product = new EntityIdContainer().SetId(Settings.Default.ProductIdPropName, lineResponse.Product?.Ids?[Settings.Default.ProductIdPropName]);

                // Each copied line is given the configured paid status under the external-id
                // property.
                line.Status = new EntityIdContainer().SetId(Settings.Default.ExternalIdPropName, Settings.Default.PaidStatusValue);

                // Only promotions of type "external" are kept as requested promotions, each with
                // its amount and external id. When AppliedPromotions is null the list is null.
                line.RequestedPromotions = lineResponse.AppliedPromotions
                    ?.Where(p => p.Promotion?.Type == "external")
                    .Select(p => new RequestedPromotion
                    {
                        Amount = p.Amount,
                        Promotion = new EntityIdContainer()
                            .SetId(Settings.Default.ExternalIdPropName, p.Promotion.Ids[Settings.Default.ExternalIdPropName])
                    })
                    .ToList();
                
                modifiedLines.Add(line);
            }

            return modifiedLines;
        }

        /// <summary>
        /// Вычисляем сумму скидки и добавляем изменения на Front - заказ
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="authorizedOrderResponse"></param>
        private void AddedDiscount(Guid orderId, CustomerInfoResponse authorizedOrderResponse)
        {
            // The flexible discount must be on the order before ChangeSelectiveDiscount sets the
            // per-item sums. That is why EnsureFlexibleDiscount runs first on a fresh order.
            var orderFront = PluginContext.Operations.GetOrderById(orderId);
            EnsureFlexibleDiscount(orderFront);

            var discountsToApply = CalculateDiscounts(orderFront, authorizedOrderResponse);

            // An empty list leaves the order untouched, including the placeholder discount just
            // added. The order is fetched again because EnsureFlexibleDiscount may have changed
            // it.
            if (discountsToApply.Count > 0)
            {
                orderFront = PluginContext.Operations.GetOrderById(orderFront.Id);

                OperationServiceExtensions.ChangeSelectiveDiscount(
                    PluginContext.Operations,
                    discountsToApply,
                    orderFront,
                    MindBoxPlugin.DiscountType,
                    _credentials);
            }
        }

        /// <summary>
        /// Высисляет суммы для каждой из позиций в заказе (объединяет в одну структуру)
        /// </summary>
        /// <param name="order"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private List<(Guid orderItemId, decimal discountSum)> CalculateDiscounts(IOrder order, CustomerInfoResponse response)
        {
            if (_logging)
            {
                PluginContext.Log.Info("Method CalculateDiscounts");
            }

            var discountsToApply = new List<(Guid orderItemId, decimal discountSum)>();

            // Items are grouped by product Number, which is compared with the service line's
            // product id under the configured property. Modifiers of all items are grouped the
            // same way by their own product Number.
            var productGroups = order.Items.OfType<IOrderProductItem>().GroupBy(item => item.Product.Number);

            var modifierGroups = order.Items.OfType<IOrderProductItem>().SelectMany(p => p.AssignedModifiers).GroupBy(m => m.Product.Number);


            foreach (var group in productGroups)
            {
                var productNumber = group.Key;

                if (_logging)
                {
                    PluginContext.Log.Info($"[Product] Processing ProductNumber={productNumber}, Count={group.Count()}");
                }

                // Every service line of this product takes part, however the service split them.
                var relatedLines = response.Order.Lines
                    .Where(l => l.Product?.Ids?[Settings.Default.ProductIdPropName] == productNumber)
                    .ToList();

                if (_logging)
                {
                    PluginContext.Log.Info($"[Product] Found related lines: {relatedLines.Count}");
                }

                // The discount for a line is its full price minus what is still left after the
                // discount, with spent bonuses and external promotion amounts added back so they
                // are not counted as discount. For example, base 200 × 2 = 400 with a discounted
                // price of 250 and a 50 bonus spend gives 400 − 300 = 100.
                var lineDiscountSum = relatedLines.Sum(line =>
                {
                    var spentBonusPoints = line.AppliedPromotions?
                        .FirstOrDefault(p => p.Type == "spentBonusPoints")?.Amount ?? 0;

                    var externalDiscounts = line.AppliedPromotions?
                        .Where(p => p.Promotion?.Type == "external")
                        .Sum(p => p.Amount) ?? 0;

                    var effectivePrice = line.DiscountedPriceOfLine + spentBonusPoints + externalDiscounts;

                    if (_logging)
                    {
                        PluginContext.Log.Info($"[Product] ProductNumber={line.Product?.Ids?[Settings.Default.ProductIdPropName]}, BasePrice={line.BasePricePerItem}, Qty={line.Quantity},  Discount total={(line.BasePricePerItem * line.Quantity) - effectivePrice}");
                    }

                    return (line.BasePricePerItem * line.Quantity) - effectivePrice;
                });

                // Products with no positive discount get no entry.
                if (lineDiscountSum <= 0)
                {
                    continue;
                }

                // The discount goes to the most expensive items first, and each item gets at most
                // its ResultSum. For example, 300 across items of 200 and 150 gives 200, then 100.
                foreach (var item in group.OrderByDescending(i => i.ResultSum))
                {
                    var discount = Math.Min(item.ResultSum, lineDiscountSum);

                    if (discount <= 0)
                    {
                        continue;
                    }

                    discountsToApply.Add((item.Id, discount));
                    lineDiscountSum -= discount;

                    if (lineDiscountSum <= 0)
                    {
                        break;
                    }
                }
            }

            // Modifiers go through the same calculation and distribution as products, matched by
            // their own product number.
            foreach (var group in modifierGroups)
            {
                var productNumber = group.Key;

                if (_logging)
                {
                    PluginContext.Log.Info($"[Modifier] Processing Modifier ProductNumber={productNumber}, Count={group.Count()}");
                }

                var relatedLines = response.Order.Lines
                    .Where(l => l.Product?.Ids?[Settings.Default.ProductIdPropName] == productNumber)
                    .ToList();

                if (_logging)
                {
                    PluginContext.Log.Info($"[Modifier] Found related lines: {relatedLines.Count}");
                }

                var lineDiscountSum = relatedLines.Sum(line =>
                {
                    var spentBonusPoints = line.AppliedPromotions?
                        .FirstOrDefault(p => p.Type == "spentBonusPoints")?.Amount ?? 0;

                    var externalDiscounts = line.AppliedPromotions?
                        .Where(p => p.Promotion?.Type == "external")
                        .Sum(p => p.Amount) ?? 0;

                    var effectivePrice = line.DiscountedPriceOfLine + spentBonusPoints + externalDiscounts;

                    if (_logging)
                    {
                        PluginContext.Log.Info($"[Modifier] ProductNumber={line.Product?.Ids?[Settings.Default.ProductIdPropName]}, BasePrice={line.BasePricePerItem}, Qty={line.Quantity}, Discount total={(line.BasePricePerItem * line.Quantity) - effectivePrice}");
                    }

                    return (line.BasePricePerItem * line.Quantity) - effectivePrice;
                });

                if (_logging)
                {
                    PluginContext.Log.Info($"[Modifier] Total discount for {productNumber} = {lineDiscountSum}");
                }

                // Modifier groups with no positive discount are skipped.
                if (lineDiscountSum <= 0)
                {
                    continue;
                }

                // Greedy split as for products: largest ResultSum first, each item capped at its
                // ResultSum, stopping once the total is used up.
                foreach (var item in group.OrderByDescending(i => i.ResultSum))
                {
                    var discount = Math.Min(item.ResultSum, lineDiscountSum);

                    if (discount <= 0)
                    {
                        continue;
                    }

                    discountsToApply.Add((item.Id, discount));
                    lineDiscountSum -= discount;

                    if (lineDiscountSum <= 0)
                    {
                        break;
                    }
                }
            }

            // There is at most one entry per item for each group. If a product number appears both
            // as a product and as a modifier, both loops add entries for it.
            return discountsToApply;
        }

        /// <summary>
        /// Проверяем, добавлен ли тип на скидку в заказ
        /// </summary>
        /// <param name="order"></param>
        private void EnsureFlexibleDiscount(IOrder order)
        {
            // When the plugin discount is missing, a flexible sum discount of 1 is added to hold
            // the per-item sums that ChangeSelectiveDiscount sets next.
            var hasDiscount = order.Discounts.Any(d => d.DiscountType.Id == MindBoxPlugin.DiscountType.Id);
            if (!hasDiscount)
            {
                OperationServiceExtensions.AddFlexibleSumDiscount(
                    PluginContext.Operations,
                    decimal.One,
                    MindBoxPlugin.DiscountType,
                    order,
                    _credentials);
            }
        }
        #endregion

        /// <summary>
        /// Operations marked as not implemented throw NotSupportedException on every call.
        /// </summary>
        [MethodNotImplemented]
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest)
        {
            throw new NotSupportedException();
        }

        [MethodNotImplemented]
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            throw new NotSupportedException();
        }

        [MethodNotImplemented]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)
        {
            throw new NotSupportedException();
        }

        [MethodNotImplemented]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest)
        {
            throw new NotSupportedException();
        }

        [MethodNotImplemented]
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serializes the customer data with null properties left out and writes it under
        /// "MindBoxCustomerInfo". Identical content then gives identical JSON, which
        /// ApplyDiscountsAndGiftedProductsOperation relies on to skip unchanged orders.
        /// </summary>
        private static void AddOrderExternalData(Guid orderId, CustomerInfoResponse updatedCustomerInfo)
        {
            var serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // The order is fetched by id right before the write, so the data is written to its
            // current state.
            var orderFront = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Operations.AddOrderExternalData("MindBoxCustomerInfo", JsonConvert.SerializeObject(updatedCustomerInfo, Formatting.None, serializerSettings), false, orderFront, _credentials);
        }

        private void AddOrderExternalData(Guid orderId, List<Line> lines)
        {

            // Null or empty input writes nothing, so existing "MindBoxSecondDrinkFree" data stays.
            if (lines == null || !lines.Any())
            {
                return;
            }

            var serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var orderFront = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Operations.AddOrderExternalData("MindBoxSecondDrinkFree", JsonConvert.SerializeObject(lines, serializerSettings), false, orderFront, _credentials);
        }

        #region Подбор данных для анонимного клиента

        /// <summary>
        /// Fills only the Order of the caller's object. Customer and Balances stay as the caller
        /// left them, and in every caller they start out empty.
        /// </summary>
        private void CreateAndAddAnonymousPreorder(IOrder order, ref CustomerInfoResponse updatedCustomerInfo)
        {
            var anonymousCustomerOrderRequest = new CustomerOrderRequest(order);

            // Prices the order without a customer, the same way CheckoutGuestOperation does.
            var anonymousOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAnonymousPreorder(anonymousCustomerOrderRequest);

            var guestRoundDiscount = Helpers.GetGuestRoundDiscount(order);

            updatedCustomerInfo.Order = anonymousOrderResponse.Order;

            // Stores the anonymous result at once. The callers then write the same object again.
            AddOrderExternalData(order.Id, updatedCustomerInfo);
        }
        #endregion
    }
}

/*
 * Connects kiosk loyalty requests to the FensaRix bonus service, through FensaRixPlugin.ApiClient,
 * and to the front's orders and clients, through PluginContext.Operations. CheckGuest only
 * confirms that a guest exists. IdentifyGuest asks the service about the guest, finds or creates a
 * matching local client, attaches that client to the order, and stores the service's answer as
 * order external data. HoldAuth and HoldPayment read that stored answer back to compute the
 * write-off limit and to register the purchase; HoldPayment also stores cancellation data and adds
 * the bonus payment item. OrderChanged moves that data and the bonus payment sum to a replacement
 * order. The handlers share the static PIN credentials, FensaRixPlugin.PaymentType and
 * PaymentTypeKiosk, so identification must precede holding, and holding must precede an order
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using SymeVo.FensaRix.DTOs;
using SymeVo.FensaRix.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Search;

namespace SymeVo.FensaRix
{
    /// <summary>
    /// Плагин для касс IikoFront приемки в лояльность FensaRix.
    /// </summary>
    public class ExternalOperations : ILoyaltyExternalOperationsProcessor
    {
        /// <summary>
        /// Credentials come from the PIN in the plugin settings and are obtained once, when the
        /// class is first used. Every client, order and payment edit in this class passes them.
        /// </summary>
        private static readonly ICredentials _сredentials =
            PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoPin);

        /// <summary>
        /// Resolves the guest with the service, mirrors the guest as a local client, ties that
        /// client to the order and returns a bonus wallet built from the service balance.
        /// </summary>
        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(
            LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            LoyaltyIdentifyGuestResponse loyaltyIdentifyGuestResponse = new LoyaltyIdentifyGuestResponse();

            Guid orderId = loyaltyIdentifyGuestRequest.OrderId;
            string identifier = loyaltyIdentifyGuestRequest.Identifier;

            IOrder orderById = PluginContext.Operations.GetOrderById(orderId);

            PluginContext.Log.Info($"Order type {orderById.OrderType.Id}");

            // The service is queried with the raw identifier and the order type id; a null answer
            // means the guest is unknown and ends the request with code 2201.
            IdentifyResponse identifyResponse =
                FensaRixPlugin.ApiClient.Identify(identifier, orderById.OrderType.Id)
                ?? throw new ExternalOperationException(2201, $"No guests found by {identifier}.");


            // The normalized form is used for the local search and for any new client's phone and
            // card number, while the service above received the identifier unchanged.
            var normalizedIdentifier = FensaRixPlugin.NormalizePhoneNumber(identifier);

            // An exact match on phone, card number or barcode means a card or barcode equal to the
            // normalized phone also finds the client.
            var clients = PluginContext.Operations.SearchClients(
                normalizedIdentifier,
                _сredentials,
                SearchType.EXACT, 
                ClientFields.PHONE | ClientFields.CARD_NUMBER | ClientFields.BARCODE).ToList();

            string fullName = FensaRixPlugin.GetFullName(identifyResponse);

            // When no local client matches, one is created with a new id, the name from the
            // service, one main phone and the same value as card number, so a later search by this
            // phone finds it.
            if (clients == null || clients.Count == 0)
            {
                clients = new List<IClient>();

                List<PhoneDto> phoneDtos = new List<PhoneDto>
                {
                    new PhoneDto
                    {
                        IsMain = true,
                        PhoneValue = normalizedIdentifier
                    }
                };

                clients.Add(PluginContext.Operations.CreateClient(Guid.NewGuid(), fullName, phoneDtos, normalizedIdentifier, new DateTime?(DateTime.Now), _сredentials));
            }

            // The order is read again so that the customer checks below see its current state.
            orderById = PluginContext.Operations.GetOrderById(orderId);
            // When several local clients match, only the first one is used.
            IClient client = clients.First();

            PluginContext.Log.Info($"Customers in order: {JsonConvert.SerializeObject(orderById.CustomerIds)}.");

            // There are three cases: no customers, so the client is added; at least one customer
            // id differs from the client, so every attached customer is removed and the client is
            // added; or every attached id is the client's, so nothing changes.
            if (orderById.CustomerIds == null || orderById.CustomerIds.Count == 0)
            {
                PluginContext.Log.Info($"Adding client to order. Client from iiko: {JsonConvert.SerializeObject(client)}.");
                PluginContext.Operations.AddClientToOrder(orderById, client, _сredentials);
            }
            else if (orderById.CustomerIds != null && orderById.CustomerIds.Count > 0 && orderById.CustomerIds.Any((Guid x) => x != client.Id))
            {
                // All attached customers are removed, including the client itself if it is among
                // them, and it is then added back once at the end.
                foreach (Guid customerId in orderById.CustomerIds)
                {
                    PluginContext.Log.Info($"Removed customer from order: {customerId}.");
                    PluginContext.Operations.RemoveOrderClient(orderById, PluginContext.Operations.GetClientById(customerId), _сredentials);
                    // The order is re-read after each removal so that the next removal works on
                    // the order as it stands after the previous edit.
                    orderById = PluginContext.Operations.GetOrderById(orderId);
                }

                PluginContext.Log.Info($"Adding client to order. Client from iiko: {JsonConvert.SerializeObject(client)}.");
                PluginContext.Operations.AddClientToOrder(orderById, client, _сredentials);

                orderById = PluginContext.Operations.GetOrderById(orderId);
                PluginContext.Log.Info($"Customers in order: {JsonConvert.SerializeObject(orderById.CustomerIds)}.");
            }
            else 
            {
                PluginContext.Log.Info($"Order contains client. Client from iiko: {JsonConvert.SerializeObject(client)}");
            }

            // For delivery orders, the delivery phone is set to the client's main phone and the
            // customer is marked as authorized. First throws if the client has no phone flagged as
            // main.
            if (orderById is IDeliveryOrder deliveryOrder)
            {
                PluginContext.Log.Info("Change delivery client info");
                PluginContext.Operations.CreateEditSession();
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(orderId);
                PluginContext.Operations.ChangeDeliveryPhone(client.Phones.First((x) => x.IsMain).Value, deliveryOrder, _сredentials);

                // The delivery order is fetched again after the phone change, before the
                // authorization flag is set.
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(orderId);
                PluginContext.Operations.SetDeliveryCustomerAuthorizedInIikoBiz(deliveryOrder, _сredentials);
            }

            orderById = PluginContext.Operations.GetOrderById(orderId);
            // The full identify answer is stored as JSON under this key; HoldAuth and HoldPayment
            // fail with code 2041 when it is absent.
            PluginContext.Operations.AddOrderExternalData("FENSARIX_IDENT_RALSAZA", JsonConvert.SerializeObject(identifyResponse), false, orderById, _сredentials);

            // The wallet id is the local client id, not a service id, and its balance is the
            // service's bonus balance.
            var walletToReturn = new WalletToReturn()
            {
                Id = client.Id,
                Name = fullName,
                Type = "BONUS",
                Balance = identifyResponse.BonusBalance,
            };

            loyaltyIdentifyGuestResponse.CustomerId = client.Id.ToString();
            loyaltyIdentifyGuestResponse.CustomerName = fullName;
            loyaltyIdentifyGuestResponse.WalletToReturn = walletToReturn;
            // Points are offered only when the balance is strictly positive; a zero or negative
            // balance disables them.
            loyaltyIdentifyGuestResponse.PointsEnabled = identifyResponse.BonusBalance > 0m ;
            loyaltyIdentifyGuestResponse.LockCode = "";
            loyaltyIdentifyGuestResponse.Verified = true;

            return loyaltyIdentifyGuestResponse;
        }

        /// <summary>
        /// Reports how many bonus points the guest has and how much of the order they may cover,
        /// both in hundredths.
        /// </summary>
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
            // Without a resolved bonus payment type nothing can be answered, so the request fails
            // with code 3101 until FensaRixPlugin.PaymentType is set.
            if (FensaRixPlugin.PaymentType == null)
            {
                throw new ExternalOperationException(3101, "Not yet able to get PayPaymentTypeId from TRN.");
            }

            var loyaltyHoldAuthResponse = new LoyaltyHoldAuthResponse();
            var orderId = loyaltyHoldAuthRequest.OrderId;

            var order = PluginContext.Operations.TryGetOrderById(orderId)
                       ?? throw new ExternalOperationException(2041, $"Cannot get order by id \"{orderId}\".");
            var identifyJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_IDENT_RALSAZA");

            if (string.IsNullOrEmpty(identifyJson))
            {
                throw new ExternalOperationException(2041, "Order is not contains identify ext data.");
            }

            var messages = new List<Message>();

            // When bonus payment is unavailable, the request is still answered rather than failed:
            // limits and points are zero, and an error message explains why.
            if (!FensaRixPlugin.IsBonusPaymentAvailable())
            {
                messages.Add(new Message
                {
                    Level = MessageLevel.Error,
                    Text = Resources.Info_BonusPaymentUnavailableMessage
                });
                
                loyaltyHoldAuthResponse.PaymentTypeId = FensaRixPlugin.PaymentType.Id;
                loyaltyHoldAuthResponse.ExtPaymentValidate = "";
                loyaltyHoldAuthResponse.MaxSum = 0;
                loyaltyHoldAuthResponse.Points = 0;
                loyaltyHoldAuthResponse.PointsEquiv = 0;
                loyaltyHoldAuthResponse.PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey;
                loyaltyHoldAuthResponse.Messages = messages;

                return loyaltyHoldAuthResponse;
            }
            
            // The service client id comes from the identify answer stored on the order, so this
            // call depends on a prior IdentifyGuest for the same order.
            var identifyResponse = JsonConvert.DeserializeObject<IdentifyResponse>(identifyJson)
                                  ?? throw new ExternalOperationException(2041, "Cannot parse order ext data to identify info.");


            PluginContext.Log.Info($"Order type {order.OrderType.Id}");
            // The service calculates the write-off for the whole order, with 0 passed as the
            // request's last argument, under the order's type.
            var writeOffResponse = FensaRixPlugin.ApiClient.Calculate(new WriteOffRequest(order, identifyResponse.ClientId, 0),
                order.OrderType.Id);

            loyaltyHoldAuthResponse.PaymentTypeId = FensaRixPlugin.PaymentType.Id;
            loyaltyHoldAuthResponse.ExtPaymentValidate = "";
            // Service amounts are decimal units and the kiosk expects hundredths, truncated by the
            // cast. For example, a balance of 123.456 gives 12345 points, and a MaxBonus of 50.5
            // gives a MaxSum of 5050.
            loyaltyHoldAuthResponse.Points = (int)(writeOffResponse.BonusBalance * 100);
            loyaltyHoldAuthResponse.PointsEquiv = 0;
            loyaltyHoldAuthResponse.MaxSum = (int)(writeOffResponse.MaxBonus * 100);
            loyaltyHoldAuthResponse.PaymentSystemKey = loyaltyHoldAuthRequest.PaymentSystemKey;
            loyaltyHoldAuthResponse.Messages = messages;

            return loyaltyHoldAuthResponse;
        }

        /// <summary>
        /// Cancellation is passed on to FensaRixPlugin.CancelPayment and always answers OK once
        /// the order is found; any failure inside it surfaces as an exception instead.
        /// </summary>
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            var loyaltyCancelPaymentResponse = new LoyaltyCancelPaymentResponse();

            var orderId = loyaltyCancelPaymentRequest.OrderId;

            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
            FensaRixPlugin.CancelPayment(order, "CancelPayment");

            loyaltyCancelPaymentResponse.Status = "OK";

            return loyaltyCancelPaymentResponse;
        }

        /// <summary>
        /// Registers the bonus purchase with the service, records what a cancellation needs, and
        /// adds the bonus sum to the order as an external payment.
        /// </summary>
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            var orderId = loyaltyHoldPaymentRequest.OrderId;
            var sum = loyaltyHoldPaymentRequest.PaymentSum;
            var paymentSystemKey = loyaltyHoldPaymentRequest.PaymentSystemKey;

            var order = PluginContext.Operations.TryGetOrderById(orderId)
                        ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");

            // The requested sum arrives in hundredths and is converted to units. For example, 1250
            // becomes 12.50.
            var fSum = decimal.Parse(sum.ToString()) / 100;

            var identifyJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_IDENT_RALSAZA");
            
            if (string.IsNullOrEmpty(identifyJson))
            {
                throw new ExternalOperationException(2041, "Order is not contains identify ext data.");
            }

            var identifyResponse = JsonConvert.DeserializeObject<IdentifyResponse>(identifyJson)
                                   ?? throw new ExternalOperationException(2041, "Cannot parse order ext data to identify info.");

            PluginContext.Log.Info($"Order type {order.OrderType.Id}");
            // The purchase is sent with the converted sum before anything is written to the order,
            // so a service failure leaves the order unchanged.
            FensaRixPlugin.ApiClient.AddPurchase(new PurchaseRequest(order, identifyResponse.ClientId, fSum), order.OrderType.Id);

            // The cancellation record holds the order id and the order total minus the bonus part.
            // For example, a ResultSum of 1000 with fSum 200 stores 800.
            var purchaseJson = JsonConvert.SerializeObject(new CancelPurchaseRequest(order.Id.ToString(),order.ResultSum - fSum));

            order = PluginContext.Operations.GetOrderById(orderId);
            // OrderChanged later reads this key, copies it to the new order and deletes it from
            // the old one.
            PluginContext.Operations.AddOrderExternalData("FENSARIX_PYRCHASE_RALSAZA", purchaseJson, false, order, _сredentials);

            // Создание временного платежа.
            order = PluginContext.Operations.GetOrderById(order.Id);
            PluginContext.Operations.AddExternalPaymentItem(fSum, false, null, null, FensaRixPlugin.PaymentType, order, _сredentials);

            var loyaltyHoldPaymentResponse = new LoyaltyHoldPaymentResponse();
            loyaltyHoldPaymentResponse.PaymentSystemKey = paymentSystemKey;
            // The approved sum echoes the requested hundredths unchanged; the service response is
            // not consulted here.
            loyaltyHoldPaymentResponse.ApprovedSum = sum;
            loyaltyHoldPaymentResponse.Receipt = null;
            loyaltyHoldPaymentResponse.AdditionalInfo = new AdditionalInfo
            {
                OrderId = orderId
            };

            return loyaltyHoldPaymentResponse;
        }

        /// <summary>
        /// Moves the stored purchase data and the bonus payment from the temporary order to the
        /// order that replaces it.
        /// </summary>
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            var loyaltyOrderChangedResponse = new LoyaltyOrderChangedResponse();

            var orderId = loyaltyOrderChangedRequest.OrderId;
            var newOrderId = loyaltyOrderChangedRequest.NewOrderId;
            var paymentSystemKey = loyaltyOrderChangedRequest.PaymentSystemKey;
            if (paymentSystemKey == null || string.IsNullOrEmpty(paymentSystemKey))
            {
                throw new ExternalOperationException(3001, "Parameter \"paymentSystemKey\" don't has value.");
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId)
                        ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
                    
            var newOrder = PluginContext.Operations.TryGetOrderById(newOrderId)
                              ?? throw new ExternalOperationException(2041, "Incorrect param \"newOrderId\".");

            var purchaseJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_PYRCHASE_RALSAZA");
            
            if (string.IsNullOrEmpty(purchaseJson))
            {
                throw new ExternalOperationException(2041, "Cannot get purchase info from order data.");
            }

            // The purchase data is copied to the new order before the payment is added, and it is
            // removed from the old order only after the payment has been added.
            PluginContext.Operations.AddOrderExternalData("FENSARIX_PYRCHASE_RALSAZA", purchaseJson, false, newOrder, _сredentials);
            
            // Only payment items of the plugin's bonus type count. For example, items of 150 and
            // 50 give 200, which is moved as one payment and reported as an ApprovedSum of 20000.
            decimal num = order.Payments.Where((IPaymentItem x) => x.Type.Id == FensaRixPlugin.PaymentType.Id).Sum((IPaymentItem x) => x.Sum);
            
            // A bonus total below 1 unit is treated as an error, so an order without a bonus
            // payment cannot be moved.
            if (num < 1)
            {
                throw new ExternalOperationException(2041, $"Incorrect payments sum [{num}] for '{FensaRixPlugin.PaymentType.Name}'");
            }

            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id);
            PluginContext.Operations.AddExternalPaymentItem(num, false, null, null, FensaRixPlugin.PaymentType, newOrder, _сredentials);

            order = PluginContext.Operations.TryGetOrderById(orderId);
            PluginContext.Operations.DeleteOrderExternalData("FENSARIX_PYRCHASE_RALSAZA", order, _сredentials);
            PluginContext.Log.Info($"Moved external data from temporary order #{order.Number} to new order #{newOrder.Number}");

            loyaltyOrderChangedResponse.PaymentSystemKey = paymentSystemKey;
            loyaltyOrderChangedResponse.ApprovedSum = (int)(num * 100);
            loyaltyOrderChangedResponse.Receipt = null;
            loyaltyOrderChangedResponse.AdditionalInfo = new AdditionalInfo
            {
                OrderId = newOrder.Id
            };

            return loyaltyOrderChangedResponse;
        }

        /// <summary>
        /// Checkout needs no service call and always reports OK.
        /// </summary>
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            var loyaltyCheckOutResponse = new LoyaltyCheckOutResponse();

            loyaltyCheckOutResponse.Status = "OK";

            return loyaltyCheckOutResponse;
        }

        /// <summary>
        /// Only checks that the guest is known, either as a local client or to the service; nothing
        /// is created or attached here.
        /// </summary>
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            var identifier = loyaltyCheckGuestRequest.Identifier;

            var normalizedIdentifier = FensaRixPlugin.NormalizePhoneNumber(identifier);

            var clients = PluginContext.Operations.SearchClients(
                               normalizedIdentifier,
                               _сredentials,
                               SearchType.EXACT,
                               ClientFields.PHONE | ClientFields.CARD_NUMBER | ClientFields.BARCODE)
                           .ToList();

            // A guest of the service who is not yet a local client is found as identification finds it.
            if ((clients == null || clients.Count == 0)
                && FensaRixPlugin.ApiClient.Identify(identifier, PluginContext.Operations.GetOrderById(loyaltyCheckGuestRequest.OrderId).OrderType.Id) == null)
            {
                throw new ExternalOperationException(2201, $"No guests found by {identifier}.");
            }

            var loyaltyCheckGuestResponse = new LoyaltyCheckGuestResponse();
            // Guests are never asked for a verification code, which fits with the code-related
            // operations below being unimplemented.
            loyaltyCheckGuestResponse.AuthRequiresVerification = false;
            return loyaltyCheckGuestResponse;
        }

        /// <summary>
        /// Records the kiosk payment type and marks the plugin ready, reporting whether the kiosk
        /// plugin version meets its own minimum.
        /// </summary>
        public InitializeExternalPluginResponse InitializeExternalPluginOperation(
            InitializeExternalPluginRequest initializeExternalPluginRequest)
        {
            var name = Assembly.GetAssembly(typeof(FensaRixPlugin)).GetName();
            var compatible = initializeExternalPluginRequest.KioskPluginVersion >= initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion;
            if (!compatible)
            {
                // After an incompatible version triggers shutdown, the method still sets the
                // payment type and flag and returns Compatible as false.
                PluginContext.Shutdown($"Unsupported kiosk plugin version. Current version: {initializeExternalPluginRequest.KioskPluginVersion}, min version: {initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion}");
            }

            // PaymentTypeKiosk is set only here, so it stays null until the kiosk has initialized
            // the plugin.
            PaymentTypeKiosk = PluginContext.Operations.GetPaymentTypeById(initializeExternalPluginRequest.KioskPaymentTypeId);

            PluginContext.Log.Info($"[InitializeExternalPluginOperation] PaymentTypeKiosk {initializeExternalPluginRequest.KioskPaymentTypeId}");
            // Signals to FensaRixPlugin that this initialization step has completed.
            FensaRixPlugin.IsSecondBlockReady = true;

            return new InitializeExternalPluginResponse()
            {
                Compatible = compatible,
                ExternalPluginVersion = string.Format("{0}", (object)name.Version)
            };
        }

        /// <summary>
        /// No discounts or gifted products are applied: an empty response is always returned.
        /// </summary>
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(
            LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            return new LoyaltyApplyDiscountsAndGiftedProductsResponse();
        }

        public static IPaymentType PaymentTypeKiosk { get; private set; }

        /// <summary>
        /// Operations marked with this attribute throw NotImplementedException when called, so the
        /// kiosk must not route coupons, registration, codes, images or offers here.
        /// </summary>
        [MethodNotImplemented(null)]
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented(null)]
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented(null)]
        public LoyaltyRequestCodeResponse RequestCodeOperation(
            LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented(null)]
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            throw new NotImplementedException();
        }

        [MethodNotImplemented(null)]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Offer selection, like the other marked operations, has no behaviour and always throws.
        /// </summary>
        [MethodNotImplemented(null)]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest)
        {
            throw new NotImplementedException();
        }
    }
}

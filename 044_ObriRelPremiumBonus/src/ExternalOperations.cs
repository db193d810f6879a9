/*
 * Connects a kiosk's loyalty operations to a bonus-program API client
 * (PremiumBonusPlugin.ApiClient) and to the Resto.Front POS operations. IdentifyGuestOperation
 * looks the guest up in the bonus system, finds or creates a matching POS client, makes that
 * client the order's customer and saves the bonus-system customer info as JSON in the order's
 * external data. HoldAuthOperation and HoldPaymentOperation read that JSON back, so they fail with
 * ExternalOperationException on an order that was never identified. HoldPaymentOperation stores a
 * purchase id under a second key, which OrderChangedOperation moves to the new order. Every POS
 * write uses the one static credentials object, obtained by PIN when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.PremiumBonus.DTOs;
using ObriRel.PremiumBonus.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace ObriRel.PremiumBonus
{
    /// <summary>
    /// Handles kiosk loyalty requests. The order's external data is the only state shared between
    /// calls, so each method re-reads the order by id rather than keeping one between calls.
    /// </summary>
    public class ExternalOperations : ILoyaltyExternalOperationsProcessor
    {
        /// <summary>
        /// iiko.biz pin for credentials
        /// 
        /// Используется PIN для запросов в iiko.biz. 
		/// Не идеально, но вполне прокатывает. 
		/// Т.к. в методы внешних операций, в параметрах нету сотрудника (те соответствующего credentials),
		/// то PIN зашит в код.
		/// PIN в опциях плагина не хранится т.к. из consolUI командой `Application.PluginLoader.PluginManifest.Configuration.Options`, 
		/// не хочет получать настройки.
        /// </summary>
        private static readonly ICredentials _credentials = 
            PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoPin);
        
        /// <summary>
        /// Identify guest operation.
        /// 
        /// Используется для идентификации гостя.
		/// Вызывается при появлении окна верификации телефона.
		/// 
		/// В ответе формируем клиента для последующих операций.
		/// Сначала ищем его в iikoBiz, если не находим, создаем.
        /// </summary>
        /// <param name="loyaltyIdentifyGuestRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            // The order id is used for every re-read of the order below, because the order object
            // is fetched again after each change.
            var orderId = loyaltyIdentifyGuestRequest.OrderId;
            var identifier = loyaltyIdentifyGuestRequest.Identifier;

            // The identifier goes to the bonus API as a string. A null result means the guest is
            // unknown and ends the operation before anything in the POS changes.
            var customerInfo = PremiumBonusPlugin.ApiClient.Identify(identifier.ToString()) ?? throw new ExternalOperationException(2201,
                    $"No guests found by {identifier}.");
			// Если это телефон, нормализуем к 7XXXXXXXXXX:
			var phone = PremiumBonusPlugin.NormalizePhoneNumber(customerInfo.Phone);

            // Searches POS clients for an exact match on the phone normalized from the
            // bonus-system record, not on the raw identifier the guest entered.
            var clients = PluginContext.Operations.SearchClients(phone, _credentials, searchBy: Resto.Front.Api.Data.Search.ClientFields.UserPhone, searchArea: Resto.Front.Api.Data.Search.SearchType.ExactMatch).ToList();

            var fullName = this.GetFullName(customerInfo);
            // If no POS client has this phone, one is created with a new id, the formatted full
            // name and a single phone marked as main. Later steps always have at least one client
            // to use.
            if (clients == null || clients.Count == 0)
            {
                clients = new List<IClient>();

                var phones = new List<PhoneDto>()
                {
                    new PhoneDto()
                    {
                        IsMain = true,
                        PhoneValue = phone,
                    }
                };

                // CreateClient gets the same normalized phone both in the phone list and as a
                // separate argument, with the current local time.
                clients.Add(PluginContext.Operations.CreateClient(Guid.NewGuid(), fullName, phones, phone,
                    DateTime.Now, _credentials));
            }

            var order = PluginContext.Operations.GetOrderById(orderId);
            // When several POS clients share the phone, the first one returned by the search is
            // used.
            var client = clients.First();
            PluginContext.Log.Info($"Customers in order: {JsonConvert.SerializeObject(order.CustomerIds)}.");

            // There are three cases: an order with no customers gets the client added; an order
            // with any customer id other than this client has every customer removed and then this
            // client added; otherwise the order already holds only this client and nothing
            // changes.
            if (order.CustomerIds == null || order.CustomerIds.Count == 0)
            {
                PluginContext.Log.Info(
                    $"Adding client to order. Client from iiko: {JsonConvert.SerializeObject(client)}.");
                PluginContext.Operations.AddClientToOrder(order, client, _credentials);
            }
            else if (order.CustomerIds != null && order.CustomerIds.Count > 0 && order.CustomerIds.Any(x => x != client.Id))
            {
                // Every existing customer is removed in this loop, including this client if it is
                // listed next to another one. It is then added back once below.
                foreach (var customerId in order.CustomerIds)
                {
                    PluginContext.Log.Info($"Removed customer from order: {customerId}.");
                    PluginContext.Operations.RemoveOrderClient(order,
                        PluginContext.Operations.GetClientById(customerId), _credentials);
                    // The order is fetched again after each removal, so the next RemoveOrderClient
                    // call receives the order in its current state.
                    order = PluginContext.Operations.GetOrderById(orderId);
                }
                PluginContext.Log.Info(
                    $"Adding client to order. Client from iiko: {JsonConvert.SerializeObject(client)}.");
                PluginContext.Operations.AddClientToOrder(order, client, _credentials);
                // Re-read so that the logged customer list and the delivery check below see the
                // order after the add.
                order = PluginContext.Operations.GetOrderById(orderId);

                PluginContext.Log.Info($"Customers in order: {JsonConvert.SerializeObject(order.CustomerIds)}.");
            }
            else
            {
                PluginContext.Log.Info(
                    $"Order contains client. Client from iiko: {JsonConvert.SerializeObject(client)}");
            }

            // Only delivery orders get their phone updated and are marked as authorized. For other
            // order types the order is only re-read and tagged below.
            var deliveryOrder = order as IDeliveryOrder;
            if (deliveryOrder != null)
            {
                PluginContext.Log.Info($"Change delivery client info");
                PluginContext.Operations.CreateEditSession();
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(orderId);
                // Takes the client's phone flagged IsMain. First throws if the client has no main
                // phone; a client created above always has one.
                PluginContext.Operations.ChangeDeliveryPhone(client.Phones.First(x => x.IsMain).Value, deliveryOrder, _credentials);
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(orderId);
                PluginContext.Operations.SetDeliveryCustomerAuthorizedInIikoBiz(deliveryOrder, _credentials);
            }

            // The order is re-read before writing external data so that the write applies to the
            // order after all the customer and delivery changes.
            order = PluginContext.Operations.GetOrderById(orderId);
            // Saves the whole bonus-system record under ExternalDataIdent. HoldAuthOperation and
            // HoldPaymentOperation deserialize it to get the phone and the balance.
            PluginContext.Operations.AddOrderExternalData(PremiumBonusPlugin.ExternalDataIdent, JsonConvert.SerializeObject(customerInfo), false, order, _credentials);

            // Balance is truncated to int for the wallet, so 150.75 becomes 150. PointsEnabled is
            // true only when the balance is above zero, and Verified is always true.
            return new LoyaltyIdentifyGuestResponse
            {
                CustomerId = client.Id.ToString(),
                CustomerName = fullName ?? "",
                WalletToReturn = new WalletToReturn()
                {
                    Balance = (int)customerInfo.Balance.Value,
                    Id = client.Id,
                    Name = fullName ?? "",
                    Type = "BONUS"
                },
                PointsEnabled = (customerInfo.Balance > 0),
                LockCode = "",
                Verified = true
            };
        }

        /// <summary>
        /// Return full name formated by format "ФАМИЛИЯ ИМЯ ОТЧЕСТВО" from customer info dto.
        /// </summary>
        /// <param name="customerInfo"></param>
        /// <returns></returns>
        private string GetFullName(IdentifyResponse customerInfo)
        {
            // Builds the name as surname, name and middle name, skipping blank parts. With "S",
            // "N" and "M" the result is "S N M"; when all three are blank it is "No name", never
            // an empty string.
            var fullName = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(customerInfo.Surname))
            {
                fullName.Append(customerInfo.Surname);
            }
            // The separator is added whenever something has already been written, so a name made
            // only of a middle name gets no leading space.
            if (fullName.Length > 0)
                fullName.Append(" ");
            if (!string.IsNullOrWhiteSpace(customerInfo.Name))
            {
                fullName.Append(customerInfo.Name);
            }
            if (fullName.Length > 0)
                fullName.Append(" ");
            if (!string.IsNullOrWhiteSpace(customerInfo.MiddleName))
            {
                fullName.Append(customerInfo.MiddleName);
            }
            // Если после всех проверок длина строки равна 0
            if (fullName.Length == 0)
            {
                fullName.Append("No name");
            }

            return fullName.ToString();
        }


        /// <summary>
        /// Hold authorization operation.
        ///
        /// Используется для авторизации (получения доступного для вычисления) баллов.
        /// От сюда можно получить доступные для оплаты баллы, для последующей оплаты.
        /// </summary>
        /// <param name="loyaltyHoldAuthRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
			// Критерии перевода баллов в рубли:
			int maxCalculationOffset = 100;

            // The bonus payment type has to be resolved before points can be offered, because its
            // id is returned as PaymentTypeId.
            if (PremiumBonusPlugin.PaymentType == null)
            {
                throw new ExternalOperationException(3101, "Not yet able to get PayPaymentTypeId from TRN.");
            }

            var orderId = loyaltyHoldAuthRequest.OrderId;
            // An unknown order id ends the operation with an exception instead of returning null.
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, $"Cannot get order by id \"{orderId}\".");

            // Reads the JSON that IdentifyGuestOperation stored. It is missing if identification
            // never ran on this order.
            var customerInfoJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, PremiumBonusPlugin.ExternalDataIdent);
            if (string.IsNullOrEmpty(customerInfoJson))
            {
                throw new ExternalOperationException(2041, "Order is not contains identify ext data.");
            }
            var customerInfo = JsonConvert.DeserializeObject<IdentifyResponse>(customerInfoJson) ?? throw new ExternalOperationException(2041, "Cannot parse order ext data to identify info.");

            // Asks the bonus API how much of this order can be written off for the guest's phone.
            var writeOffResponse = PremiumBonusPlugin.ApiClient.Calculate(new WriteOffRequest(order, customerInfo.Phone));

            // Sums are sent in hundredths. WriteOffAvailable 123.45 is truncated to 123, so MaxSum
            // is 12300. A balance of 57.5 gives Points 5750, and PointsEquiv is always 0.
            return new LoyaltyHoldAuthResponse()
            {
                PaymentTypeId = PremiumBonusPlugin.PaymentType.Id,
                ExtPaymentValidate = "",
                MaxSum = ((int)writeOffResponse.WriteOffAvailable) * 100,
                Points = (int)(customerInfo.Balance * maxCalculationOffset),
                PointsEquiv = 0
            };
        }

        /// <summary>
        /// Hold payment operation.
        ///
        /// Операция для списания баллов.
        /// Для начала нужно сформировать bindType="Link-Collection", что бы уполчить баллы.
        /// В ObriRel.PremiumBonus.DTOs описаны DTO для запроса
        /// /scripts/calculate-write-off.php (расчёт доступной к списанию суммы).
        /// В ответе нам приходит списываемая сумма для данного чека.
        /// А так же maxTotalBonus - максимальное количество баллов для данного чека.
        ///
        /// ! На кассовом сервере 6.5 существует ошибка, при подключенном сервере лояльности с операцией списания баллов.
        /// Список платежей возвращается пустым, не известно по какой причине.
        /// Такая возможность добавлена с 7-й версии кассового сервера.
        /// </summary>
        /// <param name="loyaltyHoldPaymentRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            var orderId = loyaltyHoldPaymentRequest.OrderId;
            var paymentSystemKey = loyaltyHoldPaymentRequest.PaymentSystemKey;
            var paymentSum = loyaltyHoldPaymentRequest.PaymentSum;

            // A zero payment sum is rejected before the order is looked up.
            if (paymentSum == 0 || string.IsNullOrEmpty(paymentSum.ToString()))
            {
                throw new ExternalOperationException(2041, "Parameter \"paymentSum\" don't has value.");
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, $"Incorrect param \"orderId\".");
            // paymentSum arrives in hundredths and is turned into currency units through its
            // string form. For example, 12300 becomes 123.00.
            var paymentSumDecimal = decimal.Parse(paymentSum.ToString()) / 100; // Из за периодических переводов decimal/int

            // Needs the customer record saved during identification, because the purchase is sent
            // for that phone.
            var customerInfoJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, PremiumBonusPlugin.ExternalDataIdent);
            if (string.IsNullOrEmpty(customerInfoJson))
            {
                throw new ExternalOperationException(2041, "Order is not contains identify ext data.");
            }
            var customerInfo = JsonConvert.DeserializeObject<IdentifyResponse>(customerInfoJson) ?? throw new ExternalOperationException(2041, "Cannot parse order ext data to identify info.");

            // The purchase is recorded in the bonus system before any POS payment is added. If
            // AddPurchase throws, the order gets neither the purchase id nor the payment.
            var purchaseResponse = PremiumBonusPlugin.ApiClient.AddPurchase(new PurchaseRequest(order, customerInfo.Phone, paymentSumDecimal));
            order = PluginContext.Operations.GetOrderById(orderId);
            // Stores the purchase id under ExternalDataPurchase. OrderChangedOperation reads it
            // from here when the payment moves to another order.
            PluginContext.Operations.AddOrderExternalData(PremiumBonusPlugin.ExternalDataPurchase, purchaseResponse.PurchaseId, false, order, _credentials);

            order = PluginContext.Operations.GetOrderById(order.Id); // Костыль т.к. панель не воспринимает платежи, создавая сразу два платежных элемента
            // Adds the bonus payment to the order in currency units, using the plugin's payment
            // type. The same type is what OrderChangedOperation sums when it moves payments.
            PluginContext.Operations.AddExternalPaymentItem(paymentSumDecimal, false, null, null,
                PremiumBonusPlugin.PaymentType, order, _credentials, null);

            // ApprovedSum echoes the requested sum in hundredths, not the value converted to
            // decimal.
            return new LoyaltyHoldPaymentResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = paymentSum,
                Receipt = null,
                AdditionalInfo = new AdditionalInfo()
                {
                    OrderId = order.Id
                }
            };
        }
        
        /// <summary>
        /// Order changed operation.
        /// 
        /// Вызывается при слиянии счетов. 
		/// На данный момент такая операция не выполняется т.к. 
		/// открытие нового слипта невозможно что бы перейти к оплате,
		/// но с точки зрения логики плагина - перерасчет будет.
        /// </summary>
        /// <param name="loyaltyOrderChangedRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            // The request carries both the order the payment was made on and the order it moves
            // to.
            var oldOrderId = loyaltyOrderChangedRequest.OrderId;
            var newOrderId = loyaltyOrderChangedRequest.NewOrderId;
            var paymentSystemKey = loyaltyOrderChangedRequest.PaymentSystemKey;
            
            var oldOrder = PluginContext.Operations.TryGetOrderById(oldOrderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
            var newOrder = PluginContext.Operations.TryGetOrderById(newOrderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"newOrderId\".");

            // Only an order that went through HoldPaymentOperation has a purchase id. Without one,
            // nothing is moved.
            var purchaseId = PluginContext.Operations.TryGetOrderExternalDataByKey(oldOrder, PremiumBonusPlugin.ExternalDataPurchase);
            if (string.IsNullOrEmpty(purchaseId))
            {
                throw new ExternalOperationException(3101, "Cannot get purchase id from order data.");
            }

            // The purchase id is copied to the new order before the sum is checked, so the new
            // order already has it even if the sum check below throws.
            PluginContext.Operations.AddOrderExternalData(PremiumBonusPlugin.ExternalDataPurchase, purchaseId, false, newOrder, _credentials);
            // Adds up every payment on the old order whose type id matches the plugin's payment
            // type.
            var sumToMove = oldOrder.Payments
                .Where(x => x.Type.Id == PremiumBonusPlugin.PaymentType.Id)
                .Sum(x => x.Sum);
            // Any total below 1 is rejected, so 0.50 fails just as 0 does.
            if (sumToMove < 1)
            {
                throw new ExternalOperationException(2041, $"Incorrect payments sum [{sumToMove}] for '{PremiumBonusPlugin.PaymentType.Name}'");
            }

            newOrder = PluginContext.Operations.GetOrderById(newOrder.Id); // Костыль т.к. панель не воспринимает платежи, создавая сразу два платежных элемента
            // Recreates the bonus payment on the new order as a single item for the whole summed
            // amount.
            PluginContext.Operations.AddExternalPaymentItem(sumToMove, false, null, null,
                PremiumBonusPlugin.PaymentType, newOrder, _credentials);

            // The old order is fetched again before its purchase key is deleted, so the deletion
            // runs on its current state.
            oldOrder = PluginContext.Operations.TryGetOrderById(oldOrderId);
            PluginContext.Operations.DeleteOrderExternalData(PremiumBonusPlugin.ExternalDataPurchase, oldOrder, _credentials); // Удаляем данные из старого заказа
            PluginContext.Log.Info($"Moved external data from temporary order #{oldOrder.Number} to new order #{newOrder.Number}");

            // The moved sum is returned in hundredths and truncated: 123.45 gives 12345.
            // AdditionalInfo points to the old order, not the new one.
            return new LoyaltyOrderChangedResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = (int)(sumToMove * 100),
                Receipt = null,
                AdditionalInfo = new AdditionalInfo()
                {
                    OrderId = oldOrder.Id
                }
            };
        }

        /// <summary>
        /// Finds the order and passes it to PremiumBonusPlugin.CancelPayment together with the
        /// operation's name. Any reversal happens there.
        /// </summary>
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            var orderId = loyaltyCancelPaymentRequest.OrderId;
            var order = PluginContext.Operations.TryGetOrderById(orderId) ?? throw new ExternalOperationException(2041, "Incorrect param \"orderId\".");
            PremiumBonusPlugin.CancelPayment(order, "CancelPaymentOperation");

            return new LoyaltyCancelPaymentResponse()
            {
                Status = "OK",
            };
        }
        
        /// <summary>
        /// Checkout guest operation.
        /// 
        /// Операция по отмене/закрытию авторизации.
        /// Эта операция всегда вызывается при закрытии окна идентификации, т.е. при любом исходе операции идентификации гостя.
        /// </summary>
        /// <param name="loyaltyCheckOutRequest"></param>
        /// <returns></returns>
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
	    {
            // Always answers OK and changes nothing in the order or in the bonus system.
            return new LoyaltyCheckOutResponse()
            {
                Status = "OK",
            };
        }
        

        /// <summary>
        /// Check customer info by search.
        /// </summary>
        /// <param name="loyaltyCheckGuestRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            // Two copies are kept so that a not-found error shows what the guest typed, while the
            // lookup uses the normalized form.
            var normalizedIdentifier = loyaltyCheckGuestRequest.Identifier;
            var originalIdentifier = loyaltyCheckGuestRequest.Identifier;
            // Only phone identifiers are normalized; other identifier types go to the API
            // unchanged.
            if (loyaltyCheckGuestRequest.IdentifierType == Get.Component.KioskExternalOperations.Enums.IdentifierType.PHONE)
            {
                normalizedIdentifier = PremiumBonusPlugin.NormalizePhoneNumber(normalizedIdentifier);
            }
            // The result is discarded. The call only serves to throw when the guest is unknown,
            // and a found guest never needs verification.
            var _ = GetCustomerInfo(normalizedIdentifier, originalIdentifier);
            return new LoyaltyCheckGuestResponse
            {
                AuthRequiresVerification = false
            };
        }

        /// <summary>
        /// Request auth code to customer.
        /// </summary>
        /// <param name="loyaltyRequestCodeRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            // Any action other than Register throws ArgumentException rather than
            // ExternalOperationException.
            if (loyaltyRequestCodeRequest.TargetAction != Get.Component.KioskExternalOperations.Enums.TargetAction.Register)
            {
                throw new ArgumentException("Only register action is supported.");
            }

            // For a phone identifier the code goes to the normalized phone. For other identifiers
            // the phone comes from the bonus-system record, and an unknown guest throws inside
            // GetCustomerInfo.
            var phone = loyaltyRequestCodeRequest.IdentifierType == Get.Component.KioskExternalOperations.Enums.IdentifierType.PHONE
                ? PremiumBonusPlugin.NormalizePhoneNumber(loyaltyRequestCodeRequest.Identifier)
                : GetCustomerInfo(loyaltyRequestCodeRequest.Identifier, loyaltyRequestCodeRequest.Identifier)?.Phone;

            // The API returns a boolean. Only true produces an SMS-type response; false becomes an
            // ExternalOperationException.
            if (PremiumBonusPlugin.ApiClient.SendRegisterCode(phone))
            {
                PluginContext.Log.Info($"Sent register code to {phone} successfully.");
                return new LoyaltyRequestCodeResponse()
                {
                    CodeType = Get.Component.KioskExternalOperations.Enums.VerificationType.Sms
                };
            }
            throw new ExternalOperationException(2051, "Api returned unsuccess response result.");
        }

        /// <summary>
        /// Verify auth code received by customer.
        /// </summary>
        /// <param name="loyaltyVerifyCodeRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            // The identifier is always normalized as a phone, whatever its type, and is checked
            // together with the entered code.
            if (PremiumBonusPlugin.ApiClient.VerifyConfirmationCode(PremiumBonusPlugin.NormalizePhoneNumber(loyaltyVerifyCodeRequest.Identifier), loyaltyVerifyCodeRequest.Code))
            {
                PluginContext.Log.Info($"Code successfully verified.");
                return new LoyaltyVerifyCodeResponse();
            }
            throw new ExternalOperationException(2302, "Code verification failed.");
        }

        /// <summary>
        /// Register guest
        /// </summary>
        /// <param name="loyaltyRegisterGuestRequest"></param>
        /// <returns></returns>
        /// <exception cref="ExternalOperationException"></exception>
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest)
        {
            // Registers the normalized phone and the guest name, passing null as the third
            // argument. A false result from the API becomes an exception.
            if (PremiumBonusPlugin.ApiClient.RegisterGuest(PremiumBonusPlugin.NormalizePhoneNumber(loyaltyRegisterGuestRequest.GuestPhone), loyaltyRegisterGuestRequest.GuestName, null))
            {
                PluginContext.Log.Info($"Guest {loyaltyRegisterGuestRequest.GuestName} {loyaltyRegisterGuestRequest.GuestPhone} successfully registered.");
                return new LoyaltyRegisterGuestResponse();
            }
            throw new ExternalOperationException(2151, "Api returned unsuccess response result.");
        }

		/// <summary>
        /// Get customer info by search.
        /// </summary>
        /// <param name="normalizedIdentifier">Уже нормализованный идентификатор гостя.</param>
        /// <param name="originalIdentifier">Ненормализованный идентификатор гостя.</param>
        /// <returns><see cref="IdentifyResponse"/></returns>
        /// <exception cref="ExternalOperationException"></exception>
        private static IdentifyResponse GetCustomerInfo(string normalizedIdentifier, string originalIdentifier)
        {
            // Shared lookup for the check and request-code paths: it queries the API with the
            // normalized value and reports the original value when no guest is found.
            return PremiumBonusPlugin.ApiClient.Identify(normalizedIdentifier) ?? throw new ExternalOperationException(2201,
                    $"No guests found by {originalIdentifier}.");
        }
        
	    #region Not implemented
        
        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="loyaltyAddCouponRequest"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodNotImplemented(null)]
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            // Every call throws, so coupons cannot be added through this processor.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="initializeExternalPluginRequest"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodNotImplemented(null)]
        public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest)
        {
            // Every call throws; this processor has no initialization step.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="loyaltyApplyDiscountsAndGiftedProductsRequest"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodNotImplemented(null)]
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            // Every call throws, so no discounts or gifted products are applied through this path.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="getImageRequest"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodNotImplemented(null)]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)
        {
            // Every call throws; no images are served.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="selectOffersRequest"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodNotImplemented(null)]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest)
        {
            // Every call throws; offer selection is not handled by this processor.
            throw new NotImplementedException();
        }

        #endregion
    }
}

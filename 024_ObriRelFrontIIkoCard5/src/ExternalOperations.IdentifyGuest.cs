/*
 * Identifies the kiosk guest by phone or card, looking the guest up both among front clients and
 * at the loyalty service. It creates the missing side when needed and makes the front client carry
 * the service's customer id. It then attaches that client to the order, replacing any other
 * customer, and returns the wallet balance. The verification flag comes from the codes stored
 * under VERIFY_EXT_DATA. A phone stored under NewPhone replaces the identifier in every lookup.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers;
using ObriRel.Front.IIkoCard5.DTOs;
using ObriRel.Front.IIkoCard5.Exceptions;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using WalletHelper = ObriRel.Front.IIkoCard5.Helpers.WalletHelper;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            // Unless the plugin runs in coupon-only mode, the wallet id must already be known.
            if (!Properties.Settings.Default.IsOnlyCoupons)
            {
                if (IIkoCard5Plugin.WalletId == null)
                    throw new Exception("Not yet able to get wallet info from TRN.");

                if (IIkoCard5Plugin.WalletId == Guid.Empty)
                    throw new Exception("Not yet able to get wallet info from TRN.");
            }

            //Проверяется наличие подтверждения у данного клиента
            var sdkClient = (IReadOnlyList<IClient>) null;
            var order = PluginContext.Operations.GetOrderById(loyaltyIdentifyGuestRequest.OrderId);
            var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, VerifyCodesKey);

            var verificationCodes = !string.IsNullOrEmpty(data) ? JsonConvert.DeserializeObject<Dictionary<string, VerificationData>>(data) : new Dictionary<string, VerificationData>();
            order = PluginContext.Operations.GetOrderById(loyaltyIdentifyGuestRequest.OrderId);
            // A phone suffixed by UpdatePhoneIfDuplicate at registration is used for all searches
            // in place of the kiosk's identifier.
            var orderNewPhone = PluginContext.Operations.TryGetOrderExternalDataByKey(order, NewPhone);
            var identifier =
                string.IsNullOrEmpty(orderNewPhone)
                ? loyaltyIdentifyGuestRequest.Identifier
                : orderNewPhone;

            PluginContext.Log.Info($"External identifier {identifier}");
            
            // Verified is true when verification is switched off, or when the kiosk's own
            // identifier, not the replacement phone, has a verified entry.
            var verified = IIkoCard5Plugin.VerifyPointType.Equals(VerificationPointType.None)
                           || (verificationCodes.ContainsKey(loyaltyIdentifyGuestRequest.Identifier)
                               && verificationCodes[loyaltyIdentifyGuestRequest.Identifier].Verified);

            CustomerInfoResponse customerInfo;
            try
            {
                switch (loyaltyIdentifyGuestRequest.IdentifierType)
                {
                    case IdentifierType.PHONE:
                        sdkClient = PluginContext.Operations.SearchClients(identifier, _credentials,
                            Resto.Front.Api.Data.Search.SearchType.Like,
                            Resto.Front.Api.Data.Search.ClientFields.Phone);

                        customerInfo = IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(
                            "phone",
                            identifier);

                        break;
                    case IdentifierType.CARD:
                        try
                        {
                            // The card is first parsed as track data and looked up by track. If
                            // that throws IdentifyGuestExceptions, it is parsed as a plain number
                            // and looked up by number.
                            var decCardNumberFromTrack = CardProcessor.ParseCardNumber(identifier, true);
                            customerInfo = IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(
                                "cardTrack",
                                decCardNumberFromTrack);
                        }
                        catch (IdentifyGuestExceptions)
                        {
                            var decCardNumber = CardProcessor.ParseCardNumber(identifier, false);
                            customerInfo = IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(
                                "cardNumber",
                                decCardNumber);
                        }

                        // The front search by card uses the raw identifier and runs only after the
                        // service lookup has succeeded.
                        sdkClient = PluginContext.Operations.SearchClients(identifier, _credentials,
                            Resto.Front.Api.Data.Search.SearchType.Like,
                            Resto.Front.Api.Data.Search.ClientFields.Card);
                        break;
                    default:
                        throw new ArgumentException($"Unsupported IdentifierType '{loyaltyIdentifyGuestRequest.IdentifierType}'", nameof(loyaltyIdentifyGuestRequest.IdentifierType));
                }
            }
            catch (IdentifyGuestExceptions)
            {
                if (sdkClient != null && sdkClient.Any())//если IikoTransportApi ничего не нашла, а в sdk что-то было найдено, то возвращаем только то, что пришло от SDK, потому-то что в аккаунте в транспорте бонусов нет, но есть успешно подтвержденный старый
                {
                    // Returned with an empty wallet and points off; the order's customers are not
                    // changed on this path.
                    return new LoyaltyIdentifyGuestResponse()
                    {
                        CustomerId = sdkClient.First().Id.ToString(),
                        CustomerName = sdkClient.First().Name,
                        CustomerPhone = sdkClient.First().Phones.First(p => p.IsMain).Value,
                        CustomerEmail = sdkClient.First().Emails?.FirstOrDefault(p => p.IsMain)?.Value ?? string.Empty,
                        WalletToReturn = WalletHelper.ConvertFromTransportDtoToLoyaltyDto(new WalletBalance()),
                        PointsEnabled = false,
                        LockCode = string.Empty,
                        Verified = verified
                    };
                }
                // For a card the front search runs after the service lookup, so a card unknown to
                // the service always ends here with error 2201.
                throw new ExternalOperationException(2201, new ArgumentNullException("Can not find a client in iiko front."));

            }

            // When the service returns no customer without throwing, the first front client is
            // used to create one. Because that client is passed in, CreateNewGuest makes no new
            // front client. Both sides are then searched again by phone.
            if (customerInfo == null)
            {
                var existingClient = sdkClient.First();
                CreateNewGuest(identifier, existingClient.Name, existingClient.Phones.Select(p => new PhoneDto
                {
                    IsMain = p.IsMain,
                    PhoneValue = p.Value
                }).ToList(), loyaltyIdentifyGuestRequest.OrderId, existingClient);

                sdkClient = PluginContext.Operations.SearchClients(identifier, _credentials,
                            Resto.Front.Api.Data.Search.SearchType.Like,
                            Resto.Front.Api.Data.Search.ClientFields.Phone);

                customerInfo = IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(
                    "phone",
                    identifier);
            }

            // With no front client found, the service's phone is searched across name, card,
            // magnetic card, phone and email. With CreateClientIfExistInTransport on, a front
            // client is created from the service data under the service's id and searched again.
            if (sdkClient == null || sdkClient.Count == 0)
            {
                if (customerInfo.Phone == null)
                    throw new Exception($"No guests found by phone '{customerInfo.Phone}'.");

                sdkClient = PluginContext.Operations.SearchClients(customerInfo.Phone, _credentials, Resto.Front.Api.Data.Search.SearchType.Like, Resto.Front.Api.Data.Search.ClientFields.Name | Resto.Front.Api.Data.Search.ClientFields.Card | Resto.Front.Api.Data.Search.ClientFields.MagneticCard | Resto.Front.Api.Data.Search.ClientFields.Phone | Resto.Front.Api.Data.Search.ClientFields.Email);
                if (Properties.Settings.Default.CreateClientIfExistInTransport)
                {
                    PluginContext.Log.Info($"Creating client in sdk, because he exist in iiko transport, for guest with phone {customerInfo.Phone} id: {customerInfo.Id} name: {customerInfo.Name}");
                    CreateNewGuest(customerInfo.Phone, customerInfo.Name,
                        new List<PhoneDto>
                        {
                            new PhoneDto
                            {
                                IsMain = true,
                                PhoneValue = customerInfo.Phone
                            }
                        }, loyaltyIdentifyGuestRequest.OrderId,
                        null, customerInfo);
                    sdkClient = PluginContext.Operations.SearchClients(customerInfo.Phone, _credentials, Resto.Front.Api.Data.Search.SearchType.Like, Resto.Front.Api.Data.Search.ClientFields.Name | Resto.Front.Api.Data.Search.ClientFields.Card | Resto.Front.Api.Data.Search.ClientFields.MagneticCard | Resto.Front.Api.Data.Search.ClientFields.Phone | Resto.Front.Api.Data.Search.ClientFields.Email);
                }
                if (sdkClient == null || sdkClient.Count == 0)
                    throw new Exception($"No guests found by phone '{customerInfo.Phone}'.");

                if (sdkClient.Count > 1)
                    PluginContext.Log.Warn($"Found multiple guests with phone '{customerInfo.Phone}'. {JsonConvert.SerializeObject(sdkClient)}");
            }

            // Prefers a client with the service's id and name, then one with the service's id,
            // then simply the first one found.
            var client = sdkClient.FirstOrDefault(x => x.IikoBizId == customerInfo.Id && x.Name == customerInfo.Name)
                         ?? sdkClient.FirstOrDefault(x => x.IikoBizId == customerInfo.Id)
                         ?? sdkClient.First();
            
            if (client.IikoBizId != customerInfo.Id)
            {
                PluginContext.Log.Warn($"None of the guests have iikoBizId '{customerInfo.Id}', he will be updated in sdk for client id: {client.Id} name: {client.Name}");
                PluginContext.Operations.ChangeClientIikoBizId(customerInfo.Id, client, _credentials);
                PluginContext.Log.Info("IikoBizId successfully updated!");
            }

            // Recorded for HoldPaymentOperation, which uses this id over the one stored on the
            // client.
            IIkoCard5Plugin.GuestsIikoBizIds[client.Id] = customerInfo.Id;

            order = PluginContext.Operations.GetOrderById(loyaltyIdentifyGuestRequest.OrderId);
            PluginContext.Log.Info("Customers in order: " + JsonConvert.SerializeObject(order.CustomerIds) + ".");
            // An order with no customers gets the client. An order with any other customer has
            // every customer removed, including this client if present, and the client added back.
            // An order whose only customer is this client is left unchanged.
            if (order.CustomerIds == null || order.CustomerIds.Count == 0)
            {
                PluginContext.Log.Info("Adding client to order. Client from iiko: " + JsonConvert.SerializeObject(client) + ".");
                PluginContext.Operations.AddClientToOrder(order, client, _credentials);
            }
            else if (order.CustomerIds != null && order.CustomerIds.Count > 0 &&
                     order.CustomerIds.Any(x => x != client.Id))
            {
                foreach (var customerId in order.CustomerIds)
                {
                    PluginContext.Log.Info("Removed customer from order: customerId.");
                    PluginContext.Operations.RemoveOrderClient(order, PluginContext.Operations.GetClientById(customerId), _credentials);
                    order = PluginContext.Operations.GetOrderById(loyaltyIdentifyGuestRequest.OrderId);
                }
                PluginContext.Log.Info("Adding client to order. Client from iiko: " + JsonConvert.SerializeObject(client) + ".");
                PluginContext.Operations.AddClientToOrder(order, client, _credentials);
                
                order = PluginContext.Operations.GetOrderById(loyaltyIdentifyGuestRequest.OrderId);
                PluginContext.Log.Info("Customers in order: " + JsonConvert.SerializeObject(order.CustomerIds) + ".");
                // Delivery orders also get the client's main phone and are marked as authorized.
                if (order is IDeliveryOrder deliveryOrder)
                {
                    PluginContext.Log.Info($"Change delivery client info");
                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(loyaltyIdentifyGuestRequest.OrderId);
                    PluginContext.Operations.ChangeDeliveryPhone(client.Phones.First(x => x.IsMain).Value, deliveryOrder, _credentials);
                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(loyaltyIdentifyGuestRequest.OrderId);
                    PluginContext.Operations.SetDeliveryCustomerAuthorizedInIikoBiz(deliveryOrder, _credentials);
                }

                order = PluginContext.Operations.GetOrderById(loyaltyIdentifyGuestRequest.OrderId);
                // The manual conditions are applied only on this replacement path, not when the
                // client is added to an empty order.
                var guids = IIkoCard5Plugin.BonusProgramsHelper.GetManualConditionsIds();
                if (guids?.Count > 0)
                {
                    PluginContext.Operations.ChangeOrderAppliedIikoCard5ManualConditions(guids, order, _credentials);
                }
            }
            else
            {
                PluginContext.Log.Info("Order contains client. Client from iiko: " + JsonConvert.SerializeObject(client));
            }

            // In coupon-only mode or with no balances, an empty WalletBalance is used. Otherwise
            // the wallet with the configured id is used, which may be null. PointsEnabled needs a
            // positive balance.
            var wallet = !Properties.Settings.Default.IsOnlyCoupons && customerInfo.WalletBalances != null
                ? customerInfo.WalletBalances.FirstOrDefault(w => w.Id == IIkoCard5Plugin.WalletId) 
                : new WalletBalance();
            return new LoyaltyIdentifyGuestResponse()
            {
                CustomerId = client.Id.ToString(),
                CustomerName = string.IsNullOrEmpty(customerInfo.Name) ? string.Empty : customerInfo.Name,
                CustomerPhone = customerInfo.Phone,
                CustomerEmail = customerInfo.Email,
                WalletToReturn = WalletHelper.ConvertFromTransportDtoToLoyaltyDto(wallet),
                PointsEnabled = wallet != null && wallet.Balance > 0,
                LockCode = string.Empty,
                Verified = verified
            };
        }
    }
}

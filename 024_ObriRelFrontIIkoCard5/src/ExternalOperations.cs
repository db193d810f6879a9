/*
 * Checks and registers kiosk guests before identification. CheckGuestOperation looks a guest up by
 * phone or by card. For a card, it validates the card at the loyalty service by track and then by
 * number, and stores the card number on the order under CardNumberToAddingInRegistration. It can
 * reject cards whose front clients have no phone. RegisterGuestOperation later reads that stored
 * number to decide whether to create a guest or give the card's client the entered phone.
 * CreateNewGuest, UpdateGuestPhone and UpdateExistingGuestCard keep the front client and the
 * loyalty customer in step, drop the stored card once it is used and pause after changes.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.IikoTransportApiClient.DTOs.Exceptions;
using Get.IikoTransportApiClient.DTOs.Response;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers;
using ObriRel.Front.IIkoCard5.Exceptions;
using IdentifyGuestExceptions = ObriRel.Front.IIkoCard5.Exceptions.IdentifyGuestExceptions;
using ObriRel.Front.IIkoCard5.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            IReadOnlyList<IClient> guests;

            switch (loyaltyCheckGuestRequest.IdentifierType)
            {
                case IdentifierType.PHONE:
                    guests = PluginContext.Operations.SearchClients(
                        loyaltyCheckGuestRequest.Identifier,
                        _credentials,
                        Resto.Front.Api.Data.Search.SearchType.Like,
                        Resto.Front.Api.Data.Search.ClientFields.Phone);

                    if (guests.Any())
                    {
                        // A guest found by phone also receives any card stored by an earlier card
                        // check on this order.
                        UpdateExistingGuestCard(loyaltyCheckGuestRequest.OrderId, guests.First());
                    }
                    break;
                case IdentifierType.CARD:
                    try
                    {
                        // A card that cannot be parsed as track data goes straight to the outer
                        // catch and error 2201. Only a failed track lookup falls back to the plain
                        // number.
                        string cardIdentifier = CardProcessor.ParseCardNumber(loyaltyCheckGuestRequest.Identifier, true);
                        try
                        {
                            IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(
                                "cardTrack",
                                cardIdentifier);
                            // The card is stored on the order only when
                            // IsCardValidForAddingToGuestInRegistrations accepts it.
                            if (CardProcessor.IsCardValidForAddingToGuestInRegistrations(cardIdentifier))
                            {
                                IOrder order = PluginContext.Operations.GetOrderById(loyaltyCheckGuestRequest.OrderId);
                                PluginContext.Operations.AddOrderExternalData(
                                    CardNumberToAddingInRegistrationKey,
                                    cardIdentifier,
                                    false,
                                    order,
                                    _credentials);
                            }
                        }
                        catch (IdentifyGuestExceptions)
                        {
                            // In the fallback the card is stored before the number lookup, so it
                            // stays stored even if that lookup throws.
                            cardIdentifier = CardProcessor.ParseCardNumber(loyaltyCheckGuestRequest.Identifier, false);
                            if (CardProcessor.IsCardValidForAddingToGuestInRegistrations(cardIdentifier))
                            {
                                IOrder order = PluginContext.Operations.GetOrderById(loyaltyCheckGuestRequest.OrderId);
                                PluginContext.Operations.AddOrderExternalData(
                                    CardNumberToAddingInRegistrationKey,
                                    cardIdentifier,
                                    false,
                                    order,
                                    _credentials);
                            }

                            IIkoCard5Plugin.TransportApiClient.GetCustomerInfo(
                                "cardNumber",
                                cardIdentifier);
                        }
                        // TryFindClientsByCardWithPhone returns false only when front clients hold
                        // the card and none of them has a phone. Only then, with
                        // CheckGuestsPhoneNumbers on, the plain number is stored, and error 2221
                        // or 2222 is thrown depending on the verification setting.
                        if (!TryFindClientsByCardWithPhone(loyaltyCheckGuestRequest.Identifier, out guests)
                            && Properties.Settings.Default.CheckGuestsPhoneNumbers)
                        {
                            cardIdentifier = CardProcessor.ParseCardNumber(loyaltyCheckGuestRequest.Identifier, false);
                            var order = PluginContext.Operations.GetOrderById(loyaltyCheckGuestRequest.OrderId);
                            PluginContext.Operations.AddOrderExternalData(
                                        CardNumberToAddingInRegistrationKey, cardIdentifier, false, order, _credentials);
                            if (Properties.Settings.Default.NeedVerifyGuestsWithoutPhoneNumbers)
                            {
                                throw new ExternalOperationException(2221, $"Guest found, but no phone number is associated with their account. " +
                                                                           $"Identifier: {loyaltyCheckGuestRequest.Identifier}.");
                            }

                            throw new ExternalOperationException(2222, $"Guest found, but no phone number is associated with their account and NeedVerifyGuestsWithoutPhoneNumbers true. " +
                                                                       $"Identifier: {loyaltyCheckGuestRequest.Identifier}.");
                        }
                        // The card path returns here, so a card with no front client at all still
                        // passes the check.
                        return new LoyaltyCheckGuestResponse
                        {
                            AuthRequiresVerification = IIkoCard5Plugin.VerifyPointType.Equals(VerificationPointType.OnAuth)
                        };
                    }
                    catch (IdentifyGuestExceptions)
                    {
                        throw new ExternalOperationException(2201, $"No guests found by {loyaltyCheckGuestRequest.Identifier}.");
                    }
                default:
                    throw new ArgumentException($"Unsupported IdentifierType '{loyaltyCheckGuestRequest.IdentifierType}'", nameof(loyaltyCheckGuestRequest.IdentifierType));
            }

            // Only the phone path reaches this check.
            if (guests == null || guests.Count == 0)
            {
                throw new ExternalOperationException(2201, $"No guests found by {loyaltyCheckGuestRequest.Identifier}.");
            }

            return new LoyaltyCheckGuestResponse
            {
                AuthRequiresVerification = IIkoCard5Plugin.VerifyPointType.Equals(VerificationPointType.OnAuth)
            };
        }

        /// <summary>
        /// Chooses by the stored card. With no card, a new guest is created with the entered phone.
        /// If front clients hold the card and none has a phone, with the setting on, the first of
        /// them gets the phone. Every other case creates a new guest. A null from CreateNewGuest
        /// becomes error 2141.
        /// </summary>
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest request)
        {
            var mainPhones = new List<PhoneDto>
            {
                new PhoneDto
                {
                    IsMain = true,
                    PhoneValue = request.GuestPhone
                }
            };

            var cardNumber = GetOrderCardNumber(request.OrderId);
            if (string.IsNullOrEmpty(cardNumber))
            {
                if (CreateNewGuest(request.GuestPhone, request.GuestName, mainPhones, request.OrderId) == null)
                {
                    throw new ExternalOperationException(2141, new ArgumentNullException("Create client operation returned null."));
                }
            }
            else if (Properties.Settings.Default.CheckGuestsPhoneNumbers && !TryFindClientsByCardWithPhone(cardNumber, out var guests))
            {
                UpdateGuestPhone(request.OrderId, guests.First(), request.GuestPhone, cardNumber);
            }
            else if (CreateNewGuest(request.GuestPhone, request.GuestName, mainPhones, request.OrderId) == null)
            {
                throw new ExternalOperationException(2141, new ArgumentNullException("Create client operation returned null."));
            }

            return new LoyaltyRegisterGuestResponse();
        }

        /// <summary>
        /// Returns true also when no client holds the card, so callers treat "none found" like "has
        /// a phone". It returns false only when clients exist and none has a non-blank phone;
        /// guests holds the search result either way.
        /// </summary>
        private static bool TryFindClientsByCardWithPhone(string cardNumber, out IReadOnlyList<IClient> guests)
        {
            guests = PluginContext.Operations.SearchClients(
                cardNumber,
                _credentials,
                Resto.Front.Api.Data.Search.SearchType.Like,
                Resto.Front.Api.Data.Search.ClientFields.Card);
            if (!guests.Any())
            {
                return true;
            }

            return guests.Any(g => g.Phones.Any(p => !string.IsNullOrWhiteSpace(p.Value)));

        }
        /// <summary>
        /// Drops the stored card and settles the final phone before either side changes. It then
        /// replaces all the client's phones with that single main phone, creates or updates the
        /// service customer with the name, phone and card, and waits.
        /// </summary>
        private void UpdateGuestPhone(Guid orderId, IClient sdkClient, string phone, string cardNumber = "")
        {
            PluginContext.Log.Info("Method UpdateGuestPhone");

            if (!string.IsNullOrEmpty(cardNumber))
            {
                var order = PluginContext.Operations.GetOrderById(orderId);
                PluginContext.Operations.DeleteOrderExternalData(CardNumberToAddingInRegistrationKey, order, _credentials);
            }

            phone = UpdatePhoneIfDuplicate(orderId, phone);

            PluginContext.Operations.ChangeClientPhones(new List<PhoneDto>
            {
                new PhoneDto
                {
                    IsMain = true,
                    PhoneValue = phone
                }
            }, sdkClient, _credentials);

            var updateCustomerResult = IIkoCard5Plugin.TransportApiClient.CreateOrUpdateCustomer(sdkClient.Name, phone, cardNumber);
            if (updateCustomerResult != null)
            {
                PluginContext.Log.Info($"Changing phone number to {phone} in sdk for guest {sdkClient.Id} {sdkClient.Name} " +
                                       $"{sdkClient.Surname} successful");
            }

            WaitForProcessing();
        }

        /// <summary>
        /// With CreateDuplicateUsers on, a phone that already belongs to a front client is replaced
        /// by the next free suffixed form. That form is stored under NewPhone so that
        /// identification uses it. With the setting off, the phone is returned unchanged.
        /// </summary>
        private string UpdatePhoneIfDuplicate(Guid orderId, string phone)
        {
            if (!Properties.Settings.Default.CreateDuplicateUsers)
                return phone;

            var newPhone = GetNextAvailablePhone(phone);
            if (phone.Equals(newPhone)) { return phone; }

            phone = newPhone;
            var iOrder = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Operations.AddOrderExternalData(NewPhone, phone, false, iOrder, _credentials);
            return newPhone;
        }

        /// <summary>
        /// Gives the phone-matched client the stored card and removes the card from the order. When
        /// the client already has a service id, the card is also added to the service customer. A
        /// transportClient whose cards already include the card, by number or track, stops the
        /// method early; CheckGuestOperation passes none.
        /// </summary>
        private void UpdateExistingGuestCard(Guid orderId, IClient sdkClient, CustomerInfoResponse transportClient = null)
        {
            PluginContext.Log.Info("Finding guest by phone, starting to check card number..");
            var cardNumber = GetOrderCardNumber(orderId);
            if (string.IsNullOrEmpty(cardNumber))
            {
                PluginContext.Log.Info($"Cannot find guest card number, in external data order {orderId}");
                return;
            }

            if (transportClient != null && transportClient.Cards.Any(c => c.Number == cardNumber || c.Track == cardNumber))
            {
                PluginContext.Log.Info($"Card with {cardNumber} is already added to guest {sdkClient.Name} {sdkClient.Surname} ");
                return;
            }

            PluginContext.Operations.ChangeClientCardNumber(cardNumber, sdkClient, _credentials);

            PluginContext.Log.Info($"Changing card number to {cardNumber} in sdk for guest {sdkClient.Id} {sdkClient.Name} " +
                                   $"{sdkClient.Surname} successful");

            var order = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Operations.DeleteOrderExternalData(CardNumberToAddingInRegistrationKey, order, _credentials);

            if (sdkClient.IikoBizId == Guid.Empty)
            {
                PluginContext.Log.Info($"Guest {sdkClient.Id} {sdkClient.Name} {sdkClient.Surname} has empty IikoBizId, " +
                    $"this means that the iiko front has not been exchanged with the iiko biz yet, and the request to add the card to the transport will not be sent.");
                return;
            }

            // The same value is passed for both card arguments.
            if (IIkoCard5Plugin.TransportApiClient.AddCardToCustomer(sdkClient.IikoBizId, cardNumber, cardNumber))
            {
                PluginContext.Log.Info("Changing card number in transport successful");
            }

            WaitForProcessing();
        }

        /// <summary>
        /// With service data, creates the front client under the service's customer id and with its
        /// first card number. Otherwise it takes and drops the stored card, applies the
        /// duplicate-phone rule and creates or updates the service customer. When no front client
        /// was passed, it creates one with a new id. The id the service returns is then written
        /// onto the client.
        /// </summary>
        private IClient CreateNewGuest(string phone, string guestName, List<PhoneDto> mainPhones,
            Guid orderId, IClient clientFromSdk = null, CustomerInfoResponse clientFromTransport = null)
        {
            PluginContext.Log.Info("Method CreateNewGuest");

            if (clientFromTransport != null)
            {
                clientFromSdk = PluginContext.Operations.CreateClient(
                    clientFromTransport.Id,
                    guestName,
                    mainPhones,
                    clientFromTransport.Cards?.FirstOrDefault()?.Number,
                    DateTime.Now,
                    _credentials);

                WaitForProcessing();
            }
            else
            {
                var cardNumber = GetOrderCardNumber(orderId);
                if (!string.IsNullOrEmpty(cardNumber))
                {
                    var order = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteOrderExternalData(CardNumberToAddingInRegistrationKey,
                        order, _credentials);
                }

                if (Properties.Settings.Default.CreateDuplicateUsers)
                {
                    phone = UpdatePhoneIfDuplicate(orderId, phone);
                    // The phone list passed in is replaced by the single, possibly suffixed, main
                    // phone.
                    mainPhones = new List<PhoneDto>
                    {
                        new PhoneDto
                        {
                            IsMain = true,
                            PhoneValue = phone
                        }
                    };
                }
                var updateCustomerResult = IIkoCard5Plugin.TransportApiClient.CreateOrUpdateCustomer(guestName, phone, cardNumber);
                if (clientFromSdk == null)
                {
                    var sdkGuid = Guid.NewGuid();
                    clientFromSdk = PluginContext.Operations.CreateClient(sdkGuid, guestName, mainPhones, cardNumber,
                        DateTime.Now, _credentials);
                    WaitForProcessing();
                }
                if (updateCustomerResult != null)
                {
                    PluginContext.Log.Info($"Changing client iiko biz id {updateCustomerResult} in sdk " +
                                           $"for guest {clientFromSdk.Id} {clientFromSdk.Name} {clientFromSdk.Surname}");
                    PluginContext.Operations.ChangeClientIikoBizId(updateCustomerResult.Value, clientFromSdk, _credentials);
                }
                else
                {
                    PluginContext.Log.Warn($"Can't change client iiko biz id for guest {clientFromSdk.Id} {clientFromSdk.Name} {clientFromSdk.Surname}, " +
                                           $"it's means guest doesn't create in transport early");
                }
            }

            return clientFromSdk;
        }

        /// <summary>
        /// Appends 1, 2, … to the original phone until no front client has the result. If 12345 and
        /// 123451 are taken, 123452 is returned.
        /// </summary>
        private string GetNextAvailablePhone(string phone, int suffix = 1)
        {
            var changedPhone = phone;
            var clientByPhone = PluginContext.Operations.TryGetClientByPhone(changedPhone, _credentials);
            while (clientByPhone != null)
            {
                changedPhone = phone + suffix;
                suffix++;
                clientByPhone = PluginContext.Operations.TryGetClientByPhone(changedPhone, _credentials);
            }
            return changedPhone;
        }

        private string GetOrderCardNumber(Guid orderId)
        {
            var orders = PluginContext.Operations.TryGetOrderById(orderId);
            if (orders == null)
            {
                return string.Empty;
            }

            // Reads the card that CheckGuestOperation stored on the order.
            return orders.TryGetOrderExternalDataByKey(CardNumberToAddingInRegistrationKey);
        }

        private void WaitForProcessing()
        {
            // Blocks the calling thread for the configured time after a client change.
            Thread.Sleep(Properties.Settings.Default.TimeoutAfterGuestRegistration);
        }
    }
}

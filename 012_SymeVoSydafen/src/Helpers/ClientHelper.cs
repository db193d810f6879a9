/*
 * Resolves the terminal client for a Sydafen guest: it first looks up an existing client by phone
 * and creates a new one, with a fresh Guid and the current time as card issue date, only when none
 * is found. The card-based overload names the client after the card holder and attaches the card
 * number. The order-based overload uses the order customer's name and phone and attaches no card.
 */
using System;
using System.Collections.Generic;
using SymeVo.Sydafen.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace SymeVo.Sydafen.Helpers
{
    /// <summary>
    /// Finds a terminal client by phone or creates one from the Sydafen card or order customer data.
    /// </summary>
    public class ClientHelper
    {
        public static IClient GetOrCreateClient(SydafenCardInfo cardInfo, string phone, ICredentials credentials)
        {
            // A null card yields a null client without any lookup.
            if (cardInfo == null)
                return null;

            var phoneDto = new PhoneDto { PhoneValue = phone, IsMain = true };
            var client = PluginContext.Operations.TryGetClientByPhone(credentials, phoneDto.PhoneValue);

            if (client == null)
            {
                var id =  Guid.NewGuid();
                var name = cardInfo.User.Fio;
                var phones = new List<PhoneDto> { phoneDto };
                var cardNumber = cardInfo.Number;
                var cardIssuedDate = DateTime.Now;

                client = PluginContext.Operations.CreateClient(id, name, phones, cardNumber, cardIssuedDate, credentials);
            }

            return client;
        }
        
        public static IClient GetOrCreateClient(SydafenOrder sydafenOrder, ICredentials credentials)
        {
            var client = PluginContext.Operations.TryGetClientByPhone(credentials, sydafenOrder.Customer.Phone);
            if (client != null)
                return client;

            // Name and phone are required only when a new client must be created; a missing value
            // throws here.
            var name = sydafenOrder.Customer.Name ?? throw new Exception("Sydafen customer name is null. Client not be created.");
            var phones = new List<PhoneDto> { new PhoneDto { IsMain = true, PhoneValue = sydafenOrder.Customer.Phone ?? throw new Exception("Sydafen customer phone is null. Client not be created.") } };
            var id = Guid.NewGuid();
            var cardIssuedDate = DateTime.Now;
            return PluginContext.Operations.CreateClient(id, name, phones, null, cardIssuedDate, credentials);
        }

        public static IClient GetClientForSydafenOrder(SydafenOrder sydafenOrder, SydafenCardInfo sydafenCardInfo)
        {
            // A customer with an Id is resolved through the card overload using the customer's
            // phone, which returns null when sydafenCardInfo is null; otherwise the customer's own
            // name and phone are used.
            if (sydafenOrder.Customer?.Id != null)
            {
                return GetOrCreateClient(sydafenCardInfo, sydafenOrder.Customer.Phone, SydafenPlugin.Credentials);
            }

            return GetOrCreateClient(sydafenOrder, SydafenPlugin.Credentials);
        }
    }
}

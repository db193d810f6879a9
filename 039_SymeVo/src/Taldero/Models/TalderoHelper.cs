/*
 * Finds the front-end client by phone and creates one from card data only when none exists; the
 * handler then attaches the returned client to an order.
 */
using SymeVo.Taldero.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;
namespace SymeVo.Taldero.Models {
    public class TalderoHelper {
        public static IClient GetOrCreateClient(CardInfo cardInfo, PhoneDto phone, ICredentials credentials) {
            PluginContext.Log.Info("Try to get or create client");
            if (cardInfo == null)
                return null;
            // phone must not be null, since its value is read here. An existing client is returned
            // as found, without any card data applied; a new one gets a fresh Guid, the card
            // holder's Fio, the card number and the current time.
            IClient client = PluginContext.Operations.TryGetClientByPhone(credentials, phone.PhoneValue);
            if (client == null) {
                string name = cardInfo.User.Fio;
                var phoneList = new List<PhoneDto> { phone };
                Guid guid = Guid.NewGuid();
                client = PluginContext.Operations.CreateClient(guid, name, phoneList, cardInfo.Number, DateTime.Now, credentials);
            }
            return client;
        }
    }
}

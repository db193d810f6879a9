using SymeVo.Taldero.Models.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;

namespace SymeVo.Taldero.Models
{
    /// <summary>
    /// Looks up a client by phone and creates one only when none exists, so a repeated phone reuses
    /// the existing client.
    /// </summary>
    public class FxClientHelper
    {
        #region [ Methods ]

        /// <summary>
        /// Get or create client.
        /// </summary>
        /// <param name="cardInfo">Food-x card info.</param>
        /// <param name="phone">Client's phone.</param>
        /// <param name="credentials">iikoFront user credentials, which is pluging runs from.</param>
        /// <returns>Created or already exsisting client.</returns>
        public static IClient GetOrCreateClient(FxCardInfo cardInfo, PhoneDto phone, ICredentials credentials)
        {
            PluginContext.Log.Info("Try to get or create client");

            // A missing card yields null instead of creating a client without a name or card
            // number.
            if (cardInfo == null)
                return null;

            // phone must be non-null here; a null phone throws before any lookup.
            var client = PluginContext.Operations.TryGetClientByPhone(credentials, phone.PhoneValue);

            if (client == null)
            {
                // cardInfo.User must be set, otherwise reading Fio throws.
                var name = cardInfo.User.Fio;
                var phones = new List<PhoneDto>() { phone };
                var guid = Guid.NewGuid();
                // The card number is stored on the new client so later lookups can link it to the
                // service card.
                client = PluginContext.Operations.CreateClient(guid, name, phones, cardInfo.Number, DateTime.Now, credentials);
            }

            return client;
        }

        /// <summary>
        /// Get or create client.
        /// </summary>
        /// <param name="fxOrder">Food-x order.</param>
        /// <param name="credentials">iikoFront user credentials, which is pluging runs from.</param>
        /// <returns>Created or already exsisting client.</returns>
        public static IClient GetOrCreateClient(FxOrder fxOrder, ICredentials credentials)
        {
            PluginContext.Log.Info("Try to get or create client");

            var client = PluginContext.Operations.TryGetClientByPhone(credentials, fxOrder.Customer.Phone);

            if (client != null)
                return client;

            // Name and phone are required for a new client; either missing throws before
            // CreateClient is called.
            var name = fxOrder.Customer.Name ?? throw new Exception("Food-x customer name is null. Client not be created.");
            var phones = new List<PhoneDto>() { new PhoneDto { IsMain = true, PhoneValue = fxOrder.Customer.Phone ?? throw new Exception("Food-x customer phone is null. Client not be created.") } };
            var guid = Guid.NewGuid();
            client = PluginContext.Operations.CreateClient(guid, name, phones, null, DateTime.Now, credentials);

            return client;
        }

        /// <summary>
        /// Get or create client for the food-x order
        /// </summary>
        /// <param name="fxOrder">FxOrder from API(FxOrder from CheckIn, or FxOrder created by plugin)</param>
        /// <param name="fxCardInfo">Food-x card info.</param>
        /// <returns>Client</returns>
        public static IClient GetClientForFxOrder(in FxOrder fxOrder, in FxCardInfo fxCardInfo)
        {
            // A customer without a service id is matched through the order's own data; one with an
            // id is matched through the card, using the order's phone as the main phone.
            if (fxOrder.Customer == null || !fxOrder.Customer.Id.HasValue)
                return GetOrCreateClient(fxOrder, TalderoPlugin.Credentials);
            else
            {
                var phone = new PhoneDto() { IsMain = true, PhoneValue = fxOrder.Customer.Phone };
                return GetOrCreateClient(fxCardInfo, phone, TalderoPlugin.Credentials);
            }
        }
        #endregion [ Methods ]
    }
}

/*
 * Builds the customer block of an order snapshot by reading the card number stored under the
 * "Sydafen card_number" external data key of a point-of-sale order. It then asks
 * SydafenPlugin.ApiClient for the client and card details. For a delivery order with no stored
 * data, the one-argument constructor searches instead by the delivery client's first phone number.
 * The two-argument constructor keeps the previous snapshot's customer when its lookup finds
 * nothing. Equals compares all three values so SydafenOrder.Equals can tell whether the customer
 * changed.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class FxCustomer : IEquatable<FxCustomer>
    {
        #region Properties

        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
        
        #endregion

        #region Constructors

        public FxCustomer()
        {
        }

        public FxCustomer(IOrder order)
        {
            var externalData = OrderExternalData.JsonDeserializer(
                PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Sydafen card_number"));
            SydafenClient client;
            SydafenCardInfo cardNumber;
            // The phone fallback applies only to delivery orders. For a table order without
            // external data, the else branch gets a null card number, so client and cardNumber
            // stay null and the constructor returns with every property null.
            if (externalData == null && order is IDeliveryOrder deliveryOrder)
            {
                var phone = deliveryOrder.Client?.Phones?.FirstOrDefault()?.Value;
                cardNumber = string.IsNullOrEmpty(phone)
                    ? null
                    : SydafenPlugin.ApiClient.GetUserCards(phone);
                // The CardId check only gates the call; the client is then fetched by the card's
                // Number.
                client = string.IsNullOrEmpty(cardNumber?.CardId)
                    ? null
                    : SydafenPlugin.ApiClient.GetClient(cardNumber.Number);
            }
            else
            {
                client = string.IsNullOrEmpty(externalData?.CardNumber)
                    ? null
                    : SydafenPlugin.ApiClient.GetClient(externalData.CardNumber);
                cardNumber = client == null
                    ? null
                    : SydafenPlugin.ApiClient.GetCardInfoByCardNumber(externalData.CardNumber);
            }

            // Both lookups must succeed; if either is missing, Id, Name and Phone all stay null.
            if (cardNumber == null || client == null)
            {
                return;
            }

            Id = client.ClientId;
            Name = cardNumber.User.Fio;
            Phone = client.Phone;
        }
        
        public FxCustomer(IOrder order, SydafenOrder fxOrder)
        {
            var externalData = OrderExternalData.JsonDeserializer(
                PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Sydafen card_number"));
            var client = string.IsNullOrEmpty(externalData?.CardNumber)
                ? null
                : SydafenPlugin.ApiClient.GetClient(externalData.CardNumber);
            var cardNumber = client == null
                ? null
                : SydafenPlugin.ApiClient.GetCardInfoByCardNumber(externalData.CardNumber);
            if (cardNumber == null || client == null)
            {
                // Here the previous snapshot is dereferenced, so fxOrder must be set whenever the
                // lookup fails. A null fxOrder.Customer still yields three nulls.
                Id = fxOrder.Customer?.Id;
                Name = fxOrder.Customer?.Name;
                Phone = fxOrder.Customer?.Phone;
                return;
            }

            Id = client.ClientId;
            Name = cardNumber.User.Fio;
            Phone = client.Phone;
        }

        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            return Equals(obj as FxCustomer);
        }

        public bool Equals(FxCustomer other)
        {
            if (other == null)
            {
                return false;
            }

            // Id is a nullable int, so two null ids count as equal, and a null id never equals 5.
            return Id.Equals(other.Id) &&
                   string.Equals(Name, other.Name) &&
                   string.Equals(Phone, other.Phone);
        }
        
        #endregion
    }
}

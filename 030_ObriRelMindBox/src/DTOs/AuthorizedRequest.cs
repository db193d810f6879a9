/*
 * Base request body that pairs a point-of-contact value from application settings with an
 * OrderInfo built from a front-end order. Each constructor passes its arguments unchanged into the
 * matching OrderInfo constructor.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ObriRel.MindBox.Properties;
using Newtonsoft.Json;


namespace ObriRel.MindBox.DTOs
{
    public class AuthorizedRequest
    {
        [JsonProperty("pointOfContact")]
        public string PointOfContact { get; set; }

        [JsonProperty("order")]
        public OrderInfo Order { get; set; }

        /// <summary>
        /// Read from Settings.Default each time an instance is created, before either constructor
        /// body runs, so both constructors can copy it into PointOfContact.
        /// </summary>
        readonly string pointOfContact = Settings.Default.PointOfContactExternalId;

        public AuthorizedRequest(IOrder order, string identifier, BalanceType balanceType, decimal amountBonus, decimal totalPrice, bool isCreateOrder, string coupon)
        {
            PointOfContact = pointOfContact;
            Order = new OrderInfo(order, identifier, balanceType, amountBonus, totalPrice, isCreateOrder, coupon);
        }

        public AuthorizedRequest(IOrder order, decimal totalPrice, bool isCreateOrder, string coupon)
        {
            PointOfContact = pointOfContact;
            Order = new OrderInfo(order, totalPrice, isCreateOrder, coupon);
        }
    }
}

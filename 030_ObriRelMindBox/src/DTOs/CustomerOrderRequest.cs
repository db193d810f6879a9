/*
 * Order request that adds a customer object to AuthorizedRequest. The phone constructor fills both
 * the order and the customer from the same mobile number, while the other constructor leaves
 * Customer null.
 */
using Newtonsoft.Json;

using Resto.Front.Api.Data.Orders;

namespace ObriRel.MindBox.DTOs
{
    public class CustomerOrderRequest : AuthorizedRequest
    {
        [JsonProperty("customer")]
        public CustomerInfo Customer { get; set; }

        public CustomerOrderRequest(IOrder order, string mobilePhone, BalanceType balanceType, decimal amountBonus = 0, decimal totalPrice = 0, bool isCreateOrder = false, string coupon = "")
        : base(order, mobilePhone, balanceType, amountBonus, totalPrice, isCreateOrder, coupon)
        {
            // The number is passed as QrContainsType.Phone, so the customer is identified by
            // phone.
            Customer = new CustomerInfo(mobilePhone, QrContainsType.Phone);
        }

        public CustomerOrderRequest(IOrder order, decimal totalPrice = 0, bool isCreateOrder = false, string coupon = "")
            : base(order, totalPrice, isCreateOrder, coupon)
        { }
    }
}

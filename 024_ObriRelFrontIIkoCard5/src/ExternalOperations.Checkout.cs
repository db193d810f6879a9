/*
 * Undoes a guest's loyalty session on an order. If the order has no payment of the plugin's bonus
 * payment type, it returns OK and changes nothing. Otherwise it deletes that payment, detaches
 * every customer and removes the replacement phone that registration may have stored.
 */
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            var order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
            // SingleOrDefault throws if two payments of the bonus type exist, so the checkout
            // relies on there being at most one.
            var iPaymentItem = order.Payments.SingleOrDefault(p => p.Type.Id == IIkoCard5Plugin.PayPaymentType.Id);
            if (iPaymentItem == null)
            {
                return new LoyaltyCheckOutResponse { Status = "OK" };
            }

            PluginContext.Operations.DeleteExternalPaymentItem(iPaymentItem, order, _credentials);

            order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
            if (order.CustomerIds.Any())
            {
                foreach (var customerId in order.CustomerIds)
                {
                    PluginContext.Operations.RemoveOrderClient(order, PluginContext.Operations.GetClientById(customerId), _credentials);
                    // Each removal changes the order, so the order is reloaded before the next
                    // call. The loop still walks the customer id list of the order read before it.
                    order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
                }
            }

            order = PluginContext.Operations.GetOrderById(loyaltyCheckOutRequest.OrderId);
            // Removes the suffixed phone that UpdatePhoneIfDuplicate stored under the NewPhone
            // key.
            PluginContext.Operations.DeleteOrderExternalData(NewPhone, order, _credentials);

            return new LoyaltyCheckOutResponse { Status = "OK" };
        }
    }
}

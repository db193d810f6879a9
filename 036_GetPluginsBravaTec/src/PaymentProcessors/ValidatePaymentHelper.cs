/*
 * Guards payment collection against adding the same payment type to an order twice.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;

namespace Get.Plugins.BravaTec.PaymentProcessors
{
    public static class ValidatePaymentHelper
    {
        public static void ThrowExceptionIfPaymentItemIsNotUnique(IOrder order, Guid paymentTypeId)
        {
            // Used only for the error text; an unknown id leaves the name blank.
            var paymentType = PluginContext.Operations.GetPaymentTypes().FirstOrDefault(p => p.Id.Equals(paymentTypeId));

            // Checks existing payments only, not donations.
            if (order.Payments.Any(p => p.Type.Id.Equals(paymentTypeId)))
            {
                throw new PaymentActionFailedException(
                    $"{paymentType?.Name} payment type has been already added to the order. You cannot add this payment type twice.");
            }
        }
    }
}

using System;
using System.Linq;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using RemoteServices;
using Xunit;

namespace Plugins.Tests
{
    /// <summary>
    /// The harness of an SBP plugin's tests (the test class derives from it): the kiosk shows the QR of an order's unpaid
    /// sum (holdAuth) and books its payment (holdPayment). Linked only into the SBP tests: with it, Mono crashed
    /// in the loyalty tests when System.Reactive subscribed in their second plugin domain.
    /// </summary>
    public class SbpTestSession : PluginTestSession
    {
        private readonly string _key;
        private readonly Guid _paymentType;

        /// <param name="key">the payment system key of the plugin's SBP payment type</param>
        public SbpTestSession(string operationsService, RemoteService bank, string key, Guid paymentType, bool tls = false)
            : base(operationsService, bank, tls) => (_key, _paymentType) = (key, paymentType);

        public SbpHoldAuthResponse HoldAuth(Guid order) => Call<SbpHoldAuthRequest, SbpHoldAuthResponse>("holdAuth", new SbpHoldAuthRequest("", "", _key, order));
        public SbpHoldPaymentResponse HoldPayment(Guid order) => Call<SbpHoldPaymentRequest, SbpHoldPaymentResponse>("holdPayment", new SbpHoldPaymentRequest("", order, 0, "", Guid.Empty, _key));
        public decimal SbpPaid(Guid order) => State.TryGetOrder(order).PaymentList.Where(p => p.TypeInfo.Id == _paymentType).Sum(p => p.Sum);

        /// <summary>Burger + Cola = 470.50: QR shown, paid in the bank's app (<paramref name="pay"/>), booked on the order.</summary>
        public Guid PaidOrder(Func<Guid, bool> pay)
        {
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(pay(order));
            Assert.Equal(47050, HoldPayment(order).ApprovedSum);
            return order;
        }
    }
}

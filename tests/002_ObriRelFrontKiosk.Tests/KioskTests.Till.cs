/*
 * Checks what the till does with kiosk orders: deleting and refunding, the payment screen's plugin
 * button, the cashier menu, the cafe session and the order close mode. PaidOrder creates a Water
 * order that is paid on the kiosk but not finalized. Cashier answers the plugin menu's dialogs in
 * order, and Is polls an order's status. Where the plugin's own state must change, a test passes
 * values through AppDomain data and runs a static method in the plugin's domain, and it restores
 * any mode it sets in finally.
 */
using System;
using System.Linq;
using System.Threading;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Interfaces;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>Part 2: what the till does with kiosk orders (deleting, cashier menu, payment screen, cafe session, close modes).</summary>
    public sealed partial class KioskTests
    {
        /// <summary>
        /// The first user in the host's data acts as the user for deletes and cafe sessions.
        /// </summary>
        private Guid User => _f.State.Data.Users[0].Id;

        /// <summary>A kiosk order of one Water (80), paid on the kiosk (addPayment); not finalized.</summary>
        private (string session, IOrder order) PaidOrder()
        {
            var session = Guid.NewGuid().ToString();
            var basket = Submit(session, Dish(204, 1));
            // 8000 minor units pays Water's 80.00 in full.
            _f.Kiosk.Result("addPayment", new { key = "card", amount = 8000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111" } }, session);
            return (session, OrderOf(basket));
        }

        private void End(string session) => End(_f.Kiosk, session);

        /// <summary>
        /// Returns false instead of throwing when the status is not reached within 20 seconds, so
        /// callers wrap it in Assert.True.
        /// </summary>
        private bool Is(Guid orderId, OrderStatus status) => SpinWait.SpinUntil(() => _f.State.TryGetOrder(orderId).Status == status, 20000);

        [Fact]
        public void DeletedPaidOrder_SendsTheRefundCode_RepeatRefundSendsItAgain_AndAFailedKioskRefundIsShown()
        {
            var (session, order) = PaidOrder();
            // Deleting the paid order makes the plugin send ReturnPayment to the kiosk of that
            // session, carrying a four-digit code.
            _f.State.DeleteOrder(User, order.Id);
            var refund = _f.Kiosk.Notification("ReturnPayment");
            Assert.Equal(session, (string)refund["userSession"]);
            Assert.Matches("^[0-9]{4}$", (string)refund["code"]);

            Cashier("3", "0"); // repeat refund, the (only) deleted kiosk order
            // The repeat sends the same code, not a new one.
            Assert.Equal((string)refund["code"], (string)_f.Kiosk.Notification("ReturnPayment")["code"]);

            // The kiosk reports the refund as failed (false) with a reason, and the till shows
            // that reason among its messages.
            _f.Kiosk.Result("PaymentReturned", session, "card declined", false);
            Assert.True(SpinWait.SpinUntil(() => _f.State.Messages.ToArray().Any(m => m.Contains("card declined")), 5000));
            End(session);
        }

        [Fact]
        public void PaymentScreen_ReAddPayment_PutsBackTheKioskPaymentTheCashierRemoved()
        {
            var (session, order) = PaidOrder();
            _f.State.ShowPaymentScreen(order.Id);
            // The plugin's button on the payment screen. Single throws if the plugin adds no
            // button there or more than one.
            var button = _f.State.GetButtons().Single(b => b.Place == ButtonPlace.PaymentScreen && b.Plugin == _f.Plugin.Name);
            _f.State.DeletePayment(User, order.Id, order.Payments.Single().Id);
            // The button becomes enabled only once the host has removed the kiosk payment, so it
            // is polled.
            Assert.True(SpinWait.SpinUntil(() => _f.State.GetButtons().Single(b => b.Id == button.Id).IsEnabled, 20000));
            _f.State.PressButton(button.Id);
            Assert.Equal(80m, ((IOrder)_f.State.TryGetOrder(order.Id)).Payments.Single().Sum);
            // With the 80.00 payment back, the button is disabled again.
            Assert.False(_f.State.GetButtons().Single(b => b.Id == button.Id).IsEnabled);
            _f.State.LeavePaymentScreen();
            _f.Kiosk.Result("finalize", "", session, true);
            Assert.True(Is(order.Id, OrderStatus.Closed));
        }

        [Fact]
        public void CashierMenu_PaymentErrorOrders_AndHungOrders_ArePaid()
        {
            var (first, failed) = PaidOrder();
            End(first);
            _f.Plugin.Domain.SetData("order", failed.Id);
            // Puts the order in the plugin's payment-error cache so that cashier menu item 4 can
            // pick it.
            _f.Plugin.Domain.DoCallBack(MarkPaymentError);
            Cashier("4", "0");
            Assert.True(Is(failed.Id, OrderStatus.Closed));

            var (second, hung) = PaidOrder();
            End(second);
            // Item 8 pays the hung order without any further choice.
            Cashier("8");
            Assert.True(Is(hung.Id, OrderStatus.Closed));
        }

        /// <summary>
        /// Runs in the plugin domain. The order id comes through domain data because the callback
        /// takes no arguments.
        /// </summary>
        private static void MarkPaymentError()
            => DependencyInjectionContainer.ResolveService<IPaymentErrorOrderCache>().AddOrUpdate((Guid)AppDomain.CurrentDomain.GetData("order"));

        [Fact]
        public void CafeSessionClosing_DeletesTheKiosksUnfinishedOrder_AndTellsTheKiosk()
        {
            // Starts from a freshly opened session so that closing it below catches this kiosk's
            // order.
            if (_f.State.CafeSessionOpen) _f.State.CloseCafeSession(User);
            _f.State.OpenCafeSession(User);
            using (var kiosk = _f.Connect()) // a second kiosk: its session ends with the cafe session
            {
                _f.Plugin.Domain.DoCallBack(AuthorizeLastConnection);
                var order = OrderOf(kiosk.Result("SubmitBasket", Basket(Dish(203, 1)), new { inside = true }, "r1", Guid.NewGuid().ToString(), false));
                _f.State.CloseCafeSession(User);
                // Reads notifications until the closing one arrives, skipping any opening
                // notification left by the OpenCafeSession above.
                while ((string)kiosk.Notification("CafeSessionChanged")["state"] != "closing") { } // "opening" may come first
                // Uses >= so that any status ordered after Deleted in the enum also passes.
                Assert.True(SpinWait.SpinUntil(() => _f.State.TryGetOrder(order.Id).Status >= OrderStatus.Deleted, 20000));
            }
            // Reopened so that later tests run with an open cafe session.
            _f.State.OpenCafeSession(User);
        }

        [Fact]
        public void CloseOrderModeNone_FinalizeLeavesThePaidOrderOpen_OnItsTable()
        {
            // The mode is a static of the plugin, so it must be set in the plugin's domain. The
            // finally block puts back All.
            _f.Plugin.Domain.DoCallBack(() => SetCloseMode(CloseOrderMode.None));
            try
            {
                var (session, order) = PaidOrder();
                Assert.Equal(Id(522), order.Tables.Single().Id.ToString());
                _f.Kiosk.Result("finalize", "L1", session, true);
                // The test checks that nothing changes, so there is nothing to poll. The fixed
                // wait gives the plugin time in which it would otherwise close the order.
                Thread.Sleep(3000);
                Assert.Equal(OrderStatus.New, _f.State.TryGetOrder(order.Id).Status);
                Assert.True(_f.State.TryGetOrder(order.Id).Items.All(i => i.PrintTime.HasValue)); // printed for the kitchen all the same
            }
            finally { _f.Plugin.Domain.DoCallBack(() => SetCloseMode(CloseOrderMode.All)); }
        }

        /// <summary>
        /// Sets the static property through reflection, with a null target because no instance is
        /// involved.
        /// </summary>
        private static void SetCloseMode(CloseOrderMode mode) => typeof(FenvoDexPlugin).GetProperty(nameof(FenvoDexPlugin.CloseOrderMode)).SetValue(null, mode);
    }
}

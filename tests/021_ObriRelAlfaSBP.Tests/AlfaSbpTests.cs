/*
 * Drives the Alfa SBP plugin through its kiosk external operations (hold, order change, cancel)
 * and through till events (pay, storno, delete), against a bank service served over TLS
 * in-process. The tests check both the QR records the bank service holds in Qrs and the plugin's
 * payments and order external data. The bank takes sums in kopecks, so 47050 is 470.50 for one
 * Burger and one Cola, and 12050 is one Cola. One test opens the settings editor window and types
 * into it as a cashier would.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using ObriRel.AlfaSBP.Configuration;
using Plugins.Tests;
using RemoteServices;
using Xunit;

namespace ObriRel.AlfaSBP.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); the bank is the replacement over TLS, in-process.
    /// </summary>
    public sealed class AlfaSbpTests : SbpTestSession
    {
        private static readonly Guid AlfaType = Guid.Parse("5e2d0000-0000-4000-8000-000000000621");
        private const string Key = "Alfa BRIRARIA";

        private readonly AlfaSbpService _bank;

        public AlfaSbpTests() : this(new AlfaSbpService()) { }
        /// <summary>
        /// The bank is created once and handed to both the base constructor and the field, which a
        /// field initializer could not do.
        /// </summary>
        private AlfaSbpTests(AlfaSbpService bank) : base("SBP", bank, Key, AlfaType, tls: true) => _bank = bank;

        /// <summary>The plugin's settings file (the run's, pointed at this bank and the stand-in certificates).</summary>
        private void Start(string keyAlias = AlfaSbpService.KeyAlias)
        {
            // Points the shipped config at this bank and its certificate directory. It can also
            // swap in a different key alias.
            WriteConfig("ObriRel.AlfaSBP", "AlfaSBPPlugin.Config.json", File.ReadAllText(Path.Combine(Bin, "AlfaSBPPlugin.Config.json"))
                .Replace("https://127.0.0.1:7621/", BaseUrl).Replace("stubs/RemoteServices/certs/", TlsRemoteServiceHost.CertificatesDirectory + "/").Replace(AlfaSbpService.KeyAlias, keyAlias));
            StartPlugin("ObriRel.AlfaSBP");
        }

        /// <summary>
        /// Takes the most recently registered QR for that sum, since one order can register more
        /// than one.
        /// </summary>
        private AlfaSbpService.Qr Qr(long amount) => _bank.Qrs.Values.Last(q => q.Amount == amount);
        /// <summary>
        /// Pays the 47050 QR through the bank while the order is being paid.
        /// </summary>
        private Guid PaidOrder() => PaidOrder(order => _bank.Pay(Qr(47050).QrcId));

        [Fact]
        public void HoldAuth_RegistersAQrForTheUnpaidSumAndShowsItsImage()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = HoldAuth(order);
            var qr = Qr(47050);
            Assert.Equal("NTST", qr.Status);
            Assert.Equal(47050, response.MaxSum);
            Assert.Equal(AlfaType, response.PaymentTypeId);
            // The image data returned to the kiosk is the Base64 encoding of the QR payload's
            // UTF-8 bytes. The order's external data keeps the QR id.
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(qr.Payload)), response.AdditionalInfo.Data);
            Assert.Contains(qr.QrcId, State.TryGetOrder(order).TryGetExternalData("AlfaSBPPluginKey"));
        }

        [Fact]
        public void HoldPayment_BooksThePaidSum_ARejectedQrIsDeclined()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(_bank.Pay(Qr(47050).QrcId));
            var paid = HoldPayment(order);
            Assert.Equal(47050, paid.ApprovedSum);
            Assert.Equal(Qr(47050).TrxId, paid.AdditionalInfo.TransactionId);
            Assert.Equal(470.50m, SbpPaid(order));

            var other = NewOrder(Cola);
            HoldAuth(other);
            Assert.True(_bank.Reject(Qr(12050).QrcId));
            // A QR the bank has rejected makes the hold fail, and nothing is recorded as paid.
            Assert.Contains("Payment declined", Assert.Throws<ExternalOperationException>(() => HoldPayment(other)).Message);
            Assert.Equal(0m, SbpPaid(other));
        }

        [Fact]
        public void OrderChanged_MovesThePaymentAndItsDataToTheNewOrder()
        {
            Start();
            var order = PaidOrder();
            var newOrder = NewOrder(Burger, Cola);
            // The payment and its external data move from the old order to the new one, and the
            // approved sum stays 47050.
            Assert.Equal(47050, Call<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key)).ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
            Assert.NotNull(State.TryGetOrder(newOrder).TryGetExternalData("AlfaSBPPluginKey"));
            Assert.Null(State.TryGetOrder(order).TryGetExternalData("AlfaSBPPluginKey"));
        }

        [Fact]
        public void CancelPayment_ReversesAPaidQrOnce_AnUnpaidQrHasNothingToReverse()
        {
            Start();
            var order = PaidOrder();
            var cancel = Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, ""));
            Assert.Equal("OK", cancel.Status);
            Assert.Equal(Qr(47050).ReversalTrxId, cancel.TransactionId);
            // The request count is taken here so the second cancel can be shown to leave it
            // unchanged.
            var calls = _bank.Received.Count;
            Assert.Equal("OK", Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, "")).Status);
            Assert.Equal(calls, _bank.Received.Count); // already reversed: the bank is not asked again

            var unpaid = NewOrder(Cola);
            HoldAuth(unpaid);
            // Cancelling an unpaid QR answers OK but records no reversal.
            Assert.Equal("OK", Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(unpaid, "")).Status);
            Assert.Null(Qr(12050).ReversalTrxId);
        }

        [Fact]
        public void Till_PaysWithTheQrPaymentAndStornoReversesIt_ACashierPaymentOrOneWithoutQrFails()
        {
            Start();
            var order = PaidOrder();
            State.PayOrder(User, order, false);
            // Paying on the till with the QR payment and then reversing the order (storno)
            // reverses the QR at the bank.
            State.StornoOrder(User, order);
            Assert.NotNull(Qr(47050).ReversalTrxId);

            var plain = NewOrder(Cola);
            // A cashier-entered Alfa payment is refused. An external one is accepted, but paying
            // the order then fails because the order has no QR data.
            Assert.Contains("only silent payment", Assert.ThrowsAny<Exception>(() => State.AddPayment(User, plain, AlfaType, 120.50m)).Message);
            State.AddPayment(User, plain, AlfaType, 120.50m, external: true);
            Assert.Contains("Cannot find SBP external data", Assert.ThrowsAny<Exception>(() => State.PayOrder(User, plain, false)).Message);
        }

        [Fact]
        public void DeletingAPaidOrder_ReversesItsQr()
        {
            Start();
            var order = PaidOrder();
            State.DeleteOrder(User, order);
            Assert.NotNull(Qr(47050).ReversalTrxId);
        }

        [Fact]
        public void SettingsEditor_RefusesTextInANumberFieldWithAMessageAndStaysOpen()
        {
            // The editor as the plugins-menu button opens it (ButtonService.ShowPluginSettings), typed into as a cashier does.
            var config = new ConfigService();
            config.FullLog.SelectionOptions = PluginSettingsHelper.DefaultBooleanChooser;
            // The editor runs on its own task so the test thread can drive it. The local Wait
            // polls up to 200 times, 50 ms apart, and returns null on timeout.
            var editor = Task.Run(() => config.ConfigManager.OpenEditorView(config.BaseParameters, 850, 900));
            T Wait<T>(Func<T> found) where T : class { for (var i = 0; i < 200; i++, Thread.Sleep(50)) if (found() is T t) return t; return null; }
            var window = Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated));
            void Ok(string expiry) => window.BeginInvoke((Action)(() =>
            {
                var table = window.Controls.OfType<TableLayoutPanel>().Single();
                // The input field is the control placed right after the expiry label in the table
                // layout.
                table.Controls[table.Controls.IndexOf(table.Controls.OfType<Label>().Single(l => l.Text == PluginConfigHelper.QrExpiryTimeName)) + 1].Text = expiry;
                ((Button)window.AcceptButton).PerformClick();
            }));

            Ok("three");
            // Text in the number field keeps the editor open and opens a message box with the
            // editor's title. The value stays at its default.
            Assert.False(editor.Wait(1000), "the editor closed");
            var message = Wait(() => (Form)window.Invoke((Func<Form>)(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != window))));
            Assert.Equal(window.Text, message?.Text);
            message.Invoke((Action)message.Close);
            Assert.Equal(PluginConfigHelper.DefaultQrExpiryTime, config.QrExpiryTime.Value);

            Ok("5");
            // A valid number closes the editor and stores 5.
            Assert.True(editor.Wait(10000));
            Assert.Equal(5, config.QrExpiryTime.Value);
        }

        [Fact]
        public void UnknownKeyAlias_TheBankRefusesAndNoQrIsShown()
        {
            // With an unknown key alias the bank refuses the request, the hold fails with a QR
            // error, and no QR is recorded.
            Start(keyAlias: "wrong-alias");
            Assert.Contains("Error getting QR code", Assert.Throws<ExternalOperationException>(() => HoldAuth(NewOrder(Cola))).Message);
            Assert.Empty(_bank.Qrs);
        }
    }
}

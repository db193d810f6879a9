/*
 * Drives the IIkoCard5 front plugin end to end. Each test builds a fresh HostState from
 * HostData.json, starts a loyalty cloud service over HTTP, rewrites the plugin's config to point
 * at it, loads the plugin into a PluginHost, attaches the kiosk side and creates an order of two
 * burgers. The tests then call the plugin's kiosk operations through BrirariaSender and check the
 * answers. They read the cloud's side through the static IikoLoyaltyStore and the front's side
 * through HostState. Because that store is static and shared, the constructor resets it, and
 * Dispose stops the plugin before the service and then removes the temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Newtonsoft.Json;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.Front.IIkoCard5.Tests
{
    /// <summary>
    /// The plugin as FrontHost starts it, against the loyalty replacement; the test plays the kiosk plugin,
    /// calling the plugin's external operations through the host (010's BrirariaSender).
    /// </summary>
    public sealed class IIkoCard5Tests : IDisposable
    {
        /// <summary>
        /// Service is the name every call addresses through BrirariaSender. Ivan is the phone of
        /// the guest the cloud store already knows, whose wallet the tests expect to hold 500.
        /// </summary>
        private const string Service = "IikoCard5", Ivan = "+79990000001";
        /// <summary>
        /// Burger is the product the order is built from (two of them make the 700 the tests reckon
        /// with); Cookie is the product the GIFT1 coupon adds.
        /// </summary>
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cookie = Guid.Parse("5e2d0000-0000-4000-8000-000000000205");
        /// <summary>
        /// IikoCard is the payment type holdAuth reports and Hold payments carry. Card is the type
        /// the kiosk names at initialization and the one the rest of an order is paid with.
        /// </summary>
        private static readonly Guid IikoCard = Guid.Parse("5e2d0000-0000-4000-8000-000000000605");
        private static readonly Guid Card = Guid.Parse("5e2d0000-0000-4000-8000-000000000602");

        /// <summary>
        /// Starts listening as soon as the test object is built, before the constructor body runs;
        /// its BaseUrl feeds both the LoyaltyLink listener and the rewritten plugin config.
        /// </summary>
        private readonly RemoteServiceHost _loyalty = new RemoteServiceHost(new IikoCloudService());
        /// <summary>
        /// One directory per test instance, so no two tests share plugin config or kiosk data;
        /// Start creates it and Dispose deletes it with everything inside.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ic5-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state;
        private readonly PluginHost _host;
        private readonly Guid _user;
        private readonly Guid _orderId = Guid.NewGuid();

        public IIkoCard5Tests()
        {
            // The store is static, so without this reset the guests, holds and sent SMS of an
            // earlier test would carry over; Sms.Single in the SMS test would then see more than
            // one message.
            IikoLoyaltyStore.Reset();
            _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
            // Host output is discarded so the test run is not flooded with the host's log.
            _state.Output = TextWriter.Null;
            _state.AddListener(new LoyaltyLink(_loyalty.BaseUrl));
            // Every command, payment and button press in these tests is made as the first user of
            // the host data.
            _user = _state.Data.Users[0].Id;
            // Only creates the host; nothing is loaded until Start, so each test can pick its
            // settings first.
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            // The plugin is stopped before the service it talks to, and both before the directory
            // it uses is deleted.
            _host.Dispose();
            _loyalty.Dispose();
            Directory.Delete(_dir, true);
        }

        private static IikoLoyaltyStore.Guest Guest(string phone) => IikoLoyaltyStore.ByPhone(phone);

        /// <summary>Starts the plugin (settings changed by name) and attaches the kiosk side; makes the kiosk's order of two burgers.</summary>
        private void Start(params (string name, string value)[] settings)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.Front.IIkoCard5.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // Every occurrence of the config's loopback address is pointed at the running service,
            // with the trailing slash of BaseUrl trimmed so the replacement ends the same way as
            // the text it replaces.
            var text = File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:9024", _loyalty.BaseUrl.TrimEnd('/'));
            foreach (var (name, value) in settings)
                text = System.Text.RegularExpressions.Regex.Replace(text, $"(name=\"{name}\" serializeAs=\"String\"><value>)[^<]*", "${1}" + value);
            File.WriteAllText(config, text);
            // The plugin is loaded with the rewritten copy in the test directory, never the config
            // shipped beside the dll.
            _host.Load(plugin, config);
            // The kiosk side gets its own data and config folders under the test directory, so its
            // files go when Dispose deletes it.
            new PluginDomain().Attach(_state, "kiosk", Path.Combine(_dir, "data", "kiosk"), Path.Combine(_dir, "config", "kiosk"));
            // The order is created in a batch of its own and waited for before the next batch
            // refers to it by _orderId.
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = _orderId });
            Submit(new EditCommand { Kind = "SetOrderType", OrderId = _orderId, RefId = _state.Data.OrderTypes[0].Id },
                new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 2 });
        }

        private void Submit(params EditCommand[] commands)
        {
            _state.Submit(_user, commands.ToList());
            // Waits for the host to finish handling the batch, up to 30 s; a timeout fails the
            // test here rather than letting later assertions read a half-applied order.
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private static TResp Call<TReq, TResp>(string operation, TReq request)
        {
            // A new sender is made and disposed for each call, so no connection state carries from
            // one operation to the next.
            using (var sender = new BrirariaSender())
                return sender.CallExternalOperation<TReq, TResp>(Service, request, operation);
        }

        /// <summary>
        /// Returns the error code of the expected ExternalOperationException, or 0 when it carries
        /// none, so an assertion on a code such as 2201 also fails when the code is missing.
        /// </summary>
        private static short Fails(Action call) => Assert.Throws<ExternalOperationException>(call).Code ?? 0;

        private LoyaltyIdentifyGuestResponse Identify(string identifier = Ivan, IdentifierType type = IdentifierType.PHONE)
            => Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(identifier, type, _orderId));

        /// <summary>
        /// Looked up again on every use, so each assertion sees the order as it is after the latest
        /// change.
        /// </summary>
        private Order Order => _state.TryGetOrder(_orderId);

        /// <summary>
        /// The plugin keeps pending verification codes in the order's VERIFY_EXT_DATA as a JSON
        /// object keyed by identifier; this returns the Code field for one identifier. It throws if
        /// nothing is stored for that identifier yet.
        /// </summary>
        private string Code(string identifier = Ivan)
            => JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(Order.TryGetExternalData("VERIFY_EXT_DATA"))[identifier]["Code"].ToString();

        /// <summary>
        /// The sum is in kopecks, so Hold(10000, …) asks for 100 of the order's 700; each call uses
        /// a new Guid.
        /// </summary>
        private LoyaltyHoldPaymentResponse Hold(int kopecks, string customerId)
            => Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest(customerId, _orderId, kopecks, null, Guid.NewGuid(), "iikoCard"));

        private void Init(Version kiosk = null)
            => Call<InitializeExternalPluginRequest, InitializeExternalPluginResponse>("initializeExternalPlugin",
                new InitializeExternalPluginRequest(new Version(1, 0, 0, 0), kiosk ?? new Version(1, 2, 0, 0), "Kiosk", Card));

        [Fact]
        public void Identify_FindsTheGuestInTheCloud_MakesTheFrontClientAndAttachesIt()
        {
            Start();
            var guest = Identify();
            Assert.Equal(Ivan, guest.CustomerPhone);
            // The wallet balance comes from the cloud guest: 500 before anything is held.
            Assert.Equal(500, guest.WalletToReturn.Balance);
            var client = _state.GetClients().Single();
            // The front client the plugin created is linked to the cloud guest by its IikoBizId,
            // and it is the one attached to the order.
            Assert.Equal(Guest(Ivan).Id, client.IikoBizId);
            Assert.Equal(client.Id, Order.ClientList.Single().Id);
            // A phone the cloud does not know is refused with code 2201 rather than creating a
            // client.
            Assert.Equal(2201, Fails(() => Identify("+70000000000")));
        }

        [Fact]
        public void Check_ByCardAsksForVerification_UnknownGuestIsRefused()
        {
            Start();
            // Identification by card needs a verification step; the same unknown phone as above is
            // refused with 2201 at the check stage already.
            Assert.True(Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.CARD, "1001", _orderId)).AuthRequiresVerification);
            Assert.Equal(2201, Fails(() => Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, "+70000000000", _orderId))));
        }

        [Fact]
        public void Register_MakesTheGuestInTheCloudAndTheFront()
        {
            Start();
            Call<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse>("loyaltyRegister", new LoyaltyRegisterGuestRequest("+79995550011", "Olga", IdentifierType.PHONE, _orderId));
            Assert.Equal("Olga", Guest("+79995550011").Name);
            Assert.Equal(Guest("+79995550011").Id, _state.GetClients().Single(c => c.Name == "Olga").IikoBizId);
        }

        [Fact]
        public void SmsCode_IsSentAndVerified_AWrongCodeIsRefused()
        {
            Start();
            Call<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>("loyaltyRequestCode", new LoyaltyRequestCodeRequest(_orderId, "iikoCard", IdentifierType.PHONE, Ivan, TargetAction.Auth));
            var (phone, text) = IikoLoyaltyStore.Sms.Single();
            Assert.Equal(Ivan, phone);
            Assert.Equal("Ваш код: " + Code(), text);
            // The code sent by SMS is the one stored on the order; "0000" is refused with 2302
            // before the right code is accepted.
            Assert.Equal(2302, Fails(() => Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, Ivan, "0000"))));
            Assert.Equal("OK", Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, Ivan, Code())).Status);
            // Verification is remembered for the guest, so a later identify on the same order
            // reports it.
            Assert.True(Identify().Verified);
        }

        [Fact]
        public void ExtraPinCheckDisabled_TheSmsCodeStillVerifies()
        {
            Start(("ExtraPinCodeCheckDisabled", "True"));
            Call<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>("loyaltyRequestCode", new LoyaltyRequestCodeRequest(_orderId, "iikoCard", IdentifierType.PHONE, Ivan, TargetAction.Auth));
            Assert.Equal("OK", Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, Ivan, Code())).Status);
        }

        [Fact]
        public void PinMode_TheGuestsPinFromTheCloudVerifies_TestModeSendsNothing()
        {
            // With Pin for auth, the plugin accepts the guest's PIN held in the cloud ("4321")
            // instead of sending a code. With Test for registration it answers CodeType Test and
            // keeps the code only in the order's data, so no SMS is recorded at all.
            Start(("AuthVerifyType", "Pin"), ("RegisterVerifyType", "Test"));
            Call<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>("loyaltyRequestCode", new LoyaltyRequestCodeRequest(_orderId, "iikoCard", IdentifierType.PHONE, Ivan, TargetAction.Auth));
            Assert.Equal("OK", Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, Ivan, "4321")).Status);
            Assert.Equal(VerificationType.Test, Call<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>("loyaltyRequestCode", new LoyaltyRequestCodeRequest(_orderId, "iikoCard", IdentifierType.PHONE, "+79995550011", TargetAction.Register)).CodeType);
            Assert.Equal("OK", Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, "+79995550011", Code("+79995550011"))).Status);
            Assert.Empty(IikoLoyaltyStore.Sms);
        }

        [Fact]
        public void Coupon_AddsTheGiftProduct_AnUnknownCouponIsRefused()
        {
            Start();
            var response = Call<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse>("addCoupon", new LoyaltyAddCouponRequest(_orderId, "GIFT1"));
            // The coupon adds one item that is not a burger, and it is the Cookie; the coupon text
            // is also kept on the order.
            Assert.Equal(Cookie, Order.ItemList.Single(i => i.ProductInfo.Id != Burger).ProductInfo.Id);
            Assert.Equal("GIFT1", Order.IikoCard5Coupon);
            Assert.NotEmpty(response.Gifts);
            // An unknown coupon is refused with some exception, without a particular error code
            // being checked.
            Assert.ThrowsAny<Exception>(() => Call<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse>("addCoupon", new LoyaltyAddCouponRequest(_orderId, "NOPE")));
        }

        [Fact]
        public void HoldAuth_OffersTheWalletUpToTheCapOfTheOrder()
        {
            Start();
            Init();
            var guest = Identify();
            // The CustomerId from identification is what the hold is authorized for.
            var auth = Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(guest.CustomerId, null, "iikoCard", _orderId));
            Assert.Equal(35000, auth.MaxSum); // 50 % of 700, the wallet holds 500
            Assert.Equal(IikoCard, auth.PaymentTypeId);
        }

        [Fact]
        public void HoldPayment_HoldsTheMoneyAndPays_TheClosedOrderTakesIt()
        {
            Start();
            var guest = Identify();
            Hold(10000, guest.CustomerId);
            // A hold of 10000 kopecks reserves 100: 500 − 100 leaves 400 available while the
            // balance itself is untouched until the order closes.
            Assert.Equal(400m, Guest(Ivan).Available);
            Assert.Equal(100m, Order.PaymentList.Single(p => p.TypeInfo.Id == IikoCard).Sum);

            // The rest of the 700 order is paid by Card (700 − 100 = 600) so the order can be
            // closed.
            _state.AddPayment(_user, _orderId, Card, 600);
            _state.PayOrder(_user, _orderId, false);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal(460m, Guest(Ivan).Balance); // 500 − 100 paid + 10 % of the 600 paid by card
            // Closing the order turns the hold into a real charge, so no hold is left on the
            // guest.
            Assert.Empty(Guest(Ivan).Holds);
        }

        [Fact]
        public void OrderChanged_CopiesThePayment_CancelPayment_ReleasesTheHoldAndRemovesIt()
        {
            Start();
            var guest = Identify();
            var hold = Hold(10000, guest.CustomerId);
            var newOrder = Guid.NewGuid();
            // The target order has to exist in the host before orderChanged can move the payment
            // to it.
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = newOrder });
            Call<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse>("orderChanged", new LoyaltyOrderChangedRequest(_orderId, newOrder, Guid.NewGuid(), "iikoCard"));
            Assert.Equal(100m, _state.TryGetOrder(newOrder).PaymentList.Single().Sum);

            // The hold response's AdditionalInfo is passed back serialized as JSON; the plugin
            // finds the hold from it and answers with the same TransactionId.
            var cancel = Call<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>("cancelPayment", new LoyaltyCancelPaymentRequest(_orderId, JsonConvert.SerializeObject(hold.AdditionalInfo)));
            Assert.Equal(hold.AdditionalInfo.TransactionId, cancel.TransactionId);
            Assert.Empty(Guest(Ivan).Holds);
            Assert.Empty(Order.PaymentList);
        }

        [Fact]
        public void Logout_RemovesTheBonusPaymentAndTheGuest()
        {
            Start();
            Hold(10000, Identify().CustomerId);
            // Logout works on the order: the bonus payment made by the hold and the attached
            // client both go.
            Assert.Equal("OK", Call<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(_orderId)).Status);
            Assert.Empty(Order.PaymentList);
            Assert.Empty(Order.ClientList);
        }

        [Fact]
        public void Initialize_AnswersCompatible_AnOldKioskStopsThePlugin()
        {
            Start();
            Init();
            Assert.DoesNotContain(_state.Messages, m => m.Contains("asked to be shut down"));
            Init(new Version(0, 9, 0, 0));
            Assert.Contains(_state.Messages, m => m.Contains("asked to be shut down"));
        }

        [Fact]
        public void SyncSettingsButton_ReloadsTheCouponPrograms()
        {
            Start();
            // Counts requests the service has received for the coupon programs; the count is taken
            // before and after the button press.
            int Programs() => _loyalty.Service.Received.Count(r => r.Path == "/api/1/loyalty/iiko/program");
            var before = Programs();
            // The button is found by its caption, so the test fails at Single if the plugin
            // registers it under another caption or twice.
            _state.PressButton(_state.GetButtons().Single(b => b.Caption == "RalsaZaCard: SyncSettings").Id);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Contains(_state.Messages, m => m.Contains("Successfully"));
            Assert.Equal(before + 1, Programs()); // the programs are asked for again, not taken from the cache
        }

        [Fact]
        public void ExpiredHoldsAreCancelledByTheTimer()
        {
            // With a lifetime of 0 any hold is already expired when made, so the plugin's timer is
            // what removes it.
            Start(("HoldTransactionsLifetime", "0"));
            Hold(10000, Identify().CustomerId);
            Assert.NotEmpty(Guest(Ivan).Holds);
            // Polls once a second, giving the timer up to 90 s, and stops as soon as the guest has
            // no holds.
            for (var i = 0; i < 90 && Guest(Ivan).Holds.Any(); i++) Thread.Sleep(1000);
            Assert.Empty(Guest(Ivan).Holds);
        }
    }
}

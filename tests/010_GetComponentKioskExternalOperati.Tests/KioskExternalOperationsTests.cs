/*
 * Exercises the loyalty external-operations layer end to end inside an attached PluginDomain. A
 * processor is reached either through an ExternalOperationsClient or through an old-style
 * BrirariaRecipient registration, and BrirariaSender calls it by service and operation name.
 * Requests and replies travel as byte-array envelopes. A processor's ExternalOperationException
 * comes back as a failure envelope, which the sender turns back into the same exception. The last
 * test loads an assembly whose types cannot load and checks that a client still reaches the
 * processor.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Xunit;

namespace Get.Component.KioskExternalOperations.Tests
{
    // The loyalty plugin's processor, found by the library's scan of loaded assemblies.
    public class GuestProcessor : ILoyaltyExternalOperationsProcessor
    {
        /// <summary>
        /// Echoes the identifier as the phone and the order id as the customer id, so a test can
        /// tell that its own request reached this processor.
        /// </summary>
        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest r) =>
            new LoyaltyIdentifyGuestResponse { CustomerPhone = r.Identifier, CustomerId = r.OrderId.ToString() };

        /// <summary>
        /// The failure test checks that both the code and the message survive the round trip; with
        /// coupon "X1" the message reads "Coupon X1 not found".
        /// </summary>
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest r) =>
            throw new ExternalOperationException(2041, $"Coupon {r.Coupon} not found");

        /// <summary>
        /// The tests never call these operations, so they only throw.
        /// </summary>
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest r) => throw new NotImplementedException();
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest r) => throw new NotImplementedException();
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest r) => throw new NotImplementedException();
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest r) => throw new NotImplementedException();
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest r) => throw new NotImplementedException();
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest r) => throw new NotImplementedException();
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest r) => throw new NotImplementedException();
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest r) => throw new NotImplementedException();
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest r) => throw new NotImplementedException();
        public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest r) => throw new NotImplementedException();
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest r) => throw new NotImplementedException();
        public GetImageResponse GetImageOperation(GetImageRequest r) => throw new NotImplementedException();
        /// <summary>
        /// Returns a response on which the processor itself sets no Status.
        /// </summary>
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest r) => new SelectOffersResponse();
    }

    public class KioskExternalOperationsTests
    {
        /// <summary>
        /// Static, so every test in the run shares one id; Identify sends it and the assertions
        /// compare against it.
        /// </summary>
        private static readonly Guid OrderId = Guid.NewGuid();

        /// <summary>
        /// xUnit builds a new instance for each test. Each test therefore attaches a fresh
        /// PluginDomain over its own temp data and config folders, with host output discarded,
        /// before any client or sender is made.
        /// </summary>
        public KioskExternalOperationsTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            new PluginDomain().Attach(new HostState(new HostData()) { Output = TextWriter.Null }, "test", Path.Combine(dir, "data"), Path.Combine(dir, "config"));
        }

        /// <summary>
        /// The sender lives for this one call only and is disposed when it returns.
        /// </summary>
        private static LoyaltyIdentifyGuestResponse Identify(string service)
        {
            using (var sender = new BrirariaSender())
                return sender.CallExternalOperation<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>(
                    service, new LoyaltyIdentifyGuestRequest("+79990001122", IdentifierType.PHONE, OrderId), "loyaltyIdentify");
        }

        [Fact]
        public void OperationRegisteredByClientAnswersSender()
        {
            // The client stays registered only inside this using block, so Identify must run
            // within it.
            using (new ExternalOperationsClient("loyaltyPlugin", ExternalServicePluginType.Loyalty))
            {
                var response = Identify("loyaltyPlugin");
                Assert.Equal("+79990001122", response.CustomerPhone);
                Assert.Equal(OrderId.ToString(), response.CustomerId);
            }
        }

        [Fact]
        public void OldApiRegistrationsAnswerSender()
        {
            // "scanned" is given no processor, while "explicit" is given one wrapping a
            // GuestProcessor; both must answer the same identify call.
            using (BrirariaRecipient.RegisterBrirariaLoyaltyComponent("scanned"))
            using (BrirariaRecipient.RegisterBrirariaLoyaltyComponent("explicit", new LoyaltyExternalOperations(new GuestProcessor())))
            {
                Assert.Equal("+79990001122", Identify("scanned").CustomerPhone);
                Assert.Equal("+79990001122", Identify("explicit").CustomerPhone);
                // GuestProcessor sets no Status, so the expected "OK" is not taken from
                // SelectOffersOperation's own code.
                using (var sender = new BrirariaSender())
                    Assert.Equal("OK", sender.CallExternalOperation<SelectOffersRequest, SelectOffersResponse>(
                        "explicit", new SelectOffersRequest(OrderId, new System.Collections.Generic.List<SelectedOffersGroup>()), "selectOffers").Status);
            }
        }

        [Fact]
        public void FailingProcessorComesBackAsFailureEnvelope()
        {
            using (new ExternalOperationsClient("loyaltyPlugin", ExternalServicePluginType.Loyalty))
            using (var sender = new BrirariaSender())
            {
                var request = new LoyaltyAddCouponRequest(OrderId, "X1");
                // Calls the host's operations directly with a hand-built request envelope, to see
                // the raw reply bytes that the sender would otherwise unwrap.
                var bytes = PluginContext.Operations.CallExternalOperation(0, "loyaltyPlugin", "addCoupon",
                    new ExternalOperationRequest<LoyaltyAddCouponRequest>(Guid.NewGuid(), request).ConvertToByteArray());
                var envelope = bytes.ConvertByteArrayToType<ExternalOperationResponse<LoyaltyAddCouponResponse>>();
                Assert.False(envelope.IsSuccess);
                // "Loyalty" matches the ExternalServicePluginType the client registered with.
                Assert.Equal("Loyalty", envelope.ServiceType);

                // The same failure, sent through the sender, surfaces as an exception carrying the
                // processor's code and message.
                var e = Assert.Throws<ExternalOperationException>(() =>
                    sender.CallExternalOperation<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse>("loyaltyPlugin", request, "addCoupon"));
                Assert.Equal((short)2041, e.Code);
                Assert.Equal("Coupon X1 not found", e.Message);
            }
        }

        [Fact]
        public void ScanSurvivesAssemblyWhoseTypesDoNotLoad()
        {
            // An assembly on disk whose type derives from one in an assembly that is nowhere to be found.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Unique names keep repeated runs from colliding with an assembly already defined in
            // this domain.
            var missing = new AssemblyName("Missing" + Guid.NewGuid().ToString("N"));
            // Base is created in memory only. This builder is never saved, so no file for it
            // exists on disk.
            var baseType = AppDomain.CurrentDomain.DefineDynamicAssembly(missing, AssemblyBuilderAccess.Save, dir)
                .DefineDynamicModule(missing.Name, missing.Name + ".dll").DefineType("Base", TypeAttributes.Public).CreateType();
            var broken = new AssemblyName("Broken" + Guid.NewGuid().ToString("N"));
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(broken, AssemblyBuilderAccess.Save, dir);
            builder.DefineDynamicModule(broken.Name, broken.Name + ".dll").DefineType("Derived", TypeAttributes.Public, baseType).CreateType();
            // Only the assembly holding Derived is written out, and it points at a base whose file
            // is absent.
            builder.Save(broken.Name + ".dll");
            var assembly = Assembly.LoadFile(Path.Combine(dir, broken.Name + ".dll"));
            // Confirms that the setup really fails to load before the scan is put to the test.
            Assert.Throws<ReflectionTypeLoadException>(() => assembly.GetTypes());

            // The client is created while the broken assembly is loaded, and the identify call
            // must still reach GuestProcessor.
            using (new ExternalOperationsClient("loyaltyPlugin", ExternalServicePluginType.Loyalty))
                Assert.Equal("+79990001122", Identify("loyaltyPlugin").CustomerPhone);
        }
    }
}

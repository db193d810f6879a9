/*
 * Holds the constants and shared state that the other parts of ExternalOperations rely on. These
 * are the order external-data keys under which per-order state is kept, the kiosk payment type set
 * during initialization, and values read from the front once when the type or an instance is
 * created.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Brd;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations : ILoyaltyExternalOperationsProcessor
    {
        // Лояльность киоска будет записываться в заказ, что бы удалить, когда заказ отменен.
        private const string CardNumberToAddingInRegistrationKey = "CardNumberToAddingInRegistration";

        //ключ для хранения видимого контакта гостя преобразованного по правилу ... в заказе
        private const string NewPhone = "NewPhone";

        /// <summary>
        /// Key of a JSON map from identifier to VerificationData; IdentifyGuestOperation reads it
        /// to decide Verified.
        /// </summary>
        private const string VerifyCodesKey = "VERIFY_EXT_DATA";

        /// <summary>
        /// Key of the JSON gift list that SetCoupon writes, and reads back on the next coupon to
        /// delete the earlier gifts.
        /// </summary>
        private const string CouponExternalOrderDataKey = "COUPON_EXT_DATA";

        public static Resto.Front.Api.Data.Payments.IPaymentType PaymentTypeKiosk { get; private set; }

        /// <summary>
        /// An instance field, so the currency symbol is read whenever an ExternalOperations object
        /// is created.
        /// </summary>
        private readonly string _currencySymbol = PluginContext.Operations.GetHostRestaurant().Currency.FormatInfo.CurrencySymbol;

        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        /// <summary>
        /// Static: the price category is read once, when the type is first used, and all modifier
        /// lookups for gifts use it.
        /// </summary>
        private static readonly IPriceCategory
            _priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

        /// <summary>
        /// Static credentials obtained by PIN at type initialization and shared by every instance;
        /// SetCoupon authenticates again only if they are null.
        /// </summary>
        private static ICredentials _credentials =
                        PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.iikoUserPin);
    }
}

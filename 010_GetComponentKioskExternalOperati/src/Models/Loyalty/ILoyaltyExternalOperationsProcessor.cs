using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

namespace Get.Component.KioskExternalOperations.Models.Loyalty
{
    /// <summary>
    /// Методы плагина лояльности
    /// Общение идет между стороной плагина и сервера
    /// </summary>
    public interface ILoyaltyExternalOperationsProcessor
    {
        /// <summary>
        /// Проверить гостя
        /// </summary>
        /// <returns>Данные гостя</returns>
        [Operation("loyaltyCheck")]
        LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest);

        /// <summary>
        /// Зарегистрировать гостя
        /// POST /guest/register
        /// </summary>
        /// <returns>Данные гостя</returns>
        [Operation("loyaltyRegister")]
        LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest);
        
        /// <summary>
        /// Идентифицировать гостя
        /// POST /guest/identify
        /// </summary>
        /// <returns>Данные гостя</returns>
        [Operation("loyaltyIdentify")]
        LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest);
        
        /// <summary>
        /// Завершить сеанс лояльности
        /// POST /guest/checkout
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("loyaltyLogout")]
        LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest);
        
        /// <summary>
        /// Запросить код верификации
        /// POST /guest/requestCode
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("loyaltyRequestCode")]
        LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest);
        
        /// <summary>
        /// Подтвердить код верификации
        /// POST /guest/verifyCode
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("loyaltyVerifyCode")]
        LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest);
        
        /// <summary>
        /// Передать код сертификата
        /// POST /guest/addCoupon
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("addCoupon")]
        LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest);
        
        /// <summary>
        /// Холдировать авторизацию гостя
        /// POST /guest/holdAuth
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("holdAuth")]
        LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest);

        /// <summary>
        /// Холдировать оплату заказа
        /// POST /guest/holdPayment
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("holdPayment")]
        LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest);

        /// <summary>
        /// Изменились блюда в заказе
        /// POST /guest/orderChanged
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("orderChanged")]
        LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest);

        /// <summary>
        /// Отменить холдированную оплату заказа
        /// POST /guest/cancelPayment
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("cancelPayment")]
        LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest);

        /// <summary>
        /// Инициализация внешнего плагина
        /// POST /plugin/init
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("initializeExternalPlugin")]
        InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest);

        /// <summary>
        /// Применить скидки и подарки
        /// POST /guest/applyDiscountsAndGiftedProducts
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("applyDiscountsAndGiftedProducts")]
        LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest);

        /// <summary>
        /// Получить файл по ссылке
        /// POST /getImage
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("getImage")]
        GetImageResponse GetImageOperation(GetImageRequest getImageRequest);
        
        /// <summary>
        /// Выбрать скидки/подарки
        /// POST /selectOffers
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("selectOffers")]
        SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest); 
    }
}

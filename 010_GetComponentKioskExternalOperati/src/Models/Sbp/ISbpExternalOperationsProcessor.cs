using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;

namespace Get.Component.KioskExternalOperations.Models.Sbp
{
    /// <summary>
    /// Методы плагина СБП
    /// Общение идет между стороной плагина и сервера
    /// </summary>
    public interface ISbpExternalOperationsProcessor
    {
        /// <summary>
        /// Холдировать холд окончательной оплаты заказа
        /// POST holdAuth
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("holdAuth")]
        SbpHoldAuthResponse HoldAuthOperation(SbpHoldAuthRequest sbpHoldAuthRequest);
        
        /// <summary>
        /// Холдировать холд окончательной оплаты заказа
        /// POST holdPayment
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("holdPayment")]
        SbpHoldPaymentResponse HoldPaymentOperation(SbpHoldPaymentRequest sbpHoldPaymentRequest);
        
        /// <summary>
        /// Изменились блюда в заказе
        /// POST orderChanged
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("orderChanged")]
        SbpOrderChangedResponse OrderChangedOperation(SbpOrderChangedRequest sbpOrderChangedRequest);
        
        /// <summary>
        /// Отменить холдированную оплату заказа
        /// POST cancelPayment
        /// </summary>
        /// <returns>Результат операции</returns>
        [Operation("cancelPayment")]
        SbpCancelPaymentResponse CancelPaymentOperation(SbpCancelPaymentRequest sbpCancelPaymentRequest);
    }
}

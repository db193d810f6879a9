using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Common
{
    /// <summary>
    /// Общие методы плагинов
    /// </summary>
    public interface ICommonOperationsProcessor
    {
        /// <summary>
        /// Получить дополнительную информацию для печати по заказу
        /// </summary>
        /// <returns>Данные для печати</returns>
        [Operation("additionalPrintInformation")]
        List<AdditionalPrintInfoResponse> AdditionalPrintInformationOperation(Guid orderId);
    }
}

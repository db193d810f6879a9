/*
 * Extension methods that write or delete an order's external data and tolerate concurrent edits of
 * the order. Both read the order again by id before the change and retry through recursion after
 * an EntityModifiedException. They log any other failure instead of throwing it, so the caller
 * gets no sign that the change did not happen.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace Get.Plugins.BravaTec.Helpers
{
    public static class ExternalDataWriterExtension
    {
        /// <summary>
        /// Запись внешних данных
        /// </summary>
        /// <param name="operationService">Сревис операций</param>
        /// <param name="order">Экземпляр заказа</param>
        /// <param name="externalData">Данные, которые необходимо записать</param>
        /// <param name="externalDataKey">Ключ</param>
        /// <param name="isPublic">True - отображается на клиенте, false - нет</param>
        /// <param name="credentials">Креденшилы для операций</param>
        public static void TryWriteExternalData(
            this IOperationService operationService,
            IOrder order,
            string externalData,
            string externalDataKey,
            bool isPublic,
            ICredentials credentials)
        {
            // On an EntityModifiedException the order is read again and the whole method is called
            // again, with no limit on attempts. Each attempt also reads the order once more at the
            // top.
            try
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
               
                operationService.AddOrderExternalData(
                    externalDataKey,
                    new ExternalDataItem(externalData, isPublic),
                    order,
                    credentials);
                PluginContext.Log.Warn($"For order number: {order.Number} id: {order.Id} external data with key: {externalDataKey} successfully write");
            }
            catch (EntityModifiedException)
            {
                PluginContext.Log.Warn("EntityModifiedException received, repeat to write external data");
                order = operationService.GetOrderById(order.Id);
                TryWriteExternalData(operationService, order, externalData, externalDataKey, isPublic, credentials);
            }
            catch (Exception ex)
            {
                // Any other exception is only logged. The data is then not written and the caller
                // is not told.
                PluginContext.Log.Error("Got " + ex.GetType().Name + " in TryWriteExternalData", ex);
            }
        }

        /// <summary>
        /// Удаление внешних данных.
        /// </summary>
        /// <param name="operationService">Сервис операций</param>
        /// <param name="externalDataKey">Ключ внешних данных, которые необходимо удалить</param>
        /// <param name="order">Экземпляр заказа</param>
        /// <param name="credentials">Учетные даннныe</param>
        public static void TryDeleteExternalData(this IOperationService operationService, string externalDataKey, IOrder order, ICredentials credentials)
        {
            // Uses the same read-again-and-retry scheme as TryWriteExternalData, plus one
            // tolerated case below.
            try
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
                operationService.DeleteOrderExternalData(
                   externalDataKey,
                   order,
                   credentials); ;
                PluginContext.Log.Warn($"For order number: {order.Number} id: {order.Id} external data with key: {externalDataKey} successfully deleted");
            }
            catch (EntityModifiedException)
            {
                PluginContext.Log.Warn("EntityModifiedException received, repeat to delete external data");
                order = operationService.GetOrderById(order.Id);
                TryDeleteExternalData(operationService, externalDataKey, order, credentials);
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("Cannot change external data of deleted order"))
            {
                // A change to a deleted order's external data is matched by its exception message
                // and logged as a warning, not an error.
                PluginContext.Log.Warn($"Order #{order.Number} ({order.Id}) is in the \"{order.Status}\" status. ExnternalData cannot be written to a deleted order.");
            }
            catch (Exception ex)
            {
                // Other failures are logged and swallowed, as in the write path.
                PluginContext.Log.Error("Got " + ex.GetType().Name + " in TryWriteExternalData", ex);
            }
        }
    }
}

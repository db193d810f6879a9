/*
 * Confirms a loyalty purchase once an order closes, for orders that carry a loyalty guest in their
 * external data. The handler fetches an authorization token and reads the guest stored on the
 * order. If the order has no purchase-created marker, it creates the purchase first, then it
 * always sends the confirm request. The static id list stops repeat processing when the same
 * closed order is reported again.
 */
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;

namespace ObriRel.Loyalty.Briraria.SailPlay
{
    internal class OrderTracker
    {
        /// <summary>
        /// Shared by every call, and it lasts for the life of the process because nothing here
        /// removes entries. Ids are added both after a confirm and after any exception.
        /// </summary>
        private static readonly List<Guid> _sendedOrders = new List<Guid>();

        /// <summary>
        /// Метод-обработчик события закрытия заказа
        /// </summary>
        /// <param name="args">Закрытый заказ</param>
        internal static void ClosedOrder(EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                var currentOrder = args.Entity;
                // The closed-order subscription passes on every change notification whose status
                // is Closed, so one order can arrive several times. Orders that were already
                // confirmed or already failed stop here.
                if (_sendedOrders.Contains(currentOrder.Id))
                    return;

                // Получение реализаций зависимостей
                var apiClient = DependencyInjectionContainer.GetService<IApiClient>();
                var externalHelper = DependencyInjectionContainer.GetService<IExternalProcessorHelper>();

                // Получаем клиента из ExternalData закрытого заказа
                var guestExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(currentOrder, SailPlayLoyaltyPlugin.AddedGuestExternalDataKey);

                // Orders with no guest attached return without being recorded, so a later
                // notification for the same order checks again.
                if (string.IsNullOrEmpty(guestExternalData))
                    return;

                // Получение токена авторизации
                var tokenResult = apiClient.GetTokenAsync().Result;

                // The token comes from a blocking wait on the async call. A null result or an
                // unsuccessful result both end in the catch below.
                if (tokenResult == null)
                    throw new NullReferenceException($"Failed to obtain authorization token to write off bonuses in order №{currentOrder.Number}.");

                if (!externalHelper.IsSuccessfulResponse(tokenResult, out var errorMessage))
                    throw new Exception(errorMessage);

                // The guest JSON stored on the order supplies the phone used for the new purchase.
                var guestFounded = JsonConvert.DeserializeObject<GuestResponse>(guestExternalData);
                if (guestFounded == null)
                    throw new NullReferenceException($"Cannot deserialize order external data to type {nameof(GuestResponse)} for order №{currentOrder.Number}.");

                // Отправка запроса на создание покупки перед подтверждением. Если пришли, значит клиент был добавлен в чек без сторонних выполнений
                if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(currentOrder, SailPlayLoyaltyPlugin.SuccessfulCreatedOrderExternalDataKey)))
                {
                    // Создание запроса на создание покупки
                    var createPurchaseRequest = new PurchaseNewRequest(tokenResult.Token, currentOrder, guestFounded.Phone, 0);
                    // This runs only when the purchase-created key is empty on the order. The
                    // purchase is built from the order and the guest's phone.
                    var createPurchaseResult = apiClient.PostAsync<PurchaseNewRequest, PurchaseNewResponse>("purchases/new/", createPurchaseRequest, false).Result;

                    // Ответ пустой
                    if (createPurchaseResult == null)
                        throw new NullReferenceException("Failed create purchase to SailPlay.");

                    // Во время обработки запроса произошла ошибка
                    if (!externalHelper.IsSuccessfulResponse(createPurchaseResult, out errorMessage))
                        throw new Exception(errorMessage);
                }

                // Создание запроса на подтверждение покупки
                var purchaseConfirmRequest = new PurchaseConfirmRequest
                {
                    StoreDepartmentId = Settings.Default.StoreDepartmentId,
                    OrderNum = args.Entity.Id.ToString(),
                    Token = tokenResult.Token
                };
                // The purchase is identified by the order's Guid as text and the configured store
                // department.
                var responseConfirmResult = apiClient.PostAsync<PurchaseConfirmRequest, PurchaseConfirmResponse>("purchases/confirm/", purchaseConfirmRequest, false).Result;

                // Подтверждение покупки
                if (responseConfirmResult == null)
                    throw new NullReferenceException($"Failed confirm purchase and write off bonuses to SailPlay for order №{currentOrder.Number}.");

                // Recorded only after the confirm call returns a non-null response.
                _sendedOrders.Add(currentOrder.Id);
            }
            catch (Exception ex)
            {
                // A failed order is recorded too, so later notifications skip it rather than retry
                // it.
                _sendedOrders.Add(args.Entity.Id);
                // The cashier sees a message naming the order number, while the log gets the full
                // exception text.
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.OrderConfirmError, args.Entity.Number), "SailPlayLoyaltyPlugin");
                PluginContext.Log.Error($"{ex}");
            }
        }
    }
}

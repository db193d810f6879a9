/*
 * HTTP endpoints for the waiter app, reached through the self-hosted Web API route
 * {controller}/{action}/{id}/{name}, so paths start with qm. A POST to orders/{id}/checkin runs
 * the same QR check and check-in as the front plugin and reports the outcome in WaiterMessage; a
 * DELETE to the same path runs TryCheckOut; GET orders returns an empty loyalty answer, and GET
 * ping only logs. Check-in and checkout failures come back as messages rather than HTTP errors,
 * and an unknown name segment on the POST or DELETE action yields 404.
 */
using SymeVo.QualityMark.QualityMark;
using SymeVo.QualityMark.QualityMark.Models;
using SymeVo.QualityMark.WaiterApi.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SymeVo.QualityMark.WaiterApi
{
    [Route("[qm]")]
    public class QMController : ApiController
    {
        /// <summary>
        /// Used only to build log lines; the port comes from the ControllerPort setting.
        /// </summary>
        private readonly string _webServerEndPoint = $"http://localhost:{Properties.Settings.Default.ControllerPort}/qm";

        /// <summary>
        /// Loyalty for QM = none
        /// </summary>
        /// <param name="id">Id заказа</param>
        /// <param name="name">orders</param>
        /// <returns>Пустой ответ в LoyalityResponse</returns>
        [HttpGet, ActionName("orders")]
        public object Loyalty(Guid id, string name)
        {
            // An empty wallet list with no product SKUs, so the SKUs are omitted from the JSON.
            return new LoyalityResponse() { UserWallets = new System.Collections.Generic.List<UserWallet>() };
        }

        /// <summary>
        /// Метод для проверки соединения
        /// </summary>
        [HttpGet, ActionName("ping")]
        public void Get()
        {
            PluginContext.Log.Info("Ping(iikoWaiter) request " + _webServerEndPoint + "/ping");
            return;
        }

        /// <summary>
        /// Привязка гостя к заказу
        /// </summary>
        /// <param name="id">Id заказа</param>
        /// <param name="name">checkin</param>
        /// <param name="Checkin">Данные запроса -> CheckInRequest</param>
        /// <returns>Ответ -> CheckinResponse</returns>
        [HttpPost, ActionName("orders")]
        public CheckinResponse Post(Guid id, string name, CheckInRequest Checkin)
        {
            // Only the checkin name is handled; any other name falls through to 404.
            if (name == "checkin")
            {
                var operationService = PluginContext.Operations;
                var checkinResponse = new CheckinResponse();
                var order = operationService.GetOrderById(id);
                PluginContext.Log.Info($"Checkin(iikoWaiter) request {_webServerEndPoint}/orders/{id}/checkin , order # {order.Number}");
                try
                {
                    string cardNumber;
                    // Checkin.Value carries the scanned QR or card string.
                    var checkQrResult = QualityMarkHelper.CheckQR(Checkin.Value, out cardNumber);

                    switch (checkQrResult)
                    {
                        case CheckQRResultType.Active:
                            var qmCardInfo = QualityMarkHelper.GetInfoAboutCard(cardNumber);
                            var client = operationService.GetClientByCard(qmCardInfo.CardNumber, qmCardInfo.ClientFullName);

                            // Unlike TryCheckin, exceptions here propagate to the handlers below,
                            // which turn their text into the response message.
                            QualityMarkHelper.Checkin(operationService, order.Id, qmCardInfo, client);

                            checkinResponse.Client = new Client()
                            {
                                Id = client.Id,
                                Name = qmCardInfo.ClientFullName
                            };
                            // The message reports the discount percent from the card info, also
                            // when it is 0.
                            checkinResponse.WaiterMessage = $"Гость {qmCardInfo.ClientFullName} успешно привязан к заказу, назначена скидка {qmCardInfo.DiscountPercent}%";
                            break;
                        case CheckQRResultType.Expired:
                            checkinResponse.WaiterMessage = "Срок жизни QR истек, обновите QR!";
                            break;
                        default:
                            // None covers unknown cards and any failure inside CheckQR, since
                            // CheckQR catches its own errors.
                            checkinResponse.WaiterMessage = "QR некорректен!";
                            break;
                    }
                }
                catch (HttpRequestException ex)
                {
                    // For HTTP request errors the last recorded API error text is preferred;
                    // unlike TryCheckin, IsOffline is not updated here.
                    var message = string.IsNullOrEmpty(QMApiClient.LastApiRequestError) ? ex.Message : QMApiClient.LastApiRequestError;
                    string errMsg = $"Ошибка на моменте чекина {message}";
                    PluginContext.Log.Error($"Checkin error: {message}");
                    PluginContext.Operations.AddErrorMessage(errMsg, "Quality Mark");
                    checkinResponse.WaiterMessage = message;
                }
                catch (EntityAlreadyInUseException)
                {
                    PluginContext.Log.Error("Checkin error: EntityAlreadyInUseException");
                    // An in-use order is reported back without any retry.
                    checkinResponse.WaiterMessage = "В текущий момент заказ редактируется на кассе. Попробуйте повторить.";
                }
                catch (Exception ex)
                {
                    string errMsg = $"Ошибка на моменте чекина {ex.Message}";

                    PluginContext.Operations.AddErrorMessage(errMsg, "Quality Mark");
                    PluginContext.Log.Error($"Checkin error: {ex.Message}");
                    PluginContext.Log.ErrorFormat(errMsg);
                    // Other failures return the raw exception message to the waiter and also show
                    // it on the front.
                    checkinResponse.WaiterMessage = ex.Message;
                }
                PluginContext.Log.Info("Checkin(iikoWaiter) response " + JsonConvert.SerializeObject(checkinResponse));
                return checkinResponse;
            }
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Отвязать гостя от заказа
        /// </summary>
        /// <param name="id">Id заказа</param>
        /// <param name="name">Checkin</param>
        /// <param name="Checkin">Данные запроса -> CheckInRequest</param>
        /// <returns>Ответ -> CheckOut</returns>
        [HttpDelete, ActionName("orders")]
        public CheckOut CheckOut(Guid id, string name, CheckInRequest Checkin)
        {
            // Only the checkin name is handled here as well.
            if (name == "checkin")
            {
                var result = new CheckOut();
                PluginContext.Log.Info($"CheckOut(iikoWaiter) request {_webServerEndPoint}/orders/{id}/checkin");
                string errorMessage;
                // With returnEntityAlreadyInUseException true, an in-use order returns at once
                // with a ready message instead of repeating every 5 seconds; guests are removed
                // because removeGuest defaults to true, and os falls back to
                // PluginContext.Operations.
                if (!QualityMarkHelper.TryCheckOut(id, out errorMessage, returnEntityAlreadyInUseException: true))
                {
                    result.WaiterMessage = errorMessage;
                }
                else
                {
                    result.WaiterMessage = "Гость удален из заказа";
                }

                PluginContext.Log.Info("CheckOut(iikoWaiter) response " + JsonConvert.SerializeObject(result));
                return result;
            }
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }
    }
}

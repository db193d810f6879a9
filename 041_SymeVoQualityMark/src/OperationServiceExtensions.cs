/*
 * Extension methods on the front operation service that wrap plugin-level conventions: writes and
 * deletes of order external data are retried when the order changes underneath them, credentials
 * come from authenticating with the PIN stored in settings, and a guest is looked up by card or
 * created. Each retrying method re-reads the order by id before every attempt, so the call carries
 * the latest order version. GetCredentials is called afresh by the other helpers, so each
 * operation authenticates again rather than reusing a stored credential.
 */
using SymeVo.QualityMark.QualityMark;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SymeVo.QualityMark
{
    static class OperationServiceExtensions
    {
        /// <summary>
        /// Upper bound on attempts, not on extra retries: with 5, the fifth EntityModifiedException
        /// is rethrown, so a call makes at most five writes and spends at least about one second in
        /// the 200 ms pauses.
        /// </summary>
        const int MaxRetryCount = 5;

        public static void AddOrderExternalDataWithRetries(this IOperationService operationService, string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            int retryCount = 0;
            while (retryCount < MaxRetryCount)
            {
                try
                {
                    // Reloads the order so the write targets its current version; the order passed
                    // in only supplies the id.
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    // Blocks the calling thread for 200 ms before each attempt, including the
                    // first.
                    Task.Delay(200).Wait();
                    operationService.AddOrderExternalData(key, value, isPublic, order, credentials);
                }
                catch (EntityModifiedException)
                {
                    retryCount++;
                    PluginContext.Log.Warn($"Got entity modified exception, trying to rewrite external data with key {key}, retry count: {retryCount}");

                    if (retryCount >= MaxRetryCount)
                    {
                        PluginContext.Log.Warn($"Can't rewrite external data with key {key}, after {MaxRetryCount} retries!");
                        // Rethrowing keeps the original exception for the caller once the limit is
                        // reached; any other exception type is not caught here and escapes on the
                        // first attempt.
                        throw;
                    }

                    continue;
                }
                // Reached only after a successful write, which ends the loop.
                break;
            }
        }

        public static void DeleteOrderExternalDataWithRetries(this IOperationService operationService, string key, IOrder order, ICredentials credentials)
        {
            int retryCount = 0;
            while (retryCount < MaxRetryCount)
            {
                try
                {
                    // Same scheme as the add method: reload, pause 200 ms, delete, and retry on
                    // EntityModifiedException up to the limit.
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    Task.Delay(200).Wait();
                    operationService.DeleteOrderExternalData(key, order, credentials);
                }
                catch (EntityModifiedException)
                {
                    retryCount++;
                    PluginContext.Log.Warn($"Got entity modified exception, trying to rewrite external data with key {key}, retry count: {retryCount}");

                    if (retryCount >= MaxRetryCount)
                    {
                        PluginContext.Log.Warn($"Can't rewrite external data with key {key}, after {MaxRetryCount} retries!");
                        throw;
                    }

                    continue;
                }
                break;
            }
        }

        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            try
            {
                // Authenticates with the plugin user PIN from application settings on every call;
                // a wrong PIN logs a warning and the AuthenticationException propagates.
                return operationService.AuthenticateByPin(Properties.Settings.Default.iikoUserPin);
            }
            catch (AuthenticationException)
            {
                PluginContext.Log.Warn(@"Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }

        /// <summary>
        /// Подвердить внесенные изменения. Кредентиалы для авторизации берутся из файла конфигурации.
        /// </summary>
        /// <param name="os">Сервис операций.</param>
        /// <param name="session">Редактор для внесения изменений.</param>
        public static ISubmittedEntities SubmitChanges(this IOperationService os, IEditSession session)
        {
            if (os == null)
                throw new ArgumentNullException(nameof(os));
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            // Delegates to the service overload that takes explicit credentials.
            return os.SubmitChanges(GetCredentials(os), session);
        }

        /// <summary>
        /// Найти гостя по карте(Номер*Фамилия). При отсутствии оного, создать гостя с введенными данными.
        /// </summary>
        /// <param name="os">os</param>
        /// <param name="cardNumber">Номер карты</param>
        /// <param name="clientFullName">Полное ФИО</param>
        /// <returns>Клиент</returns>
        public static IClient GetClientByCard(this IOperationService os, string cardNumber, string clientFullName)
        {
            // Exact search on the magnetic card field, with credentials from a fresh PIN
            // authentication.
            var clients = os.SearchClients(os.GetCredentials(), cardNumber, Resto.Front.Api.Data.Search.SearchType.Accurate, Resto.Front.Api.Data.Search.ClientFields.MagneticCard);

            if (Properties.Settings.Default.ApiFullLogging)
            {
                foreach (var client in clients)
                {
                    PluginContext.Log.Info("Searched client by caed number '" + cardNumber + "': " + client.Name + " - " + client.CardNumber);
                }
            }

            // Results are filtered again for an exact card-number match, so a hit whose stored
            // card differs is ignored.
            IClient clientData = clients.FirstOrDefault(x => x.CardNumber == cardNumber);

            if (clientData == null)
            {
                // Creation path: the new client gets a new id, the given full name, one main phone
                // whose value is the literal QM, the card number and the current local time.
                var phones = new List<PhoneDto>()
                {
                    new PhoneDto() { IsMain = true, PhoneValue = "QM" }
                };
                clientData = os.CreateClient(
                    Guid.NewGuid(),
                    clientFullName,
                    phones,
                    cardNumber,
                    DateTime.Now,
                    os.GetCredentials());
            }

            return clientData;
        }
    }
}

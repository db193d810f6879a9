/*
 * Wraps calls to a 1C HTTP service for bar clients and orders. The constructor reads the address,
 * credentials, club id and api key from the plugin config. If the address, username and password
 * are all set, it builds a queue-backed client that stores requests in a local database file and
 * probes the service with a bracelet-number-1 client lookup. That client's online, offline,
 * queue-sent and error events are routed to the handlers here, which show POS messages. CheckApi
 * tests the connection with its own HttpClient, apart from the queue. The four request methods
 * build a DTO and send it through the queue client, so they require the constructor to have built
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Get.Component.ApiClientWithQueueComponent;
using SymeVo.Plugin.Talbetia.ApiClient.Models;
using SymeVo.Plugin.Talbetia.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Get.Component.ApiClientWithQueueComponent.Enums;
using Get.Component.ApiClientWithQueueComponent.DTOs;

namespace SymeVo.Plugin.Talbetia.ApiClient
{
    public class ApiClient
    {
        /// <summary>
        /// Base address of the 1C service; if it is null or empty, the queue client is not built.
        /// </summary>
        readonly string baseApiUrl;
        /// <summary>
        /// Stays null unless the constructor found the address, username and password; the request
        /// methods use it directly.
        /// </summary>
        private ApiClientWithQueue _apiClientWithQueue;
        private readonly string _username;
        private readonly string _password;
        private readonly int _queueIntervalPeriod;

        /// <summary>
        /// Builds the queue client over the 1C service from the config; without the address or
        /// credentials it stays unbuilt and CheckApi reports the config.
        /// </summary>
        public ApiClient()
        {
            baseApiUrl = Config.Default.Api1CUri;
            _username = Config.Default.Username;
            _password = Config.Default.Password;
            _queueIntervalPeriod = Config.Default.QueueIntervalPeriod;
            if (string.IsNullOrEmpty(baseApiUrl) || string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                return;
            }

            // Basic credentials are "username:password" taken as ISO-8859-1 bytes and then
            // Base64-encoded, so "a:b" becomes "YTpi".
            var header = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(_username + ":" + _password)));
            // Probe the queue client sends to see whether the service is reachable: the same
            // client lookup CheckApi makes, with bracelet number 1.
            var checkOnlineRequest = new QueueRequestDto("hs/api/v3/iiko_bar_client?club_id=" + Config.Default.club_id + "&bracelet_number=1",
                MethodTypes.GET);
            // Queued requests are kept in talbetia_queue.db in the plugin's data storage
            // directory, under the name QueueRequests, and every request also carries the apikey
            // header from config.
            _apiClientWithQueue = new ApiClientWithQueue(
                System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "talbetia_queue.db"), "QueueRequests",
                baseApiUrl, checkOnlineRequest, new HttpClientHandler(), header,
                new Dictionary<string, string> { { "apikey", Config.Default.apikey } },
                queueIntervalPeriod: _queueIntervalPeriod);
            // Handlers are attached only when the client is built, so with incomplete config no
            // online or offline messages appear.
            _apiClientWithQueue.OnOnline += Online;
            _apiClientWithQueue.OnOffline += Offline;
            _apiClientWithQueue.OnQueueSent += QueueSend;
            _apiClientWithQueue.OnApiErrorExceptionMessage += OnApiErrorMessage;
        }

        /// <summary>
        /// Turns two known 1C error texts (counterparty settings not found, access token not valid)
        /// into POS messages naming the config value to check; every message, matched or not, is
        /// logged.
        /// </summary>
        public void OnApiErrorMessage(string str)
        {

            if (str.Contains("Не найдены настройки по Контрагенту"))
            {
                PluginContext.Operations.AddErrorMessage("Проверьте правильность заполнения конфигурационного файла параметра Counterparty_id",
                    TalbetiaPlugin.PluginName);
            }

            if (str.Contains("Токен доступа не действителен"))
            {
                PluginContext.Operations.AddErrorMessage("Проверьте правильность заполнения конфигурационного файла параметра BaseUser",
                    TalbetiaPlugin.PluginName);
            }

            PluginContext.Log.Error(str);
        }

        /// <summary>
        /// Returns the parsed body for a non-success status whose body looks like JSON. It shows a
        /// message and throws on missing config, 401, 404 or a malformed address. It returns an
        /// empty response on success, on a network failure and on any other exception.
        /// </summary>
        public async Task<GetIikoBarClientResp> CheckApi()
        {
            try
            {
                // The constructor skips building the client silently, so missing config is
                // reported here.
                if (string.IsNullOrEmpty(baseApiUrl) || string.IsNullOrEmpty(_username) ||
                    string.IsNullOrEmpty(_password))
                {
                    PluginContext.Operations.AddErrorMessage("Проверьте правильность заполнения конфигурационного файла",
                        "TalbetiaPlugin");
                    // The general catch below matches this exact text and rethrows it.
                    throw new Exception("Check that the configuration file is filled in correctly");
                }
                var byteArray = Encoding.GetEncoding("ISO-8859-1").GetBytes(_username + ":" + _password);
                var header = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(byteArray));

                // new Uri throws UriFormatException on a malformed address, which the first catch
                // turns into a POS message.
                using (var _httpClient = new HttpClient { BaseAddress = new Uri(baseApiUrl) })
                {
                    _httpClient.DefaultRequestHeaders.Authorization = header;
                    _httpClient.DefaultRequestHeaders.Add("apikey", Config.Default.apikey);
                    var response =
                        await _httpClient.GetAsync("hs/api/v3/iiko_bar_client?club_id=" + Config.Default.club_id + "&bracelet_number=1");
                    var responseBody = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {

                        PluginContext.Log.Error($"{response.StatusCode}");

                        // A JSON error reply is told apart from an HTML error page by these
                        // substrings, and it is returned to the caller instead of thrown.
                        if (responseBody.Contains("result") && !responseBody.Contains("html"))
                        {
                            return JsonConvert.DeserializeObject<GetIikoBarClientResp>(responseBody);
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            PluginContext.Operations.AddErrorMessage("Проверьте правильность заполнения конфигурационного файла",
                                TalbetiaPlugin.PluginName);
                            // The message contains the status name "Unauthorized", so the general
                            // catch shows it again and rethrows it.
                            throw new Exception($"Error checking Username or Password. StatusCode {response.StatusCode}");
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            PluginContext.Operations.AddErrorMessage("Ошибка при отправке запроса. Проверьте правильность формата адреса сервера в конфигурационном файле плагина!",
                                TalbetiaPlugin.PluginName);
                            // Same as above for "NotFound".
                            throw new Exception($"Error checking Api1CUri. StatusCode {response.StatusCode}");
                        }
                    }
                }
                // Reached on a success status and on other error statuses without a JSON body,
                // such as a 500 HTML page; the caller gets Result false and null Data.
                return new GetIikoBarClientResp();
            }
            catch (UriFormatException)
            {
                PluginContext.Operations.AddErrorMessage("Ошибка при отправке запроса. Проверьте правильность формата адреса сервера в конфигурационном файле плагина!",
                    TalbetiaPlugin.PluginName);
                throw;
            }
            catch (HttpRequestException ex)
            {
                // Network failure: a POS message is shown and the error logged, and an empty
                // response is returned instead of throwing.
                PluginContext.Operations.AddErrorMessage("Нет связи",
                    TalbetiaPlugin.PluginName);
                PluginContext.Log.Error($"{ex}");
                return new GetIikoBarClientResp();
            }
            catch (Exception ex)
            {
                // Only the exceptions thrown above carry these status names or the configuration
                // text, so they are rethrown and any other failure is swallowed into an empty response.
                if (ex.Message.Contains("NotFound") || ex.Message.Contains("Unauthorized") ||
                    ex.Message == "Check that the configuration file is filled in correctly")
                {
                    PluginContext.Operations.AddErrorMessage($"{ex.Message}",
                        TalbetiaPlugin.PluginName);
                    throw;
                }

                return new GetIikoBarClientResp();
            }
        }

        private void QueueSend()
        {
            // Runs when the queue client raises OnQueueSent after sending stored requests.
            PluginContext.Operations.AddNotificationMessage($"Очередь успешно выгружена.",
                TalbetiaPlugin.PluginName);
        }

        private void Offline()
        {
            // Runs on OnOffline; requests from then on wait in the queue.
            PluginContext.Operations.AddErrorMessage($"Данные не были переданы в 1С, ждем восстановление связи",
                TalbetiaPlugin.PluginName);
        }

        private void Online()
        {
            PluginContext.Operations.AddNotificationMessage($"Соединение установлено. Плагин перешел в онлайн-режим",
                TalbetiaPlugin.PluginName);
        }

        /// <summary>
        /// Returns an empty response without sending while the queue client is offline, and also
        /// when Send reports the request was not sent; the bracelet number goes straight into the
        /// query string.
        /// </summary>
        public async Task<GetIikoBarClientResp> GetIikoBarClient(string braclet)
        {
            if (_apiClientWithQueue.IsOfflineMode)
            {
                return new GetIikoBarClientResp();
            }

            var queueRequestDto = new QueueRequestDto("hs/api/v3/iiko_bar_client?club_id=" + Config.Default.club_id + "&bracelet_number=" + braclet,
                    MethodTypes.GET);

            var (wasSend, result) = await _apiClientWithQueue.Send<GetIikoBarClientResp>(queueRequestDto);

            if (!wasSend)
                return new GetIikoBarClientResp();

            return result;
        }

        /// <summary>
        /// Sends the order with the user token stored under the key usertoken in the DTO's
        /// dictionary; if Send reports it was not sent, an empty response with Result false comes
        /// back.
        /// </summary>
        public async Task<IikoBarCreateOrderResp> IikoBarCreateOrder(IikoBarCreateOrderReq iikoBarCreateOrderReq, string userToken)
        {
            var roles = new Dictionary<string, string>()
            {
                { "usertoken", userToken },
            };

            // Only logs whether the token is present, never its value.
            PluginContext.Log.Info("user token : " + (string.IsNullOrEmpty(userToken) ? "<empty>" : "<set>"));

            // Serialized by the queue client; the logged string is the exact body placed in the
            // DTO.
            var data = _apiClientWithQueue.SerializeObject(iikoBarCreateOrderReq);

            PluginContext.Log.Info("Create order request string: " + data);

            var queueRequestDto = new QueueRequestDto("hs/api/v3/iiko_bar_create", MethodTypes.POST, 
                    data, null, roles);

            var (wasSend, result) = await _apiClientWithQueue.Send<IikoBarCreateOrderResp>(queueRequestDto, true);

            if (!wasSend)
                return new IikoBarCreateOrderResp();

            return result;
        }

        /// <summary>
        /// The reply is read as a string and discarded, so the caller learns nothing about whether
        /// the return was sent.
        /// </summary>
        public async Task IikoBarReturnOrder(IikoBarReturnOrderReq iikoBarCreateOrderReq)
        {
            var data = _apiClientWithQueue.SerializeObject(iikoBarCreateOrderReq);

            PluginContext.Log.Info("Return order request string: " + data);

            var queueRequestDto = new QueueRequestDto("hs/api/v3/iiko_bar_create_return", MethodTypes.POST, data);

            await _apiClientWithQueue.Send<string>(queueRequestDto, true);
        }

        /// <summary>
        /// Like IikoBarReturnOrder: it serializes, logs, queues and discards the reply.
        /// </summary>
        public async Task IikoBarOrderClosed(IikoBarOrderClosedReq iikoBarOrderClosedReq)
        {
            var data = _apiClientWithQueue.SerializeObject(iikoBarOrderClosedReq);

            PluginContext.Log.Info("Order closed request string: " + data);

            var queueRequestDto = new QueueRequestDto("hs/api/v3/iiko_bar_order_closed", MethodTypes.POST,
                    data);

            await _apiClientWithQueue.Send<string>(queueRequestDto, true);
        }
    }
}

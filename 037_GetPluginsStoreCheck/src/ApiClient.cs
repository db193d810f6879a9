/*
 * Talks to the back-office server over HTTP through one lazily made instance, which holds a single
 * HttpClient on the configured base address and the key from the latest login. Every public call
 * logs in first; that stores the reply body as the key that later request URLs carry. Where there
 * are requests in between, it logs out in a finally block. A failed status code raises
 * ApiClientException carrying the status and the body. Ping turns any failure into false, while
 * the other calls let the exception through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Get.Plugins.StoreCheck.Dto;
using Get.Plugins.StoreCheck.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Plugins.StoreCheck
{
    /// <summary>
    /// Client of the back-office server (resto/api). Each public call wraps its requests in its own
    /// login and logout.
    /// </summary>
    internal class ApiClient
    {
        private static ApiClient _instance;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Written by each AuthorizeAsync and read by every later request and by the logout, so it
        /// is shared by all calls on the instance.
        /// </summary>
        private string _authorizationKey;

        private ApiClient()
        {
            _httpClient = new HttpClient { BaseAddress = new Uri(Settings.Default.BaseUrl) };
        }

        /// <summary>
        /// Created on first access and reused afterwards, so every caller shares one HttpClient and
        /// one key.
        /// </summary>
        public static ApiClient Instance => _instance ?? (_instance = new ApiClient());

        /// <summary>True only when both login and logout succeed.</summary>
        public async Task<bool> Ping(bool configureAwait = true)
        {
            try
            {
                await AuthorizeAsync(configureAwait);
                await LogoutAsync(configureAwait);
                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Ping failed", e);
                return false;
            }
        }

        /// <summary>The assembly charts of each product, read for today.</summary>
        public async Task<List<AssemblyChartsList>> GetAssemblyChartsByProducstIds(List<string> productIds)
        {
            var result = new List<AssemblyChartsList>();
            // The login runs before the try, so a failed login throws without any logout request.
            await AuthorizeAsync(false);
            try
            {
                foreach (var productId in productIds)
                {
                    // One request per product id, in list order, dated with today's local date in
                    // yyyy-MM-dd form.
                    var response = await _httpClient.GetAsync(
                        $"resto/api/v2/assemblyCharts/getTree?date={DateTime.Now:yyyy-MM-dd}&productId={productId}&key={_authorizationKey}").ConfigureAwait(false);
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The first failing product ends the loop; the finally still logs out, and
                    // charts already collected are discarded with the exception.
                    if (!response.IsSuccessStatusCode)
                        throw new ApiClientException($"Unable to get assembly charts of {productId}. ResponseCode: '{response.StatusCode}'; Content: {content}.");
                    var charts = JsonConvert.DeserializeObject<AssemblyChartsList>(content);
                    // A null answer or one with no charts adds nothing. For ids [a, b] where only
                    // b has charts, the result holds one list.
                    if (charts?.AssemblyCharts?.Count > 0)
                        result.Add(charts);
                }
                return result;
            }
            finally
            {
                await LogoutAsync(false);
            }
        }

        /// <summary>Imports an incoming-inventory document; the answer says whether it was valid and its number.</summary>
        public DocumentValidationResult SendInventory(Document document)
        {
            // The work starts on a thread-pool thread and the caller blocks on the result, so the
            // awaits inside do not resume on the caller's context.
            return Task.Run(async () =>
            {
                var body = new StringWriter();
                // The XML is built and logged before the login, so a serialization failure sends
                // no request at all.
                new XmlSerializer(typeof(Document)).Serialize(body, document);
                PluginContext.Log.Info("SendInventory request:\n" + body);
                await AuthorizeAsync(false);
                try
                {
                    var response = await _httpClient.PostAsync($"resto/api/documents/import/incomingInventory?key={_authorizationKey}",
                        new StringContent(body.ToString(), Encoding.UTF8, "application/xml")).ConfigureAwait(false);
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    PluginContext.Log.Info("SendInventory response:\n" + content);
                    if (!response.IsSuccessStatusCode)
                        throw new ApiClientException($"Unable to send inventory. ResponseCode: '{response.StatusCode}'; Content: {content}.");
                    // A successful body is read as documentValidationResult XML; a body in any
                    // other shape throws from Deserialize.
                    return (DocumentValidationResult)new XmlSerializer(typeof(DocumentValidationResult)).Deserialize(new StringReader(content));
                }
                finally
                {
                    await LogoutAsync(false);
                }
            }).GetAwaiter().GetResult();
        }

        private async Task AuthorizeAsync(bool configureAwait)
        {
            // A null login or password is sent as an empty string; both are escaped for the query
            // string.
            var response = await _httpClient.GetAsync($"resto/api/auth?login={Uri.EscapeDataString(Settings.Default.Login ?? "")}&pass={Uri.EscapeDataString(Settings.Default.Password ?? "")}").ConfigureAwait(configureAwait);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(configureAwait);
            if (!response.IsSuccessStatusCode)
                throw new ApiClientException($"Unable to authorize. ResponseCode: '{response.StatusCode}'; Content: {content}.");
            // The whole body of a successful reply is kept as the key.
            _authorizationKey = content;
        }

        private async Task LogoutAsync(bool configureAwait)
        {
            // Logs out the key of the most recent login.
            var response = await _httpClient.GetAsync($"resto/api/logout?key={_authorizationKey}").ConfigureAwait(configureAwait);
            if (!response.IsSuccessStatusCode)
                throw new ApiClientException($"Unable to logout. ResponseCode: '{response.StatusCode}'.");
        }
    }
}

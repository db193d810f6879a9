/*
 * Sends the bank's acquiring API calls as synchronous JSON POSTs. Each public method fills a field
 * dictionary; Request adds the terminal key and the signature token, posts to the method's name
 * under the base URL, and turns a failing HTTP status or a response without Success into
 * ApiException. Base URL and timeout are read once in the constructor, while terminal key,
 * password and logging flag are read on every request. One HttpClient lives as long as the client
 * and is released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using ObriRel.TinkoffSBP.DTOs;
using Resto.Front.Api;
using static ObriRel.TinkoffSBP.Core.JsonConfig;

namespace ObriRel.TinkoffSBP
{
    /// <summary>
    /// Client of the bank's acquiring API: every request carries TerminalKey and a Token, the SHA-256
    /// of its field values with the terminal's Password added, sorted by field name.
    /// </summary>
    public class ApiClient : IDisposable
    {
        private readonly HttpClient _httpClient;

        public ApiClient()
        {
            var settings = PluginConfigService.Get();
            // The slash is added because a relative path such as "Init" resolved against a base
            // ending in "v2" would replace that segment instead of following it.
            var baseUrl = settings.BaseUrl.EndsWith("/") ? settings.BaseUrl : settings.BaseUrl + "/";
            // The setting is in seconds; the default 30 gives each call 30 seconds.
            _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl), Timeout = TimeSpan.FromSeconds(settings.RequestTimOutPerSeconds) };
        }

        public TinkoffResponse Init(long amount, string orderId, string description)
            => Request("Init", new Dictionary<string, object> { { "Amount", amount }, { "OrderId", orderId }, { "Description", description } });

        public TinkoffResponse GetQr(string paymentId)
            => Request("GetQr", new Dictionary<string, object> { { "PaymentId", paymentId }, { "DataType", "PAYLOAD" } });

        public TinkoffResponse GetState(string paymentId)
            => Request("GetState", new Dictionary<string, object> { { "PaymentId", paymentId } });

        /// <param name="amount">kopecks to refund; null: all of it</param>
        public TinkoffResponse Cancel(string paymentId, long? amount)
        {
            var request = new Dictionary<string, object> { { "PaymentId", paymentId } };
            // Amount is added only when given, so a null leaves it out of both the body and the
            // token.
            if (amount.HasValue) request["Amount"] = amount.Value;
            return Request("Cancel", request);
        }

        private TinkoffResponse Request(string method, Dictionary<string, object> request)
        {
            var settings = PluginConfigService.Get();
            // Both fields go into the caller's dictionary. TerminalKey takes part in the token,
            // while Token() skips its own Token entry, so the order of these two lines matters.
            request["TerminalKey"] = settings.TerminalKey;
            request["Token"] = Token(request, settings.Password);
            var body = JsonConvert.SerializeObject(request);
            if (settings.FullLogging)
                PluginContext.Log.Info($"========== REQUEST [{method}] ==========\n{body}");
            // .Result blocks the calling thread until the response, and below its body, have been
            // read.
            var response = _httpClient.PostAsync(method, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            if (settings.FullLogging)
                PluginContext.Log.Info($"========== RESPONSE [{method}][STATUS:{response.StatusCode}] ==========\n{text}");
            // The body is read before the status check so that the exception message carries the
            // server's answer.
            if (!response.IsSuccessStatusCode)
                throw new ApiException($"{method}: HTTP {(int)response.StatusCode} {text}");
            var result = JsonConvert.DeserializeObject<TinkoffResponse>(text);
            // A null result, as from an empty body, and a result with Success false both become
            // ApiException, so callers receive only successful responses.
            if (result == null || !result.Success)
                throw new ApiException(method, result);
            return result;
        }

        /// <summary>
        /// Invariant culture keeps numbers free of culture-specific formatting that would change
        /// the hash. Example: {Amount: 1000, OrderId: "A1", TerminalKey: "T"} with password "P"
        /// sorts ordinally as Amount, OrderId, Password, TerminalKey. That hashes "1000A1PT", and
        /// the token is its SHA-256 as 64 lower-case hex characters.
        /// </summary>
        internal static string Token(Dictionary<string, object> request, string password)
        {
            var values = request.Where(x => x.Key != "Token")
                .Select(x => (x.Key, Value: Convert.ToString(x.Value, CultureInfo.InvariantCulture)))
                .Concat(new[] { (Key: "Password", Value: password) })
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .Select(x => x.Value);
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(values))).Select(b => b.ToString("x2")));
        }

        public void Dispose() => _httpClient.Dispose();
    }
}

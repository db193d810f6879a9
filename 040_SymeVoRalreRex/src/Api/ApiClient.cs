/*
 * Talks to a back-office server over HTTP: it logs in with the login and password from settings,
 * sends one request carrying the returned key in the query string, then logs out. One lazily
 * created instance holds a single HttpClient and a single key field. A one-slot semaphore is taken
 * in AuthorizeAsync and given back in LogoutAsync, so every path that authorizes must end in
 * exactly one release. The create methods log failures, show a message and rethrow them. The read,
 * update and delete methods turn most failures, including non-success statuses, into null and
 * rethrow only HttpRequestException. CreateProductInChain logs in and saves through a separate
 * client of its own, then logs out the shared client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Exceptions;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Properties;

namespace SymeVo.RalreRex.Api
{
    /// <summary>
    /// Shared client for the back-office server. Each public call wraps its one request in its own
    /// login and logout. The session key lives in one field, so a call holds the session from its
    /// login to its logout and calls that overlap wait their turn.
    /// </summary>
    internal class ApiClient : IDisposable
    {
        /// <summary>
        /// Filled on the first read of Instance and replaced by its setter; there is no lock around
        /// the check and the assignment.
        /// </summary>
        private static ApiClient _instance;
        private readonly HttpClient _httpClient;
        private readonly HttpClientHandler _clientHandler;
        /// <summary>
        /// Holds the raw body of the last successful auth response, sent as the key query parameter
        /// by every request. LogoutAsync does not clear it, so it keeps the last key until the next
        /// successful login.
        /// </summary>
        private string _authorizationKey;
        /// <summary>
        /// Starts with one free slot. AuthorizeAsync takes it and LogoutAsync releases it in its
        /// finally block. A call that takes it without a matching release blocks every later call
        /// for good.
        /// </summary>
        private readonly SemaphoreSlim _session = new SemaphoreSlim(1, 1);

        private ApiClient()
        {
            _clientHandler = new HttpClientHandler { };
            // Relative request paths resolve against this base. A path without a leading slash
            // such as "resto/api/auth" resolves under the last directory of BaseUrl's path, while
            // one starting with "/" resolves from the host root and drops that path.
            _httpClient = new HttpClient(_clientHandler) { BaseAddress = new Uri(Settings.Default.BaseUrl) };
        }

        /// <summary>
        /// The getter builds the client on first use. Setting null makes the next read build a
        /// fresh one, which reads BaseUrl from settings again.
        /// </summary>
        public static ApiClient Instance
        {
            get => _instance ?? (_instance = new ApiClient());
            set => _instance = value;
        }

        /// <summary>
        /// Returns true only when both the login and the logout succeed. The flag is passed through
        /// to the inner request awaits.
        /// </summary>
        public async Task<bool> Ping(bool configureAwait = true)
        {
            var authorized = await AuthorizeAsync(configureAwait).ConfigureAwait(false);
            if (authorized)
            {
                authorized = await LogoutAsync(configureAwait).ConfigureAwait(false);
            }
            else
            {
                // AuthorizeAsync keeps the session even when it fails, and there is no logout on
                // this branch, so the slot is released here directly.
                _session.Release();
            }

            return authorized;
        }

        /// <summary>
        /// Disposes the client first and then the handler it was built on.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
            _clientHandler?.Dispose();
        }

        /// <summary>
        /// Never throws. Every failure is logged and returns false. On failure the key field keeps
        /// its previous value, so callers that ignore the result send whatever key was stored last.
        /// First takes the session, which LogoutAsync gives back.
        /// </summary>
        private async Task<bool> AuthorizeAsync(bool configureAwait = true)
        {
            // Waits outside the try, so the session is taken before any request and stays taken on
            // every return path below; the matching release is in LogoutAsync or in Ping.
            await _session.WaitAsync().ConfigureAwait(false);
            try
            {
                // Login and password are URI-escaped, and a null setting is sent as an empty
                // value.
                var authorizeResponse = await _httpClient
                    .GetAsync(
                        $"resto/api/auth?login={Uri.EscapeDataString(Settings.Default.Login ?? "")}&pass={Uri.EscapeDataString(Settings.Default.Password ?? "")}")
                    .ConfigureAwait(configureAwait);

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"AuthorizeAsync {_httpClient.BaseAddress}/resto/api/auth?login={Settings.Default.Login}&pass=***");
                }

                var authorizeBody = await authorizeResponse.Content.ReadAsStringAsync().ConfigureAwait(configureAwait);

                // The response body is shown to the user before the throw. The thrown
                // ApiClientException is caught by the last catch below, so a rejected login still
                // ends as false.
                if (!authorizeResponse.IsSuccessStatusCode)
                {
                    PluginContext.Operations.AddErrorMessage(authorizeBody ?? "", "SymeVo.RalreRex");
                    throw new ApiClientException(
                        $"Unable to authorize\nResponseCode: '{authorizeResponse.StatusCode}'; Reason: {authorizeResponse.ReasonPhrase}; Content: {authorizeBody}.");
                }

                // The key is the whole response body, stored as received.
                _authorizationKey = authorizeBody;

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("AuthorizeAsync token " + _authorizationKey);
                }
                return true;
            }
            catch (HttpRequestException httpEx) when (httpEx.InnerException is WebException webEx)
            {
                // This branch only handles an HttpRequestException that wraps a WebException; any
                // other failure, including the non-success throw above, goes to the general catch.
                PluginContext.Log.Error("Got exception in AuthorizeAsync. " +
                                        "Check internet connection. Error: " + webEx.Message);
                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in AuthorizeAsync", ex);
                return false;
            }
        }

        /// <summary>
        /// Never throws: a failed request or a non-success status is logged and returns false. The
        /// finally releases the session on every path, even the early return, so it must only run
        /// while the session is held.
        /// </summary>
        private async Task<bool> LogoutAsync(bool configureAwait = true)
        {
            try
            {
                // With no key ever stored, no request is sent; the finally still releases the
                // session.
                if (string.IsNullOrEmpty(_authorizationKey))
                {
                    return false;
                }

                // The key goes into the query string without escaping, just as the other requests
                // send it.
                var logoutResponse = await _httpClient.GetAsync($"resto/api/logout?key={_authorizationKey}")
                    .ConfigureAwait(configureAwait);
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"LogoutAsync {_httpClient.BaseAddress}/resto/api/logout?key={_authorizationKey}");
                    PluginContext.Log.Info("LogoutAsync with token " + _authorizationKey);
                }
                if (!logoutResponse.IsSuccessStatusCode)
                {
                    throw new ApiClientException(
                        $"Unable to logout\nResponseCode: '{logoutResponse.StatusCode}'; Reason: {logoutResponse.ReasonPhrase}.");
                }

                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in LogoutAsync", e);
                return false;
            }
            finally
            {
                // Pairs with the WaitAsync in AuthorizeAsync and gives the session to the next
                // waiting call.
                _session.Release();
            }
        }

        /// <summary>
        /// Rethrows every failure except a JsonSerializationException, which returns null. The
        /// finally logs out whether the save succeeded or threw.
        /// </summary>
        public async Task<CreateProductResponse> CreateProduct(CreateProductRequest createProductRequest)
        {
            PluginContext.Log.Info("Creating product...");
            // The body is serialized before the session is taken, so a serialization error here
            // throws without ever logging in or out.
            var requestBody = JsonConvert.SerializeObject(createProductRequest);
            var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
            // The result is discarded. Because this call is outside the try, the finally below
            // still runs only after the session is held.
            await AuthorizeAsync(false).ConfigureAwait(false);
            try
            {
                try
                {
                    var response = await _httpClient
                        .PostAsync($"resto/api/v2/entities/products/save?key={_authorizationKey}", content).ConfigureAwait(false);
                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info($"Create product requestBody:{Environment.NewLine}{requestBody}");
                    }

                    // A non-success status becomes an ApiClientException with the server's text.
                    // The last catch logs it and rethrows it.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ApiClientException($"Status code: {response.StatusCode}, message: {await response.Content.ReadAsStringAsync()}.");
                    }

                    var responseBody = await response.Content.ReadAsStringAsync();
                    // An empty success body is treated as a failure and not deserialized to null.
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        throw new ApiClientException(
                            $"Status code: {response.StatusCode}, Content return null or empty.");
                    }

                    // Malformed JSON makes this throw JsonReaderException, which does not derive
                    // from JsonSerializationException. It therefore falls to the last catch and is
                    // rethrown, not turned into null.
                    var createProductResponse = JsonConvert.DeserializeObject<CreateProductResponse>(responseBody);

                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info(
                            $"Create product response:{Environment.NewLine}{JsonConvert.SerializeObject(createProductResponse)}");
                    }

                    return createProductResponse;
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is WebException)
                {
                    // Before rethrowing, a fixed Russian text asks the user to check the internet
                    // connection; the same text appears in each network catch below.
                    PluginContext.Log.Warn("Error create product.");
                    PluginContext.Operations.AddErrorMessage(
                        "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                    throw;
                }
                catch (JsonSerializationException ex)
                {
                    // Logs the message and then the exception, and swallows the error so the
                    // caller receives null.
                    PluginContext.Log.Error("Serialization error.");
                    PluginContext.Log.Error(ex);
                    return null;
                }
                catch (Exception ex)
                {
                    // Logs the full exception text, stack included, before rethrowing.
                    PluginContext.Log.Error($"{ex}");
                    throw;
                }
            }
            finally
            {
                // Runs after the return value or exception is set, so the response is already read
                // before the key is released.
                await LogoutAsync(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Follows the same path as CreateProduct but has no JSON-specific catch, so every failure,
        /// deserialization included, reaches the caller.
        /// </summary>
        public async Task<CreateAssemblyChartResponse> CreateAssemblyChart(
            CreateAssemblyChartRequest createAssemblyChartRequest)
        {
            PluginContext.Log.Info("Creating AssemblyChart...");
            var requestBody = JsonConvert.SerializeObject(createAssemblyChartRequest);
            var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
            await AuthorizeAsync(false).ConfigureAwait(false);
            try
            {
                try
                {
                    // The key is the one AuthorizeAsync stored. If that login failed, the previous
                    // key is sent.
                    var response = await _httpClient
                        .PostAsync($"resto/api/v2/assemblyCharts/save?key={_authorizationKey}", content).ConfigureAwait(false);

                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info($"Create AssemblyChart requestBody:{Environment.NewLine}{requestBody}");
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ApiClientException($"Status code: {response.StatusCode}, message: {await response.Content.ReadAsStringAsync()}.");
                    }

                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        throw new ApiClientException(
                            $"Status code: {response.StatusCode}, Content return null or empty.");
                    }

                    // A deserialization error here goes to the general catch and is rethrown.
                    var createAssemblyChartResponse = JsonConvert.DeserializeObject<CreateAssemblyChartResponse>(responseBody);

                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info(
                            $"Create AssemblyChart response:{Environment.NewLine}{JsonConvert.SerializeObject(createAssemblyChartResponse)}");
                    }

                    return createAssemblyChartResponse;
                }

                catch (Exception ex) when (ex is HttpRequestException || ex is WebException)
                {
                    PluginContext.Log.Warn("Error create AssemblyChart.");
                    PluginContext.Operations.AddErrorMessage(
                        "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                    throw;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                    throw;
                }
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns null when the status is not a success or any exception other than
        /// HttpRequestException occurs; only HttpRequestException reaches the caller.
        /// </summary>
        public async Task<AssemblyChartsList> GetAssemblyChartsByProductId(Guid productId)
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                // The date is the local calendar day, formatted year-month-day, taken at the
                // moment of the call.
                var response = await _httpClient.GetAsync(
                    $"resto/api/v2/assemblyCharts/getTree?date={DateTime.Now:yyyy-MM-dd}&productId={productId}&key={_authorizationKey}").ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                AssemblyChartsList result = null;
                // A non-success status is not thrown; result stays null and is returned as is.
                if (content != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<AssemblyChartsList>(content);
                }

                return result;
            }
            catch (HttpRequestException)
            {
                // Only HttpRequestException is caught here. A WebException or timeout goes to the
                // general catch and ends as null.
                PluginContext.Log.Error("Error receiving AssemblyCharts by product id.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception e)
            {
                // Only the message is logged, without the stack trace, and the exception is
                // swallowed.
                PluginContext.Log.Error(e.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            // Reached only after the general catch swallowed an exception; the finally has already
            // logged out by then.
            return null;
        }

        /// <summary>
        /// The same request-and-null pattern as GetAssemblyChartsByProductId, listing entities
        /// whose rootType is MeasureUnit.
        /// </summary>
        public async Task<List<MeasureUnit>> GetMeasureUnits()
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                // No FullLog output here, unlike the later list calls, so the raw body is never
                // logged.
                var response = await _httpClient.GetAsync(
                    $"resto/api/v2/entities/list?rootType=MeasureUnit&key={_authorizationKey}").ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                List<MeasureUnit> result = null;
                if (content != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<List<MeasureUnit>>(content);
                }

                return result;
            }
            catch (HttpRequestException)
            {
                PluginContext.Log.Error("Error receiving measure units.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Logs in before serializing, so a serialization error is caught by the general catch and
        /// the logout in finally still runs.
        /// </summary>
        public async Task<UpdateProductsResponse> UpdateProduct(UpdateProductRequest updateProductRequest)
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                var requestBody = JsonConvert.SerializeObject(updateProductRequest);
                var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Update product request body:{Environment.NewLine}{requestBody}");
                }

                // The two query flags are sent as false on every call; the method has no way to
                // set them.
                var response = await _httpClient.PostAsync(
                        $"resto/api/v2/entities/products/update?overrideFastCode=false&overrideNomenclatureCode=false&key={_authorizationKey}", content)
                    .ConfigureAwait(false);
                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // This throw is caught by the general catch in the same method, so the caller
                    // sees null and only the log keeps the status and body.
                    throw new ApiClientException($"Status code: {response.StatusCode}, message: {responseBody}.");
                }
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Update product response: {responseBody}");
                }

                UpdateProductsResponse result = null;
                // The status check repeats the one above, so only a non-null body decides here.
                if (responseBody != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<UpdateProductsResponse>(responseBody);
                }

                return result;
            }
            catch (HttpRequestException)
            {
                PluginContext.Log.Error("Error receiving measure units.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception ex)
            {
                // Swallows the non-success ApiClientException from above as well as JSON errors,
                // leaving null as the result.
                PluginContext.Log.Error(ex.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Asks for a single id with deleted products included, and returns the first element of
        /// the list.
        /// </summary>
        public async Task<Response> GetProductById(Guid id)
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                // This path starts with "/", so it resolves from the host root and ignores any
                // path in BaseUrl. DeleteProduct, GetTaxCategory and GetProductGroups build theirs
                // the same way.
                var response = await _httpClient.GetAsync(
                    $"/resto/api/v2/entities/products/list?includeDeleted=true&ids={id}&key={_authorizationKey}").ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Get product by id status code:{response.StatusCode} responsse: {content}");
                }

                List<Response> result = null;
                if (content != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<List<Response>>(content);
                }

                // An empty list from the server gives null through FirstOrDefault.
                return result.FirstOrDefault();
            }
            catch (HttpRequestException)
            {
                PluginContext.Log.Error("Error receiving product by id.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Returns the parsed response on success and null on a non-success status or a swallowed
        /// error; only HttpRequestException reaches the caller.
        /// </summary>
        public async Task<DeleteProductResponse> DeleteProduct(DeleteProductRequest deleteProductRequest)
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                var requestBody = JsonConvert.SerializeObject(deleteProductRequest);
                var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Delete product request body:{Environment.NewLine}{requestBody}");
                }

                // The delete request is a POST with the serialized request as its JSON body.
                var response = await _httpClient.PostAsync(
                    $"/resto/api/v2/entities/products/delete?key={_authorizationKey}", content).ConfigureAwait(false);
                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info(
                        $"Delete product status code:{response.StatusCode} responsse: {responseContent}");
                }

                DeleteProductResponse result = null;
                // When the status is not a success, the body is only logged, and only when FullLog
                // is on.
                if (responseContent != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<DeleteProductResponse>(responseContent);
                }

                return result;
            }
            catch (HttpRequestException)
            {
                PluginContext.Log.Error("Error delete product.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Lists entities with rootType TaxCategory and returns null on any failure other than
        /// HttpRequestException.
        /// </summary>
        public async Task<List<TaxCategoryDto>> GetTaxCategory()
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                // This root-relative path ignores any path in BaseUrl, as with the other paths
                // that start with "/".
                var response =
                    await _httpClient.GetAsync($"/resto/api/v2/entities/list?rootType=TaxCategory&key={_authorizationKey}")
                        .ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Get tax categories status code:{response.StatusCode} responsse: {content}");
                }

                List<TaxCategoryDto> result = null;
                if (content != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<List<TaxCategoryDto>>(content);
                }

                return result;
            }
            catch (HttpRequestException)
            {
                PluginContext.Log.Error("Error receiving tax categories.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Reads the full product group list in one request; there are no filter parameters.
        /// </summary>
        public async Task<List<ProductGroupDto>> GetProductGroups()
        {
            try
            {
                await AuthorizeAsync(false).ConfigureAwait(false);
                // Root-relative path, so any path in BaseUrl is dropped.
                var response =
                    await _httpClient.GetAsync($"/resto/api/v2/entities/products/group/list?key={_authorizationKey}")
                        .ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Get product groups status code:{response.StatusCode} responsse: {content}");
                }

                List<ProductGroupDto> result = null;
                if (content != null && response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<List<ProductGroupDto>>(content);
                }

                return result;
            }
            catch (HttpRequestException)
            {
                PluginContext.Log.Error("Error receiving product groups.");
                PluginContext.Operations.AddErrorMessage(
                    "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
            finally
            {
                await LogoutAsync(false).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Logs in, saves and logs out entirely on its own client with a fixed base address, so the
        /// shared key and the session are not used for these requests. Every failure is rethrown to
        /// the caller.
        /// </summary>
        public async Task<CreateProductResponse> CreateProductInChain(CreateProductRequest createProductRequest)
        {
            try
            {
                try
                {
                    var requestBody = JsonConvert.SerializeObject(createProductRequest);
                    var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                    var clientHandler = new HttpClientHandler { };

                    // This client is separate from the shared one. It is disposed only on the
                    // success path, after the logout.
                    var client = new HttpClient(clientHandler) { BaseAddress = new Uri("https://chain.example:443") };

                    // Same escaped login query as AuthorizeAsync. A failure here is not turned
                    // into false: it throws and reaches the caller.
                    var authorizeResponse = await client
                        .GetAsync(
                            $"resto/api/auth?login={Uri.EscapeDataString(Settings.Default.Login ?? "")}&pass={Uri.EscapeDataString(Settings.Default.Password ?? "")}")
                        .ConfigureAwait(false);

                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info($"AuthorizeAsync {client.BaseAddress}resto/api/auth?login={Settings.Default.Login}&pass=***");
                    }

                    var authorizeBody = await authorizeResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // The auth body goes to the user before the throw. The last catch then logs
                    // and rethrows it.
                    if (!authorizeResponse.IsSuccessStatusCode)
                    {
                        PluginContext.Operations.AddErrorMessage(authorizeBody ?? "", "SymeVo.RalreRex");
                        throw new ApiClientException(
                            $"Unable to authorize\nResponseCode: '{authorizeResponse.StatusCode}'; Reason: {authorizeResponse.ReasonPhrase}; Content: {authorizeBody}.");
                    }

                    // The key is the auth body held in a local variable, so an overlapping call
                    // cannot replace it.
                    var response = await client
                        .PostAsync($"resto/api/v2/entities/products/save?key={authorizeBody}", content);

                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info($"Create product requestBody:{Environment.NewLine}{requestBody}");
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ApiClientException($"Status code: {response.StatusCode}, message: {await response.Content.ReadAsStringAsync()}.");
                    }

                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        throw new ApiClientException(
                            $"Status code: {response.StatusCode}, Content return null or empty.");
                    }

                    var createProdResponse = JsonConvert.DeserializeObject<CreateProductResponse>(responseBody);

                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info(
                            $"Create product response:{Environment.NewLine}{JsonConvert.SerializeObject(createProdResponse)}");
                    }

                    // Logs out with the same local key before returning.
                    var logoutResponse = await client.GetAsync($"resto/api/logout?key={authorizeBody}")
                        .ConfigureAwait(false);
                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info($"LogoutAsync {client.BaseAddress}resto/api/logout?key={authorizeBody}");
                        PluginContext.Log.Info("LogoutAsync with token " + authorizeBody);
                    }

                    // A failed logout throws after the product has already been saved, so the
                    // caller gets an exception and not the response.
                    if (!logoutResponse.IsSuccessStatusCode)
                    {
                        throw new ApiClientException(
                            $"Unable to logout\nResponseCode: '{logoutResponse.StatusCode}'; Reason: {logoutResponse.ReasonPhrase}.");
                    }

                    // Disposes the client only; the handler created with it is not disposed here.
                    client.Dispose();
                    return createProdResponse;
                }

                catch (Exception ex) when (ex is HttpRequestException || ex is WebException)
                {
                    PluginContext.Log.Warn("Error create product.");
                    PluginContext.Operations.AddErrorMessage(
                        "Проверьте подключение к интернету. Не удалось отправить запрос.", "SymeVo.RalreRex");
                    throw;
                }

                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");
                    throw;
                }
            }
            finally
            {
                // This logs out the shared client, not the chain one. It uses whatever key the
                // shared field still holds, or returns false if none was ever set. It takes the
                // session first, so no other call's key is closed. The default flag lets the
                // continuation resume on the captured context.
                await _session.WaitAsync().ConfigureAwait(false);
                await LogoutAsync(true);
            }
        }
    }
}

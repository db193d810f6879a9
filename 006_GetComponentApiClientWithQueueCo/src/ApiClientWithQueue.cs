/*
 * Wraps an HttpClient so that requests made while the API is unreachable are stored in a database
 * collection and replayed later, oldest first. Every public Send overload ends in the string-body
 * Send<V>. That method runs calls one at a time through a one-slot semaphore and sets the shared
 * IsOfflineMode flag on transport failures or on success statuses. It also stores a request that
 * could not be delivered. Two timers drive the rest: the check timer sends CheckOnlineRequest even
 * while offline so that a success can restore online mode, and the queue timer replays the stored
 * requests once online. Send reports HTTP and transport failures through events and a false result
 * rather than by throwing.
 */
using Get.Component.ApiClientWithQueueComponent.DTOs;
using Get.Component.ApiClientWithQueueComponent.Enums;
using Get.Component.ApiClientWithQueueComponent.Helpers;
using Get.Common.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Component.ApiClientWithQueueComponent
{
    public class ApiClientWithQueue : IDisposable
    {
        #region Events
        /// <summary>
        /// OnOnline and OnOffline fire only when IsOfflineMode actually changes, because SetOnline
        /// and SetOffline return early when the flag already has the target value.
        /// </summary>
        public event Action OnOnline;
        public event Action OnOffline;
        /// <summary>
        /// Raised only after a pass that removed every queued item; a pass cut short by going
        /// offline, or a tick with an empty queue, does not raise it.
        /// </summary>
        public event Action OnQueueSent;

        public event Action<string> OnInfoMessage;
        public event Action<string> OnErrorMessage;
        public event Action<string> OnApiErrorExceptionMessage;
        /// <summary>
        /// Raised once per replayed item with the success flag, the item and the raw response
        /// string, since the queue timer always replays with V = string.
        /// </summary>
        public event Action<(bool, QueueRequestDto, string)> OnSentQueueRequest;

        #endregion

        #region Properties
        /// <summary>
        /// Read by both timer callbacks and by Send. While true, Send queues requests instead of
        /// sending them, unless ignoreOfflineMode is passed.
        /// </summary>
        public bool IsOfflineMode { get; private set; }
        /// <summary>
        /// Default format used wherever a request or response format is left null.
        /// </summary>
        private ConvertTypes ConvertTypes { get; }
        private DataBase Database { get; }
        private LiteDatabaseCollection<QueueRequestDto> QueueCollection { get; }
        private System.Threading.Timer CheckingTimer { get; }
        private System.Threading.Timer QueueTimer { get; }
        private HttpClient HttpClient { get; }
        private HttpClientHandler HttpClientHandler { get; }
        /// <summary>
        /// Probe request sent by the check timer; a success status on it is what returns the client
        /// to online mode.
        /// </summary>
        private QueueRequestDto CheckOnlineRequest { get; }
        /// <summary>
        /// One permit, so at most one HTTP request is in flight at a time across callers and both
        /// timers. Offline queuing happens before the wait, so it never blocks on this.
        /// </summary>
        private SemaphoreSlim Semaphore { get; }
        #endregion

        #region Constructors 
        /// <summary>
        /// The chained private constructor runs first, so the timers are already started when the
        /// collection is assigned here; their first tick is at least ten seconds away.
        /// </summary>
        public ApiClientWithQueue(string queueDataBaseFullName, string queueCollectionName,
            string baseApiUrl, QueueRequestDto checkOnlineRequest, HttpClientHandler httpClientHandler,
            AuthenticationHeaderValue authorization = null, Dictionary<string, string> defaultRequestHeaders = null,
            int requestTimeout = 180, int checkIntervalPeriod = 30, int checkIntervalDueTime = 30,
            int queueIntervalPeriod = 60, int queueIntervalDueTime = 60, ConvertTypes convertTypes = ConvertTypes.JSON) :
            this(baseApiUrl, checkOnlineRequest, httpClientHandler, authorization, defaultRequestHeaders, requestTimeout,
                checkIntervalPeriod, checkIntervalDueTime, queueIntervalPeriod, queueIntervalDueTime, convertTypes)
        {
            // Only this constructor creates Database, so Dispose closes the database only when
            // this class opened it; a collection passed in by the caller is not disposed here.
            Database = new DataBase(queueDataBaseFullName);
            QueueCollection = Database.CreateNewCollection<QueueRequestDto>(queueCollectionName);
        }

        /// <summary>
        /// Uses a collection the caller already holds instead of opening a database from a path.
        /// </summary>
        public ApiClientWithQueue(LiteDatabaseCollection<QueueRequestDto> queueCollection,
            string baseApiUrl, QueueRequestDto checkOnlineRequest, HttpClientHandler httpClientHandler,
            AuthenticationHeaderValue authorization = null, Dictionary<string, string> defaultRequestHeaders = null,
            int requestTimeout = 180, int checkIntervalPeriod = 30, int checkIntervalDueTime = 30,
            int queueIntervalPeriod = 60, int queueIntervalDueTime = 60, ConvertTypes convertTypes = ConvertTypes.JSON) :
            this(baseApiUrl, checkOnlineRequest, httpClientHandler, authorization, defaultRequestHeaders, requestTimeout,
                checkIntervalPeriod, checkIntervalDueTime, queueIntervalPeriod, queueIntervalDueTime, convertTypes)
        {
            QueueCollection = queueCollection;
        }
        private ApiClientWithQueue(string baseApiUrl, QueueRequestDto checkOnlineRequest, HttpClientHandler httpClientHandler,
            AuthenticationHeaderValue authorization = null, Dictionary<string, string> defaultRequestHeaders = null,
            int requestTimeout = 180, int checkIntervalPeriod = 30, int checkIntervalDueTime = 30,
            int queueIntervalPeriod = 60, int queueIntervalDueTime = 60, ConvertTypes convertTypes = ConvertTypes.JSON)
        {
            // Intervals are raised to at least 10 seconds and the timeout to at least 1 second.
            // For example, checkIntervalPeriod = 5 becomes 10, so the probe runs every 10 s after
            // the first due time.
            if (checkIntervalPeriod < 10)
            {
                checkIntervalPeriod = 10;
            }

            if (checkIntervalDueTime < 10)
            {
                checkIntervalDueTime = 10;
            }

            if (queueIntervalPeriod < 10)
            {
                queueIntervalPeriod = 10;
            }

            if (queueIntervalDueTime < 10)
            {
                queueIntervalDueTime = 10;
            }

            if (requestTimeout < 1)
            {
                requestTimeout = 1;
            }

            CheckOnlineRequest = checkOnlineRequest;
            ConvertTypes = convertTypes;
            // Ticks run on thread-pool threads and can overlap a previous tick that is still
            // awaiting a send; Semaphore keeps their HTTP calls sequential.
            CheckingTimer = new System.Threading.Timer(OnCheckTimedEvent, null, TimeSpan.FromSeconds(checkIntervalDueTime), TimeSpan.FromSeconds(checkIntervalPeriod));
            QueueTimer = new System.Threading.Timer(OnQueueTimedEvent, null, TimeSpan.FromSeconds(queueIntervalDueTime), TimeSpan.FromSeconds(queueIntervalPeriod));
            HttpClientHandler = httpClientHandler;
            // The handler is supplied by the caller, but Dispose disposes it together with the
            // client.
            HttpClient = new HttpClient(HttpClientHandler);
            // Relative endpoints passed to Send are resolved against this base address.
            HttpClient.BaseAddress = new Uri(baseApiUrl);
            HttpClient.Timeout = TimeSpan.FromSeconds(requestTimeout);
            if (defaultRequestHeaders != null && defaultRequestHeaders.Count > 0)
            {
                foreach (var header in defaultRequestHeaders)
                {
                    // Sent with every request; per-request headers from Send are added on top of
                    // these.
                    HttpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }

            if (authorization != null)
            {
                HttpClient.DefaultRequestHeaders.Authorization = authorization;
            }

            Semaphore = new SemaphoreSlim(1);
        }

        #endregion

        /// <summary>
        /// The probe uses putInQueue false and ignoreOfflineMode true, so it is never stored and it
        /// is sent even while offline. A success status then calls SetOnline, and a transport
        /// failure sets or keeps offline mode.
        /// </summary>
        private async void OnCheckTimedEvent(object state)
        {
            OnInfoMessage?.Invoke("Checking the connection...");

            await Send<string>(CheckOnlineRequest, putInQueue: false, ignoreOfflineMode: true);
            return;
        }

        /// <summary>
        /// While offline this only reports the backlog. Once online it replays each item without
        /// queuing it again, and it removes an item only if the client is still online after that
        /// item's send.
        /// </summary>
        private async void OnQueueTimedEvent(object state)
        {
            if (IsOfflineMode)
            {
                if (QueueCollection.Count > 0)
                {
                    OnInfoMessage?.Invoke($"Number of unsent requests in the list: {QueueCollection.Count}. Will be sent when online mode is restored.");
                }

                return;
            }

            if (QueueCollection.Count == 0)
            {
                return;
            }

            OnInfoMessage?.Invoke($"Number of unsent requests in the list: {QueueCollection.Count}");

            // Items are sorted by CreatedTicks, so they go out in the order they were first made.
            // For example, items created at ticks 300, 100 and 200 are sent as 100, 200, 300.
            foreach (var unsentRequest in QueueCollection.GetAll().OrderBy(x => x.Value.CreatedTicks))
            {
                // putInQueue false keeps a failed replay from adding a second copy; the original
                // item stays in the collection for a later tick.
                var result = await Send<string>(unsentRequest.Value, putInQueue: false);
                OnSentQueueRequest?.Invoke((result.Success, unsentRequest.Value, result.Response));

                // A transport failure during replay sets offline mode, so the pass stops and the
                // failed item and all later ones stay queued. An HTTP error status does not set
                // offline mode, so that item is still removed below.
                if (IsOfflineMode)
                {
                    return;
                }

                QueueCollection.Remove(unsentRequest.Key);
            }

            OnQueueSent?.Invoke();
        }

        #region Send With Queue object

        /// <summary>
        /// Replays a stored request whose body is already a serialized string. Only when there is a
        /// body is a null request format filled with the default, and that default is written back
        /// into the passed QueueRequestDto.
        /// </summary>
        public async Task<(bool Success, V Response)> Send<V>(QueueRequestDto queueRequest, bool putInQueue = true, bool ignoreOfflineMode = false)
        {
            string queueBodyStr = string.Empty;
            if (!string.IsNullOrWhiteSpace(queueRequest.Body))
            {
                queueRequest.ConvertRequestBodyType = queueRequest.ConvertRequestBodyType ?? ConvertTypes;
                queueBodyStr = queueRequest.Body;
            }

            return await Send<V>(queueRequest.EndPoint, queueRequest.Method, queueBodyStr, queueRequest.IsLogging, putInQueue, queueRequest.Authorization,
                queueRequest.Headers, queueRequest.ConvertRequestBodyType, queueRequest.ConvertResponseBodyType, ignoreOfflineMode);
        }

        #endregion

        #region Send With objects

        /// <summary>
        /// Serializes a typed body with the given or default format, then delegates; a null body
        /// sends no content. Serialization runs outside the delegate's try block, so its exceptions
        /// reach the caller.
        /// </summary>
        public async Task<(bool Success, V Response)> Send<T, V>(string endPoint, MethodTypes method, T body = default, bool isLogging = true, bool putInQueue = true,
            AuthenticationHeaderValue authorization = null, Dictionary<string, string> headers = null,
            ConvertTypes? convertBodyRequestType = null, ConvertTypes? convertBodyResponseType = null, bool ignoreOfflineMode = false)
        {
            var queueBodyStr = string.Empty;
            if (body != null)
            {
                convertBodyRequestType = convertBodyRequestType ?? ConvertTypes;
                queueBodyStr = SerializeObject(body, convertBodyRequestType);
            }

            return await Send<V>(endPoint, method, queueBodyStr, isLogging, putInQueue, authorization, headers,
                convertBodyRequestType, convertBodyResponseType, ignoreOfflineMode); ;
        }

        #endregion

        /// <summary>
        /// Steps run in this order. The offline check and queuing come before the semaphore, so a
        /// queued request returns at once. Formats default to ConvertTypes. A success status
        /// restores online mode and deserializes the body. Any other status raises
        /// OnApiErrorExceptionMessage and returns (false, default).
        /// </summary>
        public async Task<(bool Success, V Response)> Send<V>(string endPoint, MethodTypes method, string requestBody, bool isLogging, bool putInQueue = true,
            AuthenticationHeaderValue authorization = null, Dictionary<string, string> headers = null,
            ConvertTypes? convertBodyRequestType = null, ConvertTypes? convertBodyResponseType = null, bool ignoreOfflineMode = false)
        {
            // Records whether WaitAsync completed, so finally releases only a permit that was
            // taken; the offline early return skips the release.
            var semaphoreTaken = false;
            try
            {
                if (!ignoreOfflineMode && IsOfflineMode)
                {
                    OnInfoMessage?.Invoke($"Offline mode is enabled, the request [{endPoint}] will be queued[{putInQueue}].");

                    if (putInQueue)
                    {
                        // Stored with the original body string and the possibly null formats, so
                        // the defaults are applied again when it is replayed.
                        QueueCollection.Add(new QueueRequestDto(endPoint, method, requestBody, authorization, headers, convertBodyRequestType, convertBodyResponseType, isLogging));
                    }

                    return (false, default);
                }

                await Semaphore.WaitAsync();
                semaphoreTaken = true;

                convertBodyRequestType = convertBodyRequestType ?? ConvertTypes;
                convertBodyResponseType = convertBodyResponseType ?? ConvertTypes;
                if (isLogging)
                {
                    OnInfoMessage?.Invoke($"===> {method} REQUEST, URL: {endPoint}");
                }

                using (var request = new HttpRequestMessage(GetMethod(method), endPoint))
                {
                    if (!string.IsNullOrWhiteSpace(requestBody))
                    {
                        if (isLogging)
                        {
                            OnInfoMessage?.Invoke("===========BODY================");
                            OnInfoMessage?.Invoke(requestBody);
                            OnInfoMessage?.Invoke("===============================");
                        }

                        // The Content-Type comes from the request format. GetMediaType throws for
                        // None, so a body with format None lands in the generic catch and is
                        // reported instead of sent.
                        request.Content = new StringContent(requestBody, Encoding.UTF8, GetMediaType(convertBodyRequestType));
                    }

                    if (headers != null && headers.Count > 0)
                    {
                        foreach (var header in headers)
                        {
                            // Added to this message only, on top of the client's default headers.
                            request.Headers.Add(header.Key, header.Value);
                        }
                    }

                    if (authorization != null)
                    {
                        request.Headers.Authorization = authorization;
                    }

                    var response = await HttpClient.SendAsync(request);
                    if (isLogging)
                    {
                        OnInfoMessage?.Invoke($"<=== RESPONSE FROM SOURCE: STATUS CODE {response.StatusCode} REASON: {response.ReasonPhrase}");
                    }

                    var responseStr = await response.Content?.ReadAsStringAsync();
                    if (!string.IsNullOrWhiteSpace(responseStr))
                    {
                        if (isLogging)
                        {
                            OnInfoMessage?.Invoke("=== RESPONSE BODY === ");
                            OnInfoMessage?.Invoke(responseStr);
                            OnInfoMessage?.Invoke("=== END OF RESPONSE ====");
                        }
                    }

                    // Any 2xx status counts as proof of connectivity and restores online mode
                    // before deserializing. A deserialization error after this point is reported
                    // by the generic catch, and online mode stays restored.
                    if (response.IsSuccessStatusCode)
                    {
                        SetOnline();
                        var data = DeserializeObject<V>(responseStr, convertBodyResponseType);
                        return (true, data);
                    }

                    OnApiErrorExceptionMessage?.Invoke($"Got api response error [{response.StatusCode}]: {responseStr}");
                }
            }
            catch (WebException webEx)
            {
                // Treated as the server being unreachable: offline mode is set and the request is
                // stored if putInQueue is true.
                SetOffline(webEx.Message);

                if (putInQueue)
                {
                    QueueCollection.Add(new QueueRequestDto(endPoint, method, requestBody, authorization, headers, convertBodyRequestType, convertBodyResponseType, isLogging));
                }
            }
            catch (Exception httpEx) when (httpEx is HttpRequestException || httpEx is TaskCanceledException)
            {
                // HttpClient raises TaskCanceledException when the Timeout passes, so a timeout is
                // handled like a connection failure.
                SetOffline(httpEx.Message);

                if (putInQueue)
                {
                    QueueCollection.Add(new QueueRequestDto(endPoint, method, requestBody, authorization, headers, convertBodyRequestType, convertBodyResponseType, isLogging));
                }
            }
            catch (Exception re)
            {
                // Other failures, such as an unsupported method or format or a deserialization
                // error, are only reported. The request is not queued and IsOfflineMode is not
                // changed.
                OnApiErrorExceptionMessage?.Invoke($"Got {re.GetType().Name} in {nameof(Send)}: \n{re}");
            }
            finally
            {
                if (semaphoreTaken)
                {
                    Semaphore.Release();
                }
            }

            // Reached after a non-success status or any caught exception.
            return (false, default);
        }

        /// <summary>
        /// A null format falls back to ConvertTypes. JSON uses Newtonsoft, XML uses the XmlHelper
        /// extension, and None throws.
        /// </summary>
        public string SerializeObject<T>(T obj, ConvertTypes? convertType = null)
        {
            convertType = convertType ?? ConvertTypes;

            string result;
            if (convertType.HasValue)
            {
                switch (convertType.Value)
                {
                    case ConvertTypes.JSON:
                        result = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
                        break;
                    case ConvertTypes.XML:
                        result = obj.SerializeObject();
                        break;
                    default:
                        throw new Exception($"Usupported convert type: {convertType}");
                }
            }
            else
            {
                throw new Exception($"Usupported convert type: {convertType}");
            }

            return result;
        }

        /// <summary>
        /// When V is string, the raw body is returned whatever the format, so the probe and the
        /// queue replay never deserialize. With None, the result is default(V) and the body is not
        /// read; for example, DeserializeObject&lt;int&gt;("5", ConvertTypes.None) returns 0.
        /// </summary>
        public V DeserializeObject<V>(string responseStr, ConvertTypes? convertType = null)
        {
            convertType = convertType ?? ConvertTypes;
            if (typeof(V) == typeof(string))
            {
                return (V)(object)responseStr;
            }

            V result;
            if (convertType.HasValue)
            {
                switch (convertType.Value)
                {
                    case ConvertTypes.None:
                        result = default;
                        break;
                    case ConvertTypes.JSON:
                        result = Newtonsoft.Json.JsonConvert.DeserializeObject<V>(responseStr);
                        break;
                    case ConvertTypes.XML:
                        result = responseStr.DeserializeObject<V>();
                        break;
                    default:
                        throw new Exception($"Usupported convert body type: {convertType}");
                }
            }
            else
            {
                throw new Exception($"Usupported convert body type: {convertType}");
            }

            return result;
        }

        /// <summary>
        /// PATCH is created from its method name; any value outside the five enum members throws,
        /// and Send's generic catch reports it.
        /// </summary>
        private HttpMethod GetMethod(MethodTypes method)
        {
            HttpMethod httpMethod;
            if (method == MethodTypes.GET)
            {
                httpMethod = HttpMethod.Get;
            }
            else if (method == MethodTypes.POST)
            {
                httpMethod = HttpMethod.Post;
            }
            else if (method == MethodTypes.PUT)
            {
                httpMethod = HttpMethod.Put;
            }
            else if (method == MethodTypes.DELETE)
            {
                httpMethod = HttpMethod.Delete;
            }
            else if (method == MethodTypes.PATCH)
            {
                httpMethod = new HttpMethod("PATCH");
            }
            else
            {
                throw new Exception($"Usupported method type: {method}");
            }

            return httpMethod;
        }

        /// <summary>
        /// Only JSON and XML have a media type, so a request body cannot be sent with format None.
        /// </summary>
        private string GetMediaType(ConvertTypes? convertBodyTypes)
        {
            string contentType;
            if (convertBodyTypes.HasValue)
            {
                switch (convertBodyTypes.Value)
                {
                    case ConvertTypes.JSON:
                        contentType = "application/json";
                        break;
                    case ConvertTypes.XML:
                        contentType = "application/xml";
                        break;
                    default:
                        throw new Exception($"Usupported convert body type: {convertBodyTypes}");
                }
            }
            else
            {
                throw new Exception($"Usupported convert body type: {convertBodyTypes}");
            }

            return contentType;
        }

        /// <summary>
        /// OnErrorMessage and OnOffline are raised before the flag is set, so a handler that reads
        /// IsOfflineMode still sees false. Further failures while already offline raise nothing.
        /// </summary>
        private void SetOffline(string exMessage)
        {
            if (this.IsOfflineMode)
            {
                return;
            }

            OnErrorMessage?.Invoke($"Got web exception in {nameof(this.Send)}: " + exMessage);
            OnOffline?.Invoke();
            IsOfflineMode = true;
        }

        /// <summary>
        /// OnOnline is raised before the flag is cleared, so its handlers still see IsOfflineMode
        /// as true.
        /// </summary>
        private void SetOnline()
        {
            if (!IsOfflineMode)
            {
                return;
            }

            OnOnline?.Invoke();
            IsOfflineMode = false;
        }

        /// <summary>
        /// Database is null when a collection was passed in, so that collection remains the
        /// caller's to close.
        /// </summary>
        public void Dispose()
        {
            HttpClientHandler?.Dispose();
            // Disposing the timers stops further ticks but does not wait for a callback that is
            // already awaiting a send.
            CheckingTimer?.Dispose();
            QueueTimer?.Dispose();
            HttpClient?.Dispose();
            Database?.Dispose();
        }
    }
}

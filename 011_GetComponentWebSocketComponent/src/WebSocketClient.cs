/*
 * Keeps one process-wide JSON-RPC 2.0 connection over a ClientWebSocket. It sends requests,
 * answers incoming calls through JsonRpcHandler, and hands replies back to callers who poll for
 * them by request id. GetInstance builds the single client, and its constructor starts two timers:
 * one checks the socket and reconnects through StartWs, the other drops replies nobody collected.
 * StartWs connects and launches ReceiveMessages, which joins frames into text and passes each
 * message to OnMessage. OnMessage either runs the call and writes back the result, or stores the
 * reply in CallBackDataList, where GetCallBackDataAsync picks it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Get.Component.JsonRpc.Handler;

namespace Get.Component.WebSocketComponent
{
    public class WebSocketClient : IDisposable
    {
        #region Static part

        /// <summary>
        /// Guards only the creation of _instance in GetInstance.
        /// </summary>
        private static readonly object Locker = new object();

        private static WebSocketClient _instance;

        #endregion

        #region Private static fields

        private static ClientWebSocket _webSocket;

        private static JsonRpcHandler _jsonRpcHandler;

        /// <summary>
        /// Count of one, so at most one SendAsync runs at a time. ClientWebSocket allows only one
        /// outstanding send, and both Send and the reply path in OnMessage write to the same
        /// socket.
        /// </summary>
        private static readonly SemaphoreSlim SendLocker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Holds 0 or 1 and is set with Interlocked in ConnectionCheck, so a timer tick that
        /// arrives while an earlier check still awaits StartWs returns at once.
        /// </summary>
        private int _connectionCheckRunning;


        #endregion

        #region Properties

        public bool IsConnected { get; private set; }

        /// <summary>
        /// True while the check timer runs on the reconnect schedule; it lets TrySetReconnecting
        /// and TryRemoveReconnecting change the timer only on a transition.
        /// </summary>
        private bool IsReconnecting { get; set; }

        private Timer CheckConnectionTimer { get; }
        
        private Timer DeleteOldCallBacksTimer { get; }

        private string WebSocketUrl { get; }

        private string WebSocketSenderName { get; }

        /// <summary>
        /// Replies keyed by request id, each stamped with its arrival time. Timer callbacks, the
        /// receive loop and waiting callers all touch it under a lock on the dictionary.
        /// </summary>
        private Dictionary<Guid, (object CallBackData, DateTime StartTime)> CallBackDataList { get; }

        private WebSocketClientOptions Options { get; }
        
        #endregion

        #region Events

        public event ConnectionChangedEventHandler? ConnectionChanged;
        public delegate void ConnectionChangedEventHandler(bool isConnected);

        public event LogInfoEventHandler? LoggingInfo;

        public delegate void LogInfoEventHandler(string logMessage);

        public event LogErrorEventHandler? LoggingError;

        public delegate void LogErrorEventHandler(string logMessage, Exception exception);

        public event EventHandler? OnStartWsError;

        #endregion

        #region Public methods

        /// <summary>
        /// Double-checked locking: the first call builds the client, attaches the given handlers
        /// and starts connecting in the background. Later calls return the same object and ignore
        /// all their arguments, options included. The client is not yet connected when this
        /// returns.
        /// </summary>
        public static WebSocketClient GetInstance(
            WebSocketClientOptions options,
            ConnectionChangedEventHandler connectionHandler = null,
            LogInfoEventHandler infoHandler = null,
            LogErrorEventHandler errorHandler = null,
            EventHandler startWsErrorHandler = null)
        {
            if (_instance == null)
            {
                lock (Locker)
                {
                    if (_instance == null)
                    {
                        _instance = new WebSocketClient(options);

                        if (connectionHandler != null)
                        {
                            _instance.ConnectionChanged += connectionHandler;
                        }

                        if (infoHandler != null)
                        {
                            _instance.LoggingInfo += infoHandler;
                        }

                        if (errorHandler != null)
                        {
                            _instance.LoggingError += errorHandler;
                        }

                        if (startWsErrorHandler != null)
                        {
                            _instance.OnStartWsError += startWsErrorHandler;
                        }
                        
                        _instance.LoggingInfo?.Invoke(
                            $@"WebSocket client constructed!
Options: {JsonSerializer.Serialize(options)}");
                        
                        // StartWs is not awaited; the continuation runs only when the task faults,
                        // and reports each inner exception through LoggingError.
                        Task.Run(_instance.StartWs)
                            .ContinueWith(task =>
                            {
                                if (task.Exception != null)
                                {
                                    // В случае ошибки вызываем обработчик
                                    foreach (var ex in task.Exception.InnerExceptions)
                                    {
                                        _instance.LoggingError?.Invoke($@"Unhandled exception in StartWs: {
                                            ex.Message}", ex);
                                    }
                                }
                            }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                }
            }

            return _instance;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Both timers start here, before any socket exists, and ConnectionCheck returns early
        /// while _webSocket is null. The cleanup timer first fires after CallBackLifeTime and then
        /// repeats at that same interval.
        /// </summary>
        private WebSocketClient(WebSocketClientOptions options)
        {
            Options = options;
            // The handler is static, so building a new client after Dispose replaces the handler
            // that every instance of this type uses.
            _jsonRpcHandler = new JsonRpcHandler(options.Assembly);
            WebSocketUrl = options.WebSocketUrl;
            WebSocketSenderName = options.WebSocketServerSenderName;
            CallBackDataList = new Dictionary<Guid, (object CallBackData, DateTime StartTime)>();
            CheckConnectionTimer = new Timer(
                ConnectionCheck,
                null,
                options.CeckConnectionDueTime,
                options.CeckConnectionPeriod);
            DeleteOldCallBacksTimer = new Timer(
                DeleteOldCallBacks,
                null,
                options.CallBackLifeTime,
                options.CallBackLifeTime);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each call disposes the previous socket and connects a fresh one, because a
        /// ClientWebSocket can be connected only once. On success it raises ConnectionChanged(true)
        /// and starts the receive loop on a long-running task without awaiting it. On any failure
        /// it switches the check timer to the reconnect schedule, and the next tick calls StartWs
        /// again.
        /// </summary>
        private async Task StartWs()
        {
            try
            {
                LoggingInfo?.Invoke($@"Try connect to websocket by url: {WebSocketUrl}");

                _webSocket?.Dispose();

                // Cleared without raising ConnectionChanged; ConnectionCheck compares against the
                // value it saved beforehand to report the drop.
                IsConnected = false;

                _webSocket = new ClientWebSocket();

                await _webSocket.ConnectAsync(new Uri(WebSocketUrl), CancellationToken.None);

                IsConnected = true;
                
                ConnectionChanged?.Invoke(true);
                
                Task.Factory.StartNew(ReceiveMessages, TaskCreationOptions.LongRunning);
            }
            catch (WebSocketException wsException)
            {
                LoggingError?.Invoke($@"Got web socket connection error in StartWs", wsException);
                TrySetReconnecting();
            }
            catch (Exception ex)
            {
                LoggingError?.Invoke($@"Got internal error in StartWs", ex);
                TrySetReconnecting();
            }
        }

        /// <summary>
        /// Runs until the socket leaves the Open state or a receive fails. A message may arrive in
        /// several frames, and each frame is read into the same 4096-byte buffer and decoded before
        /// the next read overwrites it.
        /// </summary>
        private async Task ReceiveMessages()
        {
            try
            {
                var buffer = new byte[4096];
                WebSocketReceiveResult result = null;

                while (_webSocket.State == WebSocketState.Open)
                {
                    result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

                    var messageBuilder = new StringBuilder();
                    var decoder = Encoding.UTF8.GetDecoder();
                    // Sized for a full 4096-byte piece, so decoding one piece never overflows the
                    // array.
                    var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                    // One decoder serves all pieces, so a multi-byte UTF-8 character split
                    // across two pieces stays whole.
                    messageBuilder.Append(chars, 0,
                        decoder.GetChars(buffer, 0, result.Count, chars, 0, result.EndOfMessage));
                    while (!result.EndOfMessage)
                    {
                        result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        messageBuilder.Append(chars, 0,
                            decoder.GetChars(buffer, 0, result.Count, chars, 0, result.EndOfMessage));
                    }

                    var receivedMessage = messageBuilder.ToString();
                    // Awaited, so the next message is not read until this one is handled,
                    // including the whole time a call spends in ProcessMessageAsync.
                    await OnMessage(receivedMessage);

                    // The close frame's text still went through OnMessage above. Answering the
                    // close moves the socket out of Open, which ends the loop without switching to
                    // the reconnect schedule, so the next regular check finds the closed socket.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing",
                            CancellationToken.None);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingError?.Invoke($@"Got exception in ReceiveMessages", ex);
                // IsConnected is cleared and reported only if it was true, so a connection already
                // reported as down raises no second ConnectionChanged(false).
                TrySetReconnecting();
                if (IsConnected)
                {
                    IsConnected = false;
                    ConnectionChanged?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// A JSON object with a top-level "method" member is treated as an incoming call; all
        /// other text is treated as a reply to one of our requests.
        /// </summary>
        private async Task OnMessage(string receivedMessage)
        {
            try
            {
                // A fresh id for each message; it goes to ProcessMessageAsync and into the
                // OutOfMemoryException log entry, and is not tied to the socket.
                var connectionId = Guid.NewGuid();
                
                if (IsRequest(receivedMessage))
                {
                    // The skip list is matched as substrings anywhere in the raw message, not
                    // against the method member, so a name that appears inside params also
                    // suppresses the log.
                    if (Options.UnloggingServerRequestMethodsNames.All(x => !receivedMessage.Contains(x)))
                    {
                        LoggingInfo?.Invoke($@"
 ************************************** 
 {WebSocketSenderName} => {Options.Source} : 
 ************************************** 
 {receivedMessage}
 ************************************** 
 ");
                    }
                    
                    var jsonObject = _jsonRpcHandler.GetRequestInfo(receivedMessage);
                    
                    var resultJson = string.Empty;

                    // Only OutOfMemoryException becomes an error reply. Any other exception from
                    // the handler reaches the outer catch and is logged, and the caller of that
                    // request gets no answer.
                    try
                    {
                        resultJson = await _jsonRpcHandler
                            .ProcessMessageAsync(jsonObject, connectionId);
                    }
                    catch (OutOfMemoryException outOfMemoryException)
                    {
                        LoggingError?.Invoke($"[{nameof(OutOfMemoryException)}] REQUEST FROM CONNECTION " +
                            $"{connectionId}: {receivedMessage}", outOfMemoryException);

                        resultJson = GetExceptionJson(nameof(OutOfMemoryException), jsonObject.requestId,
                            jsonObject.method);
                    }

                    var buffer = Encoding.UTF8.GetBytes(resultJson);
                    
                    // This filter is also matched against the incoming request text rather than
                    // against resultJson, so it selects by the call's method name.
                    if (Options.UnloggingResponseMethodsNames.All(x => !receivedMessage.Contains(x)))
                    {
                        LoggingInfo?.Invoke($@"
 ************************************** 
 {Options.Source} => {WebSocketSenderName} : 
 ************************************** 
 {resultJson}
 ************************************** 
 ");
                    }

                    // If the socket closed while the call ran, the result is dropped and nothing
                    // is logged.
                    if (_webSocket.State == WebSocketState.Open)
                    {
                        await SendLocker.WaitAsync();
                        try
                        {
                            await _webSocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, true,
                                CancellationToken.None);
                        }
                        finally
                        {
                            SendLocker.Release();
                        }
                        return;
                    }
                }
                else
                {
                    if (Options.UnloggingServerResponseTexts.All(x => !receivedMessage.Contains(x)))
                    {
                        LoggingInfo?.Invoke($@"
 ************************************** 
 {WebSocketSenderName} => {Options.Source} : 
 ************************************** 
 {receivedMessage}
 ************************************** 
 ");
                    }

                    // For duplicate replies with the same requestId, the first one and its arrival
                    // time are kept; later copies are ignored until that entry is collected or
                    // aged out.
                    var callBackData = _jsonRpcHandler.GetResponseInfo(receivedMessage);

                    lock (CallBackDataList)
                    {
                        if (!CallBackDataList.ContainsKey(callBackData.requestId))
                        {
                            CallBackDataList.Add(callBackData.requestId,
                                (callBackData.result, DateTime.Now));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingError?.Invoke($@"Got exception in OnMessage", ex);
            }
        }

        /// <summary>
        /// Text that is not valid JSON makes JsonDocument.Parse throw and so counts as a reply. A
        /// JSON array, or an object without a method member, also counts as a reply.
        /// </summary>
        private static bool IsRequest(string message)
        {
            try
            {
                using var document = JsonDocument.Parse(message);
                return document.RootElement.ValueKind == JsonValueKind.Object &&
                       document.RootElement.TryGetProperty("method", out _);
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes replies older than CallBackLifeTime, and runs itself every CallBackLifeTime, so
        /// an unclaimed reply lives between one and two lifetimes. With the default minute, a reply
        /// stored ten seconds after a sweep survives the next sweep (arrival plus one minute is
        /// still ten seconds ahead) and is removed at the sweep after that.
        /// </summary>
        private void DeleteOldCallBacks(object state)
        {
            try
            {
                lock (CallBackDataList)
                {
                    if (CallBackDataList is { Count: > 0 })
                    {
                        // The ToList copy is needed because removing entries while still
                        // enumerating the dictionary's own query would throw.
                        var oldCallBacks = CallBackDataList.Where(x =>
                            x.Value.StartTime.Add(Options.CallBackLifeTime) < DateTime.Now).ToList();

                        if (oldCallBacks is not { Count: >= 0 })
                        {
                            return;
                        }

                        foreach (var oldCallBackData in oldCallBacks)
                        {
                            CallBackDataList.Remove(oldCallBackData.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingError?.Invoke($@"Got exception in DeleteOldCallBacks", ex);
            }
        }

        /// <summary>
        /// async void because Timer takes a void callback. Every exception is caught below, since
        /// an async void method has no task that could carry it to a caller.
        /// </summary>
        private async void ConnectionCheck(object obj)
        {
            // Exchange returns the old value, so only the tick that flips 0 to 1 proceeds; the
            // finally block sets the flag back to 0.
            if (Interlocked.Exchange(ref _connectionCheckRunning, 1) == 1)
            {
                return;
            }

            try
            {
                if (_webSocket == null)
                {
                    return;
                }

                if (_webSocket.State != WebSocketState.Open)
                {
                    TrySetReconnecting();

                    // The log shows at most the first 40 characters of the URL; a 50-character URL
                    // prints as its first 40 characters followed by '...'.
                    LoggingInfo?.Invoke($"Connection status to websocket: '{
                        (WebSocketUrl.Length > 40 ? WebSocketUrl.Substring(0, 40) + "..." : WebSocketUrl)
                    }' => LOST:(");

                    LoggingInfo?.Invoke("Trying to reconnect...");

                    // Saved before StartWs, which clears IsConnected silently. A failed reconnect
                    // after a working connection therefore still raises ConnectionChanged(false),
                    // while further failed attempts raise nothing.
                    var wasConnected = IsConnected;
                    await StartWs();

                    // _webSocket now refers to the socket that StartWs just created.
                    if (_webSocket.State == WebSocketState.Open)
                    {
                        TryRemoveReconnecting();
                        
                        if (!IsConnected)
                        {
                            IsConnected = true;
                            ConnectionChanged?.Invoke(true);
                        }
                        
                        LoggingInfo?.Invoke("Connection to websocket server successful restored:)");
                    }
                    else if (wasConnected)
                    {
                        IsConnected = false;
                        ConnectionChanged?.Invoke(false);
                    }
                }
                else
                {
                    // An open socket restores the normal check schedule and sets IsConnected again
                    // if an earlier failure had cleared it.
                    TryRemoveReconnecting();
                    
                    if (!IsConnected)
                    {
                        IsConnected = true;
                        ConnectionChanged?.Invoke(true);
                    }

                    if (Options.IsNeedExtendedLogging)
                    {
                        LoggingInfo?.Invoke(
                            $@"Connection status to websocket: '{
                                                (WebSocketUrl.Length > 40 ? WebSocketUrl.Substring(0, 40) + "..." : WebSocketUrl)
                                            }' [{_webSocket.State}] => OK");
                    }
                }
            }
            catch (Exception ex)
            {
                if (IsConnected)
                {
                    IsConnected = false;
                    ConnectionChanged?.Invoke(false);
                }

                LoggingError?.Invoke($@"Got exception in ConnectionCheck", ex);
            }
            finally
            {
                Interlocked.Exchange(ref _connectionCheckRunning, 0);
            }
        }

        /// <summary>
        /// Switches back to the check due time and period; does nothing when already on the normal
        /// schedule.
        /// </summary>
        private void TryRemoveReconnecting()
        {
            if (IsReconnecting)
            {
                CheckConnectionTimer.Change(Options.CeckConnectionDueTime, Options.CeckConnectionPeriod);
                IsReconnecting = false;
            }
        }

        /// <summary>
        /// Timer.Change restarts the countdown, so calling it only on a transition keeps repeated
        /// failures from pushing the next reconnect attempt further away.
        /// </summary>
        private void TrySetReconnecting()
        {
            if (!IsReconnecting)
            {
                CheckConnectionTimer.Change(Options.ReconnectDueTime, Options.ReconnectPeriod);
                IsReconnecting = true;
            }
        }

        #endregion

        #region Request handlers

        /// <summary>
        /// Returns the new request id, or Guid.Empty when nothing was sent: the socket is not open,
        /// RpcRequestConstructor rejects the method or params, or the send fails. Before StartWs
        /// first assigns the socket, the null access also lands in the catch and yields Guid.Empty.
        /// Unlike the other filters, this skip list is compared to methodName exactly.
        /// </summary>
        public async Task<Guid> Send<T>(string methodName, T sentObject, bool fullLogging = false)
        {
            try
            {
                //Чтоб не спамить в логе ошибками
                if (_webSocket.State != WebSocketState.Open)
                {
                    return Guid.Empty;
                }

                var objectToSent = new RpcRequestConstructor<T>(methodName, sentObject);

                if (Options.UnloggingRequestMethodsNames.All(x => x != methodName))
                {
                    LoggingInfo?.Invoke($@"
 ************************************** 
 {Options.Source} => {WebSocketSenderName} {
                        (fullLogging
                            ? $@"
 ************************************** 
 {objectToSent.JsonRequest}"
                            : $"[{methodName}], requestId: {objectToSent.Id}")}
 ************************************** 
 ");
                }

                var buffer = Encoding.UTF8.GetBytes(objectToSent.JsonRequest);

                await SendLocker.WaitAsync();
                try
                {
                    await _webSocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text,
                        true, CancellationToken.None);
                }
                finally
                {
                    SendLocker.Release();
                }
                // The id is returned only after the frame was written. A reply that arrives before
                // the caller starts polling waits in CallBackDataList.
                return objectToSent.Id;
            }
            catch (Exception ex)
            {
                LoggingError?.Invoke($@"Got exception in Send:", ex);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Combines Send with polling for the reply. Returns default when no reply with a non-null
        /// result arrives within AwaitingCallBackSeconds; conversion failures are logged and
        /// rethrown.
        /// </summary>
        public async Task<TCallBackData> SendAndGetCallbackDataAsync<TObjectToSend, TCallBackData>(string methodName, TObjectToSend sentObject, bool fullLogging = false)
        {
            try
            {
                var callBackGuid = await Send(methodName, sentObject, fullLogging);

                return await GetCallBackDataAsync<TCallBackData>(callBackGuid);
            }
            catch (Exception ex)
            {
                LoggingError?.Invoke($@"Got exception in SendAndGetCallbackDataAsync", ex);
                throw;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Polls every 500 ms until the reply appears or AwaitingCallBackSeconds have passed since
        /// the call; with the default 20 seconds that is at most about 40 checks. The entry is
        /// removed once found, so each reply is returned to only one caller.
        /// </summary>
        private async Task<T> GetCallBackDataAsync<T>(Guid guid)
        {
            var startRequestTime = DateTime.Now;

            (object CallBackData, DateTime StartTime)? callBackData = null;

            do
            {
                await Task.Delay(500);

                lock (CallBackDataList)
                {
                    if (CallBackDataList.TryGetValue(guid, out var getCallBackData))
                    {
                        if (Options.IsNeedExtendedLogging)
                        {
                            LoggingInfo?.Invoke($"Callback {guid} received.");
                        }
                        
                        CallBackDataList.Remove(guid);
                        callBackData = getCallBackData;
                        break;
                    }
                }
            }
            while (startRequestTime.AddSeconds(Options.AwaitingCallBackSeconds) > DateTime.Now);

            if (callBackData?.CallBackData is null)
            {
                return default;
            }

            var callback = callBackData.Value.CallBackData;

            // A reply held as a JsonElement is deserialized with Options.JsonOptions, which stays
            // null unless SetJsonSerializerOptions was called. Any other object is returned if it
            // already is a T; otherwise InvalidCastException is thrown.
            if (callback is JsonElement element)
            {
                return JsonSerializer.Deserialize<T>(element, Options.JsonOptions);
            }
            
            if (callback is T rawData)
            {
                return rawData;
            }

            throw new InvalidCastException($"Cannot cast callback data to type {typeof(T).FullName}");
        }
        
        /// <summary>
        /// Builds a JSON-RPC error reply by joining strings, with errorCode inserted unquoted so it
        /// stays a number. Title OutOfMemoryException and method m give
        /// {"jsonrpc":"2.0","error":{"code":-27666,"message":"OutOfMemoryException","data":"In
        /// method 'm'"},"id":"&lt;requestId&gt;"}.
        /// </summary>
        private static string GetExceptionJson(string errorTitle, Guid requestId,
            string method, string errorCode = "-27666")
        {
            return @$"{
                    "{\"jsonrpc\":\"2.0\",\"error\":" +
                    "{\"code\":" + errorCode +
                    ",\"message\":\"" + errorTitle +
                    "\",\"data\":\"In method \'" + method + "\'\"}," +
                    "\"id\":\"" + requestId + "\"}"
                }";
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Stops both timers and the socket, then clears _instance so the next GetInstance builds a
        /// new client with new options and handlers.
        /// </summary>
        public void Dispose()
        {
            CheckConnectionTimer?.Dispose();
            DeleteOldCallBacksTimer?.Dispose();
            _webSocket?.Dispose();
            _instance = null;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Get.Component.WebSocketComponent
{
    /// <summary>
    /// Fluent settings for the client. They are read when the client is built and later on every
    /// timer tick and message, so the Set calls also take effect after construction.
    /// </summary>
    public class WebSocketClientOptions
    {
        /// <summary>
        /// Сборка, откуда будут браться методы для вызова
        /// </summary>
        [JsonIgnore]
        public Assembly Assembly { get; }
        
        /// <summary>
        /// Url websocket сервера для подключения
        /// </summary>
        public string WebSocketUrl { get; }

        /// <summary>
        /// Имя подключённого вебсокет источника. Например IIKO, ECR и так далее...
        /// </summary>
        public string WebSocketServerSenderName { get; }

        /// <summary>
        /// Время между попытками переподключения клиента к серверу (если ошибка подключения)
        /// </summary>
        public TimeSpan ReconnectPeriod { get; }

        /// <summary>
        /// Период повторения проверки подключения к вебсокет серверу
        /// </summary>
        public TimeSpan CeckConnectionPeriod { get; }

        /// <summary>
        /// Время в секундах, которое отдаём на получение обратного вызова по отправленному запросу.
        /// </summary>
        public int AwaitingCallBackSeconds { get; private set; }

        /// <summary>
        /// Время, которое могут храниться неусаспешно обработанные колбэки. Значение по-умолчанию 1 минута
        /// </summary>
        public TimeSpan CallBackLifeTime { get; private set; }

        /// <summary>
        /// Список названий методов для исходящих запросов, которые не будут использоваться в логгировании
        /// </summary>
        public List<string> UnloggingRequestMethodsNames { get; private set; }

        /// <summary>
        /// Список названий методов для обратных вызовов по входящим запросам, которые не будут использоваться в логгировании
        /// </summary>
        public List<string> UnloggingResponseMethodsNames { get; private set; }

        /// <summary>
        /// Список названий методов для входящих запросов, которые не будут использоваться в логгировании
        /// </summary>
        public List<string> UnloggingServerRequestMethodsNames { get; private set; }

        /// <summary>
        /// Список текстов входящих ответов сервера на исходящие запросы, которые не будут использоваться в логгировании
        /// </summary>
        public List<string> UnloggingServerResponseTexts { get; private set; }

        /// <summary>
        /// Источник сообщения на сервер - для красоты логирования
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        /// Отступ перед проверкой состояния подключения к вебсокет серверу
        /// </summary>
        public TimeSpan CeckConnectionDueTime { get; private set; }
        
        /// <summary>
        /// Отступ перед проверкой переподключения к вебсокет серверу
        /// </summary>
        public TimeSpan ReconnectDueTime { get; private set; }

        /// <summary>
        /// Флаг необходимости расширенного логгирования
        /// </summary>
        public bool IsNeedExtendedLogging { get; private set; }

        /// <summary>
        /// Опции для десериализации объектов из сообщений
        /// </summary>
        [JsonIgnore]
        public JsonSerializerOptions JsonOptions { get; private set; }
        
        /// <summary>
        /// Настройки clientWebSocket
        /// </summary>
        public WebSocketClientOptions(
            Assembly assembly,
            string webSocketUrl,
            string webSocketServerSenderName,
            TimeSpan checkConnectionPeriod,
            TimeSpan reconnectPeriod,
            string source = "IIKO",
            int awaitCallBackSeconds = 20)
        {
            Assembly = assembly;
            WebSocketUrl = webSocketUrl;
            WebSocketServerSenderName = webSocketServerSenderName;
            CeckConnectionPeriod = checkConnectionPeriod;
            // The first check waits one full period unless SetDueTime changes the delay.
            CeckConnectionDueTime = checkConnectionPeriod;
            ReconnectPeriod = reconnectPeriod;
            // Reconnect attempts likewise wait one period before the first try unless
            // SetReconnectDueTime changes it.
            ReconnectDueTime = reconnectPeriod;
            UnloggingRequestMethodsNames = new List<string>();
            UnloggingResponseMethodsNames = new List<string>();
            UnloggingServerRequestMethodsNames = new List<string>();
            UnloggingServerResponseTexts = new List<string>();
            Source = source;
            AwaitingCallBackSeconds = awaitCallBackSeconds;
            CallBackLifeTime = TimeSpan.FromMinutes(1);
            // Extended logging is on by default, which logs a line on every successful connection
            // check.
            IsNeedExtendedLogging = true;
        }

        public WebSocketClientOptions SetJsonSerializerOptions(JsonSerializerOptions jsonSerializerOptions)
        {
            JsonOptions = jsonSerializerOptions;
            return this;
        }

        public WebSocketClientOptions SetNeedExtendedLogging(bool isNeedExtendedLogging)
        {
            IsNeedExtendedLogging = isNeedExtendedLogging;
            return this;
        }

        public WebSocketClientOptions SetDueTime(TimeSpan dueTime)
        {
            CeckConnectionDueTime = dueTime;
            return this;
        }

        public WebSocketClientOptions SetReconnectDueTime(TimeSpan dueTime)
        {
            ReconnectDueTime = dueTime;
            return this;
        }

        public WebSocketClientOptions SetSourceName(string source)
        {
            Source = source;
            return this;
        }

        /// <summary>
        /// Request and response filters share one list object, so a later change to that list
        /// affects both.
        /// </summary>
        public WebSocketClientOptions SetUnloggingMethods(List<string> unloggingMethodsNames)
        {
            UnloggingRequestMethodsNames = unloggingMethodsNames;
            UnloggingResponseMethodsNames = unloggingMethodsNames;
            return this;
        }

        public WebSocketClientOptions SetUnloggingRequestMethods(List<string> unloggingMethodsNames)
        {
            UnloggingRequestMethodsNames = unloggingMethodsNames;
            return this;
        }

        public WebSocketClientOptions SetUnloggingResponseMethods(List<string> unloggingMethodsNames)
        {
            UnloggingResponseMethodsNames = unloggingMethodsNames;
            return this;
        }

        public WebSocketClientOptions SetUnloggingServerRequestMethods(List<string> unloggingMethodsNames)
        {
            UnloggingServerRequestMethodsNames = unloggingMethodsNames;
            return this;
        }

        public WebSocketClientOptions SetUnloggingServerResponseMethods(List<string> unloggingTexts)
        {
            UnloggingServerResponseTexts = unloggingTexts;
            return this;
        }

        /// <summary>
        /// Clamped to 5..300 seconds; for example 2 becomes 5 and 600 becomes 300. The constructor
        /// value is not clamped.
        /// </summary>
        public WebSocketClientOptions SetAwaitingCallBackSeconds(int seconds)
        {
            switch (seconds)
            {
                case > 300:
                    seconds = 300;
                    break;
                case < 5:
                    seconds = 5;
                    break;
            }

            AwaitingCallBackSeconds = seconds;
            return this;
        }

        /// <summary>
        /// Clamped to between 1 minute and 1 hour; for example 30 seconds becomes 1 minute. This
        /// value also sets the sweep timer's period.
        /// </summary>
        public WebSocketClientOptions SetCallBackLifeTime(TimeSpan timeSpan)
        {
            if (timeSpan.TotalHours > 1)
            {
                timeSpan = TimeSpan.FromHours(1);
            }
            else if (timeSpan.TotalMinutes < 1)
            {
                timeSpan = TimeSpan.FromMinutes(1);
            }

            CallBackLifeTime = timeSpan;
            return this;
        }
    }
}

/*
 * Holds what is needed to send an HTTP request later: method, endpoint, body already serialized to
 * a string, per-request authorization and headers, request and response formats, and the logging
 * flag. CreatedTicks is set to the current UTC ticks whenever an instance is created, and its
 * setter can overwrite that value.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Get.Component.ApiClientWithQueueComponent.Enums;

namespace Get.Component.ApiClientWithQueueComponent.DTOs
{
    public class QueueRequestDto
    {
        public QueueRequestDto() { }
        public QueueRequestDto(string endPoint, MethodTypes method, string requestBody = "",
            AuthenticationHeaderValue authorization = null, Dictionary<string, string> headers = null,
            ConvertTypes? convertBodyRequestType = null, ConvertTypes? convertBodyResponseType = null,
            bool isLogging = true)
        {
            Method = method;
            Body = requestBody;
            EndPoint = endPoint;
            Authorization = authorization;
            Headers = headers;
            ConvertRequestBodyType = convertBodyRequestType;
            ConvertResponseBodyType = convertBodyResponseType;
            IsLogging = isLogging;
        }
        public MethodTypes Method { get; set; }
        public string EndPoint { get; set; }
        public string Body { get; set; }
        public AuthenticationHeaderValue Authorization { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        /// <summary>
        /// Null means the client's default format is applied when the request is sent.
        /// </summary>
        public ConvertTypes? ConvertRequestBodyType { get; set; }
        public ConvertTypes? ConvertResponseBodyType { get; set; }
        public bool IsLogging { get; set; }
        /// <summary>
        /// When the request was made (UTC ticks); the queue is resent in this order.
        /// </summary>
        public long CreatedTicks { get; set; } = DateTime.UtcNow.Ticks;
    }
}

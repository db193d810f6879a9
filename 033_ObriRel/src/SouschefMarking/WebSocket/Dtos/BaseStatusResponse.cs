/*
 * Common websocket reply carrying a status and an error message.
 */
using System;
using System.Text.Json.Serialization;

namespace ObriRel.SouschefMarking.WebSocket.Dtos
{
    public class BaseStatusResponse
    {
        private const string SuccessStatus = "OK";

        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Success means Status equals "OK" ignoring case, so "ok" also passes. Otherwise the
        /// server's ErrorMessage is returned, and it may be null. A null Status counts as failure.
        /// </summary>
        public bool IsSuccess(out string errorMessage)
        {
            if (string.Equals(Status, SuccessStatus, StringComparison.InvariantCultureIgnoreCase))
            {
                errorMessage = string.Empty;
                return true;
            }
            else
            {
                errorMessage = ErrorMessage;
                return false;
            }
        }
    }
}

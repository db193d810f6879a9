/*
 * Builds error responses: both short overloads end in the string overload, which writes {"error":
 * message} as UTF-8 JSON with the given status and closes the response.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Services.Server
{
    /// <summary>
    /// Ends a request with an error status and a JSON body {error}.
    /// </summary>
    public static class HttpListenerContextExtensions
    {
        /// <summary>
        /// The message is the enum name, e.g. 404 gives {"error":"NotFound"}.
        /// </summary>
        public static Task SetErrorResponseBody(this HttpListenerContext context, HttpStatusCode statusCode)
            => context.SetErrorResponseBody(statusCode.ToString(), statusCode);

        /// <summary>
        /// Any exception becomes a 500 carrying its message.
        /// </summary>
        public static Task SetErrorResponseBody(this HttpListenerContext context, Exception exception)
            => context.SetErrorResponseBody(exception.Message, HttpStatusCode.InternalServerError);

        public static async Task SetErrorResponseBody(this HttpListenerContext context, string message, HttpStatusCode statusCode)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error = message }));
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            // Closing ends the response, so callers must write nothing after this call.
            context.Response.Close();
        }
    }
}

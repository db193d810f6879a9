/*
 * Sends JSON POST requests to a web service at the configured BaseUrl and turns its replies into
 * typed response objects. Each public method chooses a token, calls the shared Request helper with
 * a method path followed by that token, then checks both the HTTP status and the Status field of
 * the parsed reply. Request lets no exception escape: any failure comes back as BadRequest with
 * the innermost exception message, which sends the caller into its error branch. The _token field
 * is shared between calls and supplies the Authorization header.
 */
using SymeVo.FensaRix.DTOs;
using SymeVo.FensaRix.Enums;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace SymeVo.FensaRix
{
    internal class ApiClient
    {
        /// <summary>
        /// When true, every request body and full response body is written to the plugin log.
        /// </summary>
        private readonly bool _logging = Properties.Settings.Default.FullLogging;

        private readonly string _baseUrl = Properties.Settings.Default.BaseUrl;

        /// <summary>
        /// Clamps the configured timeout to at least 5 seconds: a setting of 3 gives 5, while 30
        /// stays 30.
        /// </summary>
        private readonly int _timeout = Properties.Settings.Default.RequestTimOutPerSeconds < 5
            ? 5
            : Properties.Settings.Default.RequestTimOutPerSeconds;

        /// <summary>
        /// Sent as the Authorization header. The order-type methods overwrite it before each call,
        /// and a non-empty token argument to Request also replaces it.
        /// </summary>
        private string _token = string.Empty;

        /// <summary>
        /// Returns the HTTP status paired with the raw response text. Every exception is caught
        /// here, so callers only ever see a status, with BadRequest standing for any failure.
        /// </summary>
        private KeyValuePair<HttpStatusCode, string> Request<T>(string apiMethodUrl, T requestObject, string token = "")
        {
            try
            {
                string requestBody = JsonConvert.SerializeObject(requestObject);
                var request = (HttpWebRequest)WebRequest.Create(_baseUrl + apiMethodUrl);

                request.Method = "POST";
                // Takes _token as it stands at this moment, before the token argument is examined
                // below.
                request.Headers.Add(HttpRequestHeader.Authorization, _token);
                request.Accept = "application/json";
                request.ContentType = "application/json";
                // Converts seconds to the milliseconds HttpWebRequest expects, so 5 seconds
                // becomes 5000.
                request.Timeout = (int)TimeSpan.FromSeconds(_timeout).TotalMilliseconds;
                // Uses the UTF-8 byte count rather than the string length, because non-ASCII
                // characters take several bytes and a character count would understate the body
                // length.
                request.ContentLength = Encoding.UTF8.GetByteCount(requestBody);

                // A non-empty token is stored for the Authorization header of later requests. The
                // default value "" leaves _token unchanged.
                if (!string.IsNullOrEmpty(token))
                {
                    _token = token;
                }

                // Keeps only the segment before the first slash for log headings, so
                // "GuestInfo/abc" is logged as "GuestInfo" without the token.
                string apiMethodName = apiMethodUrl.Split('/')[0];

                if (_logging)
                {
                    PluginContext.Log.Info($"========== REQUEST [{apiMethodName}] ==========");
                    PluginContext.Log.Info($"========== BODY ==========\n{requestBody}");
                }

                using (var requestStream = request.GetRequestStream())
                {
                    // Writes exactly the number of bytes declared in ContentLength above.
                    requestStream.Write(Encoding.UTF8.GetBytes(requestBody), 0, Encoding.UTF8.GetByteCount(requestBody));
                }
                // HttpWebRequest throws WebException for error status codes, so reaching the
                // following lines normally means the server answered with a success status.
                var responce = (HttpWebResponse)request.GetResponse();
                string responceBody;
                using (var r = new StreamReader(responce.GetResponseStream(), Encoding.UTF8))
                {
                    responceBody = r.ReadToEnd();
                }
                responce.Close();

                if (_logging)
                {
                    PluginContext.Log.Info($"========== RESPONSE [{apiMethodName}][STATUS:{responce.StatusCode}] ==========\n{responceBody}");
                }

                return new KeyValuePair<HttpStatusCode, string>(responce.StatusCode, responceBody);
            }
            catch (HttpRequestException e)
            {
                PluginContext.Log.Error($"[HttpRequestException]: {e}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(e));
            }
            catch (WebException e)
            {
                PluginContext.Log.Error($"[WebException]: {e}");
                var responseBody = string.Empty;
                // The server's error body is read here only so that it can be logged. It is not
                // returned.
                if (e.Response != null)
                {
                    var responce = (HttpWebResponse)e.Response;
                    using (var stream = responce.GetResponseStream())
                    {
                        using (var r = new StreamReader(stream, Encoding.UTF8))
                        {
                            responseBody = r.ReadToEnd();
                        }
                    }
                    PluginContext.Log.Info($"========== ERROR RESPONSE [STATUS:{responce.StatusCode}] ==========\n{responseBody}");
                }

                // A 405 reply while BaseUrl uses plain http gets an extra warning advising HTTPS.
                if (e.Message.Contains("(405)") && Properties.Settings.Default.BaseUrl.Contains("http:"))
                {
                    PluginContext.Log.Warn(
                        "An error occurred while trying to registration plugin. " +
                        "Please use HTTPS instead of HTTP. Unexpected character encountered while parsing value.");
                }
                // The value returned is the innermost exception message, not the response body
                // read above.
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(e));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[Exception]: {e}");
                return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, GetInnerException(e));
            }
        }

        /// <summary>
        /// Follows InnerException down to the deepest one. For a WebException wrapping an
        /// IOException that wraps a SocketException, it returns the SocketException message.
        /// </summary>
        private string GetInnerException(Exception ex)
        {
            if (ex.InnerException != null)
            {
                return GetInnerException(ex.InnerException);
            }
            return ex.Message;
        }

        /// <summary>
        /// Looks up a guest by identifier using the token for the given order type. It returns the
        /// parsed reply on success and null when the service reports an unknown error carrying its
        /// card-not-found text. Any other outcome throws.
        /// </summary>
        internal IdentifyResponse Identify(string identificator, Guid orderType)
        {
            _token = TokensConfigManager.GetToken(orderType);
            // The token is placed in the URL path and is also read from _token for the
            // Authorization header.
            var responce = Request("GuestInfo/" + _token, new IdentifyRequest(identificator));
            if (responce.Key == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<IdentifyResponse>(responce.Value);
                if (result.Status == StatusCode.Success)
                {
                    return result;
                }
                else if (result.Status == StatusCode.UnknowError && result.ErrorMessage.Contains("Карта не найдена"))
                {
                    return null;
                }
                else
                {
                    // An OK status with a non-success Status throws and includes the full raw
                    // reply.
                    throw new Exception("An error occurred while trying to identify.\n" + responce.Value);
                }
            }
            // A non-OK status comes from Request's failure path, so the value is parsed as an
            // ErrorResponse and its Status and ErrorMessage go into the exception.
            var err = JsonConvert.DeserializeObject<ErrorResponse>(responce.Value);
            throw new Exception($"An error occurred while trying to identify.[{err.Status}]\n{err.ErrorMessage}");
        }

        /// <summary>
        /// Asks the service for a discount calculation. It follows the same token, status and
        /// Status checks as Identify, but has no null result.
        /// </summary>
        internal WriteOffResponse Calculate(WriteOffRequest writeOffRequest, Guid orderType)
        {
            _token = TokensConfigManager.GetToken(orderType);
            var responce = Request("GetDiscount/" + _token, writeOffRequest);
            if (responce.Key == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<WriteOffResponse>(responce.Value);
                if (result.Status == StatusCode.Success)
                {
                    return result;
                }
                else
                {
                    throw new Exception("An error occurred while trying to calculate.\n" + responce.Value);
                }
            }
            var err = JsonConvert.DeserializeObject<ErrorResponse>(responce.Value);
            throw new Exception($"An error occurred while trying to calculate.[{err.Status}]\n{err.ErrorMessage}");
        }

        /// <summary>
        /// Reports a closed order using the order-type token. Success returns the reply; every
        /// other outcome throws.
        /// </summary>
        internal PurchaseResponse AddPurchase(PurchaseRequest purchaseRequest, Guid orderType)
        {
            _token = TokensConfigManager.GetToken(orderType);
            var responce = Request("CloseOrder/" + _token, purchaseRequest);
            if (responce.Key == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<PurchaseResponse>(responce.Value);
                if (result.Status == StatusCode.Success)
                {
                    return result;
                }
                else
                {
                    throw new Exception("An error occurred while trying to add purchase.\n" + responce.Value);
                }
            }
            var err = JsonConvert.DeserializeObject<ErrorResponse>(responce.Value);
            throw new Exception($"An error occurred while trying to add purchase.[{err.Status}]\n{err.ErrorMessage}");
        }

        /// <summary>
        /// Reports a returned order. It has the same flow as AddPurchase and also logs the failing
        /// value before parsing it.
        /// </summary>
        internal CancelPurchaseResponse CancelPurchase(CancelPurchaseRequest purchaseRequest, Guid orderType)
        {
            _token = TokensConfigManager.GetToken(orderType);
            var responce = Request("ReturnOrder/" + _token, purchaseRequest);
            if (responce.Key == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<CancelPurchaseResponse>(responce.Value);
                if (result.Status == StatusCode.Success)
                {
                    return result;
                }
                else
                {
                    throw new Exception("An error occurred while trying to cancel purchase.\n" + responce.Value);
                }
            }
            // Serializing a string again wraps it in quotes and escapes it, which keeps line
            // breaks on a single log line.
            PluginContext.Log.Info("Response: " + JsonConvert.SerializeObject(responce.Value));
            var err = JsonConvert.DeserializeObject<ErrorResponse>(responce.Value);
            throw new Exception($"An error occurred while trying to cancel purchase.[{err.Status} ]\n{err.ErrorMessage}");
        }

        /// <summary>
        /// Uses the default token instead of an order-type token, both in the URL and as Request's
        /// token argument, so _token holds the default token after the call.
        /// </summary>
        internal Response RegistrationPlugin(RegistrationRequest registrationRequest)
        {
            var responce = Request("RegistrationPlugin/" + TokensConfigManager.GetDefaultToken(), registrationRequest, TokensConfigManager.GetDefaultToken());
            if (responce.Key == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<Response>(responce.Value);
                if (result.Status == StatusCode.Success)
                {
                    return result;
                }
                else
                {
                    throw new Exception("An error occurred while trying to registration plugin.\n" + responce.Value);
                }
            }
            var err = JsonConvert.DeserializeObject<ErrorResponse>(responce.Value);
            throw new Exception($"An error occurred while trying to registration plugin.[{err.Status} ]\n{err.ErrorMessage}");
        }

        /// <summary>
        /// Sends product and category data under the default token. It follows the same flow and
        /// token handling as RegistrationPlugin.
        /// </summary>
        internal Response SendProducts(SendProductsRequest sendProductsRequest)
        {
            var responce = Request("UpdateProductsAndCategories/" + TokensConfigManager.GetDefaultToken(), sendProductsRequest, TokensConfigManager.GetDefaultToken());
            if (responce.Key == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<Response>(responce.Value);
                if (result.Status == StatusCode.Success)
                {
                    return result;
                }
                else
                {
                    throw new Exception("An error occurred while trying to send products.\n" + responce.Value);
                }
            }
            var err = JsonConvert.DeserializeObject<ErrorResponse>(responce.Value);
            throw new Exception($"An error occurred while trying to send products.[{err.Status} ]\n{err.ErrorMessage}");
        }
    }
}

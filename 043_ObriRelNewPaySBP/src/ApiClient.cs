/*
 * Wraps one HttpClient for the payment service's REST API. The constructor fixes the base address,
 * timeout and two auth headers. The two private Request overloads send a GET or a JSON POST and
 * turn transport failures into a (status, text) pair. The internal operation methods block on
 * those tasks and map the pair to a DTO or an exception. A 200 with a success code returns, known
 * error texts raise TokenException after an operator message, and anything else raises Exception
 * with the response text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ObriRel.NewPaySBP.DTOs;
using ObriRel.NewPaySBP.Exceptions;
using ObriRel.NewPaySBP.Helpers;
using ObriRel.NewPaySBP.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.NewPaySBP
{
	public class ApiClient : IDisposable
	{
		/// <summary>
		/// One client serves every request, so the headers added in the constructor go out on each
		/// GET and POST, and Dispose releases it.
		/// </summary>
		readonly HttpClient _httpClient;
		/// <summary>
		/// Read once when the instance is built, so later changes to the setting do not affect an
		/// existing client.
		/// </summary>
		readonly bool _logging = Settings.Default.FullLogging;

		public ApiClient(string url)
		{
			var baseUrl = url.Last().Equals('/') ? url : $"{url}/";
			_httpClient = new HttpClient
			{
				BaseAddress = new Uri(baseUrl),
				Timeout = new TimeSpan(TimeSpan.TicksPerSecond * Settings.Default.RequestTimOutPerSeconds),
			};
			_httpClient.DefaultRequestHeaders.Add("api-key", Settings.Default.ApiKey);
			_httpClient.DefaultRequestHeaders.Add("user-token", Settings.Default.PosToken);
		}


		#region Requests
		/// <summary>
		/// The GET overload. Failures caught below do not propagate; they come back as BadRequest
		/// with the innermost exception message as the body, which the operation methods then
		/// search.
		/// </summary>
		async Task<KeyValuePair<HttpStatusCode, string>> Request(string apiMethodName)
		{
			try
			{
				if (_logging)
					PluginContext.Log.Info($"========== REQUEST [{apiMethodName}] ==========");
				// A null method name becomes an empty path, which requests the base address
				// itself.
				var response = await _httpClient.GetAsync(apiMethodName ?? "");
				string result = await response.Content.ReadAsStringAsync();
				if (_logging)
					PluginContext.Log.Info($"========== RESPONSE [{apiMethodName}][STATUS:{response.StatusCode}] ==========" +
						(!string.IsNullOrEmpty(result) ? ($"\n{result}") : string.Empty));
				return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, result);
			}
			catch (HttpRequestException ex) when (ex.Message.Contains("Невозможно разрешить удаленное имя"))
			{
				// The filter matches the localized message raised when the host name cannot be
				// resolved. Only this case shows an operator message, and it must stay above the
				// unfiltered catch, which would otherwise take every HttpRequestException.
				PluginContext.Operations.AddErrorMessage($"Некорректный URL для запроса {apiMethodName} в конфигурационном файле плагина NewPay. Исправьте URL и попробуйте еще раз.", "NewPay SBP");
				PluginContext.Log.Info($"[HttpRequestException]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
			catch (HttpRequestException ex)
			{
				PluginContext.Log.Info($"[HttpRequestException]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
			catch (WebException ex)
			{
				PluginContext.Log.Info($"[WebException]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
			catch (Exception ex)
			{
				PluginContext.Log.Info($"[Exception]: {ex}");
				// The catch-all also covers the TaskCanceledException that HttpClient raises on
				// timeout, so a timeout also reaches callers as BadRequest.
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
		}
		/// <summary>
		/// The POST overload serializes the body with default Json.NET settings and handles
		/// failures the same way as the GET overload.
		/// </summary>
		async Task<KeyValuePair<HttpStatusCode, string>> Request<T>(string apiMethodName, T requestObject)
		{
			try
			{
				var requestObjectStr = JsonConvert.SerializeObject(requestObject);

				if (_logging)
				{
					string header = string.Empty;
					// Only header names are logged; each value is replaced by *** so the key and
					// token do not reach the log.
					foreach (var h in _httpClient.DefaultRequestHeaders)
					{
						header += $"\n{h.Key} : ***";
					}
					PluginContext.Log.Info($"========== REQUEST [{apiMethodName}] ==========");
					if (!string.IsNullOrEmpty(header))
						PluginContext.Log.Info($"========== Headers =========={header}");
					PluginContext.Log.Info($"========== BODY ==========\n{requestObjectStr}");
				}

				var content = new StringContent(requestObjectStr, Encoding.UTF8, "application/json");
				var response = await _httpClient.PostAsync(apiMethodName ?? "", content);
				string result = await response.Content.ReadAsStringAsync();
				if (_logging)
					PluginContext.Log.Info($"========== RESPONSE [{apiMethodName}][STATUS:{response.StatusCode}] ==========" +
						(!string.IsNullOrEmpty(result) ? ($"\n{result}") : string.Empty));
				return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, result);
			}
			catch (HttpRequestException ex) when (ex.Message.Contains("Невозможно разрешить удаленное имя"))
			{
				PluginContext.Operations.AddErrorMessage($"Некорректный URL для запроса {apiMethodName}. Исправьте URL в конфигурационном файле плагина NewPay.", "NewPay SBP");
				PluginContext.Log.Info($"[HttpRequestException]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
			catch (HttpRequestException ex)
			{
				PluginContext.Log.Info($"[HttpRequestException]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
			catch (WebException ex)
			{
				PluginContext.Log.Info($"[WebException]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
			catch (Exception ex)
			{
				PluginContext.Log.Info($"[Exception]: {ex}");
				return new KeyValuePair<HttpStatusCode, string>(HttpStatusCode.BadRequest, ExceptionHelper.GetInnerException(ex));
			}
		}
		#endregion


		/// <summary>
		/// Blocks the calling thread on the POST and returns the parsed response only when the
		/// status is 200 and the body's code is Success.
		/// </summary>
		internal QrResponse GetQr(QrRequest qrRequest)
		{
			var response = Request<QrRequest>("api/so/operation/create", qrRequest).Result;
			// Only HTTP 200 bodies are parsed. Every other status falls through to the URL check
			// or the generic exception below.
			if (response.Key == HttpStatusCode.OK)
			{
				var result = JsonConvert.DeserializeObject<QrResponse>(response.Value);
				// A null result skips this branch and then fails on ErrorMessage below with a
				// NullReferenceException rather than a TokenException.
				if (result?.Code == ResponseStatusTypes.Success)
				{
					return result;
				}
				else if (result.ErrorMessage.Contains("Неверный ключ"))
				{
					// Error texts are matched by substring in a fixed order, so a message
					// containing both phrases is reported as a bad API key.
					PluginContext.Operations.AddErrorMessage("Некорректный API-Ключ. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect API Key");
				}
				else if (result.ErrorMessage.Contains("Не найден филиал"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный POS-Токен. Исправьте конфигурационный файл плагина NewPay.", "NewPay SBP");
					throw new TokenException("Incorrect POS Token");
				}
				else
					throw new Exception($"An error occurred while trying to refund.\n[{result.ErrorCode}] - {result.ErrorMessage}.{result.ErrorCodeDescription}");
			}
			else if (response.Value.Contains("Невозможно разрешить удаленное имя"))
			{
				// A non-200 result whose body holds the unresolved-name text comes from the
				// Request catch blocks, because they put the innermost message in the body.
				PluginContext.Operations.AddErrorMessage("Некорректный URL для отправки запросов. Исправьте конфигурационный файл плагина NewPay.", "NewPay SBP");
				throw new UrlException("Incorrect URL.");
			}
			// Every other non-200 result, including timeouts and 4xx/5xx replies, ends here with
			// the raw body in the message.
			throw new Exception($"An error occurred while trying to get QR.\n{response.Value}");
		}

		/// <summary>
		/// Sends a GET with the sale token in the query string. Its error handling follows the same
		/// ladder as GetQr.
		/// </summary>
		internal StatusResponse GetState(string saleToken)
		{
			var response = Request($"operation/result?sale_token={saleToken}").Result;
			if (response.Key == HttpStatusCode.OK)
			{
				var result = JsonConvert.DeserializeObject<StatusResponse>(response.Value);
				if (result?.Code == ResponseStatusTypes.Success)
				{
					return result;
				}
				else if (result.ErrorMessage.Contains("Неверный ключ"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный API-Ключ. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect API Key");
				}
				else if (result.ErrorMessage.Contains("Не найден филиал"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный POS-Токен. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect POS Token");
				}
				else
					throw new Exception($"An error occurred while trying to refund.\n[{result.ErrorCode}] - {result.ErrorMessage}.{result.ErrorCodeDescription}");
			}
			else if (response.Value.Contains("Невозможно разрешить удаленное имя"))
			{
				PluginContext.Operations.AddErrorMessage("Некорректный URL для проверки статуса оплаты по QR. Исправьте конфигурационный файл плагина NewPay.", "NewPay SBP");
				throw new UrlException("Incorrect URL.");
			}
			throw new Exception($"An error occurred while trying to get state.\n{response.Value}");
		}

		/// <summary>
		/// Returns null both on success and when the body deserializes to null, such as the literal
		/// "null". Failures are always thrown, so callers can only treat a normal return as
		/// success.
		/// </summary>
		internal Response ReturnPayment(string saleToken, string qrSbp)
		{
			var response = Request("api/so/operation/return", new ReturnPaymentRequest(saleToken)).Result;
			if (response.Key == HttpStatusCode.OK)
			{
				var result = JsonConvert.DeserializeObject<Response>(response.Value);
				if (result == null || result.Code == ResponseStatusTypes.Success)
				{
					return null;
				}
				else if (result.ErrorMessage.Contains("Неверный ключ"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный API-Ключ. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect API Key");
				}
				else if (result.ErrorMessage.Contains("Не найден филиал"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный POS-Токен. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect POS Token");
				}
				else
					throw new Exception($"An error occurred while trying to refund.\n[{result.ErrorCode}] - {result.ErrorMessage}.{result.ErrorCodeDescription}");
			}
			// Unlike GetQr and GetState, this method has no unresolved-name branch, so every
			// non-200 result throws a plain Exception.
			throw new Exception($"An error occurred while trying to refund.\n{response.Value}");
		}

		/// <summary>
		/// Posts a cancel request for the sale token. On success it returns the parsed response,
		/// unlike ReturnPayment, which returns null.
		/// </summary>
		internal Response CancelPayment(string saleToken)
		{
			var response = Request("api/so/operation/cancel", new CancelPaymentRequest(saleToken)).Result;
			if (response.Key == HttpStatusCode.OK)
			{
				var result = JsonConvert.DeserializeObject<Response>(response.Value);
				if (result?.Code == ResponseStatusTypes.Success)
				{
					return result;
				}
				else if (result.ErrorMessage.Contains("Неверный ключ"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный API-Ключ. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect API Key");
				}
				else if (result.ErrorMessage.Contains("Не найден филиал"))
				{
					PluginContext.Operations.AddErrorMessage("Некорректный POS-Токен. Исправьте конфигурационный файл плагина NewPay", "NewPay SBP");
					throw new TokenException("Incorrect POS Token");
				}
				else
					throw new Exception($"An error occurred while trying to refund.\n[{result.ErrorCode}] - {result.ErrorMessage}.{result.ErrorCodeDescription}");
			}
			throw new Exception($"An error occurred while trying to refund.\n{response.Value}");
		}


		public void Dispose()
		{
			_httpClient?.Dispose();
		}
	}
}

/*
 * Wraps the loyalty service's HTTP API: each public method picks a relative path and a request
 * body, calls the shared private Request, and most of them deserialize the returned JSON into a
 * DTO. Request serializes the body to JSON and sends it by POST or GET through one HttpClient. The
 * constructor builds that client with the base address, timeout and Authorization header from
 * settings. Request logs or shows a message to the cashier for the failures it catches and then
 * returns null. The public methods block on Request through Result, so callers get synchronous
 * values. A null return can mean a failed request, a 404 or 401 answer, or an empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using SymeVo.Sydafen.Exceptions;
using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Sydafen.Models.Enums;
using SymeVo.Sydafen.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace SymeVo.Sydafen.Models.Api
{
	public class SydafenApiClient : IDisposable
	{
		#region private fields and constructor

		/// <summary>
		/// Prefix used in every log line and exception message written by this client.
		/// </summary>
		private const string _source = nameof(SydafenApiClient);

		/// <summary>
		/// Request compares its method argument against these two strings to choose between
		/// PostAsync and GetAsync.
		/// </summary>
		private const string _post = "POST";
		private const string _get = "GET";

		private readonly TimeSpan _timeOut;
		private readonly HttpClient _httpClient;
		/// <summary>
		/// Token and endpoint are read from settings once, when the instance is created, so later
		/// settings changes only affect new clients.
		/// </summary>
		private readonly string _token = Settings.Default.SydafenApiToken;
		private readonly string _endpoint = Settings.Default.Endpoint;

		public SydafenApiClient()
		{
			// A zero setting falls back to 30 seconds, so 0 gives a 30 s timeout while 45 gives 45
			// s.
			var timeout = Settings.Default.RequestsTimeoutFromSec == 0 ? 30 : Settings.Default.RequestsTimeoutFromSec;
			_timeOut = TimeSpan.FromSeconds(timeout);

			_httpClient = new HttpClient(new HttpClientHandler())
			{
				BaseAddress = new Uri(_endpoint),
				Timeout = _timeOut
			};

			// The token is sent as the bare header value, with no scheme prefix.
			_httpClient.DefaultRequestHeaders.Add("Authorization", _token);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Returns the response body on success and null after a 401, after a 404 without an HTML
		/// page, or after any exception caught below. A null data argument still serializes, to the
		/// JSON text null, but GET requests ignore the content.
		/// </summary>
		private async Task<string> Request(string uri, string method, object data = null)
		{
			try
			{
				var url = _httpClient.BaseAddress.AbsoluteUri + uri;
				var request = JsonConvert.SerializeObject(data);

				var content = new StringContent(request, Encoding.UTF8, "application/json");

				PluginContext.Log.Info($"[{_source}] - Request [{method}]: {url}");

				if (Settings.Default.FullLog)
				{
					// The order methods put the token in the body, so it is masked before the body
					// is logged: {"token":"abc",...} is logged as {"token":"***",...}.
					var loggedRequest = string.IsNullOrEmpty(_token) || request == null ? request : request.Replace(_token, "***");
					PluginContext.Log.Info($"[{_source}] - Request body: {loggedRequest}");
				}

				HttpResponseMessage response;

				// Only "POST" and "GET" are handled; any other method throws into the generic
				// catch and ends as null.
				if (method == _post)
				{
					response = await _httpClient.PostAsync(url, content);
				}
				else if (method == _get)
				{
					response = await _httpClient.GetAsync(url);
				}
				else
				{
					throw new Exception($"[{_source}] - API method not found. Uri: {uri}, method: {method}");
				}

				// The body is read before the status checks so that it can be logged and searched
				// for the HTML marker below.
				var responseBody = response.Content.ReadAsStringAsync().Result;

				if (Settings.Default.FullLog && !string.IsNullOrEmpty(responseBody))
				{
					PluginContext.Log.Info($"[{_source}] - Response: {responseBody}");
				}

				// A 404 that carries an HTML page is treated as a wrong base URL and shown to the
				// cashier before the exception reaches the generic catch. A 404 with any other
				// body returns null without a message.
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					if (responseBody.Contains("<!DOCTYPE html>")) // StatusCode 404 вернётся если Post/Get-запрос сделаем по неверному Url
					{
						PluginContext.Operations.AddErrorMessage(
							"Проверьте корректность url в конфигурационном файле",
							"Sydafen Plugin",
							TimeSpan.FromSeconds(15));

						throw new Exception($"[{_source}] - StatusCode: {response.StatusCode}: {response.Content}");
					}

					return null;
				}

				// On 401 the cashier sees a token warning, and null is returned to the
				// caller rather than the body.
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					PluginContext.Operations.AddErrorMessage(
						"Проверьте корректность токена в конфигурационном файле",
						"Sydafen Plugin",
						TimeSpan.FromSeconds(15));

					return null;

				}
				else if (!response.IsSuccessStatusCode)
        {
					// Other non-success codes are thrown to the generic catch, so
					// ExceptionHandler.ApiErrorHandle sees them and the caller still gets null.
					throw new Exception($"{response.StatusCode} {response.Content}");
				}
				else
				{
					PluginContext.Log.Info($"[{_source}] - Response status code: {response.StatusCode}");
				}
				
				return responseBody;
			}
			catch (HttpRequestException httpRequestEx)
			{
				// Connection failures land here and show a connectivity message that has no
				// display duration argument.
				PluginContext.Log.Error("Got error in SydafenApiClient.", httpRequestEx);

				PluginContext.Operations.AddErrorMessage(
					"Ошибка, при поптыке отправить запрос. Проверьте подключение к интернету.",
					"Sydafen Plugin");

				return null;
			}
			catch (Exception ex)
			{
				// вывод/логирование ошибок (если это ошибка валидации данных, то выведется мсг на кассе)
				ExceptionHandler.ApiErrorHandle(ex);

				// This catch also receives the exceptions thrown above for an HTML 404, an unknown
				// method or a non-success code, and HttpClient timeouts, which surface as
				// TaskCanceledException.
				PluginContext.Log.Error("Got error in SydafenApiClient.", ex);

				return null;
			}
		}

		#endregion

		#region public methods for Fx

		/// <summary>Отправка информации о товарах</summary>
		public string SendProductsInfo(List<ProductInfo> products) => Request("v2/integrations/iiko/add/products", _post, products)?.Result;

		/// <summary>Отправка информации о товарах, которых нет в стоп-листе</summary>
		public void SendRemainingProducts(StopList stopList) => _ = Request("v2/integrations/iiko/allowed/product", _post, stopList)?.Result;

		/// <summary>Отправка информации об оплате по карте</summary>
		public string SendPaymentInfo(PaymentInfo paymentInfo, string payType)
		{
			string result = null;

			// An unknown pay type, including Chop, sends no request and returns null. A null
			// result, as from a failed request, is shown to staff.
			switch (payType)
			{
				case SydafenBonusType.Bonus:
					result = Request("v1/bonus/pay", _post, paymentInfo)?.Result;
					break;
				case SydafenBonusType.BonusDiscount:
					result = Request("v1/bonus_discount/pay", _post, paymentInfo)?.Result;
					break;
				case SydafenBonusType.Discount:
					result = Request("v1/discount/pay", _post, paymentInfo)?.Result;
					break;
			}

			// The message includes the card number so staff can tell which payment failed.
			if (result == null)
			{
				PluginContext.Operations.AddErrorMessage($"Не удалось отправить в Sydafen оплату по карте {paymentInfo.CardNumber}", "Sydafen Plugin", TimeSpan.FromSeconds(15));
			}

			return result;
		}

		/// <summary>Получение информации о бонусах по карте</summary>
		public PaymentResponse GetPaymentByCard(PaymentDiscount paymentDiscount, string payType)
		{
			string result = null;

			// Pay types map to the same routes as SendPaymentInfo, but to calc instead of pay. An
			// unknown type sends nothing and returns null without a message.
			switch (payType)
			{
				case SydafenBonusType.Bonus:
					result = Request("v1/bonus/calc", _post, paymentDiscount)?.Result;
					break;
				case SydafenBonusType.BonusDiscount:
					result = Request("v1/bonus_discount/calc", _post, paymentDiscount)?.Result;
					break;
				case SydafenBonusType.Discount:
					result = Request("v1/discount/calc", _post, paymentDiscount)?.Result;
					break;
			}

			if (string.IsNullOrEmpty(result)) return null;

			return JsonConvert.DeserializeObject<PaymentResponse>(result);
		}

		/// <summary>Запрос на получение информации по карте</summary>
		public SydafenClient GetClient(string cardNumber)
		{
			// The card number goes both into the query string and into the body.
			var result = Request("v1/client_phone" + $"?card_num={cardNumber}", _post, new CardRequest(cardNumber))?.Result;

			if (string.IsNullOrEmpty(result)) return null;

			return JsonConvert.DeserializeObject<SydafenClient>(result);
		}

		public SydafenCardInfo GetUserCards(string phoneNumber)
		{
			// The first character is dropped whenever the number contains a plus, so "+12345"
			// becomes "12345".
			phoneNumber = phoneNumber.Contains("+") ? phoneNumber.Substring(1) : phoneNumber;

			var result = Request("v1/client", _post, new PhoneRequest(phoneNumber))?.Result;

			if (string.IsNullOrEmpty(result)) return null;

			// The service answers with a list, and only its first card is used; an empty list
			// yields null.
			var resultList = JsonConvert.DeserializeObject<List<SydafenCardInfo>>(result);
			
			if (resultList == null) return null;

			return resultList.FirstOrDefault();
		}

		/// <summary>Запрос на получение данных по карте, как по цифровой, так и по uuid-шнику</summary>
		public SydafenCardInfo GetCardInfoByCardNumber(string cardNumber)
		{
			var result = Request("v1/card", _post, new CardRequest(cardNumber))?.Result;

			if (string.IsNullOrEmpty(result)) return null;

			return JsonConvert.DeserializeObject<SydafenCardInfo>(result);
		}

		/// <summary>Метод получения данных по карте (в том числе и по startSum). Необходим для закрытия неоплаченных заказов.</summary>
		public SydafenCardData GetCardDataByNumberOrId(string cardId = null, string cardNumber = null)
		{
			// A card id takes precedence over a number: cardId "abc" gives "v1/bonus?card_id=abc".
			// If both are null, the query ends with an empty card_number.
			var url = cardId != null ? "v1/bonus" + $"?card_id={cardId}" : "v1/bonus" + $"?card_number={cardNumber}";

			var result = Request(url, _get)?.Result;

			if (string.IsNullOrEmpty(result)) return null;

			return JsonConvert.DeserializeObject<SydafenCardData>(result);
		}

		#region FxOrders

		/// <summary> Метод получения FxOrders из Sydafen </summary>
		public List<SydafenOrder> GetFxOrders()
		{
			var endPoint = "v2/orders/list";
			// Order requests carry the token in the body as well as in the header; Request masks
			// it in full logs.
			var response = Request(endPoint, _post, new SydafenTokenRequest(_token)).Result;
			return string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<List<SydafenOrder>>(response);
		}

		/// <summary>Метод отправки FxOrder из плагина в Sydafen</summary>
		public SydafenOrder SendUpdateByOrder(SydafenOrder fxOrder)
        {
			var endpoint = "v2/orders";
			// The server's version of the order is returned, or null if the request failed or the
			// body was empty.
			var response = Request(endpoint, _post, new FxOrderRequest(fxOrder, _token)).Result;
			return string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<SydafenOrder>(response);
		}

		/// <summary> Метод запроса обновления FxOrders из Sydafen</summary>
		public SydafenOrder GetUpdate()
        {
			var endpoint = "v2/orders/update";
			var response = Request(endpoint, _post, new SydafenTokenRequest(_token)).Result;
			return string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<SydafenOrder>(response);
		}

		#endregion

		#endregion

		#region for Dispose method

		public void Dispose()
        {
			// After disposal, the shared HttpClient can't send, so this instance must not be used
			// again.
			_httpClient?.Dispose();
        }

		#endregion
	}
}

using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Authorization
{
	/// <summary>
	/// Token issued at authorization; this is the value later used to call the API methods.
	/// </summary>
	public class AccessTokenResponse : Response
	{
		/// <summary>
		/// Токен для доступа к методам API
		/// </summary>
		[JsonProperty("token")]
		public string Token { get; set; }
	}

	/// <summary>
	/// Same shape as AccessTokenResponse, but kept as its own type for the refreshed token.
	/// </summary>
	public class NewTokenResponse : Response
	{
		/// <summary>
		/// Обновленный токен для доступа к методам API
		/// </summary>
		[JsonProperty("token")]
		public string Token { get; set; }
	}
}

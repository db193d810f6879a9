using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
	/// <summary> Класс запроса заказа по подобию SydafenOrder. Необходим для сериализации token перед отправкой </summary>
	public class FxOrderRequest
	{
		/// <summary>
		/// A null token is left out of the JSON entirely, rather than written as null.
		/// </summary>
		[JsonProperty("token", NullValueHandling = NullValueHandling.Ignore)]
		public string Token;

		/// <summary>
		/// The order is nested under "order" next to the token, rather than sent at the top level.
		/// </summary>
		[JsonProperty("order")]
		public SydafenOrder FxOrder;

		public FxOrderRequest()
        {}

		public FxOrderRequest(SydafenOrder fxOrder, string token)
        {
			FxOrder = fxOrder;
			Token = token;
        }
    }
}

using Newtonsoft.Json;

namespace SymeVo.Taldero.Models.DTOs
{
    /// <summary>
    /// Object to request to TaldeRo API.
    /// </summary>
    public class FxOrderRequest
    {
        /// <summary>
        /// When the token is null, the key is left out of the JSON instead of being sent as null.
        /// </summary>
        [JsonProperty("token", NullValueHandling = NullValueHandling.Ignore)]
        public string Token;

        /// <summary>
        /// The order is nested under the "order" key next to the token.
        /// </summary>
        [JsonProperty("order")]
        public FxOrder FxOrder;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FxOrderRequest() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fxOrder">Fx-order.</param>
        /// <param name="token">Token.</param>
        public FxOrderRequest(FxOrder fxOrder, string token)
        {
            FxOrder = fxOrder;
            Token = token;
        }
    }
}

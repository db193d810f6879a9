/*
 * Request body whose only JSON member is a customer object, built in the constructor from an
 * identifier and its QrContainsType.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class AuthorizationRequest
    {
        [JsonProperty("customer")]
        public CustomerInfo Customer { get; set; }

        public AuthorizationRequest(string identifier, QrContainsType qrContainsType)
        {
            Customer = new CustomerInfo(identifier, qrContainsType);
        }
    }
}

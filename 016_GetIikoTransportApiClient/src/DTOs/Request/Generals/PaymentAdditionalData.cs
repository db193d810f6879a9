/*
 * Extra payment details: credential, search scope and type, all written even when null.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals;

public class PaymentAdditionalData
{
    [JsonProperty("credential")] public string Credential;

    [JsonProperty("searchScope")] public string SearchScope;

    [JsonProperty("type")] public string Type;
}

/*
 * Response to a verification code request, reporting which VerificationType of code was sent.
 */
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

public class LoyaltyRequestCodeResponse
{
    /// <summary>
    /// Тип отправленного кода подтверждения
    /// </summary>
    [JsonProperty("codeType")]
    public VerificationType CodeType { get; set; }
}

using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Employees
{
    /// <summary>
    /// Состояние персональной смены
    /// </summary>
    public class PersonalSessionResponse : Response
    {
        /// <summary>
        /// Открыта ли смена
        /// </summary>
        [JsonProperty("isSessionOpened", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSessionOpened;
    }
}

using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.WebhookUpdate
{
    // Класс события персональной смены
    public class PersonalSessionEvent : IEventInfo
    {
        /// <summary>
        /// Holds the value of the JSON "id" field; a missing or malformed GUID fails
        /// deserialization of this event.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id; // ID операционной смены
        
        /// <summary>
        /// True when the shift was opened, false when it was closed.
        /// </summary>
        [JsonProperty("opened")]
        public bool IsSessionOpened; // Флаг, который указывает открыта или закрыта смена
        
        [JsonProperty("terminalGroupId")]
        public Guid TerminalGroupId; // ID группы терминалов
    }
}

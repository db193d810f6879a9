/*
 * A user-facing message made of a level and a text, serialized with the keys level and text.
 * Json.NET can use the empty constructor.
 */
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common
{
    public class Message
    {
        public Message()
        {
        }

        public Message(MessageLevel level, string text)
        {
            Level = level;
            Text = text;
        }

        [JsonProperty("level")]
        public MessageLevel Level { get; set; } 

        [JsonProperty("text")]
        public string Text { get; set; }  
    }
}

/*
 * Notification sent to a plugin: a code, a caption and a message, all set by the constructor and
 * serialized under lower-case keys.
 */
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.DTO
{
    public class NotifyPluginRequest
    {
        public NotifyPluginRequest(int code, string caption, string message)
        {
            Code = code;
            Caption = caption;
            Message = message;
        }

        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("caption")]
        public string Caption { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}

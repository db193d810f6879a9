 /*
  * Receives the messages list of a service response. Code is nullable, so a message without a code
  * deserializes with null.
  */
 namespace Get.Plugins.BravaTec.DTOs
{
  using System.Collections.Generic;
  using Newtonsoft.Json;

  public class ResponseDTO
  {
    [JsonProperty("messages")]
    public List<MessageInfo> Messages { get; set; }
  }

  public class MessageInfo
  {
    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("code")]
    public int? Code { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
  }
}

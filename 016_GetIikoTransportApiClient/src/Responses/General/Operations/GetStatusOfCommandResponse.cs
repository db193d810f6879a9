using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.General.Operations
{
	// Класс выходных параметров для метода GetStatusOfCommand
	public class GetStatusOfCommandResponse
	{
		/// <summary>
		/// Unlike StatusResponse, the state here is the typed StatusState rather than a string.
		/// </summary>
		[JsonProperty("state")]
		public StatusState StateStatusOfCommand;
		/// <summary>
		/// Left out on serialization when null.
		/// </summary>
		[JsonProperty("exception", NullValueHandling = NullValueHandling.Ignore)]
		public StatusOfCommandException Exception;
	}
	
	// Класс информации об ошибке для метода GetStatusOfCommand
	public class StatusOfCommandException
	{
		[JsonProperty("message")] 
		public string Message;
	}
}

using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses
{
	// Класс ответов на прерывание операции batch, которая еще не завершилась, по ее ID
	public class StatusResponse
	{
		/// <summary>
		/// Raw state string; values are not checked here.
		/// </summary>
		[JsonProperty("state")]
		public string State { get; set; } // Статус операции

		/// <summary>
		/// Null when the payload has no exception object.
		/// </summary>
		[JsonProperty("exception")]
		public ExceptionStatus Exception { get; set; } // Информация об ошибке в операции
	}

	// Класс информации об ошибке в операции
	public class ExceptionStatus
	{
	    [JsonProperty("message")]
	    public string Message { get; set; } // Сообщение об ошибке
	}
}

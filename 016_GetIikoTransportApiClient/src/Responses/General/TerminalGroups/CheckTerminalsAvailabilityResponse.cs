/*
 * Wraps the per-terminal alive statuses; extending Response adds error, errorDescription and
 * correlationId to the same object.
 */
using Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.IsAliveTerminal;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.TerminalGroups
{
	// Класс ответа метода проверки работоспособности iikoFront
	public class CheckTerminalsAvailabilityResponse : Response
	{
		[JsonProperty("isAliveStatus")]
		public List <IsAliveStatus> IsAliveStatus { get; set; }
	}
}

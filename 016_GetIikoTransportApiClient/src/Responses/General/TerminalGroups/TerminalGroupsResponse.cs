using Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.TerminalGroups;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.TerminalGroups
{
	// Класс ответа метода получения списка открытых групп кассовых терминалов
	public class TerminalGroupsResponse : Response
	{
		/// <summary>
		/// Terminal groups that are awake; sleeping ones are listed separately below.
		/// </summary>
		[JsonProperty("terminalGroups")]
		public List <TerminalGroup> TerminalGroups; // Группа терминалов

		/// <summary>
		/// A group is expected in only one of these two lists.
		/// </summary>
		[JsonProperty("terminalGroupsInSleep")]
		public List <TerminalGroupsInSleep> TerminalGroupsInSleep; // Терминал, находящийся в спящем режиме
	}
}

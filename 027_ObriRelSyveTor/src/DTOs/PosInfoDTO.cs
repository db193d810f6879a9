using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.SyveTor.DTOs
{
	internal class PosInfoDTO
	{
		internal PosInfoDTO()
		{
			// Reads the host terminal at construction, so PluginContext must already be available.
			TerminalId = PluginContext.Operations.GetHostTerminal().Id;
			TerminalTimeZone = Helpers.GetTimeZone();
		}

		/// <summary>
		/// Точка, на которой находится касса.
		/// </summary>
		[JsonProperty("establishmentId")]
		public int EstablishmentId => Properties.Settings.Default.EstablishmentId;

		/// <summary>
		/// Уникальный идентификатор кассового терминала.
		/// </summary>
		[JsonProperty("terminalId")]
		public System.Guid TerminalId { get; }

		/// <summary>
		/// Время на кассе в секундах (UTC).
		/// </summary>
		[JsonProperty("terminalCurrentTimestamp")]
		public long TerminalCurrentTimestamp => (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).Ticks / 10000000;

		/// <summary>
		/// Captured once at construction; the timestamp above is recomputed on every read.
		/// </summary>
		[JsonProperty("terminalTimeZone")]
		public string TerminalTimeZone { get; }
    }
}

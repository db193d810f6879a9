/*
 * Request body that carries only the establishment id, which is read from application settings
 * each time it is serialized.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.SyveTor.DTOs
{
	/// <summary>
	/// Запрос соли
	/// </summary>
	internal class SaltRequest
	{
        [JsonProperty("establishmentId")]
		public int EstablishmentId => Properties.Settings.Default.EstablishmentId;
	}
}

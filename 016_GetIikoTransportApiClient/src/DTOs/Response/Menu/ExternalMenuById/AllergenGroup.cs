namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ExternalMenuById
{
	using System;
	using Newtonsoft.Json;

	/// <summary>
	/// External Menu Allergen Group server-side model
	/// </summary>
	public class AllergenGroup
	{
		/// <summary>
		/// Allergen group id, parsed as a Guid.
		/// </summary>
		[JsonProperty("id")]
		public Guid Id;

		/// <summary>
		/// Allergen code as sent by the service.
		/// </summary>
		[JsonProperty("code")]
		public string Code;

		/// <summary>
		/// Display name of the allergen group.
		/// </summary>
		[JsonProperty("name")]
		public string Name;
	}
}
